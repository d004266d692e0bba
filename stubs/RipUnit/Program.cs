// Starts the RIP unit stand-in (see RipUnit.cs).
using System;
using System.Collections.Generic;

namespace RipUnitStandIn
{
    internal static class Program
    {
        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string> { ["--id"] = "RU1", ["--ip"] = "127.0.0.1", ["--port"] = "9091", ["--server"] = "127.0.0.1:9090" };
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i]] = args[i + 1];
            }
            options.TryGetValue("--dripi", out var dripiSession);
            options.TryGetValue("--tbsi", out var tbsiSession);
            var server = options["--server"].Split(':');

            var unit = new RipUnit(options["--id"], options["--ip"], int.Parse(options["--port"]));
            unit.Serve();
            unit.RegisterAsync(server[0], int.Parse(server[1]), dripiSession, tbsiSession).GetAwaiter().GetResult();
            Console.WriteLine($"{unit.Id} registered with {options["--server"]}, serving on {unit.Ip}:{unit.Port}");
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                unit.Stop();
            };
            try
            {
                unit.Stopped.Wait();
            }
            catch (AggregateException)
            {
            }
            return 0;
        }
    }
}
