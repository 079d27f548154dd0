/*
 * Loads module description XML files found by registered finders into an in-memory model of
 * environments, features, modules and global constraints, then works out which modules a selection
 * allows. LoadModuleFiles drives loading: each resource is parsed by ReadModulesFile, selection
 * elements are queued as deferred evaluations and run only after every file is read, modules are
 * finished, and a graph of all modules is checked for cycles. Later, ReplaySelections applies the
 * queued selections to a Selection, and CheckModulePossibilities or CheckFeaturePossibilities
 * build a module graph and repeat constraint passes until nothing changes. The model can also be
 * written back out as a selections document or as a merged configuration under the same root
 * element.
 */
namespace BrileRix.Modman {
   using System;
   using System.Text;
   using System.Xml;
   using BrileRix;
   using BrileRix.Framework.Util;
   using BrileRix.Util;
   using BrileRix.Modman.Constraints;
   using BrileRix.Modman.Finders;
   using BrileRix.Modman.Model;
   using BrileRix.Xmlaccess;
   using BrileRix.Xmlaccess.Utils;
   using BrileRix.Xmlaccess.Xml;
   using DOM = BrileRix.Xmlaccess.Xml.DOM;
   using DOMError = BrileRix.Xmlaccess.Xml.DOMError;
   using BrileRix.Modman.Expr;
   using BrileRix.Framework;
   using BrileRix.Framework.IO;
   using Logger = BrileRix.Logging.Logger;
   using Level = BrileRix.Logging.Level;
   using Version = BrileRix.Modman.Model.Version;
   using Resource = BrileRix.Modman.Resources.Resource;
   using LocatableResource = BrileRix.Modman.Resources.LocatableResource;
   using ThrowableSupport = BrileRix.Framework.Lang.ThrowableSupport;
   using BuilderMappings = BrileRix.System_Mappings.StringBuilder;
   using NodeMappings = BrileRix.System_Mappings.Xml_Mappings.XmlNode;
   using ElementMappings = BrileRix.System_Mappings.Xml_Mappings.XmlElement;
   public class ModelLoader
   {

      /// <summary>
      /// Without a backplane, GetBackplane returns null and AllowRuntimeModuleChecks cannot be
      /// used.
      /// </summary>
      public ModelLoader() 
      {
         Init();
      }

      public ModelLoader(ModmanBackplane bp) 
      {
         M_backplane=bp;
         Init();
      }

      public virtual ModmanBackplane GetBackplane() 
      {
         return M_backplane;
      }

      public virtual string GetTargetNamespace() 
      {
         return M_targetNamespace;
      }

      /// <summary>
      /// Delegates to the backplane's container, so it needs an instance built with the backplane
      /// constructor.
      /// </summary>
      public virtual bool AllowRuntimeModuleChecks() 
      {
         return M_backplane.M_basicContainer.AllowRuntimeModuleChecks();
      }

      public const string RESOURCE_NAME="com.brilerix.modules.xml";
      /// <summary>
      /// Root element name, in the amf namespace, that ReadModulesFile requires and BuildRoot
      /// writes.
      /// </summary>
      private const string MOD_FILE_ROOT="backplaneConfiguration";

      /// <summary>
      /// Creates the finder list and the deferred-evaluation queue, then clears the model.
      /// LoadModuleFiles calls this again after a cycle is found, which also replaces the finder
      /// list with an empty one.
      /// </summary>
      private void Init() 
      {
         M_finders=new JArrayList();
         M_deferred=new JLinkedList();
         DataInit();
      }

      /// <summary>
      /// Resets every model collection, including the environment-type graph and M_lastType, so
      /// type chaining starts fresh.
      /// </summary>
      private void DataInit() 
      {
         M_envTypes=new DirectedGraph();
         M_lastType=null;
         M_allEnvs=new EnvironmentDesc(this);
         M_allFeatures=new FeatureDesc(this);
         M_allModules=new JArrayList();
         M_allModuleNames=new JHashSet();
         M_constraints=new JArrayList();
         M_envs=new EnvironmentDesc(this);
         M_features=new FeatureDesc(this);
         M_modules=new JArrayList();
         M_targetNamespace=null;
      }

      public virtual void  AddModuleFinder(ModmanModuleFinder finder) 
      {
         if(M_finders==null) 
         {
            M_finders=new JArrayList();
         }
         M_finders.Add(finder);
      }

      /// <summary>
      /// Joins each finder's source name with a comma and a space for error messages; finders named
      /// a and b give a, b. With no finders a fixed sentence is returned instead.
      /// </summary>
      protected internal virtual string GetFinderSourceNames() 
      {
         if(M_finders.Size()==0) 
         {
            return "no sources were available";
         }
         StringBuilder buf=new StringBuilder();
         BuilderMappings.append(buf,((ModmanModuleFinder)M_finders.Get(0)).GetSourceName());
         for(int i=1;i<M_finders.Size();i++) 
         {
            BuilderMappings.append(buf,", ");
            BuilderMappings.append(buf,((ModmanModuleFinder)M_finders.Get(i)).GetSourceName());
         }
         return buf.ToString();
      }

