/*
 * Sends requests from the server to one remote client over a Thrift binary-protocol socket, first
 * converting interface-layer parameter objects into their Thrift struct counterparts. The
 * constructor opens the connection, but SetWatchdog must be called before any queued call runs.
 * Nearly every remote call goes through InvokeRemote, which queues a closure on a shared active
 * object, locks that object, stops the watchdog for the call and restarts it afterwards. Failures
 * go to HandleSendFailed, which reads the link status to choose the report category. Ping sends at
 * once under the same lock, and AttachBitmap and OpenBitmap block until their queued call returns.
 */
using Ixvera.Proglibs.Dus;
using Ixvera.IFace.Bami;
using Ixvera.IFace.Bmmi;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;
using Thrift.Transport;
using Thrift.Protocol;

namespace Ixvera.RR.Server
{
    /// <summary>
    /// Holds one Thrift connection to one client. Its public and internal methods either send at
    /// once (Ping) or build their arguments on the caller's thread and queue a closure through
    /// InvokeRemote, so most of them return before anything is written to the socket.
    /// </summary>
    public class Sender : IDisposable
    {
        /// <summary>
        /// Address given to the constructor and used to open the socket. It is set once in the
        /// constructor and is only readable from outside.
        /// </summary>
        public string ClientIp { get; private set; }

        /// <summary>
        /// Session id passed to the Receiver's GenerateLogging when a send fails while the link is
        /// still up. HandleSendFailed reads whatever value it holds at the moment of the failure,
        /// which may be null if no caller has set it.
        /// </summary>
        public string TbsiSessionId { get; set; }

        /// <summary>
        /// Socket transport created in OpenConnection. Dispose closes it and sets it to null.
        /// </summary>
        private TTransport _mTTransport;
        /// <summary>
        /// Binary protocol layered on the transport. The generated client stub reads and writes
        /// through it.
        /// </summary>
        private TProtocol  _mTProtocol;

        /// <summary>
        /// Generated Thrift client stub. Every queued action asserts that it is non-null before
        /// use, because Dispose sets it to null while actions may still be waiting on the active
        /// object.
        /// </summary>
        private global::ClientService.Client _mTClientSession;
        /// <summary>
        /// Active object that runs the queued remote calls. The same instance is also the lock
        /// object, so Ping, every queued call and any other code that locks this instance run one
        /// at a time on the connection.
        /// </summary>
        private readonly Ixvera.IFace.AO.IActiveObject  _mSharedActiveObjectThrift;
        /// <summary>
        /// Id of this unit. It is put in front of the log message in failure reports so that each
        /// report names the unit.
        /// </summary>
        private readonly string                      _mRipUnitId;

        /// <summary>
        /// Guards Dispose(bool), so the cleanup runs once and any repeated Dispose call does
        /// nothing.
        /// </summary>
        private bool                _mDisposed;
        /// <summary>
        /// Server session that is asked for link status when a send fails, to choose between an
        /// internal-error report and a network-error report.
        /// </summary>
        private readonly Ixvera.IFace.Cosi.IServerSession  _mCosServerSession;
        /// <summary>
        /// Not set by the constructor but later through SetWatchdog. InvokeRemote and EndWatchdog
        /// dereference it, so it must be assigned before the first queued closure executes.
        /// </summary>
        private Watchdog            _mWatchdog;
        /// <summary>
        /// Receiver asked to produce logging for TbsiSessionId when a send fails while the link is
        /// up.
        /// </summary>
        private Receiver            _mReceiver;

        /// <summary>
        /// Stores every collaborator before opening the connection, so these fields are assigned
        /// even when OpenConnection reports a socket failure. The watchdog is not part of
        /// construction and has to be supplied afterwards through SetWatchdog.
        /// </summary>
        public Sender(string ripUnitId, string clientIp, int clientPort, IFace.AO.IActiveObject sharedActiveObjectThrift, IFace.Cosi.IServerSession cosServerSession, Receiver receiver)
        {
            _mCosServerSession = cosServerSession;
            _mDisposed = false;
            _mSharedActiveObjectThrift = sharedActiveObjectThrift;
            _mRipUnitId = ripUnitId;
            ClientIp = clientIp;
            _mReceiver = receiver;
            // Opens the socket on the constructing thread. A SocketException is caught inside
            // OpenConnection and passed to Dus.Fatal rather than escaping from here.
            OpenConnection(clientIp, clientPort);
        }

        /// <summary>
        /// Builds the transport, the protocol and the client stub in that order, because each wraps
        /// the one before, and then opens the socket. Only SocketException is caught, so other
        /// exception types from the Thrift constructors or from Open pass to the caller.
        /// </summary>
        public void OpenConnection(string clientIp, int clientPort)
        {
            try
            {
                _mTTransport = new TSocket(clientIp, clientPort);
                _mTTransport.Close();
                _mTProtocol = new TBinaryProtocol(_mTTransport);
                _mTClientSession = new global::ClientService.Client(_mTProtocol);
                // Opening comes last, so the stub already exists before any bytes flow. If Open
                // fails, the fields still refer to the unopened transport, protocol and stub.
                _mTTransport.Open();
            }
            catch (SocketException e)
            {
                // The report carries the client address and the socket error text. No retry is
                // made here.
                Dus.Fatal("Could not open a connection with the client: " + clientIp + ", " + e.Message);
            }
        }

        /// <summary>
        /// Finalizer path. It passes false, so the managed branch of Dispose(bool) is skipped while
        /// the null-checked Close and the clearing of fields still run.
        /// </summary>
        ~Sender()
        {
            Dispose(false);
        }

        /// <summary>
        /// Public dispose entry. After cleanup it suppresses finalization, so the finalizer will
        /// not later run Dispose(false) on an object that is already cleaned up.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Follows the usual dispose pattern: disposing is true when reached from Dispose() and
        /// false when reached from the finalizer. Once _mDisposed is true, later calls return
        /// without touching the transport.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_mDisposed)
            {
                if (disposing)
                {
                    _mTTransport.Dispose();
                }

                if (_mTTransport != null)
                    _mTTransport.Close();

                // With the stub cleared, any closure still queued trips its non-null assertion
                // instead of using the closed connection. That failure then goes through
                // HandleSendFailed like any other send failure.
                _mTClientSession = null;
                _mTTransport = null;
                _mTProtocol = null;
                // Set last, so a repeated call skips all of the cleanup above.
                _mDisposed = true;
            }
        }
        
        /// <summary>
        /// Connects the watchdog that InvokeRemote stops and restarts around each call. The
        /// closures read the field when they run, not when they are queued, so replacing it affects
        /// every call that has not yet started.
        /// </summary>
        internal void SetWatchdog(Watchdog watchDog)
        {
            _mWatchdog = watchDog;
        }

        /// <summary>
        /// Ends the watchdog on the caller's thread. This runs outside both the lock and the active
        /// object, so it can run while a queued call is in progress.
        /// </summary>
        public void EndWatchdog()
        {
            _mWatchdog.End();
        }
        
        /// <summary>
        /// Queues action on the shared active object and returns at once; the action runs later on
        /// that object's schedule. logMsg is built by the caller and traced on scheduling, on start
        /// and on completion, so one successful call shows up three times in the trace and a failed
        /// one twice plus the Fatal report.
        /// </summary>
        public void InvokeRemote(System.Action action, string logMsg)
        {
            Dus.Trace2("Scheduling: " + logMsg);
            _mSharedActiveObjectThrift.Schedule(() =>
            {
                // Locking the active object serializes this call with Ping, which takes the same
                // lock without being queued. Without it, a Ping from another thread could
                // interleave its bytes with a queued call on the same socket.
                lock (_mSharedActiveObjectThrift)
                {
                    try
                    {
                        Dus.Trace2("Starting: " + logMsg);
                        // The watchdog is stopped while the remote call is in progress and started
                        // again only after the call returns. If action throws, the Start call is
                        // not reached and control passes straight to the catch below.
                        _mWatchdog.Stop();
                        action();
                        _mWatchdog.Start();
                        Dus.Trace2("Done: " + logMsg);
                    }
                    catch (Exception e)
                    {
                        // Any exception, including an assertion failure or a transport error, is
                        // reported with the unit id put in front of the message. It is not
                        // rethrown, so from the active object's point of view the closure ends
                        // normally.
                        HandleSendFailed(e, _mRipUnitId + " " + logMsg);
                    }
                }
            });
        }

        /// <summary>
        /// Chooses the report category from the link state at the time of failure. With the link
        /// up, the failure counts as internal and the Receiver is asked for logging for
        /// TbsiSessionId first; with the link down, it is reported as a network error and no
        /// logging is requested.
        /// </summary>
        private void HandleSendFailed(Exception e, string logMsg)
        {
            if (StillConnected())
            {
                // Only this branch asks the Receiver for logging, and it does so before the Fatal
                // report is issued.
                _mReceiver.GenerateLogging(TbsiSessionId);
                Dus.Fatal(logMsg + " failed: " + e.Message, Dus.SDSCat.RIP_RR_INTERNAL);
            }
            else
            {
                Dus.Fatal(logMsg + " failed: " + e.Message, Dus.SDSCat.NETWORK_ERROR);
            }
        }

        /// <summary>
        /// Asks the server session whether the SC3_RIP network link is up. The answer is a snapshot
        /// taken while the failure is handled, not at the moment the send failed.
        /// </summary>
        private bool StillConnected()
        {
            return _mCosServerSession.IsLinkstatusUp(IFace.Cosi.NetworkUsage.SC3_RIP);
        }

