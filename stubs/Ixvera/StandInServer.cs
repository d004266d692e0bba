// Stands in for the controller's BAMI, DRIPI and RSI servers: it keeps the clients that register
// with it, by name, where the host's part takes them.
using System;
using System.Collections.Concurrent;

namespace Ixvera.IFace
{
    public class StandInServer<TClient>
    {
        public ConcurrentDictionary<string, TClient> Clients { get; } = new ConcurrentDictionary<string, TClient>();

        public void RegisterClient(string name, TClient client)
        {
            Clients[name] = client;
            Console.WriteLine($"{typeof(TClient).Name} registered: {name}");
        }
    }
}
