/*
 * Connects RRServer to the shutdown manager and records the shutdown mode the manager announces.
 * OnConnect registers the client and the prepare-shutdown callback. PrepareForShutdown stores the
 * mode and acknowledges at once, and ShutdownMode reports the stored mode afterwards. OnDisconnect
 * unregisters and drops the references.
 */
using System;
using Ixvera.IFace.Ssm2i;
using Ixvera.Proglibs.Dus;

namespace Ixvera.RR.Server
{
    [LogAspect.IxveraLog]
    public class SSM2Mediator : IShutdownClient
    {
        bool _mDisposed;
        private ISsmManager _mSsm2I;
        private IServerSession _mSsm2IServerSession;
        private IShutdownServer _mShutdownServer;

        /// <summary>
        /// Set only by PrepareForShutdown; the ShutdownMode setter leaves it alone.
        /// </summary>
        private bool _mReceivedPrepareShutdown;
        private ShutdownMode _mShutdownMode;

        public SSM2Mediator()
        {
            _mDisposed = false;
            _mReceivedPrepareShutdown = false;
        }

        public ShutdownMode ShutdownMode
        {
            get
            {
                if (_mReceivedPrepareShutdown)
                {
                    return _mShutdownMode;
                }
                else
                {
                    // Reading the mode before a prepare callback is reported as fatal; Cold is
                    // returned if execution continues.
                    Dus.Fatal("RRServer got a stop signal before prepared for shutdown");
                    return ShutdownMode.Cold;
                }
            }
            set
            {
                _mShutdownMode = value;
            }
        }

        public void OnConnect()
        {
            _mSsm2I = SsmManagerConnector.Connect();
            _mSsm2IServerSession = _mSsm2I.RegisterClient("RRServer");
            _mShutdownServer = _mSsm2IServerSession.RegisterPrepareShutdown(this);
        }

        internal void OnDisconnect()
        {
            // Unregistering uses the session, so it must come before the fields are cleared.
            _mSsm2IServerSession.UnregisterClient();
            _mShutdownServer = null;
            _mSsm2IServerSession = null;
            _mSsm2I = null;
        }

        public void PrepareForShutdown(ShutdownMode mode)
        {
            _mShutdownMode = mode;
            Dus.Trace2("GETTING SIGNAL SHUTDOWN OF TYPE " + mode);
            // The flag is set before acknowledging, so the mode is readable by the time the
            // manager receives ShutdownPrepared.
            _mReceivedPrepareShutdown = true;

            _mShutdownServer.ShutdownPrepared();
        }

        //-----------------------------------------------------------------------
        ~SSM2Mediator()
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

            // No resources are held; this only marks the object disposed.
            _mDisposed = true;
        }
    }
}
