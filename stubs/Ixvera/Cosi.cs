// Stands in for the controller's network configuration service (Ixvera.IFace.Cosi). An adapter's
// address comes from COSI_PRODUCTCMD_IP, COSI_PRODUCTDATA_IP, COSI_CMCALLBACK_IP or COSI_SC3_RIP_IP,
// default 127.0.0.1; its link is up when an interface of this machine that is up holds it.
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Ixvera.IFace.Cosi
{
    public enum NetworkUsage
    {
        ProductCmd,
        ProductData,
        CmCallback,
        SC3_RIP
    }

    public class AdapterIpV4Settings
    {
        public string Address { get; set; }
    }

    public interface IServerSession
    {
        AdapterIpV4Settings GetAdapterIpV4Settings(NetworkUsage usage);

        bool IsLinkstatusUp(NetworkUsage usage);
    }

    public interface ICosi
    {
        IServerSession RegisterClient(string clientName);
    }

    public static class CosiConnector
    {
        public static ICosi Connect() => new Cosi();

        private class Cosi : ICosi, IServerSession
        {
            public IServerSession RegisterClient(string clientName) => this;

            public AdapterIpV4Settings GetAdapterIpV4Settings(NetworkUsage usage)
            {
                var address = Environment.GetEnvironmentVariable("COSI_" + usage.ToString().ToUpperInvariant() + "_IP");
                return new AdapterIpV4Settings { Address = string.IsNullOrEmpty(address) ? "127.0.0.1" : address };
            }

            public bool IsLinkstatusUp(NetworkUsage usage)
            {
                var address = GetAdapterIpV4Settings(usage).Address;
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .Any(a => a.Address.ToString() == address);
            }
        }
    }
}
