/*
 * Keeps one parameter session per unit of a single unit type. Once a valid product key is present,
 * it loads an encrypted parameter definition, answers read requests by asking the network, and
 * processes write requests through a per-session queue. A set request goes into SetQueue, and
 * SetParameter applies it to a cloned value list. Each changed addressed value is then sent to the
 * network and recorded in ParameterValidation and ParameterNames. Replies arriving as
 * Unit.Parameter.Value or Unit.Parameter.Error drain those queues and acknowledge through the
 * caller's AckHandler. The helpers act on m_CurrentSession, which each handler sets first, and a
 * 500 ms timer republishes changed lists and reports timed-out values.
 */
namespace CoreModules {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using Renrenia;
    using ALRATO;
    using Tools;
    /// <summary>
    /// ParameterValidation and ParameterNames are filled in step, one entry in each per pending
    /// request: a null validation entry for a single read, or a name-to-args map for a write. The
    /// head of both queues therefore belongs to the same request, and every code path that dequeues
    /// one also dequeues the other.
    /// </summary>
    public class UnitParameterFileHandler : EventModule {
        //----------------------------------------------------------------------------
        // Manifests
        private const string XML_DISPLAY_NAME = "dname";
        private const string XML_VALUE = "value";
        private const string XML_NAME = "name";
        private const string XML_DISPLAY = "display";
        private const string XML_HELP = "help";
        private const string XML_UNIT = "unit";
        private const string XML_DEFAULT = "default";
        private const string XML_MIN = "min";
        private const string XML_MAX = "max";
        private const string XML_TYPE = "type";
        private const string XML_INIT = "init";
        private const string XML_WRITE = "write";
        private const string XML_NEXTSTATE = "state";
        private const string XML_VISIBLE = "visible";
        private const string XML_VALID = "valid";
        private const string XML_EXPR = "expr";
        private const string XML_ALIGN = "align";
        private const string XML_STEP = "step";
        /// <summary>
        /// Attribute on an enum display item whose value is evaluated after a successful set, for
        /// its side effects only.
        /// </summary>
        private const string XML_COMMAND_NAME = "command";
        //----------------------------------------------------------------------------
        // Events
        private const string PARAMETER_FILE_LOAD_FAILED = "parameter_file_load_failed";
        private const string PRODUCT_KEY_INVALID = "product_key_invalid";
        private const string PRODUCT_KEY_MISSING = "product_key_missing";
        //----------------------------------------------------------------------------
        // Fields
        private Dictionary<string, UnitSessionState> m_SessionVars;
        /// <summary>
        /// Session the running handler works on. SetSession, the timer and the unit handlers set
        /// it. It is null when the unit id is empty or unknown, in which case most handlers return
        /// early.
        /// </summary>
        private UnitSessionState m_CurrentSession;
        private string m_UnitType;
        /// <summary>
        /// Loaded definition. It is null until a parameter file loads or another module publishes
        /// one, and it is cleared again when the product key becomes invalid or its password
        /// changes.
        /// </summary>
        private IParameter m_Parameter;
        private ParameterFileNames m_ParameterFileNames;
        /// <summary>
        /// Starts as a default-constructed key and is replaced by each OnProductKeyList call that
        /// finds a key string.
        /// </summary>
        private ProductKey m_ProductKey;
        /// <summary>
        /// Wrapped timer callback, kept so ExitInstance can release the same wrapper that was
        /// registered.
        /// </summary>
        private TimerCallback m_ParameterRefreshHandler;

        private System.Threading.Timer m_Timer;

        /// <summary>
        /// Only stores the type and creates the session map; subscriptions and the timer are set up
        /// in InitInstance.
        /// </summary>
        public UnitParameterFileHandler(string UnitType) : base(1000, 1000, true) {
            m_UnitType = UnitType;
            m_SessionVars = new Dictionary<string, UnitSessionState>();
        }

        protected override void InitInstance() {
            // With en-US, number formatting and parsing done on this thread use '.' as the decimal
            // separator whatever the machine settings are.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US", false);
            m_ProductKey = new ProductKey();
            m_ParameterFileNames = FactoryRegistry.GetObject("ParameterFileNames") as ParameterFileNames;
            // Each subscription uses the unit type as the event name, so this module only receives
            // events for its own type.
            Subscribe("Unit.Parameter.New", m_UnitType, new NamedEventHandler(OnNewUnit));
            Subscribe("Unit.Parameter.Delete", m_UnitType, new NamedEventHandler(OnDeleteUnit));
            Subscribe("Unit.Parameter.Request", m_UnitType, new NamedEventHandler(OnRequestParameter));
            Subscribe("Unit.Parameter.Set", m_UnitType, new NamedEventHandler(OnSetParameter));
            Subscribe("Unit.Parameter.File", m_UnitType, new NamedEventHandler(OnParameterFile));
            Subscribe("Unit.Parameter.Value", m_UnitType, new NamedEventHandler(OnParameterValue));
            Subscribe("Unit.Parameter.Error", m_UnitType, new NamedEventHandler(OnParameterError));
            Subscribe("Unit.Parameter.InvalidValue", m_UnitType, new NamedEventHandler(OnParameterInvalidValue));
            Subscribe("Unit.Parameter.File.Upload.Error", m_UnitType, new NamedEventHandler(OnParameterFileUploadError));
            Subscribe("Terminate", m_UnitType, new NamedEventHandler(OnTerminate));
            Subscribe("ProductKey", "List", new NamedEventHandler(OnProductKeyList));
            Subscribe("Parameter.Object", m_UnitType, new NamedEventHandler(OnParameterDefinition));
            // Change subscription: when another module subscribes to this type's Parameter.Object,
            // OnParameterDefinitionSubscriber hands it the current definition at once.
            SubscribeChange("Parameter.Object", m_UnitType, new NamedEventHandler(OnParameterDefinitionSubscriber));
            Subscribe("Unit.Parameter.ClearSession", m_UnitType, new NamedEventHandler(OnParameterSessionClear));
            m_ParameterRefreshHandler = WrapTimer(new TimerCallback(OnParameterRefreshHandler));
            // The timer is created stopped and then started with an immediate first tick and a 500
            // ms period.
            m_Timer = new System.Threading.Timer(m_ParameterRefreshHandler, null, Timeout.Infinite,
                                                 Timeout.Infinite);
            m_Timer.Change(0, 500);
            // Running the key handler once at start lets a key that is already registered load the
            // parameter file without waiting for a ProductKey/List event.
            OnProductKeyList(this, null);
        }

