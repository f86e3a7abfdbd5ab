using Intel.OBRORIO.LocalData.Model;
using System;
using System.Data.Entity;
using System.Linq;

namespace Intel.OBRORIO.LocalData.Repositories
{
    //
    //Do not need to Commit this just stage changes
    //commit with downloadServices since the .db3 will be different for each user
    public class LibraryRepository : baseRepository<LibraryItem>, ILibraryRepository
    {

        public LibraryRepository()
            : this(new DatabaseFactory())
        { }

        public LibraryRepository(IDatabaseFactory databaseFactory)
            : base(databaseFactory)
        {
            
        }

        /// <summary>
        /// The query is deferred and runs when enumerated.
        /// </summary>
        public IQueryable<LibraryItem> GetByMsisdn(string msisdn)
        {
            return _context.DbSet<LibraryItem>().Where(d => d.Msisdn == msisdn);
        }

        /// <summary>
        /// Matches on Desc, Title or Tags, but only within the given user's items.
        /// </summary>
        public IQueryable<LibraryItem> Search(string msisdn, string searchTerm)
        {
            return _context.DbSet<LibraryItem>().Where(d => d.Msisdn == msisdn
                && (d.Desc.Contains(searchTerm) || d.Title.Contains(searchTerm) || d.Tags.Contains(searchTerm)));
        }

        /// <summary>
        /// Get tracks the row it loads, so an existing row is updated by copying the entity's values
        /// onto that tracked instance.
        /// </summary>
        public override void SaveOrUpdate(LibraryItem entity)
        {
            var existing = Get(entity.Id, entity.Msisdn);
            if (existing != null)
                _context.Entry(existing).CurrentValues.SetValues(entity);
            else // Insert new entity
                 _context.DbSet<LibraryItem>().Add(entity);
        }

        public LibraryItem Get(long id, string msisdn)
        {
            return _context.DbSet<LibraryItem>().Find(id, msisdn);
        }
    }
}
