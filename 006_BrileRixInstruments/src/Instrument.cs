/*
 * Defines the abstract base for monitored instruments: a state machine over seven named states,
 * configured values, keywords, thresholds and change listeners, plus an optional indexed mode. In
 * indexed mode, a container instrument keeps member instruments in a map keyed by each member's
 * combined index string. Most configuration calls on the container (keywords, locks, listeners,
 * thresholds, change source, initial value, freeze) are repeated on every existing member, and
 * CreateInstrumentMember copies the same settings onto members made later. A state change builds a
 * ChangeRecord under the instance lock only when some listener is active. The record captures the
 * old state, the old alarm text and an XML snapshot, may chain further records, and is notified
 * after the lock is released. Instrument types are cached per runtime type in a static map that is
 * guarded by a lock on typeof(Instrument).
 */
namespace BrileRix.Instruments
{
    using BrileRix.Xmlaccess;
    using System;
    using BrileRix.Logging;
    using BrileRix.Framework.Lang;
    using BrileRix.Framework.Util;
    using System.Threading;
    using BrileRix.Xmlaccess.Xml;
    using BrileRix.Xmlaccess.Intrinsics;
    using System.Xml;
    using System.Text;
    using BrileRix.Util.Semaphore;
    using BrileRix.Util.Text;
    
    
/// <summary>
/// Subclasses supply the value handling through the abstract members below; everything else (state
/// transitions, member bookkeeping, listener fan-out) is implemented here in terms of them.
/// </summary>
public abstract class Instrument {
        
        private const string CLASS_LOCAL = "Instrument";
        
        /// <summary>
        /// Each STATE_ code is also the index of its name in StandardStates, so GetState and
        /// GetStateCode translate between the two by array position; the constants and the array
        /// order must stay aligned.
        /// </summary>
        public const int STATE_UR = 0;
        
        public const int STATE_DISABLED = 1;
        
        public const int STATE_NONEXISTENT = 2;
        
        public const int STATE_INVALID = 3;
        
        public const int STATE_RESET = 4;
        
        public const int STATE_FROZEN = 5;
        
        public const int STATE_NORMAL = 6;
        
        /// <summary>
        /// The change type decides which listener set a ChangeRecord picks up in SetType: value
        /// listeners for CHANGE_VALUE and state listeners for CHANGE_STATE. CROSSING_THRESHOLD
        /// records get their listeners assigned explicitly in ValueWasSet.
        /// </summary>
        protected internal const int CHANGE_VALUE = 1;
        
        protected internal const int CHANGE_STATE = 2;
        
        protected internal const int CROSSING_THRESHOLD = 3;
        
        /// <summary>
        /// CheckAllAlarms returns this value whenever the current state does not allow alarm
        /// checking. ChangeRecord compares the saved alarm text with a fresh CheckAllAlarms result
        /// to detect alarm changes.
        /// </summary>
        public const string NoAlarms = "";
        
        private static readonly string CLASS_NAME;
        
        private static TextManager Errors;
        
        private static readonly string[] StandardStates;
        
        private static readonly string[] InitialStates;
        
        private static readonly InstrumentValue[] ValueDefs;
        
        private static readonly InstrumentMethod[] MethodDefs;
        
        private string M_name;
        
        private string M_description;

        /// <summary>
        /// Maps a runtime Type to its registered InstrumentType; every read and write takes the
        /// lock on typeof(Instrument).
        /// </summary>
        internal static IJMap InstrumentTypeMap;
        
        private InstrumentType M_type;
        
        /// <summary>
        /// Raw stored state. _setState never stores STATE_RESET (it stores NORMAL instead), so
        /// always read it through _getState, which can derive RESET from the values.
        /// </summary>
        private int M_state;
        
        /// <summary>
        /// Starts true, is cleared by Reset and is set again by ValueWasSet, so it records whether
        /// any value arrived since the last reset.
        /// </summary>
        private bool M_valueChangeAfterReset = true;
        
        private XmlNode M_node;
        
        private ChangeNotification.SourceID M_source;
        
        /// <summary>
        /// Holds the accepted frozen value; GetFrozenValue only exposes it while the state is
        /// FROZEN.
        /// </summary>
        protected internal string M_frozen;
        
        /// <summary>
        /// Consulted only while the state is UR (by SetInitialState() and the NORMAL-from-UR branch
        /// of SetStateInternal); SetStateInternal clears it as soon as the state leaves UR.
        /// </summary>
        private Instrument M_parent;
        
        private IJSet M_stateChangeListeners;
        
        private IJSet M_valueChangeListeners;
        
        /// <summary>
        /// Keyed by threshold set QName; each value is a set of listeners for that set only.
        /// </summary>
        private IJMap M_thresholdCrossingListeners;
        
        protected internal static Logger M_instrumentLogger;
        
        private IJSet M_keywords;
        
        private string M_initialValue;
        
        /// <summary>
        /// True when the first index set given to the indexed constructor carries no index values;
        /// a master never reports RESET from _getState.
        /// </summary>
        private bool M_isMaster;
        
        /// <summary>
        /// A non-null value is what makes IsAnIndexedInstrument true, on containers and members
        /// alike.
        /// </summary>
        private InstrumentIndices M_indices;
        
        /// <summary>
        /// Combined index string to member Instrument, created lazily; Put calls go through
        /// AddMember under M_memberAccessLock.
        /// </summary>
        private JTreeMap M_instInstances;
        
        private DocumentInstance M_documentInstance;
        
        /// <summary>
        /// Threshold definitions keyed by set QName; ValueWasSet evaluates each set against the new
        /// value.
        /// </summary>
        private JTreeMap M_thresholdSet;
        
        private string M_uri;
        
        private InstrumentElement.IndexedInstDocument M_docHandle;
        
        private object M_memberAccessLock = new object();
        
        /// <summary>
        /// When set, it is incremented once for each member that CreateInstrumentMember builds.
        /// </summary>
        private Counter M_memberCounter = null;
        
        /// <summary>
        /// True when the container was given only index names and no values, so its members appear
        /// only on demand through FindInstrument.
        /// </summary>
        private bool M_isDynamic = false;
        
        /// <summary>
        /// Kept sorted with MutexManager.MutexComparator.Sorter after every change; null means no
        /// locks.
        /// </summary>
        private IJList M_locks = null;
        
        /// <summary>
        /// Text callbacks are created lazily under lock(this) and then reused for the life of the
        /// instrument.
        /// </summary>
        private TextCallback StateCallback;
        
        private TextCallback AlarmStateCallback;
        
        private TextCallback KeywordsCallback;

        private TextCallback InitialValueCallback;

        /// <summary>
        /// _getState calls GetValues().IsReset() for non-master instruments. DoReset runs inside
        /// SetStateInternal. A false result from SetFrozenValue makes the instrument DISABLED, a
        /// false result from DoSetInitialValue rejects the initial value, and DoCheckAllAlarms is
        /// only called in FROZEN and NORMAL.
        /// </summary>
        public abstract InstrumentValues GetValues();
        
        protected internal abstract void SetValues(InstrumentValues values);
        
        protected internal abstract bool DoReset(ChangeRecord ctx);
        
        protected internal abstract bool SetFrozenValue(string value);
        
        protected internal abstract bool SetFrozenValue(InstrumentIndices indices, string value);
        
        protected internal abstract bool DoSetInitialValue(string value);
        
        protected internal abstract string DoCheckAllAlarms();
        
        /// <summary>
        /// Builds a plain instrument or a member under a parent. An indexed parent passes on a copy
        /// of its indices. If that parent already has members, each one is rebuilt for this
        /// instrument, since ReCreateIt keeps every member when no index set is given.
        /// </summary>
        public Instrument(string name, string description, Instrument parent) {
            M_name = name;
            M_description = description;
            _setState(STATE_UR);
            M_parent = parent;
            if ((parent != null)) {
                M_keywords = ((parent.M_keywords == null) ? null : new JTreeSet(parent.M_keywords));
                if (parent.IsAnIndexedInstrument()) {
                    M_indices = new InstrumentIndices(parent.M_indices);
                    if (parent.HasMemberInstances()) {
                        ReCreateMemberInstruments(parent.GetMemberInstances(), null);
                    }
                }
            }
        }
        
        public Instrument(string name, string description, Instrument parent, string[] indexNames) : 
                this(name, description, parent, new InstrumentIndices(indexNames)) {
        }
        
        public Instrument(string name, string description, Instrument parent, InstrumentIndices indices) : 
                this(name, description, parent, new InstrumentIndices[] {
                            indices}) {
        }
        
