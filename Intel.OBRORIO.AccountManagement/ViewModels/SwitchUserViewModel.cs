/*
 * Lets the user pick another locally stored profile and log in as it, publishing
 * LoggedInChangedEvent on success. The profile list and end-of-life flag are read once in the
 * constructor. The current user's number is captured on navigation; it both preselects that
 * profile and disables switching to it. Cancel returns to account settings when someone is logged
 * in and otherwise closes the application.
 */
using System.Collections.Generic;
using System.Windows;
using Intel.OBRORIO.AccountManagement.Views;
using Intel.OBRORIO.DTO;
using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.Infrastructure.Services;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;

namespace Intel.OBRORIO.AccountManagement.ViewModels
{
    public class SwitchUserViewModel : ISwitchUserViewModel, INavigationAware, IEOLAwareModel
    {
        private IEventAggregator _eventAggregator;
        private IAccountManagementService _service;
        private ISettingsService _settingsService;
        
        public DelegateCommand SwitchUserCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }

        public List<ProfileDto> UserProfiles
        {
            get { return _userProfiles; }
        }

        private List<ProfileDto> _userProfiles { get; set; }

        public string SwitchToMobileNumber
        {
            get { return _switchToMobileNumber; }
            set { _switchToMobileNumber = value; SwitchUserCommand.RaiseCanExecuteChanged(); }
        }

        public string _switchToMobileNumber;

        #region EOL

        private bool _isEOL;
        private string _currentUser;
        public bool IsEOL
        {
            get { return _isEOL; }
            set { _isEOL = value; }
        }
        public bool NotEOL
        {
            get { return !IsEOL; }
        }

        #endregion

        public bool ProfilesAvailable
        {
            // Both flags use the list loaded in the constructor, so they reflect the profiles
            // present when this view model was created.
            get { return _userProfiles.Count > 0; }
        }

        public bool NoProfilesAvailable
        {
            get { return _userProfiles.Count == 0; }
        }
        public SwitchUserViewModel(IAccountManagementService service, ISettingsService settingsService, IEventAggregator eventAggregator)
        {
            _service = service;
            _settingsService = settingsService;
            _eventAggregator = eventAggregator;
            _userProfiles = service.GetAllLocalUsers();
            _isEOL = settingsService.IsEOL();
            SwitchUserCommand=new DelegateCommand(SwitchUser, CanSwitchUser);
            CancelCommand=new DelegateCommand(Cancel);
        }

        private void Cancel()
        {
            // With no logged-in user there is no screen to return to, so cancelling exits the
            // application.
            if (_settingsService.IsLoggedIn())
            {
                ApplicationCommands.NavigateCommand.Execute(typeof (AccountSettingsView));
                return;
            }
            Application.Current.Shutdown();
        }

        private bool CanSwitchUser()
        {
            // Requires end-of-life mode, at least two local profiles, and a selection other than
            // the current user. For example, with profiles A and B and A logged in, selecting A
            // disables the command and selecting B enables it.
            return _isEOL && _userProfiles.Count > 1 && SwitchToMobileNumber!=_currentUser;
        }

        private void SwitchUser()
        {
            // A null result means the switch failed. Otherwise, subscribers to
            // LoggedInChangedEvent are told that a user is now logged in.
            var user = _service.SwitchToUser(SwitchToMobileNumber);
            if (user != null)
            {
                _eventAggregator.GetEvent<LoggedInChangedEvent>().Publish(true);
                return;
            }
            Xceed.Wpf.Toolkit.MessageBox.Show("Unable to login this user");
        }

        #region Implementation of INavigationAware

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Prism does not reuse this instance for later navigation requests.
            return false;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {

        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            var profile = _service.GetLoggedInUser();
            if (profile != null)
            {
                // Assignment runs right to left, so _currentUser is set before the property setter
                // raises CanExecuteChanged. As a result, the preselected current user leaves the
                // command disabled.
                SwitchToMobileNumber = _currentUser = profile.MobileNumber;
            }
        }

        #endregion
    }
}
