/*
 * Declares the account, feed, library, download and download-count calls that ZentarioAPI
 * implements, each taking a request object and returning the parsed reply; ZentarioAPI's extra
 * public calls are reachable only through the concrete type.
 */
using System.Collections.Generic;
using Intel.OBRORIO.DAL.DTO;

namespace Intel.OBRORIO.DAL
{
    public interface IZentarioAPI
    {
        SignUpResponse SignUp(SignUpRequest request);

        LoginResponse Login(LoginRequest request);

        CurrentUserResponse GetCurrentUser(CurrentUserRequest request);

        UpdateUserResponse UpdateUserProfile(UpdateUserRequest request);

        ChangePasswordResponse ChangePassword(ChangePasswordRequest request);

        List<FeedResponse> Recommendations(RecommendedPopularRequest request);

        List<FeedPopularResponse> PopularItems(RecommendedPopularRequest request);

        List<FeedResponse> GetItems(RecommendedPopularRequest request);

        LibraryResponse GetLibrary(LibraryRequest request);

        /// <summary>
        /// Takes a full URL instead of a request object and returns the raw body bytes.
        /// </summary>
        byte[] DownloadItem(string itemUrl);

        CheckUserDownloadResponse CheckUserDownloadsCount(CheckUserDownloadRequest request);
    }
}