        /// <summary>
        /// Builds an indexed instrument from one or more index sets. The first set decides master
        /// or value-bearing mode. Members are either rebuilt from an indexed parent's members or
        /// created from the given sets.
        /// </summary>
        public Instrument(string name, string description, Instrument parent, InstrumentIndices[] indexValueSet) {
            M_name = name;
            M_description = description;
            _setState(STATE_UR);
            M_parent = parent;
            // Example: a first set with names but an empty value map marks this instance as
            // master, and CreateInitialMember will then make it dynamic instead of creating
            // members.
            if (((indexValueSet.Length >= 1) 
                        && (indexValueSet[0].GetIndexValueMap().Size() == 0))) {
                M_isMaster = true;
            }
            bool createInitial = false;
            if ((parent != null)) {
                M_keywords = ((parent.M_keywords == null) ? null : new JTreeSet(parent.M_keywords));
                if (parent.IsAnIndexedInstrument()) {
                    M_indices = new InstrumentIndices(parent.M_indices);
                    if (parent.HasMemberInstances()) {
                        ReCreateMemberInstruments(parent.GetMemberInstances(), indexValueSet);
                    }
                    else {
                        createInitial = true;
                    }
                }
                else {
                    // A parent given to this constructor must itself be indexed; a non-indexed
                    // parent is rejected with the "error-create" text.
                    throw new SystemException(Errors.GetText("error-create", name, M_parent.GetName()));
                }
            }
            else {
                createInitial = true;
            }
            if (createInitial)
            {
		// Reached with no parent, or with an indexed parent that has no members yet; at least one
		// index set is then required.
		if (indexValueSet != null && indexValueSet.Length > 0)
		    CreateInitialMember(indexValueSet);
		else
                    throw new SystemException(Errors.GetText("req-index-value"));

            }
        }
        
        public virtual bool IsDynamic() {
            return M_isDynamic;
        }
        
        /// <summary>
        /// For sets that carry values, this keeps only the index names on the container and creates
        /// one member per distinct combined key, skipping keys that already exist (for example ones
        /// rebuilt from a parent). A first set without values instead marks the container dynamic.
        /// </summary>
        private void CreateInitialMember(InstrumentIndices[] indexValueSet) {
            if ((indexValueSet != null && indexValueSet.Length > 0)) {
                 InstrumentIndices master= indexValueSet[0];
                M_indices = new InstrumentIndices(master, false);
                if ((master.GetIndexValueMap().Size() > 0)) {
                    // The container's own indices are replaced by a names-only InstrumentIndices,
                    // so the concrete values live only on the members.
                    M_indices = new InstrumentIndices(indexValueSet[0].GetIndexNames());
                    M_isDynamic = false;
                    for (int i = 0; (i < indexValueSet.Length); i++) {
                        string ind = indexValueSet[i].GetCombinedIndexValues();
                        if (!IsAMember(ind)) {
                            Instrument inst = this.GetInstrumentType().CreateInstrument(GetName(), GetDescription(), null);
                            inst.SetIndices(indexValueSet[i]);
                            AddMember(indexValueSet[i].GetCombinedIndexValues(), inst);
                            inst.M_keywords = Getmkeywords();
                        }
                    }
                }
                else {
                    M_isDynamic = true;
                }
            }
        }
        
        /// <summary>
        /// Rebuilds members from a parent instrument's member map. Each kept parent member becomes
        /// the parent of the new member, with its indices copied and its combined key reused.
        /// CreateInitialMember then adds any defined key still missing.
        /// </summary>
        private void ReCreateMemberInstruments(IJMap parents, InstrumentIndices[] indexValueSet) {
            IJIterator i = parents.Values().Iterator();
            while (i.HasNext()) {
                Instrument parent = ((Instrument)(i.Next()));
                if (ReCreateIt(parent.GetIndices(), indexValueSet)) {
                    InstrumentIndices ind = new InstrumentIndices(parent.GetIndices(), true);
                    Instrument inst = this.GetInstrumentType().CreateInstrument(GetName(), GetDescription(), parent);
                    inst.SetIndices(ind);
                    AddMember(ind.GetCombinedIndexValues(), inst);
                    inst.M_keywords = Getmkeywords();
                }
            }
            CreateInitialMember(indexValueSet);
        }
        
        /// <summary>
        /// Decides whether a parent member is carried over. With no defined sets, or a master first
        /// set without values, every member is kept. Otherwise a member is kept only if its
        /// combined key is among the defined sets. Example: defined keys a and b, parent members a
        /// and c, so a is rebuilt, c is dropped, and CreateInitialMember later adds b.
        /// </summary>
        private bool ReCreateIt(InstrumentIndices existingIndices, InstrumentIndices[] definedIndexValueSet) {
            bool r = true;
            if ((definedIndexValueSet != null && definedIndexValueSet.Length > 0)) {
                  InstrumentIndices master= definedIndexValueSet[0];
                if ((master.GetIndexValueMap().Size() > 0)) {
                    bool deleteMe = false;
                    for (int i = 0; (i < definedIndexValueSet.Length); i++) {
                        string ind = definedIndexValueSet[i].GetCombinedIndexValues();
                        if (ind.Equals(existingIndices.GetCombinedIndexValues())) {
                            deleteMe = true;
                            break;
                        }
                    }
                    r = deleteMe;
                }
            }
            return r;
        }
        
        /// <summary>
        /// The map is created before the lock is taken; only the Put itself runs under
        /// M_memberAccessLock.
        /// </summary>
        private void AddMember(string combinedKey, Instrument newMember) {
            if ((M_instInstances == null)) {
                M_instInstances = new JTreeMap();
            }
            lock (M_memberAccessLock) {
                M_instInstances.Put(combinedKey, newMember);
            }
        }
        
        /// <summary>
        /// Adds one lock, re-sorts the list, and passes the same lock down to each existing member
        /// so members keep the same sorted lock set.
        /// </summary>
        public virtual void SetLock(BrileRix.Util.Semaphore.Semaphore curLock) {
            if ((M_locks == null)) {
                M_locks = new JArrayList();
            }
            M_locks.Add(curLock);
            JCollections.Sort(M_locks, MutexManager.MutexComparator.Sorter);
            if ((this.IsAnIndexedInstrument() && this.HasMemberInstances())) {
                IJIterator it = this.GetMemberInstances().Values().Iterator();
                while (it.HasNext()) {
                    Instrument curInst = ((Instrument)(it.Next()));
                    curInst.SetLock(curLock);
                }
            }
        }
        
        /// <summary>
        /// Replaces the whole lock list with a sorted copy; a null or empty input leaves the
        /// instrument with no locks (null).
        /// </summary>
        protected internal virtual void SetLock(IJList lockList) {
            if (((lockList != null) && (lockList.Size() > 0))) {
                M_locks = new JArrayList(lockList);
                JCollections.Sort(M_locks, MutexManager.MutexComparator.Sorter);
            }
            else {
                M_locks = null;
            }
        }
        
        public virtual IJList GetLock() {
            return M_locks;
        }
        
        private bool IsAMember(string combinedKey) {
            if ((M_instInstances == null)) {
                return false;
            }
            else {
                return (M_instInstances.Get(combinedKey) != null);
            }
        }
        
        public virtual  bool IsMaster()
        {
            return M_isMaster;
        }

        public virtual  bool IsAnIndexedInstrument()
        {
            return (M_indices != null);
        }

        public virtual  bool IsThereValueChangeAfterReset()
        {
            return IsThereValueChangeAfterReset(true);
        }

        /// <summary>
        /// On a container with members (top true), reports true as soon as any member has seen a
        /// value since its reset. Members are asked with top false so they answer from their own
        /// flag. Everywhere else the own flag is returned.
        /// </summary>
        public virtual  bool IsThereValueChangeAfterReset(bool top)
        {
            bool r;
            if (((top && IsAnIndexedInstrument())
                        && HasMemberInstances()))
            {
                r = false;
                IJIterator it = GetMemberInstances().Values().Iterator();
                while (it.HasNext())
                {
                    Instrument curInst = ((Instrument)(it.Next()));
                    if (curInst.IsThereValueChangeAfterReset(false))
                    {
                        r = true;
                        break;
                    }
                }
            }
            else
            {
                r = M_valueChangeAfterReset;
            }

            return r;
        }

        /// <summary>
        /// True only for an indexed instrument whose member map exists and holds at least one
        /// entry.
        /// </summary>
        public virtual  bool HasMemberInstances()
        {
            return (M_indices != null && M_instInstances != null && M_instInstances.Size() > 0);
        }

        /// <summary>
        /// Returns a Clone of the member map taken under both locks, or a new empty map. The many
        /// loops over members therefore iterate a snapshot rather than the live map.
        /// </summary>
        public virtual  IJMap GetMemberInstances()
        {
            JTreeMap r;
            lock (this)
            {
                if (M_instInstances != null)
                {
                    lock (M_memberAccessLock) { r = ((JTreeMap)(M_instInstances.Clone())); }
                }
                else
                {
                    r = new JTreeMap();
                }
            }

            return r;
        }

        public virtual  void SetURI(string uri)
        {
            M_uri = uri;
        }

        public virtual  string GetURI()
        {
            return M_uri;
        }

        public virtual  void SetDocHandle(InstrumentElement.IndexedInstDocument docHandle)
        {
            M_docHandle = docHandle;
        }

        public virtual  void SetMemberCounter(Counter cnt)
        {
            M_memberCounter = cnt;
        }

        public virtual  Instrument FindInstrument(InstrumentIndices curIndices)
        {
            Instrument r;
            lock (this)
            {
                r = FindInstrument(curIndices, true);
            }

            return r;
        }

