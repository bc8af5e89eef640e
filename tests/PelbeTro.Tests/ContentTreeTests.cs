using System.IO;
using System.Linq;
using Telranix.ContentBrowser.Extension;
using Telranix.ContentBrowser.Extension.TemplateItems;
using Xunit;

namespace PelbeTro.Tests
{
    public class ContentTreeTests
    {
        [Fact]
        public void ContentTreeGivesSortedCategoriesAndNumberedItems()
        {
            string folder = Path.Combine(Path.GetTempPath(), "tree-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string xml = Path.Combine(folder, "ContentTree.xml");
                File.WriteAllText(xml,
                    "<tree><category name=\"Templates\">" +
                    "<category name=\"ZZZoo\" path=\"Zoo.aex\" hascontent=\"1\"><image name=\"123cat.wmf\"/><image name=\"dog.wmf\"/></category>" +
                    "<category name=\"ABABCards\" path=\"Cards.aex\" hascontent=\"1\"><image name=\"12x.wmf\"/></category>" +
                    "</category></tree>");

                var root = new TemplateCategoryItem();
                root.LoadContentTree(xml);

                Assert.Equal("Templates", root.Name);
                Assert.Equal(new[] { "ABCards", "ZZZoo" }, root.CategoryChildren.Select(c => c.Name));
                var zoo = (DiskCategoryItem)root.CategoryChildren[1];
                Assert.Equal(Path.Combine(folder, "Zoo.aex"), zoo.Path);
                var items = zoo.ContentChildren.Cast<TemplateImageItem>().ToList();
                Assert.Equal(new[] { "Zoo.aex?1", "Zoo.aex?2" }, items.Select(i => i.ContentId));
                Assert.Equal("123", items[0].DigitPrefix);
                Assert.Equal("Invalid Prefix Format", items[1].DigitPrefix);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
