/*
 * Opens template browser windows for either regular or bonus content, and finds a drive by its
 * volume label using WMI queries on Win32_LogicalDisk. The regular browser is created once and
 * kept in a field, so later launches only make it visible again. A bonus launch builds a new
 * browser each time: it points at the labelled drive if one is mounted, opens with no path in ESD
 * mode, or otherwise asks the user to insert the media. Exceptions from a launch are caught and
 * dropped.
 */
namespace MitaVik
{
    using System;
    using System.Linq;
    using System.Management;
    using System.Windows;
    using System.Windows.Input;

    using PAShell;

    public class ContentBrowserHelper
    {
        /// <summary>
        /// Kept across calls so a second regular launch reuses this window instead of opening
        /// another.
        /// </summary>
        private PAShell.Feature.Browser.TemplateBrowser _browser = null;
        /// <summary>
        /// Replaced on every bonus launch; the earlier window reference is overwritten.
        /// </summary>
        private PAShell.Feature.Browser.TemplateBrowser _bonusBrowser = null;

        public void LaunchBrowser(Window owner, bool bonusContent)
        {
            try
            {
                if (!bonusContent)
                {
                    if (_browser == null)
                    {
                        _browser = new PAShell.Feature.Browser.TemplateBrowser("./", true, true, owner, null);
                        _browser.Show();
                    }
                    else
                    {
                        _browser.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    // The wait cursor covers the disk scans below and is set back to the arrow
                    // after the branch.
                    Mouse.OverrideCursor = Cursors.Wait;
                    if (IsBonusDvdLoaded("LF4D"))
                    {
                        // Two separate disk scans run here; the last argument is the matching
                        // drive's device id, such as "D:".
                        _bonusBrowser = new PAShell.Feature.Browser.TemplateBrowser("./", false, true, owner, GetBonusDvdPathIfLoaded("LF4D"));
                        _bonusBrowser.Show();
                    }
                    else if (GlobalContext.isESD)
                    {
                        _bonusBrowser = new PAShell.Feature.Browser.TemplateBrowser("./", false, true, owner, null);
                        _bonusBrowser.Show();
                    }
                    else
                    {
                        MessageBox.Show("Please insert the Label Factory Deluxe 4 media in your drive and try again.");
                    }
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Returns true when any logical disk's volume label equals volumeName exactly, using
        /// case-sensitive string equality; any WMI failure yields false.
        /// </summary>
        public static bool IsBonusDvdLoaded(string volumeName)
        {
            try
            {
                SelectQuery selectQuery = new SelectQuery("select * from win32_logicaldisk");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(selectQuery);
                foreach (ManagementObject disk in searcher.Get())
                {
                    // Convert.ToString turns a missing (null) label into an empty string, so a
                    // drive with no label never matches a non-empty name.
                    if (Convert.ToString(disk["volumename"]) == volumeName) return true;
                }
            }
            catch (Exception) { }
            return false;

        }
        /// <summary>
        /// Runs the same scan as IsBonusDvdLoaded but returns the first match's device id, or null.
        /// Exceptions are not caught here.
        /// </summary>
        public static string GetBonusDvdPathIfLoaded(string volumeName)
        {
            SelectQuery selectQuery = new SelectQuery("select * from win32_logicaldisk");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(selectQuery);
            foreach (ManagementObject disk in searcher.Get())
            {
                if (Convert.ToString(disk["volumename"]) == volumeName) return disk["deviceid"].ToString();
            }
            return null;

        }
    }
}
