namespace Intel.OBRORIO.Infrastructure.Services
{
    public interface ISettingsService
    {
        /// <summary>Whether the client has reached end of life: then only the local library is used.</summary>
        bool IsEOL();
        bool IsLoggedIn();
        bool IsEulaAccepted();
        void AcceptEula();
        void RemoveEula();
        void CheckForEpubAssets();
    }
}
