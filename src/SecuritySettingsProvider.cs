using Ixvera.IFace.Cosi;

namespace Ixvera.RR.Server
{
    /// <summary>
    /// Tells a RIP unit which controller addresses it takes commands and data from: its own address
    /// and the product command and data addresses, read from Cosi at each call.
    /// </summary>
    internal class SecuritySettingsProvider
    {
        private readonly IServerSession _mCosiServerSession;

        public SecuritySettingsProvider(IServerSession cosiServerSession)
        {
            _mCosiServerSession = cosiServerSession;
        }

        public SecuritySettings GetSecuritySettings(ClientInformation clientInformation)
        {
            return new SecuritySettings
            {
                ClientIp = clientInformation.Ip,
                ProductCmdIp = _mCosiServerSession.GetAdapterIpV4Settings(NetworkUsage.ProductCmd).Address,
                ProductDataIp = _mCosiServerSession.GetAdapterIpV4Settings(NetworkUsage.ProductData).Address
            };
        }
    }
}
