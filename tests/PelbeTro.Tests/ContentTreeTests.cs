/*
 * Exercises TemplateCategoryItem on small ContentTree.xml files written to a unique temp folder.
 * Loading gives the root's name, categories sorted by name, disk paths resolved beside the XML,
 * and items numbered from 1 in document order. In the ESD case, favourites saved to a file come
 * back on a freshly loaded tree. Each test deletes its folder in finally, so a failed assertion
 * leaves no files behind.
 */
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
            // A fresh GUID in the folder name keeps runs from sharing or overwriting each other's
            // files.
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
                // Stored as ABABCards, the first category is expected back as ABCards, ahead of
                // ZZZoo, which keeps its name.
                Assert.Equal(new[] { "ABCards", "ZZZoo" }, root.CategoryChildren.Select(c => c.Name));
                var zoo = (DiskCategoryItem)root.CategoryChildren[1];
                // A category's path is its path attribute joined to the folder of the XML that was
                // loaded.
                Assert.Equal(Path.Combine(folder, "Zoo.aex"), zoo.Path);
                var items = zoo.ContentChildren.Cast<TemplateImageItem>().ToList();
                // ContentId is the category path, a question mark and the item's 1-based position,
                // so dog.wmf, the second image, gets ?2.
                Assert.Equal(new[] { "Zoo.aex?1", "Zoo.aex?2" }, items.Select(i => i.ContentId));
                Assert.Equal("123", items[0].DigitPrefix);
                // 123cat.wmf yields its leading digits, 123. dog.wmf has none and gets the fixed
                // text instead.
                Assert.Equal("Invalid Prefix Format", items[1].DigitPrefix);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        // An ESD layouts tree (its folder name holds "layouts") with one category of three items.
        private static TemplateCategoryItem LoadEsdLayouts(string folder)
        {
            File.WriteAllText(Path.Combine(folder, "ContentTree.xml"),
                "<tree><category name=\"Layouts\">" +
                "<category name=\"Cards\" path=\"Cards.lax\" hascontent=\"1\">" +
                "<image name=\"a\"/><image name=\"b\"/><image name=\"c\"/></category>" +
                "</category></tree>");
            var root = new TemplateCategoryItem();
            root.IsESDVersion = true;
            root.LoadContentTree(Path.Combine(folder, "ContentTree.xml"));
            return root;
        }

        [Fact]
        public void EsdLayoutFavoritesComeBackOnTheSavedItemsAndSearchWithoutIndexFindsNothing()
        {
            string folder = Path.Combine(Path.GetTempPath(), "Layouts-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string favorites = Path.Combine(folder, "favorites.xml");
                var root = LoadEsdLayouts(folder);
                // The favourites file does not exist yet. The test expects loading it to succeed
                // and SaveFavorites to write there later.
                root.LoadFavorites(favorites);
                var items = root.CategoryChildren[0].ContentChildren.Cast<DiskContentItem>().ToList();
                items[0].IsFavorite = true;
                items[2].IsFavorite = true;
                root.SaveFavorites();

                // A second tree is built from the same XML, so its flags can only come from the
                // saved file.
                var reloaded = LoadEsdLayouts(folder);
                reloaded.LoadFavorites(favorites);
                Assert.Equal(new[] { true, false, true }, reloaded.CategoryChildren[0].ContentChildren.Cast<DiskContentItem>().Select(i => i.IsFavorite));

                // No ContentTree_index.dat lies beside the tree.
                Assert.Empty(reloaded.GetSearchResult("a"));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
