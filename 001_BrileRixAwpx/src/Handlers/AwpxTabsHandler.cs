using System;

using HttpRequest = System.Web.HttpRequest;

using BrileRix.Framework;
using BrileRix.Framework.Util;

using BrileRix.Awpx.Utils;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Framing;

namespace BrileRix.Awpx.Handlers {
  /// <summary>
  /// Provides handling for tabs/sub-tab presentation, including the presentation
  /// and a non-dynamic content handler which is instanced only when requested.
  /// </summary>
  public class AwpxTabsHandler : AwpxPageHandler, AwpxFramingPageHandler {  

    /// <summary>
    /// The normal style class
    /// </summary>
    public const string STYLE_BASIC = "basic";

    /// <summary>
    /// Style class for the portal.
    /// </summary>
    public const string STYLE_MAIN = "main";
    
    /// <summary>
    /// Child name for start positioned tab content.
    /// </summary>
    public const string CHILD_START = "start";

    /// <summary>
    /// Child name for end positioned tab content.
    /// </summary>
    public const string CHILD_END = "end";
    
    /// <summary>
    /// Child name for default tab content.
    /// </summary>
    public const string CHILD_DEFAULT = "default";

    /// <summary>
    /// State variable for the current tab
    /// </summary>
    public const string STATE_TAB = "Tab";

    #region TabEntry
    /// <summary>
    /// Represents a typical tab entry. This is used exclusively
    /// as input to setTabs(). Overrides should override this class.
    /// </summary>
    public class TabEntry {
      private AwpxTabsHandler TabsHandler = null;
      private string Name;
      private string Label;
      private string ImageUrl;
      private string ToolTip;
      private System.Type BodyHandler;
      private string OverrideUrl;
      private bool Disabled;
      private string DisabledJSOnClick;
      private string HelpId;

      public TabEntry (string name, string label, System.Type bodyHandler) :
        this (name, label, label, null, bodyHandler, null) {
      }

      public TabEntry (string name, string label, string toolTip, System.Type bodyHandler) :
        this (name, label, toolTip, null, bodyHandler, null) {
      }

      public TabEntry (string name, string label, string toolTip, string imageUrl, System.Type bodyHandler) :
        this (name, label, toolTip, imageUrl, bodyHandler, null){
      }

      public TabEntry (string name, string label, System.Type bodyHandler,
                       string overrideUrl) : this (name, label, label,
                                                 null, bodyHandler,
                                                 overrideUrl) {
      }

      public TabEntry (string name, string label, string toolTip,  string imageUrl, 
                       System.Type bodyHandler,
                       string overrideUrl) {
        this.Name = name;
        this.Label = label;
        this.BodyHandler = bodyHandler;
        this.OverrideUrl = overrideUrl;
        this.ToolTip = toolTip;
        this.ImageUrl = imageUrl;
      }

      /// <summary>
      /// Create a tab as a link that can call JS before proceeding
      /// </summary>
      /// <param name="name">Name of tab (no-spaces)</param>
      /// <param name="label">Label of tab</param>
      /// <param name="disabledJSOnClick">JS string to run onClick.</param>
      public TabEntry (string name, string label, string disabledJSOnClick) : this (name, label, (string) null, disabledJSOnClick) {}

      /// <summary>
      /// Create a tab as a link that can call JS before proceeding
      /// </summary>
      /// <param name="name">Name of tab (no-spaces)</param>
      /// <param name="label">Label of tab</param>
      /// <param name="disabledJSOnClick">JS string to run onClick.</param>
      /// <param name="imageUrl">/Image URL to show next to tab.</param>
      public TabEntry (string name, string label, string imageUrl, string disabledJSOnClick) {
        // This form always builds a disabled tab with no body handler; the click script stands in
        // for navigation.
        this.Name = name;
        this.Label = label;
        this.Disabled = true;
        this.DisabledJSOnClick = disabledJSOnClick;
        this.ImageUrl = imageUrl;
      }

      protected internal virtual void SetTabsHandler(AwpxTabsHandler tabsHandler) {
        this.TabsHandler = tabsHandler;
      }


      /// <summary>
      /// Sets the help id for the tab
      /// </summary>
      public virtual void SetHelpId( string helpId ) {
        this.HelpId = helpId;
      }

      /// <summary>
      /// Gets the help id for the tab.
      /// </summary>
      public virtual string GetHelpId() {
        return this.HelpId;
      }

      /// <summary>
      /// With a help id, the link also carries the help area classes, e.g. id "x1" gives "tabs-link
      /// helpArea helpId_x1".
      /// </summary>
      public virtual string GetInactiveHelpStyle() {
        if ( this.HelpId != null ) {
          return "tabs-link helpArea helpId_" + this.HelpId;
        }

        return "tabs-link";
      }

