/*
 * Wraps the store's HTTP endpoints with RestSharp: each public method pairs a fixed endpoint URL
 * and HTTP verb with its request object and hands them to Execute. Execute points a new client at
 * the URL, turns the request's non-null public properties into parameters by reflection, sends it,
 * and returns the deserialized body or throws ApplicationException. DownloadItem bypasses this and
 * fetches raw bytes from any URL.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using RestSharp;
using Intel.OBRORIO.DAL.DTO;

namespace Intel.OBRORIO.DAL
{
    public class ZentarioAPI : IZentarioAPI
    {
        /// <summary>
        /// Static, so the environment variable is read once when the type is first used; later
        /// changes don't alter any URL.
        /// </summary>
        private static string BASE_URL = Environment.GetEnvironmentVariable("OBRORIO_API_URL") ?? "https://api.paystore.example";
        private static string API_VERSION = "/v1";
        private static string PAYAPP_URL = BASE_URL;

        /// <summary>
        /// Instance URLs are built from the statics, which are set before any instance exists;
        /// PAYAPP_URL equals BASE_URL, so every endpoint shares one host.
        /// </summary>
        private string RDNVU_SIGNUP = string.Concat(BASE_URL, "/rendezvous.Api/signUp");
        private string LOG_IN = string.Concat(API_VERSION, "/payments/account/login");
        private string GET_CURRENT_USER = string.Concat(BASE_URL, "/rendezvous.Api/getCurrentUser");
        private string UPDATE_PROFILE = string.Concat(BASE_URL, API_VERSION, "/user/account/profile/reset.json");
        private string CHANGE_PASSWORD = string.Concat(BASE_URL, API_VERSION, "/user/account/password/reset.json");
        private string FORGOT_PASSWORD = string.Concat(BASE_URL, "/rendezvous.Api/forgotPass");
        private string RECOMMENDER = string.Concat(BASE_URL, "/rendezvous.Rendezvous/feed");
        private string DISCOVER_SEARCH = string.Concat(BASE_URL, "/rendezvous.rendezvous/search");
        private string POPULAR_ITEMS = string.Concat(BASE_URL, "/rendezvous.Rendezvous/popularFeed");
        private string ITEMS_URL = string.Concat(BASE_URL, "/rendezvous.Rendezvous/mockfeed");
        private string LIBRARY = string.Concat(PAYAPP_URL, API_VERSION, "/api/rmcs/transaction/history");
        private string CATEGORIES = string.Concat(PAYAPP_URL, API_VERSION, "/api/rmcs/store/categories");
        private string ITEM_DOWNLOAD_COUNT = string.Concat(PAYAPP_URL, API_VERSION, "/api/rmcs/transaction/count");
        private string LOG_ACTION = string.Concat(BASE_URL, "/rndvu/logaction");
        private string ITEM_URL = string.Concat(BASE_URL, API_VERSION, "/api/rmcs/item");
        private string CHECKOUT_URL = string.Concat(BASE_URL, API_VERSION, "/payments/new/checkout/buy");
        private string DOWNLOADLINK_URL = string.Concat(BASE_URL, API_VERSION, "/payments/new/checkout/validate");

        public SignUpResponse SignUp(SignUpRequest request)
        {
            return Execute<SignUpResponse, SignUpRequest>(new RestRequest(Method.POST), RDNVU_SIGNUP, request);
        }

        public LoginResponse Login(LoginRequest request)
        {
            // Login alone passes a path: LOG_IN is the resource and BASE_URL the client base, so
            // RestSharp joins them to BASE_URL/v1/payments/account/login. The other calls put the
            // whole URL on the client.
            return Execute<LoginResponse, LoginRequest>(new RestRequest(LOG_IN, Method.POST), BASE_URL, request);
        }

        public CurrentUserResponse GetCurrentUser(CurrentUserRequest request)
        {
            // For GET, RestSharp puts the added parameters in the query string, for example
            // ?msisdn=...&session_token=...; POST calls send them as form fields instead.
            return Execute<CurrentUserResponse, CurrentUserRequest>(new RestRequest(Method.GET), GET_CURRENT_USER, request);
        }

        public UpdateUserResponse UpdateUserProfile(UpdateUserRequest request)
        {
            return Execute<UpdateUserResponse, UpdateUserRequest>(new RestRequest(Method.POST), UPDATE_PROFILE, request);
        }

        public ChangePasswordResponse ChangePassword(ChangePasswordRequest request)
        {
            return Execute<ChangePasswordResponse, ChangePasswordRequest>(new RestRequest(Method.POST), CHANGE_PASSWORD, request);
        }

        public ResetPasswordResponse ResetPassword(ResetPasswordRequest request)
        {
            return Execute<ResetPasswordResponse, ResetPasswordRequest>(new RestRequest(Method.POST), FORGOT_PASSWORD, request);
        }

        public List<FeedResponse> Recommendations(RecommendedPopularRequest request)
        {
            // Value-type properties are never null, so storeId goes out even as 0; max is 10
            // unless the caller changes it.
            return Execute<List<FeedResponse>, RecommendedPopularRequest>(new RestRequest(Method.GET), RECOMMENDER, request);
        }

        public List<FeedPopularResponse> PopularItems(RecommendedPopularRequest request)
        {
            return Execute<List<FeedPopularResponse>, RecommendedPopularRequest>(new RestRequest(Method.GET), POPULAR_ITEMS, request);
        }

        public List<FeedResponse> GetItems(RecommendedPopularRequest request)
        {
            return Execute<List<FeedResponse>, RecommendedPopularRequest>(new RestRequest(Method.GET), ITEMS_URL, request);
        }

        public List<FeedResponse> SearchItems(FeedSearchRequest request)
        {
            // Sends inherited storeId, max and msisdn with query, filter and fmt; max defaults to
            // 50 and fmt to json, and null minage or maxage are left out.
            return Execute<List<FeedResponse>, FeedSearchRequest>(new RestRequest(Method.GET), DISCOVER_SEARCH, request);
        }

        public LibraryResponse GetLibrary(LibraryRequest request)
        {
            return Execute<LibraryResponse, LibraryRequest>(new RestRequest(Method.GET), LIBRARY, request);
        }

        public CategoriesResponse GetCategories(CategoriesRequest request)
        {
            return Execute<CategoriesResponse, CategoriesRequest>(new RestRequest(Method.GET), CATEGORIES, request);
        }

        public CheckUserDownloadResponse CheckUserDownloadsCount(CheckUserDownloadRequest request)
        {
            return Execute<CheckUserDownloadResponse, CheckUserDownloadRequest>(new RestRequest(Method.GET), ITEM_DOWNLOAD_COUNT, request);
        }

        public ItemResponse GetItem(ItemRequest request)
        {
            return Execute<ItemResponse, ItemRequest>(new RestRequest(Method.GET), ITEM_URL, request);
        }

        public CheckoutResponse AddItemToLibrary(CheckoutRequest request)
        {
            return Execute<CheckoutResponse, CheckoutRequest>(new RestRequest(Method.POST), CHECKOUT_URL, request);
        }

        public DownloadlinkResponse GetItemDownloadLink(DownloadlinkRequest request)
        {
            // DownloadlinkResponse has no properties, so nothing from the reply body reaches the
            // caller; LogAction works the same way.
            return Execute<DownloadlinkResponse, DownloadlinkRequest>(new RestRequest(Method.POST), DOWNLOADLINK_URL, request);
        }

        public LogActionResponse LogAction(LogActionRequest request)
        {
            return Execute<LogActionResponse, LogActionRequest>(new RestRequest(Method.GET), LOG_ACTION, request);
        }

        public byte[] DownloadItem(string itemUrl)
        {
            // Unlike Execute, this checks neither the content nor ErrorException; the caller gets
            // RawBytes as received.
            var client = new RestClient(itemUrl);
            var request = new RestRequest();
            IRestResponse response = client.Get(request);
            return response.RawBytes;
        }

        /// <summary>
        /// T needs a parameterless constructor for RestSharp's deserializer. The HTTP status code
        /// is never checked, so a non-success reply without an exception still returns whatever
        /// Data holds.
        /// </summary>
        private static T Execute<T, U>(RestRequest request, string url, U req) where T : new()
        {
            var client = new RestClient(url);
            AddParameters<U>(req, request);
            IRestResponse<T> response = client.Execute<T>(request);
            // Checked before ErrorException, so a body containing this text throws with the
            // authentication message even when a transport error is also present.
            if (response.Content.Contains("Authentication Failed"))
            {
                throw new ApplicationException("Authentication Failed", response.ErrorException);
            }
            if (response.ErrorException != null)
            {
                throw new ApplicationException("Error retrieving response.  Check inner details for more info.", response.ErrorException);
            }
            return response.Data;
        }

        /// <summary>
        /// Reads typeof(T), the compile-time type, not the object's runtime type: a
        /// FeedSearchRequest passed as RecommendedPopularRequest would send only storeId, max and
        /// msisdn. A null request adds nothing.
        /// </summary>
        private static void AddParameters<T>(T req, RestRequest request)
        {
            if (req == null)
            {
                return;
            }
            foreach (PropertyInfo property in typeof(T).GetProperties())
            {
                object value = property.GetValue(req, null);
                // Skipping nulls drops unset strings and empty nullables such as minage, while a
                // false bool or zero int is still sent.
                if (value != null)
                {
                    request.AddParameter(property.Name, value);
                }
            }
        }
    }
}