        /// <summary>
        /// Unlike the other calls, this one sends at once on the caller's thread, waiting for the
        /// lock if a queued call holds it. It does not stop or restart the watchdog.
        /// </summary>
        internal void Ping()
        {
            lock (_mSharedActiveObjectThrift)
            {
                try
                {
                    _mTClientSession.Ping();
                }
                catch (Exception e)
                {
                    // A failed ping is classified like a failed queued call and is labelled Ping
                    // after the unit id.
                    HandleSendFailed(e, _mRipUnitId + " Ping");
                }
            }
        }

        /// <summary>
        /// Passes the settings object to the client as it is. The closure captures the reference,
        /// so its contents are read when the queued call runs, not when this method returns.
        /// </summary>
        internal void SynchronizeSecuritySettings(SecuritySettings settings)
        {
            InvokeRemote(() =>
            {
                // Every queued call below follows the same pattern: the assertion catches use
                // after Dispose, and any exception it raises reaches HandleSendFailed through
                // InvokeRemote's catch.
                Dus.Assert(_mTClientSession != null, "Cannot call actions in the client if the connection is closed");
                _mTClientSession.SynchronizeSecuritySettings(settings);
            },
            "SynchronizeSecuritySettings");
        }
        /// <summary>
        /// Queues the client's EnterPri2Connect call with no arguments and returns before it is
        /// sent.
        /// </summary>
        public void EnterPri2Connect()
        {
            InvokeRemote(
            () =>
            {
                Dus.Assert(_mTClientSession != null, "Cannot call actions in the client if the connection is closed");
                _mTClientSession.EnterPri2Connect();
            },
            "EnterPri2Connect");
        }

        /// <summary>
        /// Passes the shutdown mode string on unchanged. This method does not check it against any
        /// set of values.
        /// </summary>
        internal void Shutdown(string shutdownMode)
        {
            InvokeRemote(() =>
            {
                Dus.Assert(_mTClientSession != null, "Cannot call actions in the client if the connection is closed");
                _mTClientSession.Shutdown(shutdownMode);
            },
            "Shutdown");
        }

        /// <summary>
        /// bpc already has the Thrift BPCType type, so no conversion is done here. Only the session
        /// id goes into the log message.
        /// </summary>
        public void SetBlackpointCompensation(string sessionId, BPCType bpc)
        {
            InvokeRemote(() =>
            {
                Dus.Assert(_mTClientSession != null, "Cannot call actions in the client if the connection is closed");
                _mTClientSession.SetBlackpointCompensation(sessionId, bpc);
            },
            "SetBlackpointCompensation: " + sessionId);
        }

        /// <summary>
        /// Queues an abort of the client's current processing for sessionId. Nothing here waits for
        /// the abort to finish or reports its outcome to the caller.
        /// </summary>
        public void AbortCurrentProcessing(string sessionId)
        {
            InvokeRemote(() =>
            {
                Dus.Assert(_mTClientSession != null, "Cannot call actions in the client if the connection is closed");
                _mTClientSession.AbortCurrentProcessing(sessionId);
            },
            "AbortCurrentProcessing: " + sessionId);
        }

        /// <summary>
        /// All four arguments pass through unchanged, and only sessionId appears in the log
        /// message. The ripUnitId parameter is sent as given and is separate from the _mRipUnitId
        /// field used in failure reports.
        /// </summary>
        public void TbsiReleaseBitmap(string sessionId, int frameId, int bitmapId, string ripUnitId)
        {
            InvokeRemote(() =>
            {
                Dus.Assert(_mTClientSession != null, "Cannot call actions in the client if the connection is closed");
                _mTClientSession.TbsiReleaseBitmap(sessionId, frameId, bitmapId, ripUnitId);
            },
            "TbsiReleaseBitmap: " + sessionId);
        }

        /// <summary>
        /// configInfo is already a Thrift struct and the closure captures it by reference, so any
        /// change made to it before the queued call runs is what gets sent.
        /// </summary>
        public void SetConfigInfo(string sessionId, ConfigInfo configInfo)
        {
            InvokeRemote(() =>
            {
                Dus.Assert(_mTClientSession != null, "Cannot call actions in the client if the connection is closed");
                _mTClientSession.SetConfigInfo(sessionId, configInfo);
            },
            "SetConfigInfo: " + sessionId);
        }

        /// <summary>
        /// Converts the interface-layer GlobalParams into the Thrift GlobalParams on the caller's
        /// thread, then queues Initialize. Nested objects such as the mark box, the limits and the
        /// band parameters are built as new instances rather than shared, and each enum is mapped
        /// case by case. A null global or a null nested member throws NullReferenceException here,
        /// before anything is queued.
        /// </summary>
        internal void Initialize(IFace.Dripi.GlobalParams global, string sessionId)
        {
            // Set GlobalParams.
            GlobalParams globalParams = new GlobalParams();

            // Set TraceParams.
            TraceParams traceParams   = new TraceParams();
            // Each trace level is copied field by field. A level added to either side needs its
            // own line here, or it is not carried over.
            traceParams.BandLevel     = global.TraceParams.BandLevel;
            traceParams.DocLevel      = global.TraceParams.DocLevel;
            traceParams.PageLevel     = global.TraceParams.PageLevel;
            traceParams.ColorLevel    = global.TraceParams.ColorLevel;
            traceParams.XobjectLevel  = global.TraceParams.XobjectLevel;
            traceParams.JobLevel      = global.TraceParams.JobLevel;
            traceParams.FrameLevel    = global.TraceParams.FrameLevel;
            traceParams.MarkLevel     = global.TraceParams.MarkLevel;
            traceParams.TransferLevel = global.TraceParams.TransferLevel;
            traceParams.AdobeLevel    = global.TraceParams.AdobeLevel;
            // MarkBox and its two corners are new instances because the Thrift Box and PairXY
            // types are distinct from the interface types. The corners must be allocated before
            // their X and Y are assigned.
            traceParams.MarkBox       = new Box();
            traceParams.MarkBox.Min   = new PairXY();
            traceParams.MarkBox.Max   = new PairXY();
            traceParams.MarkBox.Min.X = global.TraceParams.MarkBox.Min.X;
            traceParams.MarkBox.Min.Y = global.TraceParams.MarkBox.Min.Y;
            traceParams.MarkBox.Max.X = global.TraceParams.MarkBox.Max.X;
            traceParams.MarkBox.Max.Y = global.TraceParams.MarkBox.Max.Y;
            globalParams.TraceParams = traceParams;
            
            globalParams.RootDir       = global.RootDir;
            globalParams.TmpDir        = global.TmpDir;
            // FontPath becomes a new list filled in source order. An empty source gives an empty
            // list rather than a missing one.
            globalParams.FontPath      = new List<string>();

            foreach (var path in global.FontPath)
            {
                globalParams.FontPath.Add(path);
            }

            globalParams.Xcmm                 = global.Xcmm;
            globalParams.EnableGpu            = global.EnableGpu;
            globalParams.UseSystemFonts       = global.UseSystemFonts;
            // DlLimits and CacheLimits share the Limits type but are separate instances, so the
            // memory and disk limits of one never alias the other.
            globalParams.DlLimits             = new Limits();
            globalParams.DlLimits.MaxMem      = global.DlLimits.MaxMem;
            globalParams.DlLimits.MaxDisk     = global.DlLimits.MaxDisk;
            globalParams.CacheLimits          = new Limits();
            globalParams.CacheLimits.MaxMem   = global.CacheLimits.MaxMem;
            globalParams.CacheLimits.MaxDisk  = global.CacheLimits.MaxDisk;
            globalParams.BandParams           = new GlobalBandParams();
            // Marker types map by name to the Thrift enum; for example the interface MT_LOSSY
            // becomes MarkerType.MT_LOSSY. A value outside the four listed cases goes to
            // Dus.Fatal, and this switch leaves the field unassigned.
            switch (global.BandParams.MarkerType)
            {
                case Ixvera.IFace.Dripi.MarkerType.MT_NONE:
                    globalParams.BandParams.MarkerType = MarkerType.MT_NONE;
                    break;
                case Ixvera.IFace.Dripi.MarkerType.MT_NORMAL:
                    globalParams.BandParams.MarkerType = MarkerType.MT_NORMAL;
                    break;
                case Ixvera.IFace.Dripi.MarkerType.MT_LOSSY:
                    globalParams.BandParams.MarkerType = MarkerType.MT_LOSSY;
                    break;
                case Ixvera.IFace.Dripi.MarkerType.MT_TEXT:
                    globalParams.BandParams.MarkerType = MarkerType.MT_TEXT;
                    break;
                default:
                    Dus.Fatal("Unknown Marker Type");
                    break;
            }
            // Band geometry, colour count, band count and flags are copied as plain values, with
            // no range checks here.
            globalParams.BandParams.Height    = global.BandParams.Height;
            globalParams.BandParams.MaxWidth  = global.BandParams.MaxWidth;
            globalParams.BandParams.NumColors = global.BandParams.NumColors;
            globalParams.BandParams.Tagged    = global.BandParams.Tagged;
            globalParams.BandParams.NumBands  = global.BandParams.NumBands;
            globalParams.BandParams.Lossy     = global.BandParams.Lossy;
            // Only the two listed transfer types are accepted; any other value goes to Dus.Fatal.
            switch (global.BandParams.TransferType)
            {
                case Ixvera.IFace.Dripi.TransferType.TRANSFER_NORMAL:
                    globalParams.BandParams.TransferType = TransferType.TRANSFER_NORMAL;
                    break;
                case Ixvera.IFace.Dripi.TransferType.TRANSFER_DSC_FAST:
                    globalParams.BandParams.TransferType = TransferType.TRANSFER_DSC_FAST;
                    break;
                default:
                    Dus.Fatal("Unknown Transfer Type");
                    break;
            }

            // Send to remote method
            InvokeRemote(() =>
            {
                Dus.Assert(_mTClientSession != null, "Cannot call actions in the client if the connection is closed");
                // The closure captures the finished globalParams, so the later send does not read
                // global again and cannot see changes made to it after this method returns.
                _mTClientSession.Initialize(globalParams, sessionId);
            },
            "Initialize: " + sessionId);
        }

