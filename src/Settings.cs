/*
 * Loads the server's settings and keeps the persisted list of known client IDs. OnRegister must be
 * called before any other member. It stores the Cosi session and reads the command and data
 * adapter IPv4 addresses from it. It also opens a persistence session and reads the ports,
 * timeouts and watchdog interval from a config resource. The known-client methods keep one child
 * resource per client under a fixed resource path, each holding the ID as string attribute 1027.
 * OnDisconnect unregisters the persistence session, and the list methods cannot be used after
 * that.
 */
using System;
using System.Collections.Generic;

using Ixvera.IFace.Cosi;
using Ixvera.IFace.Persisti;

using Ixvera.Proglibs.Dus;

namespace Ixvera.RR.Server
{
    public class Settings : IDisposable
    {
        private bool _mDisposed;
        /// <summary>
        /// Both session interfaces are named IServerSession, so their namespaces are written out in
        /// full.
        /// </summary>
        private Ixvera.IFace.Persisti.IServerSession _mPersistServerSession;
        private Ixvera.IFace.Cosi.IServerSession _mCosiServerSession;

        /// <summary>
        /// These properties are set only by OnRegister and keep their default of zero or null until
        /// it runs.
        /// </summary>
        public int ClientPort { get; private set; }
        public int ClientConnectionTimeout { get; private set; }
        public int ClientConnectionUpgradeTimeout { get; private set; }
        public int ServerPort { get; private set; }
        public int WatchDogTimerInterval { get; private set; }
        public string LocalCmdIP { get; private set; }
        public string LocalDataIP { get; private set; }

        public Settings()
        {
            _mDisposed = false;
        }

        /// <summary>
        /// The Cosi session is stored and the persistence session opened before the two loaders
        /// run, because each loader reads through one of these fields.
        /// </summary>
        public void OnRegister(Ixvera.IFace.Cosi.IServerSession cosServerSession)
        {
            _mCosiServerSession = cosServerSession;
            IPersist persist = Ixvera.IFace.Persisti.PersistConnector.Connect();
            // The session is registered under the client name "RRServer" and is kept until
            // OnDisconnect.
            _mPersistServerSession = persist.RegisterClient("RRServer");

            GetSettingsFromCosi();
            GetPersistedSettings();

            Dus.Trace2($"Loaded settings: serverPort=[{ServerPort}] clientPort=[{ClientPort}] localCmdIP=[{LocalCmdIP}] localDataIP=[{LocalDataIP}] watchDogTimerInterval=[{WatchDogTimerInterval}]");
        }

        private void GetSettingsFromCosi()
        {
            LocalCmdIP = _mCosiServerSession.GetAdapterIpV4Settings(NetworkUsage.ProductCmd).Address;
            LocalDataIP = _mCosiServerSession.GetAdapterIpV4Settings(NetworkUsage.ProductData).Address;
        }

        private void GetPersistedSettings()
        {
            bool success;
            // Success is reported through the out flag. On success each property comes from its
            // own integer attribute ID; on failure Dus.Fatal is called.
            IResource configResource = _mPersistServerSession.GetResourceByPath("RES_CTLRSVC_SETTINGS/RES_RR_CONFIG", out success);
            if (success)
            {
                ServerPort = configResource.GetIntAttribute(1028);
                ClientPort = configResource.GetIntAttribute(1029);
                ClientConnectionTimeout = configResource.GetIntAttribute(1031);
                ClientConnectionUpgradeTimeout = configResource.GetIntAttribute(1032);
                WatchDogTimerInterval = configResource.GetIntAttribute(1030);
            }
            else
            {
                Dus.Fatal("can't read persisted settings");
            }
        }

        public void OnDisconnect()
        {
            // The field is set to null afterwards, so GetKnownClients, SetKnownClients and
            // AddRipUnitClient must not run after this call.
            _mPersistServerSession.UnregisterClient();
            _mPersistServerSession = null;
        }

        /// <summary>
        /// Returns the ID from each child resource in stored order and skips null or empty IDs. If
        /// there are no children, the list is empty.
        /// </summary>
        public List<string> GetKnownClients()
        {
            List<string> clients = new List<string>();
            bool success;
            IResource ripunitsResource = _mPersistServerSession.GetResourceByPath("RES_CTLRSVC_SETTINGS/RES_RR_CONFIG/RES_LASTKNOWN_RIPUNITS", out success);
            Dus.Assert(success, "No success getting RES_CTLRSVC_SETTINGS/RES_RR_CONFIG/RES_LASTKNOWN_RIPUNITS");
            foreach (IResource res in ripunitsResource.GetAllChildResources())
            {
                string client = res.GetStringAttribute(1027);
                Dus.Trace2("GetKnownClients add: " + client);
                if (!String.IsNullOrEmpty(client))
                    clients.Add(client);
                else
                    Dus.Trace2("GetKnownClients: Ignore Empty client");
            }
            return clients;
        }