      /// <summary>
      /// Runs the whole load in order. Finders first fill one shared resource list; a finder that
      /// fails with an IOException is reported and the others still run. If no resource was found
      /// at all, an error is reported and nothing else happens. Any exception while reading the
      /// files is printed and rethrown as a SystemException, so the deferred and finishing steps
      /// below run only after every file was read.
      /// </summary>
      public virtual void  LoadModuleFiles(ErrorList errs)  {
         JArrayList resources=new JArrayList();
         for(IJIterator i=M_finders.Iterator();i.HasNext();) 
         {
            ModmanModuleFinder finder=(ModmanModuleFinder)i.Next();
            try 
            {
               finder.FindModules(resources);
            } 
            catch(System.IO.IOException ioe) 
            {
               errs.ReportError(ErrorList.ERROR,null,ioe,"Search for modules in {0} failed: {1}",finder.GetSourceName(),ioe.Message);
            }
         }
         //Use an iterator in case they add to us
         try 
         {
            //No modules were found. There won't be a point to continuing
            if(!resources.Iterator().HasNext()) 
            {
               errs.ReportError(ErrorList.ERROR,null,null,"No modules were found in all searched locations ({0})",GetFinderSourceNames());
               return;
            }
            for(IJIterator i=resources.Iterator();i.HasNext();) 
            {
               Resource res=(Resource)i.Next();
               // The location is kept in a field because ReadModule attaches it to each module
               // read from this resource; resetting it to null keeps one resource's location from
               // carrying over to the next.
               if(res is LocatableResource) 
               {
                  M_currentLocation=((LocatableResource)res).GetLocation();
               } 
               else 
               {
                  M_currentLocation=null;
               }
               Logger.Log(Level.FINEST,"loading: {0}",res.GetName());
               JInputStream @in=null;
               try 
               {
                  @in=res.GetContent();
                  // Leaving with continue still runs the finally block, so the resource itself is
                  // closed.
                  if(@in==null) 
                  {
                     //Skip this module, it has no content (might not exist)
                     continue;
                  }
                  DocumentInstance doc=DocumentInstanceFactory.Create(@in,false);
                  ReadModulesFile(doc,errs);
               } 
               finally 
               {
                  // Close failures are swallowed so that one bad stream does not stop the
                  // remaining resources from loading.
                  if(@in!=null) 
                  {
                     try 
                     {
                        @in.Close();
                     } 
                     catch(System.IO.IOException e) 
                     {
                     }
                  }
                  if(res!=null) 
                  {
                     try 
                     {
                        res.Close();
                     } 
                     catch(System.IO.IOException e) 
                     {
                     }
                  }
               }
            }
         } 
         catch(System.Exception ex) 
         {
            ThrowableSupport.printStackTraceToConsole(ex);
            throw new System.SystemException("Unable to load module files: " + Support.ToString(ex.ToString()));
         }
         // Selections are evaluated only after every file is read, so a selection in one file can
         // name an environment or feature defined in a later file.
         while(!M_deferred.IsEmpty()) 
         {
            DeferredEvaluation def=(DeferredEvaluation)M_deferred.RemoveFirst();
            def.Evaluate(errs);
         }
         
         // Modules are finished once all files and deferred evaluations are done, when every
         // environment, feature and module has been read.
         for(IJIterator i=M_allModules.Iterator();i.HasNext();) 
         {
            ModuleDesc mod=(ModuleDesc)i.Next();
            mod.FinishXML(errs);
         }
         
         // A cycle among the loaded modules invalidates the whole model: Init wipes it, leaving
         // empty collections for later queries.
         Graph g=BuildAllGraph(errs);
         if(g.TestContainsCycles(errs)) 
         {
            Init();
            return;
         }
         
      }