        /// <summary>
        /// Looks a member up by its combined index string under lock(this). When createOne is true
        /// a missing member is built on demand, which is how dynamic containers gain members. Null
        /// indices throw; a missing member with createOne false returns null.
        /// </summary>
        public virtual  Instrument FindInstrument(InstrumentIndices curIndices, bool createOne)
        {
            Instrument r;
            lock (this)
            {
                if (curIndices == null)
                {
                    throw new SystemException(Errors.GetText("null-indices"));
                }

                if (M_instInstances == null)
                {
                    M_instInstances = new JTreeMap();
                }

                r = ((Instrument)(M_instInstances.Get(curIndices.GetCombinedIndexValues())));
                if (((r == null) && createOne))
                {
                    r = CreateInstrumentMember(curIndices);
                }
            }

            return r;
        }

        /// <summary>
        /// Builds a member for the given indices and copies onto it everything the container
        /// already carries: locks, initial value, XML element, keywords, all three kinds of
        /// listeners, thresholds and the change source. It is then counted.
        /// </summary>
        protected internal virtual  Instrument CreateInstrumentMember(InstrumentIndices curIndices)
        {
            Instrument inst= this.GetInstrumentType().CreateInstrument(GetName(), GetDescription());
            // The container itself is moved to NORMAL directly, without a change record, once it
            // holds a created member.
            _setState(STATE_NORMAL);
            inst.SetIndices(curIndices);
            // SetLock(IJList) copies and sorts the container's list, or leaves the member lockless
            // when the container has none.
            inst.SetLock(this.GetLock());
            AddMember(curIndices.GetCombinedIndexValues(), inst);
            SetConfigurableValue(inst);
            // The XML element for the member is only created when a document instance was set; a
            // DOMException is rethrown as a SystemException with the member name.
            if ((M_documentInstance != null))
            {
                try
                {
                    InstrumentElement.CreateInstrumentElement(inst, M_uri, M_documentInstance);
                }
                catch (DOMException e)
                {
                    throw new SystemException(Errors.GetText("create-inst-elm-ex", inst.GetName(), e.Message));
                }

            }

            // The member receives the container's keyword set as returned by Getmkeywords.
            inst.M_keywords = Getmkeywords();
            // Listeners are copied one by one; the new member has no members of its own yet, so
            // these calls do not fan out any further.
            if (((M_stateChangeListeners != null) 
                        && !(M_stateChangeListeners.IsEmpty())))
            {
                IJIterator it = M_stateChangeListeners.Iterator();
                while (it.HasNext())
                {
                    ChangeListener val = ((ChangeListener)(it.Next()));
                    inst.AddStateChangeListener(val);
                }
            }

            if (((M_valueChangeListeners != null) 
                        && !(M_valueChangeListeners.IsEmpty())))
            {
                IJIterator it = M_valueChangeListeners.Iterator();
                while (it.HasNext())
                {
                    ChangeListener val = ((ChangeListener)(it.Next()));
                    inst.AddValueChangeListener(val);
                }
            }

            if (((M_thresholdCrossingListeners != null) 
                        && !(M_thresholdCrossingListeners.IsEmpty())))
            {
                IJIterator it = M_thresholdCrossingListeners.KeySet().Iterator();
                while (it.HasNext())
                {
                    QName setName = ((QName)(it.Next()));
                    // Values of the threshold listener map are created as JHashSet in
                    // AddThresholdCrossingListener, which this cast relies on.
                    JHashSet listenerSet = ((JHashSet)(M_thresholdCrossingListeners.Get(setName)));
                    IJIterator it2 = listenerSet.Iterator();
                    while (it2.HasNext())
                    {
                        ChangeListener val = ((ChangeListener)(it2.Next()));
                        inst.AddThresholdCrossingListener(setName, val);
                    }
                }
            }

            // Each threshold set is passed to the member as the same InstrumentThresholds object
            // the container holds.
            if (((M_thresholdSet != null) 
                        && !(M_thresholdSet.IsEmpty())))
            {
                IJIterator it = M_thresholdSet.KeySet().Iterator();
                while (it.HasNext())
                {
                    QName setName = ((QName)(it.Next()));
                    InstrumentThresholds thresholds = ((InstrumentThresholds)(M_thresholdSet.Get(setName)));
                    inst.SetThreshold(setName, thresholds);
                }
            }

            inst.SetChangeSource(M_source);
            if ((M_memberCounter != null))
            {
                M_memberCounter.Increment();
            }

            return inst;
        }

        protected internal virtual  void SetConfigurableValue(Instrument inst)
        {
            if ((M_initialValue != null))
            {
                inst.SetInitialValue(M_initialValue);
            }
        }

        protected internal virtual  void SetIndices(InstrumentIndices ourIndices)
        {
            M_indices = ourIndices;
        }
                
        public virtual InstrumentIndices GetIndices() {
            return M_indices;
        }
        
        public int GetInstanceCount() {
            return ((M_instInstances == null) ? 0 : M_instInstances.Size());
        }
        
        public string GetName() {
            return M_name;
        }
        
        public string GetDescription() {
            return M_description;
        }
        
        public void SetName(string name) {
            M_name = name;
        }
        
        public void SetDescription(string description) {
            M_description = description;
        }
        
        /// <summary>
        /// Accepts only names in StandardStates and applies them with _setState, so no change
        /// record, listener or transition rule is involved. An unknown name throws.
        /// </summary>
        public void SetState(string state) {
            int code = GetStateCode(state);
            if ((code < 0)) {
                throw new SystemException(Errors.GetText("unknown-state", new JInteger(code)));
            }
            _setState(code);
        }
        
        /// <summary>
        /// Copies the keyword set into a new JTreeSet, so later keyword changes on either side are
        /// not shared. An indexed source passes on its InstrumentIndices object itself.
        /// </summary>
        public virtual void CopyFrom(Instrument inst) {
            if ((inst.M_keywords == null)) {
                M_keywords = null;
            }
            else {
                M_keywords = new JTreeSet(inst.M_keywords);
            }
            if (inst.IsAnIndexedInstrument()) {
                SetIndices(inst.GetIndices());
            }
        }
        
        /// <summary>
        /// Runs under lock(this) and repeats the add on each member, so keywords added to a
        /// container reach existing members.
        /// </summary>
        public virtual void AddKeyword(string key) {
            lock (this) {
                if ((M_keywords == null)) {
                    M_keywords = new JTreeSet();
                }
                M_keywords.Add(key);
                if ((this.IsAnIndexedInstrument() && this.HasMemberInstances())) {
                    IJIterator it = this.GetMemberInstances().Values().Iterator();
                    while (it.HasNext()) {
                        Instrument curInst = ((Instrument)(it.Next()));
                        curInst.AddKeyword(key);
                    }
                }
            }
        }
        
        public virtual bool HasKeyword(string key) {
            lock (this) {
                return ((M_keywords != null) && M_keywords.Contains(key));
            }
        }
        
        public virtual IJSet Getmkeywords() {
            lock (this) {
                return M_keywords;
            }
        }
        
        /// <summary>
        /// Joins keywords with single spaces in the set's iteration order, for example cpu and disk
        /// give "cpu disk"; with no keyword set it returns an empty string.
        /// </summary>
        public string GetKeywords() {
            lock (this) {
                if ((M_keywords == null)) {
                    return "";
                }
                StringBuilder ret = new StringBuilder();
                IJIterator it = M_keywords.Iterator();
                bool first = true;
                while (it.HasNext()) {
                    if ((!first)) {
                        ret.Append(" ");
                    }
                    ret.Append(((string)(it.Next())));
                    first = false;
                }
                return ret.ToString();
            }
        }
        
        /// <summary>
        /// Resolves the type once and caches it in M_type; later calls return the cached value.
        /// </summary>
        public InstrumentType GetInstrumentType() {
            lock (this) {
                if ((M_type == null)) {
                    M_type = GetTypeOfInstrument(this);
                }
                return M_type;
            }
        }
        
        protected internal static InstrumentType GetInstrumentType(Type clz) {
            lock (typeof(Instrument)) {
                return ((InstrumentType)(InstrumentTypeMap.Get(clz)));
            }
        }
        
        protected internal static void RegisterInstrumentType(InstrumentType type, Type clz) {
            lock (typeof(Instrument)) {
                if (M_instrumentLogger.IsLoggable(Level.FINER)) {
                    M_instrumentLogger.Log(Level.FINER, Errors.GetText("create-inst-type", type.GetName(), clz.FullName));
                }
                InstrumentTypeMap.Put(clz, type);
            }
        }
        
        /// <summary>
        /// Looks up the registered type for the instance's runtime class and otherwise asks the
        /// instance to build one. A type built that way is not added to InstrumentTypeMap here;
        /// only RegisterInstrumentType adds entries.
        /// </summary>
        private static InstrumentType GetTypeOfInstrument(Instrument inst) {
            lock (typeof(Instrument)) {
                Type clz = inst.GetType();
                InstrumentType ret = GetInstrumentType(clz);
                if ((ret == null)) {
                    ret = inst.CreateInstrumentType();
                }
                return ret;
            }
        }
        
