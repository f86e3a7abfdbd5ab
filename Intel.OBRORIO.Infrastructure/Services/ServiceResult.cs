namespace Intel.OBRORIO.Infrastructure.Services
{
    /// <summary>What an asynchronous service call hands to its callback.</summary>
    public class ServiceResult<T>
    {
        public ServiceResult(T obj)
        {
            Object = obj;
        }

        public T Object { get; private set; }
    }
}
