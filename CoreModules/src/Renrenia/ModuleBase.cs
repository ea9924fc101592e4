using System;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Security.Permissions;
using Tools;
using ALRATO;

namespace Renrenia
{
	// For a list of security permissions see http://msdn.microsoft.com/en-us/library/system.security.permissions.securitypermission.aspx
	[SecurityPermissionAttribute(SecurityAction.Demand, ControlThread = true)]  
	public class ModuleBase : ICrossThread, IDisposable, IModule
	{
		protected string    m_ModuleName;
		public Thread       m_ThreadObj;
		
		// The end loop flag is used to let a thread know when it is time to
		// terminate. Prematured termination, which might cause the module to
		// ramble on crashing destroying the application can be aborted.
		private bool        m_EndLoop;
		private Mutex       m_EndLoopMutex;
		
		private AutoResetEvent m_ItemAdded;
		private AutoResetEvent m_ModuleRun;
		private ManualResetEvent m_ModuleReady;
		
		private Queue         m_WorkItemQueue;
		private ArrayList     m_DelegateList = new ArrayList();
		
		private System.Threading.Timer m_tmr;
		private int   m_watchDogInterval;
		private int   m_watchDogMaxPollInterval;
		private bool  m_IsInvoke;
		private bool  m_resetIfDead;
		
		/// <summary>
		/// Returns a wrapper delegate. When the wrapper fires, it hands the original handler to Dispatch
		/// instead of running it on the firing thread. Keep the wrapper, because ReleaseHandler
		/// matches only the wrapper, never the original handler.
		/// </summary>
		public EventHandler WrapHandler(Delegate handler)
		{
			return (EventHandler)CreateWrapper(handler);
		}
		
		public TimerCallback WrapTimer(TimerCallback handler)
		{
			return (TimerCallback)CreateWrapper(handler);
		}
		
		public AsyncCallback WrapAsyncCallback(AsyncCallback handler)
		{
			return (AsyncCallback)CreateWrapper(handler);
		}
		
		public EventHandler ReleaseHandler(EventHandler handler)
		{
			return (EventHandler)RemoveWrapper(handler);
		}
		
		public TimerCallback ReleaseTimer(TimerCallback handler)
		{
			return (TimerCallback)RemoveWrapper(handler);
		}
		
		public AsyncCallback ReleaseAsyncCallback(AsyncCallback handler)
		{
			return (AsyncCallback)RemoveWrapper(handler);
		}
		
		/// Initializes a new instance of the Renrenia Module class.
		public ModuleBase(int watchDogInterval, int watchDogMaxPollInterval, bool resetIfDead)
		{
			m_resetIfDead = resetIfDead;
			m_watchDogInterval = watchDogInterval;
			m_watchDogMaxPollInterval = watchDogMaxPollInterval;
			
			m_EndLoop = false;
			m_ThreadObj = null;
			m_EndLoopMutex = new Mutex();
			
			m_ItemAdded = new AutoResetEvent(false);
			m_ModuleRun = new AutoResetEvent(false);
			m_ModuleReady = new ManualResetEvent(false);
			
			m_WorkItemQueue = new Queue();
			m_IsInvoke = false;
			CreateThread(false);
		}
		
		/// <summary>
		/// This constructor creates only the end flag, its mutex and the queue. It creates no
		/// worker thread, events or timer.
		/// </summary>
		public ModuleBase()
		{
			m_EndLoop = false;
			m_EndLoopMutex = new Mutex();
			m_WorkItemQueue = new Queue();
		}
		
		/// <summary>
		///Releases all resources used by this Renrenia Module.
		/// </summary>
		public virtual void Dispose()
		{
			// Stop requires a live thread and throws otherwise.
			if (m_ThreadObj != null)
				Stop(5000);
		}
		
		public Thread Thread
		{
			get { return m_ThreadObj; }
		}
		
		protected virtual void InitModule(string name)
		{
			// A module can be started only once. Starting a thread that is running or has finished
			// throws.
			m_ModuleName = m_ThreadObj.Name = name;
			if (m_ThreadObj.ThreadState != System.Threading.ThreadState.Unstarted)
				throw new Exception("Attempt to start an already running thread");
			m_ThreadObj.Start();
		}
		
		protected virtual void Start()
		{
			// Run waits on this event after InitInstance. Items queued before this point stay
			// queued.
			if (m_ModuleRun != null)
				m_ModuleRun.Set();
		}
		
