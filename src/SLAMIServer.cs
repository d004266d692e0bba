/*
 * Tracks the set of RIP units (one master plus clients) and pushes the whole list to every
 * registered SLAMI client session whenever it changes. Setup runs in order. The constructor takes
 * the shared active object that serves as the lock for all list and session access. OnRegister
 * loads previously known clients as not-connected entries, and OnConnect enables broadcasting and
 * opens the log server connection. OnPrepare then adds the master, logs population changes against
 * the persisted known clients and persists the new set. Later calls add, fail, time out or remove
 * units, replacing entries by BmmRipUnitId and usually rebroadcasting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvera.IFace.Cosi;
using Ixvera.IFace.AO;
using Ixvera.IFace.Slami;
using Ixvera.IFace.Flogi;
using Ixvera.Proglibs.Dus;

namespace Ixvera.RR.Server
{
    [LogAspect.IxveraLog]
    public class SLAMIServer : ISlamiServer
    {
        /// <summary>
        /// Set only in OnConnect; DetectPopulationChange writes to it, so OnPrepare expects
        /// OnConnect to have run first.
        /// </summary>
        private IFlog _mFlogserver;
        private bool _mDisposed;

        /// <summary>
        /// Clients registered through RegisterClient; every broadcast goes to each of them.
        /// </summary>
        private List<SLAMIServerSession> _mSessions;
        /// <summary>
        /// Update_MRipUnitInfos and Init_MRipUnitInfos keep one entry per BmmRipUnitId;
        /// AddMasterToRipUnits appends without that check.
        /// </summary>
        private List<RipUnitInfo> _mRipUnitInfos;

        /// <summary>
        /// Used as the monitor for every access to the two lists; since it is supplied from
        /// outside, any other code locking the same object is serialized with this class.
        /// </summary>
        private readonly IActiveObject _mSharedActiveObjectIpc;

        private Settings _mSettings;
        private SecuritySettingsProvider _mSecuritySettingsProvider;

        private Ixvera.IFace.Cosi.IServerSession _mCosiServerSession;

        private Receiver _mReceiver;
        /// <summary>
        /// False until OnConnect; RuInstallationStarted only broadcasts once it is true.
        /// </summary>
        private bool reachedPri2Connected;

        //-----------------------------------------------------------------------
        public SLAMIServer(IActiveObject activeObjectIpc)
        {
            Dus.Trace2("Creating new SlamiServer");
            _mDisposed = false;

            _mSharedActiveObjectIpc = activeObjectIpc;
            _mSessions = new List<SLAMIServerSession>();

            _mRipUnitInfos = new List<RipUnitInfo>();

            this.reachedPri2Connected = false;
        }

        public void OnRegister(Settings settings, Ixvera.IFace.Cosi.IServerSession cosiServerSession, Receiver receiver)
        {
            Dus.Trace2("SlamiServer OnRegister");
            _mSettings = settings;
            _mCosiServerSession = cosiServerSession;
            _mReceiver = receiver;
            _mSecuritySettingsProvider = new SecuritySettingsProvider(_mCosiServerSession);
            // Known clients start as CmNotConnected entries with empty addresses, so sessions can
            // see them before they reconnect.
            Init_MRipUnitInfos(_mSettings.GetKnownClients());
        }

        public void OnConnect()
        {
            Dus.Trace2();
            reachedPri2Connected = true; // It is now possible to connect to pri2
            _mFlogserver = FlogConnector.Connect();

            lock (_mSharedActiveObjectIpc)
            {
                // Entries recorded before connection, for example by RuInstallationStarted, are
                // delivered here; with an empty list nothing is sent.
                if (_mRipUnitInfos.Count != 0)
                {
                    foreach (SLAMIServerSession session in _mSessions)
                    {
                        Dus.Trace2("SendUpdate: ");
                        session.SendUpdate(_mRipUnitInfos);
                    }
                }
            }
        }

        /// <summary>
        /// Runs under the lock because AddMasterToRipUnits appends without locking. The order
        /// matters: DetectPopulationChange must compare against the old known clients before
        /// PersistRipUnits overwrites them.
        /// </summary>
        public void OnPrepare(string ripUnitId)
        {
            lock (_mSharedActiveObjectIpc)
            {
                Dus.Trace2("OnPrepare: ");
                AddMasterToRipUnits(ripUnitId);
                DetectPopulationChange();
                PersistRipUnits();
                foreach (SLAMIServerSession session in _mSessions)
                {
                    session.SendUpdate(_mRipUnitInfos);
                }
            }
        }

        /// <summary>
        /// Scans the whole list without stopping, so if two entries share a command IP the last one
        /// in list order wins; returns an empty string when none match.
        /// </summary>
        public string RipUnitCmdNetIp2BmmRipUnitId(string ripunitCmdNetIp)
        {
            string bmmRipUnitId = "";
            lock (_mSharedActiveObjectIpc)
            {
                foreach (var ripUnitInfo in _mRipUnitInfos)
                {
                    if (ripUnitInfo.RipUnitCmdNetIp == ripunitCmdNetIp)
                    {
                        bmmRipUnitId = ripUnitInfo.BmmRipUnitId;
                    }
                }
            }
            return bmmRipUnitId;
        }

        /// <summary>
        /// Like the reverse lookup, this one reads the list under the lock. It returns an empty
        /// string when nothing matches.
        /// </summary>
        public string BmmRipUnitId2RipUnitCmdNetIp(string ripUnitId)
        {
            string result = "";
            lock (_mSharedActiveObjectIpc)
            {
                foreach (var ripUnitInfo in _mRipUnitInfos)
                {
                    if (ripUnitInfo.BmmRipUnitId == ripUnitId)
                    {
                        result = ripUnitInfo.RipUnitCmdNetIp;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Compares the persisted known clients with the connected non-master ids. Example: known
        /// {A, B} and connected {B, C}. B is removed from the births list and A goes to deaths, so
        /// the message reads "New: C. Removed: A.". With no births and no deaths nothing is logged.
        /// </summary>
        private void DetectPopulationChange()
        {
            Dus.Trace2();
            List<string> knownClients = _mSettings.GetKnownClients();
            List<string> connectedClients = GetConnectedRipUnitIdsExcludingMaster();
            // This is the same list object, not a copy, so removals below also shrink
            // connectedClients.
            List<string> connectedClientsEndResult = connectedClients;

            List<string> deaths = new List<string>();
            foreach (var knownClient in knownClients)
            {
                if (connectedClients.Contains(knownClient))
                {
                    Dus.Trace2("births remove: " + knownClient);
                    connectedClientsEndResult.Remove(knownClient);
                }
                else
                {
                    Dus.Trace2("deaths add: " + knownClient);
                    //these are the old clients that are no longer present, add and alert the user via an event
                    deaths.Add(knownClient);
                }
            }
            Dus.Trace2("deaths: " + deaths.Count + "births: " + connectedClientsEndResult.Count);

            if (deaths.Count == 0 && connectedClientsEndResult.Count == 0)
            {
                return;
            }

            // The same text goes to the system message and to the log server.
            Dus.SDSMessage("RIP unit population changed. New: " + string.Join(", ", connectedClientsEndResult) + ". Removed: " + string.Join(", ", deaths) + ".");
            _mFlogserver.LogScalableRipChangeOfConfiguration("RIP unit population changed. New: " + string.Join(", ", connectedClientsEndResult) + ". Removed: " + string.Join(", ", deaths) + ".");
        }

        /// <summary>
        /// The client is recorded as an Ok non-master unit, replacing any entry with the same
        /// BmmRipUnitId, and every session receives the new list.
        /// </summary>
        public void AddRipUnitInfo(ClientInformation clientInfo)
        {
            Dus.Trace2("AddRipUnitInfo: " + clientInfo.BmmRipUnitId);

            lock (_mSharedActiveObjectIpc)
            {
                var info = new RipUnitInfo();
                // The three fields copied below are expected to be non-null.
                Dus.Assert((clientInfo.Ip != null) && (clientInfo.DataPathAddress != null) && (clientInfo.BmmRipUnitId != null),
                            "One of the client info fields is NULL");

                info.RipUnitCmdNetIp = clientInfo.Ip;
                info.RipUnitDataNetIp = clientInfo.DataPathAddress;
                info.BmmRipUnitId = clientInfo.BmmRipUnitId;
                info.State = RipUnitState.Ok;
                info.IsMaster = false;

                Update_MRipUnitInfos(info);

                foreach (var session in _mSessions)
                {
                    session.SendUpdate(_mRipUnitInfos);
                }
            }
        }

        /// <summary>
        /// Records a unit in a non-Ok state without broadcasting; callers such as
        /// RuInstallationStarted send the update. Example: with an empty ripUnitCmdNetIp, both
        /// addresses become "error".
        /// </summary>
        public void AddErrorRipUnit(string bmmRipUnitId, string ripUnitCmdNetIp, RipUnitState state)
        {
            // Only error states belong here; Ok units go through AddRipUnitInfo.
            Dus.Assert(state != RipUnitState.Ok);

            lock (_mSharedActiveObjectIpc)
            {
                var info = new RipUnitInfo();

                info.RipUnitCmdNetIp = "error";

                if (!String.IsNullOrEmpty(ripUnitCmdNetIp))
                {
                    info.RipUnitCmdNetIp = ripUnitCmdNetIp;
                }

                info.RipUnitDataNetIp = "error";
                info.BmmRipUnitId = bmmRipUnitId;
                info.State = state;
                info.IsMaster = false;

                Update_MRipUnitInfos(info);
            }
        }

        /// <summary>
        /// The unit is stored even before OnConnect; if broadcasting is not yet possible, OnConnect
        /// sends the list later.
        /// </summary>
        public void RuInstallationStarted(string ruIdent)
        {
            Dus.Trace2("RuInstallationStarted: " + ruIdent);

            //Add the RuUnit with state RuInstallationStarted
            AddErrorRipUnit(ruIdent, "", RipUnitState.RuInstallationStarted);

            if (reachedPri2Connected)
            {
                lock (_mSharedActiveObjectIpc)
                {
                    foreach (SLAMIServerSession session in _mSessions)
                    {
                        Dus.Trace2("SendUpdate: ");
                        session.SendUpdate(_mRipUnitInfos);
                    }
                }
            }
            else
            {
                Dus.Trace2("SendUpdate in pri2 connect phase: ");
                // The session(s) are not able to receive RipUnitInfo(s) currently, so do nothing!
            }
        }

        /// <summary>
        /// Every unit still in RuInstallationStarted becomes RuInstallationTimeout. The return
        /// value tells the caller whether any changed, and sessions are only updated in that case.
        /// </summary>
        public bool CheckRuInstallationTimeout()
        {
            Dus.Trace2("CheckRuInstallationTimeout: ");
            bool update = false;

            lock (_mSharedActiveObjectIpc)
            {
                foreach (var ripUnit in this._mRipUnitInfos)
                {
                    Dus.Trace2("ripUnit: " + ripUnit.BmmRipUnitId + " state: " + ripUnit.State);
                    if (ripUnit.State == RipUnitState.RuInstallationStarted)
                    {
                        Dus.Trace2("Update ripUnit state: " + ripUnit.BmmRipUnitId);
                        ripUnit.State = RipUnitState.RuInstallationTimeout;
                        update = true;
                    }
                }

                if (update)
                {
                    foreach (SLAMIServerSession session in _mSessions)
                    {
                        Dus.Trace2("SendUpdate: ");
                        session.SendUpdate(_mRipUnitInfos);
                    }
                }
                else
                {
                    Dus.Trace2("No installation timeout detected");
                }
            }
            return update;
        }

        /// <summary>
        /// Master and CmNotConnected entries are excluded, but units in error states such as
        /// LinkError still count as connected. Returns a new list that the caller may modify.
        /// </summary>
        private List<string> GetConnectedRipUnitIdsExcludingMaster()
        {
            lock (_mSharedActiveObjectIpc)
            {
                var ids = new List<string>();

                foreach (var ripUnit in _mRipUnitInfos)
                {
                    if (!ripUnit.IsMaster && ripUnit.State != RipUnitState.CmNotConnected)
                    {
                        ids.Add(ripUnit.BmmRipUnitId);
                    }
                }

                return ids;
            }
        }

        /// <summary>
        /// Called from OnRegister. A duplicate id in previousClients is added once, because the
        /// inner scan finds the first copy already in the list.
        /// </summary>
        private void Init_MRipUnitInfos(List<string> previousClients)
        {
            lock (_mSharedActiveObjectIpc)
            {
                foreach (var client in previousClients)
                { 
                    bool exists = false;
                    foreach (var ripUnit in this._mRipUnitInfos)
                    {
                        if (ripUnit.BmmRipUnitId == client)
                        {
                            exists = true;
                        }
                    }

                    if (!exists)
                    {
                        var info = new RipUnitInfo()
                        {
                            RipUnitCmdNetIp = "",
                            RipUnitDataNetIp = "",
                            BmmRipUnitId = client,
                            State = RipUnitState.CmNotConnected,
                            IsMaster = false
                        };
                        Dus.Trace2("Init_MRipUnitInfos: Add ripUnit as not connected: " + client);
                        _mRipUnitInfos.Add(info);
                    }
                    else
                    {
                        Dus.Trace2("Init_MRipUnitInfos: ripUnit allready present: " + client);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces by BmmRipUnitId: the first matching entry is removed and the new one appended,
        /// so an updated unit moves to the end of the list.
        /// </summary>
        private void Update_MRipUnitInfos(RipUnitInfo info)
        {
            bool found = false;

            lock (_mSharedActiveObjectIpc)
            {
                RipUnitInfo removeme = null;
                foreach (var ripUnit in _mRipUnitInfos)
                {
                    if (ripUnit.BmmRipUnitId == info.BmmRipUnitId)
                    {
                        Dus.Trace2("Update ripUnit: " + info.BmmRipUnitId + " " + info.State);
                        removeme = ripUnit;
                        found = true;
                        break;
                    }
                }

                if (found)
                {
                    Dus.Trace2("Remove ripUnit: " + removeme.BmmRipUnitId + " " + removeme.State);
                    _mRipUnitInfos.Remove(removeme);
                }

                Dus.Trace2("Add ripUnit: " + info.BmmRipUnitId + " " + info.State);
                _mRipUnitInfos.Add(info);
            }
        }

        private void AddMasterToRipUnits(string ripUnitId)
        {
            var state = RipUnitState.Ok;
            if (!_mCosiServerSession.IsLinkstatusUp(NetworkUsage.CmCallback))
            {
                Dus.Trace2("Link status error");
                state = RipUnitState.LinkError;
            }

            var info = new RipUnitInfo()
            {
                BmmRipUnitId = ripUnitId,
                RipUnitCmdNetIp = ((_mSettings.LocalCmdIP != null) ? _mSettings.LocalCmdIP : "127.0.0.1"),
                RipUnitDataNetIp = ((_mSettings.LocalDataIP != null) ? _mSettings.LocalDataIP : "127.0.0.1"),
                State = state,
                IsMaster = true
            };
            Dus.Trace2("Add master: " + ripUnitId);
            // Appended without checking for an existing master entry.
            _mRipUnitInfos.Add(info);
        }

        /// <summary>
        /// Every non-master id is saved, including error and CmNotConnected entries, so they
        /// reappear as known clients through OnRegister.
        /// </summary>
        private void PersistRipUnits()
        {
            Dus.Trace2();
            lock (_mSharedActiveObjectIpc)
            {
                List<String> newClients = new List<String>();
                foreach (var ripUnit in this._mRipUnitInfos)
                {
                    if (!ripUnit.IsMaster)
                    {
                        Dus.Trace2("Persisting RipUnits add " + ripUnit.BmmRipUnitId);
                        newClients.Add(ripUnit.BmmRipUnitId);
                    }
                }

                this._mSettings.SetKnownClients(newClients);
            }
        }
        /// <summary>
        /// The new session is not sent the list here; it receives it on the next broadcast.
        /// </summary>
        public Ixvera.IFace.Slami.IServerSession RegisterClient(string clientName, Ixvera.IFace.Slami.IClientSession clientSession)
        {
            Dus.Trace2("Registering client: " + clientName);
            lock (_mSharedActiveObjectIpc)
            {
                var session = new SLAMIServerSession(clientSession, this);
                _mSessions.Add(session);
                return session;
            }
        }

        /// <summary>
        /// Removed from the list before disposal, so a broadcast made under the same lock never
        /// reaches a disposed session.
        /// </summary>
        internal void UnregisterClient(SLAMIServerSession session)
        {
            lock (_mSharedActiveObjectIpc)
            {
                _mSessions.Remove(session);
                session.Dispose();
            }
        }

        /// <summary>
        /// Only entries whose state is not Ok can be removed; an Ok or unknown id goes to
        /// Dus.Fatal. PersistRipUnits takes the same lock again, which the reentrant monitor
        /// allows.
        /// </summary>
        internal void RemoveRipUnit(string ripUnitId)
        {
            Dus.Trace2("hiding ripunit " + ripUnitId);
            RipUnitInfo ripUnitInfo = null;
            lock (_mSharedActiveObjectIpc)
            {
                foreach (var info in _mRipUnitInfos)
                {
                    if (info.BmmRipUnitId == ripUnitId)
                    {
                        ripUnitInfo = info;
                        break;
                    }
                }
                if (ripUnitInfo != null && !ripUnitInfo.State.Equals(RipUnitState.Ok))
                {
                    _mRipUnitInfos.Remove(ripUnitInfo);
                    PersistRipUnits();
                    foreach (SLAMIServerSession session in _mSessions)
                    {
                        session.SendUpdate(_mRipUnitInfos);
                    }
                }
                else
                {
                    Dus.Fatal("trying to hide nonexisting ripunit or ripunit with status Ok");
                }
            }
        }

        internal void StartupWithoutInstallingRipUnits()
        {
            Dus.Trace2("StartupWithoutInstallingRipUnits");
            // Reached through a session; the receiver continues startup after the connection
            // upgrade timeout.
            _mReceiver.ContinueAfterConnectionUpgradeTimeout();
        }

        internal SecuritySettings GetSecuritySettings(ClientInformation ci)
        {
            // Delegates to the provider created in OnRegister, so OnRegister must have run first.
            return _mSecuritySettingsProvider.GetSecuritySettings(ci);
        }

        //----------------------------------------------------------------------- 
        ~SLAMIServer()
        {
            // Finalizer path: sessions are left alone and only the lists are dropped.
            Dispose(false);
        }

        //-----------------------------------------------------------------------
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        //-----------------------------------------------------------------------
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here after the first.
            if (_mDisposed)
            {
                return;
            }

            if (disposing)
            {
                lock (_mSharedActiveObjectIpc)
                {
                    if (_mSessions.Count != 0)
                    {
                        // Iterates over a snapshot because removing from _mSessions while
                        // enumerating it would throw.
                        foreach (SLAMIServerSession session in _mSessions.ToList())
                        {
                            _mSessions.Remove(session);
                            session.Dispose();
                        }
                    }
                }
            }

            // Runs on both paths; afterwards the lists are null, so the other methods that use
            // them cannot run.
            _mRipUnitInfos.Clear();
            _mRipUnitInfos = null;

            _mSessions = null;

            _mDisposed = true;
        }
    }
}