        protected override void ExitInstance() {
            // The callback wrapper is released and the timer disposed before the shared state is
            // cleared, so no tick runs against an emptied module.
            ReleaseTimer(m_ParameterRefreshHandler);
            m_ParameterRefreshHandler = null;
            if(m_Timer != null) {
                m_Timer.Dispose();
                m_Timer = null;
            }
            m_Parameter = null;
            m_SessionVars.Clear();
            m_ProductKey = null;
            base.ExitInstance();
        }

        protected override void Start() {
            base.Start();
        }

        //----------------------------------------------------------------------------
        // Helper methods
        private void LoadParameterFile() {
            string filename = string.Format("{0}.enc", m_ParameterFileNames.Lookup(m_ProductKey.ProductTypeID(m_UnitType)));
            if(File.Exists(filename)) {
                NamedEventArgs args = new NamedEventArgs("Destination", filename);
                Event("Unit.Parameter.File", m_UnitType).Raise(this, args);
            }
        }

        /// <summary>
        /// Points m_CurrentSession at the session for UnitId, or at null when the id is empty or
        /// unknown, so callers test for null after calling it.
        /// </summary>
        private void SetSession(string UnitId) {
            if(!string.IsNullOrEmpty(UnitId)) {
                if(!m_SessionVars.TryGetValue(UnitId, out m_CurrentSession)) {
                    m_CurrentSession = null;
                    return;
                }
            }
            else {
                m_CurrentSession = null;
            }
        }

        /// <summary>
        /// Builds the error args from the current session's type, id and network, or from the unit
        /// type alone when no session is set, and adds one extra named value when ValueName is
        /// given.
        /// </summary>
        private void ErrorEvent(string Event, string eventId, string ValueName, object value) {
            NamedEventArgs args;
            if(m_CurrentSession != null) {
                args = new NamedEventArgs("EventID", eventId, "UnitType", m_CurrentSession.Type, "UnitID", m_CurrentSession.UnitID, "Network",
                               m_CurrentSession.Network);
            }
            else {
                args = new NamedEventArgs("EventID", eventId, "UnitType", m_UnitType);
            }
            if(!string.IsNullOrEmpty(ValueName)) {
                args.Add(ValueName, value);
            }
            // Errors of kind "unit" go to the per-unit channel "Error.unit" named by the unit id;
            // every other kind goes to "Error" named by the kind.
            if(Event == XML_UNIT) {
                this.Event("Error.unit", m_CurrentSession.UnitID).Raise(this, args);
                return;
            }
            this.Event("Error", Event).Raise(this, args);
        }

