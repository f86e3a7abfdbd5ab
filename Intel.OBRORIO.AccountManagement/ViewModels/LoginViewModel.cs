using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Intel.OBRORIO.DTO;
using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.Infrastructure.Services;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;

namespace Intel.OBRORIO.AccountManagement.ViewModels
{
    /// <summary>
    /// Logs a user in with a country, a mobile number and a password; success is announced with
    /// LoggedInChangedEvent, a failure shows its message.
    /// </summary>
    public class LoginViewModel : ValidatableModel, ILoginViewModel
    {
        private readonly IAccountManagementService _service;
        private readonly IEventAggregator _eventAggregator;
        private CountryDto _country;
        private string _mobileNumber;
        private string _password;
        private string _message;

        public LoginViewModel(IAccountManagementService service, IEventAggregator eventAggregator)
        {
            _service = service;
            _eventAggregator = eventAggregator;
            // The one store this client knows, the same entry the service gives a number in
            // parentheses.
            Countries = new List<CountryDto> { new CountryDto { Display = "Ghana", StoreId = 66, Value = "+233", Code = "gh" } };
            // Starts on the only country, so Country passes its Required check without any user
            // choice.
            _country = Countries[0];
            // IsBusy gates the command, so a second login cannot start while one is pending.
            LoginCommand = new DelegateCommand(Login, () => !IsBusy);
        }

        public List<CountryDto> Countries { get; private set; }

        public DelegateCommand LoginCommand { get; private set; }

        [Required]
        public CountryDto Country
        {
            get { return _country; }
            set { SetAndValProperty(ref _country, value); }
        }

        [Required]
        public string MobileNumber
        {
            get { return _mobileNumber; }
            set { SetAndValProperty(ref _mobileNumber, value); }
        }

        [Required]
        public string Password
        {
            get { return _password; }
            set { SetAndValProperty(ref _password, value); }
        }

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        private void Login()
        {
            // Any invalid field returns here before a request is sent or IsBusy is set.
            Validate();
            if (HasErrors)
            {
                return;
            }
            IsBusy = true;
            // Cleared so a message from an earlier failure does not stay on screen during the
            // retry.
            Message = null;
            // Must follow each IsBusy change, or the button keeps its previous enabled state.
            LoginCommand.RaiseCanExecuteChanged();
            _service.LoginAsync((sender, result) =>
            {
                IsBusy = false;
                LoginCommand.RaiseCanExecuteChanged();
                // A null or empty message means success; any text is the failure reason shown to
                // the user.
                if (string.IsNullOrEmpty(result.Object.Message))
                {
                    _eventAggregator.GetEvent<LoggedInChangedEvent>().Publish(true);
                    return;
                }
                Message = result.Object.Message;
            }, new LoginDto { Country = Country, Msisdn = MobileNumber, Password = Password });
        }
    }
}
