using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixvera.IFace.Bami;
using Ixvera.IFace.Rsi;
using Ixvera.IFace.Slami;
using Ixvera.IFace.Tbsi;
using Xunit;

namespace RRServer.Tests
{
    public class RegistrationTests
    {
        [Fact]
        public void RegisteredUnitIsListedStoredSecuredPingedAndHandedToTheHost()
        {
            Environment.SetEnvironmentVariable("COSI_PRODUCTCMD_IP", "127.0.0.2");
            Environment.SetEnvironmentVariable("COSI_PRODUCTDATA_IP", "127.0.0.3");
            try
            {
                using (var host = new Host())
                {
                    var slami = host.Slami();
                    host.Program.Pri2ConnectAndPrepare();
                    var unit = host.Unit("RU-reg");
                    // The first Ping shows that the watchdog for this unit has started.
                    Harness.WaitUntil(() => unit.Calls.Any(c => c.Key == "Ping"), "a ping");

                    var info = slami.Last("RU-reg");
                    Assert.Equal(RipUnitState.Ok, info.State);
                    Assert.Equal("127.0.0.1", info.RipUnitCmdNetIp);
                    Assert.Equal("127.0.0.1", info.RipUnitDataNetIp);
                    Assert.Contains("RU-reg", host.Program.Settings.GetKnownClients());
                    var security = (SecuritySettings)unit.Calls.First().Value[0];
                    Assert.Equal("SynchronizeSecuritySettings", unit.Calls.First().Key);
                    Assert.Equal(("127.0.0.1", "127.0.0.2", "127.0.0.3"), (security.ClientIp, security.ProductCmdIp, security.ProductDataIp));
                    Assert.True(BamiConnector.Connect().Clients.ContainsKey("RU-reg"));
                    Assert.True(RsiConnector.Connect().Clients.ContainsKey("RU-reg"));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("COSI_PRODUCTCMD_IP", null);
                Environment.SetEnvironmentVariable("COSI_PRODUCTDATA_IP", null);
            }
        }

        [Fact]
        public void RegisteringAgainLeavesOneWatchdogPinging()
        {
            using (var host = new Host(watchdogInterval: 100))
            {
                var unit = host.Unit("RU-again");
                // The unit registers a second time under the same id. The 500 ms sleep lets any
                // extra watchdog start before counting.
                unit.RegisterAsync("127.0.0.1", host.ServerPort).Wait();
                Thread.Sleep(500);
                var before = unit.Calls.Count(c => c.Key == "Ping");
                Thread.Sleep(1000);
                var pings = unit.Calls.Count(c => c.Key == "Ping") - before;
                // At a 100 ms interval, one watchdog gives about 10 pings in 1000 ms and two would
                // give about 20. The range 4 to 14 allows for timing slack but rejects a doubled
                // watchdog.
                Assert.InRange(pings, 4, 14);
            }
        }
    }

    public class InstallationTests
    {
        [Fact]
        public void UnitStillInstallingAfterTheUpgradeTimeoutTimesOut()
        {
            // The stopwatch starts before the Host, so the elapsed time includes startup and the
            // whole wait.
            var watch = Stopwatch.StartNew();
            using (var host = new Host(connectionTimeout: 1000, upgradeTimeout: 500))
            {
                var slami = host.Slami();
                host.Call(c => c.RuInstallationStartedAsync("RU-inst").Wait());
                // Reporting that an installation has started produces no SLAMI update by itself.
                Assert.Empty(slami.Updates);

                host.Program.Receiver.WaitForEndOfConnectionPhase();
                // The wait must last at least the 1000 ms connection timeout plus the 500 ms
                // upgrade timeout, and only then is the unit marked RuInstallationTimeout.
                Assert.True(watch.ElapsedMilliseconds >= 1500);
                Assert.Equal(RipUnitState.RuInstallationTimeout, slami.Last("RU-inst").State);
            }
        }