        /// <summary>
        /// Works through SetQueue from the head. An item is dequeued only after it has been fully
        /// applied, so each catch block can dequeue the same args that failed. Before each item,
        /// the live value list is saved in oldValueList and replaced by a clone, so every change
        /// made while applying the item can be undone by restoring it. Any exception ends the loop,
        /// leaving later items queued until the next call.
        /// </summary>
        private void SetParameter() {
            NamedEventArgs args;
            string name;
            Dictionary<string, ParameterDataItem> oldValueList = null;
            try {
                while(m_CurrentSession.SetQueue.Count > 0) {
                    oldValueList = m_CurrentSession.ParmInfo.Values;
                    m_CurrentSession.ParmInfo.Values = m_CurrentSession.ParmInfo.CloneValues();
                    args = m_CurrentSession.SetQueue.Peek();
                    // Items without a name are simply dequeued at the end of the loop body.
                    name = args.Value("Name", "");
                    if(name != "") {
                        // Write rights are checked against the product key's access level; a
                        // refusal ends in the AccessDeniedException handler below.
                        if(!m_Parameter.GetAccessRights(name, m_ProductKey.Access).Write) {
                            throw new AccessDeniedException(name);
                        }
                        object defaultValue = null;
                        object data = args.Value("Data", defaultValue);
                        // An object[] writes consecutive array elements starting at ArrayIndex:
                        // index 2 with three values sets elements 2, 3 and 4. A single value goes
                        // to ArrayIndex itself, which defaults to 0.
                        int idx = args.Value("ArrayIndex", 0);
                        if(data != null) {
                            // The index map is cleared so that only the index set below for this
                            // parameter applies during SetValue.
                            m_CurrentSession.ParmInfo.Index.Clear();
                            IValue param = m_Parameter.Parameter.Attributes.Object(name);
                            if(data.GetType() == typeof(object[])) {
                                object[] values = data as object[];
                                for(int i = 0; i < values.Length; i++) {
                                    m_CurrentSession.ParmInfo.Index[param.Name] = idx + i;
                                    param.SetValue(values[i], m_CurrentSession.ParmInfo);
                                }
                            }
                            else {
                                m_CurrentSession.ParmInfo.Index[param.Name] = idx;
                                param.SetValue(data, m_CurrentSession.ParmInfo);
                            }
                            // The "init" update runs for the written parameter first. Then "write"
                            // runs for every other changed value that has a definition, and
                            // finally "write" runs for the parameter itself.
                            m_Parameter.Parameter.Update(XML_INIT, m_CurrentSession.ParmInfo, param);
                            Dictionary<string, ParameterDataItem>.Enumerator ch = m_CurrentSession.ParmInfo.Values.GetEnumerator();
                            while(ch.MoveNext()) {
                                if(!ch.Current.Value.Changed) continue;
                                if(ch.Current.Key == name) continue;
                                IValue depend = m_Parameter.Parameter.Attributes.Object(ch.Current.Key);
                                if(depend == null) continue;
                                m_Parameter.Parameter.Update(XML_WRITE, m_CurrentSession.ParmInfo, depend);
                            }
                            m_Parameter.Parameter.Update(XML_WRITE, m_CurrentSession.ParmInfo, param);
                            // For an enum display, the item keyed by the written value's text is
                            // looked up, falling back to the "default" item. A written 3 looks up
                            // the key "3", and that item's command value is evaluated for its side
                            // effects.
                            IValue paramDisplay = param.Attributes.Attribute(XML_DISPLAY);
                            if(paramDisplay != null && paramDisplay.Type == ObjType.ENUM) {
                                IValue displayItem;
                                if(paramDisplay
                                        .Attributes
                                        .Items
                                        .TryGetValue(data.ToString(),
                                                     out displayItem) ||
                                    paramDisplay.Attributes.Items.TryGetValue(XML_DEFAULT, out displayItem)) {
                                    IValue nextCommand = displayItem.Attributes.Attribute(XML_COMMAND_NAME);
                                    if(nextCommand != null) nextCommand.Object(XML_VALUE, m_CurrentSession.ParmInfo);
                                }
                            }
                            // Second pass: every changed value with a non-zero address is sent to
                            // the unit's network as SetValue and recorded for validation. Values
                            // at address 0 stay local, and Changed is cleared so the same value is
                            // not sent twice.
                            ch = m_CurrentSession.ParmInfo.Values.GetEnumerator();
                            Dictionary<string, NamedEventArgs> validateVariables = new Dictionary<string, NamedEventArgs>();
                            while(ch.MoveNext()) {
                                if(!ch.Current.Value.Changed) continue;
                                if(ch.Current.Value.Address == 0) continue;
                                IValue param_v = m_Parameter.Parameter.Attributes.Object(ch.Current.Key);
                                NamedEventArgs validateArgs = new NamedEventArgs("UnitID", m_CurrentSession.UnitID,
                                                           "Type", m_UnitType,
                                                           "Name", ch.Current.Key,
                                                           "Data", ch.Current.Value.Data,
                                                           "Address", ch.Current.Value.Address,
                                                           "FileRefType", param_v.Attributes.FileRef);
                                // StartRef is added only for file-reference parameters with a
                                // non-negative "startref". A negative value or any failure to
                                // evaluate it just leaves StartRef out.
                                if(param_v.Attributes.FileRef != 0) {
                                    try {
                                        int startref = Convert.ToInt32(param_v.Double("startref", m_CurrentSession.ParmInfo));
                                        if(startref < 0) throw new Exception(string.Format("startref=\"{0}\" out of range.", startref));
                                        validateArgs.Add("StartRef", startref);
                                    }
                                    catch {
                                    }
                                }
                                Event(string.Format("Network.{0}", m_CurrentSession.Network), "SetValue").Raise(this, validateArgs);
                                validateVariables[ch.Current.Key] = validateArgs;
                                ch.Current.Value.Changed = false;
                            }
                            // is there parameter for validation
                            if(validateVariables.Count > 0) {
                                m_CurrentSession.ParameterValidation.Enqueue(validateVariables);
                                m_CurrentSession.ParameterNames.Enqueue(args);
                            }
                            else {
                                args.Data["Ack"] = true;
                                SendAck(args, "");
                            }
                        }
                        else {
                            // A request with no Data is only logged, and it is still dequeued
                            // below.
                            Log("Error", string.Format("SetParameter: value expected {0}.", name));
                        }
                    }
                    // Reached only when the item was applied without an exception.
                    m_CurrentSession.SetQueue.Dequeue();
                }
            }
            catch(ParameterMissingException ex) {
                if(oldValueList != null) m_CurrentSession.ParmInfo.Values = oldValueList;
                args = new NamedEventArgs("Name", ex.Message, "UnitID", m_CurrentSession.UnitID);
                OnRequestParameter(this, args);
            }
            catch(ParameterAboveMaxException ex) {
                // The message shown to the user carries the parameter's "dname" display name when
                // the definition has one, and otherwise the raw name taken from the exception
                // message.
                IValue paramDef = m_Parameter.Parameter.Attributes.Object(ex.Message);
                IValue dname = paramDef != null ? paramDef.Attributes.Attribute(XML_DISPLAY_NAME) : null;
                string name1 = dname != null ? dname.String("", m_CurrentSession.ParmInfo) : ex.Message;
                // The failed item is dequeued and the saved list restored. The list is republished
                // so subscribers drop the rejected value, and the caller receives Ack=false with
                // an info key.
                args = m_CurrentSession.SetQueue.Dequeue();
                args.Data["Ack"] = false;
                m_CurrentSession.ParmInfo.Values = oldValueList;
                DistributeValueList();
                SendAck(args, "inf_value_above_max");
                ErrorEvent(XML_UNIT, "parameter_above_max", "Exception", new Exception(name1, ex));
                Log("Error", string.Format("SetParameter: parameter above max ({0}): {1}.", ex.Message, ex.Value));
            }
            catch(ParameterBelowMinException ex) {
                IValue paramDef = m_Parameter.Parameter.Attributes.Object(ex.Message);
                IValue dname = paramDef != null ? paramDef.Attributes.Attribute(XML_DISPLAY_NAME) : null;
                string name1 = dname != null ? dname.String("", m_CurrentSession.ParmInfo) : ex.Message;
                args = m_CurrentSession.SetQueue.Dequeue();
                args.Data["Ack"] = false;
                m_CurrentSession.ParmInfo.Values = oldValueList;
                DistributeValueList();
                SendAck(args, "inf_value_below_min");
                ErrorEvent(XML_UNIT, "parameter_below_min", "Exception", new Exception(name1, ex));
                Log("Error", string.Format("SetParameter: parameter below min ({0}): {1}.", ex.Message, ex.Value));
            }
            catch(ParameterOutOfRangeException ex) {
                // Unlike the max and min cases, no display name is built here, and the raw
                // parameter name is reported as ParameterName.
                m_Parameter.Parameter.Attributes.Object(ex.Message);
                args = m_CurrentSession.SetQueue.Dequeue();
                args.Data["Ack"] = false;
                m_CurrentSession.ParmInfo.Values = oldValueList;
                DistributeValueList();
                SendAck(args, "inf_value_out_of_range");
                ErrorEvent(XML_UNIT, "parameter_out_of_range", "ParameterName", ex.Message);
                Log("Error", string.Format("SetParameter: parameter out of range ({0}): {1}.", ex.Message, ex.Value));
            }
            catch(AccessDeniedException ex) {
                Log("Error", "SetParameter: access denied.", ex);
                args = m_CurrentSession.SetQueue.Dequeue();
                args.Data["Ack"] = false;
                m_CurrentSession.ParmInfo.Values = oldValueList;
                DistributeValueList();
                SendAck(args, "inf_access_denied");
                ErrorEvent(XML_UNIT, "parameter_access_denied", "Exception", ex);
            }
            catch(FormatException ex) {
                Log("Error", "SetParameter: unexpected exception", ex);
                if(oldValueList != null) m_CurrentSession.ParmInfo.Values = oldValueList;
                args = m_CurrentSession.SetQueue.Dequeue();
                m_CurrentSession.ParmInfo.Values = oldValueList;
                args.Data["Ack"] = false;
                DistributeValueList();
                SendAck(args, ex.Message);
                ErrorEvent(XML_UNIT, "parameter_invalid_value_error", "ParameterName", args.Value("Name", ""));
            }
            catch(Exception ex) {
                Log("Error", "SetParameter: unexpected exception", ex);
                if(oldValueList != null) m_CurrentSession.ParmInfo.Values = oldValueList;
                args = m_CurrentSession.SetQueue.Dequeue();
                m_CurrentSession.ParmInfo.Values = oldValueList;
                args.Data["Ack"] = false;
                DistributeValueList();
                SendAck(args, ex.Message);
                ErrorEvent(XML_UNIT, "parameter_set_failed", "ParameterName", args.Value("Name", ""));
            }
        }