      public virtual string GetActiveHelpStyle() {
        if ( this.HelpId != null ) {
          return "tabs-active-tab helpArea helpId_" + this.HelpId;
        }

        return "tabs-active-tab";
      }

      /// <summary>
      /// Sets the tooltip.
      /// </summary>
      public virtual void SetToolTip(string toolTip) {
        this.ToolTip = toolTip;
      }

      /// <summary>
      /// Retrieves the tooltip.
      /// </summary>
      public virtual string GetToolTip() {
        return this.ToolTip;
      }

      /// <summary>
      /// Sets the tab's name.
      /// </summary>
      public virtual void SetName(string name) {
        this.Name = name;
      }

      /// <summary>
      /// Gets the tab's name.
      /// </summary>
      public virtual string GetName() {
        return this.Name;
      }

      /// <summary>
      /// Sets the tab's label.
      /// </summary>
      public virtual void SetLabel(string label) {
        this.Label = label;
      }

      /// <summary>
      /// Determines if the tab has an image.
      /// </summary>
      public virtual bool HasImage() {
        return this.ImageUrl != null;
      }

      /// <summary>
      /// Gets the URL of the image to be used.
      /// </summary>
      public virtual string GetImageLocation() {
        // Requires the entry to have been passed through SetTabs first, otherwise TabsHandler is
        // null.
        return AwpxHtmlUtils.GetAbsoluteUrl(this.TabsHandler.GetImageReferencePageHandler(), this.GetImageUrl());
      }

      /// <summary>
      /// Gets the image's URL (relative).
      /// </summary>
      public virtual string GetImageUrl() {
        return this.ImageUrl;
      }

      /// <summary>
      /// Sets the tab's image
      /// </summary>
      public virtual void SetImageUrl(string imageUrl) {
        this.ImageUrl = imageUrl;
      }

      /// <summary>
      /// Gets the tab's label.
      /// </summary>
      public virtual string GetLabel() {
        return this.Label;
      }

      /// <summary>
      /// Sets the type of the body handler.
      /// </summary>
      public virtual void SetBodyHandler(System.Type bodyHandler) {
        this.BodyHandler = bodyHandler;
      }

      /// <summary>
      /// Gets the body handler of the tab.
      /// </summary>
      public virtual System.Type GetBodyHandler() {
        return this.BodyHandler;
      }

      /// <summary>
      /// Sets the URL that the tab should point to.
      /// </summary>
      public virtual void SetOverrideUrl(string overrideUrl) {
        this.OverrideUrl = overrideUrl;
      }

      /// <summary>
      /// Gets the override URL in the event that the tab should point to
      /// a non-body handling URL.
      /// </summary>
      public virtual string GetOverrideUrl() {
        return this.OverrideUrl;
      }

      /// <summary>
      /// Sets whether or not the tab is disabled.
      /// </summary>
      public virtual void SetDisabled(bool disabled) {
        this.Disabled = disabled;
      }

      /// <summary>
      /// Gets whether or not the tab is disabled.
      /// </summary>
      public virtual bool IsDisabled() {
        return this.Disabled;
      }
      
      public virtual void SetDisabledJSOnClick(string disabledJSOnClick) {
        this.DisabledJSOnClick = disabledJSOnClick;
      }
      public virtual string GetDisabledJSOnClick() {
        return this.DisabledJSOnClick;
      }
    }
    #endregion
  
    /// <summary>
    /// Indicates whether or not the tabs can be unselected when rendered.
    /// The semantics of this are that if false, the first non-disabled
    /// tab will be chosen leading to the first body to be viewed. This
    /// is typically desirable for status tabs. If true, no tab body will
    /// be visible until a tab is selected.
    /// </summary>
    private bool CanBeUnselected = false;
    /// <summary>
    /// Tabs 
    /// </summary>
    private IJList Tabs = new JLinkedList();
    
    /// <summary>
    /// Style class 
    /// </summary>
    private string StyleClass = STYLE_BASIC;
    
    /// <summary>
    /// Whether or not the tabs are manually controlled 
    /// </summary>
    private bool Manual = false;
    
    /// <summary>
    /// Body root for content, whether the parent or a manual region. 
    /// </summary>
    private AwpxPageHandler BodyRoot = null;

    /// <summary>
    /// Whether or not the tabs are visible. 
    /// </summary>
    private bool TabsVisible = true;
    
    /// <summary>
    /// Whether or not the tabs are disabled. 
    /// </summary>
    private bool Disabled = false;

