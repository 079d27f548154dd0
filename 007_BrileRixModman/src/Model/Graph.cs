/*
 * Wraps a directed graph of module descriptions for dependency analysis and ordering. Its node and
 * edge operations pass calls through and turn the graph's own exceptions into
 * InvalidOperationException with a message naming the module. TestContainsCycles reports a cycle
 * to an error list instead of throwing. The ordering methods throw InvalidOperationException if
 * the graph has a loop.
 */
using System;
using System.Xml;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.Modman.Constraints;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using QN = BrileRix.Xmlaccess.Xml.QName;
using DOM = BrileRix.Xmlaccess.Xml.DOM;
using StringBuilder = BrileRix.System_Mappings.StringBuilder;
using Util = BrileRix.Util;

namespace BrileRix.Modman.Model {
public sealed class Graph {
  /// <summary>
  /// Each module is both the key and the value of its node.
  /// </summary>
  internal Util.DirectedGraph G;

  public Graph() {
    G = new Util.DirectedGraph();
  }

  public void AddNode(ModuleDesc mod) {
    try {
      G.AddNode(mod, mod);
    } catch(Util.DirectedGraph.DuplicateKeyException ex) {
      throw new InvalidOperationException("Failed to insert the module "+
                                          mod+" into the module graph: duplicate key");
    }
  }

  public bool HasNode(ModuleDesc mod) {
    return G.HasNode(mod);
  }

  public void RemoveNode(ModuleDesc mod) {
    try {
      G.RemoveNode(mod);
    } catch(Util.DirectedGraph.UnknownKeyException ex) {
      throw new InvalidOperationException("Failed to remove "+
                                          mod+": "+
                                          ex.GetKey()+" wasn't in the graph");
    }
  }

  public void AddEdge(ModuleDesc from, ModuleDesc to) {
    try {
      G.AddEdge(from, to);
    } catch(Util.DirectedGraph.UnknownKeyException ex) {
      // Both ends of an edge must already be nodes; the message names the key that was missing.
      throw new InvalidOperationException("Failed to add an edge from "+
                                          from+" to "+to+
                                          ": "+ex.GetKey()+
                                          " wasn't in the graph");
    }
  }

  public bool HasEdge(ModuleDesc from, ModuleDesc to) {
    return G.HasEdge(from, to);
  }

  public IJIterator GetChildren(ModuleDesc parent) {
    try {
      return G.GetChildren(parent);
    } catch(Util.DirectedGraph.UnknownKeyException ex) {
      throw new InvalidOperationException("Failed to get children for "+
                                          parent+": "+ex.GetKey()+
                                          " wasn't in the graph");
    }
  }

  public IJIterator GetAllNodes() {
    return G.GetAllNodes();
  }

  //////////////////////////////////////////////////////
  // Dependency Analysis
  //
  public bool TestContainsCycles(ErrorList errs) {
    try {
      G.GetReverseTopologicalOrder();
      return false;
    } catch(Util.DirectedGraph.LoopException ex) {
      System.Text.StringBuilder str = new System.Text.StringBuilder();
      IJList loop = ex.GetLoopKeys();
      // Joins the loop's module names with commas; for example, a loop of A, B and C gives "A, B,
      // C".
      IJIterator iter = loop.Iterator();
      if (iter.HasNext()) {
        ModuleDesc mod = (ModuleDesc) iter.Next();
        StringBuilder.append(str, mod.GetName().ToString());
      }
      while(iter.HasNext()) {
        ModuleDesc mod = (ModuleDesc) iter.Next();
        StringBuilder.append(str, ", ");
        StringBuilder.append(str, mod.GetName().ToString());
      }

      errs.ReportError(ErrorList.ERROR,
                       null, ex,
                       "Invalid model data: a cycle was detected in the input: {0}",
                       str.ToString());
      // True means a cycle was found and reported to errs.
      return true;
    }
  }

  ////////////////////////////////////////////////////
  // Ordering primitives
  //
  public IJList GetTopologicalOrder(ErrorList errs) {
    try {
      return G.GetTopologicalOrder();
    } catch (Util.DirectedGraph.LoopException ex) {
      throw new InvalidOperationException("Failed to detect a loop in the graph");
    }
  }
         
  public IJList GetReverseTopologicalOrder() {
    try {
      return G.GetReverseTopologicalOrder();
    } catch (Util.DirectedGraph.LoopException ex) {
      throw new InvalidOperationException("Failed to detect a loop in the graph");
    }
  }
}
}
