using Intel.OBRORIO.Infrastructure;

namespace Intel.OBRORIO.AccountManagement.ViewModels
{
    /// <summary>
    /// Empty interfaces that let Unity map each view to its own view model.
    /// </summary>
    public interface ILoginViewModel : IViewModel
    {
    }

    public interface IAccountSettingsViewModel : IViewModel
    {
    }

    public interface IChangePasswordViewModel : IViewModel
    {
    }

    public interface ISwitchUserViewModel : IViewModel
    {
    }
}
