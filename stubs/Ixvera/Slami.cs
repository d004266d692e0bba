// Stands in for the controller's SLAMI interface (Ixvera.IFace.Slami): its types, and SlamiConnector
// through which the start publishes the SLAMI server and a SLAMI client reaches it.
using System;
using System.Collections.Generic;

namespace Ixvera.IFace.Slami
{
    public enum RipUnitState
    {
        Ok,
        CmNotConnected,
        LinkError,
        RuInstallationStarted,
        RuInstallationTimeout
    }

    public class RipUnitInfo
    {
        public string RipUnitCmdNetIp { get; set; }
        public string RipUnitDataNetIp { get; set; }
        public string BmmRipUnitId { get; set; }
        public RipUnitState State { get; set; }
        public bool IsMaster { get; set; }
    }

    public interface IClientSession
    {
        void RipUnitInfoUpdate(List<RipUnitInfo> ripUnitInfos);
    }

    public interface IServerSession : IDisposable
    {
        void UnregisterClient();
        void RemoveRipUnit(string ripUnitId);
        void StartupWithoutInstallingRipUnits();
    }

    public interface ISlamiServer : IDisposable
    {
        IServerSession RegisterClient(string clientName, IClientSession clientSession);
        string RipUnitCmdNetIp2BmmRipUnitId(string ripunitCmdNetIp);
        string BmmRipUnitId2RipUnitCmdNetIp(string ripUnitId);
    }

    public static class SlamiConnector
    {
        private static ISlamiServer _server;

        public static void Publish(ISlamiServer server) => _server = server;

        public static ISlamiServer Connect() => _server;
    }
}
