/*
 * Checks that, run from the program's folder with the config file in force, GlobalContext reads
 * the shipped settings as a non-ESD install whose content tree has one category, Shapes, starting
 * with star.wmf, and no blank template root.
 */
using System;
using System.IO;
using System.Linq;
using PAShell;
using Xunit;

namespace PelbeTro.Tests
{
    public class ContentSettingsTests
    {
        [Fact]
        public void ShippedSettingsLeadTheContentBrowserToItsTree()
        {
            // CurrentDirectory is process-wide, so it is kept here and put back in finally for
            // whatever runs next.
            string previous = Environment.CurrentDirectory;
            // The program runs in its own folder, where its settings and content ship.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            try
            {
                Assert.True(File.Exists("BrowserConfig.config"));
                GlobalContext.isConfigFile = true;

                Assert.False(GlobalContext.isESD);
                Assert.Equal(new[] { "Shapes" }, GlobalContext.TemplateRoot.CategoryChildren.Select(c => c.Name));
                Assert.Equal("star.wmf", GlobalContext.TemplateRoot.CategoryChildren[0].ContentChildren[0].Name);
                Assert.Null(GlobalContext.BlankTemplateRoot);
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }
        }
    }
}
