/*
 * Tests the update check by pointing the program's update base address at a local HTTP server and
 * inspecting the WebFile that WebContentFacade.CheckForUpdates returns. The setting is reached
 * through reflection and is static state that each test overwrites before checking. The server
 * answers dataFile.txt with the given listing and any other path with a fixed notes page.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace TordeZo.BuildingAcoustics.Tests
{
    public class UpdateCheckTests
    {
        // Properties.Settings is internal; naming it here makes Mono abort while loading the
        // program's friend assemblies (its ThemeInfo attribute needs PresentationFramework).
        private static readonly object Settings = typeof(WebFile).Assembly
            .GetType("TordeZo.BuildingAcoustics.Properties.Settings").GetProperty("Default").GetValue(null);

        private static void PointAt(string address) =>
            Settings.GetType().GetProperty("UpdateBaseAddress").SetValue(Settings, address);

        /// <summary>
        /// Binding port 0 lets the OS pick a free loopback port, which is released and returned for
        /// later use.
        /// </summary>
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // Serves the listing as dataFile.txt and "<p>notes</p>" for any other file.
        private static async Task<WebFile> CheckAgainst(string listing)
        {
            var address = $"http://127.0.0.1:{FreePort()}/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(address);
                listener.Start();
                // The discarded background loop answers requests until the listener stops.
                _ = Task.Run(async () =>
                {
                    while (listener.IsListening)
                    {
                        var ctx = await listener.GetContextAsync();
                        var body = Encoding.UTF8.GetBytes(ctx.Request.Url.AbsolutePath == "/dataFile.txt" ? listing : "<p>notes</p>");
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                        ctx.Response.Close();
                    }
                });
                PointAt(address);
                // Awaiting inside the using block keeps the listener open until the check
                // finishes.
                return await WebContentFacade.CheckForUpdates();
            }
        }

        [Fact]
        public async Task NewerVersionIsOfferedWithItsNotes()
        {
            var file = await CheckAgainst("SoundInsulationReporter_v1.22.0.0.exe\nSoundInsulationReporter_v9.9.0.0.exe\nSoundInsulationReporter_enUS.html\n");
            Assert.True(file.NewVersionAvailable);
            Assert.Equal("9.9.0.0", file.Version.ToString());
            Assert.EndsWith("/SoundInsulationReporter_v9.9.0.0.exe", file.Url);
            Assert.Equal("<p>notes</p>", file.Description);
        }

        [Fact]
        public async Task RunningVersionIsNoUpdate()
        {
            Assert.False((await CheckAgainst("SoundInsulationReporter_v1.23.0.0.exe\n")).NewVersionAvailable);
        }

        [Fact]
        public async Task UnreachableServerIsFailedCheck()
        {
            // Nothing listens on the released port, so the request fails and NewVersionAvailable
            // is null rather than false.
            PointAt($"http://127.0.0.1:{FreePort()}/");
            Assert.Null((await WebContentFacade.CheckForUpdates()).NewVersionAvailable);
        }
    }
}
