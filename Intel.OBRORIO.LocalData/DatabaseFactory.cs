/*
 * Creates one DataContext on the first Get and returns that same context afterward. It uses
 * OBRORIO.db3 in the base data directory unless SetDBPath ran earlier, and repositories built from
 * the same factory share one context and change set.
 */
using Intel.OBRORIO.Infrastructure;
using System.IO;

namespace Intel.OBRORIO.LocalData
{
    public class DatabaseFactory : IDatabaseFactory
    {
        private const string _databaseName = "OBRORIO.db3";
        private string _databasePath;

        private IDataContext _datacontext;

        public DatabaseFactory()
        {
            _databasePath = Path.Combine(ApplicationGlobals.BaseDataDirectory, _databaseName);
        }

        public IDataContext Get()
        {
            return _datacontext ?? (_datacontext = new DataContext(_databasePath));
        }

        public void SetDBPath(string dbpath)
        {
            _databasePath = dbpath;
        }
    }
}
