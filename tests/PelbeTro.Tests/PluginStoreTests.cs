/*
 * Checks that PluginStore.FindPlugins scans the files of a folder and keeps only types that both
 * implement the given interface and carry the given attribute. The three sample types cover both,
 * interface only, and attribute only. The test copies its own assembly into a fresh temp folder
 * beside a text file. It expects only SampleCommandPlugin, and null for a folder that does not
 * exist.
 */
using System.IO;
using System.Linq;
using PelbeTro.Plugin;
using Xunit;

namespace PelbeTro.Tests
{
    [CommandPlugin(Name = "Sample", CategoryId = "misc")]
    public class SampleCommandPlugin : ICommandPlugin
    {
        public void Execute(object param) { }
    }

    public class CommandWithoutAttribute : ICommandPlugin
    {
        public void Execute(object param) { }
    }

    [CommandPlugin(Name = "NotACommand")]
    public class AttributeWithoutCommand { }

    public class PluginStoreTests
    {
        [Fact]
        public void FindsTypesThatHaveBothTheInterfaceAndTheAttribute()
        {
            string folder = Path.Combine(Path.GetTempPath(), "plugins-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string self = typeof(PluginStoreTests).Assembly.Location;
                File.Copy(self, Path.Combine(folder, Path.GetFileName(self)));
                // The search pattern matches this file but it is no assembly, so the search is
                // expected to skip it without failing.
                File.WriteAllText(Path.Combine(folder, "readme.txt"), "not an assembly");

                PluginCollection found = PluginStore.FindPlugins(typeof(ICommandPlugin), typeof(CommandPluginAttribute), folder, "*.*");

                Assert.Equal(new[] { typeof(SampleCommandPlugin) }, found.Keys.ToArray());
                // Each found type maps to a list of its attribute instances; index 0 is read back
                // to check the CategoryId given above.
                Assert.Equal("misc", ((CommandPluginAttribute)found[typeof(SampleCommandPlugin)][0]).CategoryId);
                Assert.Null(PluginStore.FindPlugins(typeof(ICommandPlugin), typeof(CommandPluginAttribute), Path.Combine(folder, "missing"), "*.dll"));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
