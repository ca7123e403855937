/*
 * Holds one bookmark's data: its Index in a Book, linked by both the Book reference and BookId,
 * with a Deleted flag and timestamps.
 */
using System;

namespace RennoTec.Models
{
    public class Bookmark
    {
        /// <summary>
        /// Yields object's default text, the type name.
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }

        public int Id { get; set; }
        public virtual Book Book { get; set; }
        public int Index { get; set; }
        public Boolean Deleted { get; set; }
        public int BookId { get; set; }

        public string Title { get; set; }

        public string ManifestId { get; set; }

        public int? Remoteid { get; set; }

        public DateTime CreatedAt { get; set; }

        public DateTime UpdatedAt { get; set; }
    }
}