      /// <summary>
      /// Reads one parsed file. A wrong root element is reported and the file is otherwise ignored.
      /// The root's targetNamespace applies to names read from its children, which are handled in
      /// document order; an unknown child is reported without stopping the rest.
      /// </summary>
      protected internal virtual void ReadModulesFile(DocumentInstance doc,ErrorList errs) 
      {
         XmlElement root=doc.GetDOM().DocumentElement;
         if(!DOM.IsNodeNamed(root,"http://namespace.brilerix.com/amf",MOD_FILE_ROOT)) 
         {
            DOMError.UnexpectedElement(root,"http://namespace.brilerix.com/amf",MOD_FILE_ROOT,errs);
         } 
         else 
         {
            M_targetNamespace=DOM.GetTrimmed(DOM.GetAttr(root,null,"targetNamespace"));
            for(XmlElement it=DOM.GetFirstChildElement(root,null);it!=null;it=DOM.GetNextElement(it,null)) 
            {
               if(DOM.IsNodeNamed(it,"http://namespace.brilerix.com/amf","environment")) 
               {
                  // Only environments still valid after reading are added to the full set;
                  // features below follow the same rule.
                  EnvironmentDesc env=new EnvironmentDesc(this,M_envs);
                  env.ReadXML(it,errs);
                  if(env.IsValid()) 
                  {
                     M_allEnvs.Include(env);
                  }
               } 
               else if(DOM.IsNodeNamed(it,"http://namespace.brilerix.com/amf","module")) 
               {
                  ReadModule(it,errs);
               } 
               else if(DOM.IsNodeNamed(it,"http://namespace.brilerix.com/amf","constraints")) 
               {
                  ReadGlobalConstraints(M_constraints,it,errs);
               } 
               else if(DOM.IsNodeNamed(it,"http://namespace.brilerix.com/amf","environmentTypes")) 
               {
                  ReadGlobalEnvTypes(it,errs);
               } 
               else if(DOM.IsNodeNamed(it,"http://namespace.brilerix.com/amf","feature")) 
               {
                  FeatureDesc feature=new FeatureDesc(this,M_features);
                  feature.ReadXML(it,errs);
                  if(feature.IsValid()) 
                  {
                     M_allFeatures.Include(feature);
                  }
               } 
               else if(DOM.IsNodeNamed(it,"http://namespace.brilerix.com/amf","environmentSelection")) 
               {
                  // Selections are queued rather than applied here, because the environment or
                  // feature they name may not be loaded yet.
                  EnvironmentSelection selection=new EnvironmentSelection(this);
                  selection.ReadXML(it,errs);
                  if(selection.IsValid()) 
                  {
                     Defer(selection);
                  }
               } 
               else if(DOM.IsNodeNamed(it,"http://namespace.brilerix.com/amf","featureSelection")) 
               {
                  FeatureSelection selection=new FeatureSelection(this);
                  selection.ReadXML(it,errs);
                  if(selection.IsValid()) 
                  {
                     Defer(selection);
                  }
               } 
               else 
               {
                  DOMError.UnrecognizedElement(it,errs);
               }
            }
            // Cleared so the namespace applies only while this file's children are being read.
            M_targetNamespace=null;
         }
      }

      /// <summary>
      /// Creates the module description from the class named by the desc attribute, falling back to
      /// ModuleDesc itself. A class that fails to instantiate is reported and the module skipped; a
      /// thread abort is rethrown after reporting. Valid modules are appended to the full list even
      /// when another with the same name was already loaded.
      /// </summary>
      private void ReadModule(XmlElement el,ErrorList errs) 
      {
         string descClass=DOM.GetTrimmed(DOM.GetAttr(el,null,"desc",null));
         if(descClass==null) 
         {
            descClass=DEFAULT_MODULE_DESC;
         }
         Logger.Log(Level.FINEST,"About to load module description class {0}.",descClass);
         ModuleDesc mod;
         try 
         {
            mod=(ModuleDesc)ObjectUtil.Instantiate(descClass);
         } 
         catch(System.Exception ex) 
         {
            errs.ReportError(ErrorList.ERROR,el,ex,"Got an error while loading {0} module description class.",descClass);
            if(ex is System.Threading.ThreadAbortException) 
            {
               throw ;
            }
            return;
         }
         // Setup runs before the location and the XML are applied to the new instance.
         mod.Setup(this,errs);
         if(M_currentLocation!=null) 
         {
            mod.SetLocation(M_currentLocation);
         }
         mod.ReadXML(el,errs);
         if(!mod.IsValid()) 
         {
            return;
         }
         M_allModules.Add(mod);
         QName name=mod.GetName();
         // One name constraint per distinct module name: a second version of a name adds the
         // module but no second constraint. The hasName text is built from the name as originally
         // written, with bounds 0 and 1.
         if(!M_allModuleNames.Contains(name)) 
         {
            M_allModuleNames.Add(name);
            M_constraints.Add(new ModulesConstraint(this,GetSavedLocation(el,errs),"hasName('" + Support.ToString(name.GetOriginalName()) + "')",0,1));
         }
      }

      /// <summary>
      /// Each constraint child becomes a Constraint; a null from CreateFromXML is left out of the
      /// output collection. Any other child is reported.
      /// </summary>
      private void ReadGlobalConstraints(IJCollection @out,XmlElement el,ErrorList errs) 
      {
         for(XmlElement it=DOM.GetFirstChildElement(el,null);it!=null;it=DOM.GetNextElement(it,null)) 
         {
            if(DOM.IsNodeNamed(it,"http://namespace.brilerix.com/amf","constraint")) 
            {
               Constraint constraint=Constraint.CreateFromXML(this,it,errs);
               if(constraint!=null) 
               {
                  @out.Add(constraint);
               }
            } 
            else 
            {
               DOMError.UnrecognizedElement(it,errs);
            }
         }
      }

