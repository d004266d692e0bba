using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Ixvera.Proglibs.Dus;

namespace Ixvera.RR.Server
{
    /// <summary>
    /// DRIPI client stub.
    /// </summary>
    /// <seealso cref="Ixvera.IFace.Dripi.IBitmapSurfaceProvider" />
    [SuppressMessage(
        "Microsoft.Design",
        "CA1063:ImplementIDisposableCorrectly",
        Justification = "Implementation is correct")]
    public class IpcClientStubDripi : IFace.Dripi.IBitmapSurfaceProvider
    {
        // Attributes

        private readonly string _mSessionId;
        /// <summary>
        /// Shared sender, not owned; nulled on Dispose so later calls fail the assert rather than
        /// forwarding.
        /// </summary>
        private Sender _mSender;
        private bool _mDisposed;

        // Public methods

        /// <summary>
        /// Initializes a new instance of the <see cref="IpcClientStubDripi"/> class.
        /// </summary>
        /// <param name="sessionId">Session Id.</param>
        /// <param name="sender">Sender used to encode our messages.</param>
        public IpcClientStubDripi(
            string sessionId,
            Sender sender)
        {
            Dus.Trace2("IpcClientStubDripi: Creating a new IpcClientStubDripi");
            this._mDisposed = false;
            // The session id is fixed for the life of the stub and is appended to every forwarded
            // call.
            this._mSessionId = sessionId;
            this._mSender = sender;
        }

        /// <summary>
        /// Set global parameters about the RIP.
        /// </summary>
        /// <param name="global">Global parameters.</param>
        public void Initialize(IFace.Dripi.GlobalParams global)
        {
            Dus.Assert(this._mSender != null, "NO mSender");
            // Unlike the bitmap stub, each call here carries the session id so the sender can tell
            // sessions apart.
            this._mSender.Initialize(global, this._mSessionId);
        }

        /// <summary>
        /// Create a print job.
        /// </summary>
        /// <param name="jobId">Job id.</param>
        /// <param name="job">Job parameters.</param>
        public void CreateJob(
            int jobId,
            IFace.Dripi.JobParams job)
        {
            Dus.Assert(this._mSender != null, "NO mSender");
            this._mSender.CreateJob(jobId, job, this._mSessionId);
        }

        /// <summary>
        /// Create bitmap surface.
        /// </summary>
        /// <param name="surfaceId">Surface id.</param>
        /// <param name="frame">Frame parameters.</param>
        /// <param name="objects">List of objects to render.</param>
        public void CreateBitmapSurface(
            int surfaceId,
            IFace.Dripi.FrameParams frame,
            List<IFace.Dripi.PlacedObject> objects)
        {
            Dus.Assert(this._mSender != null, "NO mSender");
            this._mSender.CreateBitmapSurface(surfaceId, frame, objects, this._mSessionId);
        }

        /// <summary>
        /// Close job.
        /// </summary>
        public void CloseJob()
        {
            Dus.Assert(this._mSender != null, "NO mSender");
            // Takes no job id; which job is closed is decided by the session id alone.
            this._mSender.CloseJob(this._mSessionId);
        }

        /// <summary>
        /// Release a bitmap.
        /// </summary>
        /// <param name="surfaceId">Surface id.</param>
        /// <param name="bitmapId">Bitmap id.</param>
        /// <param name="ripUnitId">Rip Unit id.</param>
        public void ReleaseBitmap(
            int surfaceId,
            int bitmapId,
            string ripUnitId)
        {
            Dus.Assert(this._mSender != null, "NO mSender");
            // Routed to the DRIPI-specific release on the sender, which puts the session id first,
            // so it stays separate from the other release calls.
            this._mSender.DripiReleaseBitmap(this._mSessionId, surfaceId, bitmapId, ripUnitId);
        }

        /// <summary>
        /// Abort the job.
        /// </summary>
        /// <param name="jobId">Job id.</param>
        public void AbortJob(int jobId)
        {
            Dus.Assert(this._mSender != null, "NO mSender");
            // The session id goes before the job id here, the reverse of CreateJob's argument
            // order.
            this._mSender.AbortJob(this._mSessionId, jobId);
        }

        // Destructors

        /// <summary>
        /// Destructor.
        /// </summary>
        ~IpcClientStubDripi()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Destroys this object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destroys this object.
        /// </summary>
        /// <param name="disposing">If disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (_mDisposed)
            {
                return;
            }

            // Drops only the reference; the shared sender stays open for other stubs.
            this._mSender = null;
            this._mDisposed = true;
        }
    }
}
