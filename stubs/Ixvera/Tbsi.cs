// Stands in for the controller's TBSI interface (Ixvera.IFace.Tbsi) and its server, which keeps a
// session per registration; a session's GenerateLogging writes a line.
using System;
using System.Collections.Concurrent;

namespace Ixvera.IFace.Tbsi
{
    public enum BlackpointCompensation
    {
        None,
        Source,
        Destination
    }

    public enum BitmapFormat
    {
        Format_Canvas,
        Format_Stream
    }

    public class ConfigInfo
    {
        public bool Licensed { get; set; }
        public string SraVersion { get; set; }
        public int MaxXSize { get; set; }
        public int MaxZSize { get; set; }
        public BitmapFormat BitmapFormat { get; set; }
    }

    public interface ITransactionBitmapClient : IDisposable
    {
        void SetBlackpointCompensation(BlackpointCompensation bpc);
        void AbortCurrentProcessing();
        void ReleaseBitmap(int frameId, int bitmapId, string ripUnitId);
    }

    public interface ITransactionConfigClient : IDisposable
    {
        void SetConfigInfo(ConfigInfo configInfo);
    }

    public class TbsiServerSession
    {
        public TbsiServerSession(string name, ITransactionBitmapClient bitmapClient, ITransactionConfigClient configClient)
        {
            Name = name;
            BitmapClient = bitmapClient;
            ConfigClient = configClient;
        }

        public string Name { get; }
        public ITransactionBitmapClient BitmapClient { get; }
        public ITransactionConfigClient ConfigClient { get; }

        public void GenerateLogging()
        {
            Console.WriteLine("TBSI GenerateLogging: " + Name);
        }
    }

    public class TbsiServer
    {
        public ConcurrentDictionary<string, TbsiServerSession> Sessions { get; } = new ConcurrentDictionary<string, TbsiServerSession>();

        public TbsiServerSession RegisterClient(string name, ITransactionBitmapClient bitmapClient, ITransactionConfigClient configClient)
        {
            return Sessions[name] = new TbsiServerSession(name, bitmapClient, configClient);
        }
    }

    public static class TbsiConnector
    {
        private static readonly TbsiServer Server = new TbsiServer();

        public static TbsiServer Connect() => Server;
    }
}
