// Stand-in for the CCR runtime's ports (Microsoft.Ccr.Core), which no registry serves: only what
// RoboticsRDS names, written from its callers.
using System;
using System.Collections.Concurrent;

namespace Microsoft.Ccr.Core
{
    public interface ITask
    {
    }

    /// <summary>
    /// A queue of posted items. Once a service is activated on it, each item goes to the service's
    /// receiver; what no handler takes stays, so a caller can read a response or a notification.
    /// </summary>
    public class PortSet
    {
        private readonly BlockingCollection<object> items = new BlockingCollection<object>();
        private Func<object, bool> receiver;

        public void PostUnknownType(object item)
        {
            lock (items)
            {
                if (receiver == null || !receiver(item))
                    items.Add(item);
            }
        }

        /// <summary>Takes the oldest item that no handler took; null when none comes in time.</summary>
        public object Receive(TimeSpan timeout)
        {
            object item;
            return items.TryTake(out item, timeout) ? item : null;
        }

        /// <summary>Hands what waits, and all that is posted from now on, to the receiver.</summary>
        internal void Activate(Func<object, bool> receiver)
        {
            lock (items)
            {
                this.receiver = receiver;
                for (int waiting = items.Count; waiting > 0; waiting--)
                    PostUnknownType(items.Take());
            }
        }
    }

    public class PortSet<T0, T1> : PortSet
    {
        public void Post(T0 item) { PostUnknownType(item); }
        public void Post(T1 item) { PostUnknownType(item); }
    }

    public class PortSet<T0, T1, T2, T3, T4, T5, T6, T7, T8> : PortSet
    {
        public void Post(T0 item) { PostUnknownType(item); }
        public void Post(T1 item) { PostUnknownType(item); }
        public void Post(T2 item) { PostUnknownType(item); }
        public void Post(T3 item) { PostUnknownType(item); }
        public void Post(T4 item) { PostUnknownType(item); }
        public void Post(T5 item) { PostUnknownType(item); }
        public void Post(T6 item) { PostUnknownType(item); }
        public void Post(T7 item) { PostUnknownType(item); }
        public void Post(T8 item) { PostUnknownType(item); }
    }
}