      /// <summary>
      /// Adds each listed environment type as a graph node holding a hasCapability test and chains
      /// consecutive types with edges. M_lastType is a field, so the chain continues across
      /// environmentTypes elements and files: listing A, B in one file and B, A in another gives
      /// edges A to B and B to A, and the topological sort then reports a loop.
      /// </summary>
      private void ReadGlobalEnvTypes(XmlElement el,ErrorList errs) 
      {
         try 
         {
            for(XmlElement it=DOM.GetFirstChildElement(el,null);it!=null;it=DOM.GetNextElement(it,null)) 
            {
               if(DOM.IsNodeNamed(it,"http://namespace.brilerix.com/amf","environmentType")) 
               {
                  QName name=ReadName("name",it,errs);
                  if(name!=null) 
                  {
                     if(!M_envTypes.HasNode(name)) 
                     {
                        M_envTypes.AddNode(name,new Test("hasCapability('" + Support.ToString(name.GetOriginalName()) + "')",GetSavedLocation(el,errs)));
                     }
                     // A repeated name is not linked to itself, and an edge that already exists is
                     // not added again.
                     if(M_lastType!=null&&!name.Equals(M_lastType)&&!M_envTypes.HasEdge(M_lastType,name)) 
                     {
                        M_envTypes.AddEdge(M_lastType,name);
                     }
                     M_lastType=name;
                  }
               } 
               else 
               {
                  DOMError.UnrecognizedElement(it,errs);
               }
            }
            // Called only to detect loops; the resulting order is not kept here.
            M_envTypes.GetTopologicalOrder();
         } 
         catch(DirectedGraph.LoopException e) 
         {
            errs.ReportError(ErrorList.ERROR,el,null,"Error in environment type orderings: {0}",e.Message);
         } 
         catch(DirectedGraph.DynamicGraphException e) 
         {
            // Node and edge additions are guarded by HasNode and HasEdge above, so this case is
            // treated as impossible.
            throw new System.InvalidOperationException("Failed to create a node or edge in the graph when failing shouldn't be possible.");
         }
      }

      public virtual SavedLocation GetSavedLocation(XmlElement el,ErrorList errs) 
      {
         return new SavedLocation(this,el,errs);
      }

      /// <summary>
      /// Returns null when the trimmed attribute value is null; otherwise resolves the value
      /// against the namespace of the file currently being read.
      /// </summary>
      public virtual QName ReadName(string attrName,XmlElement el,ErrorList errs) 
      {
         string q=DOM.GetTrimmed(DOMError.GetAttr(el,null,attrName,errs));
         if(q==null) 
         {
            return null;
         }
         return QName.Create(q,el,M_targetNamespace,errs);
      }

      /// <summary>
      /// Queued work runs in insertion order once LoadModuleFiles has read all files.
      /// </summary>
      public virtual void  Defer(DeferredEvaluation def) 
      {
         M_deferred.Add(def);
      }

      /// <summary>
      /// Writes the selected environments and features into a new document under the module-file
      /// root, using the element names ReadModulesFile accepts for selections.
      /// </summary>
      public virtual XmlDocument GenerateSelections() 
      {
         XmlDocument doc=DocumentInstanceFactory.NewDocument();
         XmlElement root=BuildRoot(doc);
         NamespaceContext ctx=new NamespaceContext(root);
         GenerateSelections(doc,root,ctx);
         return root.OwnerDocument;
      }

      /// <summary>
      /// Builds a document holding copies of the source elements of every included environment and
      /// feature and of every loaded module, selected or not.
      /// </summary>
      public virtual XmlDocument GenerateMergedConfig() 
      {
         XmlDocument doc=DocumentInstanceFactory.NewDocument();
         XmlElement root=BuildRoot(doc);
         NamespaceContext ctx=new NamespaceContext(root);
         GenerateMergedConfig(doc,root,ctx);
         return root.OwnerDocument;
      }

      /// <summary>
      /// One-newline text nodes are added after the root's start and after each child so the output
      /// is split across lines.
      /// </summary>
      public virtual XmlElement BuildRoot(XmlDocument doc) 
      {
         XmlElement root=DOM.CreateElementWithNamespaceDecl(doc,"http://namespace.brilerix.com/amf","ap",MOD_FILE_ROOT);
         NodeMappings.appendChild(doc,root);
         NodeMappings.appendChild(root,doc.CreateTextNode("\n"));
         return root;
      }

