namespace BrileRix.AgentNS.Subscribe {
    using ActionNS;
    using Handlers;
    using Level=BrileRix.Logging.Level;
    using P=BrileRix.Framework.Support;
    using Logger=BrileRix.Logging.Logger;

    ///<summary>Generalized subscription module. This module allows generic event/notification
    ///subscriptions.
    ///<br>All message types for each instance of Module are known to that instance
    ///at initialization time.
    ///<br>The Module is left available for further expansion
    ///with other message types.</summary>

    public class SubscriptionModule:Module {
        const string PKG_NAME="com.brilerix.agent.subscribe";
        public const string MOD_NAME="com.brilerix.subscribe";
        const string MOD_DESC="Generalized Subscription Module";
        const string MOD_VER="0.1";

        static readonly string CLS_NAME=P.ToString(SubscriptionModule.PKG_NAME) + ".SubscriptionModule";
        static Logger Logger=Logger.GetLogger(SubscriptionModule.CLS_NAME);

        BrileRix.Framework.Util.JHashMap Publishers;

       
        public SubscriptionModule() : 
                base(SubscriptionModule.MOD_NAME, SubscriptionModule.MOD_DESC, 
                SubscriptionModule.MOD_VER) {
                _AP_Init();
        }

        public virtual void AddPublisher(Publisher pub) {
            string domURN=pub.GetDomainName();
            // Only one publisher may exist per domain URN; use ReplacePublisher to overwrite it on
            // purpose.
            if (Publishers.ContainsKey(domURN))
                throw new System.ArgumentException("There is already a publisher registered for the " + P.ToString(domURN) + " domain.");
            Publishers.Put(domURN, pub);
        }

        public virtual void ReplacePublisher(Publisher pub) {
            string domURN=pub.GetDomainName();
            // Put overwrites any publisher already stored for the domain; the old one's sources
            // are left as they were.
            Publishers.Put(domURN, pub);
        }

        public virtual void RemovePublisher(Publisher pub) {
            // Removal goes by domain URN, so it also removes a different publisher registered
            // under the same URN.
            Publishers.Remove(pub.GetDomainName());
        }

        public virtual Publisher GetPublisher(string domainURN) {
            return (Publisher) Publishers.Get(domainURN);
        }

        public virtual BrileRix.Framework.Util.IJCollection GetPublisherURNs() {
            // The returned key view is not copied, so callers see later changes to the registry.
            return Publishers.KeySet();
        }

        public virtual BrileRix.Framework.Util.IJSortedSet GetSortedPublishers() {
            // A tree set orders publishers with Publisher.CompareTo, that is, by domain URN.
            return new BrileRix.Framework.Util.JTreeSet(Publishers.Values());
        }

        ///<summary>
        ///The Subscription module handles these messages: Subscribe,
        ///Unsubscribe, SetSubscriptions, ListSubscriptions,
        ///ListSubscriptionDomains and ListSubscriptionSources.
        ///</summary>
        ///<param name="bp">
        ///Backplane in which module is running. The initialization procedure
        ///of the module registers its handlers with the messaging system of
        ///this backplane.
        ///</param>
        public override void Initialize(Backplane bp) {
            // The handlers registered here receive this module, so they share its publisher
            // registry.
            MessagingSystem msgSys=bp.GetMessagingSystem();
            MessageHandlerAction action=new SubscribeAction(this);
            action.RegisterWith(msgSys);

            action=new UnsubscribeAction(this);
            action.RegisterWith(msgSys);

            action=new SetSubscriptionsAction(this);
            action.RegisterWith(msgSys);

            action=new ListSubscriptionsAction(this);
            action.RegisterWith(msgSys);

            action=new ListSubscriptionDomainsAction(this);
            action.RegisterWith(msgSys);

            action=new ListSubscriptionSourcesAction(this);
            action.RegisterWith(msgSys);
        }

        public override void InitializationComplete() {
        }

        public override ExtensionConfig GetConfigurator() {
            return null;
        }

        public override string GetVersion() {
            // This reports "1.0", while MOD_VER passed to the base constructor is "0.1".
            return "1.0";
        }
        private void _AP_Init()
        {
            Publishers = new BrileRix.Framework.Util.JHashMap();
        }
    }
}
