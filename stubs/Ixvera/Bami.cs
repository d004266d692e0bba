// Stands in for the controller's BAMI interface (Ixvera.IFace.Bami) and its server.
using System;
using System.Collections.Generic;

namespace Ixvera.IFace.Bami
{
    public class BitmapIdData
    {
        public int BitmapId { get; set; }
        public string RipUnitId { get; set; }
    }

    public interface IBamiClient : IDisposable
    {
        void ClearBitmapPersistency(int bitmapId, string ripUnitId);
        void ClearBitmapsPersistency(List<BitmapIdData> ids);
        void SetBitmapPersistency(int bitmapId, string ripUnitId);
        void SetBitmapsPersistency(List<BitmapIdData> ids);
        Bmmi.BitmapInfo AttachBitmap(int bitmapId, string ripUnitId);
        Bmmi.FileInfo OpenBitmap(int bitmapId, string ripUnitId, Bmmi.OpenMode openMode);
        void CloseBitmap(int bitmapId, string ripUnitId);
        void ReleaseBitmap(int bitmapId, string ripUnitId);
    }

    public static class BamiConnector
    {
        private static readonly StandInServer<IBamiClient> Server = new StandInServer<IBamiClient>();

        public static StandInServer<IBamiClient> Connect() => Server;
    }
}
