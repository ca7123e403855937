using System;
using System.Threading.Tasks;

namespace RennoTec.Models
{
    public class Book
    {
        public int Id { get; set; }
        public string Identifier { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string CoverPath { get; set; }
        public string Creator { get; set; }
        public string Publisher { get; set; }
        /// <summary>
        /// 0 is the default shelf "マイ本棚", which has no row.
        /// </summary>
        public int ShelfId { get; set; }
        public DateTime? DownloadedAt { get; set; }
        public DateTime? PublishedAt { get; set; }
        public DateTime? LastReadAt { get; set; }
        public int ReadTimes { get; set; }

        /// <summary>
        /// Removes the book's row through the shared context, then its book file from disk.
        /// </summary>
        public async Task DeleteAsync()
        {
            var db = RennoTecEntities.CurrentEntities;
            // This instance may come from a context that is already disposed, so the row is found again.
            var row = await db.Book.FindAsync(Id);
            if (row != null)
            {
                db.Book.Remove(row);
                await db.SaveChangesAsync();
            }

            if (System.IO.File.Exists(Path))
                System.IO.File.Delete(Path);
        }
    }
}
