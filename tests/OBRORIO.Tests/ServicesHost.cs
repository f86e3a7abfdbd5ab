using System.Data.SQLite;
using Intel.OBRORIO.DTO;
using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.Infrastructure.Services;
using Intel.OBRORIO.LocalData;
using Intel.OBRORIO.Services;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Logging;
using Unity;
using Xunit;

namespace OBRORIO.Tests
{
    /// <summary>
    /// Joins the services as the client's start does: a Unity container with the event aggregator
    /// and the logger, then ServicesModule, over a new data folder.
    /// </summary>
    public sealed class ServicesHost : IDisposable
    {
        public readonly UnityContainer Container = new UnityContainer();
        public readonly StringWriter Log = new StringWriter();
        public readonly string DataDir = Directory.CreateTempSubdirectory("obrorio-svc").FullName;

        public ServicesHost()
        {
            ApplicationGlobals.BaseDataDirectory = DataDir;
            var events = new EventAggregator();
            Container.RegisterInstance<IEventAggregator>(events);
            Container.RegisterInstance<ILoggerFacade>(new TextLogger(Log));
            // The program initialises the static mapper once per process; each host here does again.
            AutoMapper.Mapper.Reset();
            new ServicesModule(Container, events).Initialize();
        }

        public IAccountManagementService Account => Container.Resolve<IAccountManagementService>();
        public ILibraryService Library => Container.Resolve<ILibraryService>();
        public ISettingsService Settings => Container.Resolve<ISettingsService>();

        public static readonly CountryDto Ghana = new CountryDto { Display = "Ghana", StoreId = 66, Value = "+233", Code = "gh" };

        public LoginResponseDto Login(string number, string password, CountryDto country = null) =>
            Wait<ServiceResult<LoginResponseDto>>(cb => Account.LoginAsync(cb, new LoginDto { Msisdn = number, Password = password, Country = country ?? Ghana })).Object;

        public IList<ItemDto> GetLibrary(bool fromServer) =>
            Wait<ServiceResult<IList<ItemDto>>>(cb => Library.GetLibraryAsync(cb, ApplicationGlobals.StoreId, ApplicationGlobals.CurrentUserMsisdn, fromServer)).Object;

        /// <summary>Runs an asynchronous service call and waits for its callback.</summary>
        public static T Wait<T>(Action<EventHandler<T>> start)
        {
            var done = new TaskCompletionSource<T>();
            start((sender, result) => done.SetResult(result));
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(30)), "the callback did not come");
            return done.Task.Result;
        }

        /// <summary>A value read straight from the database file, past the context.</summary>
        public object Query(string sql, params object[] values)
        {
            using var conn = new SQLiteConnection(Container.Resolve<IDatabaseFactory>().Get().ConnectionString());
            conn.Open();
            var command = new SQLiteCommand(sql, conn);
            for (var i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
            return command.ExecuteScalar();
        }

        public void Dispose()
        {
            Container.Resolve<IDatabaseFactory>().Get().Dispose();
            SQLiteConnection.ClearAllPools();
            Directory.Delete(DataDir, true);
        }
    }
}
