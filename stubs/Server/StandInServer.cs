// Stand-in for the app's backend (every APISettings path), its maintenance and Lambda APIs, the
// Sonde API and a company sign-in provider: one web server on this machine, started by
// Program.cs or in-process by the tests.
using RenlaVik.Settings;
using RenlaVik.Server.Endpoints;

namespace RenlaVik.Server
{
    /// <summary>
    /// A running stand-in server. StartAsync starts one; State is what it holds, so a test can
    /// check what a test left there; DisposeAsync stops it.
    /// </summary>
    public sealed class StandInServer : IAsyncDisposable
    {
        #region Properties
        /// <summary>
        /// Where the Sonde API is served; SondeAPISettings.API_BASE_URL (the environment variable
        /// SONDE_API_BASE_URL) points the app at it.
        /// </summary>
        public const string SondePath = "/sonde";

        private readonly WebApplication _app;

        public ServerState State { get; }
        public string Url { get; }
        #endregion

        private StandInServer(WebApplication app, ServerState state, string url)
        {
            _app = app;
            State = state;
            Url = url;
        }

        #region Methods
        /// <summary>
        /// Starts a server on url (plain HTTP) with the state read from seedPath (seed.json beside
        /// the program when null). With logRequests each request is written to the console.
        /// </summary>
        public static async Task<StandInServer> StartAsync(string seedPath = null, string url = "http://127.0.0.1:443", bool logRequests = false)
        {
            var state = ServerState.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            var app = builder.Build();

            // One request at a time, so the endpoints share the state without locks.
            app.Use(async (context, next) =>
            {
                await state.Gate.WaitAsync();
                try
                {
                    await next(context);
                }
                finally
                {
                    state.Gate.Release();
                }
                if (logRequests)
                {
                    Console.WriteLine($"[stand-in server] {context.Request.Method} {context.Request.Path} -> {context.Response.StatusCode}");
                }
            });

            // Each base URL of the app's settings is served under its own path.
            var api = app.MapGroup(PathOf(APISettings.API_BASE_URL));
            var basic = api.MapGroup("").RequireBasic();
            var bearer = api.MapGroup("").RequireBearer(state);
            var maintenance = app.MapGroup(PathOf(APISettings.MAINTENANCE_LAMBDA_BASE_URL)).RequireBasic();
            var lambda = app.MapGroup(PathOf(APISettings.SONDE_LAMBDA_BASE_URL)).RequireBearer(state, 403);

            Accounts.Map(basic, bearer, state);
            Registration.Map(basic, bearer, state);
            Lookups.Map(basic, bearer, maintenance, api, state);
            Testing.Map(basic, bearer, state);
            MedicalHistory.Map(bearer, state);
            Orders.Map(bearer, state);
            Notifications.Map(bearer, state);
            Sonde.Map(app.MapGroup(SondePath), lambda, bearer, state);
            SignIn.Map(app.MapGroup("/sso"), state);

            await app.StartAsync();
            return new StandInServer(app, state, url);
        }

        /// <summary>
        /// Completes when the server is told to stop (Ctrl+C or SIGTERM in a program).
        /// </summary>
        public Task WaitForShutdownAsync()
        {
            return _app.WaitForShutdownAsync();
        }

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        private static string PathOf(string baseUrl)
        {
            return new Uri(baseUrl).AbsolutePath.TrimEnd('/');
        }
        #endregion
    }
}
