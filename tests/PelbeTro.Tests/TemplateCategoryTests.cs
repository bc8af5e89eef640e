/*
 * Checks that DBTemplateFileSystem splits an underscore-joined database name into category levels,
 * giving the first level, all levels, or the level under a parent, and none below the last level.
 */
using System;
using Xunit;

namespace PelbeTro.Tests
{
    public class TemplateCategoryTests
    {
        [Fact]
        public void TemplateDatabaseNameGivesTheCategoryPath()
        {
            var fileSystem = new Template.FileSystem.DBTemplateFileSystem(new Uri("file:///nowhere/Cards_Birthday.mdb"), "p");
            Assert.Equal(new[] { "Cards" }, fileSystem.GetPath("", false));
            Assert.Equal(new[] { "Cards", "Birthday" }, fileSystem.GetPath("", true));
            Assert.Equal(new[] { "Birthday" }, fileSystem.GetPath("Cards", false));
            Assert.Empty(fileSystem.GetPath("Birthday", false));
        }
    }
}