    /// <summary>
    /// Reference which supplies the base location for tab images (which themselves are relative).
    /// May be required for nested tabs whereby the intent is for the image to always be relative
    /// to a fixed location.
    /// </summary>
    private AwpxPageHandler ImageReference = null;

    public AwpxTabsHandler() {
      // By default the handler hosts its own tab bodies; SetBodyRoot redirects them for manual
      // layouts.
      this.BodyRoot = this;
    }

    public override void Init() {
      base.Init();
      
      // Tab image URLs resolve against the parent unless a fixed reference is set afterwards; a
      // reference set before Init is overwritten here.
      this.ImageReference = this.GetParent();
    }
    
    /// <summary>
    /// Tab bodies are created lazily here only while this handler hosts its own bodies; with a
    /// separate body root, InstanceBody adds them to that root instead. A name matching a tab with
    /// no body handler yields null rather than falling through to the base lookup, so such a tab
    /// never gets a child.
    /// </summary>
    public override AwpxPageHandler InitChild(string name) {
      if (this == this.GetBodyRoot()) {       
        IJIterator iterator = this.Tabs.Iterator();
        while (iterator.HasNext()) {
          TabEntry tab = (TabEntry) iterator.Next();
          if (name.Equals(tab.GetName())) {
            if (tab.GetBodyHandler() != null) {
              return this.AddChildOfType(tab.GetName(), tab.GetBodyHandler());
            }

            return null;
          }
        }
      }

      return base.InitChild(name);
    }

    /// <summary>
    /// Handles manual commands.
    /// <ul>
    /// <li>AWPforward=navigator. Allows for commands to be executed that result in
    /// a navigation. </li></ul>
    /// </summary>
    public virtual AwpxFramingNavigator OnCommand() {
      return null;
    }

    /// <summary>
    /// Sets the style class for rendering.
    /// </summary>
    public virtual void SetStyleClass(string styleClass) {
      this.StyleClass = styleClass;
    }

    /// <summary>
    /// Gets the style class for rendering.
    /// </summary>
    public virtual string GetStyleClass() {
      return this.StyleClass;
    }

    /// <summary>
    /// Sets whether or not the tabs are disabled.
    /// </summary>
    public virtual void SetDisabled(bool disabled) {
      this.Disabled = disabled;
    }

    /// <summary>
    /// Gets whether or not the tabs are disabled.
    /// </summary>
    public virtual bool IsDisabled() {
      return this.Disabled;
    }

    /// <summary>
    /// Sets whether or not the tabs should be controlled manually.
    /// </summary>
    public virtual void SetManual(bool manual) {
      this.Manual = manual;
    }

    /// <summary>
    /// Gets whether or not the tabs are manually controlled.
    /// </summary>
    public virtual bool IsManual() {
      return this.Manual;
    }

    /// <summary>
    /// Sets the image reference handler from which URLs are to be derived.
    /// </summary>
    public virtual void SetImageReferencePageHandler(AwpxPageHandler imageReference) {
      this.ImageReference = imageReference;
    }

    /// <summary>
    /// Gets the image reference handler from which URLs are to be derived.
    /// </summary>
    public virtual AwpxPageHandler GetImageReferencePageHandler() {
      return this.ImageReference;
    }

    /// <summary>
    /// Sets the body root. This is the host for tab body content. In the event that this is the current
    /// AwpxTabsHandler, tab content is hosted by this handler. Use another root for manual tab layouts.
    /// </summary>
    public virtual void SetBodyRoot(AwpxPageHandler bodyRoot) {
      // A null root would break the identity checks against this handler used throughout, so it is
      // rejected at once.
      if (bodyRoot == null) {
        throw new System.NullReferenceException("The body root cannot be null");
      }
      this.BodyRoot = bodyRoot;
    }

    /// <summary>
    /// Retrieves the body root.
    /// </summary>
    public virtual AwpxPageHandler GetBodyRoot() {
      return this.BodyRoot;
    }

    /// <summary>
    /// Shortcut for AddChildOfType(DEFAULT_CHILD, defaultChild).
    /// </summary>
    public virtual AwpxPageHandler AddDefaultChildOfType(System.Type defaultChild) {
      return this.AddChildOfType(CHILD_DEFAULT, defaultChild);
    }

    /// <summary>
    /// Whether or not a default child was registered
    /// </summary>
    public virtual bool HasDefaultChildHandler() {
      return this.HasChild(CHILD_DEFAULT);
    }

    /// <summary>
    /// Sets whether or not tabs should be visible when presented
    /// </summary>
    public virtual void SetTabsVisible(bool tabsVisible) {
      this.TabsVisible = tabsVisible;
    }

