using Intel.OBRORIO.LocalData.Model;
using System;
using System.Data.Entity;
using System.Linq;

namespace Intel.OBRORIO.LocalData.Repositories
{
    public interface IDownloadRepository : IRepository<DownloadItem>
    {
        DownloadItem Get(long id, string msisdn);
        IQueryable<DownloadItem> GetByMsisdn(string msisdn);
    }

    //
    //Do not need to Commit this just stage changes
    //commit with downloadServices since the .db3 will be different for each user
    public class DownloadRepository : baseRepository<DownloadItem>, IDownloadRepository
    {

        public DownloadRepository()
            : this(new DatabaseFactory())
        { }

        public DownloadRepository(IDatabaseFactory databaseFactory)
            : base(databaseFactory)
        {
            
        }

        /// <summary>
        /// Find checks tracked entities first, then queries. Returns null if no row matches.
        /// </summary>
        public DownloadItem Get(long id, string msisdn)
        {
            return _context.DbSet<DownloadItem>().Find(id, msisdn);
        }

        public IQueryable<DownloadItem> GetByMsisdn(string msisdn)
        {
            return _context.DbSet<DownloadItem>().Where(d => d.Msisdn == msisdn);
        }

        /// <summary>
        /// Contains on a null column gives no match rather than an error, because the query runs as
        /// SQL.
        /// </summary>
        public IQueryable<DownloadItem> Search(string msisdn, string searchTerm)
        {
            return _context.DbSet<DownloadItem>().Where(d => d.Msisdn == msisdn 
                && (d.Desc.Contains(searchTerm) || d.Title.Contains(searchTerm) || d.Tags.Contains(searchTerm)));
        }

        /// <summary>
        /// Get tracks the row it loads, so an existing row is updated by copying the entity's values
        /// onto that tracked instance, whether or not it is the same instance.
        /// </summary>
        public override void SaveOrUpdate(DownloadItem entity)
        {
            var existing = Get(entity.Id, entity.Msisdn);
            if (existing != null)
                _context.Entry(existing).CurrentValues.SetValues(entity);
            else // Insert new entity
                _context.DbSet<DownloadItem>().Add(entity);
        }
    }
}