		protected virtual void Stop(int timeout)
		{
			if (m_ThreadObj == null || m_ThreadObj.IsAlive == false)
				throw new Exception("Attempt to stop a stopped or dead thread");
			if (m_tmr != null) {
				m_tmr.Dispose();
				m_tmr = null;
			}
			
			// Set the flag before waking the loop. If the order is reversed, the loop can wake,
			// see the old flag and block again on m_ItemAdded.
			EndLoop = true;
			m_ItemAdded.Set();
			// The m_IsInvoke property indicates that this thread itself called
			// Stop on it's own. This means that Join would fail.
			if (m_IsInvoke || m_ThreadObj.Join(timeout) == false) {
				// If thread refuses to terminate abort it and wait until it really do.
				m_ThreadObj.Abort();
				// ExitInstance is called here only for an aborted thread that really ended. On a
				// normal exit, Run calls it itself.
				if (m_ThreadObj.Join(timeout))
					ExitInstance();
			}
			
			ModuleList.Remove(this);
		}
		
		/// <summary>
		/// Only asks the loop to end and does not wait for it.
		/// </summary>
		protected virtual void Stop()
		{
			EndLoop = true;
			m_ItemAdded.Set();
		}
		
		protected virtual void InitInstance()
		{
		}
		
		protected virtual void UnSubscribeAll()
		{
			if ((m_WorkItemQueue != null) && (m_ItemAdded != null)) {
				// Clearing and resetting under the same lock as Dispatch ensures that no item is
				// enqueued between the two steps, with its signal then lost.
				lock (m_WorkItemQueue.SyncRoot) {
					m_WorkItemQueue.Clear();
					m_ItemAdded.Reset();
				}
			}
		}
		
		protected virtual void ExitInstance()
		{
			UnSubscribeAll();
		}
		
		/// <summary>
		/// Removes the first entry whose wrapper equals the given delegate. Returns null when no
		/// entry matches.
		/// </summary>
		private Delegate RemoveWrapper (Delegate handler)
		{
			HandlerWrapper itm;
			Delegate dlgt = null;
			
			for(int cnt = 0; cnt < m_DelegateList.Count; cnt++) {
				itm = (HandlerWrapper)m_DelegateList[cnt];
				if (handler == itm.MirrorDelegate) {
					m_DelegateList.RemoveAt(cnt);
					dlgt = itm.MirrorDelegate;
					break;
				}
			}
			return dlgt;
		}
		
		/// <summary>
		/// A static method handler has a null Target, so the first call throws and no entry is
		/// added.
		/// </summary>
		private Delegate CreateWrapper(Delegate handler)
		{
			handler.Target.GetType();
			HandlerWrapper itm = new HandlerWrapper(this, handler);
			m_DelegateList.Add(itm);
			return itm.MirrorDelegate;
		}
		
		private void WatchdogTimer(object state)
		{
			m_ItemAdded.Set();
		}
		
		/// <summary>
		/// If the handler's target is a subclass of Form or Control, the handler runs on that
		/// control's UI thread: through BeginInvoke, or directly when already there. Any other
		/// handler is queued for the worker thread. After EndLoop is set, every call is dropped.
		/// </summary>
		public void Dispatch(Delegate method, params object[] args)
		{
			Type t = method.Target.GetType();
			if (t.IsSubclassOf(typeof(Form))) {
				Form target = ((method.Target as Form));
				try {
					if (!(EndLoop)) {
						if (target.InvokeRequired) {
							target.BeginInvoke(method, args);
						}
						else {
							method.DynamicInvoke(args);
						}
					}
				}
				catch (ThreadAbortException ex) {
					EventBus.Log("Fatal", m_ModuleName, "Unhandled exception.", ex);
					// Cancels the abort so the calling thread keeps running after the failure is
					// logged.
					System.Threading.Thread.ResetAbort();
				}
				catch (Exception ex) {
					EventBus.Log("Fatal", m_ModuleName, "Unhandled exception.", ex);
				}
				return;
			}
			if (t.IsSubclassOf(typeof(Control))) {
				Control target = ((method.Target as Control));
				try {
					if (!(EndLoop)) {
						if (target.InvokeRequired) {
							target.BeginInvoke(method, args);
						}
						else {
							method.DynamicInvoke(args);
						}
					}
				}
				catch (ThreadAbortException ex) {
					EventBus.Log("Fatal", m_ModuleName, "Unhandled exception.", ex);
					System.Threading.Thread.ResetAbort();
				}
				catch (Exception ex) {
					EventBus.Log("Fatal", m_ModuleName, "Unhandled exception.", ex);
				}
				return;
			}
			if (!(EndLoop)) {
				lock (m_WorkItemQueue.SyncRoot) {
					// Enqueue and Set happen under one lock, so UnSubscribeAll cannot reset the
					// event between them.
					m_WorkItemQueue.Enqueue(new QueuedCall(method, args));
					m_ItemAdded.Set();
				}
			}
		}
		
