using System;
using System.IO;
using System.Threading.Tasks;
using RenlaVik.Server;
using Xamarin.Essentials;
using Xunit;

namespace RenlaVik.Tests
{
    /// <summary>
    /// Starts the stand-in server (stubs/Server) in the test process once per run, on
    /// 127.0.0.1:443 with the state of its seed.json, and gives the app a fresh data folder.
    /// </summary>
    public sealed class StandInServerFixture : IAsyncLifetime
    {
        public StandInServer Server { get; private set; }

        public async Task InitializeAsync()
        {
            var dataFolder = Path.Combine(Path.GetTempPath(), "RenlaVik.Tests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataFolder);
            StandInHost.AppDataDirectory = dataFolder;
            // The app's database goes in LocalApplicationData: this run's own, beside its data.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dataFolder, "local"));
            Server = await StandInServer.StartAsync();
            Environment.SetEnvironmentVariable("SONDE_API_BASE_URL", "http://localhost:443/sonde");
        }

        public async Task DisposeAsync()
        {
            await Server.DisposeAsync();
        }
    }

    /// <summary>
    /// Tests that talk to the stand-in server share one server.
    /// </summary>
    [CollectionDefinition(Name)]
    public class StandInServerCollection : ICollectionFixture<StandInServerFixture>
    {
        public const string Name = "Stand-in server";
    }
}
