using System;
using Ixvera.Proglibs.Dus;

namespace Ixvera.RR.Server
{
    /// <summary>
    /// TBSI config client stub.
    /// </summary>
    /// <seealso cref="Ixvera.IFace.Tbsi.ITransactionConfigClient" />
    public class IpcClientStubTbsiConfig : IFace.Tbsi.ITransactionConfigClient
    {
        // Attributes

        private readonly string _mSessionId;
        /// <summary>
        /// Shared sender, only borrowed; nulled on Dispose.
        /// </summary>
        private Sender _mSender;
        private bool _mDisposed;

        // Public methods

        /// <summary>
        /// Initializes a new instance of the <see cref="IpcClientStubTbsiConfig"/> class.
        /// </summary>
        /// <param name="id">Session Id.</param>
        /// <param name="sender">Sender used to encode our messages.</param>
        public IpcClientStubTbsiConfig(
            string id,
            Sender sender)
        {
            Dus.Trace2("IpcClientStubTbsiConfig: Creating a new IpcClientStubTbsiConfig");
            this._mDisposed = false;
            this._mSessionId = id;
            this._mSender = sender;
        }

        /// <summary>
        /// Sets the configuration information.
        /// </summary>
        /// <param name="configInfo">ConfigInfo structure with the needed information.</param>
        public void SetConfigInfo(IFace.Tbsi.ConfigInfo configInfo)
        {
            Dus.Assert(this._mSender != null, "NO mSender");
            // The four plain fields are copied one by one into the sender's own type, so a field
            // added to the interface type is dropped unless it is added here.
            ConfigInfo info = new ConfigInfo()
            {
                Licensed = configInfo.Licensed,
                SraVersion = configInfo.SraVersion,
                MaxXSize = configInfo.MaxXSize,
                MaxZSize = configInfo.MaxZSize
            };

            // The format needs an explicit mapping because the two enum types are distinct.
            switch (configInfo.BitmapFormat)
            {
                case IFace.Tbsi.BitmapFormat.Format_Canvas:
                    {
                        info.Format = bitmapFormat.Format_Canvas;
                        break;
                    }
                case IFace.Tbsi.BitmapFormat.Format_Stream:
                    {
                        info.Format = bitmapFormat.Format_Stream;
                        break;
                    }
                default:
                    {
                        // An unmapped format leaves the format field at its default and reports
                        // the error; whatever follows still forwards the info.
                        Dus.Fatal("Non Supported BitmapFormat");
                        break;
                    }
            }

            this._mSender.SetConfigInfo(this._mSessionId, info);
        }

        // Destructors

        /// <summary>
        /// Destructor.
        /// </summary>
        ~IpcClientStubTbsiConfig()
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
            // Guards against a second Dispose or a later finalizer pass.
            if (_mDisposed)
            {
                return;
            }

            this._mSender = null;
            this._mDisposed = true;
        }
    }
}
