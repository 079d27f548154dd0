namespace BrileRix.AgentNS.Subscribe {
    using Level=BrileRix.Logging.Level;
    using P=BrileRix.Framework.Support;
    using Logger=BrileRix.Logging.Logger;
    using QName=BrileRix.Xmlaccess.Xml.QName;

    ///<summary>Represents a source of notification and a collection of subscribers (so the name
    ///analogy is a bit misleading). Tries really hard to be thread-safe, so watch it.</summary>

    public class Publisher:System.IComparable {

        const string PACKAGE_NAME = "com.brilerix.agent.subscribe";
        const string CLASS_LOCAL = "Publisher";
        static readonly string CLASS_NAME=P.ToString(PACKAGE_NAME) + "." + P.ToString(CLASS_LOCAL);
        static Logger Logger=Logger.GetLogger(CLASS_NAME);
        static string[] ArrayType=new string[0];

        string DomainURN;
        BrileRix.Framework.Util.JHashMap Sources;

        public Publisher(string domainURN) {
            _AP_Init();
            this.DomainURN = domainURN;
        }

        public virtual string GetDomainName() {
            return DomainURN;
        }

        /// <summary>
        ///Send notification to all subscribers.
        ///</summary>
        ///<param name="source">
        ///Name of source where notification emanates from.
        ///</param>
        ///<param name="what">
        ///Byte sequence to send as notification.
        ///</param>
        public virtual void Publish(QName source, byte[] what){
            bool fine=Logger.IsLoggable(Level.FINE);
            bool finest=Logger.IsLoggable(Level.FINEST);
       
            // Sources is read under the publisher lock, but a source removed concurrently
            // after this lookup may still be published to once more.
            Source srcobj;
            lock (this){
                srcobj=(Source) Sources.Get(source);
            }
            if (srcobj == null)
             throw new System.ArgumentException("Can't publish to source '" + P.ToString(source) + "': source doesn't exist");

            // The iterator walks a copy of the subscriber set, so removing a failed subscriber
            // inside the loop does not disturb the iteration.
            BrileRix.Framework.Util.IJIterator iter=srcobj.IterateSubscribers();
            while (iter.HasNext()) {
                // send notification to current iterator element
                Subscriber sub=(Subscriber) iter.Next();
                // Send failures are not thrown here; a subscriber records them itself and reports
                // them through IsValid right after.
                sub.Send(what);
                if (finest)
                    Logger.Log(Level.FINEST, "Domain {0} published from source {1} to subscriber {2}", new object[] {DomainURN, source, sub.GetName()});
                
                // clean up invalid subscribers
                if (! sub.IsValid()) {
                    if (fine)
                        Logger.Log(Level.FINE, "Subscriber {0} is not responding, removing it", new object[] {sub.GetName()});
                    // Taking the publisher lock here keeps removal consistent with AddSubscriber
                    // and RemoveSource, which hold the same lock.
                    lock (this){
                        RemoveSubscriber(sub, srcobj);
                    }
                }
            }

            if (fine)
                Logger.Log(Level.FINE, "Domain {0} published from source {1}", new object[] {DomainURN, source});
        }

        public virtual void AddSource(QName name) {
            AddSource(new Source(name));
        }

        /// <summary>
        ///Adds to current publisher the named source in owner. Does NOT replicate the
        ///subscribers of that source.
        ///<br>Returns <code>false</code> if owner==null or owner has no such source.
        ///</summary>
        public virtual bool AddSource(Publisher owner, QName name){
            Source oldSource = null;
            if(owner != null){
                // The same Source object is now shared by both publishers, so subscribers added
                // through either one are seen by both.
                oldSource=owner.GetSource(name);
            }
            if (oldSource == null) {
                return false;
            }else{
                // Throws InvalidOperationException if this publisher already has a source with
                // that name.
                AddSource(oldSource);
                return true;
            }
        }


        /// <summary>
        ///Removes named source and all of its subscribers from the domain.
        ///</summary>
        ///<exception cref="System.InvalidOperationException" >
        ///If there isn't a source named name.
        ///</exception >
        public virtual void RemoveSource(QName name) {
            Source src;
            
            // Lookup and removal happen under one lock so the source cannot vanish between the
            // null check and RemoveSource.
            lock (this){
                src=(Source) Sources.Get(name);
                
                if (src == null)
                    throw new System.InvalidOperationException("Can't remove source named " + P.ToString(name) + " for domain " + P.ToString(DomainURN) + ": source doesn't exist");

                RemoveSource(src);
            }
        }

        /// <summary>
        ///Removes all sources and associated subscribers.
        ///</summary>
        public virtual void RemoveAllSources() {
            // Iterates a snapshot of the sources, because RemoveSource changes Sources while the
            // loop runs.
            BrileRix.Framework.Util.IJIterator iter=GetSources().Iterator();
            while (iter.HasNext()) {
                RemoveSource((Source) iter.Next());
            }
        }

        /// <summary>
        ///Returns a copy of the set of sources.
        ///</summary>
        public virtual BrileRix.Framework.Util.IJSet GetSources() {
            lock (this){
                // A new set is returned so callers may iterate or change it without holding the
                // lock.
                return new BrileRix.Framework.Util.JHashSet(Sources.Values());
            }
        }

        /// <summary>
        ///Gets list of source Names to which Subscriber is subscribed
        ///</summary>
        public virtual BrileRix.Framework.Util.IJList GetSubscribedSources(Subscriber sub) {
            BrileRix.Framework.Util.IJList sourceList;

            lock (this){
                sourceList = new BrileRix.Framework.Util.JArrayList();
                BrileRix.Framework.Util.IJIterator iter=Sources.Values().Iterator();

                while (iter.HasNext()) {
                    Source sourceObj= (Source)iter.Next();
                    // The result lists source names, not Source objects; it is empty when sub is
                    // subscribed nowhere.
                    if (sourceObj.IsSubscribed(sub)){
                        sourceList.Add(sourceObj.GetName());
                    }
                }
                return sourceList;
            }

        }

        /// <summary>
        ///Adds whom as a subscriber for source.
        ///</summary>
        ///<returns>
        ///<code>true</code> if there wasn't already a subscriber with the
        ///same name.
        ///</returns>
        ///<exception cref="SubscriptionException" >
        ///If source isn't a source associated to this publisher.
        ///</exception>
        public virtual bool AddSubscriber(Subscriber whom, QName source) {
            bool fine;
            string subName;
            Source srcobj;
            bool result;

            lock (this){
                fine=Logger.IsLoggable(Level.FINE);
                // The key is used only for log messages, for example "{src}name"; it plays no part
                // in matching subscribers.
                subName=GetKey(whom, source);

                srcobj=(Source) Sources.Get(source);
                
                if (srcobj == null) {
                    throw new SubscriptionException("Can't add subscriber " +
                        P.ToString(subName) + " to source " + P.ToString(source) + " in domain " + P.ToString(DomainURN) + ": source doesn't exist");
                }
                // Source keeps subscribers in a set, so a second subscriber that compares equal is
                // not added and false is returned.
                result = srcobj.AddSubscriber(whom);
                if (fine && result)
                    Logger.Log(Level.FINE, "Subscribed {0} to source {1} in domain {2}", new object[] {subName, source, DomainURN});
                return result;
            }
        }

        /// <summary>
        ///Removes from currect Publisher, from all its sources that
        ///subscriber whom to. If source==null then it is removed from all sources,
        ///otherwise just from the given source.
        ///</summary>
        ///<returns>
        ///<code>true</code> if whom was actually removed from some source.
        ///</returns>
        public virtual bool RemoveSubscriber(Subscriber whom, QName source) {
            BrileRix.Framework.Util.IJIterator iter;
            bool somethingRemoved;
            Source srcobj;

            lock (this){
                if (source == null){
                    // Iterates a snapshot because removal may run alongside changes made to
                    // Sources elsewhere.
                    iter=GetSources().Iterator();
                    somethingRemoved=false;
                    while (iter.HasNext()) {
                        if (RemoveSubscriber(whom, (Source) iter.Next()))
                            somethingRemoved=true;
                    }
                    return somethingRemoved;
                }else{
                    srcobj=(Source) Sources.Get(source);
                    if (srcobj == null) {
                        // An unknown source is not an error here; it only means nothing was
                        // removed.
                        return false;
                    }
                    return RemoveSubscriber(whom, srcobj);
                }            
            }
        }

        /// <summary>
        ///Returns <code>true</code> if source named name has at least one subscriber.
        ///</summary>
        public virtual bool HasSubscribers(QName name) {
            // Read under the publisher lock; a missing source gives false rather than an
            // exception.
            Source src;
            lock (this){
                src=(Source) Sources.Get(name);
            }
            return src != null && src.HasSubscribers();
        }

        string GetKey(Subscriber whom, QName source) {
            return "{" + P.ToString(((object) source).ToString()) + "}" + P.ToString(whom.GetName());
        }

        public override string ToString() {
            string urn=DomainURN;
            BrileRix.Framework.Util.IJIterator iter=GetSources().Iterator();
            System.Text.StringBuilder sb=new System.Text.StringBuilder();
            BrileRix.System_Mappings.StringBuilder.append(sb, "Publisher for '" + P.ToString(urn) + "' has these sources:");
            while (iter.HasNext()) {
                BrileRix.Framework.Lang.StringBufferSupport.Append(BrileRix.System_Mappings.StringBuilder.append(sb, "\n    "), ((Source) iter.Next()).GetName());
            }
            BrileRix.System_Mappings.StringBuilder.append(sb, "\n");
            return sb.ToString();
        }

        //----- END PUBLIC INTERFACE -----------------------------

        void AddSource(Source src) {
            bool fine;
            QName name;

            lock (this){
                fine=Logger.IsLoggable(Level.FINE);
                name=src.GetName();

                // Source names must be unique within a domain; a duplicate throws instead of
                // replacing the existing source.
                if (Sources.ContainsKey(name))
                    throw new System.InvalidOperationException("Can't have multiple sources named " + P.ToString(name) + " for domain " + P.ToString(DomainURN));
                
                Sources.Put(name, src);
                if (fine)
                    Logger.Log(Level.FINE, "Added source {0} to domain {1}", new object[] {name, DomainURN});
            }
        }

        Source GetSource(QName name) {
            lock (this){
                return (Source) Sources.Get(name);
            }
        }

        public virtual void RemoveSource(Source s) {
            bool fine;
            BrileRix.Framework.Util.IJIterator subscrIter;
            QName name;

            lock (this){
                fine=Logger.IsLoggable(Level.FINE);

                // unsubscribe everyone
                subscrIter=s.IterateSubscribers();
                while (subscrIter.HasNext()) {
                    // Each removed subscriber is terminated, even if it is still subscribed to
                    // other sources of this publisher.
                    RemoveSubscriber((Subscriber) subscrIter.Next(), s);
                }
                
                // now remove the source
                name=s.GetName();
                // The source leaves the map only after its subscribers are gone, so Publish cannot
                // find a source whose subscribers were already terminated.
                Sources.Remove(name);
                if (fine)
                    Logger.Log(Level.FINE, "Removed source {0} to domain {1}", new object[] {name, DomainURN});
            }
        }

        /// <summary>
        /// Callers are expected to hold the publisher lock; only the source's own set is locked
        /// here.
        /// </summary>
        bool RemoveSubscriber(Subscriber whom, Source s) {
            bool fine=Logger.IsLoggable(Level.FINE);
            bool subRemoved=s.RemoveSubscriber(whom);
            
            if (subRemoved) {
                QName name=s.GetName();
                string subName=GetKey(whom, name);
                // Terminate is called only when the subscriber really was in this source, so it
                // never runs twice for one removal.
                whom.Terminate();
                if (fine)
                    Logger.Log(Level.FINE, "Unsubscribed {0} from source {1} in domain {2}", new object[] {subName, name, DomainURN});
            }
            
            return subRemoved;
        }

        public virtual int CompareTo(object obj) {
            Publisher other=(Publisher)obj;
            // Ordering by domain URN is what GetSortedPublishers relies on; a null URN throws
            // here.
            return DomainURN.CompareTo(other.DomainURN);
        }

        #region embedded type: Source

        /// <summary>
        ///A named source of notifications.
        ///</summary>
        public class Source:System.IComparable {
        
        
            QName Name;
            BrileRix.Framework.Util.IJSet Users;

            public virtual QName GetName() {
                return Name;
            }

            protected internal Source(QName name) {
                _AP_Init();
                this.Name = name;
            }

            public override bool Equals(object other) {
                // Throws InvalidCastException when other is not a Source, and equality goes by
                // name alone.
                Source o=(Source) other;
                return ((object) Name).Equals(o.Name);
            }

            public override int GetHashCode() {
                return ((object) Name).GetHashCode();
            }

            /// <summary>
            ///Returns an iterator independent of modifications.
            ///</summary>
            protected internal virtual BrileRix.Framework.Util.IJIterator IterateSubscribers() {
                lock (this){
                    // Copying under the source lock gives callers an iterator that later adds or
                    // removes cannot invalidate.
                    return new BrileRix.Framework.Util.JHashSet(Users).Iterator();
                }
            }

            protected internal virtual bool AddSubscriber(Subscriber sub) {
                lock (this){
                    return Users.Add(sub);
                }
            }

            protected internal virtual bool RemoveSubscriber(Subscriber sub) {
                lock (this){
                    return Users.Remove(sub);
                }
            }

            protected internal virtual bool HasSubscribers() {
                lock (this){
                    return Users.Size() > 0;
                }
            }

            protected internal virtual bool IsSubscribed(Subscriber sub) {
                lock (this){
                    return Users.Contains(sub);
                }
            }

            public virtual int CompareTo(object obj) {
                Source other=(Source)obj;
                return this.Name.CompareTo(other.Name);
            }
            private void _AP_Init()
            {
                Users = new BrileRix.Framework.Util.JHashSet();
            }
        }

        #endregion
        private void _AP_Init()
        {
            Sources = new BrileRix.Framework.Util.JHashMap();
        }
    }
}
