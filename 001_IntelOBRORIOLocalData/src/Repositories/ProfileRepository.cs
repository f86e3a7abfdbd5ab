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
        /// Updating works only when the entity is the instance already tracked, or no other
        /// instance with the same key is tracked.
        /// </summary>
        public override void SaveOrUpdate(Profile entity)
        {
            if (Get(entity.Msisdn) != null)
                _context.Entry(entity).State = EntityState.Modified;
            else // Insert new entity
                _context.DbSet<Profile>().Add(entity);
        }
    }
}
