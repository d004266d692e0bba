// Test helpers: the server started as Program joins it on a temporary copy of persist.xml with free
// loopback ports, RIP unit stand-ins, a SLAMI client, and the captured standard output.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Ixvera.IFace.Slami;
using Ixvera.RR.Server;
using RipUnitStandIn;
using RR.ThriftInterface;
using Thrift;
using Thrift.Protocol;
using Thrift.Transport.Client;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RRServer.Tests
{
    public static class Harness
    {
        /// <summary>
        /// Output is never cleared, so marks are offsets into text that only grows.
        /// </summary>
        private static readonly StringWriter Output = new StringWriter();
        private static readonly TextWriter SynchronizedOutput = TextWriter.Synchronized(Output);

        static Harness()
        {
            Console.SetOut(SynchronizedOutput);
            // The server and the RIP unit stand-ins share this process' thread pool, and the
            // server's synchronous Thrift calls each hold a pool thread while they wait.
            ThreadPool.SetMinThreads(64, 64);
        }

        /// <summary>The synchronized writer locks itself while it writes.</summary>
        public static string Text()
        {
            // Taking the same lock the synchronized writer uses makes ToString wait for any write
            // in progress on another thread.
            lock (SynchronizedOutput)
            {
                return Output.ToString();
            }
        }

        /// <summary>
        /// The mark is the current length. For example, with a mark of 120 and the text now 150
        /// characters long, Since(120) returns the last 30 characters.
        /// </summary>
        public static int Mark() => Text().Length;

        public static string Since(int mark) => Text().Substring(mark);

        public static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port. The listener is stopped so that
            // the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A copy of persist.xml with the given values; RR_PERSIST_FILE points at it.</summary>
        public static string PersistFile(int serverPort, int clientPort, int connectionTimeout, int upgradeTimeout, int watchdogInterval, params string[] knownUnits)
        {
            var doc = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "persist.xml"));
            // Each attribute id in persist.xml is mapped to one value: 1028 is the server port,
            // 1029 the client port, 1030 the watchdog interval, 1031 the connection timeout and
            // 1032 the upgrade timeout.
            var values = new Dictionary<string, int> { ["1028"] = serverPort, ["1029"] = clientPort, ["1030"] = watchdogInterval, ["1031"] = connectionTimeout, ["1032"] = upgradeTimeout };
            foreach (var attribute in doc.Descendants("attribute"))
            {
                // Every attribute element present in the file must have one of these five ids, or
                // the dictionary lookup throws. Known units are added only after this loop, so
                // their 1027 attributes are never looked up.
                attribute.Value = values[(string)attribute.Attribute("id")].ToString();
            }
            // Single throws unless exactly one resource is named RES_LASTKNOWN_RIPUNITS.
            var known = doc.Descendants("resource").Single(e => (string)e.Attribute("name") == "RES_LASTKNOWN_RIPUNITS");
            foreach (var unit in knownUnits)
            {
                // Each known unit becomes a resource of type 277 whose attribute 1027 holds the
                // unit id.
                known.Add(new XElement("resource", new XAttribute("type", 277), new XElement("attribute", new XAttribute("id", 1027), unit)));
            }
            // GetTempFileName creates an empty, unique file, which Save then overwrites.
            // Host.Dispose deletes it.
            var file = Path.GetTempFileName();
            doc.Save(file);
            // The variable is process-wide. The assembly attribute above turns off test
            // parallelization, so hosts from different tests do not overwrite each other's setting
            // while running at once.
            Environment.SetEnvironmentVariable("RR_PERSIST_FILE", file);
            return file;
        }

        /// <summary>
        /// The condition is checked first and then every 20 ms. The test fails through Assert once
        /// a false check comes after the limit has passed.
        /// </summary>
        public static void WaitUntil(Func<bool> condition, string what, int milliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < milliseconds, "Timed out waiting for " + what);
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>The server in this process, started as Program starts it.</summary>
    public class Host : IDisposable
    {
        private readonly List<RipUnit> _units = new List<RipUnit>();
        private readonly string _persistFile;

        /// <summary>
        /// The ports are picked and the persist file and variable are written before Program is
        /// constructed and started.
        /// </summary>
        public Host(int connectionTimeout = 200, int upgradeTimeout = 1000, int watchdogInterval = 100, params string[] knownUnits)
        {
            ServerPort = Harness.FreePort();
            ClientPort = Harness.FreePort();
            _persistFile = Harness.PersistFile(ServerPort, ClientPort, connectionTimeout, upgradeTimeout, watchdogInterval, knownUnits);
            Program = new Program();
            Program.Start();
        }

        public Program Program { get; }
        public int ServerPort { get; }
        public int ClientPort { get; }

        /// <summary>
        /// Each call registers a new SLAMI client with the server.
        /// </summary>
        public SlamiClient Slami() => new SlamiClient();

        /// <summary>A RIP unit stand-in on loopback, registered with this server.</summary>
        public RipUnit Unit(string id, string dripiSession = null, string tbsiSession = null, string ip = "127.0.0.1")
        {
            var unit = new RipUnit(id, ip, ClientPort);
            unit.Serve();
            _units.Add(unit);
            unit.RegisterAsync("127.0.0.1", ServerPort, dripiSession, tbsiSession).Wait();
            Harness.WaitUntil(() => unit.Calls.Any(c => c.Key == "SynchronizeSecuritySettings"), "security settings");
            return unit;
        }

        /// <summary>Calls the server as a RIP unit does.</summary>
        public void Call(Action<ServerService.Client> call)
        {
            // Each Call opens and closes its own connection, so the action must finish its calls,
            // for example with Wait, before it returns.
            using (var transport = new TSocketTransport("127.0.0.1", ServerPort, new TConfiguration()))
            using (var client = new ServerService.Client(new TBinaryProtocol(transport)))
            {
                call(client);
            }
        }

        public void Dispose()
        {
            Program.Shutdown();
            _units.ForEach(u => u.Stop());
            File.Delete(_persistFile);
        }
    }

    /// <summary>A SLAMI client registered through SlamiConnector; it keeps a copy of each update.</summary>
    public class SlamiClient : IClientSession
    {
        /// <summary>
        /// Each entry is a copy of one update, kept in the order of arrival.
        /// </summary>
        private readonly List<List<RipUnitInfo>> _updates = new List<List<RipUnitInfo>>();

        public SlamiClient()
        {
            Session = SlamiConnector.Connect().RegisterClient("test", this);
        }

        public IServerSession Session { get; }

        public List<List<RipUnitInfo>> Updates
        {
            // The list is copied under the lock, so callers can enumerate it while new updates
            // arrive.
            get { lock (_updates) { return _updates.ToList(); } }
        }

        /// <summary>
        /// Gives the last entry for that id in the latest update. It returns null if no update has
        /// come yet or the id is not in that update.
        /// </summary>
        public RipUnitInfo Last(string id) => Updates.LastOrDefault()?.LastOrDefault(u => u.BmmRipUnitId == id);

        public void RipUnitInfoUpdate(List<RipUnitInfo> ripUnitInfos)
        {
            lock (_updates)
            {
                // The five fields are copied so that later changes to the objects passed in cannot
                // alter the recorded updates.
                _updates.Add(ripUnitInfos.Select(u => new RipUnitInfo { BmmRipUnitId = u.BmmRipUnitId, RipUnitCmdNetIp = u.RipUnitCmdNetIp, RipUnitDataNetIp = u.RipUnitDataNetIp, State = u.State, IsMaster = u.IsMaster }).ToList());
            }
        }
    }
}
