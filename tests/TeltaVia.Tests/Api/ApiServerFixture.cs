using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Server;
using Xunit;

namespace TeltaVia.Tests.Api
{
    /// <summary>
    /// The server stand-in, started in this process on a free port with its seed.
    /// </summary>
    public class ApiServerFixture : IAsyncLifetime
    {
        private WebApplication _app;

        public string Url { get; private set; }

        public async Task InitializeAsync()
        {
            (_app, Url) = await TelematicsServer.StartAsync();
        }

        public async Task DisposeAsync()
        {
            await _app.DisposeAsync();
        }
    }
}
