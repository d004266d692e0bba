// Stands in for the synchronous server API of Thrift's older C# library (TThreadPoolServer with a
// log delegate, Serve, ServerService.Processor); each part hands on to ApacheThrift 0.25.
using System;
using System.Threading;
using Microsoft.Extensions.Logging;
using Thrift.Processor;
using Thrift.Transport;

namespace Thrift.Server
{
    public class TThreadPoolServer : TThreadPoolAsyncServer
    {
        public TThreadPoolServer(ITAsyncProcessor processor, TServerTransport serverTransport, Action<string> log)
            : base(processor, serverTransport, new DelegateLogger(log))
        {
        }

        private class DelegateLogger : ILogger
        {
            private readonly Action<string> _log;

            public DelegateLogger(Action<string> log)
            {
                _log = log;
            }

            public IDisposable BeginScope<TState>(TState state) => null;

            public bool IsEnabled(LogLevel logLevel) => true;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                _log(formatter(state, exception));
            }
        }
    }

    public static class ServerExtensions
    {
        public static void Serve(this TServer server)
        {
            server.ServeAsync(CancellationToken.None).GetAwaiter().GetResult();
        }
    }
}

namespace RR.ThriftInterface
{
    public partial class ServerService
    {
        public class Processor : AsyncProcessor
        {
            public Processor(IAsync iAsync) : base(iAsync)
            {
            }
        }
    }
}
