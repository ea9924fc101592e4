/*
 * Keeps a process-wide registry of named event channels, which callers reach by colon-separated
 * paths such as "Log:Net". GetObject resolves the first path segment in a static dictionary and
 * each later segment through the parent's own child dictionary, creating any missing node on the
 * way. Every node can also hand out named events that hold a multicast handler list. A separate
 * set of watcher handlers on each event is told when a handler is added. The static Log methods
 * raise events on the "Log" node, and Init keeps a flat set of events apart from the object tree.
 */
using System;
using System.Collections.Generic;

namespace ALRATO {
    public class EventBus {
        /// <summary>
        /// A node in the tree. Its child objects and its events are stored in two dictionaries that
        /// are created on first lookup and guarded by locking the node itself.
        /// </summary>
        public class EventObject : IEventObject {
            public EventObject(string name) {
                m_ObjectName = name;
            }
            /// <summary>
            /// Stays null until Object is first called, so ObjectDictionary can return null.
            /// </summary>
            private Dictionary<string, IEventObject> m_Objects;
            public Dictionary<string, IEventObject> ObjectDictionary {
                get {
                    return m_Objects;
                }
            }
            private Dictionary<string, IEvent> m_Events;
            public Dictionary<string, IEvent> EventDictionary {
                get {
                    return m_Events;
                }
            }
            /// <summary>
            /// Get-or-create under one lock, so two threads asking for the same name receive the
            /// same child. The child is named only with its own segment, not the full path.
            /// </summary>
            public IEventObject Object(string name) {
                IEventObject outObj;
                lock (this) {
                    if (m_Objects == null) {
                        m_Objects = new Dictionary<string, IEventObject>();
                    }
                    if (!m_Objects.TryGetValue(name, out outObj)) {
                        outObj = new EventObject(name);
                        m_Objects.Add(name, outObj);
                    }
                }
                return outObj;
            }

            /// <summary>
            /// The new event records this node's own name as its ObjectName, so an event under
            /// "Log:Net" reports "Net" rather than the whole path.
            /// </summary>
            public IEvent Event(string name) {
                IEvent outEvent;
                lock (this) {
                    if (m_Events == null) {
                        m_Events = new Dictionary<string, IEvent>();
                    }
                    if (!m_Events.TryGetValue(name, out outEvent)) {
                        outEvent = new NamedEvent(m_ObjectName, name);
                        m_Events.Add(name, outEvent);
                    }
                }
                return outEvent;
            }
            /// <summary>
            /// Does nothing if no child was ever created, because the dictionary is still null.
            /// </summary>
            public void RemoveObject(string name) {
                lock (this) {
                    if (m_Objects != null) {
                        m_Objects.Remove(name);
                    }
                }
            }
            public void RemoveEvent(string name) {
                lock (this) {
                    if (m_Events != null) {
                        m_Events.Remove(name);
                    }
                }
            }
            public string ObjectName {
                get {
                    return m_ObjectName;
                }
            }

            private string m_ObjectName;
        }

        public class NamedEvent : IEvent {
            public NamedEvent(string ObjectName, string name) {
                m_EventName = name;
                m_ObjectName = ObjectName;
            }

            private event EventHandler m_Handler;

            /// <summary>
            /// After subscribing, the change watchers receive args with Added set to true, the
            /// handler itself and both names.
            /// </summary>
            public void Add(EventHandler EvHandler) {
                m_Handler += EvHandler;
                NotifyChange(true, EvHandler);
            }
            public void AddChange(EventHandler EvHandler) {
                m_HandlerChange += EvHandler;
            }

            /// <summary>
            /// Guards removal and change notification.
            /// </summary>
            object thisLock = new Object();
            public void Remove(EventHandler EvHandler) {
                lock (thisLock) {
                    if (m_Handler != null) {
                        m_Handler -= EvHandler;
                    }
                }
            }

            public void RemoveChange(EventHandler EvHandler) {
                lock (thisLock) {
                    if (m_HandlerChange != null) {
                        m_HandlerChange -= EvHandler;
                    }
                }
            }
            private event EventHandler m_HandlerChange;

            /// <summary>
            /// Runs the watchers synchronously, while thisLock is held.
            /// </summary>
            private void NotifyChange(bool Added, EventHandler EvHandler) {
                lock (thisLock) {
                    if (m_HandlerChange != null) {
                        NamedEventArgs args = new NamedEventArgs(
                            "Added", Added,
                            "Handler", EvHandler,
                            "EventName", m_EventName,
                            "ObjectName", m_ObjectName
                            );
                        m_HandlerChange(this, args);
                    }
                }
            }


