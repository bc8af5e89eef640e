/*
 * Checks that assigning a zip-package file system under a name that is already mounted replaces
 * the earlier mount, so reads go to the file as it now is on disk. The helper writes a two-part
 * package to a temp file. The test writes and mounts it, then rewrites it with a longer document
 * part and mounts it again. It then expects one file system with that name and reads the photo
 * back byte for byte. The finally block unmounts the name and deletes the file.
 */
using System;
using System.IO;
using System.IO.Packaging;
using PelbeTro.IO;
using Xunit;

namespace PelbeTro.Tests
{
    public class OpenedDocumentTests
    {
        private static void SavePackage(string filename, string document, byte[] photo)
        {
            // As Document.Save: the package is built in memory, then written over the file.
            using (var ms = new MemoryStream())
            {
                using (Package package = Package.Open(ms, FileMode.Create))
                {
                    using (var writer = new StreamWriter(package.CreatePart(new Uri("/Document.xml", UriKind.Relative), "text/xml").GetStream()))
                        writer.Write(document);
                    // The photo part is stored without compression, next to a document part that
                    // uses the default compression.
                    using (Stream target = package.CreatePart(new Uri("/Images/photo.jpg", UriKind.Relative), "application/octet-stream", CompressionOption.NotCompressed).GetStream())
                        target.Write(photo, 0, photo.Length);
                }
                // Runs after the inner using has closed the package, so ms holds the finished zip,
                // and File.WriteAllBytes replaces the whole earlier file.
                File.WriteAllBytes(filename, ms.ToArray());
            }
        }

        [Fact]
        public void PackageMountAssignedAgainReadsThePhotoOfTheRewrittenFile()
        {
            string filename = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".fkg");
            var photo = new byte[5000];
            // Seed 3 makes the 5000 photo bytes the same on every run.
            new Random(3).NextBytes(photo);
            try
            {
                SavePackage(filename, "<Document/>", photo);
                FileManager.Current.Assign("!pkgtest", new ZipFileSystem(new Uri(filename)));
                // The document part grows by 3000 characters, so the rewritten file differs from
                // the one first mounted while the photo stays the same.
                SavePackage(filename, "<Document>" + new string('x', 3000) + "</Document>", photo);
                FileManager.Current.Assign("!pkgtest", new ZipFileSystem(new Uri(filename)));

                Assert.Single(FileManager.Current.FileSystems, fs => fs.Name == "!pkgtest");
                using (var read = new MemoryStream())
                {
                    FileManager.Current.Read("!pkgtest://Images/photo.jpg").CopyTo(read);
                    Assert.Equal(photo, read.ToArray());
                }
            }
            finally
            {
                FileManager.Current.Desassign("!pkgtest");
                File.Delete(filename);
            }
        }
    }
}
