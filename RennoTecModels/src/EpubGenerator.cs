using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Ionic.Zip;
using Newtonsoft.Json;

namespace RennoTec.Models
{
    /// <summary>
    /// Stores a local PDF as a book: a password-protected zip with the PDF and its "toc", and a Book row.
    /// Works in three stages (Phase 0 reads the PDF, 1 collects the table of contents, 2 writes the zip);
    /// ProgressPercentage spans all three and reaches 1 when the book file is written.
    /// </summary>
    public class EpubGenerator : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public long Size { get; private set; }
        public long Progress { get; private set; }
        public int Phase { get; private set; }
        public double ProgressPercentage { get; private set; }

        private void Report(int phase, long progress, long size)
        {
            Phase = phase;
            Progress = progress;
            Size = size;
            ProgressPercentage = (phase + (size == 0 ? 1d : (double)progress / size)) / 3;
            // One notice a report, naming no property: all four changed together.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        /// <summary>
        /// coverPath: an image copied to the covers folder ("" for none); shelfId: the shelf the book goes to
        /// (null: the selected one); message: bookId and bookTitle.
        /// </summary>
        public async Task SaveFromLocalForPdf(string path, string coverPath, string password, int? shelfId, NameValueCollection message)
        {
            var bookId = message["bookId"];
            var bookTitle = message["bookTitle"];

            var pdf = new MemoryStream();
            using (var source = File.OpenRead(path))
            {
                var buffer = new byte[64 * 1024];
                int read;
                Report(0, 0, source.Length);
                while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    pdf.Write(buffer, 0, read);
                    Report(0, pdf.Length, source.Length);
                }
            }

            // The title first, then the outline titles that the PDF holds as plain strings.
            var text = Encoding.GetEncoding("ISO-8859-1").GetString(pdf.ToArray());
            Report(1, 0, text.Length);
            var titles = new[] { bookTitle }.Concat(Regex.Matches(text, @"/Title\s*\(([^)]*)\)").Cast<Match>().Select(m => m.Groups[1].Value)).Distinct();
            var toc = JsonConvert.SerializeObject(new { toc = titles.Select(title => new { title }) });
            Report(1, text.Length, text.Length);

            var bookPath = Path.Combine(EpubConstants.BookRoot, string.Join("_", bookId.Split(Path.GetInvalidFileNameChars())) + ".zip");
            using (var zip = new ZipFile())
            {
                zip.Password = password;
                pdf.Position = 0;
                zip.AddEntry(Path.GetFileName(path), pdf);
                zip.AddEntry("toc", toc, Encoding.UTF8);
                zip.SaveProgress += (_, e) =>
                {
                    if (e.EventType == ZipProgressEventType.Saving_EntryBytesRead && e.CurrentEntry.FileName != "toc" && e.BytesTransferred < e.TotalBytesToTransfer)
                        Report(2, e.BytesTransferred, e.TotalBytesToTransfer);
                };
                await Task.Run(() => zip.Save(bookPath));
            }
            Report(2, pdf.Length, pdf.Length);

            string cover = null;
            if (!string.IsNullOrEmpty(coverPath))
            {
                cover = Path.Combine(EpubConstants.CoverRoot, Path.GetFileName(bookPath) + Path.GetExtension(coverPath));
                File.Copy(coverPath, cover, true);
            }

            var db = RennoTecEntities.CurrentEntities;
            db.Book.Add(new Book
            {
                Identifier = bookId,
                Name = bookTitle,
                Path = bookPath,
                CoverPath = cover,
                DownloadedAt = DateTime.Now,
                ShelfId = shelfId ?? db.Shelf.Where(s => s.Selected).Select(s => s.Id).FirstOrDefault(),
            });
            await db.SaveChangesAsync();
        }
    }
}
