/*
 * Tests the database models against a throwaway data folder. A module initializer sets
 * RENNOTEC_DATA to a new temporary folder once for the whole run, so database, settings and covers
 * stay out of real data. DatabaseFact skips each database test on architectures without SQLite's
 * native library. The tests save a shelf and delete a book with its file, check that the shared
 * CurrentEntities survives a caller disposing it, and read a bookmark back with its book.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using RennoTec.Models;
using Xunit;

namespace RennoTec.Tests
{
    /// <summary>
    /// Runs once when the assembly loads, so all tests in the run share this one folder.
    /// </summary>
    static class TestData
    {
        /// <summary>Every test's data folder (database, settings, covers) is a new temporary one.</summary>
        [ModuleInitializer]
        internal static void UseTemporaryDataFolder()
            => Environment.SetEnvironmentVariable("RENNOTEC_DATA", Directory.CreateTempSubdirectory("rennotec-tests").FullName);
    }

    /// <summary>A test that opens the database: SQLite's native library ships for x64, not for arm64.</summary>
    public sealed class DatabaseFactAttribute : FactAttribute
    {
        public DatabaseFactAttribute()
        {
            // Setting Skip in the constructor makes xUnit report the test as skipped instead of
            // failing on the missing native library.
            if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
                Skip = "SQLite's native library ships no build for " + RuntimeInformation.ProcessArchitecture;
        }
    }

    public class ModelsTests
    {
        [DatabaseFact]
        public async Task Shelf_SaveAsync_StoresRowWithId()
        {
            var shelf = new Shelf("小説");
            // The test expects 1 and a non-zero Id after saving. A separate context then finds the
            // row, so it was written to the database, not only tracked.
            Assert.Equal(1, await shelf.SaveAsync());
            Assert.NotEqual(0, shelf.Id);
            using (var other = new RennoTecEntities())
                Assert.Equal("小説", other.Shelf.Find(shelf.Id).Name);
        }

        [DatabaseFact]
        public async Task Book_DeleteAsync_RemovesRowAndFile()
        {
            var path = Path.Combine(RennoTecEntities.DataFolder, "delete-me.epub");
            File.WriteAllText(path, "book");
            var book = new Book { Identifier = "delete-me", Path = path };
            // Disposing the shared context here means that DeleteAsync and the Find below must run
            // on a context that is not disposed.
            using (var first = RennoTecEntities.CurrentEntities)
            {
                first.Book.Add(book);
                await first.SaveChangesAsync();
            }

            await book.DeleteAsync();

            Assert.False(File.Exists(path));
            Assert.Null(RennoTecEntities.CurrentEntities.Book.Find(book.Id));
        }

        [DatabaseFact]
        public async Task CurrentEntities_IsUsableAfterACallerDisposedIt()
        {
            var first = RennoTecEntities.CurrentEntities;
            // CurrentEntities hands out the same instance until a caller disposes it. After that,
            // the next access gives a new instance, which also sees the shelf saved afterwards.
            Assert.Same(first, RennoTecEntities.CurrentEntities);
            using (first) first.Shelf.Count();

            await new Shelf("後で").SaveAsync();
            Assert.NotSame(first, RennoTecEntities.CurrentEntities);
            Assert.Contains(RennoTecEntities.CurrentEntities.Shelf, s => s.Name == "後で");
        }

        [DatabaseFact]
        public async Task Bookmark_ReadsBackWithItsBook()
        {
            using (var db = new RennoTecEntities())
            {
                // The book is added only through the bookmark's Book property, and a second
                // context reads its name back through that link, so both rows and the link were
                // saved.
                db.Bookmark.Add(new Bookmark { Book = new Book { Identifier = "marked", Name = "本" }, Title = "章", CreatedAt = DateTime.Now, UpdatedAt = DateTime.Now });
                await db.SaveChangesAsync();
            }
            using (var db = new RennoTecEntities())
                Assert.Equal("本", db.Bookmark.Single(m => m.Title == "章").Book.Name);
        }
    }
}