        /// <summary>
        /// Publishes the session's values through CloneValues on Unit.Value.List for the unit id.
        /// It then clears DataChanged so the timer does not publish the same state again.
        /// </summary>
        private void DistributeValueList() {
            NamedEventArgs args = new NamedEventArgs("UnitID", m_CurrentSession.UnitID, "ValueList", m_CurrentSession.ParmInfo.CloneValues());
            Event("Unit.Value.List", m_CurrentSession.UnitID).Raise(this, args);
            m_CurrentSession.DataChanged = false;
        }

        /// <summary>
        /// Acknowledges only requests that carry an AckHandler. The reply reuses the request args,
        /// adding the current values, the network and Info, which is "" on success or an info key
        /// or exception message on failure.
        /// </summary>
        private void SendAck(NamedEventArgs args, object info) {
            object defaultValue = null;
            EventHandler eventHandler = args.Value("AckHandler", defaultValue) as EventHandler;
            if(eventHandler != null) {
                args.Data["ValueList"] = m_CurrentSession.ParmInfo.CloneValues();
                args.Data["Info"] = info;
                args.Data["Network"] = m_CurrentSession.Network;
                eventHandler(this, args);
            }
        }

        /// <summary>
        /// Matches an incoming value against the head of the pending queues. A map head means a
        /// write waiting for several replies. A null head means a single read, which is only
        /// accepted when its name matches the head request.
        /// </summary>
        private void ValidateParameter(string paramName, byte[] value) {
            if(m_CurrentSession.ParameterNames.Count > 0) {
                Dictionary<string, NamedEventArgs> validationDic = m_CurrentSession.ParameterValidation.Peek();
                if(validationDic != null) {
                    NamedEventArgs arg;
                    // Each reply removes its name. Only when the map is empty is the write
                    // complete: the list is published, both queues advance and the caller is
                    // acknowledged. For a write that sent A and B, the reply for A alone
                    // acknowledges nothing.
                    if(validationDic.TryGetValue(paramName, out arg)) {
                        validationDic.Remove(paramName);
                        if(validationDic.Count == 0) {
                            DistributeValueList();
                            m_CurrentSession.ParameterValidation.Dequeue();
                            NamedEventArgs args = m_CurrentSession.ParameterNames.Dequeue();
                            // The default of true keeps a false that OnParameterError set for a
                            // failed name of the same write, so the whole write is then reported
                            // as "inf_communication_error".
                            args.Data["Ack"] = args.Value("Ack", true);
                            SendAck(args, args.Value("Ack", true) ? "" : "inf_communication_error");
                            if(args.Value("Ack", true)) {
                                string name = arg.Value("Name", "");
                                object defaultValue = null;
                                object value1 = args.Value("Data", defaultValue);
                                // Value changes are logged except for names whose first
                                // dot-separated part is "initialize".
                                string[] tmp = name.Split('.');
                                if(tmp.Length <= 0 || tmp[0] != "initialize") {
                                    Log("info", string.Format("Unit {0}: Value changed {1} = {2}", m_CurrentSession.UnitID, name, value1));
                                }
                            }
                        }
                    }
                    else {
                        Log("warning", string.Format("Parameter not found: {0}", paramName));
                    }
                }
                else {
                    // Single read: on a name match, both queues advance and DataChanged is set, so
                    // the next timer tick publishes the new list.
                    NamedEventArgs args = m_CurrentSession.ParameterNames.Peek();
                    if(args.Value("Name", "") == paramName) {
                        m_CurrentSession.ParameterValidation.Dequeue();
                        m_CurrentSession.DataChanged = true;
                        m_CurrentSession.ParameterNames.Dequeue();
                        args.Data["Ack"] = args.Value("Ack", true);
                        SendAck(args, "");
                    }
                    else {
                        Log("warning", string.Format("Un-expected parameter received: {0}", paramName));
                    }
                }
            }
            else {
                Log("warning", string.Format("Un-known parameter received: {0}", paramName));
            }
        }

