using Intel.OBRORIO.LocalData.Model;
using System.Data.Entity;

namespace Intel.OBRORIO.LocalData.Repositories
{
    public class SettingRepository : baseRepository<Setting>, ISettingRepository
    {
        public SettingRepository()
            : this(new DatabaseFactory())
        { }

        public SettingRepository(IDatabaseFactory databaseFactory)
            : base(databaseFactory)
        {

        }
        /// <summary>
        /// Looks up by the Key primary key. Returns null if there is no such key.
        /// </summary>
        public Setting Get(string key)
        {
            return _context.DbSet<Setting>().Find(key);            
        }

        /// <summary>
        /// Inserts when the key is new, otherwise copies the entity's values onto the tracked row.
        /// Nothing is written until Commit.
        /// </summary>
        public override void SaveOrUpdate(Setting entity)
        {
            var existing = Get(entity.Key);
            if (existing != null)
                _context.Entry(existing).CurrentValues.SetValues(entity);
            else // Insert new entity
                _context.DbSet<Setting>().Add(entity);
        }
    }
}
