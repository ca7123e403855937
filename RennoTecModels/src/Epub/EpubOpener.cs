using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Ionic.Zip;

namespace RennoTec.Models.Epub
{
    /// <summary>
    /// Opens a book's .epub, a zip whose entries may be protected with the given password.
    /// </summary>
    public class EpubOpener : IDisposable
    {
        private readonly Book book;
        private readonly string password;
        private ZipFile zip;
        private BookData data;
        private int chapterIndex;

        public EpubOpener(Book book, string password)
        {
            this.book = book;
            this.password = password;
        }

        /// <summary>
        /// Reads the title and the reading order from META-INF/container.xml and the package document.
        /// </summary>
        public BookData Initialize()
        {
            zip = ZipFile.Read(book.Path);
            var packagePath = (string)Load("META-INF/container.xml").Descendants().First(e => e.Name.LocalName == "rootfile").Attribute("full-path");
            var package = Load(packagePath);
            var folder = packagePath.Contains("/") ? packagePath.Substring(0, packagePath.LastIndexOf('/') + 1) : "";
            var manifest = package.Descendants().Where(e => e.Name.LocalName == "item").ToDictionary(e => (string)e.Attribute("id"), e => (string)e.Attribute("href"));
            data = new BookData
            {
                Title = package.Descendants().Where(e => e.Name.LocalName == "title").Select(e => e.Value).FirstOrDefault() ?? book.Name,
                Chapters = package.Descendants().Where(e => e.Name.LocalName == "itemref")
                    .Select(e => folder + Uri.UnescapeDataString(manifest[(string)e.Attribute("idref")])).ToList(),
            };
            chapterIndex = 0;
            return data;
        }

        /// <summary>
        /// The current chapter with its text; the first one after Initialize.
        /// </summary>
        public Task<Chapter> LoadChapter()
        {
            var path = data.Chapters[chapterIndex];
            return Task.Run(() => new Chapter(path, Load(path).Root.Value));
        }

        private XDocument Load(string path)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (var reader = XmlReader.Create(new StringReader(zip[path].ReadAsString(password)), settings))
                return XDocument.Load(reader);
        }

        public void Dispose()
        {
            zip?.Dispose();
        }
    }

    /// <summary>
    /// The open book: its title and the chapters' paths in reading order.
    /// </summary>
    public class BookData
    {
        public string Title { get; set; }
        public List<string> Chapters { get; set; }
    }

    public class Chapter
    {
        public Chapter(string path, string text)
        {
            Path = path;
            Text = text;
        }

        public string Path { get; }
        public string Text { get; }

        /// <summary>
        /// Whether the chapter's text contains the word (ordinal, like BookViewModel.Match).
        /// </summary>
        public bool Match(string word)
        {
            return Text.Contains(word);
        }
    }
}
