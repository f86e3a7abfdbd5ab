using System;
using System.IO;
using System.Linq;
using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.Infrastructure.Services;
using Intel.OBRORIO.LocalData.Model;
using Intel.OBRORIO.LocalData.Repositories;
using Microsoft.Practices.Prism.Logging;

namespace Intel.OBRORIO.Services
{
    /// <summary>
    /// Client settings kept in the Setting table, and the logged-in state kept on the profiles.
    /// </summary>
    public class SettingsService : ISettingsService
    {
        private const string EULA_KEY = "EulaAccepted";
        /// <summary>
        /// End of life is a stored setting: nothing in this client sets it, and once it is set the
        /// client keeps to its local library.
        /// </summary>
        private const string EOL_KEY = "EndOfLife";
        private const string EPUB_ASSETS_FOLDER = "epub";

        private readonly ISettingRepository _settingRepository;
        private readonly IProfileRepository _profileRepository;
        private readonly ILoggerFacade _logger;

        public SettingsService(ISettingRepository settingRepository, IProfileRepository profileRepository, ILoggerFacade logger)
        {
            _settingRepository = settingRepository;
            _profileRepository = profileRepository;
            _logger = logger;
        }

        public bool IsEOL()
        {
            return IsSet(EOL_KEY);
        }

        /// <summary>
        /// A profile marked logged in means a user is; the session globals are loaded from it.
        /// </summary>
        public bool IsLoggedIn()
        {
            var profile = _profileRepository.GetCurrent();
            if (profile == null)
            {
                return false;
            }
            ApplicationGlobals.CurrentUserMsisdn = profile.Msisdn;
            ApplicationGlobals.SessionToken = profile.SessionToken;
            ApplicationGlobals.StoreId = (int)(profile.StoreId ?? 0);
            return true;
        }

        public bool IsEulaAccepted()
        {
            return IsSet(EULA_KEY);
        }

        public void AcceptEula()
        {
            var setting = _settingRepository.Get(EULA_KEY) ?? new Setting { Key = EULA_KEY, ValueType = typeof(bool).Name };
            setting.Value = bool.TrueString;
            _settingRepository.SaveOrUpdate(setting);
            _settingRepository.Commit();
        }

        public void RemoveEula()
        {
            var setting = _settingRepository.Get(EULA_KEY);
            if (setting != null)
            {
                _settingRepository.Delete(setting);
                _settingRepository.Commit();
            }
        }

        /// <summary>
        /// Makes sure the folder that EPUB items' reader assets are kept in exists in the content
        /// folder, and logs when it holds none. No source to fetch them from is named here.
        /// </summary>
        public void CheckForEpubAssets()
        {
            var folder = Directory.CreateDirectory(Path.Combine(ApplicationGlobals.GetContentFolder(), EPUB_ASSETS_FOLDER));
            if (!folder.EnumerateFileSystemInfos().Any())
            {
                _logger.Log(String.Format("No EPUB assets in {0}", folder.FullName), Category.Warn, Priority.Low);
            }
        }

        private bool IsSet(string key)
        {
            var setting = _settingRepository.Get(key);
            bool value;
            return setting != null && bool.TryParse(setting.Value, out value) && value;
        }
    }
}
