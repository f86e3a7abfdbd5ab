using Intel.OBRORIO.DAL;
using Intel.OBRORIO.DAL.DTO;
using Intel.OBRORIO.DTO;
using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.LocalData.Model;
using Intel.OBRORIO.LocalData.Repositories;
using Unity;
using Xunit;

namespace OBRORIO.Tests
{
    /// <summary>
    /// The shared "api" collection gives every class one ApiServer, and xUnit runs a collection's
    /// tests one at a time. That matters because tests here stop and restart that server.
    /// </summary>
    [Collection("api"), Trait("Category", "Database")]
    public class AccountManagementServiceTests : IDisposable
    {
        private readonly ApiServer _server;
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own ServicesHost,
        /// disposed in Dispose.
        /// </summary>
        private readonly ServicesHost _host = new ServicesHost();

        public AccountManagementServiceTests(ApiServer server) => _server = server;

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// Signs the user up on the server and returns the number in parentheses, the form that
        /// logs in without a country prefix. For example, "233209990020" becomes "(233209990020)"
        /// with password "pw-233209990020".
        /// </summary>
        private static string NewUser(string msisdn, string name = "New User")
        {
            new ZentarioAPI().SignUp(new SignUpRequest { msisdn = msisdn, name = name, password = "pw-" + msisdn, email = msisdn + "@example.com" });
            return "(" + msisdn + ")";
        }

        [Fact]
        public void LoginWithACountryPrefixStoresTheProfileAndASessionThatARestartFinds()
        {
            // The local number "0241234567" is stored as "233241234567", with the leading 0
            // replaced by 233.
            Assert.Null(_host.Login("0241234567", "ama-pass1").Message);
            var user = _host.Account.GetLoggedInUser();
            Assert.Equal("233241234567", user.MobileNumber);
            Assert.Equal("Ama Mensah", user.FullName);
            var token = ApplicationGlobals.SessionToken;

            // Setting BaseDataDirectory again to the same folder stands in for a restart. The
            // stored msisdn, token and store id must come back unchanged.
            ApplicationGlobals.BaseDataDirectory = _host.DataDir;
            Assert.Equal("233241234567", ApplicationGlobals.CurrentUserMsisdn);
            Assert.Equal(token, ApplicationGlobals.SessionToken);
            Assert.Equal(66, ApplicationGlobals.StoreId);
        }

        [Fact]
        public void TheParenthesisedFormLogsInWithoutAPrefixAndASecondLoginLogsTheFirstOut()
        {
            _host.Login("0241234567", "ama-pass1");
            // An empty CountryDto together with the parenthesised number still logs in, with no
            // prefix added.
            Assert.Null(_host.Login("(233201112222)", "kofi-pass1", new CountryDto()).Message);
            var profiles = _host.Container.Resolve<IProfileRepository>();
            Assert.Equal("233201112222", profiles.GetCurrent().Msisdn);
            Assert.Equal(66L, profiles.GetCurrent().StoreId);
            // Only one profile row may have LoggedIn set, so Ama's login has been cleared.
            Assert.Equal(1L, _host.Query("SELECT COUNT(*) FROM Profile WHERE LoggedIn = @p0", true));
        }

        [Fact]
        public void AWrongPasswordGivesTheServersMessageAndStoresNothing()
        {
            Assert.Equal("Authentication Failed", _host.Login("0241234567", "wrong").Message);
            Assert.Null(_host.Account.GetLoggedInUser());
            // The server's message is returned to the caller, and the exception is also written to
            // the log.
            Assert.Contains("EXCEPTION", _host.Log.ToString());
        }

        [Fact]
        public void LogoutClearsTheSession()
        {
            _host.Login("0241234567", "ama-pass1");
            _host.Account.Logout();
            Assert.Null(_host.Account.GetLoggedInUser());
            Assert.Equal(string.Empty, ApplicationGlobals.CurrentUserMsisdn);
            // Logout resets the globals to an empty msisdn and store id 0, not to null.
            Assert.Equal(0, ApplicationGlobals.StoreId);
        }

