namespace ALRATO
{
    /// <summary>
    /// Event Search and Invoke Event Handler delegate.
    /// </summary>
    /// <param name="sender">Module that is calling the event.</param>
    /// <param name="baseValue">Object containing the event arguments.</param>
    public delegate void NamedEventHandler(object sender, NamedEventArgs baseValue);

    /// <summary>
    /// Event Interface.
    /// </summary>
    public interface IEvent
    {
        void Add(System.EventHandler EvHandler);
        void Remove(System.EventHandler EvHandler);
        void AddChange(System.EventHandler EvHandler);
        void RemoveChange(System.EventHandler EvHandler);
        /// <summary>
        /// Raises the event with the given sender and arguments.
        /// </summary>
        bool Raise(object sender, System.EventArgs e);
        string EventName { get; }
        string ObjectName { get; }
    }

    /// <summary>
    /// Object interface.
    /// </summary>
    public interface IEventObject
    {
        /// <summary>
        /// Child objects are keyed by name, as Object and RemoveObject use.
        /// </summary>
        System.Collections.Generic.Dictionary<string, IEventObject> ObjectDictionary { get; }
        System.Collections.Generic.Dictionary<string, IEvent> EventDictionary { get; }
        IEvent Event(string name);
        IEventObject Object(string name);
        void RemoveObject(string name);
        void RemoveEvent(string name);
        string ObjectName { get; }
    }
}
