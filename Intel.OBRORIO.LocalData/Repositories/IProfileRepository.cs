namespace Intel.OBRORIO.LocalData.Repositories
{
    using Intel.OBRORIO.LocalData.Model;
    
    /// <summary>
    /// Query operations on profiles repository
    /// </summary>
    public interface IProfileRepository : IRepository<Profile> 
    {
        /// <summary>
        /// Gets the profile whose identity is the given msisdn.
        /// </summary>
        Profile Get(string msisdn);

        /// <summary>
        /// Gets current msisdn identity
        /// </summary>
        Profile GetCurrent();
    }
}
