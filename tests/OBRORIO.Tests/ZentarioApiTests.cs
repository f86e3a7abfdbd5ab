using Intel.OBRORIO.DAL;
using Intel.OBRORIO.DAL.DTO;
using Xunit;

namespace OBRORIO.Tests
{
    /// <summary>
    /// The collection shares one ApiServer across these tests and runs them one at a time. Tests
    /// that stop the server or switch billing on must restore it, because later tests see the same
    /// server.
    /// </summary>
    [Collection("api")]
    public class ZentarioApiTests
    {
        private const string Ama = "233241234567";
        private readonly ApiServer _server;
        private readonly ZentarioAPI _api = new ZentarioAPI();

        public ZentarioApiTests(ApiServer server) => _server = server;

        private string Login(string msisdn = Ama, string password = "ama-pass1") =>
            _api.Login(new LoginRequest { msisdn = msisdn, password = password }).sessionToken;

        [Fact]
        public void SignUpAddsAUserThatCanLogIn()
        {
            // Each sign-up test uses its own msisdn. The server outlives the test, and a repeated
            // sign-up is refused, as the next assert shows.
            var resp = _api.SignUp(new SignUpRequest { msisdn = "233209990001", name = "Esi Owusu", password = "esi-1", email = "esi@example.com" });
            Assert.True(resp.response);
            Assert.Equal("new", resp.state);
            Assert.False(_api.SignUp(new SignUpRequest { msisdn = "233209990001", name = "Esi", password = "x" }).response);
            var login = _api.Login(new LoginRequest { msisdn = "233209990001", password = "esi-1" });
            Assert.Equal(1, login.status);
            Assert.Equal("esi@example.com", login.email);
        }

        [Fact]
        public void LoginWithAWrongPasswordOrUnknownUserFailsAuthentication()
        {
            var ex = Assert.Throws<ApplicationException>(() => Login(Ama, "wrong"));
            Assert.Equal("Authentication Failed", ex.Message);
            Assert.Throws<ApplicationException>(() => Login("233000000000", "ama-pass1"));
        }

        [Fact]
        public void GetCurrentUserAcceptsOnlyALiveSession()
        {
            var token = Login();
            var user = _api.GetCurrentUser(new CurrentUserRequest { msisdn = Ama, session_token = token });
            Assert.Equal(Ama, user.msisdn);
            Assert.Equal("Ama Mensah", user.fullname);
            var stale = _api.GetCurrentUser(new CurrentUserRequest { msisdn = Ama, session_token = "stale" });
            // A stale token gives back an empty user, not an exception.
            Assert.Null(stale.msisdn);
        }

        [Fact]
        public void UpdateUserProfileChangesWhatGetCurrentUserReturns()
        {
            _api.SignUp(new SignUpRequest { msisdn = "233209990002", name = "Yaw", password = "yaw-1", email = "yaw@example.com" });
            var resp = _api.UpdateUserProfile(new UpdateUserRequest { msisdn = "233209990002", fullName = "Yaw Asante", email = "yaw.asante@example.com" });
            Assert.Equal("000", resp.status_code);
            Assert.Equal("yaw.asante@example.com", resp.user_email);
            var token = Login("233209990002", "yaw-1");
            Assert.Equal("Yaw Asante", _api.GetCurrentUser(new CurrentUserRequest { msisdn = "233209990002", session_token = token }).fullname);
            // An unknown msisdn is reported through the status code, not by throwing.
            Assert.NotEqual("000", _api.UpdateUserProfile(new UpdateUserRequest { msisdn = "233000000000" }).status_code);
        }

        [Fact]
        public void ChangePasswordChangesWhatLoginAccepts()
        {
            _api.SignUp(new SignUpRequest { msisdn = "233209990003", name = "Abena", password = "old-1" });
            var wrongOld = _api.ChangePassword(new ChangePasswordRequest { msisdn = "233209990003", oldPassword = "nope", newPassword = "new-1", confirmPassword = "new-1" });
            Assert.NotEqual("000", wrongOld.status_code);
            var ok = _api.ChangePassword(new ChangePasswordRequest { msisdn = "233209990003", oldPassword = "old-1", newPassword = "new-1", confirmPassword = "new-1" });
            Assert.Equal("000", ok.status_code);
            Assert.NotNull(Login("233209990003", "new-1"));
            Assert.Throws<ApplicationException>(() => Login("233209990003", "old-1"));
        }

        [Fact]
        public void ResetPasswordKnowsOnlyKnownUsers()
        {
            Assert.True(_api.ResetPassword(new ResetPasswordRequest { msisdn = Ama }).response);
            Assert.False(_api.ResetPassword(new ResetPasswordRequest { msisdn = "233000000000" }).response);
        }