		/// <summary>
		/// Read from several threads. Each WaitOne is released on the same thread, as a Mutex
		/// requires.
		/// </summary>
		public bool EndLoop
		{
			get {
				bool l;
				m_EndLoopMutex.WaitOne();
				l = m_EndLoop;
				m_EndLoopMutex.ReleaseMutex();
				return l;
			}
			set {
				m_EndLoopMutex.WaitOne();
				m_EndLoop = value;
				m_EndLoopMutex.ReleaseMutex();
			}
		}
		
		private Thread CreateThread (bool autoStart)
		{
			if (m_ThreadObj != null)
				return m_ThreadObj;
			ThreadStart starter;
			starter = new ThreadStart(this.Run);
			m_ThreadObj = new Thread(starter);
			// The apartment state must be set before Start. Setting it afterwards throws.
			m_ThreadObj.SetApartmentState(System.Threading.ApartmentState.STA);
			if (autoStart)
				m_ThreadObj.Start();
			return m_ThreadObj;
		}
		
		private bool QueueEmpty
		{
			get { 
				lock (m_WorkItemQueue.SyncRoot) {
					return m_WorkItemQueue.Count > 0 ? false : true;
				}
			}
		}
		
		/// <summary>
		/// Only Run calls this, on the single worker thread. Nothing else dequeues, so the queue
		/// cannot empty between the check and Dequeue.
		/// </summary>
		private QueuedCall GetNext()
		{
			if (QueueEmpty)
				return null;
			
			lock (m_WorkItemQueue.SyncRoot) {
				return (QueuedCall)m_WorkItemQueue.Dequeue();
			}
		}

		/// <summary>
		/// Order: InitInstance, then Ready, then wait for Start, then the loop. Callers that touch
		/// objects made in InitInstance must wait on Ready first.
		/// </summary>
		private void Run()
		{
			try {
				InitInstance();
				m_ModuleReady.Set();
				m_ModuleRun.WaitOne();
				ModuleList.Add(this);
				while (!EndLoop) {
					while (!QueueEmpty) {
						try {
							if (EndLoop) break;
							QueuedCall itm = GetNext();
							itm.CallBack();
							if (m_tmr != null)
								m_tmr.Change(m_watchDogMaxPollInterval, m_watchDogMaxPollInterval);
						}	
						catch (Exception ex) {
							EventBus.Log("Fatal", m_ThreadObj.Name, "Unhandled exception.", ex);
							// After a failed callback the rest of the queue stays, and it is
							// handled only after the next signal of m_ItemAdded.
							break;
						}
					}
					// Auto-reset event. An item added while the loop was busy leaves the event
					// set, so this wait returns at once.
					m_ItemAdded.WaitOne();
				}
				ExitInstance();
			}
			catch (Exception ex) {
				EventBus.Log("Fatal", m_ThreadObj.Name, "Unhandled exception.", ex);
			}
			ModuleList.Remove(this);
			// Ready is manual-reset, so it stays set. It is also set here when InitInstance threw
			// before the first Set.
			m_ModuleReady.Set();
		}
		
		public void Init(string name)
		{
			InitModule(name);
		}
		
		public void UnSubscribe()
		{
			UnSubscribeAll();
		}
		
		public void Reset()
		{
			Start();
		}
		
		public void Terminate(int timeout)
		{
			Stop(timeout);
		}
		
		public ManualResetEvent Ready
		{
			get { return m_ModuleReady; }
		}
		
		/// <summary>
		/// Pairs the original handler with a wrapper of matching shape. TimerCallback and
		/// AsyncCallback keep their type, and every other delegate gets an EventHandler wrapper,
		/// which is what WrapHandler casts to.
		/// </summary>
		internal class HandlerWrapper
		{
			private System.Delegate m_DelegateHandler;
			private System.Delegate m_mirrorDelegate;
			private ICrossThread m_IQueue;
			
			public HandlerWrapper (ICrossThread Queue, Delegate handler)
			{
				m_IQueue = Queue;
				m_DelegateHandler = handler;
				if (handler is TimerCallback)
					m_mirrorDelegate = new TimerCallback(LocalTimerCallback);
				else if (handler is AsyncCallback)
					m_mirrorDelegate = new AsyncCallback(LocalAsyncCallback);
				else
					m_mirrorDelegate = new EventHandler(LocalEventHandler);
			}
			
			public Delegate MirrorDelegate
			{
				get { return m_mirrorDelegate; }
			}
			
			private void LocalEventHandler(object sender, EventArgs args)
			{
				m_IQueue.Dispatch(m_DelegateHandler, sender, args);
			}

			private void LocalTimerCallback(object state)
			{
				m_IQueue.Dispatch(m_DelegateHandler, state);    
			}
			
