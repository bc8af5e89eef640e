/*
 * Plays a Flash movie inside a WPF control. Load builds a Windows Forms host around the ActiveX
 * Flash player and places it in the template's Viewbox named PART_viewbox. Load only has an effect
 * after the template has been applied, because otherwise the Viewbox lookup returns null and the
 * host is never attached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using AxShockwaveFlashObjects;

namespace PelbeTro.Controls.Swf
{
    public class SwfControl : Control
    {
		static SwfControl()
		{
		   // Points the default style key at this type, so the theme style that supplies the
		   // PART_viewbox template is applied.
		   DefaultStyleKeyProperty.OverrideMetadata(typeof(SwfControl), new FrameworkPropertyMetadata(typeof(SwfControl)));
		}

        public string Path
        {
            get;
            set;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        public void Load(string path, int rgb)
        {
            // Any exception raised while creating or configuring the host or the player is caught
            // and discarded, so Load does not report failures to its caller.
            try
            {
                WindowsFormsHost host = new WindowsFormsHost();
                AxShockwaveFlash flash = new AxShockwaveFlash();

                host.Child = flash;
                flash.Width = (int)Width;
                flash.Height = (int)Height;

                Viewbox viewbox = (Viewbox)GetTemplateChild("PART_viewbox");
                if (viewbox != null)
                {
                    viewbox.Child = host;
                    // The colour goes to the player as a single packed integer, exactly as the
                    // caller passes it.
                    flash.BackgroundColor = rgb;
                    flash.Movie = path;
                    // Uniform stretch keeps the movie's aspect ratio. The player is then resized
                    // to the Viewbox, which has been given this control's Width and Height.
                    viewbox.Stretch = System.Windows.Media.Stretch.Uniform;
                    viewbox.Width = this.Width;
                    viewbox.Height = this.Height;
                    flash.Width = (int)viewbox.Width;
                    flash.Height = (int)viewbox.Height;
                }
            }
            catch (Exception)
            {
            }
        }
	}
}
