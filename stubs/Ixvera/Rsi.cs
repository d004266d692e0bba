// Stands in for the controller's RSI interface (Ixvera.IFace.Rsi) and its server.
using System;

namespace Ixvera.IFace.Rsi
{
    public class Configuration
    {
        public bool Enabled { get; set; }
        public int NbOfPasses { get; set; }
    }

    public interface IRsiClient : IDisposable
    {
        void SetEShredConfiguration(Configuration config);
    }

    public static class RsiConnector
    {
        private static readonly StandInServer<IRsiClient> Server = new StandInServer<IRsiClient>();

        public static StandInServer<IRsiClient> Connect() => Server;
    }
}
