/*
 * Manages user accounts by combining the remote API client, the local profile repository and the
 * process-wide ApplicationGlobals. Login, user switching and logout change which local profile is
 * flagged as logged in, commit the repository, then write the session token, store id and msisdn
 * into ApplicationGlobals and save them, so the globals track the current profile. Each public
 * ...Async method runs its private counterpart on a BackgroundWorker and hands the result to a
 * callback in the completion handler. Profile reads, refreshes and account updates use the same
 * repository, and results are mapped to ProfileDto with AutoMapper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Intel.OBRORIO.DAL;
using Intel.OBRORIO.DAL.DTO;
using System.Text.RegularExpressions;
using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.Infrastructure.Services;
using Intel.OBRORIO.LocalData.Repositories;
using Intel.OBRORIO.LocalData.Model;
using Intel.OBRORIO.DTO;
using Microsoft.Practices.Prism.Logging;
using AutoMapper;
using Category = Microsoft.Practices.Prism.Logging.Category;
using Profile = Intel.OBRORIO.LocalData.Model.Profile;

namespace Intel.OBRORIO.Services
{
    public class AccountManagementService : IAccountManagementService
    {
        #region Fields
        /// <summary>
        /// Status code the API returns on success for password changes and profile updates. It is
        /// compared as a string.
        /// </summary>
        private const string VALID_STATUS_CODE = "000";

        private IZentarioAPI _api;
        private IProfileRepository _profileRepository;        
        private ILoggerFacade _logger;
        #endregion

        #region Constructor

        public AccountManagementService(IZentarioAPI api, IProfileRepository profileRepository, ILoggerFacade logger)
        {
            _api = api;
            _profileRepository = profileRepository;
            _logger = logger;
        }

        #endregion

        #region Method Implementations
       
        /// <summary>
        /// Login catches its own exceptions, so the callback always receives a LoginResponseDto. It
        /// is built with no arguments on success and with a message on failure.
        /// </summary>
        public void LoginAsync(EventHandler<ServiceResult<LoginResponseDto>> callback, LoginDto login)
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (o, e) => { e.Result = Login(login); };
            bw.RunWorkerCompleted += (o, e) =>
            {
                callback(this, new ServiceResult<LoginResponseDto>((LoginResponseDto)e.Result));

            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Builds the msisdn the API expects. A number in parentheses is taken as complete and
        /// switches the login to a fixed country. Any other number is prefixed with the chosen
        /// country's dialling value after its leading zeros are dropped.
        /// </summary>
        private static LoginRequest GenerateLoginRequest(LoginDto login)
        {
            var loginReq = new LoginRequest()
            {
                password = login.Password,
            };

            // Matches digits wrapped in parentheses only, e.g. "(12345)", which becomes "12345" on
            // the next line. "12345" or "(12a)" take the else branch.
            var reg = new Regex(@"^\([0-9]+\)$");
            if (reg.IsMatch(login.Msisdn))
            {
                loginReq.msisdn = Regex.Replace(login.Msisdn, @"[()]", String.Empty);
                // Replaces the caller's Country. Login later reads it for the new profile's zip
                // code, country and store id, and for ApplicationGlobals.StoreId.
                login.Country = new CountryDto { Display = "Ghana", StoreId = 66, Value = "+233", Code = "gh" };
            }
            else
            {
                // With Country.Value "+44" and Msisdn "0712", this gives "+44712".
                loginReq.msisdn = login.Country.Value + Regex.Replace(login.Msisdn, @"^0+", String.Empty);

            }

            // The request carries no plus sign, so "+44712" becomes "44712".
            loginReq.msisdn = loginReq.msisdn.Replace("+", String.Empty);
            return loginReq;
        }
        private LoginResponseDto Login(LoginDto login)
        {
            try
            {
                var resp = _api.Login(GenerateLoginRequest(login));

                // Only status 1 counts as success. Any other value skips this block and ends at
                // the "Login Failed" response below.
                if (resp.status == 1)
                {
                    Profile profile = _profileRepository.Get(resp.msisdn);
                    // Only a profile not yet stored is built from the login country and the
                    // server's user record. An existing profile keeps its stored names, country
                    // and store id.
                    if (profile == null)
                    {
                        profile = new Profile()
                        {
                            ZipCode = login.Country.Value,
                            Email = resp.email,
                            Msisdn = resp.msisdn,
                            Country = login.Country.Display,
                            StoreId = login.Country.StoreId
                        };

                        var user = _api.GetCurrentUser(new CurrentUserRequest
                        {
                            msisdn = resp.msisdn,
                            session_token = resp.sessionToken
                        });

                        profile.Fullname = user.fullname;
                        profile.DisplayName = user.fullname;

                    }


                    profile.LoggedIn = true;
                    profile.SessionToken = resp.sessionToken;

                    
                    var prevprofile = _profileRepository.GetCurrent();

                    // A different profile that was current is logged out so it no longer carries
                    // the logged-in flag beside the new one. Its save is committed together with
                    // the new profile below.
                    if (null != prevprofile && prevprofile.Msisdn != profile.Msisdn)
                    {
                        prevprofile.LoggedIn = false;
                        _profileRepository.SaveOrUpdate(prevprofile);
                    }

                    // Both saves go through one Commit. The globals are written only after it, so
                    // an exception here skips them and lands in the catch.
                    _profileRepository.SaveOrUpdate(profile);
                    _profileRepository.Commit();

                    ApplicationGlobals.SessionToken = resp.sessionToken;
                    ApplicationGlobals.StoreId = login.Country.StoreId;
                    ApplicationGlobals.CurrentUserMsisdn = resp.msisdn;
                    ApplicationGlobals.Save();

                    return new LoginResponseDto();
                }
            }
            catch (Exception ex)
            {
                // The inner exception's message is logged at high priority when present. The
                // returned response still carries the outer exception's message.
                if (ex.InnerException != null)
                {
                    _logger.Log(ex.InnerException.Message, Category.Exception, Priority.High);
                }
                else
                {
                    _logger.Log(ex.Message, Category.Exception, Priority.Medium);
                }

                return new LoginResponseDto(ex.Message);
            }

            return new LoginResponseDto("Login Failed");
        }

        /// <summary>
        /// The globals are cleared and saved even when no profile is current.
        /// </summary>
        public void Logout()
        {
            var profile = _profileRepository.GetCurrent();

            if (null != profile)
            {
                profile.LoggedIn = false;
                _profileRepository.SaveOrUpdate(profile);
                _profileRepository.Commit();
            }

            ApplicationGlobals.SessionToken = string.Empty;
            ApplicationGlobals.StoreId = 0;
            ApplicationGlobals.CurrentUserMsisdn = string.Empty;
            ApplicationGlobals.Save();
        }

        public ProfileDto GetLoggedInUser()
        {

            var profile = _profileRepository.GetCurrent();

            // With no current profile or no internet connection, the stored profile (or null) is
            // mapped without calling the server.
            if (null != profile && InternetAvailability.IsInternetAvailable())
            {
                // Any exception from the refresh is swallowed, so the caller still gets the
                // locally stored profile.
                try
                {
                    var user = _api.GetCurrentUser(new CurrentUserRequest
                    {
                        session_token = profile.SessionToken,
                        msisdn = profile.Msisdn
                    });

                    // A reply with an empty msisdn leaves the stored profile and the globals
                    // untouched.
                    if (!string.IsNullOrWhiteSpace(user.msisdn))
                    {
                        profile.Fullname = user.fullname;
                        profile.Email = user.email;
                        // The server may issue a new session token, which is stored on the
                        // profile and in ApplicationGlobals, so later API calls use it.
                        profile.SessionToken = user.sessionToken;

                        _profileRepository.SaveOrUpdate(profile);
                        _profileRepository.Commit();
                        ApplicationGlobals.SessionToken = user.sessionToken;
                        ApplicationGlobals.Save();
                    }
                }
                catch
                {

                }
            }

            return Mapper.Map<ProfileDto>(profile);

        }


        public void ChangePasswordAsync(EventHandler<bool> callback, ChangePasswordDto changePasswordDto)
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (o, e) => { e.Result = ChangePassword(changePasswordDto); };
            bw.RunWorkerCompleted += (o, e) =>
            {
                // An exception in ChangePassword appears as e.Error. The short-circuit then skips
                // the cast of e.Result and reports false.
                callback(this, e.Error == null && (bool)e.Result);
            };
            bw.RunWorkerAsync();
        }

        private bool ChangePassword(ChangePasswordDto changePasswordDto)
        {
            var isValid = false;
            var changePasswordRequest = new ChangePasswordRequest()
            {
                msisdn = changePasswordDto.Msisdn,
                oldPassword = changePasswordDto.OldPassword,
                newPassword = changePasswordDto.NewPassword,
                confirmPassword = changePasswordDto.ConfirmPassword,
            };

            var changePasswordResponse = _api.ChangePassword(changePasswordRequest);

            // Only "000" counts as success; any other code is logged and reported as false. An
            // exception from the API call ends the worker, and the completion handler reports it
            // as false.
            if (changePasswordResponse.status_code == VALID_STATUS_CODE)
            {
                isValid = true;
            }
            else
            {
                _logger.Log(String.Format("Response from Change Password: {0}", changePasswordResponse.status_code),
                    Category.Exception, Priority.Low);
            }

            return isValid;
        }

        public void UpdateAccountDetailsAsync(EventHandler<ProfileDto> callback, ProfileDto profileDto)
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (o, e) => { e.Result = UpdateAccountDetails(profileDto); };
            bw.RunWorkerCompleted += (o, e) =>
            {
                // If the worker threw, the callback receives a new, empty ProfileDto instead of
                // the result.
                callback(this, e.Error == null ? (ProfileDto)e.Result : new ProfileDto());
            };
            bw.RunWorkerAsync();
        }

        private ProfileDto UpdateAccountDetails(ProfileDto profileDto)
        {
            // The result is the object that was passed in. Its MobileNumber is set to null to
            // signal failure: either a non-success status or no local profile for the msisdn in
            // the reply.
            ProfileDto result = profileDto;

            var updateUserRequest = new UpdateUserRequest()
            {
                msisdn = profileDto.MobileNumber,
                fullName = profileDto.FullName,
                email = profileDto.Email,
            };

            var updateUserResponse = _api.UpdateUserProfile(updateUserRequest);

            if (updateUserResponse.status_code == VALID_STATUS_CODE)
            {
                // The profile is looked up by the msisdn in the reply, not the one sent in the
                // request.
                var profile = _profileRepository.Get(updateUserResponse.user_msisdn);

                if (profile == null)
                {
                    _logger.Log(String.Format("Local user not found: {0}", updateUserResponse.user_msisdn),
                                    Category.Exception, Priority.Low);
                    result.MobileNumber = null;
                }
                else
                {
                    profile.Fullname = profileDto.FullName;
                    // The full name comes from the request, but the email comes from the reply.
                    // The stored profile and the result therefore hold the email the server
                    // returned.
                    profile.Email = updateUserResponse.user_email;

                    _profileRepository.SaveOrUpdate(profile);
                    _profileRepository.Commit();
                    result.Email = updateUserResponse.user_email;
                }
            }
            else
            {
                result.MobileNumber = null;
                _logger.Log(String.Format("Response from Update Account Details: {0}", updateUserResponse.status_code),
                                     Category.Exception, Priority.Low);
            }

            return result;
        }

        public List<ProfileDto> GetAllLocalUsers()
        {
            var profiles = _profileRepository.GetAll();
            // Profiles with a null Fullname are left out. Login fills Fullname from the server
            // when it first creates a profile.
            var res = from p in profiles where p.Fullname != null select p;
            return Mapper.Map<List<ProfileDto>>(res);

        }

        /// <summary>
        /// Switches users locally, reusing the stored session token without calling the server.
        /// Returns null when no profile exists for the msisdn.
        /// </summary>
        public ProfileDto SwitchToUser(string msisdn)
        {
            var profile = _profileRepository.Get(msisdn);

            if (profile == null)
            {
                _logger.Log(String.Format("Local user not found: {0}", msisdn), Category.Exception, Priority.Low);             
                return null;
            }

            var prevProfile = _profileRepository.GetCurrent();

            // The previous profile is logged out before the target is marked, and both saves are
            // committed in one Commit.
            if (prevProfile != null)
            {
                prevProfile.LoggedIn = false;
                _profileRepository.SaveOrUpdate(prevProfile);
            }

            profile.LoggedIn = true;
            _profileRepository.SaveOrUpdate(profile);
            _profileRepository.Commit();

            ApplicationGlobals.SessionToken = profile.SessionToken;
            // StoreId is nullable, and a missing value becomes 0, the same value Logout stores.
            ApplicationGlobals.StoreId = (int)(profile.StoreId?? 0);
            ApplicationGlobals.CurrentUserMsisdn = profile.Msisdn;
            ApplicationGlobals.Save();

            return Mapper.Map<ProfileDto>(profile);
        }

        #endregion
    }
}
