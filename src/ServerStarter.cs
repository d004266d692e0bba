/*
 * Runs a Thrift service whose calls are handled by the given Receiver. It listens on the port from
 * Settings, so Settings.OnRegister must have loaded ServerPort before StartServer is called; until
 * then it is zero. StartServer builds the processor, opens the server socket, wraps both in a
 * thread-pool server and runs it on a dedicated thread, then starts the receiver's connection
 * timer. Dispose closes the socket, stops the server, waits for the thread to end and drops every
 * reference.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using Thrift.Transport;
using Thrift.Server;
using RR.ThriftInterface;

using Ixvera.Proglibs.Dus;

namespace Ixvera.RR.Server
{
    public class ServerStarter : IDisposable
    {
        private Settings _mSettings;
        private bool _mDisposed;
        private TServerTransport _mTTransport;
        private ServerService.Processor _mTProcessor;
        private TServer _mTListener;
        private Thread _mListenerThread;
        private Receiver _mReceiver;

        public ServerStarter(Receiver receiver,Settings settings)
        {
            _mSettings = settings;
            _mDisposed = false;
            _mReceiver = receiver;
        }

        public void StartServer()
        {
            _mTProcessor = new ServerService.Processor(_mReceiver);

            try
            {
                _mTTransport = new TServerSocket(_mSettings.ServerPort);
            }
            catch (SocketException e)
            {
                Dus.Fatal("Problem opening the ServerStarter socket: " + e.Message);
            }

            // The lambda sends Thrift's own log messages to Dus trace output.
            _mTListener = new TThreadPoolServer(_mTProcessor, _mTTransport, (msg) =>
            {
                Dus.Trace1($"Thrift: {msg}");
            });

            // Serve blocks until Stop is called, so it runs on its own thread and StartServer can
            // return.
            _mListenerThread = new Thread(new ThreadStart(() =>
            {
                _mTListener.Serve();
            }));
            _mListenerThread.Start();
            _mReceiver.StartConnectionTimer();
            Dus.Trace2("Started Listener Thread and timeout timer");
        }

        ~ServerStarter()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Dispose and the finalizer both come here, and the flag makes every call after the
            // first do nothing.
            if (_mDisposed)
            {
                return;
            }

            if (_mTTransport != null)
                _mTTransport.Close();

            if (_mTListener != null)
            {
                // Stop makes Serve return, and Join waits for the listener thread to exit before
                // the references are cleared.
                _mTListener.Stop();
                _mListenerThread.Join();
            }

            _mTTransport = null;
            _mTProcessor = null;
            _mTListener = null;
            _mListenerThread = null;
            _mSettings = null;
            _mReceiver = null;
            _mDisposed = true;
        }
    }
}