        /// <summary>
        /// Converts JobParams to the Thrift form and queues CreateJob. Cache mode, marker type and
        /// output format are each mapped case by case, with Dus.Fatal for values outside the listed
        /// cases. Unlike most calls here, the log message uses jobId rather than sessionId.
        /// </summary>
        internal void CreateJob(int jobId, IFace.Dripi.JobParams job, string sessionId)
        {
            // Set JobParams.
            global::JobParams jobParams = new global::JobParams();

            // Three cache modes are accepted; the SESSION case is the one whose name differs
            // between the two enums.
            switch(job.CacheMode)
            {
                case IFace.Dripi.CacheMode.NONE:
                    jobParams.CacheMode = CacheMode.NONE;
                    break;
                case IFace.Dripi.CacheMode.GLOBAL:
                    jobParams.CacheMode = CacheMode.GLOBAL;
                    break;
                case IFace.Dripi.CacheMode.SESSION:
                    // The Dripi SESSION cache mode maps to the differently named wire value
                    // ixvera_SESSION.
                    jobParams.CacheMode = CacheMode.ixvera_SESSION;
                    break;
                default:
                    Dus.Fatal("Unknown Cache Mode");
                    break;
            }
            jobParams.EmulateFonts = job.EmulateFonts;
            switch (job.MarkerType)
            {
                case Ixvera.IFace.Dripi.MarkerType.MT_NONE:
                    jobParams.MarkerType = MarkerType.MT_NONE;
                    break;
                case Ixvera.IFace.Dripi.MarkerType.MT_NORMAL:
                    jobParams.MarkerType = MarkerType.MT_NORMAL;
                    break;
                case Ixvera.IFace.Dripi.MarkerType.MT_LOSSY:
                    jobParams.MarkerType = MarkerType.MT_LOSSY;
                    break;
                case Ixvera.IFace.Dripi.MarkerType.MT_TEXT:
                    jobParams.MarkerType = MarkerType.MT_TEXT;
                    break;
                default:
                    Dus.Fatal("Unknown Marker Type");
                    break;
            }
            // A new TagParams is allocated, and one tag byte is copied for each object category:
            // background, fill, image, stroke and text.
            jobParams.TagParams                    = new TagParams();
            jobParams.TagParams.TagByteBackground  = job.TagParams.TagByteBackground;
            jobParams.TagParams.TagByteFill        = job.TagParams.TagByteFill;
            jobParams.TagParams.TagByteImage       = job.TagParams.TagByteImage;
            jobParams.TagParams.TagByteStroke      = job.TagParams.TagByteStroke;
            jobParams.TagParams.TagByteText        = job.TagParams.TagByteText;
            jobParams.TagText                      = job.TagText;
            // The timeout is copied as it is, with no unit conversion or range check.
            jobParams.Timeout                      = job.Timeout;
            jobParams.MultipleOutputProfiles       = job.MultipleOutputProfiles;
            // Four output formats map by name; for example FLAT_TIFF becomes
            // OutputFormat.FLAT_TIFF. Any other value goes to Dus.Fatal.
            switch (job.OutputFormat)
            {
                case Ixvera.IFace.Dripi.OutputFormat.ONE_BIT:
                    jobParams.OutputFormat = OutputFormat.ONE_BIT;
                    break;
                case Ixvera.IFace.Dripi.OutputFormat.FLAT_TIFF:
                    jobParams.OutputFormat = OutputFormat.FLAT_TIFF;
                    break;
                case Ixvera.IFace.Dripi.OutputFormat.TAG_TIFF:
                    jobParams.OutputFormat = OutputFormat.TAG_TIFF;
                    break;
                case Ixvera.IFace.Dripi.OutputFormat.JFIF:
                    jobParams.OutputFormat = OutputFormat.JFIF;
                    break;
                default:
                    Dus.Fatal("Unknown Output Format");
                    break;
            }

            // Send to remote method
            InvokeRemote(() =>
            {
                Dus.Assert(_mTClientSession != null, "Cannot call actions in the client if the connection is closed");
                _mTClientSession.CreateJob(jobId, jobParams, sessionId);
            },
            "CreateJob: " + jobId);
        }

