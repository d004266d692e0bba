// Stands in for a RIP unit (a remote renderer): it serves ClientService on its own address and
// port, registers with the RR server, optionally opens a DRIPI and a TBSI session, and prints one
// line per call it receives. Shutdown ends it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using RR.ThriftInterface;
using Thrift;
using Thrift.Protocol;
using Thrift.Server;
using Thrift.Transport.Client;
using Thrift.Transport.Server;

namespace RipUnitStandIn
{
    public class RipUnit : ClientService.IAsync
    {
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private readonly List<KeyValuePair<string, object[]>> _calls = new List<KeyValuePair<string, object[]>>();

        public RipUnit(string id, string ip, int port)
        {
            Id = id;
            Ip = ip;
            Port = port;
        }

        public string Id { get; }
        public string Ip { get; }
        public int Port { get; }

        /// <summary>Ends when Shutdown was received, or Stop called.</summary>
        public Task Stopped { get; private set; }

        /// <summary>The calls received so far, in order: name and arguments.</summary>
        public List<KeyValuePair<string, object[]>> Calls
        {
            get { lock (_calls) { return _calls.ToList(); } }
        }

        public void Serve()
        {
            var listener = new TcpListener(IPAddress.Parse(Ip), Port);
            listener.Start();
            var server = new TThreadPoolAsyncServer(new ClientService.AsyncProcessor(this), new TServerSocketTransport(listener, new TConfiguration(), 0), null);
            Stopped = server.ServeAsync(_stop.Token);
        }

        public async Task RegisterAsync(string serverHost, int serverPort, string dripiSession = null, string tbsiSession = null)
        {
            using (var transport = new TSocketTransport(serverHost, serverPort, new TConfiguration()))
            using (var client = new ServerService.Client(new TBinaryProtocol(transport)))
            {
                await client.RegisterClientAsync(new ClientInformation { Ip = Ip, DataPathAddress = Ip, BmmRipUnitId = Id });
                if (dripiSession != null)
                {
                    await client.RegisterDripiSessionAsync(Id, dripiSession);
                }
                if (tbsiSession != null)
                {
                    await client.RegisterTbsiSessionAsync(Id, tbsiSession);
                }
            }
        }

        public void Stop() => _stop.Cancel();

        private Task Record(string method, params object[] args)
        {
            lock (_calls)
            {
                _calls.Add(new KeyValuePair<string, object[]>(method, args));
            }
            Console.WriteLine($"{Id} {method}({string.Join(", ", args.Select(Format))})");
            return Task.CompletedTask;
        }

        private static string Format(object arg) => arg is System.Collections.IEnumerable list && !(arg is string)
            ? "[" + string.Join(", ", list.Cast<object>()) + "]"
            : Convert.ToString(arg);

        public Task PingAsync(CancellationToken cancellationToken = default) => Record("Ping");
        public Task SynchronizeSecuritySettingsAsync(SecuritySettings settings, CancellationToken cancellationToken = default) => Record("SynchronizeSecuritySettings", settings);
        public Task EnterPri2ConnectAsync(CancellationToken cancellationToken = default) => Record("EnterPri2Connect");

        public Task ShutdownAsync(string shutdownMode, CancellationToken cancellationToken = default)
        {
            // The reply goes out before the server stops.
            _stop.CancelAfter(200);
            return Record("Shutdown", shutdownMode);
        }