        /// <summary>
        /// Replaces the whole stored list. All children are removed first, so an empty list clears
        /// it. Input duplicates are not filtered: ["a", "", "a"] stores two children, both "a".
        /// </summary>
        public void SetKnownClients(List<string> clients)
        {
            bool success;
            IResource ripunitsResource = _mPersistServerSession.GetResourceByPath("RES_CTLRSVC_SETTINGS/RES_RR_CONFIG/RES_LASTKNOWN_RIPUNITS", out success);
            Dus.Assert(success, "No success getting RES_CTLRSVC_SETTINGS/RES_RR_CONFIG/RES_LASTKNOWN_RIPUNITS");
            // Each child is created as persistent, not temporary and read-only.
            ResourceProperties rp = new ResourceProperties { Backup = BackupType.Persistent, Temporary = false, Access = AccessType.ReadOnly };
            // One AttributeItem is reused for every entry, with its Value overwritten just before
            // each CreateAttribute call.
            AttributeItem ai = new AttributeItem { Id = 1027 };
            ripunitsResource.RemoveAllChildResources();
            foreach (string client in clients)
            {
                if (!String.IsNullOrEmpty(client))
                {
                    // A child is created with type code 277, gets its attribute and is then
                    // attached with AddChildResource.
                    IResource subResource = ripunitsResource.CreateChildResource(277, rp, ref success);
                    Dus.Assert(success, "Failed creating child resource");
                    ai.Value = client;
                    subResource.CreateAttribute(ai);
                    ripunitsResource.AddChildResource(subResource);
                    subResource = null;
                }
                else
                    Dus.Trace2("SetKnownClients: Ignore Empty client");
            }
            ai = null;
            rp = null;
            ripunitsResource = null;
        }

        /// <summary>
        /// Appends newRipunitId only if no stored non-empty ID equals it under case-sensitive
        /// string equality. With stored ["u1", "u2"], adding "u2" changes nothing, while "U2" is
        /// added. The loop does not break, so every stored ID is traced. Existing empty IDs are
        /// skipped, so an empty newRipunitId never matches and gets its own child.
        /// </summary>
        public void AddRipUnitClient(string newRipunitId)
        {
            bool success;
            IResource ripunitsResource = _mPersistServerSession.GetResourceByPath("RES_CTLRSVC_SETTINGS/RES_RR_CONFIG/RES_LASTKNOWN_RIPUNITS", out success);
            Dus.Assert(success, "No success getting RES_CTLRSVC_SETTINGS/RES_RR_CONFIG/RES_LASTKNOWN_RIPUNITS");
            List<IResource> currentKnownDevices = ripunitsResource.GetAllChildResources();
            bool ripUnitAlreadyPresent = false;
            foreach (IResource rr in currentKnownDevices)
            {
                string client = rr.GetStringAttribute(1027);
                Dus.Trace2("found: " + client);
                if (!String.IsNullOrEmpty(client))
                {
                    if (client == newRipunitId)
                    {
                        Dus.Trace2("ripUnitAlreadyPresent: " + client);
                        ripUnitAlreadyPresent = true;
                    }
                }
                else
                    Dus.Trace2("AddRipUnitClient: Ignore Empty client");
            }
            // The new child is built the same way as in SetKnownClients: same properties, type
            // code and attribute ID.
            if (!ripUnitAlreadyPresent )
            {
                ResourceProperties rp = new ResourceProperties { Backup = BackupType.Persistent, Temporary = false, Access = AccessType.ReadOnly };
                IResource subResource = ripunitsResource.CreateChildResource(277, rp, ref success);
                Dus.Assert(success, "Failed creating child resource");
                AttributeItem ai = new AttributeItem { Id = 1027 };
                ai.Value = newRipunitId;
                subResource.CreateAttribute(ai);
                ripunitsResource.AddChildResource(subResource);
                ai = null;
                rp = null;
                subResource = null;
            }
            ripunitsResource = null;
        }

        ~Settings()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the flag is set here. The persistence session is released only by OnDisconnect.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_mDisposed)
            {
                return;
            }
            _mDisposed = true;
        }
    }
}