        /// <summary>
        /// The base version reuses a type registered for Instrument itself, or builds the "*base*"
        /// type from the static value, method and state tables.
        /// </summary>
        protected internal virtual InstrumentType CreateInstrumentType() {
            InstrumentType clz = GetInstrumentType(typeof(Instrument));
            if ((clz == null)) {
                clz = new InstrumentType(typeof(Instrument), "*base*", ValueDefs, null, MethodDefs, StandardStates, null, null, true);
            }
            return clz;
        }
        
        /// <summary>
        /// Dispatches a named method through the instrument type's method table; unknown names
        /// throw MethodCallException before anything is logged or invoked.
        /// </summary>
        public void CallMethod(string methodName, XPathObject[] @params) {
            InstrumentType type = this.GetInstrumentType();
            InstrumentMethod m = type.FindMethod(methodName);
            if ((m == null)) {
                throw new MethodCallException(Errors.GetText("no-method", methodName));
            }
            bool doLog = M_instrumentLogger.IsLoggable(Level.FINE);
            if (doLog) {
                M_instrumentLogger.Log(Level.FINE, Errors.GetText("calling-method", methodName, GetName()));
            }
            m.Invoke(this, @params);
        }
        
        /// <summary>
        /// Maps the derived state code to its name, so a non-master instrument with NORMAL stored
        /// may read "reset".
        /// </summary>
        public string GetState() {
            return StandardStates[_getState()];
        }
        
        public string GetState(InstrumentIndices indexValues) {
            Instrument inst = FindInstrument(indexValues);
            return inst.GetState();
        }
        
        public int GetStateCode() {
            return _getState();
        }
        
        protected internal static int GetStateCode(string stateName) {
            for (int i = 0; (i < StandardStates.Length); i++) {
                if (StandardStates[i].Equals(stateName)) {
                    return i;
                }
            }
            return -1;
        }
        
        public void SetNode(XmlNode node) {
            M_node = node;
        }
        
        public void SetDocInstance(DocumentInstance docInstance) {
            M_documentInstance = docInstance;
        }
        
        public DocumentInstance GetDocInstance() {
            return M_documentInstance;
        }
        
        /// <summary>
        /// Returns the state code only for names in InitialStates. Example: "frozen" gives 5, while
        /// "reset" is a valid state but not an initial one and gives -1.
        /// </summary>
        public static int ValidateInitialState(string stateName) {
            bool found = false;
            for (int i = 0; (i < InitialStates.Length); i++) {
                if (InitialStates[i].Equals(stateName)) {
                    found = true;
                    break;
                }
            }
            return (found ? GetStateCode(stateName) : -1);
        }
        
        /// <summary>
        /// Copies the parent's current state as the initial state, so a parent is required; this
        /// must run while the instrument is still UR.
        /// </summary>
        public void SetInitialState() {
            if ((M_parent == null)) {
                throw new SystemException(Errors.GetText("no-parent"));
            }
            SetInitialState(M_parent._getState());
        }
        
        /// <summary>
        /// Members are asked to copy their own parents' states; a member without a parent, or one
        /// already out of UR, throws.
        /// </summary>
        public void SetAllInitialState() {
            SetInitialState();
            if ((this.IsAnIndexedInstrument() && this.HasMemberInstances())) {
                IJIterator it = GetMemberInstances().Values().Iterator();
                while (it.HasNext()) {
                    Instrument curInst = ((Instrument)(it.Next()));
                    curInst.SetInitialState();
                }
            }
        }
        
        /// <summary>
        /// Initial states can be applied only once: any state other than UR throws. The transition
        /// runs with no change record, so no listener is told.
        /// </summary>
        public void SetInitialState(int code) {
            if ((_getState() != STATE_UR)) {
                throw new SystemException(Errors.GetText("already-initialized", new JInteger(code)));
            }
            SetStateInternal(code, null, null);
        }
        
        /// <summary>
        /// Members already out of UR are skipped, so repeated calls do not hit the
        /// already-initialized error on members.
        /// </summary>
        public void SetAllInitialState(int code) {
            SetInitialState(code);
            if ((this.IsAnIndexedInstrument() && this.HasMemberInstances())) {
                IJIterator i = GetMemberInstances().Values().Iterator();
                while (i.HasNext()) {
                    Instrument curInst = ((Instrument)(i.Next()));
                    if ((curInst._getState() == STATE_UR)) {
                        curInst.SetInitialState(code);
                    }
                }
            }
        }
        
        protected internal void SetStateInternal(int code, ChangeRecord ctx) {
            SetStateInternal(code, ctx, null);
        }
        
        /// <summary>
        /// Central transition routine: logs the request, validates the code, applies the transition
        /// rules for the target state, drops the parent reference once out of UR, and marks ctx
        /// changed when the state or the alarm text differs.
        /// </summary>
        protected internal void SetStateInternal(int code, ChangeRecord ctx, string value) {
            bool doLog = M_instrumentLogger.IsLoggable(Level.FINE);
            if (doLog) {
                object state;
                if ((code >= 0) 
                            && (code < StandardStates.Length)) {
                    state = StandardStates[code];
                }
                else {
                    state = new JInteger(code);
                }
                M_instrumentLogger.Log(Level.FINE, Errors.GetText("req-change-inst", GetName(), state));
            }
            // Codes outside 0 to 6 are rejected after logging, because StandardStates is indexed
            // by the code.
            if ((code < 0) 
                        || !(code < StandardStates.Length)) {
                throw new SystemException(Errors.GetText("unknown-state", new JInteger(code)));
            }
            switch (code) {
                // Moving to UR is allowed only as a no-op from UR itself.
                case STATE_UR:
                    if ((_getState() != STATE_UR)) {
                        throw new SystemException(Errors.GetText("illegal-trans", StandardStates[code], StandardStates[_getState()]));
                    }

                    break;
                // NONEXISTENT can never be requested; it always throws an illegal transition.
                case STATE_NONEXISTENT:
                    throw new SystemException(Errors.GetText("illegal-trans", StandardStates[code], StandardStates[_getState()]));
                // A null value or one refused by SetFrozenValue does not freeze. The frozen value
                // is cleared and the instrument becomes DISABLED instead. SetFrozenValue is not
                // called for a null value.
                case STATE_FROZEN:
                    if (((value != null) 
                                && SetFrozenValue(value))) {
                        M_frozen = value;
                        _setState(STATE_FROZEN);
                    }
                    else {
                        M_frozen = null;
                        _setState(STATE_DISABLED);
                    }
                    break;
                case STATE_DISABLED:
                    _setState(STATE_DISABLED);
                    break;
                case STATE_INVALID:
                    SetInvalid();
                    break;
                // The subclass clears its values first. Storing NORMAL then lets _getState report
                // RESET through GetValues().IsReset() on non-masters.
                case STATE_RESET:
                    DoReset(ctx);
                    _setState(STATE_NORMAL);
                    break;
                // From UR, a NORMAL parent lets the instrument become NORMAL directly; otherwise,
                // and from every state except RESET and NORMAL, the transition goes through Reset,
                // which builds and notifies its own change record.
                case STATE_NORMAL:
                    switch (_getState()) {
                        case STATE_UR:
                            if ((M_parent != null) 
                                        && (M_parent._getState() == STATE_NORMAL)) {
                                _setState(STATE_NORMAL);
                            }
                            else {
                                Reset();
                            }
                            break;
                        case STATE_RESET:
                        case STATE_NORMAL:
                            break;
                        default:
                            Reset();
                            break;
                    }
                    break;
                default:
                    break;
            }
            // The parent is only needed while UR, so leaving UR releases it; later parent-based
            // calls such as SetInitialState() then throw.
            if ((_getState() != STATE_UR)) {
                M_parent = null;
            }
            if (doLog) {
                object state;
                if ((code >= 0) 
                            && (code < StandardStates.Length)) {
                    state = StandardStates[code];
                }
                else {
                    state = new JInteger(code);
                }
                // The second log line names the requested code, not the resulting state, which may
                // differ (for example FROZEN requested, DISABLED reached).
                M_instrumentLogger.Log(Level.FINE, Errors.GetText("inst-state-change", GetName(), state));
            }
            // Example: old state NORMAL (6), now DISABLED (1), so the record is marked changed. A
            // change away from UR alone does not count, but an alarm text change always does.
            if ((ctx != null)) {
                int oldState = ctx.GetOldState();
                if ((((oldState != _getState()) && (oldState != STATE_UR)) 
                            || !ctx.GetOldAlarmState().Equals(CheckAllAlarms()))) {
                    ctx.InstrumentChanged();
                }
            }
        }
        
        /// <summary>
        /// Only an indexed container with members does anything; it empties its member set through
        /// ResetAll(true).
        /// </summary>
        public  void Delete()
        {
            if ((this.IsAnIndexedInstrument() && this.HasMemberInstances()))
            {
                ResetAll(true);
            }
        }

        /// <summary>
        /// Members are reset first, each notifying its own listeners. Then this instrument clears
        /// its value-change flag and runs the RESET transition under lock(this); its listeners are
        /// notified after the lock is released.
        /// </summary>
        public  void Reset()
        {
            ChangeRecord ctx;
            if ((this.IsAnIndexedInstrument() && this.HasMemberInstances()))
            {
                ResetAll();
            }

            M_valueChangeAfterReset = false;
            lock (this)
            {
                ctx = CreateChangeRecord(CHANGE_STATE);
                SetStateInternal(STATE_RESET, ctx);
            }

            if ((ctx != null))
            {
                ctx.NotifyListeners();
            }
        }

