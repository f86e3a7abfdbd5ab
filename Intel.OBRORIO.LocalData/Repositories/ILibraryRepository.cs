namespace Intel.OBRORIO.LocalData.Repositories
{
    using System.Linq;
    using Intel.OBRORIO.LocalData.Model;

    /// <summary>
    /// Query operations on library items repository
    /// </summary>
    public interface ILibraryRepository : IRepository<LibraryItem>
    {
        /// <summary>
        /// Gets one library item by id, scoped to the given msisdn.
        /// </summary>
        LibraryItem Get(long id, string msisdn);
        IQueryable<LibraryItem> GetByMsisdn(string msisdn);
    }
}
