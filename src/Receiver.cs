/*
 * Receiver receives the calls each RIP unit makes over Thrift. On registration it builds a Sender
 * and a Watchdog for the unit, files them under the unit id, and registers client stubs that wrap
 * the Sender with BAMI and RSI; DRIPI and TBSI sessions are attached later through the same
 * Sender. The connection phase starts at StartConnectionTimer and ends when the timer runs out, or
 * runs out a second time if units were installing, or when ContinueAfterConnectionUpgradeTimeout
 * is called. WaitForEndOfConnectionPhase blocks until one of these paths ends it. EnterPri2Connect
 * moves every unit known at that moment into pri2 connect, and later registrations enter it
 * themselves. Shutdown is meant to come before Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Ixvera.IFace.AO;
using Ixvera.IFace.Bami;
using Ixvera.IFace.Dripi;
using Ixvera.IFace.Rsi;
using Ixvera.IFace.Tbsi;
using Ixvera.Proglibs.Dus;
using RR.ThriftInterface;

namespace Ixvera.RR.Server
{
    /// <summary>
    /// Handles the calls RIP units make on this server. It keeps one Sender and one Watchdog per
    /// unit, hands the unit's IPC client stubs to the host, and ends the connection phase when the
    /// connection timer runs out.
    /// </summary>
    [LogAspect.IxveraLog]
    public class Receiver : ServerService.IAsync, IDisposable
    {
        /// <summary>
        /// Set only at the end of Dispose(bool), so a second Dispose call or the finalizer returns
        /// at once.
        /// </summary>
        private bool _mDisposed;
        private Settings _mSettings;
        private SLAMIServer _mSLAMIServer;
        private readonly Ixvera.IFace.Cosi.IServerSession _mCosiServerSession;
        /// <summary>
        /// A single active object is passed to every Sender, and Shutdown waits on it.
        /// </summary>
        private readonly IActiveObject _mSharedActiveObjectThrift;

        /// <summary>
        /// Keyed by unit id; a repeated registration overwrites the entry. This dictionary is also
        /// the lock object that guards all four collections and _mPri2Connected.
        /// </summary>
        private readonly Dictionary<string, Sender> _mSenders;
        private readonly Dictionary<string, Watchdog> _mWatchdogs;
        /// <summary>
        /// Keyed by TBSI session id rather than unit id, so GenerateLogging can find a session from
        /// the id alone.
        /// </summary>
        private readonly Dictionary<string, TbsiServerSession> _mTbsiSessions;
        /// <summary>
        /// Holds units that reported an installation start and have not registered yet; while it is
        /// not empty, the first timer expiry extends the connection phase.
        /// </summary>
        private readonly HashSet<string> _mInstallingRipUnits;

        /// <summary>
        /// Stays null until StartConnectionTimer runs, which is why
        /// ContinueAfterConnectionUpgradeTimeout and Dispose use null-conditional calls on it.
        /// </summary>
        private System.Timers.Timer _mConnectionTimer;
        /// <summary>
        /// Set on the first expiry that finds installing units, so the second expiry ends the phase
        /// instead of extending it again.
        /// </summary>
        private bool _mUpgradeTimeoutRunning;
        /// <summary>
        /// A manual-reset event stays set once set, so any later WaitForEndOfConnectionPhase
        /// returns immediately.
        /// </summary>
        private readonly ManualResetEventSlim _mConnectionPhaseEnded;
        /// <summary>
        /// RegisterClientAsync reads this flag under the same lock that EnterPri2Connect uses to
        /// set it and to copy the senders. A registering unit therefore either appears in that copy
        /// or sees true and enters pri2 connect itself, never both and never neither.
        /// </summary>
        private bool _mPri2Connected;

        public Receiver(Settings settings, SLAMIServer slamiServer, Ixvera.IFace.Cosi.IServerSession cosiServerSession, IActiveObject sharedActiveObjectThrift)
        {
            _mDisposed = false;
            _mSettings = settings;
            _mSLAMIServer = slamiServer;
            _mCosiServerSession = cosiServerSession;
            _mSharedActiveObjectThrift = sharedActiveObjectThrift;
            _mSenders = new Dictionary<string, Sender>();
            _mWatchdogs = new Dictionary<string, Watchdog>();
            _mTbsiSessions = new Dictionary<string, TbsiServerSession>();
            _mInstallingRipUnits = new HashSet<string>();
            _mConnectionPhaseEnded = new ManualResetEventSlim(false);
            _mPri2Connected = false;
        }

        public Task RegisterClientAsync(ClientInformation ci, CancellationToken cancellationToken = default)
        {
            Dus.Trace2("RegisterClient: " + ci.BmmRipUnitId + " " + ci.Ip);
            // The Sender and Watchdog refer to each other, so SetWatchdog closes the loop before
            // either is published.
            var sender = new Sender(ci.BmmRipUnitId, ci.Ip, _mSettings.ClientPort, _mSharedActiveObjectThrift, _mCosiServerSession, this);
            var watchdog = new Watchdog(sender, _mSettings);
            sender.SetWatchdog(watchdog);
            bool pri2Connected;
            lock (_mSenders)
            {
                _mSenders[ci.BmmRipUnitId] = sender;
                _mWatchdogs.AddOrReplace(ci.BmmRipUnitId, watchdog);
                // Registering clears the unit's installing mark, so it no longer extends the
                // connection phase.
                _mInstallingRipUnits.Remove(ci.BmmRipUnitId);
                pri2Connected = _mPri2Connected;
            }

            // These calls run after the lock is released.
            _mSLAMIServer.AddRipUnitInfo(ci);
            sender.SynchronizeSecuritySettings(_mSLAMIServer.GetSecuritySettings(ci));
            BamiConnector.Connect().RegisterClient(ci.BmmRipUnitId, new IpcClientStubBami(sender));
            RsiConnector.Connect().RegisterClient(ci.BmmRipUnitId, new IpcClientStubRsi(sender));
            if (pri2Connected)
            {
                // Units that register before pri2 connect are stored by OnPrepare, after the population check.
                _mSettings.AddRipUnitClient(ci.BmmRipUnitId);
                sender.EnterPri2Connect();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The unit counts as installing until it registers.
        /// </summary>
        public Task RuInstallationStartedAsync(string ruIdent, CancellationToken cancellationToken = default)
        {
            lock (_mSenders)
            {
                _mInstallingRipUnits.Add(ruIdent);
            }
            // The lock only guards the set; SLAMI is notified outside it.
            _mSLAMIServer.RuInstallationStarted(ruIdent);
            return Task.CompletedTask;
        }

        public Task RegisterDripiSessionAsync(string bmmRipUnitId, string sessionId, CancellationToken cancellationToken = default)
        {
            // An unknown unit id is reported fatally; if Dus.Fatal returns, the null check skips
            // the registration.
            var sender = GetSender(bmmRipUnitId);
            if (sender != null)
            {
                DripiConnector.Connect().RegisterClient(sessionId, new IpcClientStubDripi(sessionId, sender));
            }
            return Task.CompletedTask;
        }

        public Task RegisterTbsiSessionAsync(string bmmRipUnitId, string sessionId, CancellationToken cancellationToken = default)
        {
            var sender = GetSender(bmmRipUnitId);
            if (sender != null)
            {
                // The session id is also kept on the Sender; the session itself is stored under
                // that id for GenerateLogging.
                sender.TbsiSessionId = sessionId;
                var session = TbsiConnector.Connect().RegisterClient(sessionId, new IpcClientStubTbsiBitmap(sessionId, sender), new IpcClientStubTbsiConfig(sessionId, sender));
                lock (_mSenders)
                {
                    _mTbsiSessions[sessionId] = session;
                }
            }
            return Task.CompletedTask;
        }

        private Sender GetSender(string bmmRipUnitId)
        {
            lock (_mSenders)
            {
                Sender sender;
                // On a miss, TryGetValue leaves sender null, and that null is returned.
                if (!_mSenders.TryGetValue(bmmRipUnitId, out sender))
                {
                    Dus.Fatal("Session for an unregistered RIP unit: " + bmmRipUnitId);
                }
                return sender;
            }
        }

        /// <summary>
        /// Runs while the Thrift lock is held, so it only takes the receiver's own lock.
        /// </summary>
        internal void GenerateLogging(string tbsiSessionId)
        {
            TbsiServerSession session = null;
            lock (_mSenders)
            {
                // Dictionary.TryGetValue throws on a null key, so a null id skips the lookup and
                // nothing is logged.
                if (tbsiSessionId != null)
                {
                    _mTbsiSessions.TryGetValue(tbsiSessionId, out session);
                }
            }
            if (session != null)
            {
                // GenerateLogging is called on the session after the receiver lock is released.
                session.GenerateLogging();
            }
        }

        /// <summary>
        /// One shot of ClientConnectionTimeout ms. When it runs out while a unit is installing, the
        /// connection phase lasts ClientConnectionUpgradeTimeout ms more.
        /// </summary>
        public void StartConnectionTimer()
        {
            // With AutoReset false the timer fires once and must be started again to rearm. For
            // example, with a 30000 ms ClientConnectionTimeout and a 120000 ms upgrade timeout,
            // installing units found at 30 s push the end of the phase to 150 s; if none are
            // installing, the phase ends at 30 s.
            _mConnectionTimer = new System.Timers.Timer(_mSettings.ClientConnectionTimeout) { AutoReset = false };
            _mConnectionTimer.Elapsed += OnConnectionTimerElapsed;
            _mConnectionTimer.Start();
        }

        private void OnConnectionTimerElapsed(object source, ElapsedEventArgs e)
        {
            bool installing;
            lock (_mSenders)
            {
                // A snapshot taken under the lock; an installation reported after this read does
                // not affect this expiry.
                installing = _mInstallingRipUnits.Count != 0;
            }
            // Checked before the installing flag, so the second expiry ends the phase even if
            // units are still installing.
            if (_mUpgradeTimeoutRunning)
            {
                ContinueAfterConnectionUpgradeTimeout();
            }
            else if (installing)
            {
                Dus.Trace2("RIP units installing, waiting for the connection upgrade timeout");
                _mUpgradeTimeoutRunning = true;
                // The new interval applies only to the rearmed run;
                // ContinueAfterConnectionUpgradeTimeout then runs on the next expiry.
                _mConnectionTimer.Interval = _mSettings.ClientConnectionUpgradeTimeout;
                _mConnectionTimer.Start();
            }
            else
            {
                EndConnectionPhase();
            }
        }

        public void ContinueAfterConnectionUpgradeTimeout()
        {
            // This method is public and may run before the upgrade timer fires. Stop keeps a
            // pending expiry from entering it again, and the null check covers a timer that was
            // never started.
            _mConnectionTimer?.Stop();
            _mSLAMIServer.CheckRuInstallationTimeout();
            EndConnectionPhase();
        }

        private void EndConnectionPhase()
        {
            Dus.Trace2("Connection phase ended");
            // Setting an event that is already set has no further effect.
            _mConnectionPhaseEnded.Set();
        }

        public void WaitForEndOfConnectionPhase()
        {
            _mConnectionPhaseEnded.Wait();
        }

        /// <summary>
        /// Units that register later enter pri2 connect at registration.
        /// </summary>
        public void EnterPri2Connect()
        {
            List<Sender> senders;
            lock (_mSenders)
            {
                _mPri2Connected = true;
                senders = _mSenders.Values.ToList();
            }
            // Each Sender is entered outside the lock; units that register from now on handle pri2
            // connect in RegisterClientAsync.
            senders.ForEach(s => s.EnterPri2Connect());
        }

        /// <summary>
        /// Returns once the shutdown calls have been made on every unit.
        /// </summary>
        public void Shutdown(string shutdownMode)
        {
            List<Sender> senders;
            lock (_mSenders)
            {
                // A snapshot; units that register while shutdown runs are not in it.
                senders = _mSenders.Values.ToList();
            }
            foreach (var sender in senders)
            {
                // The unit's watchdog is ended before the shutdown call is made on that unit.
                sender.EndWatchdog();
                sender.Shutdown(shutdownMode);
            }
            var done = new ManualResetEventSlim(false);
            // Actions on an active object run in order, so this marker runs only after the work
            // already scheduled on the shared object, which is the queue handed to every Sender.
            _mSharedActiveObjectThrift.Schedule(() => done.Set());
            done.Wait();
        }

        //-----------------------------------------------------------------------
        ~Receiver()
        {
            // The finalizer passes false, so only the references are dropped and managed objects
            // are not touched.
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

            if (disposing)
            {
                _mConnectionTimer?.Dispose();
                lock (_mSenders)
                {
                    // Watchdogs are disposed before the Senders they refer to, all under the lock,
                    // and clearing both dictionaries leaves later GetSender calls finding nothing.
                    foreach (var watchdog in _mWatchdogs.Values)
                    {
                        watchdog.Dispose();
                    }
                    foreach (var sender in _mSenders.Values)
                    {
                        sender.Dispose();
                    }
                    _mWatchdogs.Clear();
                    _mSenders.Clear();
                }
            }

            // These references are dropped on both the dispose and the finalizer path, and the
            // flag is set last.
            _mSettings = null;
            _mSLAMIServer = null;
            _mDisposed = true;
        }
    }
}