        /// <summary>
        /// Builds the Thrift FrameParams and a list of Thrift PlacedObject values from the
        /// interface-layer data, then queues CreateBitmapSurface. Optional inputs marked by Has
        /// properties are copied only when present, and required enums are mapped case by case with
        /// Dus.Fatal for unlisted values. objects is walked once in order, so the outgoing list has
        /// the same length and order as the input; an empty input sends an empty list.
        /// </summary>
        internal void CreateBitmapSurface(int surfaceId, IFace.Dripi.FrameParams frame, List<IFace.Dripi.PlacedObject> objects, string sessionId)
        {
            // Set FrameParams.
            FrameParams frameParams = new FrameParams();

            // Set FrameParams -> FrameColorParams.
            frameParams.ColorParams = new FrameColorParams();
            // Optional colour paths are copied only when their Has flag is true, so an absent path
            // is not assigned on the outgoing struct.
            if (frame.ColorParams.HasInkCurvesPath == true)
                frameParams.ColorParams.InkCurvesPath = frame.ColorParams.InkCurvesPath;
            frameParams.ColorParams.MaxGraphicsCoverage = frame.ColorParams.MaxGraphicsCoverage;
            frameParams.ColorParams.MaxImageCoverage    = frame.ColorParams.MaxImageCoverage;
            frameParams.ColorParams.MaxTextCoverage     = frame.ColorParams.MaxTextCoverage;
            // PrimePath has no Has flag and is always copied, unlike the optional paths around it.
            frameParams.ColorParams.PrimePath           = frame.ColorParams.PrimePath;
            if (frame.ColorParams.HasPrimePathBw == true)
                frameParams.ColorParams.PrimePathBw = frame.ColorParams.PrimePathBw;
            if (frame.ColorParams.HasProofPath == true)
                frameParams.ColorParams.ProofPath = frame.ColorParams.ProofPath;
            // ProofRi is converted only when HasProofRi is true. When it is absent, the whole
            // switch is skipped and no Fatal report can come from this field.
            if (frame.ColorParams.HasProofRi == true)
            {
                switch (frame.ColorParams.ProofRi)
                {
                    case IFace.Printqualitysettings.RenderingIntent.ICC_ABSOLUTE:
                        frameParams.ColorParams.ProofRi = RenderingIntent.ICC_ABSOLUTE;
                        break;
                    case IFace.Printqualitysettings.RenderingIntent.ICC_PERCEPTUAL:
                        frameParams.ColorParams.ProofRi = RenderingIntent.ICC_PERCEPTUAL;
                        break;
                    case IFace.Printqualitysettings.RenderingIntent.ICC_RELATIVE:
                        frameParams.ColorParams.ProofRi = RenderingIntent.ICC_RELATIVE;
                        break;
                    case IFace.Printqualitysettings.RenderingIntent.ICC_SATURATION:
                        frameParams.ColorParams.ProofRi = RenderingIntent.ICC_SATURATION;
                        break;
                    default:
                        Dus.Fatal("Unknown Rendering Intent");
                        break;
                }
            }
            if (frame.ColorParams.HasOutputIntentPath == true)
                frameParams.ColorParams.OutputIntentPath = frame.ColorParams.OutputIntentPath;
            frameParams.ColorParams.UsePdfTransferCurve = frame.ColorParams.UsePdfTransferCurve;
            // The BPC type is required: three values are mapped, and any other goes to Dus.Fatal.
            switch (frame.ColorParams.BpcType)
            {
                case IFace.Printqualitysettings.BlackpointCompensation.BPC_CSA_207E:
                    frameParams.ColorParams.BPCType = BPCType.BPC_CSA_207E;
                    break;
                case IFace.Printqualitysettings.BlackpointCompensation.BPC_ISO_15311:
                    frameParams.ColorParams.BPCType = BPCType.BPC_ISO_15311;
                    break;
                case IFace.Printqualitysettings.BlackpointCompensation.BPC_DISABLED:
                    frameParams.ColorParams.BPCType = BPCType.BPC_DISABLED;
                    break;
                default:
                    Dus.Fatal("Unknown BPC Type");
                    break;
            }
            frameParams.ColorParams.BlackPreservation                 = frame.ColorParams.BlackPreservation;
            frameParams.ColorParams.CMYKSaturationIntentICCCompliant  = frame.ColorParams.CMYKSaturationIntentICCCompliant;

            // Render parameters are rebuilt as a new RenderParams with its own FattenParams, so
            // nothing on the outgoing side refers to the interface objects.
            frameParams.RenderParams             = new RenderParams();
            frameParams.RenderParams.ConvertTextToOutlines = frame.RenderParams.ConvertTextToOutlines;
            frameParams.RenderParams.FattenParams = new FattenParams();
            // Fatten amounts are copied separately for each axis for fills, lines and text, with
            // no scaling.
            frameParams.RenderParams.FattenParams.FillFattenX   = frame.RenderParams.FattenParams.FillFattenX;
            frameParams.RenderParams.FattenParams.FillFattenY   = frame.RenderParams.FattenParams.FillFattenY;
            frameParams.RenderParams.FattenParams.LineFattenX   = frame.RenderParams.FattenParams.LineFattenX;
            frameParams.RenderParams.FattenParams.LineFattenY   = frame.RenderParams.FattenParams.LineFattenY;
            frameParams.RenderParams.FattenParams.RoundLinewidth = frame.RenderParams.FattenParams.RoundLinewidth;
            frameParams.RenderParams.FattenParams.TextFattenX    = frame.RenderParams.FattenParams.TextFattenX;
            frameParams.RenderParams.FattenParams.TextFattenY    = frame.RenderParams.FattenParams.TextFattenY;
            frameParams.RenderParams.RenderLargeTextAsGraphics   = frame.RenderParams.RenderLargeTextAsGraphics;
            frameParams.RenderParams.RenderThickLinesAsGraphics  = frame.RenderParams.RenderThickLinesAsGraphics;
            frameParams.RenderParams.GlobalRasterization         = frame.RenderParams.GlobalRasterization;
            // The source property ImageSmoothing feeds the Thrift property ImageSmooth.
            frameParams.RenderParams.ImageSmooth                 = frame.RenderParams.ImageSmoothing;
            // Four moire reduction modes map by name; any other value goes to Dus.Fatal.
            switch (frame.RenderParams.ImageMoireReduction)
            {
                case IFace.Printqualitysettings.ImageMoireReduction.IMR_AUTOMATIC:
                    frameParams.RenderParams.ImageMoireReduction = ImageMoireReduction.IMR_AUTOMATIC;
                    break;
                case IFace.Printqualitysettings.ImageMoireReduction.IMR_NONE:
                    frameParams.RenderParams.ImageMoireReduction = ImageMoireReduction.IMR_NONE;
                    break;
                case IFace.Printqualitysettings.ImageMoireReduction.IMR_FULL:
                    frameParams.RenderParams.ImageMoireReduction = ImageMoireReduction.IMR_FULL;
                    break;
                case IFace.Printqualitysettings.ImageMoireReduction.IMR_UPSAMPLE_ONLY:
                    frameParams.RenderParams.ImageMoireReduction = ImageMoireReduction.IMR_UPSAMPLE_ONLY;
                    break;
                default:
                    Dus.Fatal("Unknown ImageMoireReduction type");
                    break;
            }
            frameParams.RenderParams.LowResFlatten             = frame.RenderParams.LowResFlatten;
            frameParams.RenderParams.RasterizeRegionsHavingMultipleText             = frame.RenderParams.RasterizeRegionsHavingMultipleText;
            // Resolution, ShadeResolution and Size each get a new PairXY with X and Y copied
            // directly.
            frameParams.RenderParams.Resolution                = new PairXY();
            frameParams.RenderParams.Resolution.X              = frame.RenderParams.Resolution.X;
            frameParams.RenderParams.Resolution.Y              = frame.RenderParams.Resolution.Y;
            frameParams.RenderParams.ShadeResolution           = new PairXY();
            frameParams.RenderParams.ShadeResolution.X         = frame.RenderParams.ShadeResolution.X;
            frameParams.RenderParams.ShadeResolution.Y         = frame.RenderParams.ShadeResolution.Y;
            frameParams.RenderParams.Size                      = new PairXY();
            frameParams.RenderParams.Size.X                    = frame.RenderParams.Size.X;
            frameParams.RenderParams.Size.Y                    = frame.RenderParams.Size.Y;

            // Set FrameParams -> CompressParams.
            frameParams.CompressParams = new CompressParams();
            // Brightness, contrast and the lossy flag are always copied; the halftone and transfer
            // curve paths below are optional.
            frameParams.CompressParams.Brightness       = frame.CompressParams.Brightness;
            frameParams.CompressParams.Contrast         = frame.CompressParams.Contrast;
            frameParams.CompressParams.Lossy            = frame.CompressParams.Lossy;
            if (frame.CompressParams.HasHalftonePath == true)
                frameParams.CompressParams.HalftonePath     = frame.CompressParams.HalftonePath;
            if (frame.CompressParams.HasTransfercurvePath == true)
                frameParams.CompressParams.TransfercurvePath = frame.CompressParams.TransfercurvePath;

            // Set PlacedObject.
            List<PlacedObject> placedObjects = new List<PlacedObject>();
            // Each input object produces exactly one output object, even when none of its Has
            // flags is true; in that case only the CTM is filled before the object is appended.
            foreach (var placedObject in objects)
            {
                // The sections below are independent ifs, so one object may carry any combination
                // of PDF page, info bar, text and path.
                PlacedObject cObjPlacedObject = new PlacedObject();

                // Set PlacedObject -> PdfPage.
                if (placedObject.HasPdfPage == true)
                {
                    // Set PlacedObject -> PdfPage -> PdfPageParams.
                    cObjPlacedObject.PdfPage              = new PdfPageParams();
                    // Document id, page number and PDF path identify the page and are copied
                    // unchanged.
                    cObjPlacedObject.PdfPage.DocumentId   = placedObject.PdfPage.DocumentId;
                    cObjPlacedObject.PdfPage.PageNumber   = placedObject.PdfPage.PageNumber;
                    cObjPlacedObject.PdfPage.PdfPath      = placedObject.PdfPage.PdfPath;
                    // Set PlacedObject -> PdfPage -> PdfPageParams -> Clip.
                    cObjPlacedObject.PdfPage.Clip         = new Box();
                    cObjPlacedObject.PdfPage.Clip.Min     = new PairXY();
                    cObjPlacedObject.PdfPage.Clip.Max     = new PairXY();
                    // The clip corners are copied as they are; nothing here checks that Min is
                    // below Max.
                    cObjPlacedObject.PdfPage.Clip.Min.X   = placedObject.PdfPage.Clip.Min.X;
                    cObjPlacedObject.PdfPage.Clip.Min.Y   = placedObject.PdfPage.Clip.Min.Y;
                    cObjPlacedObject.PdfPage.Clip.Max.X   = placedObject.PdfPage.Clip.Max.X;
                    cObjPlacedObject.PdfPage.Clip.Max.Y   = placedObject.PdfPage.Clip.Max.Y;
                    // Set PlacedObject -> PdfPage -> PdfPageParams -> PageRenderParams.
                    cObjPlacedObject.PdfPage.RenderParams = new PageRenderParams();
                    // Set PlacedObject -> PdfPage -> PdfPageParams -> PageRenderParams -> TrapRegion.
                    cObjPlacedObject.PdfPage.RenderParams.TrapRegion             = new TrapRegion();
                    // The source's TrapregionParams becomes the Thrift TrapRegion. The trapping
                    // flag is copied and the trap zone is rebuilt below with new corners.
                    cObjPlacedObject.PdfPage.RenderParams.TrapRegion.TrappingEnabled = placedObject.PdfPage.RenderParams.TrapregionParams.TrappingEnabled;
                    cObjPlacedObject.PdfPage.RenderParams.TrapRegion.Trapzone        = new Box();
                    cObjPlacedObject.PdfPage.RenderParams.TrapRegion.Trapzone.Min    = new PairXY();
                    cObjPlacedObject.PdfPage.RenderParams.TrapRegion.Trapzone.Min.X  = placedObject.PdfPage.RenderParams.TrapregionParams.Trapzone.Min.X;
                    cObjPlacedObject.PdfPage.RenderParams.TrapRegion.Trapzone.Min.Y  = placedObject.PdfPage.RenderParams.TrapregionParams.Trapzone.Min.Y;
                    cObjPlacedObject.PdfPage.RenderParams.TrapRegion.Trapzone.Max    = new PairXY();
                    cObjPlacedObject.PdfPage.RenderParams.TrapRegion.Trapzone.Max.X  = placedObject.PdfPage.RenderParams.TrapregionParams.Trapzone.Max.X;
                    cObjPlacedObject.PdfPage.RenderParams.TrapRegion.Trapzone.Max.Y  = placedObject.PdfPage.RenderParams.TrapregionParams.Trapzone.Max.Y;
                    // Set PlacedObject -> PdfPage -> PdfPageParams -> PageRenderParams -> TrapRegion -> TrappingParams.
                    cObjPlacedObject.PdfPage.RenderParams.TrapRegion.TrappingParams                          = new TrappingParams();
                    // Trap width, black width and small-text width scaling are copied as plain
                    // values.
                    cObjPlacedObject.PdfPage.RenderParams.TrapRegion.TrappingParams.TrapWidth                = placedObject.PdfPage.RenderParams.TrapregionParams.TrappingParams.TrapWidth;
                    cObjPlacedObject.PdfPage.RenderParams.TrapRegion.TrappingParams.BlackWidth               = placedObject.PdfPage.RenderParams.TrapregionParams.TrappingParams.BlackWidth;
                    cObjPlacedObject.PdfPage.RenderParams.TrapRegion.TrappingParams.SmallTextTrapWidthScaling = placedObject.PdfPage.RenderParams.TrapregionParams.TrappingParams.SmallTextTrapWidthScaling;
                    // Trap join style: three values are mapped by name, and any other goes to
                    // Dus.Fatal.
                    switch (placedObject.PdfPage.RenderParams.TrapregionParams.TrappingParams.TrapJoinStyle)
                    {
                        case IFace.Dripi.TrapJoinStyle.TJS_MITERED:
                            cObjPlacedObject.PdfPage.RenderParams.TrapRegion.TrappingParams.TrapJoinStyle    = TrapJoinStyle.TJS_MITERED;
                            break;
                        case IFace.Dripi.TrapJoinStyle.TJS_ROUNDED:
                            cObjPlacedObject.PdfPage.RenderParams.TrapRegion.TrappingParams.TrapJoinStyle    = TrapJoinStyle.TJS_ROUNDED;
                            break;
                        case IFace.Dripi.TrapJoinStyle.TJS_BEVELED:
                            cObjPlacedObject.PdfPage.RenderParams.TrapRegion.TrappingParams.TrapJoinStyle    = TrapJoinStyle.TJS_BEVELED;
                            break;
                        default:
                            Dus.Fatal("Unknown TrapJoinStyle");
                            break;
                    }
                    // End style accepts two values, NORMAL and CLIPPED.
                    switch (placedObject.PdfPage.RenderParams.TrapregionParams.TrappingParams.TrapEndStyle)
                    {
                        case IFace.Dripi.TrapEndStyle.TES_NORMAL:
                            cObjPlacedObject.PdfPage.RenderParams.TrapRegion.TrappingParams.TrapEndStyle   = TrapEndStyle.TES_NORMAL;
                            break;
                        case IFace.Dripi.TrapEndStyle.TES_CLIPPED:
                            cObjPlacedObject.PdfPage.RenderParams.TrapRegion.TrappingParams.TrapEndStyle   = TrapEndStyle.TES_CLIPPED;
                            break;
                        default:
                            Dus.Fatal("Unknown TrapEndStyle");
                            break;
                    }
                    // Step, sliding, small-text and thin-stroke limits and the colour scaling are
                    // copied without range checks.
                    cObjPlacedObject.PdfPage.RenderParams.TrapRegion.TrappingParams.StepLimit               = placedObject.PdfPage.RenderParams.TrapregionParams.TrappingParams.StepLimit;
                    cObjPlacedObject.PdfPage.RenderParams.TrapRegion.TrappingParams.SlidingTrapLimit        = placedObject.PdfPage.RenderParams.TrapregionParams.TrappingParams.SlidingTrapLimit;
                    cObjPlacedObject.PdfPage.RenderParams.TrapRegion.TrappingParams.TrapColorScaling        = placedObject.PdfPage.RenderParams.TrapregionParams.TrappingParams.TrapColorScaling;
                    cObjPlacedObject.PdfPage.RenderParams.TrapRegion.TrappingParams.SmallTextLimit           = placedObject.PdfPage.RenderParams.TrapregionParams.TrappingParams.SmallTextLimit;
                    cObjPlacedObject.PdfPage.RenderParams.TrapRegion.TrappingParams.ThinStrokeLimit          = placedObject.PdfPage.RenderParams.TrapregionParams.TrappingParams.ThinStrokeLimit;
                    // Image trap placement: four values are mapped by name, and others go to
                    // Dus.Fatal.
                    switch (placedObject.PdfPage.RenderParams.TrapregionParams.TrappingParams.ImageTrapPlacement)
                    {
                        case IFace.Dripi.TrapPlacement.TP_NONE:
                            cObjPlacedObject.PdfPage.RenderParams.TrapRegion.TrappingParams.ImageTrapPlacement                = TrapPlacement.TP_NONE;
                            break;
                        case IFace.Dripi.TrapPlacement.TP_REGION_EDGE:
                            cObjPlacedObject.PdfPage.RenderParams.TrapRegion.TrappingParams.ImageTrapPlacement                = TrapPlacement.TP_REGION_EDGE;
                            break;
                        case IFace.Dripi.TrapPlacement.TP_REGION_CLIP:
                            cObjPlacedObject.PdfPage.RenderParams.TrapRegion.TrappingParams.ImageTrapPlacement                = TrapPlacement.TP_REGION_CLIP;
                            break;
                        case IFace.Dripi.TrapPlacement.TP_IMAGE_CLIP:
                            cObjPlacedObject.PdfPage.RenderParams.TrapRegion.TrappingParams.ImageTrapPlacement                = TrapPlacement.TP_IMAGE_CLIP;
                            break;
                        default:
                            Dus.Fatal("Unknown TrapPlacement");
                            break;
                    }
                    // The three image trapping flags are copied directly.
                    cObjPlacedObject.PdfPage.RenderParams.TrapRegion.TrappingParams.ImageToObjectTrapping = placedObject.PdfPage.RenderParams.TrapregionParams.TrappingParams.ImageToObjectTrapping;
                    cObjPlacedObject.PdfPage.RenderParams.TrapRegion.TrappingParams.ImageToImageTrapping  = placedObject.PdfPage.RenderParams.TrapregionParams.TrappingParams.ImageToImageTrapping;
                    cObjPlacedObject.PdfPage.RenderParams.TrapRegion.TrappingParams.ImageMaskTrapping     = placedObject.PdfPage.RenderParams.TrapregionParams.TrappingParams.ImageMaskTrapping;
                    // Stroke adjust belongs to the page render parameters, not to the trapping
                    // parameters; three values are mapped.
                    switch (placedObject.PdfPage.RenderParams.StrokeAdjust)
                    {
                        case IFace.Dripi.StrokeAdjust.SA_OFF:
                            cObjPlacedObject.PdfPage.RenderParams.StrokeAdjust                               = StrokeAdjust.SA_OFF;
                            break;
                        case IFace.Dripi.StrokeAdjust.SA_ON:
                            cObjPlacedObject.PdfPage.RenderParams.StrokeAdjust                               = StrokeAdjust.SA_ON;
                            break;
                        case IFace.Dripi.StrokeAdjust.SA_QUADPS:
                            cObjPlacedObject.PdfPage.RenderParams.StrokeAdjust                               = StrokeAdjust.SA_QUADPS;
                            break;
                        default:
                            Dus.Fatal("Unknown StrokeAdjust");
                            break;
                    }
                    // The minimum line width is copied unchanged.
                    cObjPlacedObject.PdfPage.RenderParams.MinLinewidth = placedObject.PdfPage.RenderParams.MinLinewidth;
                    
                    // Set PlacedObject -> PdfPage -> PdfPageParams -> PageColorParams.
                    cObjPlacedObject.PdfPage.ColorParams = new PageColorParams();
                    // Set PlacedObject -> PdfPage -> PdfPageParams -> PageColorParams -> Cmyk.
                    cObjPlacedObject.PdfPage.ColorParams.Cmyk             = new InputColorParams();
                    // The outgoing colour map starts empty and receives one entry for each input
                    // entry, in order.
                    cObjPlacedObject.PdfPage.ColorParams.Cmyk.ColorMap = new List<ColorMapEntry>();
                    // Set PlacedObject -> PdfPage -> PdfPageParams -> PageColorParams -> Cmyk -> ColorMap.
                    foreach (var e in placedObject.PdfPage.ColorParams.Cmyk.ColorMap)
                    {
                        ColorMapEntry cEntry = new ColorMapEntry();
                        // Each entry may carry a CMYK colour, an RGB colour, both or neither, and
                        // each is copied only when flagged. For example, an entry with only
                        // HasRgbColor set arrives with RgbColor filled and CmykColor not assigned
                        // by this code.
                        if (e.HasCmykColor)
                        {
                            cEntry.CmykColor = new Cmyk();
                            cEntry.CmykColor.C = e.CmykColor.C;
                            cEntry.CmykColor.M = e.CmykColor.M;
                            cEntry.CmykColor.Y = e.CmykColor.Y;
                            cEntry.CmykColor.K = e.CmykColor.K;
                        }

                        // Name and tolerance are copied for every entry, whichever colours are
                        // present.
                        cEntry.Name = e.Name;
                        if (e.HasRgbColor)
                        {
                            cEntry.RgbColor = new Rgb();
                            cEntry.RgbColor.R = e.RgbColor.R;
                            cEntry.RgbColor.G = e.RgbColor.G;
                            cEntry.RgbColor.B = e.RgbColor.B;
                        }

                        cEntry.Tolerance = e.Tolerance;
                        cObjPlacedObject.PdfPage.ColorParams.Cmyk.ColorMap.Add(cEntry);
                    }
                    // CMYK input rendering intent: the four ICC intents are mapped, and others go
                    // to Dus.Fatal.
                    switch (placedObject.PdfPage.ColorParams.Cmyk.Intent)
                    {
                        case IFace.Printqualitysettings.RenderingIntent.ICC_ABSOLUTE:
                            cObjPlacedObject.PdfPage.ColorParams.Cmyk.Intent                             = RenderingIntent.ICC_ABSOLUTE;
                            break;
                        case IFace.Printqualitysettings.RenderingIntent.ICC_PERCEPTUAL:
                            cObjPlacedObject.PdfPage.ColorParams.Cmyk.Intent                             = RenderingIntent.ICC_PERCEPTUAL;
                            break;
                        case IFace.Printqualitysettings.RenderingIntent.ICC_RELATIVE:
                            cObjPlacedObject.PdfPage.ColorParams.Cmyk.Intent                             = RenderingIntent.ICC_RELATIVE;
                            break;
                        case IFace.Printqualitysettings.RenderingIntent.ICC_SATURATION:
                            cObjPlacedObject.PdfPage.ColorParams.Cmyk.Intent                             = RenderingIntent.ICC_SATURATION;
                            break;
                        default:
                            Dus.Fatal("Unknown Rendering Intent");
                            break;
                    }
                    // Embedded-profile overrule: NO, YES and FROM_PDF are mapped, and others go to
                    // Dus.Fatal.
                    switch (placedObject.PdfPage.ColorParams.Cmyk.Overrule)
                    {
                        case IFace.Printqualitysettings.OverruleEmbeddedProfileIntent.OPI_NO:
                            cObjPlacedObject.PdfPage.ColorParams.Cmyk.Overrule                           = OverruleEmbeddedProfileIntent.OPI_NO;
                            break;
                        case IFace.Printqualitysettings.OverruleEmbeddedProfileIntent.OPI_YES:
                            cObjPlacedObject.PdfPage.ColorParams.Cmyk.Overrule                           = OverruleEmbeddedProfileIntent.OPI_YES;
                            break;
                        case IFace.Printqualitysettings.OverruleEmbeddedProfileIntent.OPI_FROM_PDF:
                            cObjPlacedObject.PdfPage.ColorParams.Cmyk.Overrule                           = OverruleEmbeddedProfileIntent.OPI_FROM_PDF;
                            break;
                        default:
                            Dus.Fatal("Unknown Overrule embedded setting");
                            break;
                    }
                    // The CMYK profile path has no Has flag and is always copied.
                    cObjPlacedObject.PdfPage.ColorParams.Cmyk.ProfilePath                                = placedObject.PdfPage.ColorParams.Cmyk.ProfilePath;
                    // Set PlacedObject -> PdfPage -> PdfPageParams -> PageColorParams -> IgnoreBlendSpace.
                    cObjPlacedObject.PdfPage.ColorParams.IgnoreBlendSpace                                = placedObject.PdfPage.ColorParams.IgnoreBlendSpace;
                    // Set PlacedObject -> PdfPage -> PdfPageParams -> PageColorParams -> Overprint.
                    cObjPlacedObject.PdfPage.ColorParams.Overprint                                       = new OverprintParams();
                    // Overprint settings are copied directly except BlackTextOverprint, which
                    // needs the enum mapping below.
                    cObjPlacedObject.PdfPage.ColorParams.Overprint.BlackLineartOverprint                 = placedObject.PdfPage.ColorParams.Overprint.BlackLineartOverprint;
                    // BlackTextOverprint has three states, INHERIT, OFF and ON, all mapped by
                    // name.
                    switch (placedObject.PdfPage.ColorParams.Overprint.BlackTextOverprint)
                    {
                        case IFace.Dripi.BlackOverPrintValues.BOV_INHERIT:
                            cObjPlacedObject.PdfPage.ColorParams.Overprint.BlackTextOverprint            = BlackOverPrintValues.BOV_INHERIT;
                            break;
                        case IFace.Dripi.BlackOverPrintValues.BOV_OFF:
                            cObjPlacedObject.PdfPage.ColorParams.Overprint.BlackTextOverprint            = BlackOverPrintValues.BOV_OFF;
                            break;
                        case IFace.Dripi.BlackOverPrintValues.BOV_ON:
                            cObjPlacedObject.PdfPage.ColorParams.Overprint.BlackTextOverprint            = BlackOverPrintValues.BOV_ON;
                            break;
                        default:
                            Dus.Fatal("Unknown BlackTextOverprint setting");
                            break;
                    }
                    cObjPlacedObject.PdfPage.ColorParams.Overprint.OverprintSimulation                   = placedObject.PdfPage.ColorParams.Overprint.OverprintSimulation;
                    cObjPlacedObject.PdfPage.ColorParams.Overprint.WhiteTextKnockout                     = placedObject.PdfPage.ColorParams.Overprint.WhiteTextKnockout;
                    // Set PlacedObject -> PdfPage -> PdfPageParams -> PageColorParams -> Rgb.
                    cObjPlacedObject.PdfPage.ColorParams.Rgb                                             = new InputColorParams();
                    // The RGB input settings repeat the CMYK conversion above against the Rgb
                    // source members, with the same rules for each entry's colours.
                    cObjPlacedObject.PdfPage.ColorParams.Rgb.ColorMap                                    = new List<ColorMapEntry>();
                    // Set PlacedObject -> PdfPage -> PdfPageParams -> PageColorParams -> Rgb -> ColorMap.
                    foreach (var e in placedObject.PdfPage.ColorParams.Rgb.ColorMap)
                    {
                        ColorMapEntry cObjEntry = new ColorMapEntry();
                        if (e.HasCmykColor)
                        {
                            cObjEntry.CmykColor = new Cmyk();
                            cObjEntry.CmykColor.C = e.CmykColor.C;
                            cObjEntry.CmykColor.M = e.CmykColor.M;
                            cObjEntry.CmykColor.Y = e.CmykColor.Y;
                            cObjEntry.CmykColor.K = e.CmykColor.K;
                        }

                        cObjEntry.Name = e.Name;
                        if (e.HasRgbColor)
                        {
                            cObjEntry.RgbColor = new Rgb();
                            cObjEntry.RgbColor.R = e.RgbColor.R;
                            cObjEntry.RgbColor.G = e.RgbColor.G;
                            cObjEntry.RgbColor.B = e.RgbColor.B;
                        }

                        cObjEntry.Tolerance = e.Tolerance;
                        cObjPlacedObject.PdfPage.ColorParams.Rgb.ColorMap.Add(cObjEntry);
                    }
                    // Same intent mapping as on the CMYK side.
                    switch (placedObject.PdfPage.ColorParams.Rgb.Intent)
                    {
                        case IFace.Printqualitysettings.RenderingIntent.ICC_ABSOLUTE:
                            cObjPlacedObject.PdfPage.ColorParams.Rgb.Intent                              = RenderingIntent.ICC_ABSOLUTE;
                            break;
                        case IFace.Printqualitysettings.RenderingIntent.ICC_PERCEPTUAL:
                            cObjPlacedObject.PdfPage.ColorParams.Rgb.Intent                              = RenderingIntent.ICC_PERCEPTUAL;
                            break;
                        case IFace.Printqualitysettings.RenderingIntent.ICC_RELATIVE:
                            cObjPlacedObject.PdfPage.ColorParams.Rgb.Intent                              = RenderingIntent.ICC_RELATIVE;
                            break;
                        case IFace.Printqualitysettings.RenderingIntent.ICC_SATURATION:
                            cObjPlacedObject.PdfPage.ColorParams.Rgb.Intent                              = RenderingIntent.ICC_SATURATION;
                            break;
                        default:
                            Dus.Fatal("Unknown Rendering Intent");
                            break;
                    }
                    // Same overrule mapping as on the CMYK side.
                    switch (placedObject.PdfPage.ColorParams.Rgb.Overrule)
                    {
                        case IFace.Printqualitysettings.OverruleEmbeddedProfileIntent.OPI_NO:
                            cObjPlacedObject.PdfPage.ColorParams.Rgb.Overrule                            = OverruleEmbeddedProfileIntent.OPI_NO;
                            break;
                        case IFace.Printqualitysettings.OverruleEmbeddedProfileIntent.OPI_YES:
                            cObjPlacedObject.PdfPage.ColorParams.Rgb.Overrule                            = OverruleEmbeddedProfileIntent.OPI_YES;
                            break;
                        case IFace.Printqualitysettings.OverruleEmbeddedProfileIntent.OPI_FROM_PDF:
                            cObjPlacedObject.PdfPage.ColorParams.Rgb.Overrule                            = OverruleEmbeddedProfileIntent.OPI_FROM_PDF;
                            break;
                        default:
                            Dus.Fatal("Unknown Overrule embedded setting");
                            break;
                    }
                    cObjPlacedObject.PdfPage.ColorParams.Rgb.ProfilePath                                 = placedObject.PdfPage.ColorParams.Rgb.ProfilePath;
                    // Spot map entries copy only Name and Spot, in source order.
                    cObjPlacedObject.PdfPage.ColorParams.SpotMap                                         = new List<SpotMapEntry>();
                    // Set PlacedObject -> PdfPage -> PdfPageParams -> PageColorParams -> SpotMap.
                    foreach (var e in placedObject.PdfPage.ColorParams.SpotMap)
                    {
                        SpotMapEntry cObjEntry = new SpotMapEntry();
                        cObjEntry.Name = e.Name;
                        cObjEntry.Spot = e.Spot;
                        cObjPlacedObject.PdfPage.ColorParams.SpotMap.Add(cObjEntry);
                    }
                    // Spot table entries copy Spot and a new Tint list; a spot with no tints gives
                    // an empty list.
                    cObjPlacedObject.PdfPage.ColorParams.SpotTable = new List<SpotTableEntry>();
                    // Set PlacedObject -> PdfPage -> PdfPageParams -> PageColorParams -> SpotTable.
                    foreach (var e in placedObject.PdfPage.ColorParams.SpotTable)
                    {
                        SpotTableEntry cObjEntry = new SpotTableEntry();
                        cObjEntry.Spot = e.Spot;
                        
                        cObjEntry.Tint = new List<int>();
                        foreach (var t in e.Tint)
                            cObjEntry.Tint.Add(t);

                        cObjPlacedObject.PdfPage.ColorParams.SpotTable.Add(cObjEntry);
                    }
                    // The page-level output intent path is optional, like the frame-level one.
                    if (placedObject.PdfPage.ColorParams.HasOutputIntentPath == true)
                        cObjPlacedObject.PdfPage.ColorParams.OutputIntentPath = placedObject.PdfPage.ColorParams.OutputIntentPath;
                }

                // Set PlacedObject -> InfoBar.
                if (placedObject.HasInfoBar == true)
                {
                    // Set PlacedObject -> InfoBar -> InfoBarParams.
                    cObjPlacedObject.InfoBar             = new InfoBarParams();
                    // The info bar size is copied into a new PairXY, and the fields are copied in
                    // order into a new list.
                    cObjPlacedObject.InfoBar.Size        = new PairXY();
                    cObjPlacedObject.InfoBar.Size.X      = placedObject.InfoBar.Size.X;
                    cObjPlacedObject.InfoBar.Size.Y      = placedObject.InfoBar.Size.Y;
                    cObjPlacedObject.InfoBar.Fields      = new List<string>();
                    // Set PlacedObject -> InfoBar -> InfoBarParams -> Fields.
                    foreach (var field in placedObject.InfoBar.Fields)
                        cObjPlacedObject.InfoBar.Fields.Add(field);
                }

                // Set PlacedObject -> Text.
                if (placedObject.HasText == true)
                {
                    // Text content and its box are copied. The box uses a Rectangle with MinX,
                    // MinY, MaxX and MaxY rather than the Box of two PairXY corners used
                    // elsewhere.
                    cObjPlacedObject.Text              = new TextParams();
                    cObjPlacedObject.Text.Text         = placedObject.Text.Text;
                    cObjPlacedObject.Text.TextBox      = new Rectangle();
                    cObjPlacedObject.Text.TextBox.MinX = placedObject.Text.TextBox.MinX;
                    cObjPlacedObject.Text.TextBox.MinY = placedObject.Text.TextBox.MinY;
                    cObjPlacedObject.Text.TextBox.MaxX = placedObject.Text.TextBox.MaxX;
                    cObjPlacedObject.Text.TextBox.MaxY = placedObject.Text.TextBox.MaxY;
                    // The two alignment switches have no default branch: a value outside the three
                    // listed cases leaves the alignment unassigned by this code and makes no Fatal
                    // report.
                    switch (placedObject.Text.VerticalAlignment)
                    {
                        case IFace.Renderobjects.VerticalAlignment.TOP:
                            cObjPlacedObject.Text.VAlign = VerticalAlignment.TOP;
                            break;
                        case IFace.Renderobjects.VerticalAlignment.CENTER:
                            cObjPlacedObject.Text.VAlign = VerticalAlignment.CENTER;
                            break;
                        case IFace.Renderobjects.VerticalAlignment.BOTTOM:
                            cObjPlacedObject.Text.VAlign = VerticalAlignment.BOTTOM;
                            break;
                    }
                    switch (placedObject.Text.HorizontalAlignment)
                    {
                        case IFace.Renderobjects.HorizontalAlignment.LEFT:
                            cObjPlacedObject.Text.HAlign = HorizontalAlignment.LEFT;
                            break;
                        case IFace.Renderobjects.HorizontalAlignment.CENTER:
                            cObjPlacedObject.Text.HAlign = HorizontalAlignment.CENTER;
                            break;
                        case IFace.Renderobjects.HorizontalAlignment.RIGHT:
                            cObjPlacedObject.Text.HAlign = HorizontalAlignment.RIGHT;
                            break;
                    }
                    // The source's Font is sent as FontName.
                    cObjPlacedObject.Text.FontName     = placedObject.Text.Font;
                    cObjPlacedObject.Text.FontSize     = placedObject.Text.FontSize;
                }

                // Set PlacedObject -> Path.
                if (placedObject.HasPath == true)
                {
                    // Set PlacedObject -> Path -> PathParams.
                    PathParams pathParams     = new PathParams();

                    // Set PlacedObject -> Path -> PathParams -> ClipBox.
                    PairXY pathMinPair = new PairXY();
                    // The clip box corners are built as separate PairXY values and then wrapped in
                    // a new Box.
                    pathMinPair.X = placedObject.Path.ClipBox.Min.X;
                    pathMinPair.Y = placedObject.Path.ClipBox.Min.Y;

                    PairXY pathMaxPair = new PairXY();
                    pathMaxPair.X = placedObject.Path.ClipBox.Max.X;
                    pathMaxPair.Y = placedObject.Path.ClipBox.Max.Y;

                    Box clipBox = new Box();
                    clipBox.Min = pathMinPair;
                    clipBox.Max = pathMaxPair;

                    pathParams.ClipBox        = clipBox;

                    // Set PlacedObject -> Path -> PathParams -> Path.
                    List<PlotCommand> plotCommandList = new List<PlotCommand>();
                    // Plot commands keep their order, and each becomes one Thrift command with its
                    // type mapped. An input path of BEGIN, PLOT, END yields three commands in that
                    // order.
                    foreach (var plotCommand in placedObject.Path.Path)
                    {
                        PlotCommand plot = new PlotCommand();
                        switch (plotCommand.Type)
                        {
                            case IFace.Dripi.PlotType.BEGIN:
                                plot.Type = PlotType.BEGIN;
                                break;
                            case IFace.Dripi.PlotType.PLOT:
                                plot.Type = PlotType.PLOT;
                                break;
                            case IFace.Dripi.PlotType.END:
                                plot.Type = PlotType.END;
                                break;
                            default:
                                Dus.Fatal("Unknown PlotType");
                                break;
                        }
                        // Coordinates are optional for each command; for instance, a command with
                        // HasX but not HasY gets only X assigned.
                        if (plotCommand.HasX == true)
                        {
                            plot.X = plotCommand.X;
                        }
                        if (plotCommand.HasY == true)
                        {
                            plot.Y = plotCommand.Y;
                        }
                        plotCommandList.Add(plot);
                    }
                    pathParams.Path           = plotCommandList;

                    // Set PlacedObject -> Path -> PathParams -> Stroke.
                    if (placedObject.Path.HasStrokeColor)
                    {
                        // The stroke width depends on the stroke colour flag: without
                        // HasStrokeColor, neither the width nor the colour is sent.
                        pathParams.StrokeWidth = placedObject.Path.StrokeWidth;
                        Cmyk strokeCmyk = new Cmyk();
                        strokeCmyk.C = placedObject.Path.StrokeColor.C;
                        strokeCmyk.M = placedObject.Path.StrokeColor.M;
                        strokeCmyk.Y = placedObject.Path.StrokeColor.Y;
                        strokeCmyk.K = placedObject.Path.StrokeColor.K;
                        pathParams.StrokeColor = strokeCmyk;
                    }

                    // Set PlacedObject -> Path -> PathParams -> Fill.
                    if (placedObject.Path.HasFillColor)
                    {
                        // The fill colour is independent of the stroke, so a path may have a
                        // stroke, a fill, both or neither.
                        Cmyk fillCmyk = new Cmyk();
                        fillCmyk.C = placedObject.Path.FillColor.C;
                        fillCmyk.M = placedObject.Path.FillColor.M;
                        fillCmyk.Y = placedObject.Path.FillColor.Y;
                        fillCmyk.K = placedObject.Path.FillColor.K;
                        pathParams.FillColor = fillCmyk;
                    }

                    // Set PlacedObject -> Path.
                    cObjPlacedObject.Path     = pathParams;
                }

                // Set PlacedObject -> CTM.
                cObjPlacedObject.Ctm      = new Transformation();
                // The transformation matrix is copied for every object, with its six values A, B,
                // C, D, Tx and Ty unchanged.
                cObjPlacedObject.Ctm.A    = placedObject.Ctm.A;
                cObjPlacedObject.Ctm.B    = placedObject.Ctm.B;
                cObjPlacedObject.Ctm.C    = placedObject.Ctm.C;
                cObjPlacedObject.Ctm.D    = placedObject.Ctm.D;
                cObjPlacedObject.Ctm.Tx   = placedObject.Ctm.Tx;
                cObjPlacedObject.Ctm.Ty   = placedObject.Ctm.Ty;

                // Append PlacedObject to the List.
                placedObjects.Add(cObjPlacedObject);
            }

            // Send to remote method
            InvokeRemote(() =>
            {
                Dus.Assert(_mTClientSession != null, "Cannot call actions in the client if the connection is closed");
                // frameParams and placedObjects were finished before scheduling, so the queued
                // send only serializes them.
                _mTClientSession.CreateBitmapSurface(surfaceId, frameParams, placedObjects, sessionId);
            },
            "CreateBitmapSurface: " + sessionId);
        }

