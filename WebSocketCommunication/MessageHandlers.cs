using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace WebSocketCommunication
{
    /// <summary>
    /// Handlers registered per key (a websocket verb, a bound-terminal channel). A payload is handed
    /// as the JToken itself when the handler takes object (or dynamic) or a JToken type, otherwise
    /// it is turned into the handler's type with ToObject, which honours [DataMember(Name)].
    /// A handler runs on the synchronization context it was added on (the UI thread of a page), if any.
    /// </summary>
    public class MessageHandlers
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, List<Registration>> _handlers = new Dictionary<string, List<Registration>>();

        /// <summary>
        /// Raised when a handler throws; the other handlers still run.
        /// </summary>
        public event EventHandler<Exception> HandlerFailed;

        public void Add<T>(string key, Action<T> action)
        {
            var context = SynchronizationContext.Current;
            Action<JToken> invoke = token => Run(() => action(Convert<T>(token)));
            lock (_lock)
            {
                List<Registration> list;
                if (!_handlers.TryGetValue(key, out list))
                {
                    list = new List<Registration>();
                    _handlers[key] = list;
                }
                list.Add(new Registration(action, context == null ? invoke : token => context.Post(_ => invoke(token), null)));
            }
        }

        public void Remove<T>(string key, Action<T> action)
        {
            lock (_lock)
            {
                List<Registration> list;
                if (!_handlers.TryGetValue(key, out list)) return;
                var index = list.FindLastIndex(r => r.Original.Equals(action));
                if (index >= 0)
                {
                    list.RemoveAt(index);
                }
                if (list.Count == 0)
                {
                    _handlers.Remove(key);
                }
            }
        }

        /// <summary>
        /// Calls every handler of the key with the payload.
        /// </summary>
        public void Dispatch(string key, JToken payload)
        {
            List<Registration> list;
            lock (_lock)
            {
                if (key == null || !_handlers.TryGetValue(key, out list)) return;
                list = list.ToList();
            }
            foreach (var registration in list)
            {
                registration.Invoke(payload ?? JValue.CreateNull());
            }
        }

        /// <summary>
        /// The payload of an outgoing message: null as a JSON null, a JToken as it is, anything else serialized.
        /// </summary>
        public static JToken ToToken(object obj)
        {
            return obj == null ? JValue.CreateNull() : obj as JToken ?? JToken.FromObject(obj);
        }

        public static T Convert<T>(JToken token)
        {
            if (token == null)
            {
                token = JValue.CreateNull();
            }
            if (typeof(T).IsAssignableFrom(token.GetType()))
            {
                return (T)(object)token;
            }
            if (typeof(JToken).IsAssignableFrom(typeof(T)) && token.Type == JTokenType.Null)
            {
                return default(T);
            }
            return token.ToObject<T>();
        }

        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                var handler = HandlerFailed;
                if (handler != null)
                {
                    handler(this, e);
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Message handler failed: " + e);
                }
            }
        }

        private class Registration
        {
            public Registration(Delegate original, Action<JToken> invoke)
            {
                Original = original;
                Invoke = invoke;
            }

            public Delegate Original { get; private set; }

            public Action<JToken> Invoke { get; private set; }
        }
    }
}
