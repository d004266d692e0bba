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
    public static class Program
    {
        public static int Main()
        {
            var cosiServerSession = CosiConnector.Connect().RegisterClient("RRServer");
            var settings = new Settings();
            settings.OnRegister(cosiServerSession);

            var slamiServer = new SLAMIServer(ActiveObjectFactory.CreateActiveObject());
            var receiver = new Receiver(settings, slamiServer, cosiServerSession, ActiveObjectFactory.CreateActiveObject());
            slamiServer.OnRegister(settings, cosiServerSession, receiver);
            SlamiConnector.Publish(slamiServer);

            var mediator = new SSM2Mediator();
            mediator.OnConnect();
            var stop = new ManualResetEventSlim(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };

            var serverStarter = new ServerStarter(receiver, settings);
            serverStarter.StartServer();
            receiver.WaitForEndOfConnectionPhase();

            slamiServer.OnConnect();
            receiver.EnterPri2Connect();
            slamiServer.OnPrepare(Environment.MachineName);
            Dus.Trace2("RRServer running, Ctrl+C stops it");

            stop.Wait();
            receiver.Shutdown(mediator.ShutdownMode.ToString());
            serverStarter.Dispose();
            receiver.Dispose();
            slamiServer.Dispose();
            mediator.OnDisconnect();
            settings.OnDisconnect();
            return 0;
        }
    }
}