      /// <summary>
      /// Entries are sorted before writing, so output follows their natural ordering rather than
      /// load order, and unselected entries are skipped. Names go through the namespace context so
      /// their prefixes resolve against declarations on the root.
      /// </summary>
      private void GenerateSelections(XmlDocument doc,XmlElement root,NamespaceContext ctx) 
      {
         JArrayList orderedEnvs=new JArrayList(M_allEnvs.GetIncluded());
         JCollections.Sort(orderedEnvs);
         for(IJIterator j=orderedEnvs.Iterator();j.HasNext();) 
         {
            EnvironmentDesc env=(EnvironmentDesc)j.Next();
            if(!env.IsSelected()) 
            {
               continue;
            }
            XmlElement el=DOM.CreateChildElement(root,"http://namespace.brilerix.com/amf","ap","environmentSelection");
            string val;
            val=ctx.CreateQValue(env.GetName());
            ElementMappings.setAttribute(el,"name",val);
            val=env.GetVersion().ToString();
            ElementMappings.setAttribute(el,"version",val);
            NodeMappings.appendChild(root,doc.CreateTextNode("\n"));
         }
         JArrayList orderedFeatures=new JArrayList(M_allFeatures.GetIncluded());
         JCollections.Sort(orderedFeatures);
         for(IJIterator j=orderedFeatures.Iterator();j.HasNext();) 
         {
            FeatureDesc feature=(FeatureDesc)j.Next();
            if(!feature.IsSelected()) 
            {
               continue;
            }
            XmlElement el=DOM.CreateChildElement(root,"http://namespace.brilerix.com/amf","ap","featureSelection");
            string val;
            val=ctx.CreateQValue(feature.GetName());
            ElementMappings.setAttribute(el,"name",val);
            val=feature.GetVersion().ToString();
            ElementMappings.setAttribute(el,"version",val);
            NodeMappings.appendChild(root,doc.CreateTextNode("\n"));
         }
      }

      /// <summary>
      /// Imports each source element through the namespace context so its prefixes are declared on
      /// the new root, in sorted order: environments, then features, then modules.
      /// </summary>
      private void GenerateMergedConfig(XmlDocument doc,XmlElement root,NamespaceContext ctx) 
      {
         JArrayList orderedEnvs=new JArrayList(M_allEnvs.GetIncluded());
         JCollections.Sort(orderedEnvs);
         for(IJIterator j=orderedEnvs.Iterator();j.HasNext();) 
         {
            EnvironmentDesc env=(EnvironmentDesc)j.Next();
            XmlElement orig=env.GetSourceElement();
            //MUST have namespace declarations from root
            NodeMappings.appendChild(root,ctx.ImportNode(orig));
            NodeMappings.appendChild(root,doc.CreateTextNode("\n"));
         }
         JArrayList orderedFeatures=new JArrayList(M_allFeatures.GetIncluded());
         JCollections.Sort(orderedFeatures);
         for(IJIterator j=orderedFeatures.Iterator();j.HasNext();) 
         {
            FeatureDesc feature=(FeatureDesc)j.Next();
            XmlElement orig=feature.GetSourceElement();
            //MUST have namespace declarations from root
            NodeMappings.appendChild(root,ctx.ImportNode(orig));
            NodeMappings.appendChild(root,doc.CreateTextNode("\n"));
         }
         JArrayList orderedModules=new JArrayList(M_allModules);
         JCollections.Sort(orderedModules);
         for(IJIterator j=orderedModules.Iterator();j.HasNext();) 
         {
            ModuleDesc module=(ModuleDesc)j.Next();
            XmlElement orig=module.GetSourceElement();
            //MUST have namespace declarations from root
            NodeMappings.appendChild(root,ctx.ImportNode(orig));
            NodeMappings.appendChild(root,doc.CreateTextNode("\n"));
         }
      }

      /// <summary>
      /// Applies the selections queued by deferred evaluations in the order they were read and
      /// stops at the first conflict. The list is cleared either way, so a second call does nothing
      /// and entries after a conflict are dropped.
      /// </summary>
      public virtual void ReplaySelections(Selection sel) 
      {
         if(M_deferredSelections!=null) 
         {
            for(IJIterator i=M_deferredSelections.Iterator();i.HasNext()&&!sel.HasConflicts();) 
            {
               ModelEntity ent=(ModelEntity)i.Next();
               ent.Select(true,sel);
            }
            M_deferredSelections=null;
         }
      }

      /// <summary>
      /// Types come from the graph built by ReadGlobalEnvTypes, in topological order of its
      /// chaining edges; a loop in that graph surfaces here as an InvalidOperationException.
      /// </summary>
      public virtual IJList GetEnvironmentTypes() 
      {
         try 
         {
            return M_envTypes.GetTopologicalOrderKeys();
         } 
         catch(DirectedGraph.LoopException e) 
         {
            throw new System.InvalidOperationException("Failed to check for loops during configuration cycle");
         }
      }

      /// <summary>
      /// Looks up the hasCapability test stored for the type and collects every included
      /// environment it matches into a new set; an undefined type raises ArgumentException.
      /// </summary>
      public virtual IJCollection GetEnvironmentsOfType(QName type) 
      {
         try 
         {
            Test environmentTest=(Test)M_envTypes.GetNodeValue(type);
            JHashSet matches=new JHashSet();
            M_allEnvs.FindMatching(environmentTest,matches);
            return matches;
         } 
         catch(DirectedGraph.UnknownKeyException e) 
         {
            throw new System.ArgumentException("environment type " + Support.ToString(type) + " isn't defined");
         }
      }

