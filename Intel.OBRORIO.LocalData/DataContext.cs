/*
 * Opens the local SQLite database through Entity Framework, and when the file does not exist yet,
 * first creates it, encrypts it and builds a fixed schema. The constructor builds the connection
 * string, which runs the create script on a missing file. Only after that does it turn off the EF
 * initializer, so EF never changes the schema itself. OnModelCreating maps each entity to the
 * singular table names used by that script, so table and column names in the script and in the
 * model classes must change together. Repositories reach sets, entries and the ObjectContext
 * through IDataContext.
 */
using System.Data.SQLite;
using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.LocalData.Model;
using System.IO;
using System;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Text;

namespace Intel.OBRORIO.LocalData
{
    /// <summary>
    /// Narrow view of the context that repositories use, so a factory can hand them any
    /// implementation.
    /// </summary>
    public interface IDataContext
    {
        ObjectContext ObjectContext();

        /// <summary>
        /// Returns the set for an entity derived from baseEntity; the type must also be part of the
        /// model set up in OnModelCreating.
        /// </summary>
        IDbSet<T> DbSet<T>() where T : baseEntity;

        /// <summary>
        /// Gives the change-tracking entry, which the repositories use to copy new values onto a
        /// row that is already tracked.
        /// </summary>
        DbEntityEntry Entry<T>(T entity) where T : baseEntity;

        string ConnectionString();

        void Dispose();
    }

    public class DataContext: DbContext, IDataContext
    {
        /// <summary>
        /// {0} is the database file path and {1} the password. The Password clause must stay last,
        /// because GetConnectionString drops everything from the word Password onward to get a
        /// key-less string. foreign keys=True makes SQLite enforce the cascade rules in the create
        /// script.
        /// </summary>
        private const string ConnectionStringFormat = @"data source={0};version=3;failifmissing=False;foreign keys=True;PRAGMA journal_mode = MEMORY;Password={1}";

        /// <summary>
        /// The named connection DefaultConnection is replaced at once by a string built for
        /// dbFilePath, and building that string creates the file and its tables if the file is
        /// missing.
        /// </summary>
        public DataContext(String dbFilePath) : base("DefaultConnection")
        {
            // set the connection string
            this.Database.Connection.ConnectionString = GetConnectionString(dbFilePath);
           
            // A null initializer stops EF from creating or checking the database, so the schema
            // comes only from GetDbCreateScript.
            Database.SetInitializer<DataContext>(null);
        }
        
        public string ConnectionString()
        {
            return this.Database.Connection.ConnectionString;
        }

        /// <summary>
        /// Exposes the underlying ObjectContext, whose SaveChanges is what baseRepository.Commit
        /// calls.
        /// </summary>
        public ObjectContext ObjectContext()
        {
            return ((IObjectContextAdapter)this).ObjectContext;
        }

        public DbEntityEntry Entry<T>(T entity) where T: baseEntity
        {
            return base.Entry(entity);
        }

        public virtual IDbSet<T> DbSet<T>() where T : baseEntity
        {
            return base.Set<T>();
        }

        /// <summary>
        /// Each set property adds its type to the model; the table names are fixed in
        /// OnModelCreating.
        /// </summary>
        public DbSet<Setting> Settings { get; set; }
        public DbSet<Profile> Profiles { get; set; }

        public DbSet<DownloadItem> Downloads { get; set; }

        public DbSet<LibraryItem> Library { get; set; }