            /// <summary>
            /// Runs every subscribed handler in turn on the caller's thread and returns true only
            /// if at least one handler was subscribed. A handler that throws stops the handlers
            /// after it, and the exception reaches the caller.
            /// </summary>
            public bool Raise(object sender, EventArgs e) {
                bool output = false;
                if (m_Handler != null) {
                    m_Handler(sender, e);
                    output = true;
                }
                return output;
            }

            public string EventName {
                get {
                    return m_EventName;
                }
            }
            public string ObjectName {
                get {
                    return m_ObjectName;
                }
            }
            private string m_EventName;

            private string m_ObjectName;

        }

        public static IEventObject Global {
            get {
                return m_Global;
            }
        }
        public static IEventObject LogObj {
            get {
                return m_Log;
            }
        }
        /// <summary>
        /// Raises the event named by Type and then the "All" event on the Log node, both with the
        /// same args. For example, Type "Error" first reaches "Error" subscribers and then "All"
        /// subscribers, which lets a listener pick a single level or take everything.
        /// </summary>
        public static void Log(string Type, string Module, string Error, Exception Ex) {

            NamedEventArgs aeo = new NamedEventArgs(
                "Type", Type,
                "Error", Error,
                "Module", Module,
                "Exception", Ex);

            m_Log.Event(Type).Raise(m_Log, aeo);
            m_Log.Event("All").Raise(m_Log, aeo);
        }
        public static void Log(string Type, string Module, string Error) {
            NamedEventArgs aeo = new NamedEventArgs(
                "Type", Type,
                "Error", Error,
                "Module", Module);

            m_Log.Event(Type).Raise(m_Log, aeo);
            m_Log.Event("All").Raise(m_Log, aeo);
        }
        /// <summary>
        /// For "Log:Net", Split gives ["Log","Net"]. "Log" is found or added in the static
        /// dictionary under its lock, and then "Net" is resolved through that node's Object call. A
        /// name without ':' returns the top-level node.
        /// </summary>
        public static IEventObject GetObject(string name) {
            IEventObject outObj;
            string[] names = name.Split(':');

            lock (m_Objects) {
                if (!m_Objects.TryGetValue(names[0], out outObj)) {
                    outObj = new EventObject(names[0]);
                    m_Objects.Add(names[0], outObj);
                }
            }
            for (int i = 1; i < names.Length; i++) {
                outObj = outObj.Object(names[i]);
            }
            return outObj;
        }
        /// <summary>
        /// These events live apart from the object tree and carry an empty ObjectName.
        /// </summary>
        public static IEvent Init(string name) {
            IEvent outEsi;
            lock (m_Events) {
                if (!m_Events.TryGetValue(name, out outEsi)) {
                    outEsi = new NamedEvent("", name);
                    m_Events.Add(name, outEsi);

                }
            }
            return outEsi;
        }
        /// <summary>
        /// For "A:B:C" the last colon is at index 3, so the parent is resolved with
        /// GetObject("A:B"), which creates A and B if they are missing, and then "C" is removed
        /// from it. A name whose only colon is at index 0, such as ":X", falls through to the
        /// top-level dictionary unchanged.
        /// </summary>
        public static void RemoveObject(string name) {
            int i = name.LastIndexOf(':');
            if (i > 0) {
                IEventObject parent = GetObject(name.Remove(i));
                parent.RemoveObject(name.Substring(i + 1));
            } else {
                lock (m_Objects) {
                    if (m_Objects != null) {
                        m_Objects.Remove(name);
                    }
                }
            }
        }
        public static void RemoveEvent(string name) {
            lock (m_Events) {
                if (m_Events != null) {
                    m_Events.Remove(name);
                }
            }
        }
        /// <summary>
        /// These dictionaries are created when the class is initialized and are never replaced,
        /// which allows them to serve as lock targets.
        /// </summary>
        static Dictionary<string, IEventObject> m_Objects = new Dictionary<string, IEventObject>();
        static Dictionary<string, IEvent> m_Events = m_Events = new Dictionary<string, IEvent>();
        /// <summary>
        /// Static initializers run in text order, so m_Objects must be declared above these lines;
        /// GetObject locks and reads it and would fail on null if it came later.
        /// </summary>
        static IEventObject m_Global = GetObject("Public");
        static IEventObject m_Log = GetObject("Log");

    }
}