      /// <summary>
      /// Checks each included feature on its own: the module set is cleared per feature, filled
      /// with that feature's modules, turned into a graph and run through the constraint passes.
      /// Conflicts are cleared once at the start, not between features.
      /// </summary>
      public virtual void  CheckFeaturePossibilities(Selection sel) 
      {
         sel.ClearConflicts();
         JHashSet featureModules=new JHashSet();
         IJSet included=M_allFeatures.GetIncluded();
         for(IJIterator i=included.Iterator();i.HasNext();) 
         {
            featureModules.Clear();
            FeatureDesc feature=(FeatureDesc)i.Next();
            feature.AddIncludedModules(featureModules);
            Graph g=BuildGraph(featureModules,sel.GetErrorList());
            IJList res=ApplyConstraints(g,sel);
         }
      }

      /// <summary>
      /// Computes the module list for the selected features. M_modules is always cleared; when the
      /// constraint passes end in a conflict or with changes left, it stays empty, otherwise it
      /// receives the still-possible modules in reverse topological order.
      /// </summary>
      public virtual void  CheckModulePossibilities(Selection sel) 
      {
         sel.ClearConflicts();
         JHashSet included=new JHashSet();
         M_features.AddIncludedModules(included);
         Graph g=BuildGraph(included,sel.GetErrorList());
         IJList res=ApplyConstraints(g,sel);
         M_modules.Clear();
         if(res==null) 
         {
            return;
         }
         for(IJIterator i=res.Iterator();i.HasNext();) 
         {
            ModuleDesc mod=(ModuleDesc)i.Next();
            if(!mod.IsPossible()) 
            {
               continue;
            }
            M_modules.Add(mod);
         }
      }

      /// <summary>
      /// Adds only the given modules to a fresh graph, then resets the possible state of the
      /// selected features.
      /// </summary>
      private Graph BuildGraph(IJSet included,ErrorList errs) 
      {
         Graph g=new Graph();
         for(IJIterator i=included.Iterator();i.HasNext();) 
         {
            ModuleDesc mod=(ModuleDesc)i.Next();
            mod.FeatureApplyToGraph(g,errs);
         }
         M_features.ResetPossible();
         return g;
      }

      /// <summary>
      /// Like BuildGraph, but over every loaded module and all features; used for the load-time
      /// cycle check.
      /// </summary>
      private Graph BuildAllGraph(ErrorList errs) 
      {
         Graph g=new Graph();
         for(IJIterator i=M_allModules.Iterator();i.HasNext();) 
         {
            ModuleDesc mod=(ModuleDesc)i.Next();
            mod.ApplyToGraph(g,errs);
         }
         M_allFeatures.ResetPossible();
         return g;
      }

      /// <summary>
      /// Repeats module, feature and global passes over the graph. The reverse topological order is
      /// taken once before the loop, and modules that are no longer possible are skipped. Example:
      /// a pass with 2 changes that drops a module runs again; a next pass with 0 changes returns
      /// the ordered modules.
      /// </summary>
      private IJList ApplyConstraints(Graph g,Selection sel) 
      {
         if(sel.HasConflicts()) 
         {
            return null;
         }
         // The loop repeats until a pass finds nothing to change, a pass removes no module from
         // the graph (its violations can't be resolved), or a conflict appears. Only the first of
         // these yields a result: a run that stops with violations left returns null.
         int oldModsLeft;
         int featsChanged;
         IJList orderedMods=g.GetReverseTopologicalOrder();
         do 
         {
            // Graph size before the pass, compared afterwards to see whether any module was
            // removed.
            oldModsLeft=g.G.GetKeySet().Size();
            featsChanged=0;
            sel.Trace("applying module constraints");
            // Nest and Reset bracket each group of passes so the trace level is restored
            // afterwards.
            int oldLevel=sel.Nest();
            for(IJIterator i=orderedMods.Iterator();i.HasNext();) 
            {
               ModuleDesc mod=(ModuleDesc)i.Next();
               if(!mod.IsPossible()) 
               {
                  continue;
               }
               featsChanged+=mod.ApplyConstraints(g,sel);
            }
            sel.Reset(oldLevel);
            featsChanged+=ApplyFeatureConstraints(g,sel);
            featsChanged+=ApplyGlobalConstraints(g,sel);
         } 
         while((featsChanged!=0)&&(g.G.GetKeySet().Size()!=oldModsLeft)&&!sel.HasConflicts());
         if(!sel.HasConflicts()&&featsChanged==0) 
         {
            return orderedMods;
         }
         return null;
      }