        /// <summary>
        /// Walks the init section depth-first. Every PM item with an "init" attribute has its init
        /// value evaluated and raised as Unit.Parameter.Set for the session's type, so initial
        /// values go through the normal set path. PMGROUP items are searched recursively, and all
        /// other types are ignored.
        /// </summary>
        private void InitUnit(IValue section) {
            if(section == null) return;
            foreach(IValue param in section.Attributes.Items.Values) {
                switch(param.Type) {
                    case ObjType.PM: {
                            IValue initCmd = param.Attributes.Attribute(XML_INIT);
                            if(initCmd != null) {
                                object value = initCmd.Object(XML_VALUE, m_CurrentSession.ParmInfo);
                                NamedEventArgs args = new NamedEventArgs("Name", param.Name, "Data", value, "UnitID", m_CurrentSession.UnitID);
                                EventBus.GetObject("Unit.Parameter.Set").Event(m_CurrentSession.Type).Raise(this, args);
                            }
                            break;
                        }
                    case ObjType.PMGROUP:
                        InitUnit(param);
                        break;
                }
            }
        }

        //----------------------------------------------------------------------------
        // Event handlers
        private void OnRequestParameter(object sender, NamedEventArgs baseValue) {
            object defaultValue = null;
            string paramName = baseValue.Value("Name", "");
            if(paramName != "") {
                try {
                    SetSession(baseValue.Value("UnitID", ""));
                    if(m_CurrentSession == null) return;
                    IValue param = m_Parameter.Parameter.Attributes.Object(paramName);
                    int address = param.Attributes.Address;
                    if(address != 0) {
                        // StartRef defaults to 1 and is taken from "startref" only for
                        // file-reference parameters, falling back to 1 if evaluating it fails.
                        int startRef = 1;
                        int fileRef = param.Attributes.FileRef;
                        if(fileRef != 0) {
                            try {
                                startRef = Convert.ToInt32(param.Double("startref", m_CurrentSession.ParmInfo));
                            }
                            catch {
                                startRef = 1;
                            }
                        }
                        // A value counts as already requested if its IsRequested flag was set, or,
                        // when no value exists yet, if a pending request has the same name. Such
                        // duplicates are skipped unless the caller supplied an AckHandler and is
                        // waiting for a reply.
                        bool isReq = false;
                        ParameterDataItem param1;
                        if(m_CurrentSession.ParmInfo.Values.TryGetValue(paramName, out param1)) {
                            isReq = param1.IsRequested;
                            param1.IsRequested = true;
                        }
                        else {
                            foreach(NamedEventArgs args1 in m_CurrentSession.ParameterNames) {
                                if(args1.Value("Name", "") != paramName) continue;
                                isReq = true;
                                break;
                            }
                        }
                        if(!isReq || baseValue.Value("AckHandler", defaultValue) != null) {
                            // Byte length is element size times element count: Size 2 and Len 4
                            // give 8.
                            int len = param.Attributes.Size * param.Attributes.Len;
                            NamedEventArgs args = new NamedEventArgs("UnitID", m_CurrentSession.UnitID,
                                               "Type", m_UnitType,
                                               "Address", address,
                                               "Name", paramName,
                                               "Len", len);
                            if(fileRef != 0) {
                                args.Add("FileRefType", fileRef);
                                args.Add("StartRef", startRef);
                            }
                            Event(string.Format("Network.{0}", m_CurrentSession.Network), "Request.Parameter.Value").Raise(this, args);
                            // A null validation entry marks this as a single read for
                            // ValidateParameter and OnParameterError.
                            m_CurrentSession.ParameterValidation.Enqueue(null);
                            m_CurrentSession.ParameterNames.Enqueue(baseValue);
                        }
                    }
                    else {
                        // static object
                        IValue initCmd = param.Attributes.Attribute(XML_INIT);
                        if(initCmd != null) {
                            try {
                                // Limits are lifted only while the init value is stored. Changed
                                // is then cleared, so a later SetParameter does not treat the
                                // computed value as a pending write.
                                m_CurrentSession.ParmInfo.IgnoreLimits = true;
                                param.SetValue(initCmd.Object(XML_VALUE, m_CurrentSession.ParmInfo), m_CurrentSession.ParmInfo);
                                m_CurrentSession.ParmInfo.IgnoreLimits = false;
                                ParameterDataItem param1;
                                if(m_CurrentSession.ParmInfo.Values.TryGetValue(paramName, out param1)) {
                                    param1.Changed = false;
                                }
                                baseValue.Data["Ack"] = true;
                                SendAck(baseValue, "");
                                DistributeValueList();
                            }
                            catch(ParameterMissingException ex) {
                                m_CurrentSession.ParmInfo.IgnoreLimits = false;
                                NamedEventArgs args = new NamedEventArgs("Name", ex.Message, "UnitID", m_CurrentSession.UnitID,
                                                   "AckHandler", baseValue.Value("AckHandler", defaultValue));
                                OnRequestParameter(this, args);
                            }
                        }
                        else {
                            NamedEventArgs args = new NamedEventArgs("UnitID", m_CurrentSession.UnitID, "Name", paramName);
                            Event("Unit.Parameter.Missing", m_UnitType).Raise(this, args);
                            baseValue.Data["Ack"] = false;
                            SendAck(baseValue, "inf_parm_no_value");
                            Log("parameter", string.Format("Parameter has no value: {0}", paramName));
                        }
                    }
                }
                catch(Exception ex) {
                    // Any failure leads to a negative acknowledgement carrying the exception
                    // message. IgnoreLimits is reset so a failed evaluation cannot leave limits
                    // off for later sets.
                    baseValue.Data["Ack"] = false;
                    SendAck(baseValue, ex.Message);
                    m_CurrentSession.ParmInfo.IgnoreLimits = false;
                    Log("parameter", string.Format("Failed to get definition for parameter: {0}", paramName), ex);
                }
            }
            else {
                baseValue.Data["Ack"] = false;
                SendAck(baseValue, "inf_parm_unknown");
                Log("parameter", string.Format("Failed to get parameter data: {0}", paramName));
            }
        }

