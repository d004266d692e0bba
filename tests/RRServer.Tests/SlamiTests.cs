/*
 * Checks the SLAMI service, a unit population change found during Pri2ConnectAndPrepare, and the
 * shutdown mode passed through the mediator. The tests cover when clients get updates,
 * id-to-address lookups in both directions, lookups made while units are being added, and which
 * units RemoveRipUnit may hide. Population tests compare the known units from persist.xml with the
 * units that registered, check the reported change and the master entry, and check which units end
 * up stored. Shutdown tests check that a prepared mode reaches every unit, and that reading the
 * mode before the prepare request gives Cold with a FATAL line.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Ixvera.IFace.Slami;
using Ixvera.IFace.Ssm2i;
using Xunit;

namespace RRServer.Tests
{
    public class SlamiServiceTests
    {
        [Fact]
        public void ClientGetsAnUpdatePerChangeNoneAfterUnregisteringAndLooksUpIds()
        {
            using (var host = new Host())
            {
                var slami = host.Slami();
                var unit = host.Unit("RU-slami");
                // Registering one unit gives this client exactly one update.
                Assert.Single(slami.Updates);

                var server = SlamiConnector.Connect();
                Assert.Equal("RU-slami", server.RipUnitCmdNetIp2BmmRipUnitId("127.0.0.1"));
                Assert.Equal("127.0.0.1", server.BmmRipUnitId2RipUnitCmdNetIp("RU-slami"));
                // Lookups of an unknown address or id return an empty string, not null.
                Assert.Equal("", server.RipUnitCmdNetIp2BmmRipUnitId("127.0.0.9"));
                Assert.Equal("", server.BmmRipUnitId2RipUnitCmdNetIp("RU-none"));

                // After unregistering, the first client's update count stays at one even when the
                // unit registers again. The newly registered client gets exactly one update for
                // that registration.
                slami.Session.UnregisterClient();
                var other = host.Slami();
                unit.RegisterAsync("127.0.0.1", host.ServerPort).Wait();
                Harness.WaitUntil(() => other.Updates.Count == 1, "the other client's update");
                Assert.Single(slami.Updates);
            }
        }

        [Fact]
        public void IdLookUpWhileUnitsRegisterDoesNotFail()
        {
            using (var host = new Host())
            {
                var server = SlamiConnector.Connect();
                var changes = Task.Run(() =>
                {
                    // 3000 AddRipUnitInfo calls cycle through 50 ids, RU-0 to RU-49, while this
                    // thread keeps doing lookups. The test passes if neither side throws, and
                    // changes.Wait rethrows any exception from the adding task.
                    for (var i = 0; i < 3000; i++)
                    {
                        host.Program.SLAMIServer.AddRipUnitInfo(new ClientInformation { Ip = "127.0.0.1", DataPathAddress = "127.0.0.1", BmmRipUnitId = "RU-" + i % 50 });
                    }
                });
                while (!changes.IsCompleted)
                {
                    server.BmmRipUnitId2RipUnitCmdNetIp("RU-none");
                }
                changes.Wait();
            }
        }

        [Fact]
        public void RemoveRipUnitHidesOnlyAUnitThatIsNotOk()
        {
            using (var host = new Host(knownUnits: new[] { "RU-old" }))
            {
                var slami = host.Slami();
                host.Unit("RU-ok");
                var mark = Harness.Mark();

                // Hiding RU-old removes it from the next update and from the stored known clients.
                slami.Session.RemoveRipUnit("RU-old");
                Assert.Equal(new[] { "RU-ok" }, slami.Updates.Last().Select(u => u.BmmRipUnitId));
                Assert.Equal(new[] { "RU-ok" }, host.Program.Settings.GetKnownClients());

                var updates = slami.Updates.Count;
                slami.Session.RemoveRipUnit("RU-ok");
                slami.Session.RemoveRipUnit("RU-none");
                // Hiding an Ok unit and hiding an unknown id each log one "FATAL trying to hide"
                // line, two in all. Neither changes the update count or the stored units.
                Assert.Equal(2, Regex.Matches(Harness.Since(mark), "FATAL trying to hide").Count);
                Assert.Equal(updates, slami.Updates.Count);
                Assert.Equal(new[] { "RU-ok" }, host.Program.Settings.GetKnownClients());
            }
        }
    }

    public class PopulationTests
    {
        [Fact]
        public void PrepareAddsTheMasterReportsTheChangeAndStoresTheUnits()
        {
            using (var host = new Host(connectionTimeout: 300, upgradeTimeout: 200, knownUnits: new[] { "RU-gone", "RU-kept" }))
            {
                var slami = host.Slami();
                host.Unit("RU-kept");
                // RU-gone is known from persist.xml but never connects, so it is listed as
                // CmNotConnected.
                Assert.Equal(RipUnitState.CmNotConnected, slami.Updates[0].Single(u => u.BmmRipUnitId == "RU-gone").State);
                host.Unit("RU-new", ip: "127.0.0.2");
                var mark = Harness.Mark();

                host.Program.Pri2ConnectAndPrepare();
                var master = slami.Updates.Last().Single(u => u.IsMaster);
                Assert.Equal((Environment.MachineName, "127.0.0.1", RipUnitState.Ok), (master.BmmRipUnitId, master.RipUnitCmdNetIp, master.State));
                // Compared with the known list, RU-new is new and RU-gone is missing, while
                // RU-kept is unchanged. The same sentence goes to both the FLOG and the SDS lines.
                var change = "RIP unit population changed. New: RU-new. Removed: RU-gone.";
                Assert.Contains("FLOG ScalableRipChangeOfConfiguration: " + change, Harness.Since(mark));
                Assert.Contains("SDS " + change, Harness.Since(mark));
                // The stored known clients afterward hold all three ids, RU-gone included.
                Assert.Equal(new[] { "RU-gone", "RU-kept", "RU-new" }, host.Program.Settings.GetKnownClients().OrderBy(u => u));
            }
        }

        [Fact]
        public void UnchangedPopulationIsNotReportedAndADownCallbackLinkMakesTheMasterLinkError()
        {
            Environment.SetEnvironmentVariable("COSI_CMCALLBACK_IP", "127.0.0.2");
            try
            {
                using (var host = new Host(knownUnits: new[] { "RU-same" }))
                {
                    var slami = host.Slami();
                    host.Unit("RU-same");
                    var mark = Harness.Mark();

                    host.Program.Pri2ConnectAndPrepare();
                    // The registered unit matches the single known unit, so no population change
                    // is logged.
                    Assert.DoesNotContain("population changed", Harness.Since(mark));
                    Assert.Equal(RipUnitState.LinkError, slami.Updates.Last().Single(u => u.IsMaster).State);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("COSI_CMCALLBACK_IP", null);
            }
        }
    }

    public class ShutdownTests
    {
        [Fact]
        public void ModeTheManagerGaveReachesEveryUnitBeforeTheServerIsDisposed()
        {
            var mark = Harness.Mark();
            var host = new Host();
            var first = host.Unit("RU-first");
            var second = host.Unit("RU-second", ip: "127.0.0.2");
            host.Program.Mediator.PrepareForShutdown(ShutdownMode.Warm);
            Assert.Contains("SSM shutdown prepared: RRServer", Harness.Since(mark));

            host.Dispose();
            Assert.Equal("Warm", first.Calls.Single(c => c.Key == "Shutdown").Value[0]);
            Assert.Equal("Warm", second.Calls.Single(c => c.Key == "Shutdown").Value[0]);
        }

        [Fact]
        public void ModeReadBeforeThePrepareRequestIsFatalAndCold()
        {
            using (var host = new Host())
            {
                var mark = Harness.Mark();
                // Reading ShutdownMode before PrepareForShutdown gives Cold and logs a FATAL line.
                Assert.Equal(ShutdownMode.Cold, host.Program.Mediator.ShutdownMode);
                Assert.Contains("FATAL RRServer got a stop signal before prepared for shutdown", Harness.Since(mark));
            }
        }
    }
}