        public  void Reset(InstrumentIndices indexValues)
        {
            Instrument inst = FindInstrument(indexValues);
            inst.Reset();
        }
        
        public  void ResetAll()
        {
            ResetAll(false);
        }

        /// <summary>
        /// With deleteAll and a document handle, members are removed instead of reset. Otherwise,
        /// including deleteAll without a handle, each member is reset individually.
        /// </summary>
        public  void ResetAll(bool deleteAll)
        {
            if ((this.IsAnIndexedInstrument() && this.HasMemberInstances()))
            {
                // Under both locks, each member that has active listeners gets a CHANGE_VALUE
                // record marked deleted. Then the map is replaced by an empty one and the document
                // handle resets its document.
                if ((deleteAll && (M_docHandle != null)))
                {
                    IJList chgRecs = new JArrayList();
                    lock (this)
                    lock (M_memberAccessLock)
                    {
                        IJIterator it = GetMemberInstances().Values().Iterator();
                        while (it.HasNext())
                        {
                            Instrument curInst = ((Instrument)(it.Next()));
                            ChangeRecord ctx = curInst.CreateChangeRecord(CHANGE_VALUE);
                            if ((ctx != null))
                            {
                                ctx.InstrumentDeleted();
                                chgRecs.Add(ctx);
                            }
                        }

                        M_instInstances = new JTreeMap();
                        M_docHandle.ResetDocument(this);
                    }

                    // Notifications are sent only after both locks are released, in the order the
                    // members were visited.
                    if ((!chgRecs.IsEmpty()))
                    {
                        for (int i = 0; (i < chgRecs.Size()); i++)
                        {
                            ChangeRecord ctx = ((ChangeRecord)(chgRecs.Get(i)));
                            ctx.NotifyListeners();
                        }
                    }
                }
                else
                {
                    IJIterator it = GetMemberInstances().Values().Iterator();
                    while (it.HasNext())
                    {
                        Instrument curInst = ((Instrument)(it.Next()));
                        curInst.Reset();
                    }
                }
            }
        }

        public  void Disable()
        {
            ChangeRecord ctx;
            lock (this)
            {
                ctx = CreateChangeRecord(CHANGE_STATE);
                SetStateInternal(STATE_DISABLED, ctx);
            }

            if ((ctx != null))
            {
                ctx.NotifyListeners();
            }
        }

        public  void Disable(InstrumentIndices indexValues)
        {
            Instrument inst = FindInstrument(indexValues);
            inst.Disable();
        }
        
        /// <summary>
        /// Entered directly or from SetStateInternal. Already INVALID is a no-op, UR, DISABLED and
        /// FROZEN refuse the change, and every other derived state (NORMAL, RESET, NONEXISTENT)
        /// becomes INVALID.
        /// </summary>
        public void SetInvalid() {
            switch (_getState()) {
                case STATE_INVALID:
                    break;
                case STATE_UR:
                case STATE_DISABLED:
                case STATE_FROZEN:
                    throw new SystemException(Errors.GetText("invalid-state-change", StandardStates[_getState()]));
                default:
                    _setState(STATE_INVALID);
                    break;
            }
        }
        
        public void Freeze(string value) {
            ChangeRecord ctx;
            lock (this) {
                ctx = CreateChangeRecord(CHANGE_STATE);
                SetStateInternal(STATE_FROZEN, ctx, value);
            }
            if ((ctx != null)) {
                ctx.NotifyListeners();
            }
        }
        
        /// <summary>
        /// Freezes the container first, then each member with the same value; a value a member
        /// refuses leaves that member DISABLED.
        /// </summary>
        public void FreezeAll(string value) {
            Freeze(value);
            if ((this.IsAnIndexedInstrument() && this.HasMemberInstances())) {
                IJIterator it = GetMemberInstances().Values().Iterator();
                while (it.HasNext()) {
                    Instrument curInst = ((Instrument)(it.Next()));
                    curInst.Freeze(value);
                }
            }
        }
        
        public void Freeze(InstrumentIndices indexValues, string value) {
            Instrument inst = FindInstrument(indexValues);
            inst.Freeze(value);
        }
        
        /// <summary>
        /// Returns null in any state other than FROZEN, even if a value was stored earlier.
        /// </summary>
        public virtual string GetFrozenValue() {
            return ((_getState() == STATE_FROZEN) ? M_frozen : null);
        }
        
        public virtual string GetFrozenValue(InstrumentIndices indexValues) {
            Instrument inst = FindInstrument(indexValues);
            return inst.GetFrozenValue();
        }
        
        public string GetInitialValue() {
            return M_initialValue;
        }
        
        public string GetInitialValue(InstrumentIndices indexValues) {
            Instrument inst = FindInstrument(indexValues);
            return inst.GetInitialValue();
        }

        public string Get_initialValue()
        {
            return M_initialValue;
        }

        public string GetinitialValue(InstrumentIndices indexValues)
        {
            Instrument inst = FindInstrument(indexValues);
            return inst.Get_initialValue();
        }

        /// <summary>
        /// The subclass decides whether the value is acceptable; only an accepted value is
        /// remembered, and the result tells the caller which happened.
        /// </summary>
        public bool SetInitialValue(string value)
        {
            bool r = DoSetInitialValue(value);
            if (r)
            {
                M_initialValue = value;
            }

            return r;
        }

        public bool SetInitialValue(InstrumentIndices indexValues, string value)
        {
            Instrument inst = FindInstrument(indexValues);
            return inst.SetInitialValue(value);
        }

        /// <summary>
        /// Pushes the value to every member first, then to this instrument. Any rejection throws
        /// ArgumentException, so a member that refuses it stops the call before this instrument's
        /// own value is set.
        /// </summary>
        public void Set_initialValue(string value)
        {
            if ((this.IsAnIndexedInstrument() && this.HasMemberInstances()))
            {
                SetallinitialValue(value);
            }

            if (DoSetInitialValue(value))
            {
                M_initialValue = value;
            }
            else
            {
                throw new ArgumentException(Errors.GetText("illegal-init-value", value));
            }
        }

        private void SetallinitialValue(string value)
        {
            if ((this.IsAnIndexedInstrument() && this.HasMemberInstances()))
            {
                IJIterator it = GetMemberInstances().Values().Iterator();
                while (it.HasNext())
                {
                    Instrument curInst = ((Instrument)(it.Next()));
                    curInst.Set_initialValue(value);
                }
            }
        }

        public void SetinitialValue(InstrumentIndices indexValues, string value)
        {
            Instrument inst = FindInstrument(indexValues);
            inst.Set_initialValue(value);
        }

        /// <summary>
        /// Only FROZEN and NORMAL instruments ask the subclass for alarms; every other derived
        /// state, RESET included, returns NoAlarms.
        /// </summary>
        public  string CheckAllAlarms()
        {
            string alarm = NoAlarms;
            switch (_getState())
            {
                case STATE_FROZEN:
                    // Frozen instance can still have alarm.
                case STATE_NORMAL:
                    alarm = DoCheckAllAlarms();
                    break;
                case STATE_UR:
                case STATE_DISABLED:
                case STATE_NONEXISTENT:
                case STATE_INVALID:
                case STATE_RESET:
                    break;
            }

            if (M_instrumentLogger.IsLoggable(Level.FINEST))
            {
                M_instrumentLogger.Log(Level.FINEST, Errors.GetText("inst-has-alarm", M_name, alarm));
            }

            return alarm;
        }

        public  string CheckAllAlarms(InstrumentIndices indexValues)
        {
            Instrument inst = FindInstrument(indexValues);
            return inst.CheckAllAlarms();
        }

        public  void SetNormal()
        {
            ChangeRecord ctx;
            lock (this)
            {
                ctx = CreateChangeRecord(CHANGE_STATE);
                SetStateInternal(STATE_NORMAL, ctx);
            }

            if ((ctx != null))
            {
                ctx.NotifyListeners();
            }
        }

        public  void SetNormal(InstrumentIndices indexValues)
        {
            Instrument inst = FindInstrument(indexValues);
            inst.SetNormal();
        }

        /// <summary>
        /// Copies only the listeners whose IsActive is true into a new set. It returns null, not an
        /// empty set, when the input is null or nothing is active, so callers must handle null.
        /// </summary>
        private IJSet GetListeners(IJSet set)
        {
            IJSet r = null;
            IJIterator it = ((set == null) ? null : set.Iterator());
            while (((it != null) 
                        && it.HasNext()))
            {
                ChangeListener val = ((ChangeListener)(it.Next()));
                if (val.IsActive())
                {
                    if ((r == null))
                    {
                        r = new JHashSet();
                    }

                    r.Add(val);
                }
            }

            return r;
        }

        protected internal IJSet GetValueListeners()
        {
            IJSet r;
            lock (this)
            {
                r = GetListeners(M_valueChangeListeners);
            }

            return r;
        }

        protected internal IJSet GetStateListeners()
        {
            IJSet r;
            lock (this)
            {
                r = GetListeners(M_stateChangeListeners);
            }

            return r;
        }