        /// <summary>
        /// Closes the job for sessionId. No job id is passed.
        /// </summary>
        internal void CloseJob(string sessionId)
        {
            // Send to remote method
            InvokeRemote(() =>
            {
                Dus.Assert(_mTClientSession != null, "Cannot call actions in the client if the connection is closed");
                _mTClientSession.CloseJob(sessionId);
            },
            "CloseJob: " + sessionId);
        }

        /// <summary>
        /// Releases a bitmap by session, surface and bitmap id, plus the given unit id; the log
        /// message names only the session.
        /// </summary>
        public void DripiReleaseBitmap(string sessionId, int surfaceId, int bitmapId, string ripUnitId)
        {
            InvokeRemote(() =>
            {
                Dus.Assert(_mTClientSession != null, "Cannot call actions in the client if the connection is closed");
                _mTClientSession.DripiReleaseBitmap(sessionId, surfaceId, bitmapId, ripUnitId);
            },
            "DripiReleaseBitmap: " + sessionId);
        }

        /// <summary>
        /// The log message includes only the session id, not jobId.
        /// </summary>
        internal void AbortJob(string sessionId, int jobId)
        {
            // Send to remote method
            InvokeRemote(() =>
            {
                Dus.Assert(_mTClientSession != null, "Cannot call actions in the client if the connection is closed");
                _mTClientSession.AbortJob(sessionId, jobId);
            },
            "AbortJob: " + sessionId);
        }