        /// <summary>
        /// Builds one SQL text with four CREATE TABLE statements, which GetConnectionString runs in
        /// a single command on a newly created file. Column names match the entity properties, and
        /// the Download and Library columns follow baseItem plus each subclass's own fields.
        /// </summary>
        private string GetDbCreateScript()
        {
            StringBuilder profileScript = new StringBuilder();
            profileScript.Append("CREATE TABLE Profile \n");
            profileScript.Append("  ( \n");
            profileScript.Append("     Msisdn      TEXT PRIMARY KEY NOT NULL, \n");
            profileScript.Append("     Fullname    TEXT NULL, \n");
            profileScript.Append("     DisplayName TEXT NULL, \n");
            profileScript.Append("     Email       TEXT NULL, \n");
            profileScript.Append("     LoggedIn    INTEGER NOT NULL DEFAULT 0, \n");
            profileScript.Append("     SessionToken  TEXT NULL, \n");
            profileScript.Append("     ZipCode     TEXT NULL, \n");
            profileScript.Append("     Country     TEXT NULL, \n");
            profileScript.Append("     StoreId     INTEGER NULL \n");
            profileScript.Append("  ); ");


            StringBuilder settingScript = new StringBuilder();
            // Each later script starts with a space and a newline, so the statements stay apart
            // once appended.
            settingScript.Append(" \n");
            settingScript.Append("CREATE TABLE Setting \n");
            settingScript.Append("  ( \n");
            settingScript.Append("     KEY       TEXT PRIMARY KEY NOT NULL, \n");
            settingScript.Append("     Value     TEXT NULL, \n");
            settingScript.Append("     ValueType TEXT NULL \n");
            settingScript.Append("  ); ");

            StringBuilder downloadScript = new StringBuilder();
            downloadScript.Append(" \n");
            downloadScript.Append("CREATE TABLE Download \n");
            downloadScript.Append("  ( \n");
            downloadScript.Append("     Id        INTEGER NOT NULL, \n");
            downloadScript.Append("     Msisdn    TEXT NULL, \n");
            downloadScript.Append("     Url       TEXT NOT NULL, \n");
            downloadScript.Append("     Title     TEXT NOT NULL, \n");
            downloadScript.Append("     Type      INTEGER NOT NULL, \n");
            downloadScript.Append("     Tags      TEXT NULL, \n");
            downloadScript.Append("     Mime      TEXT NOT NULL, \n");
            downloadScript.Append("     Image     TEXT NULL, \n");
            downloadScript.Append("     Owner     TEXT NULL, \n");
            downloadScript.Append("     Genre     TEXT NULL, \n");
            downloadScript.Append("     Minage    INTEGER NULL, \n");
            downloadScript.Append("     Maxage    INTEGER NULL, \n");
            downloadScript.Append("     ClaimCode TEXT NULL, \n");
            downloadScript.Append("     Desc      TEXT NULL, \n");
            downloadScript.Append("     Size      TEXT NULL, \n");
            downloadScript.Append("     BtnName   TEXT NULL, \n");
            downloadScript.Append("     File      INTEGER NOT NULL DEFAULT 0, \n");
            downloadScript.Append("     Name      TEXT NULL, \n");
            // The composite key matches the Id and Msisdn key order given by the Column attributes
            // in baseItem. With foreign keys on, deleting a Profile row also deletes its Download
            // and Library rows.
            downloadScript.Append("     PRIMARY KEY(Id, Msisdn), \n");
            downloadScript.Append("     FOREIGN KEY (Msisdn) REFERENCES Profile (Msisdn) ON DELETE CASCADE \n");
            downloadScript.Append("  ); ");

            StringBuilder libraryScript = new StringBuilder();
            libraryScript.Append(" \n");
            libraryScript.Append("CREATE TABLE Library \n");
            libraryScript.Append("  ( \n");
            libraryScript.Append("     Id                  INTEGER NOT NULL, \n");
            libraryScript.Append("     Msisdn              TEXT NULL, \n");
            libraryScript.Append("     Currency            TEXT NULL, \n");
            libraryScript.Append("     Price               REAL NULL, \n");
            libraryScript.Append("     Url                 TEXT NOT NULL, \n");
            libraryScript.Append("     Title               TEXT NOT NULL, \n");
            libraryScript.Append("     Type                INTEGER NOT NULL, \n");
            libraryScript.Append("     Tags                TEXT NULL, \n");
            libraryScript.Append("     Mime                TEXT NOT NULL, \n");
            libraryScript.Append("     Image               TEXT NULL, \n");
            libraryScript.Append("     Owner               TEXT NULL, \n");
            libraryScript.Append("     Genre               TEXT NULL, \n");
            libraryScript.Append("     Minage              INTEGER NULL, \n");
            libraryScript.Append("     Maxage              INTEGER NULL, \n");
            libraryScript.Append("     ClaimCode           TEXT NULL, \n");
            libraryScript.Append("     Desc                TEXT NULL, \n");
            libraryScript.Append("     Size                TEXT NULL, \n");
            libraryScript.Append("     BtnName             TEXT NULL, \n");
            libraryScript.Append("     Date_completed      DATETIME NULL, \n");
            libraryScript.Append("     Thumbnail           TEXT NULL, \n");
            libraryScript.Append("     Thumbnail_mime_type TEXT NULL, \n");
            libraryScript.Append("     Download            INTEGER NOT NULL DEFAULT 0, \n");
            libraryScript.Append("     PRIMARY KEY(Id, Msisdn), \n");
            libraryScript.Append("     FOREIGN KEY (Msisdn) REFERENCES Profile (Msisdn) ON DELETE CASCADE \n");
            libraryScript.Append("  ); ");

            // Appending a StringBuilder copies its text, giving Profile, Setting, Download and
            // Library in that order.
            return profileScript.Append(settingScript).Append(downloadScript).Append(libraryScript).ToString();
        }

        /// <summary>
        /// Returns the connection string for dbFilePath. If the file is missing, it first creates
        /// the file, sets the decrypted key on it and runs the create script.
        /// </summary>
        private string GetConnectionString (string dbFilePath)
        {
            string dbPwd = AppSecurity.Decrypt(ApplicationGlobals.Pass_DB3);

            string connectionString = string.Format(ConnectionStringFormat, dbFilePath, dbPwd);

            // Only a missing file leads to creation; an existing file is used as it is, whatever
            // tables it holds.
            if (!File.Exists(dbFilePath))
            {
                // CreateFile makes an empty file; the tables are added through the connection
                // below.
                SQLiteConnection.CreateFile(dbFilePath);

                //make pwd empty to create the DB
                string connStrNoPwd = connectionString.Substring(0, connectionString.IndexOf("Password"));

                // Cutting at Password turns a string ending in MEMORY;Password={key} into one
                // ending in MEMORY;. SetPassword before Open then sets the key for the new file.
                using (SQLiteConnection sqliteConnection = new SQLiteConnection(connStrNoPwd))
                {
                    sqliteConnection.SetPassword(dbPwd);
                    sqliteConnection.Open();

                    string createSQL = GetDbCreateScript();

                    using (SQLiteCommand command = new SQLiteCommand(createSQL, sqliteConnection))
                    {
                        command.ExecuteNonQuery();
                    }
                }

            }

            // With no key the Password clause is left out, so the file is opened unencrypted.
            return string.IsNullOrEmpty(dbPwd) ? connectionString.Substring(0, connectionString.IndexOf("Password")) : connectionString;
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without the pluralizing convention removed, EF would look for tables such as
            // Settings. The ToTable calls also map DownloadItem and LibraryItem to the tables
            // Download and Library from the script.
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.PluralizingTableNameConvention>();

            modelBuilder.Entity<Setting>().Map(s => s.ToTable("Setting"));
           
            modelBuilder.Entity<Profile>().Map(p => p.ToTable("Profile"));

            modelBuilder.Entity<DownloadItem>().Map(d => d.ToTable("Download"));

            modelBuilder.Entity<LibraryItem>().Map(l => l.ToTable("Library"));
        }
    }
}
