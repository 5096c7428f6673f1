using System;
using System.Collections.Generic;
using System.Threading;

namespace DRAVEVIO.Robotics.Dcl.Internal
{
    /// <summary>
    /// Receives the events of one DataSubscription.
    /// </summary>
    public delegate void DataSubscriptionCallback(EventServerMsg msg);

    /// <summary>
    /// One event delivered by the event server.
    /// </summary>
    public class EventServerMsg
    {
        private string _data;
        private DateTime _time;
        private uint _tick;
        private int _status;

        internal EventServerMsg(string data, DateTime time, uint tick, int status)
        {
            _data = data;
            _time = time;
            _tick = tick;
            _status = status;
        }

        /// <summary>
        /// The payload text; its form depends on the subscribed resource.
        /// </summary>
        public string Data
        {
            get { return _data; }
        }

        /// <summary>
        /// When the event was delivered.
        /// </summary>
        public DateTime Time
        {
            get { return _time; }
        }

        /// <summary>
        /// The controller's tick counter at the event.
        /// </summary>
        public uint Tick
        {
            get { return _tick; }
        }

        /// <summary>
        /// The status code of the event; negative for an error status.
        /// </summary>
        public int Status
        {
            get { return _status; }
        }
    }

    public enum EventFilter
    {
        CHANGE,
        CHANGING,
        AnyChange,
    }

    public enum EventPriority
    {
        Low,
    }

    /// <summary>
    /// A subscription to one resource of a controller object: the URL, the resource name and its
    /// parameters, and the callback that receives the events. The delivery options (the flags, the
    /// value, the filter and the priority) describe how the controller's event server should queue
    /// the events; the event server here delivers every event in order on its one thread, so they
    /// are not kept.
    /// </summary>
    public class DataSubscription
    {
        private string _url;
        private string _resource;
        private string _parameters;
        private DataSubscriptionCallback _callback;
        private int _id;

        public DataSubscription(string url, string resource, string parameters, bool flag,
                                DataSubscriptionCallback callback, int value)
        {
            _url = url;
            _resource = resource;
            _parameters = parameters;
            _callback = callback;
        }

        public DataSubscription(string url, string resource, string parameters, bool flag,
                                DataSubscriptionCallback callback, int value, EventFilter filter)
            : this(url, resource, parameters, flag, callback, value)
        {
        }

        public DataSubscription(string url, string resource, string parameters, bool flag,
                                DataSubscriptionCallback callback, int value, EventFilter filter,
                                EventPriority priority)
            : this(url, resource, parameters, flag, callback, value)
        {
        }

        public DataSubscription(string url, string resource, string parameters, bool flag,
                                DataSubscriptionCallback callback, int value, EventPriority priority)
            : this(url, resource, parameters, flag, callback, value)
        {
        }

        public DataSubscription(string url, string resource, string parameters, bool flag,
                                DataSubscriptionCallback callback, int value, bool flag2,
                                EventPriority priority)
            : this(url, resource, parameters, flag, callback, value)
        {
        }

        internal string Url
        {
            get { return _url; }
        }

        internal string Resource
        {
            get { return _resource; }
        }

        internal string Parameters
        {
            get { return _parameters; }
        }

        internal DataSubscriptionCallback Callback
        {
            get { return _callback; }
        }

        /// <summary>
        /// The id the event server got for the subscription; 0 while not subscribed.
        /// </summary>
        internal int Id
        {
            get { return _id; }
            set { _id = value; }
        }
    }

    /// <summary>
    /// A thread-safe list of (owner, handler) pairs, shared by all instances of a class.
    /// </summary>
    public class StaticDelegate<T> where T : class
    {
        private readonly List<KeyValuePair<object, T>> _handlers = new List<KeyValuePair<object, T>>();

        public void Add(object owner, T handler)
        {
            lock (_handlers)
            {
                _handlers.Add(new KeyValuePair<object, T>(owner, handler));
            }
        }

        /// <summary>
        /// Removes the last pair of this owner with an equal handler.
        /// </summary>
        public void Remove(object owner, T handler)
        {
            lock (_handlers)
            {
                for (int i = _handlers.Count - 1; i >= 0; i--)
                {
                    if (ReferenceEquals(_handlers[i].Key, owner) && Equals(_handlers[i].Value, handler))
                    {
                        _handlers.RemoveAt(i);
                        return;
                    }
                }
            }
        }

