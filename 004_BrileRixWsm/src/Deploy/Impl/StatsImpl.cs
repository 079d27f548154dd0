/*
 * Collects named count statistics, each pairing an entity with an optional query criterion, and
 * later holds their results. Requests come in through AddCount or are rebuilt from XML by
 * ParseStats, and both store StatInfo entries in one map keyed by name. StatRequests hands the
 * entries out so their results can be set, and GetCountResult reads a result back. ToXML writes
 * each entry as either a request or a result, ParseStatInfo reads either form back, and
 * ClearResults returns every entry to the request form.
 */
namespace BrileRix.Wsm.Deploy.Impl
{
  using System;
  using System.Xml;
  using BrileRix.Framework;
  using BrileRix.Framework.Lang;
  using BrileRix.Framework.Util;
  using BrileRix.DataStore.Broker.Query;
  using BrileRix.Xmlaccess.Xml;
  public class StatsImpl : Stats
  {
    /// <summary>
    /// This is the only stat function supported: every StatInfo starts with it, and SetResult(fn,
    /// result) rejects any other.
    /// </summary>
    public const string COUNT_FN = "count";
    
    /// <summary>
    /// Maps a statistic name to its StatInfo; every method below reads or fills this one map.
    /// </summary>
    private JHashMap  MStats;
    
    public StatsImpl()
    {
      // _AP_Init sets the map to null first, so the map must be assigned right after it.
      _AP_Init();
      this.MStats = new JHashMap();
      
    }
    
    /** 
     * Add a count request to the stats report to be generated.
     * @param            name the name to identify this statistic
     *                   in the report.
     * @param            entity the entity we're counting
     * @param            crit the criterion we're trying to satisfy
     **/
    public virtual void AddCount(string name, string entity, Criterion crit)
    {
      this.MStats.Put(name, new StatsImpl.StatInfo(name, entity, crit));
      
    }
    
    /** 
     * Return the number, or -1 if not found.
     * @param            name the name of the statistic.
     * @return           The number of entries of this type or -1 if the
     *                   the name wasn't found.
     **/
    public virtual int GetCountResult(string name)
    {
      // The cast holds because AddCount and AddStatInfo are the only places that put values into
      // the map, and both store StatInfo.
      StatsImpl.StatInfo si = (StatsImpl.StatInfo)this.MStats.Get(name);
      if(si == null || si.GetResult() == null)
      {
        return - 1;
      }
      // The result must already be set as an integer; a missing or cleared result returns -1
      // above.
      return ((JInteger)si.GetResult()).IntValue();
      
    }
    
    /** 
     * Generate an XML representation of the stats result.
     * @param            xmlCreator the XML creator object to use for 
     *                   generating the XML result
     **/
    public virtual void ToXML(XMLCreator xmlCreator)
    {
      // The wrapper element uses the exm prefix, and each entry writes its own child element
      // inside it in the map's iteration order.
      xmlCreator.BeginElement("exm" + ":" + "stats");
      IJSet entrySet = this.MStats.EntrySet();
      IJIterator i = entrySet.Iterator();
      while(i.HasNext())
      {
        IJMap_Entry entry = (IJMap_Entry)i.Next();
        StatsImpl.StatInfo si = (StatsImpl.StatInfo)entry.GetValue();
        si.ToXML(xmlCreator);
        
      }
      xmlCreator.EndElement();
      
    }
    
    /** 
     * Clear the query results
     **/
    public virtual void ClearResults()
    {
      IJSet entrySet = this.MStats.EntrySet();
      IJIterator i = entrySet.Iterator();
      while(i.HasNext())
      {
        IJMap_Entry entry = (IJMap_Entry)i.Next();
        StatsImpl.StatInfo si = (StatsImpl.StatInfo)entry.GetValue();
        // A null argument resolves to the object overload, so the result becomes null; ToXML then
        // writes the request form again and GetCountResult returns -1.
        si.SetResult(null);
        
      }
      
    }
    
    /** 
     * Return all the search requests.
     **/
    public virtual IJList StatRequests()
    {
      JArrayList res = new JArrayList();
      IJIterator i = this.MStats.EntrySet().Iterator();
      while(i.HasNext())
      {
        // The list is new, but it holds the same StatInfo objects as the map, so results set on
        // them are seen by GetCountResult and ToXML.
        res.Add(((IJMap_Entry)i.Next()).GetValue());
      }
      return res;
      
    }
    
    /** 
     * Get the Stats element.
     **/
    public static StatsImpl ParseStats(XmlElement statsElem)
    {
      StatsImpl stats = new StatsImpl();
      // Each child element of statsElem becomes one StatInfo, whatever its element name.
      for(XmlElement statInfoElem = DOM.GetFirstChildElement(statsElem); statInfoElem != null; statInfoElem = DOM.GetNextElement(statInfoElem))
      {
        StatsImpl.StatInfo stat = StatsImpl.StatInfo.ParseStatInfo(statInfoElem);
        stats.AddStatInfo(stat);
        
      }
      return stats;
      
    }
    