    /// <summary>
    /// Determines whether or not tabs should be visible when presented.
    /// </summary>
    public virtual bool IsTabsVisible() {
      return this.TabsVisible;
    }

    /// <summary>
    /// Sets whether or not it's OK if the tab is unselected when descending to the next
    /// level of navigation.
    ///
    /// If a tab is not selected and the tabs cannot be unselected, the first
    /// non-disabled tab will automatically be selected.
    /// </summary>
    public virtual void SetCanBeUnselected(bool canBeUnselected) {
      this.CanBeUnselected = canBeUnselected;
    }

    /// <summary>
    /// Whether or not the tabs can be unselected.
    /// </summary>
    public virtual bool IsCanBeUnselected() {
      return this.CanBeUnselected;
    }

    /// <summary>
    /// Gets the first tab, skipping disabled tabs unless they are included.
    /// </summary>
    private TabEntry GetFirstTab(bool includeDisabled) {
      // Returns the first entry in insertion order; with includeDisabled false, disabled tabs are
      // skipped, and null means none qualified.
      IJIterator iterator = this.Tabs.Iterator();
      while (iterator.HasNext()) {
        TabEntry tab = (TabEntry) iterator.Next();
        if(includeDisabled){
          return tab;
        }else if(!tab.IsDisabled()){
          return tab;
        }
      }
      return null;
    }

    /// <summary>
    /// Sets tab entries for the tab handler. Increases the likelihood that body handlers are
    /// retrievable.
    ///
    /// If the tab handler cannot exist unselected, then the first tab will be selected,
    /// thereby leading to its body. This is typically the default behavior.
    ///
    /// If the tabs can exist unselected and no tab is selected, no body content will
    /// be presented.
    /// </summary>
    public virtual void SetTabs(AwpxTabsHandler.TabEntry[] tabEntries) {
      // Entries are re-parented to this handler before the selection is checked, because
      // GetImageLocation on an entry needs TabsHandler set. Clearing first means a repeated call
      // replaces the list rather than appending to it.
      this.Tabs.Clear();      
      for(int i = 0; i < tabEntries.Length; i++) {
        tabEntries[i].SetTabsHandler(this);
        this.Tabs.Add(tabEntries[i]);          
      }
      
      TabEntry selectedTab;      
      bool mustSelectTab = false;
      // A stale selection kept in navigation state (a tab renamed, removed or now disabled) is
      // dropped here. When selection is mandatory, the first enabled tab takes its place; with
      // tabs [a(disabled), b, c] and no valid selection, "b" becomes selected.
      string selectedTabName = this.GetSelectedTab();
      if (selectedTabName != null) {
        selectedTab = this.GetTab(selectedTabName);
        if (selectedTab == null || selectedTab.IsDisabled()) {
          // The stored state is cleared directly, since CanBeUnselected may be false here and the
          // fallback selection below must still be reached.
          this.RemoveNavigationStateAttribute(STATE_TAB);
          mustSelectTab = !this.IsCanBeUnselected();
        }
      }
      else {
        mustSelectTab = !this.IsCanBeUnselected();
      }

      if (mustSelectTab) {
        TabEntry first = this.GetFirstTab(false);
        
        if(first != null) {
          this.SetSelectedTab(first.GetName());
        }
        else {
          // An empty tab array also ends here when a selection is required, since GetFirstTab
          // returns null.
          throw new System.InvalidOperationException("All tabs are disabled, but we require a selection");
        }
      }
      else {
        // Both branches end by instancing the body: SetSelectedTab calls InstanceBody itself, so
        // this branch covers only the case where no new selection was made.
        this.InstanceBody();
      }
    }

    /// <summary>
    /// Retrieves a tab from its position in the defined tab list.
    /// </summary>
    public virtual TabEntry GetTab(int index) {
      return (TabEntry) Tabs.Get(index);
    }

    /// <summary>
    /// Gets a tab from its name. 
    /// </summary>
    public virtual TabEntry GetTab(string name) {
      
      IJIterator iterator = this.Tabs.Iterator();
      while (iterator.HasNext()) {
        TabEntry tab = (TabEntry) iterator.Next();
        // GetName() is called on each entry, so an entry with a null name throws here; a null
        // argument simply matches nothing.
        if (tab.GetName().Equals(name)) {
          return tab;
        }
      }
      
      return null;
    }