        protected internal IJSet GetThresholdCrossingListeners(QName setName)
        {
            IJSet set;
            IJSet r;
            lock (this)
            {
                set = null;
                if ((M_thresholdCrossingListeners != null))
                {
                    set = ((IJSet)(M_thresholdCrossingListeners.Get(setName)));
                }

                r = GetListeners(set);
            }

            return r;
        }

        /// <summary>
        /// Replaces any earlier thresholds stored under the same set name.
        /// </summary>
        public virtual  void SetThreshold(QName setName, InstrumentThresholds thresholds)
        {
            if ((M_thresholdSet == null))
            {
                M_thresholdSet = new JTreeMap();
            }

            M_thresholdSet.Put(setName, thresholds);
        }

        public virtual void SetAllThreshold(QName setName, InstrumentThresholds thresholds) {
            SetThreshold(setName, thresholds);
            if ((this.IsAnIndexedInstrument() && this.HasMemberInstances())) {
                IJIterator it = GetMemberInstances().Values().Iterator();
                while (it.HasNext()) {
                    Instrument curInst = ((Instrument)(it.Next()));
                    curInst.SetThreshold(setName, thresholds);
                }
            }
        }
        
        public virtual  void SetThreshold(InstrumentIndices indexValues, QName setName, InstrumentThresholds thresholds)
        {
            Instrument inst = FindInstrument(indexValues);
            inst.SetThreshold(setName, thresholds);
        }

        public virtual  InstrumentThresholds GetThreshold(QName setName)
        {
            InstrumentThresholds r = null;
            if ((M_thresholdSet != null))
            {
                r = ((InstrumentThresholds)(M_thresholdSet.Get(setName)));
            }

            return r;
        }
        
        public virtual InstrumentThresholds GetThreshold(InstrumentIndices indexValues, QName setName) {
            Instrument inst = FindInstrument(indexValues);
            return inst.GetThreshold(setName);
        }
        
        /// <summary>
        /// Applies the effect of a newly set value. An INVALID or RESET instrument becomes NORMAL,
        /// and that step counts as a value change. With a record, the value change marks ctx. A
        /// state step or an alarm change adds a chained CHANGE_STATE record, and the flag is then
        /// set.
        /// </summary>
        protected internal void ValueWasSet(bool valueChanged, int oldState, ChangeRecord ctx) {
            bool tookGoodStep = false;
            switch (oldState) {
                case STATE_INVALID:
                case STATE_RESET:
                    _setState(STATE_NORMAL);
                    valueChanged = true;
                    tookGoodStep = true;
                    break;
            }
            if ((ctx != null)) {
                if (valueChanged) {
                    ctx.InstrumentChanged();
                }
                if ((tookGoodStep 
                            || !ctx.GetOldAlarmState().Equals(CheckAllAlarms()))) {
                    // The constructor links this record as ctx's child, so notifying ctx also
                    // notifies it.
                    ChangeRecord other = new ChangeRecord(this, ctx, CHANGE_STATE);
                    other.InstrumentChanged();
                }
            }
            M_valueChangeAfterReset = true;
        }
        
        /// <summary>
        /// After the base handling, each threshold set is evaluated against the new value and the
        /// record's old value. Every crossed threshold gets its own CROSSING_THRESHOLD record
        /// appended to the chain.
        /// </summary>
        protected internal void ValueWasSet(bool valueChanged, int oldState, ChangeRecord ctx, JDouble curValue) {
            ValueWasSet(valueChanged, oldState, ctx);
            bool doLog = M_instrumentLogger.IsLoggable(Level.FINEST);
            if ((ctx != null)) {
                if ((valueChanged && (M_thresholdSet != null) 
                            && !M_thresholdSet.IsEmpty())) {
                    ChangeRecord prev = ctx;
                    // Walks to the last record so crossings follow any state record just added.
                    // Example: ctx, then a state child, then crossings t1 and t2 of set S,
                    // notified in that order.
                    while ((prev.M_child != null)) {
                        prev = prev.M_child;
                    }
                    IJIterator it = M_thresholdSet.KeySet().Iterator();
                    while (it.HasNext()) {
                        QName setName = ((QName)(it.Next()));
                        InstrumentThresholds thresholds = ((InstrumentThresholds)(M_thresholdSet.Get(setName)));
                        IJList thresholdList = thresholds.Evaluate(curValue, ctx.M_oldValue);
                        if (doLog) {
                            M_instrumentLogger.Log(Level.FINEST, Errors.GetText("threshold-crossing", setName, GetName(), thresholdList));
                        }
                        for (int i = 0; (i < thresholdList.Size()); i++) {
                            // The chaining constructor does not assign listeners for this type, so
                            // the listeners of the matching threshold set are set explicitly.
                            ChangeRecord curCtx = new ChangeRecord(this, prev, CROSSING_THRESHOLD);
                            curCtx.M_thresholdSetName = setName;
                            curCtx.M_threshold = ((string)(thresholdList.Get(i)));
                            curCtx.M_listeners = GetThresholdCrossingListeners(setName);
                            curCtx.InstrumentChanged();
                            prev = curCtx;
                        }
                    }
                }
            }
        }

        public virtual void Reset0()
        {
            Reset();
        }

        public virtual void Delete0()
        {
            Delete();
        }

        public virtual void Reset0(InstrumentIndices indices)
        {
            Reset(indices);
        }

        /// <summary>
        /// Only DISABLED or FROZEN instruments are reset back into service; in any other state this
        /// does nothing.
        /// </summary>
        public virtual void Enable0()
        {
            if (((_getState() == STATE_DISABLED) || (_getState() == STATE_FROZEN)))
            {
                Reset();
            }
        }

        public virtual void Enable0(InstrumentIndices indices)
        {
            Instrument inst = FindInstrument(indices);
            inst.Enable0();
        }

        public virtual  void Disable0()
        {
            Disable();
        }

        public virtual void Disable0(InstrumentIndices indices)
        {
            Disable(indices);
        }

        public virtual  void Freeze(XPathObject value)
        {
            Freeze(value.AsString());
        }

        public virtual  void Freeze(InstrumentIndices indices, XPathObject value)
        {
            Freeze(indices, value.AsString());
        }