        /// <summary>
        /// Requests for unknown units are dropped without an acknowledgement. A new item queues
        /// behind one still waiting for a missing value, which SetParameter retries first, and the
        /// list is published after each call.
        /// </summary>
        private void OnSetParameter(object sender, NamedEventArgs baseValue) {
            SetSession(baseValue.Value("UnitID", ""));
            if(m_CurrentSession != null) {
                m_CurrentSession.SetQueue.Enqueue(baseValue);
                SetParameter();
                DistributeValueList();
            }
        }

        /// <summary>
        /// Reads the key string registered for this unit type. The current session is cleared, so
        /// errors from here carry only the unit type. The definition is dropped when the previous
        /// key was invalid or its password differs. A valid new key then triggers a load only when
        /// no definition is held, so a reissued key with the same password keeps the loaded one.
        /// </summary>
        private void OnProductKeyList(object sender, NamedEventArgs baseValue) {
            ProductKeys productKeys = FactoryRegistry.GetObject("ProductKeys") as ProductKeys;
            string productKeyList = productKeys.Lookup(m_UnitType);
            SetSession("");
            if(!string.IsNullOrEmpty(productKeyList)) {
                ProductKey productKey = new ProductKey(productKeyList);
                if(!m_ProductKey.Valid || m_ProductKey.ProductPassword != productKey.ProductPassword) m_Parameter = null;
                m_ProductKey = productKey;
                if(!m_ProductKey.Valid) {
                    m_Parameter = null;
                    ErrorEvent("product.type", PRODUCT_KEY_INVALID, "ProductKey", productKeyList);
                    return;
                }
                if(m_Parameter == null) LoadParameterFile();
            }
            else {
                ErrorEvent("product.type", PRODUCT_KEY_MISSING, null, null);
            }
        }

