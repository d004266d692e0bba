using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using RipUnitStandIn;
using Xunit;

namespace RRServer.Tests
{
    public class StartTests
    {
        [Fact]
        public void ServerProgramPreparesAndOnCtrlCShutsTheUnitsDownAndExitsWithZero()
        {
            var serverPort = Harness.FreePort();
            var clientPort = Harness.FreePort();
            var persistFile = Harness.PersistFile(serverPort, clientPort, 500, 1000, 200, "RU-gone");
            var output = new StringBuilder();
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "RRServer.dll")) { RedirectStandardOutput = true };
            using (var server = Process.Start(start))
            {
                try
                {
                    // Output events arrive on another thread, so appends and reads share a lock on
                    // the buffer.
                    server.OutputDataReceived += (sender, e) => { lock (output) { output.AppendLine(e.Data); } };
                    server.BeginOutputReadLine();
                    // Builds a polling predicate that checks the whole output so far for the text.
                    Func<string, Func<bool>> printed = text => () => { lock (output) { return output.ToString().Contains(text); } };
                    Harness.WaitUntil(printed("Started Listener Thread"), "the listener");

                    var unit = new RipUnit("RU-start", "127.0.0.1", clientPort);
                    unit.Serve();
                    unit.RegisterAsync("127.0.0.1", serverPort).Wait();
                    Harness.WaitUntil(printed("RRServer running"), "prepare");
                    Harness.WaitUntil(() => unit.Calls.Any(c => c.Key == "EnterPri2Connect"), "pri2 connect");
                    Assert.True(printed("FLOG ScalableRipChangeOfConfiguration: RIP unit population changed. New: RU-start. Removed: RU-gone.")());

                    // SIGINT through the Unix kill command stands in for Ctrl+C.
                    Process.Start("kill", "-INT " + server.Id).WaitForExit();
                    Assert.True(server.WaitForExit(10000));
                    Assert.Equal(0, server.ExitCode);
                    Assert.Equal("Cold", unit.Calls.Single(c => c.Key == "Shutdown").Value[0]);
                    Assert.True(unit.Stopped.Wait(5000));
                }
                finally
                {
                    // Kills the server if an assertion failed before it exited, so it does not
                    // outlive the test.
                    if (!server.HasExited)
                    {
                        server.Kill();
                    }
                }
            }
            File.Delete(persistFile);
        }
    }
}