        /// <summary>
        /// Single-bitmap form. The log message joins unit and bitmap id; for example, unit U1 and
        /// bitmap 7 give ClearBitmapPersistency: U1/7.
        /// </summary>
        internal void ClearBitmapPersistency(int bitmapId, string ripUnitId)
        {
            // Send to remote method
            InvokeRemote(() =>
            {
                Dus.Assert(_mTClientSession != null, "Cannot call actions in the client if the connection is closed");
                _mTClientSession.ClearBitmapPersistency(bitmapId, ripUnitId);
            },
            "ClearBitmapPersistency: " + ripUnitId + "/" + bitmapId);
        }

        /// <summary>
        /// Batch form: copies each id pair into a Thrift BitmapIdData on the caller's thread and
        /// sends them all in one call. An empty list still sends one call with an empty list, and a
        /// null list throws in the foreach before anything is queued. The log message lists no ids.
        /// </summary>
        internal void ClearBitmapsPersistency(List<IFace.Bami.BitmapIdData> ids)
        {
            // Build a list for the new Thrift interface method.
            List<global::BitmapIdData> idList = new List<global::BitmapIdData>();

            foreach (IFace.Bami.BitmapIdData id in ids)
            {
                global::BitmapIdData bitmapIdData = new global::BitmapIdData();

                bitmapIdData.BitmapId = id.BitmapId;
                bitmapIdData.RipUnitId = id.RipUnitId;

                idList.Add(bitmapIdData);
            }

            // Send to remote method
            InvokeRemote(() =>
            {
                Dus.Assert(_mTClientSession != null, "Cannot call actions in the client if the connection is closed");
                _mTClientSession.ClearBitmapsPersistency(idList);
            },
            "ClearBitmapsPersistency: ");
        }

