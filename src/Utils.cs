/*
 * Provides an extension that installs one watchdog per RIP unit id, ending any watchdog it
 * replaces.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Timers;
using Ixvera.IFace.AO;
using Ixvera.IFace.Slami;
using Ixvera.Proglibs.Dus;

namespace Ixvera.RR.Server
{
    internal static class Utils
    {
        /// <summary>
        /// Returns true when an existing watchdog for ripUnit was replaced and false when a new key
        /// was added. The old watchdog is ended before being overwritten, so its timer stops
        /// pinging and cannot be restarted.
        /// </summary>
        public static bool AddOrReplace(this Dictionary<string, Watchdog> watchdogs, string ripUnit, Watchdog watchdog)
        {
            var result = false;
            Watchdog existing;
            if (watchdogs.TryGetValue(ripUnit, out existing))
            {
                result = true;
                Dus.Trace2(string.Format("Replaced watchdog for:{0}", ripUnit));
                //Remove existing watchdog
                existing.End();
                watchdogs[ripUnit] = watchdog;
            }
            else
            {
                Dus.Trace2(string.Format("Added watchdog for:{0}", ripUnit));
                //Add new watchdog
                watchdogs.Add(ripUnit, watchdog);
            }

            return result;
        }
    }
}
