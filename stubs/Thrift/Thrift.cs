// Stands in for the older synchronous API of Thrift's C# library that the code was written for
// (TSocket, TServerSocket, Open, TThreadPoolServer with a log delegate, Serve,
// ServerService.Processor); each part hands on to ApacheThrift 0.25.
using System;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Extensions.Logging;
using Thrift.Processor;
using Thrift.Transport;
using Thrift.Transport.Client;
using Thrift.Transport.Server;

namespace Thrift.Transport
{
    /// <summary>A client socket that connects anew at each Open and drops the connection at Close.</summary>
    public class TSocket : TStreamTransport
    {
        private readonly string _host;
        private readonly int _port;
        private TcpClient _client;

        public TSocket(string host, int port) : base(new TConfiguration())
        {
            _host = host;
            _port = port;
        }

        public override bool IsOpen => _client != null && _client.Connected;

        public override async System.Threading.Tasks.Task OpenAsync(CancellationToken cancellationToken = default)
        {
            Close();
            var client = new TcpClient { NoDelay = true };
            try
            {
                await client.ConnectAsync(_host, _port, cancellationToken);
            }
            catch
            {
                client.Dispose();
                throw;
            }
            _client = client;
            InputStream = OutputStream = client.GetStream();
        }

        public override void Close()
        {
            _client?.Dispose();
            _client = null;
            InputStream = OutputStream = null;
        }

        protected override void Dispose(bool disposing)
        {
            Close();
        }
    }

    /// <summary>
    /// Listens from construction on, as the older API did, so units can connect once StartServer
    /// returns; a port in use surfaces as SocketException. The server's own Listen finds it listening.
    /// </summary>
    public class TServerSocket : TServerSocketTransport
    {
        public TServerSocket(int port) : base(port, new TConfiguration(), 0)
        {
            try
            {
                Listen();
            }
            catch (TTransportException e) when (e.InnerException is SocketException socketException)
            {
                throw socketException;
            }
        }
    }

    public static class TransportExtensions
    {
        public static void Open(this TTransport transport)
        {
            transport.OpenAsync(CancellationToken.None).GetAwaiter().GetResult();
        }
    }
}

namespace Thrift.Server
{
    public class TThreadPoolServer : TThreadPoolAsyncServer
    {
        public TThreadPoolServer(ITAsyncProcessor processor, TServerTransport serverTransport, Action<string> log)
            : base(processor, serverTransport, new DelegateLogger(log))
        {
        }

        private class DelegateLogger : ILogger
        {
            private readonly Action<string> _log;

            public DelegateLogger(Action<string> log)
            {
                _log = log;
            }

            public IDisposable BeginScope<TState>(TState state) => null;

            public bool IsEnabled(LogLevel logLevel) => true;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                _log(formatter(state, exception));
            }
        }
    }

    public static class ServerExtensions
    {
        public static void Serve(this TServer server)
        {
            server.ServeAsync(CancellationToken.None).GetAwaiter().GetResult();
        }
    }
}

namespace RR.ThriftInterface
{
    public partial class ServerService
    {
        public class Processor : AsyncProcessor
        {
            public Processor(IAsync iAsync) : base(iAsync)
            {
            }
        }
    }
}