        /// <summary>
        /// Counterpart of ClearBitmapPersistency, with the same arguments and log format.
        /// </summary>
        internal void SetBitmapPersistency(int bitmapId, string ripUnitId)
        {
            // Send to remote method
            InvokeRemote(() =>
            {
                Dus.Assert(_mTClientSession != null, "Cannot call actions in the client if the connection is closed");
                _mTClientSession.SetBitmapPersistency(bitmapId, ripUnitId);
            },
            "SetBitmapPersistency: " + ripUnitId + "/" + bitmapId);
        }

        /// <summary>
        /// Batch counterpart of SetBitmapPersistency, built the same way as
        /// ClearBitmapsPersistency: one Thrift entry for each input id, in order, then a single
        /// queued call.
        /// </summary>
        internal void SetBitmapsPersistency(List<Ixvera.IFace.Bami.BitmapIdData> ids)
        {
            // Build a list for the new Thrift interface method.
            List<global::BitmapIdData> idList = new List<global::BitmapIdData>();

            foreach (Ixvera.IFace.Bami.BitmapIdData id in ids)
            {
                global::BitmapIdData bitmapIdData = new global::BitmapIdData();

                bitmapIdData.BitmapId = id.BitmapId;
                bitmapIdData.RipUnitId = id.RipUnitId;

                idList.Add(bitmapIdData);
            }

            //Send to remote method.
            InvokeRemote(() =>
            {
                Dus.Assert(_mTClientSession != null, "Cannot call actions in the client if the connection is closed");
                _mTClientSession.SetBitmapsPersistency(idList);
            },
            "SetBitmapsPersistency: ");
        }