    /** 
     * Add the stat info
     **/
    private void AddStatInfo(StatsImpl.StatInfo sInfo)
    {
      this.MStats.Put(sInfo.GetName(), sInfo);
      
    }
    
    //////////////////////////////////////////////////
    //
    // Inner class to store the stat info
    //
    //////////////////////////////////////////////////

    public class StatInfo
    {
      internal String MName;
      
      internal String MEntity;
      
      internal Criterion MCrit;
      /// <summary>
      /// Only _AP_Init sets this, to COUNT_FN, and ToXML uses it as the element's local name.
      /// </summary>
      internal String MFn;
      
      internal object MResult;
      
      //////////////////////////////////////////////////
      //
      // Public methods
      //
      //////////////////////////////////////////////////

      public StatInfo(String name, String entity, Criterion crit)
      {
        _AP_Init();
        this.MName = name;
        this.MEntity = entity;
        this.MCrit = crit;
        
      }
      
      public virtual String GetName()
      {
        return this.MName;
        
      }
      
      public virtual String GetEntity()
      {
        return this.MEntity;
        
      }
      
      public virtual Criterion GetCrit()
      {
        return this.MCrit;
        
      }
      
      public virtual String GetFn()
      {
        return this.MFn;
        
      }
      
      public virtual object GetResult()
      {
        return this.MResult;
        
      }
      
      public virtual void SetResult(int result)
      {
        this.MResult = new JInteger(result);
        
      }
      
      public virtual void SetResult(String fn, String result)
      {
        // For example, a "count" element with text "42" stores JInteger 42; if creating the
        // JInteger throws FormatException, -1 is stored instead.
        if(fn.Equals(Support.ToString(COUNT_FN)))
        {
          try
          {
            this.MResult = new JInteger(result);
            
          }catch(FormatException)
          {
            this.MResult = new JInteger(- 1);
          }
        }
        else
        {
          // fn must not be null, because fn.Equals above is called on it before this check.
          throw new System.ArgumentException("Unknown stat function");
        }
        
      }
      
      public virtual void SetResult(object result)
      {
        this.MResult = result;
        
      }
      
      public virtual void ToXML(XMLCreator xmlCreator)
      {
        xmlCreator.BeginElement("exm" + ":" + Support.ToString(this.MFn));
        xmlCreator.AddAttr("name", this.MName);
        // Whether a result is set chooses the form: with a result, isResult="true" and the result
        // as text; without one, the entity attribute and an optional criterion child element.
        bool isNull = this.MResult == null;
        if(!isNull)
        {
          xmlCreator.AddAttr("isResult", "true");
          xmlCreator.WriteText(this.MResult.ToString());
          
        }
        else
        {
          xmlCreator.AddAttr("entity", this.MEntity);
          isNull = this.MCrit == null;
          if(!isNull)
          {
            this.MCrit.ToXML(xmlCreator);
          }
        }
        xmlCreator.EndElement();
        
      }
      
      public static StatsImpl.StatInfo ParseStatInfo(XmlElement s)
      {
        StatsImpl.StatInfo stat = null;
        String type = s.LocalName;
        String name = DOM.GetAttr(s, null, "name");
        String isR = DOM.GetAttr(s, null, "isResult");
        // Only the exact string "true" selects the result form; a missing or different value is
        // read as a request.
        if(isR != null && isR.Equals("true"))
        {
          stat = new StatsImpl.StatInfo(name, null, null);
          // A result entry has a null entity and criterion, and the element's local name is passed
          // as fn, so any name other than count throws ArgumentException.
          stat.SetResult(type, DOM.GetTrimmedText(s));
        }
        else
        {
          String entity = DOM.GetAttr(s, null, "entity");
          // The first child element, if there is one, is parsed as the criterion; with no child
          // element the criterion stays null.
          XmlElement critElem = DOM.GetFirstChildElement(s);
          Criterion crit = critElem == null ? null : Criterion.FromXML(critElem);
          stat = new StatsImpl.StatInfo(name, entity, crit);
        }
        return stat;
        
      }
      
      private void _AP_Init()
      {
        this.MName = null;
        this.MEntity = null;
        this.MCrit = null;
        // Every StatInfo gets the count function here, because no other code assigns MFn.
        this.MFn = StatsImpl.COUNT_FN;
        this.MResult = null;
        
      }
    }
    
    private void _AP_Init()
    {
      this.MStats = null;
      
    }

  }
}
