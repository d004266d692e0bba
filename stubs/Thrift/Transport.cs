// Stands in for the synchronous transport API of Thrift's older C# library (TSocket, TServerSocket,
// Open) that the code was written for; each part hands on to ApacheThrift 0.25.
using System.Net.Sockets;
using System.Threading;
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

    public class TServerSocket : TServerSocketTransport
    {
        public TServerSocket(int port) : base(port, new TConfiguration(), 0)
        {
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
