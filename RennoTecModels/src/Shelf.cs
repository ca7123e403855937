/*
 * Named shelf entity that inserts itself into the shared RennoTecEntities context on save;
 * equality depends on Id alone.
 */
using System;
using System.Data.Entity;
using System.Threading.Tasks;

namespace RennoTec.Models
{
    public class Shelf : IEquatable<Shelf>
    {
        public Shelf()
        {

        }

        /// <summary>
        /// CreatedAt takes local time; Selected starts false.
        /// </summary>
        public Shelf(string shelfName) : this()
        {
            this.Name = shelfName;
            this.CreatedAt = DateTime.Now;
            this.Selected = false;
        }

        /// <summary>
        /// SaveChangesAsync's result is the number of entries written.
        /// </summary>
        public async Task<int> SaveAsync()
        {
            var db = RennoTecEntities.CurrentEntities;

            db.Shelf.Add(this);

            return await db.SaveChangesAsync();
        }

        /// <summary>
        /// Two unsaved shelves, both Id 0, compare equal.
        /// </summary>
        public bool Equals(Shelf other)
        {
            return (this.Id == other.Id);
        }

        public int Id { get; set; }
        public int Order { get; set; }
        public string Name { get; set; }
        public bool Selected { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? DeletedAt { get; set; }
    }
}
