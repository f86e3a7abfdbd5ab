using System.Data.SQLite;
using Intel.OBRORIO.LocalData;
using Intel.OBRORIO.LocalData.Model;
using Intel.OBRORIO.LocalData.Repositories;
using Xunit;

namespace OBRORIO.Tests
{
    [Trait("Category", "Database")]
    public class LocalDataTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own temporary folder and database file.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("obrorio-db").FullName;
        private readonly DatabaseFactory _factory = new DatabaseFactory();

        public LocalDataTests() => _factory.SetDBPath(Path.Combine(_dir, "test.db3"));

        public void Dispose()
        {
            _factory.Get().Dispose();
            // Pooled connections can keep the file open, and clearing them lets the folder be
            // deleted.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(_dir, true);
        }

        private static LibraryItem Library(long id, string msisdn) =>
            new LibraryItem { Id = id, Msisdn = msisdn, Url = "u" + id, Title = "Title " + id, Mime = "application/pdf", Desc = "about " + id, Date_completed = new DateTime(2026, 3, 2) };

        private static DownloadItem Download(long id, string msisdn) =>
            new DownloadItem { Id = id, Msisdn = msisdn, Url = "d/" + id, Title = "Title " + id, Mime = "application/pdf", File = true };

        private ProfileRepository Profiles(params string[] msisdns)
        {
            var profiles = new ProfileRepository(_factory);
            foreach (var m in msisdns) profiles.SaveOrUpdate(new Profile { Msisdn = m, Fullname = "User " + m });
            profiles.Commit();
            return profiles;
        }

        [Fact]
        public void ANewDatabaseFileGetsTheFourTablesOfTheCreateScript()
        {
            // Opening a new file must create the four tables.
            using var conn = new SQLiteConnection(_factory.Get().ConnectionString());
            conn.Open();
            var tables = new List<string>();
            using (var reader = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", conn).ExecuteReader())
                while (reader.Read()) tables.Add(reader.GetString(0));
            Assert.Equal(new[] { "Download", "Library", "Profile", "Setting" }, tables);
            Assert.DoesNotContain("Password", _factory.Get().ConnectionString());
        }

        [Fact]
        public void ProfileSaveOrUpdateInsertsThenUpdatesAndGetCurrentFindsTheLoggedInOne()
        {
            var profiles = Profiles("111", "222");
            // Profiles are saved without LoggedIn, so none is current.
            Assert.Null(profiles.GetCurrent());
            var loaded = profiles.Get("222");
            loaded.LoggedIn = true;
            profiles.SaveOrUpdate(loaded);
            // Commit returns the number of changed rows, here one.
            Assert.Equal(1, profiles.Commit());
            // A fresh repository on the same factory must see the committed flag.
            Assert.Equal("222", new ProfileRepository(_factory).GetCurrent().Msisdn);
            Assert.Equal(2, profiles.GetAll().Count());
            // A new object with an existing Msisdn updates the row instead of adding one.
            profiles.SaveOrUpdate(new Profile { Msisdn = "111", Fullname = "Renamed" });
            profiles.Commit();
            Assert.Equal("Renamed", profiles.Get("111").Fullname);
        }

        [Fact]
        public void LibraryAndDownloadQueriesAreScopedToTheUser()
        {
            Profiles("111", "222");
            var library = new LibraryRepository(_factory);
            library.SaveOrUpdate(Library(1, "111"));
            library.SaveOrUpdate(Library(2, "111"));
            // The same Id is used for two users, because rows are keyed by Id and Msisdn together.
            library.SaveOrUpdate(Library(1, "222"));
            library.Commit();
            Assert.Equal(new long[] { 1, 2 }, library.GetByMsisdn("111").Select(i => i.Id).OrderBy(i => i));
            // Search also matches the Desc text. Only item 2 has "about 2".
            Assert.Single(library.Search("111", "about 2"));
            var loaded = library.Get(2, "111");
            loaded.Title = "Renamed";
            library.SaveOrUpdate(loaded);
            library.Commit();
            Assert.Equal("Renamed", library.GetByMsisdn("111").Single(i => i.Id == 2).Title);
            // A new object with an existing key also updates the row.
            var fresh = Library(2, "111");
            fresh.Title = "Again";
            library.SaveOrUpdate(fresh);
            library.Commit();
            Assert.Equal("Again", library.GetByMsisdn("111").Single(i => i.Id == 2).Title);

            var downloads = new DownloadRepository(_factory);
            downloads.SaveOrUpdate(Download(1, "111"));
            downloads.Commit();
            var freshDownload = Download(1, "111");
            freshDownload.Url = "e/1";
            downloads.SaveOrUpdate(freshDownload);
            downloads.Commit();
            Assert.Equal("e/1", downloads.Get(1, "111").Url);
            // The same Id under another msisdn is not found.
            Assert.Null(downloads.Get(1, "222"));
            Assert.Single(downloads.Search("111", "Title"));
            downloads.Delete(downloads.Get(1, "111"));
            downloads.Commit();
            Assert.Empty(downloads.GetByMsisdn("111"));
        }

        [Fact]
        public void SettingSaveOrUpdateInsertsThenUpdatesByKey()
        {
            var settings = new SettingRepository(_factory);
            settings.SaveOrUpdate(new Setting { Key = "EULA", Value = "True", ValueType = "bool" });
            settings.Commit();
            var loaded = settings.Get("EULA");
            loaded.Value = "False";
            settings.SaveOrUpdate(loaded);
            settings.Commit();
            Assert.Equal("False", new SettingRepository(_factory).Get("EULA").Value);
            settings.SaveOrUpdate(new Setting { Key = "EULA", Value = "True", ValueType = "bool" });
            settings.Commit();
            Assert.Equal("True", settings.Get("EULA").Value);
            Assert.Null(settings.Get("missing"));
        }

        [Fact]
        public void CopyMakesADetachedDeepClone()
        {
            var profiles = Profiles("111");
            var original = profiles.Get("111");
            // Copy gives a separate instance with the same values.
            var copy = profiles.Copy(original);
            Assert.NotSame(original, copy);
            Assert.Equal("User 111", copy.Fullname);
        }

        [Fact]
        public void DeletingAProfileDeletesItsLibraryAndDownloadRows()
        {
            var profiles = Profiles("111", "222");
            var library = new LibraryRepository(_factory);
            library.SaveOrUpdate(Library(1, "111"));
            // The library rows have no Commit of their own. The final count of one row shows a
            // later Commit wrote them.
            library.SaveOrUpdate(Library(1, "222"));
            var downloads = new DownloadRepository(_factory);
            downloads.SaveOrUpdate(Download(1, "111"));
            downloads.Commit();

            // Deleting profile 111 must also remove its Library and Download rows, while 222's
            // library row stays.
            profiles.Delete(profiles.Get("111"));
            profiles.Commit();

            using var conn = new SQLiteConnection(_factory.Get().ConnectionString());
            conn.Open();
            long Count(string table)
            {
                // The table name comes only from the fixed names passed below, and the msisdn is
                // bound as a parameter.
                var command = new SQLiteCommand($"SELECT COUNT(*) FROM {table} WHERE Msisdn = @msisdn", conn);
                command.Parameters.AddWithValue("@msisdn", "111");
                return (long)command.ExecuteScalar();
            }
            Assert.Equal(0, Count("Library"));
            Assert.Equal(0, Count("Download"));
            Assert.Equal(1L, (long)new SQLiteCommand("SELECT COUNT(*) FROM Library", conn).ExecuteScalar());
        }
    }
}
