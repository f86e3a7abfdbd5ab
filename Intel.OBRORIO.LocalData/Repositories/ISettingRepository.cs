namespace Intel.OBRORIO.LocalData.Repositories
{
    using Intel.OBRORIO.LocalData.Model;

    /// <summary>
    /// Query operations on setting repository
    /// </summary>
    public interface ISettingRepository : IRepository<Setting>
    {
        /// <summary>
        /// Gets the setting stored under the given key.
        /// </summary>
        Setting Get(string key);

        /// <summary>
        /// Inserts new instance if key is not found
        /// </summary>
        new void SaveOrUpdate(Setting entity);
    }
}