        [Fact]
        public void UnitThatRegistersIsNoLongerInstalling()
        {
            using (var host = new Host(connectionTimeout: 1500, upgradeTimeout: 60000))
            {
                host.Call(c => c.RuInstallationStartedAsync("RU-up").Wait());
                host.Unit("RU-up");
                // With a 60000 ms upgrade timeout, the wait ends within 5 s only if RU-up's
                // registration stops it counting as installing.
                Assert.True(Task.Run(() => host.Program.Receiver.WaitForEndOfConnectionPhase()).Wait(5000));
            }
        }

        [Fact]
        public void StartupWithoutInstallingRipUnitsEndsTheWaitAtOnce()
        {
            using (var host = new Host(connectionTimeout: 500, upgradeTimeout: 60000))
            {
                var slami = host.Slami();
                host.Call(c => c.RuInstallationStartedAsync("RU-skip").Wait());
                // Sleeping 700 ms takes the test past the 500 ms connection timeout, leaving only
                // the 60000 ms upgrade timeout to run.
                Thread.Sleep(700);

                slami.Session.StartupWithoutInstallingRipUnits();
                Assert.True(Task.Run(() => host.Program.Receiver.WaitForEndOfConnectionPhase()).Wait(2000));
                Assert.Equal(RipUnitState.RuInstallationTimeout, slami.Last("RU-skip").State);
            }
        }
    }

    public class FailedSendTests
    {
        private static string FailWithNobodyListening(string unitId)
        {
            var mark = Harness.Mark();
            using (var host = new Host(watchdogInterval: 100))
            {
                host.Call(c =>
                {
                    c.RegisterClientAsync(new ClientInformation { Ip = "127.0.0.1", DataPathAddress = "127.0.0.1", BmmRipUnitId = unitId }).Wait();
                    c.RegisterTbsiSessionAsync(unitId, "T-" + unitId).Wait();
                });
                TbsiConnector.Connect().Sessions["T-" + unitId].BitmapClient.AbortCurrentProcessing();
                Harness.WaitUntil(() => Harness.Since(mark).Contains("AbortCurrentProcessing: T-" + unitId + " failed"), "a failed call");
            }
            return Harness.Since(mark);
        }

        [Fact]
        public void AttachAndOpenBitmapThatFailRaiseTheErrorInsteadOfWaitingForever()
        {
            using (var host = new Host(watchdogInterval: 60000))
            {
                // AttachBitmap and OpenBitmap return results. Each one runs on a pool thread and
                // must finish within 5 s in the faulted state, rather than blocking the test.
                host.Call(c => c.RegisterClientAsync(new ClientInformation { Ip = "127.0.0.1", DataPathAddress = "127.0.0.1", BmmRipUnitId = "RU-nobody" }).Wait());
                var bami = BamiConnector.Connect().Clients["RU-nobody"];
                foreach (var call in new Action[] { () => bami.AttachBitmap(1, "RU-nobody"), () => bami.OpenBitmap(2, "RU-nobody", Ixvera.IFace.Bmmi.OpenMode.Read) })
                {
                    var task = Task.Run(call);
                    Assert.True(Task.WhenAny(task, Task.Delay(5000)).Result == task, "the call returned");
                    Assert.True(task.IsFaulted);
                }
            }
        }

        [Fact]
        public void WithTheLinkUpItIsAnInternalFaultAndTheTbsiSessionGeneratesLogging()
        {
            var output = FailWithNobodyListening("RU-up1");
            Assert.Contains("FATAL RIP_RR_INTERNAL RU-up1 AbortCurrentProcessing: T-RU-up1 failed", output);
            Assert.Contains("TBSI GenerateLogging: T-RU-up1", output);
        }

        [Fact]
        public void WithTheLinkDownItIsANetworkError()
        {
            Environment.SetEnvironmentVariable("COSI_SC3_RIP_IP", "127.0.0.2");
            try
            {
                var output = FailWithNobodyListening("RU-down");
                Assert.Contains("FATAL NETWORK_ERROR RU-down AbortCurrentProcessing: T-RU-down failed", output);
                Assert.DoesNotContain("RIP_RR_INTERNAL", output);
            }
            finally
            {
                Environment.SetEnvironmentVariable("COSI_SC3_RIP_IP", null);
            }
        }
    }
}