        public int Size
        {
            get
            {
                lock (_handlers)
                {
                    return _handlers.Count;
                }
            }
        }

        /// <summary>
        /// A copy of the handlers, in the order they were added.
        /// </summary>
        public Delegate[] GetInvocationList()
        {
            lock (_handlers)
            {
                Delegate[] list = new Delegate[_handlers.Count];
                for (int i = 0; i < list.Length; i++)
                {
                    list[i] = _handlers[i].Value as Delegate;
                }
                return list;
            }
        }
    }

    /// <summary>
    /// Module kinds, numbered as the module kinds of RobObjectInfoType.
    /// </summary>
    public enum ActiveDataProviderObjectType
    {
        CAC_MODULE = 10,
        CAC_MODULE_SYSMOD = 11,
        CAC_MODULE_DYNMOD = 12,
        CAC_MODULE_DYN_SYSMOD = 13,
    }

    /// <summary>
    /// A connection to the controller's event server. One background thread waits for the
    /// events of all subscriptions and calls each subscription's callback; callbacks run without
    /// any lock of the server held, so they may subscribe and unsubscribe themselves. Dispose
    /// stops the thread, which then closes the connection.
    /// </summary>
    public class EventServer : IDisposable
    {
        /// <summary>
        /// How long one wait for an event lasts, so that Dispose is seen promptly.
        /// </summary>
        private const int WAIT_TIMEOUT = 150;
        private const int STOP_TIMEOUT = 2000;

        private readonly object _lock = new object();
        private readonly Dictionary<int, DataSubscription> _subscriptions = new Dictionary<int, DataSubscription>();
        private readonly int _client;
        private readonly Thread _thread;
        private volatile bool _stopping;

        private EventServer()
        {
            _client = AdaptDcl.EventServerConnect();
            _thread = new Thread(Run);
            _thread.IsBackground = true;
            _thread.Name = "Dcl event server";
            _thread.Start();
        }

        public static EventServer CreateEventServer()
        {
            return new EventServer();
        }

        /// <summary>
        /// Subscribes at the controller; events are delivered from then on.
        /// </summary>
        public void Subscribe(ref DataSubscription subscription)
        {
            lock (_lock)
            {
                if (_stopping)
                {
                    ExceptionHelp.GenerateException(this, "Subscribe", "Object disposed");
                }
                int id = AdaptDcl.Subscribe(_client, subscription.Url, subscription.Resource, subscription.Parameters);
                subscription.Id = id;
                _subscriptions[id] = subscription;
            }
        }

        /// <summary>
        /// Ends a subscription of this server; null, or a subscription it does not hold, is
        /// ignored.
        /// </summary>
        public void Unsubscribe(DataSubscription subscription)
        {
            if (subscription == null)
            {
                return;
            }
            lock (_lock)
            {
                DataSubscription held;
                if (_stopping || !_subscriptions.TryGetValue(subscription.Id, out held) || held != subscription)
                {
                    return;
                }
                int id = subscription.Id;
                _subscriptions.Remove(id);
                subscription.Id = 0;
                AdaptDcl.Unsubscribe(_client, id);
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_stopping)
                {
                    return;
                }
                _stopping = true;
                _subscriptions.Clear();
            }
            // A callback that waits for a lock of the disposing thread must not hold it up for
            // long, so the wait is bounded; the thread closes the connection when it ends.
            if (Thread.CurrentThread != _thread)
            {
                _thread.Join(STOP_TIMEOUT);
            }
        }

        private void Run()
        {
            while (!_stopping)
            {
                int id;
                string data;
                int status;
                uint tick;
                try
                {
                    if (!AdaptDcl.WaitEvent(_client, WAIT_TIMEOUT, out id, out data, out status, out tick))
                    {
                        continue;
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.HandleException(this, "WaitEvent", e);
                    Thread.Sleep(WAIT_TIMEOUT);
                    continue;
                }
                DataSubscription subscription;
                lock (_lock)
                {
                    if (_stopping || !_subscriptions.TryGetValue(id, out subscription))
                    {
                        continue;
                    }
                }
                try
                {
                    subscription.Callback(new EventServerMsg(data, DateTime.Now, tick, status));
                }
                catch (Exception e)
                {
                    ExceptionHelp.HandleException(this, "Callback", e, subscription.Resource);
                }
            }
            try
            {
                AdaptDcl.EventServerDisconnect(_client);
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "EventServerDisconnect", e);
            }
        }
    }
}
