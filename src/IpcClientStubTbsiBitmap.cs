using System;
using Ixvera.Proglibs.Dus;

namespace Ixvera.RR.Server
{
    /// <summary>
    /// TBSI bitmap client stub.
    /// </summary>
    /// <seealso cref="Ixvera.IFace.Tbsi.ITransactionBitmapClient" />
    public class IpcClientStubTbsiBitmap : IFace.Tbsi.ITransactionBitmapClient
    {
        // Attributes

        private readonly string _mSessionId;
        /// <summary>
        /// Shared sender, nulled on Dispose so a later call trips the assert.
        /// </summary>
        private Sender _mSender;
        private bool _mDisposed;

        // Public methods

        /// <summary>
        /// Initializes a new instance of the <see cref="IpcClientStubTbsiBitmap"/> class.
        /// </summary>
        /// <param name="id">Session Id.</param>
        /// <param name="sender">Sender used to encode our messages.</param>
        public IpcClientStubTbsiBitmap(
            string id,
            Sender sender)
        {
            Dus.Trace2("IpcClientStubTbsiBitmap: Creating a new TBClient");
            this._mDisposed = false;
            // Session id tagged onto every call this stub makes.
            this._mSessionId = id;
            this._mSender = sender;
        }

        /// <summary>
        /// Sets the blackpoint compensation.
        /// </summary>
        /// <param name="bpc">Blackpoint compensation mode.</param>
        public void SetBlackpointCompensation(IFace.Tbsi.BlackpointCompensation bpc)
        {
            Dus.Assert(this._mSender != null, "NO mSender");

            // Starts as None so that, if Fatal returns after an unknown value, None is what gets
            // forwarded.
            BPCType bpcType = BPCType.None;

            // Maps the interface enum onto the sender's own type one case at a time, so a new
            // interface value needs a new case here.
            switch (bpc)
            {
                case IFace.Tbsi.BlackpointCompensation.None:
                    {
                        bpcType = BPCType.None;
                        break;
                    }
                case IFace.Tbsi.BlackpointCompensation.Source:
                    {
                        bpcType = BPCType.Source;
                        break;
                    }
                case IFace.Tbsi.BlackpointCompensation.Destination:
                    {
                        bpcType = BPCType.Destination;
                        break;
                    }
                default:
                    {
                        // An unmapped mode is reported here; any code past this point still sends
                        // the None default.
                        Dus.Fatal("Non Supported Blackpoint Compensation");
                        break;
                    }
            }

            this._mSender.SetBlackpointCompensation(this._mSessionId, bpcType);
        }

        /// <summary>
        /// Abort the current processing.
        /// </summary>
        public void AbortCurrentProcessing()
        {
            Dus.Assert(this._mSender != null, "NO mSender");
            this._mSender.AbortCurrentProcessing(this._mSessionId);
        }

        /// <summary>
        /// Release a bitmap.
        /// </summary>
        /// <param name="frameId">Frame id.</param>
        /// <param name="bitmapId">Bitmap id.</param>
        /// <param name="ripUnitId">Rip Unit id.</param>
        public void ReleaseBitmap(int frameId, int bitmapId, string ripUnitId)
        {
            Dus.Assert(this._mSender != null, "NO mSender");
            // Uses the TBSI-specific release, which takes a frame id where the DRIPI release takes
            // a surface id.
            this._mSender.TbsiReleaseBitmap(this._mSessionId, frameId, bitmapId, ripUnitId);
        }

        // Destructors

        /// <summary>
        /// Destructor.
        /// </summary>
        ~IpcClientStubTbsiBitmap()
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
            // Makes Dispose idempotent across explicit and finalizer calls.
            if (_mDisposed)
            {
                return;
            }

            this._mSender = null;
            this._mDisposed = true;
        }
    }
}
