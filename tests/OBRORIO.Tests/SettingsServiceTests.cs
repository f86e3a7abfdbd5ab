using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.LocalData.Model;
using Intel.OBRORIO.LocalData.Repositories;
using Unity;
using Xunit;

namespace OBRORIO.Tests
{
    /// <summary>
    /// Tests in the "api" collection never run in parallel with each other. These tests share the
    /// static ApplicationGlobals with the API tests.
    /// </summary>
    [Collection("api"), Trait("Category", "Database")]
    public class SettingsServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh container and data
        /// folder.
        /// </summary>
        private readonly ServicesHost _host = new ServicesHost();

        public void Dispose() => _host.Dispose();

        [Fact]
        public void TheEulaIsAcceptedAndRemoved()
        {
            Assert.False(_host.Settings.IsEulaAccepted());
            _host.Settings.AcceptEula();
            Assert.True(_host.Settings.IsEulaAccepted());
            _host.Settings.RemoveEula();
            Assert.False(_host.Settings.IsEulaAccepted());
        }

        [Fact]
        public void LoggedInFollowsTheProfileAndLoadsItsSession()
        {
            Assert.False(_host.Settings.IsLoggedIn());
            _host.Login("0241234567", "ama-pass1");
            // The globals are cleared after login. The assertions below then show that IsLoggedIn
            // loads them again from the stored profile, and that they are not left over from
            // Login.
            ApplicationGlobals.CurrentUserMsisdn = string.Empty;
            ApplicationGlobals.StoreId = 0;
            Assert.True(_host.Settings.IsLoggedIn());
            // "0241234567" with Ghana's "+233" in place of the leading 0 gives "233241234567", and
            // 66 is Ghana's StoreId.
            Assert.Equal(("233241234567", 66), (ApplicationGlobals.CurrentUserMsisdn, ApplicationGlobals.StoreId));
        }

        [Fact]
        public void EndOfLifeIsReadFromTheStoredSetting()
        {
            Assert.False(_host.Settings.IsEOL());
            var settings = _host.Container.Resolve<ISettingRepository>();
            // The setting is written through the repository, past the service, and committed
            // before IsEOL is asked.
            settings.SaveOrUpdate(new Setting { Key = "EndOfLife", Value = "True", ValueType = "Boolean" });
            settings.Commit();
            Assert.True(_host.Settings.IsEOL());
        }

        [Fact]
        public void CheckForEpubAssetsMakesTheFolderAndLogsWhenItIsEmpty()
        {
            _host.Settings.CheckForEpubAssets();
            Assert.True(Directory.Exists(Path.Combine(ApplicationGlobals.GetContentFolder(), "epub")));
            Assert.Contains("No EPUB assets", _host.Log.ToString());
        }
    }
}
