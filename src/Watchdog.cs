/*
 * Pings through a Sender on a repeating timer until ended. The constructor starts the timer with
 * the interval from settings. Stop and Start pause and resume it, while End stops it for good. All
 * three lock on a private active object.
 */
using System;
using System.Timers;

using Ixvera.IFace.AO;

namespace Ixvera.RR.Server
{
    [LogAspect.IxveraLog]
    public class Watchdog : IDisposable
    {
        private bool _mDisposed;
        private Sender _mSender;
        private bool _mEnded;

        private Timer _mPeriodicTimer;

        private readonly IActiveObject _mDogActiveObject;

        public Watchdog(Sender sender, Settings settings)
        {
            _mDisposed = false;
            _mEnded = false;
            _mSender = sender;
            // System.Timers.Timer takes its interval in milliseconds; AutoReset makes it fire
            // repeatedly.
            _mPeriodicTimer = new Timer(settings.WatchDogTimerInterval)
            {
                AutoReset = true
            };
            _mDogActiveObject = ActiveObjectFactory.CreateActiveObject();

            _mPeriodicTimer.Elapsed += (source, e) => 
            {
                // Runs on a thread pool thread, not under the lock.
                _mSender.Ping();
            };

            Start();
        }

        public void Stop()
        {
            lock (_mDogActiveObject)
            {
                // After End, both Stop and Start do nothing.
                if (!_mEnded)
                {
                    _mPeriodicTimer.Stop();
                }
            }
        }

        public void Start()
        {
            lock (_mDogActiveObject)
            {
                if (!_mEnded)
                {
                    _mPeriodicTimer.Start();
                }
            }
        }

        public void End()
        {
            lock (_mDogActiveObject)
            {
                _mPeriodicTimer.Stop();
                // Once set, nothing clears this flag.
                _mEnded = true;
            }
        }
        //-----------------------------------------------------------------------
        ~Watchdog()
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

            // The timer is disposed only on the Dispose path; the finalizer just drops references.
            if (disposing)
            {
                _mPeriodicTimer.Dispose();
            }

            _mSender = null;
            _mPeriodicTimer = null;

            _mDisposed = true;
        }
    }
}
