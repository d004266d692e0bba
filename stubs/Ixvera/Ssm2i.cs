// Stands in for the controller's shutdown manager (Ixvera.IFace.Ssm2i): on Ctrl+C it asks every
// client registered for it to prepare for a Cold shutdown, before the program's own handler runs.
using System;
using System.Collections.Generic;

namespace Ixvera.IFace.Ssm2i
{
    public enum ShutdownMode
    {
        Cold,
        Warm
    }

    public interface IShutdownClient
    {
        void PrepareForShutdown(ShutdownMode mode);
    }

    public interface IShutdownServer
    {
        void ShutdownPrepared();
    }

    public interface IServerSession
    {
        IShutdownServer RegisterPrepareShutdown(IShutdownClient client);
        void UnregisterClient();
    }

    public interface ISsmManager
    {
        IServerSession RegisterClient(string clientName);
    }

    public static class SsmManagerConnector
    {
        private static readonly List<IShutdownClient> Clients = new List<IShutdownClient>();

        static SsmManagerConnector()
        {
            Console.CancelKeyPress += (sender, e) =>
            {
                lock (Clients)
                {
                    Clients.ForEach(c => c.PrepareForShutdown(ShutdownMode.Cold));
                }
            };
        }

        public static ISsmManager Connect() => new Manager();

        private class Manager : ISsmManager, IServerSession, IShutdownServer
        {
            private string _name;
            private IShutdownClient _client;

            public IServerSession RegisterClient(string clientName)
            {
                _name = clientName;
                return this;
            }

            public IShutdownServer RegisterPrepareShutdown(IShutdownClient client)
            {
                _client = client;
                lock (Clients)
                {
                    Clients.Add(client);
                }
                return this;
            }

            public void UnregisterClient()
            {
                lock (Clients)
                {
                    Clients.Remove(_client);
                }
            }

            public void ShutdownPrepared()
            {
                Console.WriteLine("SSM shutdown prepared: " + _name);
            }
        }
    }
}
