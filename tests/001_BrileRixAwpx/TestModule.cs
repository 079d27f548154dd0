using System;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Handlers;
using BrileRix.Awpx.Utils;

namespace BrileRix.Tests.Awpx
{
    /// <summary>
    /// The module of the test web application (webapp/application/conf/app.config), id "test":
    /// its pages are under webapp/test/pages.
    /// </summary>
    public class TestModule : AwpxModule
    {
        public override void Init()
        {
            base.Init();
            SetId("test");
            DefinePage("pages", typeof(HelloPageHandler), true);
            DefinePage("pages", typeof(CounterPageHandler), true);
            DefinePage("pages", typeof(FailingPageHandler), true);
            DefinePage("pages", typeof(InnerPageHandler));
            DefinePage("pages", typeof(OtherPageHandler));
            DefinePage("pages", typeof(TabsTestPageHandler), true);
            DefinePage("pages", typeof(IncludeTestPageHandler), true);
            DefinePage("pages", typeof(LifecyclePageHandler), true);
        }
    }

    /// <summary>Greets the name given in the request.</summary>
    public class HelloPageHandler : AwpxPageHandler
    {
        public virtual string GetGreeting()
        {
            return "Hello " + GetRequestContext().GetRawParameter("name");
        }
    }

    /// <summary>
    /// Adds the submitted amount (a long, not negative) to a total kept in the page's navigation state;
    /// a refused or unbound amount is shown again instead.
    /// </summary>
    public class CounterPageHandler : AwpxPageHandler
    {
        // 1 until the submitted value is bound, so an action run without it shows in the total.
        private long Amount = 1;

        public virtual long GetAmount()
        {
            return Amount;
        }

        public virtual void SetAmount(long amount)
        {
            Amount = amount;
        }

        public virtual long GetTotal()
        {
            string total = GetNavigationStateAttribute("total");
            return (total == null) ? 0 : long.Parse(total);
        }

        public override AwpxForward Validate(AwpxErrors errors)
        {
            return (errors == null) ? null : CreateForwardToRender();
        }

        /// <summary>The submit handler of the action "Add".</summary>
        public virtual AwpxForward Add(AwpxSubmitHandlerEvent ev)
        {
            SetNavigationStateAttribute("total", (GetTotal() + Amount).ToString());
            return null;
        }
    }

    /// <summary>Fails on entry.</summary>
    public class FailingPageHandler : AwpxPageHandler
    {
        public override AwpxForward OnEnter()
        {
            throw new AwpxException("the failing page fails");
        }
    }

    /// <summary>A page that is not a root: not reachable by URL.</summary>
    public class InnerPageHandler : AwpxPageHandler
    {
    }

    /// <summary>Another page that is not a root.</summary>
    public class OtherPageHandler : AwpxPageHandler
    {
    }

    /// <summary>A page holding the framework's tabs: "inner" (selected first) and "other".</summary>
    public class TabsTestPageHandler : AwpxPageHandler
    {
        public override void Init()
        {
            base.Init();
            AwpxTabsHandler tabs = (AwpxTabsHandler) AddChildOfType("tabs", typeof(AwpxTabsHandler));
            tabs.SetTabs(new AwpxTabsHandler.TabEntry[] {
                new AwpxTabsHandler.TabEntry("inner", "Inner", typeof(InnerPageHandler)),
                new AwpxTabsHandler.TabEntry("other", "Other", typeof(OtherPageHandler)) });
        }
    }

    /// <summary>A page including the fragment Fragment.xhtml beside it through the framework's include handler.</summary>
    public class IncludeTestPageHandler : AwpxPageHandler
    {
        public override void Init()
        {
            base.Init();
            AwpxIncludeXhtmlHandler include = (AwpxIncludeXhtmlHandler) AddChildOfType("include", typeof(AwpxIncludeXhtmlHandler));
            include.SetXhtmlFile("Fragment.xhtml");
        }
    }

    /// <summary>Shows what its Init set up, or that its Destroy ran.</summary>
    public class LifecyclePageHandler : AwpxPageHandler
    {
        private string State = "new";

        public override void Init()
        {
            base.Init();
            State = "initialized";
        }

        public override void Destroy()
        {
            State = "destroyed";
        }

        public virtual string GetState()
        {
            return State;
        }
    }
}
