namespace Intel.OBRORIO.LocalData.Repositories
{
    using System.Linq;

    /// <summary>
    /// Query and save operations on model
    /// </summary>
    public interface IRepository<T>
    {
        /// <summary>
        /// Gets all instances
        /// </summary>
        IQueryable<T> GetAll();

        /// <summary>
        /// Stages an Insert/Update
        /// </summary>
        void SaveOrUpdate(T entity);

        /// <summary>
        /// Stages an Delete
        /// </summary>
        void Delete(T entity);

        /// <summary>
        /// Creates a new object and copies source's properties into it
        /// </summary>
        T Copy(T entity);

        /// <summary>
        /// Persist all the changes made
        /// </summary>
        int Commit();
    }
}
