/*
 * Supplies the shared data context and lets callers set its file path first.
 */
namespace Intel.OBRORIO.LocalData
{
    public interface IDatabaseFactory
    {
        IDataContext Get();
        void SetDBPath(string dbpath);
    }
}
