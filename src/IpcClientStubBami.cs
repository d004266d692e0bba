using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Ixvera.Proglibs.Dus;

namespace Ixvera.RR.Server
{
    /// <summary>
    /// BAMI client stub.
    /// </summary>
    /// <seealso cref="Ixvera.IFace.Bami.IBamiClient" />
    [SuppressMessage(
        "Microsoft.Design",
        "CA1063:ImplementIDisposableCorrectly",
        Justification = "Implementation is correct")]
    public class IpcClientStubBami : IFace.Bami.IBamiClient
    {
        // Attributes

        private Sender _mSender;
        /// <summary>
        /// Set once by Dispose and never cleared, so the instance cannot be reused after disposal.
        /// </summary>
        private bool _mDisposed;

        // Public methods

        /// <summary>
        /// Initializes a new instance of the <see cref="IpcClientStubBami"/> class.
        /// </summary>
        /// <param name="sender">Sender used to encode our messages.</param>
        public IpcClientStubBami(Sender sender)
        {
            Dus.Trace2("IpcClientStubBami: Creating a new IpcClientStubBami");
            this._mDisposed = false;
            // The sender is shared with other stubs and is only referenced here, never owned;
            // disposing this stub drops the reference but leaves the sender open.
            this._mSender = sender;
        }

        /// <summary>
        /// Clear the persistency of a bitmap.
        /// </summary>
        /// <param name="bitmapId">Id of the bitmap to clear the persistency.</param>
        /// <param name="ripUnitId">Id of the rip unit where the bitmap to set the persistency are located.</param>
        public void ClearBitmapPersistency(
            int bitmapId,
            string ripUnitId)
        {
            // Every call asserts the sender first because Dispose nulls it; a call after disposal
            // reaches this assert instead of forwarding.
            Dus.Assert(this._mSender != null, "NO mSender");
            this._mSender.ClearBitmapPersistency(bitmapId, ripUnitId);
        }

        /// <summary>
        /// Clear the persistency of a list of bitmaps.
        /// </summary>
        /// <param name="ids">List of bitmap ids and their rip unit location.</param>
        public void ClearBitmapsPersistency(
            List<IFace.Bami.BitmapIdData> ids)
        {
            Dus.Assert(this._mSender != null, "NO mSender");
            // The list is handed to the sender as is, with no check for null, empty or duplicate
            // entries.
            this._mSender.ClearBitmapsPersistency(ids);
        }

        /// <summary>
        /// Set bitmap persistency.
        /// </summary>
        /// <param name="bitmapId">Id of the bitmap to set persistency on.</param>
        /// <param name="ripUnitId">Id of the rip unit where the bitmap to set the persistency is located.</param>
        public void SetBitmapPersistency(
            int bitmapId,
            string ripUnitId)
        {
            Dus.Assert(this._mSender != null, "NO mSender");
            this._mSender.SetBitmapPersistency(bitmapId, ripUnitId);
        }

        /// <summary>
        /// Sets the bitmaps persistency.
        /// </summary>
        /// <param name="ids">List of bitmap ids and their rip unit location.</param>
        public void SetBitmapsPersistency(List<IFace.Bami.BitmapIdData> ids)
        {
            Dus.Assert(this._mSender != null, "NO mSender");
            this._mSender.SetBitmapsPersistency(ids);
        }

        /// <summary>
        /// Attach a bitmap.
        /// </summary>
        /// <param name="bitmapId">Bitmap id.</param>
        /// <param name="ripUnitId">Id of the rip unit where the bitmap is located.</param>
        /// <returns>A BitmapInfo struct containing all the bitmap meta-data.</returns>
        public IFace.Bmmi.BitmapInfo AttachBitmap(
            int bitmapId,
            string ripUnitId)
        {
            Dus.Assert(this._mSender != null, "NO mSender");
            // The bitmap metadata comes straight back from the sender; this stub adds no caching
            // or validation.
            return this._mSender.AttachBitmap(bitmapId, ripUnitId);
        }

        /// <summary>
        /// Open a bitmap.
        /// </summary>
        /// <param name="bitmapId">Bitmap id.</param>
        /// <param name="ripUnitId">Id of the rip unit where the bitmap is located.</param>
        /// <param name="openMode">Opening mode.</param>
        /// <returns>A FileInfo describing the opened bitmap.</returns>
        public IFace.Bmmi.FileInfo OpenBitmap(
            int bitmapId,
            string ripUnitId,
            IFace.Bmmi.OpenMode openMode)
        {
            Dus.Assert(this._mSender != null, "NO mSender");
            // The open mode is forwarded unchanged, so any value the interface defines reaches the
            // sender.
            return this._mSender.OpenBitmap(bitmapId, ripUnitId, openMode);
        }

        /// <summary>
        /// Close a bitmap.
        /// </summary>
        /// <param name="bitmapId">Bitmap id.</param>
        /// <param name="ripUnitId">Id of the rip unit where the bitmap is located.</param>
        public void CloseBitmap(
            int bitmapId,
            string ripUnitId)
        {
            Dus.Assert(this._mSender != null, "NO mSender");
            this._mSender.CloseBitmap(bitmapId, ripUnitId);
        }

        /// <summary>
        /// Release a bitmap.
        /// </summary>
        /// <param name="bitmapId">Bitmap id.</param>
        /// <param name="ripUnitId">Id of the rip unit where the bitmap is located.</param>
        public void ReleaseBitmap(
            int bitmapId,
            string ripUnitId)
        {
            Dus.Assert(this._mSender != null, "NO mSender");
            this._mSender.ReleaseBitmap(bitmapId, ripUnitId);
        }

        // Destructors

        /// <summary>
        /// Destructor.
        /// </summary>
        ~IpcClientStubBami()
        {
            // Runs on the finalizer thread with disposing false; only the reference is cleared, so
            // nothing here touches other managed objects.
            this.Dispose(false);
        }

        /// <summary>
        /// Destroys this object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Skips the finalizer once Dispose has already run, since a second pass would only hit
            // the disposed guard.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destroys this object.
        /// </summary>
        /// <param name="disposing">If disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Makes Dispose idempotent, so a second call or a later finalizer pass does nothing.
            if (_mDisposed)
            {
                return;
            }

            // Only the reference is dropped, whether disposing is true or false, because the
            // sender belongs to whoever created this stub.
            this._mSender = null;
            this._mDisposed = true;
        }
    }
}
