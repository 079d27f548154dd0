/*
 * Models an environment that includes other environments, forming a tree that test matching,
 * selection and dumping walk recursively. Included environments are named in XML and resolved
 * later: each environment child becomes a Reference passed to the loader's Defer, whose Evaluate
 * looks up the target and adds it to the included set. Each environment also records which
 * environment selected it, and selecting adds it to or removes it from that environment's set.
 */
using System;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Framework.Lang;
using QName = BrileRix.Xmlaccess.Xml.QName;

namespace BrileRix.Modman.Model
{
	
	/// <summary>Object to represent a Manager Forte environment.
	/// 
	/// </summary>
	
	public class EnvironmentDesc:CapableEntity
	{
		/// <summary>The environments that this environment includes. </summary>
		internal BrileRix.Framework.Util.JHashSet M_included;
		/// <summary>The environment that 'selected' this environment for
		/// inclusion.
		/// </summary>
		internal EnvironmentDesc M_selectedEnvs;
		
		public EnvironmentDesc(ModelLoader loader)
		{
			_AP_Init();
			SetLoader(loader);
			// Defaults the selecting environment to this one, so FindMatching treats this
			// environment as its own selector.
			M_selectedEnvs = this;
		}
		
		public EnvironmentDesc(ModelLoader loader, EnvironmentDesc selection)
		{
			_AP_Init();
			SetLoader(loader);
			M_selectedEnvs = selection;
		}
		
		virtual public EnvironmentDesc FindEnvironment(QName name, Version version)
		{
			// Linear scan comparing name and version with Equals; returns null when no included
			// environment matches.
			IJIterator envs = M_included.Iterator();
			while (envs.HasNext())
			{
				EnvironmentDesc env = (EnvironmentDesc) envs.Next();
				if (env.GetName().Equals(name) && env.GetVersion().Equals(version))
					return env;
			}
			return null;
		}
		
		virtual public IJSet GetIncluded()
		{
			return M_included;
		}
		
		/// <summary>
		/// Evaluates the test on this environment, then recursively on each included one, and
		/// returns false as soon as any evaluation fails, leaving earlier matches in place.
		/// </summary>
		virtual public bool FindMatching(BrileRix.Modman.Expr.Test test, IJSet matches)
		{
			if (!test.Evaluate(this, matches))
			{
				return false;
			}
			IJIterator en = M_included.Iterator();
			while (en.HasNext())
			{
				EnvironmentDesc includedEnv = (EnvironmentDesc) en.Next();
				if (!includedEnv.FindMatching(test, matches))
					return false;
                // An invisible included environment never stays in matches: if it matched and this
                // environment is not its own selector, this environment takes its place; otherwise
                // it is simply removed.
                if (!includedEnv.IsVisible())
				{
					if (this != M_selectedEnvs && matches.Contains(includedEnv))
					{
                        matches.Remove(includedEnv);
                        matches.Add(this);
					}
					else
					{
                        matches.Remove(includedEnv);
					}
				}
			}
			return true;
		}
		
		/// <summary>
		/// MarkSelected runs first because it can throw, and it must do so before the selector's
		/// set or any inclusion count changes.
		/// </summary>
		public override void  Select(bool selected, Selection sel)
		{
			MarkSelected(selected, sel);
			if (selected)
			{
				M_selectedEnvs.Include(this);
			}
			else
			{
				M_selectedEnvs.Remove(this);
			}
			// Each included environment's inclusion count goes up by one on select and down by one
			// on deselect; the loader check runs only after all counts are adjusted.
			IJIterator features = M_included.Iterator();
			while (features.HasNext())
			{
				NamedEntity f = (NamedEntity) features.Next();
				((ModelEntity) f).MarkIncluded(selected);
			}
			
			GetLoader().CheckFeaturePossibilities(sel);
		}
		
		/// <summary>
		/// Returns false when an environment with the same name and version is already included,
		/// because the set uses NamedEntity equality.
		/// </summary>
		virtual public bool Include(EnvironmentDesc env)
		{
			return M_included.Add(env);
		}
		
		internal virtual void  Remove(EnvironmentDesc env)
		{
			M_included.Remove(env);
		}
		
		public override System.String ToString()
		{
			return "environment " + BrileRix.Framework.Support.ToString(base.ToString());
		}
		
		public override void  Dump(System.String indent, BrileRix.Framework.IO.JPrintStream @out)
		{
			@out.Println(indent + ToString());
			indent += "  ";
			base.Dump(indent, @out);
			// Sorting a copy of the set with NamedEntity.CompareTo prints included environments in
			// name-then-version order rather than hash order.
			JArrayList a = new JArrayList(M_included);
			JCollections.Sort(a);
			IJIterator iter = a.Iterator();
			while (iter.HasNext())
			{
				EnvironmentDesc env = (EnvironmentDesc) iter.Next();
				env.Dump(indent, @out);
			}
		}
		
		protected internal override bool HandleElement(System.Xml.XmlElement el, BrileRix.Xmlaccess.Utils.ErrorList errs)
		{
			if (BrileRix.Xmlaccess.Xml.DOM.IsNodeNamed(el, "http://namespace.brilerix.com/amf", "environment"))
			{
				Reference refer = new Reference(this);
				refer.ReadXML(el, errs);
				// Returns true even when the reference is invalid and not deferred, so ReadXML
				// does not also report it as unrecognized.
				if (refer.IsValid())
				{
					GetLoader().Defer(refer);
				}
				return true;
			}
			else
			{
				return base.HandleElement(el, errs);
			}
		}
		
		private void  _AP_Init()
		{
			M_included = new JHashSet();
		}
		
		internal class Reference:DeferredEvaluation
		{
			public virtual void  ReadXML(System.Xml.XmlElement el, ErrorList errs)
			{
				M_context = el;
				M_name = EnclosingInstance.GetLoader().ReadName("include", el, errs);
				M_version = Version.CreateFromXML(el, errs);
			}
			
			public virtual bool IsValid()
			{
				return M_name != null && M_version != null;
			}
			
			public virtual void  Evaluate(ErrorList errs)
			{
				// A missing target is reported against the saved XML element, giving both sides'
				// names and versions, and nothing is included.
				EnvironmentDesc include = EnclosingInstance.GetLoader().FindEnvironment(M_name, M_version);
				
				if (include == null)
				{
					errs.ReportError(ErrorList.ERROR, M_context, null, "Environment {0} version {1} does not exist and cannot be included in {2} version {3}.", new object[]{M_name, M_version, EnclosingInstance.GetName(), EnclosingInstance.GetVersion()});
				}
				else
				{
					EnclosingInstance.Include(include);
				}
			}
			private EnvironmentDesc EnclosingInstance;
			
			internal BrileRix.Xmlaccess.Xml.QName M_name;
			internal Version M_version;
			internal System.Xml.XmlElement M_context;
			
			internal Reference(EnvironmentDesc enclosingInstance)
			{
				this.EnclosingInstance = enclosingInstance;
			}
		}
	}
}