        /// <summary>
        /// Loads a parameter file only while the key is valid, and publishes the result as
        /// Parameter.Object for this type. m_Parameter is assigned before the event is raised, so
        /// this module's own OnParameterDefinition sees the same object and skips its session
        /// reset.
        /// </summary>
        private void OnParameterFile(object sender, NamedEventArgs baseValue) {
            if(m_ProductKey.Valid) {
                string destination = baseValue.Value("Destination", null);
                if(!string.IsNullOrEmpty(destination)) {
                    try {
                        FactoryRegistry.GetObject("ParameterFile", false, m_UnitType, null);
                        m_Parameter = FactoryRegistry.GetObject("ParameterFile", true, m_UnitType, destination, m_ProductKey.Key) as IParameter;
                        NamedEventArgs args = new NamedEventArgs("Type", m_UnitType, "Parameter", m_Parameter);
                        Event("Parameter.Object", m_UnitType).Raise(this, args);
                        if(m_CurrentSession != null) DistributeValueList();
                    }
                    catch(Exception ex) {
                        m_Parameter = null;
                        ErrorEvent("product.type", PARAMETER_FILE_LOAD_FAILED, "Exception", ex);
                        Log("parameter", "Load of Parameter Definition File failed", ex);
                        // On a failed load, the file's attributes are reset so a read-only file
                        // can still be deleted. After deletion, LoadParameterFile finds no file
                        // and raises nothing until a new one is supplied.
                        try {
                            File.SetAttributes(destination, FileAttributes.Normal);
                            File.Delete(destination);
                        }
                        catch(Exception ex1) {
                            Log("Exception", "Deleting Parameter Definition File failed", ex1);
                            Log("Exception", "Deleting Parameter Definition File failed " + ex1.StackTrace.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles a value reply from the network. The raw bytes are stored as a new item with the
        /// definition's refresh period and the reported address. The "init" update then runs with
        /// limits lifted, so values read from the unit are accepted even out of range, and Changed
        /// is cleared so the value is not written back.
        /// </summary>
        private void OnParameterValue(object sender, NamedEventArgs baseValue) {
            bool copyApplication = baseValue.Value("CopyApplication", false);
            if(m_ProductKey.Valid) {
                SetSession(baseValue.Value("UnitID", ""));
                if(m_CurrentSession == null) return;
                string paramName = baseValue.Value("Name", null);
                try {
                    if(!string.IsNullOrEmpty(paramName)) {
                        object defaultValue = null;
                        byte[] value = baseValue.Value("Data", defaultValue) as byte[];
                        IValue param = m_Parameter.Parameter.Attributes.Object(paramName);
                        if(param != null && value != null) {
                            int address = baseValue.Value("Address", 0);
                            int refresh = param.Attributes.Refresh;
                            m_CurrentSession.ParmInfo.Values[paramName] = new ParameterDataItem(value, refresh, address);
                            try {
                                m_CurrentSession.ParmInfo.IgnoreLimits = true;
                                m_Parameter.Parameter.Update(XML_INIT, m_CurrentSession.ParmInfo, param);
                                ParameterDataItem value1;
                                if(m_CurrentSession.ParmInfo.Values.TryGetValue(paramName, out value1)) {
                                    value1.Changed = false;
                                }
                                m_CurrentSession.ParmInfo.IgnoreLimits = false;
                            }
                            catch(Exception) {
                                m_CurrentSession.ParmInfo.IgnoreLimits = false;
                            }
                            ValidateParameter(paramName, value);
                        }
                        else {
                            Log("parameter", string.Format("Parameter not found: {0}", paramName));
                        }
                    }
                    else {
                        // A missing name is not logged when the message is flagged as
                        // CopyApplication.
                        if(!copyApplication) Log("parameter", "Parameter name is null");
                    }
                }
                catch(Exception ex) {
                    Log("parameter", string.Format("Failed to set parameter: {0}", paramName), ex);
                }
                // Runs after every value reply, so a queued write waiting for this value is
                // retried.
                SetParameter();
            }
        }

        private void OnParameterSessionClear(object sender, NamedEventArgs baseValue) {
            SetSession(baseValue.Value("UnitID", ""));
            // Removes every value of the session, including the static unit-info entries added by
            // OnNewUnit.
            if(m_CurrentSession != null && m_CurrentSession.ParmInfo != null && m_CurrentSession.ParmInfo.Values != null) {
                m_CurrentSession.ParmInfo.Values.Clear();
            }
        }

        private void OnParameterInvalidValue(object sender, NamedEventArgs baseValue) {
            SetSession(baseValue.Value("UnitID", ""));
            if(m_CurrentSession == null) return;
            // The head request gets a negative acknowledgement but is not dequeued here; only a
            // later value or error reply advances the queues.
            NamedEventArgs args = m_CurrentSession.ParameterNames.Peek();
            args.Data["Ack"] = false;
            SendAck(args, "inf_parameter_rejected");
            ErrorEvent(XML_UNIT, "parameter_invalid_value_error", "ParameterName", baseValue.Value("Name", ""));
        }

        /// <summary>
        /// A failed network read or write. The item's request and refresh flags are reset, so a
        /// later request or timeout can ask for it again.
        /// </summary>
        private void OnParameterError(object sender, NamedEventArgs baseValue) {
            SetSession(baseValue.Value("UnitID", ""));
            if(m_CurrentSession == null) return;
            if(m_CurrentSession.ParameterNames.Count > 0) {
                string paramName = baseValue.Value("Name", null);
                ParameterDataItem value;
                if(m_CurrentSession.ParmInfo.Values.TryGetValue(paramName, out value)) {
                    value.IsRequested = false;
                    value.IsRefreshDisabled = false;
                }
                Dictionary<string, NamedEventArgs> validationDic = m_CurrentSession.ParameterValidation.Peek();
                // For a write, the failed name is removed and the whole write is marked failed.
                // The caller is acknowledged once, when the last pending name has been answered.
                if(validationDic != null) {
                    validationDic.Remove(paramName);
                    m_CurrentSession.ParameterNames.Peek().Data["Ack"] = false;
                    if(validationDic.Count == 0) {
                        m_CurrentSession.ParameterValidation.Dequeue();
                        NamedEventArgs args = m_CurrentSession.ParameterNames.Dequeue();
                        args.Data["Ack"] = false;
                        SendAck(args, "inf_communication_error");
                    }
                }
                else {
                    // For a single read, the queues advance only when the error names the head
                    // request.
                    NamedEventArgs args = m_CurrentSession.ParameterNames.Peek();
                    if(args.Value("Name", "") == paramName) {
                        m_CurrentSession.ParameterValidation.Dequeue();
                        m_CurrentSession.ParameterNames.Dequeue();
                        args.Data["Ack"] = false;
                        SendAck(args, "inf_communication_error");
                    }
                    else {
                        Log("warning", string.Format("Un-expected parameter received: {0}", paramName));
                    }
                }
                // The unit error is raised and queued writes are resumed whichever branch was
                // taken.
                ErrorEvent(XML_UNIT, "parameter_set_error", "ParameterName", paramName);
                SetParameter();
            }
        }

        private void OnParameterFileUploadError(object sender, NamedEventArgs baseValue) {
        }

        /// <summary>
        /// A new definition received from any source. For each session, every non-static value is
        /// removed, keeping the unit info from OnNewUnit. The init section is then re-run and the
        /// list republished. Finally the definition is forwarded as Unit.Parameter.Object.
        /// </summary>
        private void OnParameterDefinition(object sender, NamedEventArgs baseValue) {
            object defaultValue = null;
            IParameter param = baseValue.Value("Parameter", defaultValue) as IParameter;
            if(param != null && param != m_Parameter) {
                m_Parameter = param;
                foreach(string theCurrentUnit in m_SessionVars.Keys) {
                    SetSession(theCurrentUnit);
                    // Keys are collected first and removed afterwards, because removing entries
                    // from a Dictionary while enumerating it throws.
                    StringCollection deleteList = new StringCollection();
                    Dictionary<string, ParameterDataItem>.Enumerator pdEnumerator = m_CurrentSession.ParmInfo.Values.GetEnumerator();
                    while(pdEnumerator.MoveNext()) {
                        KeyValuePair<string, ParameterDataItem> current = pdEnumerator.Current;
                        if(current.Value.IsStatic) continue;
                        deleteList.Add(pdEnumerator.Current.Key);
                    }
                    foreach(string deleteKey in deleteList) {
                        m_CurrentSession.ParmInfo.Values.Remove(deleteKey);
                    }
                    InitUnit(m_Parameter.GetInitSection());
                    DistributeValueList();
                }
                Event("Unit.Parameter.Object", m_UnitType).Raise(this, baseValue);
            }
        }

        /// <summary>
        /// When a subscriber is added to a unit's Unit.Value.List, it receives that unit's current
        /// values at once. EventName is the unit id the subscription was made on.
        /// </summary>
        private void OnValueListSubscriber(object sender, NamedEventArgs baseValue) {
            if(baseValue.Value("Added", false) && m_Parameter != null) {
                SetSession(baseValue.Value("EventName", ""));
                if(m_CurrentSession != null) {
                    object defaultValue = null;
                    EventHandler eventHandler = baseValue.Value("Handler", defaultValue) as EventHandler;
                    if(eventHandler != null) {
                        NamedEventArgs args = new NamedEventArgs("UnitID", m_CurrentSession.UnitID, "ValueList", m_CurrentSession.ParmInfo.Values);
                        eventHandler(this, args);
                    }
                }
            }
        }

        /// <summary>
        /// Gives a newly added Parameter.Object subscriber the current definition, provided one is
        /// loaded.
        /// </summary>
        private void OnParameterDefinitionSubscriber(object sender, NamedEventArgs baseValue) {
            if(baseValue.Value("Added", false) && m_Parameter != null) {
                object defaultValue = null;
                EventHandler eventHandler = baseValue.Value("Handler", defaultValue) as EventHandler;
                if(eventHandler != null) {
                    NamedEventArgs args = new NamedEventArgs("Type", m_UnitType, "Parameter", m_Parameter);
                    eventHandler(this, args);
                }
            }
        }

        private void OnTerminate(object sender, NamedEventArgs baseValue) {
            Stop();
        }

        /// <summary>
        /// Runs every 500 ms for every session. Changed data is published. Otherwise each item that
        /// is not requested and has timed out is flagged with IsRefreshDisabled and reported in one
        /// Unit.Value.Timeout event. The flag stops the same item being reported on every tick
        /// until OnParameterError clears it.
        /// </summary>
        private void OnParameterRefreshHandler(object state) {
            foreach(UnitSessionState session in m_SessionVars.Values) {
                m_CurrentSession = session;
                if(m_CurrentSession.DataChanged) {
                    DistributeValueList();
                }
                else {
                    bool refresh = false;
                    foreach(string key in m_CurrentSession.ParmInfo.Values.Keys) {
                        ParameterDataItem item = m_CurrentSession.ParmInfo.Values[key];
                        // Because & binds tighter than &&, IsTimeOut is only evaluated for items
                        // that are not already requested.
                        if(!item.IsRequested && item.IsTimeOut() & !item.IsRefreshDisabled) {
                            refresh = true;
                            item.IsRefreshDisabled = true;
                        }
                    }
                    if(refresh) {
                        NamedEventArgs args = new NamedEventArgs("UnitID", m_CurrentSession.UnitID, "ValueList", m_CurrentSession.ParmInfo.Values);
                        Event("Unit.Value.Timeout", m_CurrentSession.UnitID).Raise(this, args);
                    }
                }
            }
        }

        /// <summary>
        /// Repeating New for an existing unit id first removes the old session and its
        /// subscription, so the new session replaces it.
        /// </summary>
        private void OnNewUnit(object sender, NamedEventArgs baseValue) {
            string unitId = baseValue.Value("UnitID", "");
            string network = baseValue.Value("Network", "");
            string unitType = baseValue.Value("Type", "");
            object defaultValue = null;
            StringDictionary unitInfo = baseValue.Value("Info", defaultValue) as StringDictionary;
            OnDeleteUnit(sender, baseValue);
            // Create the new session
            m_CurrentSession = new UnitSessionState(unitId, unitType, network);
            // Copy the unit info to the param info value list
            System.Collections.IEnumerator infoEnumerator = unitInfo.GetEnumerator();
            ParameterDataType dt = new ParameterDataType("S");
            while(infoEnumerator.MoveNext()) {
                DictionaryEntry current = (DictionaryEntry)infoEnumerator.Current;
                string s = current.Value as string;
                ParameterDataItem value = new ParameterDataItem(new byte[(s.Length + 1)*2], 0, 0);
                dt.SetObject(current.Value, value, 0, s.Length + 1);
                value.IsStatic = true;
                m_CurrentSession.ParmInfo.Values[current.Key.ToString()] = value;
            }
            // Timeouts, set requests, access checks and copy requests raised while evaluating this
            // session's definition come back to this module through these handlers.
            m_CurrentSession.ParmInfo.AddParameterTimeoutHandler(OnParameterTimeout);
            m_CurrentSession.ParmInfo.AddSetValueHandler(OnParameterSetValue);
            m_CurrentSession.ParmInfo.AddAccessHandler(OnHasAccess);
            m_CurrentSession.ParmInfo.AddCopyApplicationHandler(OnCopyApplication);
            m_SessionVars.Add(unitId, m_CurrentSession);
            // The returned subscription is kept so OnDeleteUnit can remove it with the session.
            m_CurrentSession.SubscribeChangeUnitValueList = SubscribeChange("Unit.Value.List", m_CurrentSession.UnitID, OnValueListSubscriber);
            // Without a loaded definition, no init values are set at creation time.
            if(m_Parameter != null) {
                InitUnit(m_Parameter.GetInitSection());
            }
        }

        /// <summary>
        /// Removes the session and its Unit.Value.List change subscription; an unknown id is
        /// ignored.
        /// </summary>
        private void OnDeleteUnit(object sender, NamedEventArgs baseValue) {
            string unitId = baseValue.Value("UnitID", "");
            if(m_SessionVars.TryGetValue(unitId, out m_CurrentSession)) {
                SetSession(unitId);
                if(m_CurrentSession != null) {
                    m_SessionVars.Remove(unitId);
                    UnSubscribe(m_CurrentSession.SubscribeChangeUnitValueList);
                }
            }
        }

        /// <summary>
        /// Expects m_CurrentSession to be the session whose ParmInfo raised the timeout, and
        /// re-requests the named value for it.
        /// </summary>
        private void OnParameterTimeout(object sender, ParameterTimeoutEventArgs baseValue) {
            NamedEventArgs args = new NamedEventArgs("Name", baseValue.Name, "UnitID", m_CurrentSession.UnitID);
            OnRequestParameter(this, args);
        }

        /// <summary>
        /// Sets requested during definition evaluation are raised as Unit.Parameter.Set events
        /// rather than applied directly, so they queue behind the write in progress.
        /// </summary>
        private void OnParameterSetValue(object sender, ParameterSetValueEventArgs baseValue) {
            NamedEventArgs args = new NamedEventArgs("Name", baseValue.ParameterName, "UnitID", m_CurrentSession.UnitID, "Data", baseValue.ParameterValue);
            Event("Unit.Parameter.Set", m_UnitType).Raise(this, args);
        }

        private void OnCopyApplication(object sender, CopyApplicationEventArgs baseValue) {
            NamedEventArgs args = new NamedEventArgs("Source", baseValue.SourceName, "Destination", baseValue.DestinationName);
            Event("Unit.Application.Copy", "CopyApplication").Raise(this, args);
        }

        /// <summary>
        /// Passes when any right the caller asks for is also granted to the product key for that
        /// parameter; otherwise it throws AccessDeniedException. Asking for Read and Plot while
        /// only Plot is granted passes.
        /// </summary>
        private void OnHasAccess(object sender, ParameterAccessEventArgs baseValue) {
            Access af = m_Parameter.GetAccessRights(baseValue.ParameterName, m_ProductKey.Access);
            Access res = new Access(baseValue.ParameterAccess);
            if(af.Read && res.Read || (af.Write && res.Write || (af.Configure && res.Configure || (af.Display && res.Display || (af.Log && res.Log || af.Plot && res.Plot)))))
                return;
            throw new AccessDeniedException(baseValue.ParameterName);
        }
    }
}
