using System;
using System.Threading;
using Ixvera.IFace.AO;
using Ixvera.IFace.Cosi;
using Ixvera.IFace.Slami;
using Ixvera.Proglibs.Dus;

namespace Ixvera.RR.Server
{
    /// <summary>
    /// Starts the RR server: settings, the SLAMI server, the shutdown mediator and the listener for
    /// RIP units; after the connection phase it enters pri2 connect and prepare, and on Ctrl+C it
    /// shuts the units down with the shutdown manager's mode.
    /// </summary>
    public class Program
    {
        public Settings Settings { get; private set; }
        public SLAMIServer SLAMIServer { get; private set; }
        public Receiver Receiver { get; private set; }
        public SSM2Mediator Mediator { get; private set; }
        private ServerStarter _mServerStarter;

        public static int Main()
        {
            var program = new Program();
            program.Start();
            var stop = new ManualResetEventSlim(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            program.Pri2ConnectAndPrepare();
            Dus.Trace2("RRServer running, Ctrl+C stops it");
            stop.Wait();
            program.Shutdown();
            return 0;
        }

        /// <summary>
        /// Loads the settings and starts listening for RIP units; the connection phase runs from here.
        /// </summary>
        public void Start()
        {
            var cosiServerSession = CosiConnector.Connect().RegisterClient("RRServer");
            Settings = new Settings();
            Settings.OnRegister(cosiServerSession);

            SLAMIServer = new SLAMIServer(ActiveObjectFactory.CreateActiveObject());
            Receiver = new Receiver(Settings, SLAMIServer, cosiServerSession, ActiveObjectFactory.CreateActiveObject());
            SLAMIServer.OnRegister(Settings, cosiServerSession, Receiver);
            SlamiConnector.Publish(SLAMIServer);

            Mediator = new SSM2Mediator();
            Mediator.OnConnect();
            _mServerStarter = new ServerStarter(Receiver, Settings);
            _mServerStarter.StartServer();
        }

        /// <summary>
        /// Waits for the end of the connection phase, then enters pri2 connect and prepare with
        /// this machine as the master.
        /// </summary>
        public void Pri2ConnectAndPrepare()
        {
            Receiver.WaitForEndOfConnectionPhase();
            SLAMIServer.OnConnect();
            Receiver.EnterPri2Connect();
            SLAMIServer.OnPrepare(Environment.MachineName);
        }

        public void Shutdown()
        {
            Receiver.Shutdown(Mediator.ShutdownMode.ToString());
            _mServerStarter.Dispose();
            Receiver.Dispose();
            SLAMIServer.Dispose();
            Mediator.OnDisconnect();
            Settings.OnDisconnect();
        }
    }
}