			private void LocalAsyncCallback(IAsyncResult asyn)
			{
				m_IQueue.Dispatch(m_DelegateHandler, asyn);
			}
		}
		
		
		// This holds a single queue item
		[Serializable]
		internal class QueuedCall
		{
			private object[] m_Args;
			private Delegate m_Method;

			internal QueuedCall(Delegate method, object[] args)
			{
				m_Method = method;
				m_Args = args;
			}

			internal void CallBack () 
			{
				// DynamicInvoke wraps a handler's exception in TargetInvocationException.
				m_Method.DynamicInvoke(m_Args);
			}
		}
	}
}

namespace Renrenia
{
	public class EventModule : ModuleBase
	{
		private const string m_ConfigSection = "modulesSection";
		
		private Hashtable m_Events = new Hashtable();
		
		public EventModule(int watchDogInterval, int watchDogMaxPollInterval, bool resetIfDead) : 
			base(watchDogInterval, watchDogMaxPollInterval, resetIfDead)
		{
		}
		
		public EventModule(string name)
		{
			m_ModuleName = name;
		}
		
		protected override void InitModule(string name)
		{
			m_ModuleName = name;
			base.InitModule(name);
		}
		
		public IEvent Event(string ObName, string EvName)
		{
			return EventBus.GetObject(ObName).Event(EvName);
		}
		
		/// <summary>
		/// Records the wrapper against its event, so UnSubscribe and UnSubscribeAll can detach it
		/// later. Each call creates a new wrapper, so the key never repeats.
		/// </summary>
		public EventHandler Subscribe(string ObName, string EvName, Delegate handler)
		{
			IEvent itm   = EventBus.GetObject(ObName).Event(EvName);
			EventHandler eventHandler = base.WrapHandler(handler);
			
			itm.Add(eventHandler);
			m_Events.Add(eventHandler, itm);
			
			return eventHandler;
		}
		
		public EventHandler Subscribe(IEvent Ev, Delegate handler)
		{
			EventHandler eventHandler = base.WrapHandler(handler);
			Ev.Add(eventHandler);
			m_Events.Add(eventHandler, Ev);
			return eventHandler;
		}
		
		public bool IsExist(string ObName, string EvName, Delegate handler)
		{
			bool res = true;
			IEvent etm   = EventBus.GetObject(ObName).Event(EvName);
			if (etm == null)
				res = false;
			else {
				EventHandler eventHandler = base.WrapHandler(handler);
				if (eventHandler == null)
					res = false;
			}
			return res;
		}
		
		public bool IsExist(string ObName, string EvName)
		{
			bool res = true;
			IEvent etm   = EventBus.GetObject(ObName).Event(EvName);
			if(etm == null)
				res = false;
			return res;
		}
		
		public EventHandler SubscribeChange(string ObName, string EvName, Delegate handler)
		{
			IEvent itm   = EventBus.GetObject(ObName).Event(EvName);
			EventHandler eventHandler = base.WrapHandler(handler);
			itm.AddChange(eventHandler);
			m_Events.Add(eventHandler, itm);
			return eventHandler;
		}
		
		public EventHandler SubscribeChange(IEvent Ev, Delegate handler)
		{
			EventHandler eventHandler = base.WrapHandler(handler);
			Ev.AddChange(eventHandler);
			m_Events.Add(eventHandler, Ev);
			return eventHandler;
		}
		
		public void UnSubscribe(EventHandler handler)
		{
			if (m_Events.ContainsKey(handler)) {
				IEvent itm = (IEvent)(m_Events[handler]);
				// One map holds both Add and AddChange subscriptions, so both removals are tried.
				itm.Remove(handler);
				itm.RemoveChange(handler);
				base.ReleaseHandler(handler);
				m_Events.Remove(handler);
			}
		}
		
		public void Log(string Type, string Error)
		{
			EventBus.Log(Type, m_ModuleName, Error);
		}
		
		public void Log(string Type, string Error, Exception Ex)
		{
			EventBus.Log(Type, m_ModuleName, Error, Ex);
		}
		
		protected override void ExitInstance()
		{
			base.ExitInstance();
		}

		protected override void UnSubscribeAll()
		{
			// A failure on one handler skips the remaining handlers and the Clear. The base queue
			// is still cleared.
			try {
				foreach (EventHandler handler in m_Events.Keys) {
					IEvent itm = (IEvent)(m_Events[handler]);
					itm.Remove(handler);
					itm.RemoveChange(handler);
					base.ReleaseHandler(handler);
				}
				m_Events.Clear();
			}
			catch (Exception ex) {
				Log("Fatal", "Unhandled exception.", ex);
			}
			base.UnSubscribeAll();
		}
		
		public override void Dispose()
		{
			// Detach the event subscriptions before stopping the thread, so no new items arrive
			// while it stops.
			UnSubscribeAll();
			base.Dispose();
		}
	}
}
