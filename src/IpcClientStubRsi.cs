using System;
using System.Diagnostics.CodeAnalysis;
using Ixvera.Proglibs.Dus;

namespace Ixvera.RR.Server
{
    /// <summary>
    /// RSI client stub.
    /// </summary>
    /// <seealso cref="Ixvera.IFace.Rsi.IRsiClient" />
    [SuppressMessage(
        "Microsoft.Design",
        "CA1063:ImplementIDisposableCorrectly",
        Justification = "Implementation is correct")]
    public class IpcClientStubRsi : IFace.Rsi.IRsiClient
    {
        // Attributes

        private Sender _mSender;
        /// <summary>
        /// Set once by Dispose; the stub cannot be used again afterwards.
        /// </summary>
        private bool _mDisposed;

        // Public methods

        /// <summary>
        /// Initializes a new instance of the <see cref="IpcClientStubRsi"/> class.
        /// </summary>
        /// <param name="sender">Sender used to encode our messages.</param>
        public IpcClientStubRsi(Sender sender)
        {
            Dus.Trace2("IpcClientStubRsi: Creating a new IpcClientStubRsi");
            this._mDisposed = false;
            // The sender is shared and only borrowed; this stub never closes it.
            this._mSender = sender;
        }

        /// <summary>
        /// Set the configuration.
        /// </summary>
        /// <param name="config">Configuration object.</param>
        public void SetEShredConfiguration(IFace.Rsi.Configuration config)
        {
            Dus.Assert(this._mSender != null, "NO mSender");
            // No session id is sent, so the shredding configuration is not tied to a session by
            // this stub.
            this._mSender.SetEShredConfiguration(config);
        }

        // Destructors

        /// <summary>
        /// Destructor.
        /// </summary>
        ~IpcClientStubRsi()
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
            // Guards against running twice from Dispose and the finalizer.
            if (_mDisposed)
            {
                return;
            }

            this._mSender = null;
            this._mDisposed = true;
        }
    }
}
