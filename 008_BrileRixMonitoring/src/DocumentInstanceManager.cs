/*
 * Keeps a map from document qualified names to DocumentInstanceMember objects: one scalar member
 * created at construction, plus one member per distinct indexed instrument URI and local name.
 * AddInstrumentsToDoc sends scalar instruments to the scalar member and each indexed instrument to
 * its own member, creating that member the first time the name appears. GetInstrument first
 * searches the merged instrument maps of all members and then falls back to a member looked up by
 * name. The list methods leave out the scalar member.
 */
using System;
using BrileRix.AgentNS;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Instruments;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess;
using BrileRix.DOM;
using BrileRix.Framework.Text;
using BrileRix.System_Mappings.Xml_Mappings;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;

namespace BrileRix.Monitoring {
public class DocumentInstanceManager {
  /// <summary>
  /// Keys are member QNames and values are DocumentInstanceMember objects.
  /// </summary>
  private JTreeMap M_members;
  public QName M_scalarMemberName;

  internal DocumentInstanceManager() {
    // This call must run first, because it creates the map that the scalar member is put into.
    _AP_Init();
    // The scalar member's name joins the amf namespace with the instrument document's local name;
    // it has no master instrument and is not indexed.
    M_scalarMemberName = new QName("http://namespace.brilerix.com/amf",
                                   Instruments.InstrumentConstants.INSTRUMENT_DOC_NAME.GetLocalname());
    M_members.Put(M_scalarMemberName, new
                             DocumentInstanceMember(M_scalarMemberName, null, false));
  }

  public virtual IJIterator GetMemberKeyIterator() {
    return M_members.KeySet().Iterator();
  }

  public virtual DocumentInstanceMember GetMember(QName name) {
    return (DocumentInstanceMember) M_members.Get(name);
  }

  public virtual DocumentInstanceMember GetScalarMember() {
    return GetMember(M_scalarMemberName);
  }

  /// <summary>
  /// Returns null when the name matches neither an instrument element in the merged map nor a
  /// member.
  /// </summary>
  public virtual Instrument GetInstrument(QName instName) {
    Instrument inst = null;
    IJMap instMap = GetInstsMap();

    // first go after it as an instrument doc name
    InstrumentElement elem = (InstrumentElement) instMap.Get(instName);
    if(elem != null) {
      inst = elem.GetInstrument();
    }

    if(inst == null) {
      // if not found as an instrument doc name, go after it as a member name
      DocumentInstanceMember member = GetMember(instName);
      if(member != null) {
        inst = member.GetMasterInstrument();
      }
    }

    return inst;
  }

  /// <summary>
  /// Builds a new map on every call. If two members hold the same key, the member iterated later
  /// wins, because PutAll overwrites the earlier entry.
  /// </summary>
  public virtual IJMap GetInstsMap() {
    lock(this) {
      IJIterator iter = M_members.Values().Iterator();
      IJMap instsMap = new JHashMap();
      while(iter.HasNext()) {
        DocumentInstanceMember member = (DocumentInstanceMember) iter.Next();
        ((BaseMap)instsMap).PutAll(member.GetInstsMap());
      }

      return instsMap;
    }
  }

  /// <summary>
  /// Only indexed members are collected; the scalar member is skipped by comparing its QName.
  /// </summary>
  public virtual IJList GetAllMasterInstruments() {
    IJList instsList = new JArrayList();
    IJIterator iter = M_members.Values().Iterator();
    while(iter.HasNext()) {
      DocumentInstanceMember member = (DocumentInstanceMember) iter.Next();
      if(!(member.GetQName().Equals(M_scalarMemberName))) {
        instsList.Add(member.GetMasterInstrument());
      }
    }

    return instsList;
  }

  public virtual IJList GetAllIndexedMembers() {
    IJList instsList = new JArrayList();
    IJIterator iter = M_members.Values().Iterator();
    while(iter.HasNext()) {
      DocumentInstanceMember member = (DocumentInstanceMember) iter.Next();
      if(!(member.GetQName().Equals(M_scalarMemberName))) {
        instsList.Add(member);
      }
    }

    return instsList;
  }

  /// <summary>
  /// The name must belong to an existing member. Otherwise GetMember returns null and the call on
  /// it throws.
  /// </summary>
  public virtual Instrument GetMasterInstruments(QName memQName)  {
    DocumentInstanceMember member = GetMember(memQName);
    return member.GetMasterInstrument();
  }

  private void AddMember(QName name, DocumentInstanceMember member) {
    M_members.Put(name, member);
  }

  /// <summary>
  /// The whole scalarMap goes into the scalar member, while indexedMap is walked instrument by
  /// instrument, with each instrument's value used as its URI.
  /// </summary>
  public virtual void AddInstrumentsToDoc(AgentConfig newConf, InstrumentElement.InstrumentMap scalarMap, InstrumentElement.InstrumentMap indexedMap) {
    DocumentInstanceMember member;
    QName name = null;

    // add scalar instruments to DocumentInstances
    member = GetScalarMember();
    member.AddInstrumentsToDoc(newConf, scalarMap);

    // indexed instruments
    IJIterator instIter = indexedMap.Iterator();
    while(instIter.HasNext()) {
      Instrument instrument = (Instrument) instIter.Next();
      string instURI = indexedMap.Get(instrument);
      string instName = instrument.GetName();
      string instPrefix = InstrumentElement.GetPrefix(instName);
      string instLocalName = InstrumentElement.GetLocalName(instName);

      // The prefix is dropped, so "x:cpu" with URI U gives QName(U, "cpu"). Instruments sharing
      // the same URI and local name reuse one member, and the first one seen becomes its master
      // instrument.
      name = new QName(instURI, instLocalName);
      member = GetMember(name);
      if(member == null) {
        member = new DocumentInstanceMember(name, instrument, true);
        AddMember(name, member);
      }

      member.AddInstrumentsToDoc(newConf, instrument, instURI);
    }
  }

  private void _AP_Init() {
    M_members = new JTreeMap();
  }
}
}
