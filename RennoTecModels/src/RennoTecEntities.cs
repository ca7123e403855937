using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.IO;

namespace RennoTec.Models
{
    /// <summary>
    /// The app's database: a SQLite file in the data folder, with the schema from Schema.sql.
    /// </summary>
    [DbConfigurationType(typeof(SQLiteConfiguration))]
    public class RennoTecEntities : DbContext
    {
        private static RennoTecEntities current;
        private static string schemaAppliedTo;
        private bool disposed;

        public RennoTecEntities() : base(Connect(), true)
        {
        }

        /// <summary>
        /// The app's data folder; the environment variable RENNOTEC_DATA moves it.
        /// </summary>
        public static string DataFolder => Directory.CreateDirectory(
            Environment.GetEnvironmentVariable("RENNOTEC_DATA")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RennoTec")).FullName;

        /// <summary>
        /// The shared context; a new one once a caller has disposed it.
        /// </summary>
        public static RennoTecEntities CurrentEntities
            => current == null || current.disposed ? current = new RennoTecEntities() : current;

        public DbSet<Book> Book { get; set; }
        public DbSet<Shelf> Shelf { get; set; }
        public DbSet<Bookmark> Bookmark { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }

        protected override void Dispose(bool disposing)
        {
            disposed = true;
            base.Dispose(disposing);
        }

        private static DbConnection Connect()
        {
            var file = Path.Combine(DataFolder, "RennoTec.db");
            var connection = new SQLiteConnection("Data Source=" + file + ";Foreign Keys=True");
            if (schemaAppliedTo != file)
            {
                connection.Open();
                using (var schema = new StreamReader(typeof(RennoTecEntities).Assembly.GetManifestResourceStream("RennoTec.Models.Schema.sql")))
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = schema.ReadToEnd();
                    command.ExecuteNonQuery();
                }
                schemaAppliedTo = file;
            }
            return connection;
        }
    }

    /// <summary>
    /// Registers the SQLite provider in code, so every target framework behaves alike.
    /// </summary>
    public class SQLiteConfiguration : DbConfiguration
    {
        public SQLiteConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            // The provider creates no database; Schema.sql makes the tables.
            SetDatabaseInitializer<RennoTecEntities>(null);
        }
    }
}