      /// <summary>
      /// Runs the selected feature's constraints once; returns 0 without doing any work when a
      /// conflict is already recorded.
      /// </summary>
      private int ApplyFeatureConstraints(Graph g,Selection sel) 
      {
         if(sel.HasConflicts()) 
         {
            return 0;
         }
         int featsChanged=0;
         sel.Trace("applying feature constraints");
         int oldLevel=sel.Nest();
         featsChanged=M_features.ApplyConstraints(g,sel);
         sel.Reset(oldLevel);
         return featsChanged;
      }

      private int ApplyAllFeatureConstraints(Graph g,Selection sel) 
      {
         if(sel.HasConflicts()) 
         {
            return 0;
         }
         int featsChanged=0;
         sel.Trace("applying all possible feature constraints");
         int oldLevel=sel.Nest();
         featsChanged=M_allFeatures.ApplyConstraints(g,sel);
         sel.Reset(oldLevel);
         return featsChanged;
      }

      /// <summary>
      /// Counts global constraints not reported as SATISFIED; each is applied with no module and a
      /// freshly cleared scratch set. The trace line is written only when at least one constraint
      /// exists, while Nest and Reset always run.
      /// </summary>
      private int ApplyGlobalConstraints(Graph g,Selection sel) 
      {
         if(sel.HasConflicts()) 
         {
            return 0;
         }
         int globalChanged=0;
         JHashSet included=new JHashSet();
         IJIterator i=M_constraints.Iterator();
         if(i.HasNext()) 
         {
            sel.Trace("applying global constraints");
         }
         int oldLevel=sel.Nest();
         for(;i.HasNext();) 
         {
            included.Clear();
            Constraint cons=(Constraint)i.Next();
            Constraint.Status res=cons.ApplyTo(null,g,included,sel);
            if(res!=Constraint.SATISFIED) 
            {
               globalChanged++;
            }
         }
         sel.Reset(oldLevel);
         return globalChanged;
      }

      private void ResetAllModules() 
      {
         for(IJIterator i=M_allModules.Iterator();i.HasNext();) 
         {
            ModuleDesc mod=(ModuleDesc)i.Next();
            mod.Reset();
         }
      }

      /// <summary>
      /// Builds the name from namespace and local name, parses the version with errors reported to
      /// errs, then searches the included environments.
      /// </summary>
      public virtual EnvironmentDesc FindEnvironment(string ns,string name,string ver,ErrorList errs) 
      {
         QName n=new QName(ns,name);
         Version ver2=Version.CreateFromString(ver,errs);
         return M_allEnvs.FindEnvironment(n,ver2);
      }

      public virtual EnvironmentDesc FindEnvironment(QName name,Version version) 
      {
         return M_allEnvs.FindEnvironment(name,version);
      }

      public virtual FeatureDesc FindFeature(QName name,Version version) 
      {
         return M_allFeatures.FindFeature(name,version);
      }

      /// <summary>
      /// Linear scan of all loaded modules; returns the first match on both name and version, or
      /// null.
      /// </summary>
      public virtual ModuleDesc FindModule(QName name,Version version) 
      {
         for(int i=0;i<M_allModules.Size();i++) 
         {
            ModuleDesc mod=(ModuleDesc)M_allModules.Get(i);
            if(mod.GetName().Equals(name)&&mod.GetVersion().Equals(version)) 
            {
               return mod;
            }
         }
         return null;
      }

      public virtual EnvironmentDesc GetSelectedEnvironment() 
      {
         return M_envs;
      }

      public virtual FeatureDesc GetSelectedFeature() 
      {
         return M_features;
      }

      public virtual IJList GetSelectedModules() 
      {
         return M_modules;
      }

      /// <summary>
      /// Collects the distinct non-null locations of the selected modules; duplicates collapse in
      /// the hash set, so the list order follows the set rather than the module order.
      /// </summary>
      public virtual IJList GetSelectedModuleLocations() 
      {
         JHashSet locations=new JHashSet();
         for(IJIterator i=M_modules.Iterator();i.HasNext();) 
         {
            ModuleDesc desc=(ModuleDesc)i.Next();
            string mod=desc.GetLocation();
            if(mod!=null) 
            {
               locations.Add(mod);
            }
         }
         JArrayList result=new JArrayList(locations.Size());
         result.AddAll(locations);
         return result;
      }

      /// <summary>
      /// Returns only included environments marked visible, in a new list on each call.
      /// </summary>
      public virtual IJList GetAllEnvironments() 
      {
         JArrayList environments=new JArrayList();
         for(IJIterator i=M_allEnvs.GetIncluded().Iterator();i.HasNext();) 
         {
            EnvironmentDesc env=(EnvironmentDesc)i.Next();
            if(!env.IsVisible()) 
            {
               continue;
            }
            environments.Add(env);
         }
         return environments;
      }

      /// <summary>
      /// Same filtering as GetAllEnvironments, applied to the included features.
      /// </summary>
      public virtual IJList GetAllFeatures() 
      {
         JArrayList features=new JArrayList();
         for(IJIterator i=M_allFeatures.GetIncluded().Iterator();i.HasNext();) 
         {
            FeatureDesc feature=(FeatureDesc)i.Next();
            if(!feature.IsVisible()) 
            {
               continue;
            }
            features.Add(feature);
         }
         return features;
      }

