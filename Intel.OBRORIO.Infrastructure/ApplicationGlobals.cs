using System;
using System.IO;

namespace Intel.OBRORIO.Infrastructure
{
    /// <summary>
    /// Values shared by every module. The session values (user, token, store) are kept in a file
    /// under BaseDataDirectory by Save, and read back from there the first time one is used, so a
    /// restart finds the last session.
    /// </summary>
    public static class ApplicationGlobals
    {
        private const string SessionFileName = "session.dat";

        private static string _baseDataDirectory =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OBRORIO");
        private static bool _loaded;
        private static string _currentUserMsisdn = string.Empty;
        private static string _sessionToken = string.Empty;
        private static int _storeId;

        /// <summary>The store API client id sent with every store request.</summary>
        public const string ClientId = "obrorio-desktop";

        /// <summary>How often one user may download one item.</summary>
        public const int DownloadLimit = 5;

        public const string WebStoreUrl = "https://store.paystore.example";

        /// <summary>The database key. None is held in this code, so the database is not encrypted.</summary>
        public const string Pass_DB3 = "";

        /// <summary>Where the database, the session and the downloaded content are kept.</summary>
        public static string BaseDataDirectory
        {
            get { return _baseDataDirectory; }
            set
            {
                _baseDataDirectory = value;
                _loaded = false;
            }
        }

        public static string CurrentUserMsisdn
        {
            get { Load(); return _currentUserMsisdn; }
            set { Load(); _currentUserMsisdn = value; }
        }

        public static string SessionToken
        {
            get { Load(); return _sessionToken; }
            set { Load(); _sessionToken = value; }
        }

        public static int StoreId
        {
            get { Load(); return _storeId; }
            set { Load(); _storeId = value; }
        }

        /// <summary>The folder that downloaded items and thumbnails are written to; created when missing.</summary>
        public static string GetContentFolder()
        {
            return Directory.CreateDirectory(Path.Combine(BaseDataDirectory, "Content")).FullName;
        }

        /// <summary>Persists the session values.</summary>
        public static void Save()
        {
            Load();
            Directory.CreateDirectory(BaseDataDirectory);
            File.WriteAllLines(Path.Combine(BaseDataDirectory, SessionFileName),
                               new[] { _currentUserMsisdn ?? string.Empty, _sessionToken ?? string.Empty, _storeId.ToString() });
        }

        private static void Load()
        {
            if (_loaded)
            {
                return;
            }
            _loaded = true;
            var path = Path.Combine(_baseDataDirectory, SessionFileName);
            var lines = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
            _currentUserMsisdn = lines.Length > 0 ? lines[0] : string.Empty;
            _sessionToken = lines.Length > 1 ? lines[1] : string.Empty;
            _storeId = lines.Length > 2 && int.TryParse(lines[2], out var storeId) ? storeId : 0;
        }
    }
}
