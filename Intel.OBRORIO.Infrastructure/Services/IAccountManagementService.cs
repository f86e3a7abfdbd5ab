using System;
using System.Collections.Generic;
using Intel.OBRORIO.DTO;

namespace Intel.OBRORIO.Infrastructure.Services
{
    /// <summary>
    /// The Async methods return nothing and report only through their callback; a login result
    /// arrives wrapped in ServiceResult.
    /// </summary>
    public interface IAccountManagementService
    {
        void LoginAsync(EventHandler<ServiceResult<LoginResponseDto>> callback, LoginDto login);
        void Logout();
        ProfileDto GetLoggedInUser();
        void ChangePasswordAsync(EventHandler<bool> callback, ChangePasswordDto changePasswordDto);
        void UpdateAccountDetailsAsync(EventHandler<ProfileDto> callback, ProfileDto profileDto);
        List<ProfileDto> GetAllLocalUsers();
        ProfileDto SwitchToUser(string msisdn);
    }
}
