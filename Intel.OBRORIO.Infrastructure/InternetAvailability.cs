using System;
using System.Net.Sockets;

namespace Intel.OBRORIO.Infrastructure
{
    /// <summary>
    /// The program is online when the store API server (the OBRORIO_API_URL setting, else the
    /// store's own URL) accepts a connection.
    /// </summary>
    public static class InternetAvailability
    {
        private const string DefaultApiUrl = "https://api.paystore.example";

        public static bool IsInternetAvailable()
        {
            try
            {
                var api = new Uri(Environment.GetEnvironmentVariable("OBRORIO_API_URL") ?? DefaultApiUrl);
                using (var client = new TcpClient())
                {
                    return client.ConnectAsync(api.Host, api.Port).Wait(TimeSpan.FromSeconds(2)) && client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