        public Task SetBlackpointCompensationAsync(string sessionId, BPCType bpc, CancellationToken cancellationToken = default) => Record("SetBlackpointCompensation", sessionId, bpc);
        public Task AbortCurrentProcessingAsync(string sessionId, CancellationToken cancellationToken = default) => Record("AbortCurrentProcessing", sessionId);
        public Task TbsiReleaseBitmapAsync(string sessionId, int frameId, int bitmapId, string ripUnitId, CancellationToken cancellationToken = default) => Record("TbsiReleaseBitmap", sessionId, frameId, bitmapId, ripUnitId);
        public Task SetConfigInfoAsync(string sessionId, ConfigInfo configInfo, CancellationToken cancellationToken = default) => Record("SetConfigInfo", sessionId, configInfo);
        public Task InitializeAsync(GlobalParams globalParams, string sessionId, CancellationToken cancellationToken = default) => Record("Initialize", globalParams, sessionId);
        public Task CreateJobAsync(int jobId, JobParams jobParams, string sessionId, CancellationToken cancellationToken = default) => Record("CreateJob", jobId, jobParams, sessionId);
        public Task CreateBitmapSurfaceAsync(int surfaceId, FrameParams frameParams, List<PlacedObject> placedObjects, string sessionId, CancellationToken cancellationToken = default) => Record("CreateBitmapSurface", surfaceId, frameParams, placedObjects, sessionId);
        public Task CloseJobAsync(string sessionId, CancellationToken cancellationToken = default) => Record("CloseJob", sessionId);
        public Task DripiReleaseBitmapAsync(string sessionId, int surfaceId, int bitmapId, string ripUnitId, CancellationToken cancellationToken = default) => Record("DripiReleaseBitmap", sessionId, surfaceId, bitmapId, ripUnitId);
        public Task AbortJobAsync(string sessionId, int jobId, CancellationToken cancellationToken = default) => Record("AbortJob", sessionId, jobId);
        public Task ClearBitmapPersistencyAsync(int bitmapId, string ripUnitId, CancellationToken cancellationToken = default) => Record("ClearBitmapPersistency", bitmapId, ripUnitId);
        public Task ClearBitmapsPersistencyAsync(List<BitmapIdData> ids, CancellationToken cancellationToken = default) => Record("ClearBitmapsPersistency", ids);
        public Task SetBitmapPersistencyAsync(int bitmapId, string ripUnitId, CancellationToken cancellationToken = default) => Record("SetBitmapPersistency", bitmapId, ripUnitId);
        public Task SetBitmapsPersistencyAsync(List<BitmapIdData> ids, CancellationToken cancellationToken = default) => Record("SetBitmapsPersistency", ids);

        public async Task<BitmapInfo> AttachBitmapAsync(int bitmapId, string ripUnitId, CancellationToken cancellationToken = default)
        {
            await Record("AttachBitmap", bitmapId, ripUnitId);
            return new BitmapInfo
            {
                BitmapType = bitmapId % 2, PixelWidth = bitmapId * 10, PixelHeight = bitmapId * 20, ResolutionX = 600, ResolutionY = 600,
                ExternalId = ripUnitId + "/" + bitmapId, Sensitive = false, BitmapId = bitmapId, RipUnitId = ripUnitId,
                BitmapSize = bitmapId * 1000L, BitmapSizeCompressed = bitmapId * 100L
            };
        }

        public async Task<FileInfo> OpenBitmapAsync(int bitmapId, string ripUnitId, openMode openMode, CancellationToken cancellationToken = default)
        {
            await Record("OpenBitmap", bitmapId, ripUnitId, openMode);
            return new FileInfo { FileName = $"/bitmaps/{ripUnitId}/{bitmapId}.{openMode}", BitmapOffset = bitmapId, BitmapSize = bitmapId * 1000L };
        }

        public Task CloseBitmapAsync(int bitmapId, string ripUnitId, CancellationToken cancellationToken = default) => Record("CloseBitmap", bitmapId, ripUnitId);
        public Task ReleaseBitmapAsync(int bitmapId, string ripUnitId, CancellationToken cancellationToken = default) => Record("ReleaseBitmap", bitmapId, ripUnitId);
        public Task SetEShredConfigurationAsync(bool enabled, int nbOfPasses, CancellationToken cancellationToken = default) => Record("SetEShredConfiguration", enabled, nbOfPasses);
    }
}