    /// <summary>
    /// Sets the selected tab. Once the tab is set, the body will be derived.
    /// 
    /// In the event that tabs can be unselected, a null value can be supplied
    /// to cause no tab body to be rendered until a tab is selected.
    /// </summary>
    public virtual void SetSelectedTab(string name) {
      // Null clears the navigation state entry; it is rejected unless CanBeUnselected is true,
      // which keeps the rule that a selection always exists otherwise.
      if (name == null) {
        if (!this.IsCanBeUnselected()) {
          throw new System.InvalidOperationException("Cannot remove selection when tabs state must exist");
        }
        
        this.RemoveNavigationStateAttribute(STATE_TAB);
        this.InstanceBody();
        return;
      }
      
      TabEntry tabEntry = this.GetTab(name);            
      // Unknown and disabled names are both rejected, so the stored tab state only ever names an
      // enabled, registered tab at the time it is set.
      if (tabEntry != null && !tabEntry.IsDisabled()) {
        this.SetNavigationStateAttribute(STATE_TAB, name);
        this.InstanceBody();
      }
      else {
        throw new System.InvalidOperationException("Cannot set unknown or disabled tab: " + 
          Support.ToString(name));
      }
    }

    /// <summary>
    /// Ensures that the body is instanced according to the tab selection state.
    /// </summary>
    private void InstanceBody() {
      // Called for its side effect: resolving the child makes the framework create the selected
      // tab's body (or the default child) through InitChild.
      this.GetBodyChild();

      // With a separate body root, InitChild here does not create tab bodies, so the selected
      // tab's handler is added to that root directly. The child is keyed by tab name, the same
      // name GetBodyChild looks up.
      if (this != this.GetBodyRoot()) {        
        // GetTab(null) finds no tab when nothing is selected, so no body is added.
        TabEntry tab = this.GetTab(this.GetSelectedTab());
        
        if (tab != null && tab.GetBodyHandler() != null) {
          this.GetBodyRoot().AddChildOfType(tab.GetName(), tab.GetBodyHandler());
        }
      }
    }

    /// <summary>
    /// Retrieves the state variable for the tab selection state.
    /// </summary>
    public virtual string GetSelectedTab() {
      return this.GetNavigationStateAttribute(STATE_TAB);
    }

    /// <summary>
    /// Gets the position of the tab.
    /// </summary>
    public virtual int GetTabIndex(String name) {
      // Returns the zero-based position in insertion order, or -1 when no tab has that name.
      int i = 0;
      IJIterator iterator = this.Tabs.Iterator();
      while (iterator.HasNext()) {
        TabEntry tab = (TabEntry) iterator.Next();
        if (tab.GetName().Equals(name)) {
          return i;
        }
        
        i++;
      }
      
      // default.
      return -1;
    }

    /// <summary>
    /// Retrieves the tab collection.
    /// </summary>
    public virtual IJList GetTabs() {
      // Returns a copy, so callers changing the list do not alter the registered tabs.
      return new JLinkedList(Tabs);
    }

    /// <summary>
    /// Determines whether or not a body child handler exists.
    /// </summary>
    public virtual bool HasBodyChild() {
      return (this.GetBodyChild() != null);
    }

    /// <summary>
    /// Gets the body child handler.
    /// </summary>
    public virtual AwpxPageHandler GetBodyChild() {
      AwpxPageHandler childHandler = null;

      // A separate body root holds the tab bodies, so only the default child of this handler is
      // consulted then.
      if (this == this.GetBodyRoot()) {
        string tabName = this.GetSelectedTab();        
        if (tabName != null) {
          childHandler = this.GetChild(tabName);
        }
      }
      
      // Falls back to the "default" child when no tab is selected or the selected tab has no body
      // handler.
      if (childHandler == null) {
        childHandler = this.GetChild(CHILD_DEFAULT);
      }
      
      return childHandler;
    }

    /// <summary>
    /// Shortcut method for AddChildOfType(START_CHILD, pageHandlerClass)
    /// </summary>    
    public virtual AwpxPageHandler AddStartChildOfType(System.Type pageHandlerClass) {
      return this.AddChildOfType(CHILD_START, pageHandlerClass);
    }

    /// <summary>
    /// Determines whether or not a "start" child has been declared.
    /// </summary>
    public virtual bool HasStartChild() {
      return this.HasChild(CHILD_START);
    }

    /// <summary>
    /// Shortcut method for AddChildOfType(END_CHILD, pageHandlerClass)
    /// </summary>    
    public virtual AwpxPageHandler AddEndChildOfType(System.Type pageHandlerClass) {
      return this.AddChildOfType(CHILD_END, pageHandlerClass);
    }
    
    /// <summary>
    /// Determines whether or not an "end" child has been declared.
    /// </summary>
    public virtual bool HasEndChild() {
      return this.HasChild(CHILD_END);
    }

  }
}