      /// <summary>
      /// Returns the loader's own list rather than a new one, so changes made through it affect the
      /// model.
      /// </summary>
      public virtual IJList GetAllModules() 
      {
         return M_allModules;
      }

      private static readonly string CLASS_NAME="com.brilerix.modman"+".ModelLoader";
      private static readonly Logger Logger=Logger.GetLogger(CLASS_NAME);
      private ModmanBackplane M_backplane;
      private JArrayList M_finders;
      private DirectedGraph M_envTypes;
      /// <summary>
      /// Last environment type read; the next type read links to it, across files, until DataInit
      /// clears it.
      /// </summary>
      private QName M_lastType;
      protected internal EnvironmentDesc M_allEnvs;
      protected internal FeatureDesc M_allFeatures;
      protected internal JArrayList M_allModules;
      protected internal JHashSet M_allModuleNames;
      protected internal JArrayList M_constraints;
      /// <summary>
      /// Environments and features found by deferred evaluations; created on first use and cleared
      /// by ReplaySelections.
      /// </summary>
      private JArrayList M_deferredSelections;
      protected internal EnvironmentDesc M_envs;
      protected internal FeatureDesc M_features;
      protected internal JArrayList M_modules;
      /// <summary>
      /// Location of the resource being read, or null when it has none.
      /// </summary>
      private string M_currentLocation;
      /// <summary>
      /// Namespace for resolving names, set only while ReadModulesFile processes a file.
      /// </summary>
      private string M_targetNamespace;
      /// <summary>
      /// Work queued during reading and drained after all files are read.
      /// </summary>
      private JLinkedList M_deferred;
      /// <summary>
      /// Fallback class for modules whose element has no desc attribute.
      /// </summary>
      private static readonly string DEFAULT_MODULE_DESC=typeof(ModuleDesc).AssemblyQualifiedName;
      /// <summary>
      /// Queued for an environmentSelection element. It keeps the element for error reporting and,
      /// once every file is read, looks up the named version and adds it to the outer loader's
      /// pending selections.
      /// </summary>
      internal class EnvironmentSelection : DeferredEvaluation {
         internal EnvironmentSelection(ModelLoader _AP_this) { this._AP_this = _AP_this;}
         private ModelLoader _AP_this;
         internal QName M_name;
         internal Version M_version;
         internal XmlElement M_context;
         public virtual void ReadXML(XmlElement el,ErrorList errs) 
         {
            M_context=el;
            M_name=_AP_this.ReadName("name",el,errs);
            M_version=Version.CreateFromXML(el,errs);
         }
         /// <summary>
         /// Both the name and the version must have been read; otherwise the element is not queued.
         /// </summary>
         public virtual bool IsValid() 
         {
            return (M_name!=null&&M_version!=null);
         }
         public virtual void Evaluate(ErrorList errs) 
         {
            EnvironmentDesc selected=_AP_this.FindEnvironment(M_name,M_version);
            if(selected==null) 
            {
               errs.ReportError(ErrorList.ERROR,M_context,null,"Environment {0} version {1} does not exist and cannot be selected.",M_name,M_version);
            } 
            else 
            {
               if(_AP_this.M_deferredSelections==null) 
               {
                  _AP_this.M_deferredSelections=new JArrayList();
               }
               _AP_this.M_deferredSelections.Add(selected);
            }
         }
      }
      /// <summary>
      /// Works like EnvironmentSelection, but looks up a feature instead of an environment.
      /// </summary>
      internal class FeatureSelection : DeferredEvaluation {
         internal FeatureSelection(ModelLoader _AP_this) { this._AP_this = _AP_this;}
         private ModelLoader _AP_this;
         internal QName M_name;
         internal Version M_version;
         internal XmlElement M_context;
         public virtual void ReadXML(XmlElement el,ErrorList errs) 
         {
            M_context=el;
            M_name=_AP_this.ReadName("name",el,errs);
            M_version=Version.CreateFromXML(el,errs);
         }
         public virtual bool IsValid() 
         {
            return (M_name!=null&&M_version!=null);
         }
         /// <summary>
         /// A missing feature is reported against the original element, and nothing is added to the
         /// pending selections.
         /// </summary>
         public virtual void Evaluate(ErrorList errs) 
         {
            FeatureDesc selected=_AP_this.FindFeature(M_name,M_version);
            if(selected==null) 
            {
               errs.ReportError(ErrorList.ERROR,M_context,null,"Feature {0} version {1} does not exist and cannot be selected.",M_name,M_version);
            } 
            else 
            {
               if(_AP_this.M_deferredSelections==null) 
               {
                  _AP_this.M_deferredSelections=new JArrayList();
               }
               _AP_this.M_deferredSelections.Add(selected);
            }
         }
      }
   }
}
