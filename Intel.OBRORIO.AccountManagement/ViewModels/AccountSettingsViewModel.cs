/*
 * Backs the account settings screen. It shows the logged-in user's name, mobile number and e-mail,
 * submits edits to the account service, and opens the change-password, update-details and
 * switch-user screens through ApplicationCommands.NavigateCommand. The local user list and the
 * end-of-life flag are read once in the constructor, while the profile fields are refilled from
 * the service on every navigation to the screen. Commands that reach the server are enabled only
 * while InternetAvailability reports a connection, and switching user is enabled only in
 * end-of-life mode.
 */
using System.Collections.Generic;
using System.Windows;
using Intel.OBRORIO.AccountManagement.Views;
using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.Infrastructure.Services;
using Intel.OBRORIO.DTO;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using System.ComponentModel.DataAnnotations;


namespace Intel.OBRORIO.AccountManagement.ViewModels
{
    public class AccountSettingsViewModel : ValidatableModel, IAccountSettingsViewModel, INavigationAware,IEOLAwareModel
    {
        #region Private Members

        private IAccountManagementService _service;
        private string _name;
        public string _mobileNumber;
        public string _email;
        public string _switchToMobileNumber;

        #endregion

        #region Public Members

        public DelegateCommand SubmitCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }
        public DelegateCommand ChangePasswordCommand { get; private set; }
        public DelegateCommand UpdateAccountDetailsCommand { get; private set; }
        public DelegateCommand SwitchUserCommand { get; private set; }
        
        #endregion

        public AccountSettingsViewModel(IAccountManagementService service, ISettingsService settingsService)
        {
            _service = service;
            SubmitCommand = new DelegateCommand(SubmitDetails, CanSubmit);
            CancelCommand = new DelegateCommand(Cancel);
            ChangePasswordCommand = new DelegateCommand(ChangePassword,Online);
            UpdateAccountDetailsCommand = new DelegateCommand(UpdateDetails,Online);
            // Enablement depends only on IsEOL, which is read once at construction.
            SwitchUserCommand = new DelegateCommand(SwitchUser,CanSwitchUser);
            _userProfiles = service.GetAllLocalUsers();
            _isEOL = settingsService.IsEOL();
        }

        private void Cancel()
        {
            ApplicationCommands.NavigateCommand.Execute(typeof (AccountSettingsView));
        }


        /// <summary>
        /// Enabled only with a connection and no validation errors. The Name and Email setters
        /// re-raise CanExecuteChanged so that the button follows edits to those fields.
        /// </summary>
        bool CanSubmit()
        {
            if (InternetAvailability.IsInternetAvailable())
            {
                return !HasErrors;
            }
            return false;
        }

        private void SubmitDetails()
        {
            // Validates again before sending, so a submit with errors stops here without calling
            // the service.
            Validate();
            if (HasErrors)
            {
                return;
            }
            IsBusy = true;
            _service.UpdateAccountDetailsAsync((sender, result) =>
            {
                // Cleared first so that the busy state ends on both the failure path and the
                // success path.
                IsBusy = false;
                // The service result is judged by its MobileNumber: a blank number counts as
                // failure and anything else as success. On success the screen is reloaded by
                // navigating to AccountSettingsView.
                if (string.IsNullOrWhiteSpace(result.MobileNumber))
                {
                    MessageBox.Show("Failed to Update Details");
                    return;
                }
                MessageBox.Show("Details Updated Successfully");
                ApplicationCommands.NavigateCommand.Execute(typeof(AccountSettingsView));
             }, new ProfileDto{MobileNumber = MobileNumber, FullName = Name, Email = Email});
        }
        private bool Online()
        {
            return InternetAvailability.IsInternetAvailable();
        }
        private void ChangePassword()
        {
            ApplicationCommands.NavigateCommand.Execute(typeof (ChangePasswordView));
        }

        private void UpdateDetails()
        {
            ApplicationCommands.NavigateCommand.Execute(typeof (UpdateAccountDetailsView)); 
        }

        private bool CanSwitchUser()
        {
            return IsEOL;
        }
        private void SwitchUser()
        {
            ApplicationCommands.NavigateCommand.Execute(typeof (SwitchUserView));
        }

        #region Implementation of INavigationAware

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Prism reuses this instance only while it still shows the current user's number.
            // After a user switch the numbers differ, and a new view is created instead.
            return ApplicationGlobals.CurrentUserMsisdn==MobileNumber;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            var profile = _service.GetLoggedInUser();
            // With no logged-in user the screen cannot be filled, so the app logs out instead.
            if (profile == null)
            {
                ApplicationCommands.LogOutCommand.Execute(null);
                return;
            }
            Name = profile.FullName;
            // Both numbers start as the logged-in user's number. MobileNumber is also the value
            // IsNavigationTarget compares when deciding whether to reuse this instance.
            MobileNumber = SwitchToMobileNumber = profile.MobileNumber;
            Email = profile.Email;
        }

        #endregion

        #region Properties

        public List<ProfileDto> UserProfiles
        {
            get { return _userProfiles; }
        }

        /// <summary>
        /// Filled once in the constructor from GetAllLocalUsers. A reused instance keeps this list
        /// across later navigations.
        /// </summary>
        private List<ProfileDto> _userProfiles { get; set; } 

        [Required]
        public string Name
        {
            get { return _name; }
            set { SetAndValProperty(ref _name, value); SubmitCommand.RaiseCanExecuteChanged(); }
        }

        [Required]
        public string MobileNumber
        {
            get { return _mobileNumber; }
            set { SetAndValProperty(ref _mobileNumber, value); } 
        }

        [DataType(DataType.EmailAddress)]
        [OBRORIOEmailAddress]
        public string Email
        {
            get { return _email; }
            set { SetAndValProperty(ref _email, value); SubmitCommand.RaiseCanExecuteChanged(); }
        }

        public string SwitchToMobileNumber
        {
            get { return _switchToMobileNumber; }
            set { SetAndValProperty(ref _switchToMobileNumber, value);  SwitchUserCommand.RaiseCanExecuteChanged(); }
        }

        /// <summary>
        /// Read from the settings service once in the constructor. The setter raises no change
        /// notification, so SwitchUserCommand is re-queried only when SwitchToMobileNumber changes.
        /// </summary>
        private bool _isEOL;

        public bool IsEOL
        {
            get { return _isEOL; }
            set { _isEOL = value; }
        }

        public bool NotEOL
        {
            get { return !_isEOL; }
        }

        #endregion
    }
}