        /// <summary>
        /// Turns the queued InvokeRemote, which returns no result, into a call that does: the
        /// closure completes a TaskCompletionSource, and the returned task finishes once the queued
        /// call has run on the active object.
        /// </summary>
        private async Task<BitmapInfo> InvokeRemoteAttachBitmap(int bitmapId, string ripUnitId)
        {
            TaskCompletionSource<BitmapInfo> task = new TaskCompletionSource<BitmapInfo>();

            // Send to remote method
            InvokeRemote(() =>
            {
                try
                {
                    Dus.Assert(_mTClientSession != null, "Cannot call actions in the client if the connection is closed");
                    BitmapInfo bitmapInfoThrift = _mTClientSession.AttachBitmap(bitmapId, ripUnitId);
                    // The result is set inside the closure, before InvokeRemote restarts the
                    // watchdog, so the waiting caller may resume before that restart.
                    task.SetResult(bitmapInfoThrift);
                }
                catch (Exception e)
                {
                    // The waiting caller gets the exception, and InvokeRemote still reports the
                    // failed send.
                    task.SetException(e);
                    // A bare throw keeps the original stack trace for the report made in
                    // InvokeRemote's catch.
                    throw;
                }
            },
            "AttachBitmap: " + ripUnitId + "/" + bitmapId);

            // Awaiting resumes with the client's BitmapInfo, or rethrows the exception stored by
            // SetException.
            return await task.Task;
        }

        /// <summary>
        /// Blocks on Result until the queued AttachBitmap completes. A failure therefore reaches
        /// this caller as an AggregateException and is also reported through HandleSendFailed. On
        /// success, the Thrift BitmapInfo is copied into the interface type.
        /// </summary>
        internal IFace.Bmmi.BitmapInfo AttachBitmap(int bitmapId, string ripUnitId)
        {
            BitmapInfo bitmapInfoThrift = InvokeRemoteAttachBitmap(bitmapId, ripUnitId).Result;

            // BitmapType is converted by a numeric cast, so the two enums must keep matching
            // underlying values. BitmapSize and BitmapSizeCompressed become Size and
            // SizeCompressed.
            return new Ixvera.IFace.Bmmi.BitmapInfo()
            {
                Type = (IFace.Bmmi.BitmapType)bitmapInfoThrift.BitmapType,
                PixelWidth = bitmapInfoThrift.PixelWidth,
                PixelHeight = bitmapInfoThrift.PixelHeight,
                ResolutionX = bitmapInfoThrift.ResolutionX,
                ResolutionY = bitmapInfoThrift.ResolutionY,
                ExternalId = bitmapInfoThrift.ExternalId,
                Sensitive = bitmapInfoThrift.Sensitive,
                BitmapId = bitmapInfoThrift.BitmapId,
                RipUnitId = bitmapInfoThrift.RipUnitId,
                Size = bitmapInfoThrift.BitmapSize,
                SizeCompressed = bitmapInfoThrift.BitmapSizeCompressed
            };
        }

        /// <summary>
        /// Uses the same TaskCompletionSource approach as InvokeRemoteAttachBitmap, here yielding
        /// the client's FileInfo.
        /// </summary>
        private async Task<global::FileInfo> InvokeRemoteOpenBitmap(int bitmapId, string ripUnitId, openMode openMode)
        {
            TaskCompletionSource<global::FileInfo> task = new TaskCompletionSource<global::FileInfo>();

            // Send to remote method
            InvokeRemote(() =>
            {
                try
                {
                    Dus.Assert(_mTClientSession != null, "Cannot call actions in the client if the connection is closed");
                    global::FileInfo fileInfo = _mTClientSession.OpenBitmap(bitmapId, ripUnitId, openMode);
                    task.SetResult(fileInfo);
                }
                catch (Exception e)
                {
                    // Faults the task for the waiting caller, then rethrows so that InvokeRemote
                    // reports the failure too.
                    task.SetException(e);
                    throw;
                }
            },
            "OpenBitmap: " + ripUnitId + " / " + bitmapId);

            return await task.Task;
        }

        /// <summary>
        /// Casts the interface OpenMode to the Thrift openMode by numeric value, so both enums must
        /// keep matching underlying values. It then blocks until the queued OpenBitmap completes
        /// and copies file name, offset and size into the interface FileInfo.
        /// </summary>
        internal IFace.Bmmi.FileInfo OpenBitmap(int bitmapId, string ripUnitId, IFace.Bmmi.OpenMode openMode)
        {
            global::openMode openModeThrift = (global::openMode)openMode;
            global::FileInfo fileInfo = InvokeRemoteOpenBitmap(bitmapId, ripUnitId, openModeThrift).Result;

            return new Ixvera.IFace.Bmmi.FileInfo()
            {
                FileName = fileInfo.FileName,
                BitmapOffset = fileInfo.BitmapOffset,
                BitmapSize = fileInfo.BitmapSize
            };
        }

        /// <summary>
        /// The caller learns of a failed close only through failure reporting, since this method
        /// returns before the call is sent.
        /// </summary>
        internal void CloseBitmap(int bitmapId, string ripUnitId)
        {
            // Send to remote method
            InvokeRemote(() =>
            {
                Dus.Assert(_mTClientSession != null, "Cannot call actions in the client if the connection is closed");
                _mTClientSession.CloseBitmap(bitmapId, ripUnitId);
            }, "CloseBitmap: " + ripUnitId + "/" + bitmapId);
        }

        /// <summary>
        /// Unlike TbsiReleaseBitmap and DripiReleaseBitmap, this form identifies the bitmap only by
        /// bitmap id and unit id, with no session.
        /// </summary>
        internal void ReleaseBitmap(int bitmapId, string ripUnitId)
        {
            // Send to remote method
            InvokeRemote(() =>
            {
                Dus.Assert(_mTClientSession != null, "Cannot call actions in the client if the connection is closed");
                _mTClientSession.ReleaseBitmap(bitmapId, ripUnitId);
            }, "ReleaseBitmap: " + ripUnitId + "/" + bitmapId);
        }

        /// <summary>
        /// Sends the enabled flag and the pass count as two arguments. Both are read from config on
        /// the caller's thread for the log message and again inside the closure when it runs, so a
        /// change in between makes the logged and sent values differ.
        /// </summary>
        public void SetEShredConfiguration(IFace.Rsi.Configuration config)
        {
            // Send to remote method.
            InvokeRemote(() =>
            {
                Dus.Assert(_mTClientSession != null, "Cannot call actions in the client if the connection is closed");
                _mTClientSession.SetEShredConfiguration(config.Enabled, config.NbOfPasses);
            }, "SetEShredConfiguration: " + config.Enabled + "/" + config.NbOfPasses);
        }
    }
}