        /// <summary>
        /// Only the name "initialValue" has a callback here; any other name returns null.
        /// </summary>
        public virtual  TextCallback GetCallback(string name)
        {
            if (name.Equals("initialValue"))
            {
                lock (this)
                {
                    if (InitialValueCallback == null)
                    {
                        InitialValueCallback = new InitialValueGetter(this);
                    }
                }

                return InitialValueCallback;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the state name when the state itself stands in for a value (UR, DISABLED, RESET,
        /// and INVALID unless invalidOK). It returns null for NORMAL, FROZEN and NONEXISTENT.
        /// </summary>
        protected internal virtual string StateAsValue(bool invalidOK)
        {
            switch (_getState())
            {
                case STATE_UR:
                case STATE_DISABLED:
                case STATE_RESET:
                    return GetState();
                case STATE_INVALID:
                    if (invalidOK)
                    {
                        return null;
                    }

                    return GetState();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Looks the value definition up in the instrument type by name and lets it read from this
        /// instance; unknown names throw MethodCallException.
        /// </summary>
        public string GetConfiguredValue(string valueName)
        {
            InstrumentValue ivalue = this.GetInstrumentType().FindValue(valueName);
            if ((ivalue == null))
            {
                throw new MethodCallException(Errors.GetText("cannot-find-value", valueName));
            }

            return ivalue.GetValue(this);
        }

        public string GetConfiguredValue(InstrumentIndices indexValues, string valueName)
        {
            Instrument inst = FindInstrument(indexValues);
            return inst.GetConfiguredValue(valueName);
        }

        /// <summary>
        /// The source is stored here and on each existing member; CreateInstrumentMember gives it
        /// to later members.
        /// </summary>
        public virtual  void SetChangeSource(ChangeNotification.SourceID source)
        {
            M_source = source;
            if ((this.IsAnIndexedInstrument() && this.HasMemberInstances()))
            {
                IJIterator it = GetMemberInstances().Values().Iterator();
                while (it.HasNext())
                {
                    Instrument curInst = ((Instrument)(it.Next()));
                    curInst.SetChangeSource(source);
                }
            }
        }

        /// <summary>
        /// Same lookup as GetConfiguredValue, but the definition writes the new text into this
        /// instance.
        /// </summary>
        public virtual  void SetConfiguredValue(string valueName, string newValue)
        {
            InstrumentValue ivalue = this.GetInstrumentType().FindValue(valueName);
            if ((ivalue == null))
            {
                throw new MethodCallException(("Cannot find value " + valueName));
            }

            ivalue.SetValue(this, newValue);
        }

        public virtual  void SetConfiguredValue(InstrumentIndices indexValues, string valueName, string newValue)
        {
            Instrument inst = FindInstrument(indexValues);
            inst.SetConfiguredValue(valueName, newValue);
        }

        /// <summary>
        /// The callback reads the derived state each time ReturnText is called, so one instance
        /// stays current.
        /// </summary>
        public virtual  TextCallback GetStateCallback()
        {
            lock (this)
            {
                if ((StateCallback == null))
                {
                    StateCallback = new StateGetter(this);
                }

                return StateCallback;
            }
        }

        public virtual  TextCallback GetAlarmStateCallback()
        {
            lock (this)
            {
                if ((AlarmStateCallback == null))
                {
                    AlarmStateCallback = new AlarmStateGetter(this);
                }

                return AlarmStateCallback;
            }
        }

        public virtual  TextCallback GetKeywordsCallback()
        {
            lock (this)
            {
                if ((KeywordsCallback == null))
                {
                    KeywordsCallback = new KeywordsGetter(this);
                }

                return KeywordsCallback;
            }
        }

        /// <summary>
        /// Adds the listener here and to every existing member under lock(this); later members get
        /// it from CreateInstrumentMember.
        /// </summary>
        public  void AddValueChangeListener(ChangeListener cl)
        {
            lock (this)
            {
                if ((M_valueChangeListeners == null))
                {
                    M_valueChangeListeners = new JHashSet();
                }

                M_valueChangeListeners.Add(cl);
                if ((this.IsAnIndexedInstrument() && this.HasMemberInstances()))
                {
                    IJIterator it = GetMemberInstances().Values().Iterator();
                    while (it.HasNext())
                    {
                        Instrument curInst = ((Instrument)(it.Next()));
                        curInst.AddValueChangeListener(cl);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the member, creating it if absent, and registers the listener on that member only.
        /// </summary>
        public  void AddValueChangeListener(InstrumentIndices indexValues, ChangeListener cl)
        {
            lock (this)
            {
                Instrument inst = FindInstrument(indexValues);
                inst.AddValueChangeListener(cl);
            }
        }

        /// <summary>
        /// Removes the listener here and from every member, even when this instrument had no value
        /// listener set.
        /// </summary>
        public  void RemoveValueChangeListener(ChangeListener cl)
        {
            lock (this)
            {
                if ((M_valueChangeListeners != null))
                {
                    M_valueChangeListeners.Remove(cl);
                }

                if ((this.IsAnIndexedInstrument() && this.HasMemberInstances()))
                {
                    IJIterator it = GetMemberInstances().Values().Iterator();
                    while (it.HasNext())
                    {
                        Instrument curInst = ((Instrument)(it.Next()));
                        curInst.RemoveValueChangeListener(cl);
                    }
                }
            }
        }

        public  void RemoveValueChangeListener(InstrumentIndices indexValues, ChangeListener cl)
        {
            lock (this)
            {
                Instrument inst = FindInstrument(indexValues);
                inst.RemoveValueChangeListener(cl);
            }
        }

        public  void AddStateChangeListener(ChangeListener cl)
        {
            lock (this)
            {
                if ((M_stateChangeListeners == null))
                {
                    M_stateChangeListeners = new JHashSet();
                }

                M_stateChangeListeners.Add(cl);
                if ((this.IsAnIndexedInstrument() && this.HasMemberInstances()))
                {
                    IJIterator it = GetMemberInstances().Values().Iterator();
                    while (it.HasNext())
                    {
                        Instrument curInst = ((Instrument)(it.Next()));
                        curInst.AddStateChangeListener(cl);
                    }
                }
            }
        }

        public  void AddStateChangeListener(InstrumentIndices indexValues, ChangeListener cl)
        {
            lock (this)
            {
                Instrument inst = FindInstrument(indexValues);
                inst.AddStateChangeListener(cl);
            }
        }

        public  void RemoveStateChangeListener(ChangeListener cl)
        {
            lock (this)
            {
                if ((M_stateChangeListeners != null))
                {
                    M_stateChangeListeners.Remove(cl);
                }

                if ((this.IsAnIndexedInstrument() && this.HasMemberInstances()))
                {
                    IJIterator it = GetMemberInstances().Values().Iterator();
                    while (it.HasNext())
                    {
                        Instrument curInst = ((Instrument)(it.Next()));
                        curInst.RemoveStateChangeListener(cl);
                    }
                }
            }
        }

        public  void RemoveStateChangeListener(InstrumentIndices indexValues, ChangeListener cl)
        {
            lock (this)
            {
                Instrument inst = FindInstrument(indexValues);
                inst.RemoveStateChangeListener(cl);
            }
        }

        /// <summary>
        /// Listener sets are created per threshold set name on first use and then fanned out to
        /// members like the other listener kinds.
        /// </summary>
        public  void AddThresholdCrossingListener(QName setName, ChangeListener cl)
        {
            lock (this)
            {
                if ((M_thresholdCrossingListeners == null))
                {
                    M_thresholdCrossingListeners = new JHashMap();
                }

                IJSet set = ((IJSet)(M_thresholdCrossingListeners.Get(setName)));
                if ((set == null))
                {
                    set = new JHashSet();
                    M_thresholdCrossingListeners.Put(setName, set);
                }

                set.Add(cl);
                if ((this.IsAnIndexedInstrument() && this.HasMemberInstances()))
                {
                    IJIterator it = GetMemberInstances().Values().Iterator();
                    while (it.HasNext())
                    {
                        Instrument curInst = ((Instrument)(it.Next()));
                        curInst.AddThresholdCrossingListener(setName, cl);
                    }
                }
            }
        }

        public  void AddThresholdCrossingListener(InstrumentIndices indexValues, QName setName, ChangeListener cl)
        {
            lock (this)
            {
                Instrument inst = FindInstrument(indexValues);
                inst.AddThresholdCrossingListener(setName, cl);
            }
        }

        public  void RemoveThresholdCrossingListener(QName setName, ChangeListener cl)
        {
            lock (this)
            {
                if ((M_thresholdCrossingListeners != null))
                {
                    IJSet set = ((IJSet)(M_thresholdCrossingListeners.Get(setName)));
                    if ((set != null))
                    {
                        set.Remove(cl);
                    }
                }

                if ((this.IsAnIndexedInstrument() && this.HasMemberInstances()))
                {
                    IJIterator it = GetMemberInstances().Values().Iterator();
                    while (it.HasNext())
                    {
                        Instrument curInst = ((Instrument)(it.Next()));
                        curInst.RemoveThresholdCrossingListener(setName, cl);
                    }
                }
            }
        }

        public  void RemoveThresholdCrossingListener(InstrumentIndices indexValues, QName setName, ChangeListener cl)
        {
            lock (this)
            {
                Instrument inst = FindInstrument(indexValues);
                inst.RemoveThresholdCrossingListener(setName, cl);
            }
        }

        /// <summary>
        /// Returns null when no listener of any kind is active. Callers then skip both the XML
        /// snapshots and the notification.
        /// </summary>
        protected internal virtual  ChangeRecord CreateChangeRecord(int type)
        {
            if (HasActiveListeners())
            {
                return new ChangeRecord(this, type);
            }
            else
            {
                return null;
            }
        }

        protected internal virtual  ChangeRecord CreateChangeRecord(int type, JDouble oldValue)
        {
            if (HasActiveListeners())
            {
                return new ChangeRecord(this, type, oldValue);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Checks state, value and threshold listeners in turn and stops at the first active one;
        /// inactive registrations alone give false.
        /// </summary>
        public  bool HasActiveListeners()
        {
            IJIterator it;
            lock (this)
            {
                it = ((M_stateChangeListeners == null) ? null : M_stateChangeListeners.Iterator());
                if ((it != null))
                {
                    while (it.HasNext())
                    {
                        ChangeListener cur = ((ChangeListener)(it.Next()));
                        if (cur.IsActive())
                        {
                            return true;
                        }
                    }
                }

                it = ((M_valueChangeListeners == null) ? null : M_valueChangeListeners.Iterator());
                if ((it != null))
                {
                    while (it.HasNext())
                    {
                        ChangeListener cur = ((ChangeListener)(it.Next()));
                        if (cur.IsActive())
                        {
                            return true;
                        }
                    }
                }

                if ((M_thresholdCrossingListeners != null))
                {
                    IJIterator sit = M_thresholdCrossingListeners.Values().Iterator();
                    while (sit.HasNext())
                    {
                        JHashSet set = ((JHashSet)(sit.Next()));
                        it = ((set == null) ? null : set.Iterator());
                        if ((it != null))
                        {
                            while (it.HasNext())
                            {
                                ChangeListener cur = ((ChangeListener)(it.Next()));
                                if (cur.IsActive())
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }

                return false;
            }
        }
        
        /// <summary>
        /// Stored NORMAL is the only state that is reinterpreted. A master always reports NORMAL;
        /// any other instrument reports RESET while its values say they are reset.
        /// </summary>
        int _getState() {
            
            switch (M_state) {
                case STATE_NORMAL:
                    if (IsMaster()) {
                        return STATE_NORMAL;
                    }
                    else {
                        return (GetValues().IsReset() ? STATE_RESET : STATE_NORMAL);
                    }
            }
            return M_state;
        }
        
        /// <summary>
        /// RESET is never stored: it becomes NORMAL, and _getState derives RESET from the values
        /// again.
        /// </summary>
        void _setState(int newState) {
            switch (newState) {
                case STATE_RESET:
                    M_state = STATE_NORMAL;
                    break;
                default:
                    M_state = newState;
                    break;
            }
        }
        
        /// <summary>
        /// Builds the shared tables once: state names, the allowed initial states, the base value
        /// and method definitions, the type registry, and a logger named from CLASS_NAME.
        /// </summary>
        static Instrument() {
            CLASS_NAME = (("com.brilerix.util.instruments" + ".") 
                        + CLASS_LOCAL);
            Errors = Package.Errors;
            // The position of each name must equal the matching STATE_ constant.
            StandardStates = new string[] {
                    "ur",
                    "disabled",
                    "nonexistent",
                    "invalid",
                    "reset",
                    "frozen",
                    "normal"};
            // Only these states may be chosen as initial states through ValidateInitialState.
            InitialStates = new string[] {
                    "disabled",
                    "frozen",
                    "normal"};
            ValueDefs = new InstrumentValue[] {
                    new InstrumentValue("initialValue", XPathObject.STRING, false, typeof(Instrument))};
            MethodDefs = new InstrumentMethod[] {
                    new InstrumentMethod("reset", 0, null, typeof(Instrument), 2),
                    new InstrumentMethod("delete", 0, null, typeof(Instrument), 14),
                    new InstrumentMethod("disable", 0, null, typeof(Instrument), 1),
                    new InstrumentMethod("enable", 0, null, typeof(Instrument), 1),
                    new InstrumentMethod("freeze", 1, new int[] {XPathObject.STRING}, typeof(Instrument), 1)};
            InstrumentTypeMap = new JHashMap();
            M_instrumentLogger = Logger.GetLogger(CLASS_NAME);
        }
        
        /// <summary>
        /// Reports the live derived state name of its instrument on each call.
        /// </summary>
        internal class StateGetter : TextCallback {
            private Instrument _AP_this;
            
            public virtual string ReturnText() {
                return Instrument.StandardStates[_AP_this._getState()];
            }
            
            internal StateGetter(Instrument _AP_this) {
                this._AP_this = _AP_this;
            }
        }
        
        internal class AlarmStateGetter : TextCallback {
            private Instrument _AP_this;
            
            public virtual string ReturnText() {
                return _AP_this.CheckAllAlarms();
            }
            
            internal AlarmStateGetter(Instrument _AP_this) {
                this._AP_this = _AP_this;
            }
        }
        
        internal class KeywordsGetter : TextCallback {
            private Instrument _AP_this;
            
            public virtual string ReturnText() {
                return _AP_this.GetKeywords();
            }
            
            internal KeywordsGetter(Instrument _AP_this) {
                this._AP_this = _AP_this;
            }
        }
        
        /// <summary>
        /// Reports the current initial value, or an empty string when none was accepted.
        /// </summary>
        internal class InitialValueGetter : TextCallback {
            private Instrument _AP_this;
            
            public virtual string ReturnText() {
                return ((_AP_this.M_initialValue == null) ? "" : _AP_this.M_initialValue);
            }
            
            internal InitialValueGetter(Instrument _AP_this) {
                this._AP_this = _AP_this;
            }
        }
        
        /// <summary>
        /// Records one change for one listener group. It holds the state, the alarm text and an XML
        /// snapshot from before the change and a snapshot after it. Records can be chained through
        /// M_child so that a single NotifyListeners call sends a value change, a state change and
        /// threshold crossings.
        /// </summary>
        public class ChangeRecord {
            private Instrument _AP_this;

            private int M_oldState;
            
            private string M_oldAlarmState;
            
            internal IJSet M_listeners;
            
            private XmlDocumentFragment M_oldStuff;
            
            private XmlDocumentFragment M_newStuff;
            
            private int M_changeType;
            
            internal string M_threshold;
            
            internal QName M_thresholdSetName;
            
            private bool M_changed;

            internal ChangeRecord M_child;
            
            private long M_time;
            
            internal JDouble M_oldValue;
            
            protected internal ChangeRecord(Instrument _AP_this, int changeType) {
                this._AP_this = _AP_this;
                 Initialize(changeType);
            }
            
            protected internal ChangeRecord(Instrument _AP_this, int changeType, JDouble oldValue) {
                this._AP_this = _AP_this;
                M_oldValue = oldValue;
                Initialize(changeType);
            }
            
            /// <summary>
            /// Copies the before-change data of otherCtx instead of capturing it again, takes
            /// listeners for its own type, and appends itself as otherCtx's child.
            /// </summary>
            protected internal ChangeRecord(Instrument _AP_this, ChangeRecord otherCtx, int changeType) {
                this._AP_this = _AP_this;
                M_oldAlarmState = otherCtx.M_oldAlarmState;
                M_oldState = otherCtx.M_oldState;
                M_oldStuff = otherCtx.M_oldStuff;
                M_oldValue = otherCtx.M_oldValue;
                SetType(changeType);
                otherCtx.M_child = this;
            }
            
            /// <summary>
            /// Captures the alarm text and the derived state before the change, so they must be
            /// taken before the instrument is modified; SaveOldInfo snapshots the XML node.
            /// </summary>
            private void Initialize(int changeType) {
                M_oldAlarmState = _AP_this.CheckAllAlarms();
                M_oldState = _AP_this._getState();
                SetType(changeType);
                SaveOldInfo();
            }
            
            private  void SetType(int changeType)
            {
                M_changeType = changeType;
                switch (changeType)
                {
                    case CHANGE_VALUE:
                        M_listeners = _AP_this.GetValueListeners();
                        break;
                    case CHANGE_STATE:
                        M_listeners = _AP_this.GetStateListeners();
                        break;
                }
            }

            protected internal virtual  int GetOldState()
            {
                return M_oldState;
            }

            protected internal virtual  string GetOldAlarmState()
            {
                return M_oldAlarmState;
            }

            protected internal virtual  bool HasListeners()
            {
                return ((M_listeners != null) && (M_listeners.Size() > 0));
            }

            /// <summary>
            /// Without an XML node no snapshot is kept, and notifications carry a null old
            /// fragment.
            /// </summary>
            protected internal virtual  void SaveOldInfo()
            {
                if ((_AP_this.M_node != null))
                {
                    M_oldStuff = _AP_this.M_node.OwnerDocument.CreateDocumentFragment();
                    M_oldStuff.AppendChild(_AP_this.M_node.CloneNode(true));
                }
            }

            /// <summary>
            /// Marks the record for notification, stamps the time, and snapshots the node as it is
            /// now.
            /// </summary>
            protected internal virtual  void InstrumentChanged()
            {
                M_changed = true;
                M_time = JSystem.CurrentTimeMillis();
                if ((_AP_this.M_node != null))
                {
                    M_newStuff = _AP_this.M_node.OwnerDocument.CreateDocumentFragment();
                    M_newStuff.AppendChild(_AP_this.M_node.CloneNode(true));
                }
            }

            /// <summary>
            /// Marks the record as changed with the time, but leaves no new fragment, which is how
            /// a deletion differs from a change.
            /// </summary>
            protected internal virtual  void InstrumentDeleted()
            {
                M_changed = true;
                M_time = JSystem.CurrentTimeMillis();
                if ((_AP_this.M_node != null))
                {
                    M_newStuff = null;
                }
            }

            /// <summary>
            /// Sends to each listener only if this record changed. An exception from one listener
            /// is logged at INFO and the loop continues; a thread abort is rethrown. The child
            /// record is notified afterwards in every case.
            /// </summary>
            protected internal virtual  void NotifyListeners()
            {
                if ((M_changed && (M_listeners != null)))
                {
                    IJIterator it = M_listeners.Iterator();
                    while (it.HasNext())
                    {
                        try
                        {
                            ChangeListener cur = ((ChangeListener)(it.Next()));
                            string desc;
                            if ((M_changeType == CHANGE_VALUE))
                            {
                                desc = "valueChange";
                            }
                            else if ((M_changeType == CHANGE_STATE))
                            {
                                desc = "stateChange";
                            }
                            else
                            {
                                desc = "thresholdCrossing";
                            }

                            bool doLog = M_instrumentLogger.IsLoggable(Level.FINER);
                            if (doLog)
                            {
                                string sourceString = "No source";
                                if ((_AP_this.M_source != null))
                                {
                                    sourceString = _AP_this.M_source.GetSourceName();
                                }

                                M_instrumentLogger.Log(Level.FINER, Errors.GetText("publishing", desc, sourceString));
                            }

                            // Only threshold crossings carry the threshold text and the full name
                            // of its set.
                            if ((M_changeType == CROSSING_THRESHOLD))
                            {
                                cur.InstrumentChanged(new ChangeNotification(desc, _AP_this.M_source, M_time, M_oldStuff, M_newStuff, M_threshold, M_thresholdSetName.GetFullname()));
                            }
                            else
                            {
                                cur.InstrumentChanged(new ChangeNotification(desc, _AP_this.M_source, M_time, M_oldStuff, M_newStuff));
                            }
                        }
                        catch (ThreadAbortException) {
                            throw;
                        }
                        catch (Exception e) {
                            M_instrumentLogger.Log(Level.INFO, Errors.GetText("listener-exception", _AP_this.GetName()), e);
                        }

                    }

                }

                // The child is notified even when this record itself did not change or had no
                // listeners.
                if ((M_child != null))
                {
                    M_child.NotifyListeners();
                }
            }
        }
    }
}
