using System.Data.Entity;
using System.Linq;
using Intel.OBRORIO.LocalData.Model;

namespace Intel.OBRORIO.LocalData.Repositories
{
    public class ProfileRepository : baseRepository<Profile>, IProfileRepository
    {
        public ProfileRepository()
            : this(new DatabaseFactory())
        { }

        public ProfileRepository(IDatabaseFactory databaseFactory)
            : base(databaseFactory)
        {

        }
        public Profile Get(string msisdn)
        {
            return _context.DbSet<Profile>().Find(msisdn);
        }

        /// <summary>
        /// Returns null when no profile is logged in.
        /// </summary>
        public Profile GetCurrent()
        {
            return _context.DbSet<Profile>().FirstOrDefault(p => p.LoggedIn == true);
        }

        /// <summary>
        /// An existing row is updated by copying the entity's values onto the instance that Get
        /// tracks, whether or not it is the same instance.
        /// </summary>
        public override void SaveOrUpdate(Profile entity)
        {
            var existing = Get(entity.Msisdn);
            if (existing != null)
                _context.Entry(existing).CurrentValues.SetValues(entity);
            else // Insert new entity
                _context.DbSet<Profile>().Add(entity);
        }
    }
}