        [Fact]
        public void GetLoggedInUserIsRefreshedOnlineAndCachedOffline()
        {
            _host.Login(NewUser("233209990020", "Old Name"), "pw-233209990020");
            var loginToken = ApplicationGlobals.SessionToken;
            // The profile changes on the server after login. The next read must fetch it and renew
            // the session token in both the profile row and the globals.
            new ZentarioAPI().UpdateUserProfile(new UpdateUserRequest { msisdn = "233209990020", fullName = "New Name" });
            Assert.Equal("New Name", _host.Account.GetLoggedInUser().FullName);
            var renewed = _host.Container.Resolve<IProfileRepository>().Get("233209990020").SessionToken;
            Assert.NotEqual(loginToken, renewed);
            Assert.Equal(renewed, ApplicationGlobals.SessionToken);
            // The finally block restarts the shared server so later tests in the collection find
            // it running.
            _server.Stop();
            try
            {
                Assert.Equal("New Name", _host.Account.GetLoggedInUser().FullName);
            }
            finally
            {
                _server.Start();
            }
        }

        [Fact]
        public void ChangePasswordIsRefusedForAWrongOldPasswordAndAcceptedOtherwise()
        {
            NewUser("233209990021");
            bool Change(string old) => ServicesHost.Wait<bool>(cb => _host.Account.ChangePasswordAsync(cb, new ChangePasswordDto
                { Msisdn = "233209990021", OldPassword = old, NewPassword = "changed", ConfirmPassword = "changed" }));
            Assert.False(Change("wrong"));
            Assert.True(Change("pw-233209990021"));
            Assert.Null(_host.Login("(233209990021)", "changed").Message);
            _server.Stop();
            try
            {
                // With the server down, the change is refused even with the correct old password.
                Assert.False(Change("changed"));
            }
            finally
            {
                _server.Start();
            }
        }

        [Fact]
        public void UpdateDetailsStoresTheServersAnswerAndFailsWithNoLocalProfile()
        {
            _host.Login(NewUser("233209990022"), "pw-233209990022");
            ProfileDto Update(string msisdn) => ServicesHost.Wait<ProfileDto>(cb => _host.Account.UpdateAccountDetailsAsync(cb,
                new ProfileDto { MobileNumber = msisdn, FullName = "Adwoa Darko", Email = "adwoa@example.com" }));
            var updated = Update("233209990022");
            Assert.Equal("233209990022", updated.MobileNumber);
            Assert.Equal("adwoa@example.com", _host.Container.Resolve<IProfileRepository>().Get("233209990022").Email);
            Assert.Equal("Adwoa Darko", _host.Query("SELECT Fullname FROM Profile WHERE Msisdn = @p0", "233209990022"));
            // Kofi never logged in during this test, so he has no local profile and the update
            // returns an empty DTO.
            Assert.Null(Update("233201112222").MobileNumber);
            _server.Stop();
            try
            {
                Assert.Null(Update("233209990022").MobileNumber);
            }
            finally
            {
                _server.Start();
            }
        }

        [Fact]
        public void LocalUsersLeaveOutProfilesWithoutANameAndSwitchToUserKnowsOnlyLocalOnes()
        {
            var profiles = _host.Container.Resolve<IProfileRepository>();
            // A profile without a name must not appear in GetAllLocalUsers.
            profiles.SaveOrUpdate(new Profile { Msisdn = "233000000001" });
            profiles.Commit();
            _host.Login("0241234567", "ama-pass1");
            var amaToken = ApplicationGlobals.SessionToken;
            _host.Login("(233201112222)", "kofi-pass1");
            Assert.Equal(new[] { "233201112222", "233241234567" }, _host.Account.GetAllLocalUsers().Select(p => p.MobileNumber).OrderBy(m => m));

            Assert.Equal("Ama Mensah", _host.Account.SwitchToUser("233241234567").FullName);
            Assert.Equal("233241234567", ApplicationGlobals.CurrentUserMsisdn);
            Assert.Equal(amaToken, ApplicationGlobals.SessionToken);
            Assert.Equal("233241234567", profiles.GetCurrent().Msisdn);
            // A number with no local profile gives null.
            Assert.Null(_host.Account.SwitchToUser("233999999999"));
        }
    }
}
