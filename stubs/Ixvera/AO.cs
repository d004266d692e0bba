// Stands in for the controller's active objects (Ixvera.IFace.AO): Schedule runs the actions one
// after another on the object's own background thread.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Ixvera.IFace.AO
{
    public interface IActiveObject
    {
        void Schedule(Action action);
    }

    public static class ActiveObjectFactory
    {
        public static IActiveObject CreateActiveObject() => new ActiveObject();

        private class ActiveObject : IActiveObject
        {
            private readonly BlockingCollection<Action> _actions = new BlockingCollection<Action>();

            public ActiveObject()
            {
                new Thread(() =>
                {
                    foreach (var action in _actions.GetConsumingEnumerable())
                    {
                        action();
                    }
                }) { IsBackground = true }.Start();
            }

            public void Schedule(Action action) => _actions.Add(action);
        }
    }
}
