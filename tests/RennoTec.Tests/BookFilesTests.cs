/*
 * Tests book files: importing a PDF through EpubGenerator into a password-protected zip with a
 * table of contents, and reading an EPUB through EpubOpener. The PDF is a small text file with one
 * object carrying a title and a parent, plus filler. The EPUB is built in a temporary folder with
 * Ionic.Zip, with or without a password. Database rows are checked only on x64, where SQLite's
 * native library is present.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Ionic.Zip;
using RennoTec.Models;
using RennoTec.Models.Epub;
using Xunit;

namespace RennoTec.Tests
{
    public class BookFilesTests
    {
        [Fact]
        public async Task ImportPdf_StoresZipWithToc_ReportsThreeStages_AndSavesTheBook()
        {
            var pdf = Path.Combine(Directory.CreateTempSubdirectory().FullName, "sample.pdf");
            // The object with /Title and /Parent is what the generator turns into the "Chapter
            // One" entry of the table of contents.
            File.WriteAllText(pdf, "%PDF-1.4\n1 0 obj << /Title (Chapter One) /Parent 2 0 R >> endobj\n" + new string('x', 200_000) + "\n%%EOF");
            var generator = new EpubGenerator();
            var reports = new List<(int, double)>();
            // Each change notification records the phase and progress at that moment, and Distinct
            // keeps first appearances in order, so the check below also proves phases 0, 1, 2 ran
            // in that order.
            generator.PropertyChanged += (_, e) => reports.Add((generator.Phase, generator.ProgressPercentage));
            // bookId becomes the row's Identifier and appears in the stored file's name, and
            // bookTitle becomes the book's Name.
            var message = new NameValueCollection { { "bookId", "Imported|1" }, { "bookTitle", "sample.pdf" } };

            var saving = generator.SaveFromLocalForPdf(pdf, "", "password", null, message);
            // On other architectures the save must fail at the database row, yet the zip and the
            // progress reports are still checked, so both are done before that row is written.
            if (RuntimeInformation.ProcessArchitecture == Architecture.X64) await saving;
            else await Assert.ThrowsAnyAsync<Exception>(() => saving); // no native SQLite for the row

            Assert.Equal(new[] { 0, 1, 2 }, reports.Select(r => r.Item1).Distinct());
            // Progress ends at exactly 1 and reaches 1 only once, so completion is reported a
            // single time.
            Assert.Equal(1d, reports.Last().Item2);
            Assert.Equal(1, reports.Count(r => r.Item2 >= 1));
            var stored = Directory.GetFiles(EpubConstants.BookRoot).Single(f => f.Contains("Imported"));
            using (var zip = ZipFile.Read(stored))
            {
                // The zip entry named after the PDF holds its unchanged text, readable with the
                // password, and a wrong password fails to read the toc.
                Assert.Equal(File.ReadAllText(pdf), await zip["sample.pdf"].ReadAsStringAsync("password"));
                // The table of contents lists the file name first and then the titles found in the
                // PDF.
                Assert.Equal("{\"toc\":[{\"title\":\"sample.pdf\"},{\"title\":\"Chapter One\"}]}", await zip["toc"].ReadAsStringAsync("password"));
                Assert.ThrowsAny<Exception>(() => zip["toc"].ReadAsStringAsync("wrong").GetAwaiter().GetResult());
            }
            if (RuntimeInformation.ProcessArchitecture == Architecture.X64)
                Assert.Equal(("sample.pdf", stored, 0), RennoTecEntities.CurrentEntities.Book.Where(b => b.Identifier == "Imported|1").Select(b => new { b.Name, b.Path, b.ShelfId }).AsEnumerable().Select(b => (b.Name, b.Path, b.ShelfId)).Single());
        }

        [Theory]
        [InlineData(null)]
        [InlineData("secret")]
        public async Task EpubOpener_ReadsTheFirstChapter_AndMatchesItsText(string password)
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "book.epub");
            using (var zip = new ZipFile())
            {
                zip.Password = password;
                zip.AddEntry("mimetype", "application/epub+zip");
                // container.xml points at OEBPS/content.opf, and the chapter paths are resolved
                // against that folder.
                zip.AddEntry("META-INF/container.xml", "<container xmlns='urn:oasis:names:tc:opendocument:xmlns:container'><rootfiles><rootfile full-path='OEBPS/content.opf'/></rootfiles></container>");
                zip.AddEntry("OEBPS/content.opf", "<package xmlns='http://www.idpf.org/2007/opf'><metadata xmlns:dc='http://purl.org/dc/elements/1.1/'><dc:title>猫の本</dc:title></metadata>"
                    + "<manifest><item id='c2' href='two.xhtml'/><item id='c1' href='one.xhtml'/></manifest><spine><itemref idref='c1'/><itemref idref='c2'/></spine></package>");
                zip.AddEntry("OEBPS/one.xhtml", "<!DOCTYPE html><html xmlns='http://www.w3.org/1999/xhtml'><body><p>吾輩は猫である。</p></body></html>", Encoding.UTF8);
                zip.AddEntry("OEBPS/two.xhtml", "<html><body><p>名前はまだ無い。</p></body></html>", Encoding.UTF8);
                zip.Save(path);
            }

            using (var opener = new EpubOpener(new Book { Path = path }, password))
            {
                var data = opener.Initialize();
                Assert.Equal("猫の本", data.Title);
                Assert.Equal(new[] { "OEBPS/one.xhtml", "OEBPS/two.xhtml" }, data.Chapters);
                // LoadChapter with no argument loads the first chapter, and Match finds only that
                // chapter's text, not the second's.
                var chapter = await opener.LoadChapter();
                Assert.True(chapter.Match("猫である"));
                Assert.False(chapter.Match("名前"));
            }
        }
    }
}