        [Fact]
        public void FeedsFollowTheStoreAndTheUsersLibrary()
        {
            // Ama's library already holds items, so nothing is recommended to her. An msisdn with
            // no library gets items 101 to 103.
            Assert.Empty(_api.Recommendations(new RecommendedPopularRequest { msisdn = Ama, storeId = 66 }));
            Assert.Equal(new[] { "101", "102", "103" },
                _api.Recommendations(new RecommendedPopularRequest { msisdn = "233209990004", storeId = 66 }).Select(f => f.id));
            // max caps the number of items returned.
            Assert.Equal(2, _api.GetItems(new RecommendedPopularRequest { msisdn = Ama, storeId = 66, max = 2 }).Count);
            Assert.Equal(3, _api.PopularItems(new RecommendedPopularRequest { msisdn = Ama, storeId = 66 }).Count);
            var found = _api.SearchItems(new FeedSearchRequest { msisdn = Ama, storeId = 66, query = "folk" });
            Assert.Equal("Folk Songs", Assert.Single(found).title);
        }

        [Fact]
        public void GetLibraryReturnsTheUsersItemsWithClaimCodes()
        {
            var lib = _api.GetLibrary(new LibraryRequest { msisdn = Ama, storeId = 66, client_id = "client" });
            Assert.Equal(3, lib.item_count);
            var pdf = lib.items.Single(i => i.item_id == 101);
            // Claim codes are specific to both the item and the user.
            Assert.Equal("CLM-101-AMA", pdf.claim_code);
            Assert.Equal("6-12", pdf.age_range);
            Assert.Equal("application/pdf", pdf.item_mime_type);
            // Download URLs point at the shared server's /files/ path.
            Assert.StartsWith(_server.Url + "/files/", pdf.url);
        }

        [Fact]
        public void GetCategoriesAndGetItemReadTheStore()
        {
            var cats = _api.GetCategories(new CategoriesRequest { client_id = "client", storeId = 66 });
            Assert.Contains(cats.categories, c => c.category.title == "Music" && c.category.genres[0].genre.title == "Folk");
            var item = _api.GetItem(new ItemRequest { itemId = 102, client_id = "client", storeId = 66 });
            Assert.Equal("Folk Songs", item.name);
            Assert.Equal("audio/wav", item.item_mime_type);
        }

        [Fact]
        public void DownloadsWithTheMsisdnAreCounted()
        {
            const string kofi = "233201112222";
            // storeId is left unset here.
            var url = _api.GetLibrary(new LibraryRequest { msisdn = kofi, client_id = "client" }).items[0].url;
            var before = _api.CheckUserDownloadsCount(new CheckUserDownloadRequest { msisdn = kofi, itemId = "101", client_id = "client" }).downloadCount;
            // "%2b" is an encoded "+", so the server receives "+233201112222". Only this download,
            // which carries the claim code and the msisdn, is expected to count. The bare download
            // below is not, which is why the count rises by exactly 1.
            var bytes = _api.DownloadItem(url + "?claimCode=CLM-101-KOFI&msisdn=%2b" + kofi);
            Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
            _api.DownloadItem(url);
            var after = _api.CheckUserDownloadsCount(new CheckUserDownloadRequest { msisdn = kofi, itemId = "101", client_id = "client" });
            Assert.Equal(before + 1, after.downloadCount);
        }

        [Fact]
        public void CheckoutAddsToTheLibraryOnlyWhenBillingPays()
        {
            const string kofi = "233201112222";
            var token = Login(kofi, "kofi-pass1");
            // This local function fetches the library again on every call, so each count reflects
            // the server's state at that moment.
            int Owned() => _api.GetLibrary(new LibraryRequest { msisdn = kofi, client_id = "client" }).item_count;
            var owned = Owned();
            var checkout = _api.AddItemToLibrary(new CheckoutRequest { referenceId = 103, itemPrice = 0, sessionToken = token, msisdn = kofi });
            // With billing off, asking for the link must leave the library unchanged.
            _api.GetItemDownloadLink(new DownloadlinkRequest { sessionToken = checkout.sessionToken, msisdn = kofi });
            Assert.Equal(owned, Owned());
            try
            {
                _server.SetBilling(true);
                _api.GetItemDownloadLink(new DownloadlinkRequest { sessionToken = checkout.sessionToken, msisdn = kofi });
                Assert.Equal(owned + 1, Owned());
            }
            finally
            {
                // Billing is switched off again even if an assert fails, so other tests on the
                // shared server do not see it on.
                _server.SetBilling(false);
            }
            // A stale session token makes the checkout throw.
            Assert.Throws<ApplicationException>(() => _api.AddItemToLibrary(new CheckoutRequest { referenceId = 103, sessionToken = "stale", msisdn = kofi }));
        }

        [Fact]
        public void LogActionIsAcceptedForAKnownUserOnly()
        {
            Assert.NotNull(_api.LogAction(new LogActionRequest { msisdn = Ama, itemId = "101", storeId = 66, action = "open" }));
            Assert.Throws<ApplicationException>(() => _api.LogAction(new LogActionRequest { msisdn = "233200000000", itemId = "101", storeId = 66, action = "open" }));
        }

        [Fact]
        public void AServerThatDoesNotAnswerRaisesAnError()
        {
            // The server is started again in finally, so later tests in the collection have it
            // running.
            _server.Stop();
            try
            {
                var ex = Assert.Throws<ApplicationException>(() => _api.ResetPassword(new ResetPasswordRequest { msisdn = Ama }));
                // The failure to reach the server is carried as the inner exception.
                Assert.NotNull(ex.InnerException);
            }
            finally
            {
                _server.Start();
            }
        }
    }
}
