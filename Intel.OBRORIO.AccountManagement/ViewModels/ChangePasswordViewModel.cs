/*
 * Backs the change-password form. Its three required fields are validated through
 * SetAndValProperty, and submit sends the old and new passwords, together with the current user's
 * number, to the account service. A successful result returns to the account settings screen,
 * while a failure shows a message and leaves the form in place. IsBusy brackets the asynchronous
 * call, and the submit button stays disabled while offline or while any field has errors.
 */
using System.ComponentModel.DataAnnotations;
using System.Windows;
using Intel.OBRORIO.AccountManagement.Views;
using Intel.OBRORIO.DTO;
using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.Infrastructure.Services;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;

namespace Intel.OBRORIO.AccountManagement.ViewModels
{
    public class ChangePasswordViewModel : ValidatableModel, IChangePasswordViewModel, INavigationAware
    {
        private IAccountManagementService _service;
        private string _oldPassword;
        private string _newPassword;
        private string _confirmPassword;

        #region Public Members

        [Required]
        public string OldPassword
        {
            get { return _oldPassword; }
            set
            {
                SetAndValProperty(ref _oldPassword, value);
                // Each password setter re-queries SubmitCommand so that the button follows
                // HasErrors as the form is filled in.
                SubmitCommand.RaiseCanExecuteChanged();
            }
        }
        [Required]
        [Display(Name = "New Password")]
        public string NewPassword
        {
            get { return _newPassword; }
            set
            {
                SetAndValProperty(ref _newPassword, value);
                SubmitCommand.RaiseCanExecuteChanged();
            }
        }

        [Display(Name = "Confirm Password")]
        [Compare("NewPassword")]
        [Required]
        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            set
            {
                SetAndValProperty(ref _confirmPassword, value);
                SubmitCommand.RaiseCanExecuteChanged();
            }
        }

        public DelegateCommand SubmitCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }

        #endregion

        public ChangePasswordViewModel(IAccountManagementService service)
        {
            _service = service;
            SubmitCommand = new DelegateCommand(ChangePassword, CanSubmit);
            CancelCommand=new DelegateCommand(Cancel);
        }

        private void Cancel()
        {
            ApplicationCommands.NavigateCommand.Execute(typeof (AccountSettingsView));
        }

        private void ChangePassword()
        {
            Validate();
            if (HasErrors)
            {
                return;
            }
            // Compares the raw strings ordinally. On a mismatch it shows a message and sends
            // nothing.
            if (NewPassword != ConfirmPassword)
            {
                MessageBox.Show("Passwords do not match");
                return;
            }
            IsBusy = true;
            // The callback receives a bool. True navigates back to AccountSettingsView, and false
            // keeps the entered values so the user can try again.
            _service.ChangePasswordAsync((sender, result) =>
                {
                    IsBusy = false;
                    if (result)
                    {
                        MessageBox.Show("Password Changed Successfully");
                        ApplicationCommands.NavigateCommand.Execute(typeof (AccountSettingsView));
                    }
                    else
                    {
                        MessageBox.Show("Failed to Change Password");
                    }

                }, new ChangePasswordDto
                            {
                                Msisdn = ApplicationGlobals.CurrentUserMsisdn,
                                OldPassword = OldPassword,
                                NewPassword = NewPassword,
                                ConfirmPassword = ConfirmPassword
                            });

        }
        bool CanSubmit()
        {
            if (InternetAvailability.IsInternetAvailable())
            {
                return !HasErrors;
            }
            return false;
        }

        #region Implementation of INavigationAware

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning false means Prism never reuses this instance, so each visit creates a new
            // view rather than reusing one that still holds earlier passwords.
            return false;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
           
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
           
        }

        #endregion
    }
}
