/*
 * Wraps one client's callback session. The server pushes RIP unit lists through SendUpdate, and
 * the client's requests to remove a unit or start without installing are forwarded to the owning
 * SLAMIServer. UnregisterClient hands the session back to the server, which removes and disposes
 * it.
 */
using System;
using System.Collections.Generic;
using Ixvera.IFace.Slami;

namespace Ixvera.RR.Server
{
    [LogAspect.IxveraLog]
    public class SLAMIServerSession : IServerSession
    {
        private IClientSession _clientSession;
        private SLAMIServer _mSLAMIServer;
        private bool _mDisposed;

        public SLAMIServerSession(IClientSession clientSession, SLAMIServer slamiServer)
        {
            _mDisposed = false;
            _clientSession = clientSession;
            _mSLAMIServer = slamiServer;
        }

        public void UnregisterClient()
        {
            if (_clientSession != null)
            {
                _clientSession = null;
            }
            // The server removes this session from its list and then disposes it, clearing both
            // references.
            _mSLAMIServer.UnregisterClient(this);
        }

        public void SendUpdate(List<RipUnitInfo> ripUnitInfos)
        {
            // Called by the server while it holds its lock; the list passed is the server's own
            // list object.
            _clientSession.RipUnitInfoUpdate(ripUnitInfos);
        }

        //----------------------------------------------------------------------- 
        ~SLAMIServerSession()
        {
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
            if (_mDisposed)
            {
                return;
            }

            _clientSession = null;
            _mSLAMIServer = null;

            _mDisposed = true;
        }

        public void RemoveRipUnit(string ripUnitId)
        {
            _mSLAMIServer.RemoveRipUnit(ripUnitId);
        }

        public void StartupWithoutInstallingRipUnits()
        {
            _mSLAMIServer.StartupWithoutInstallingRipUnits();
        }
    }
}
