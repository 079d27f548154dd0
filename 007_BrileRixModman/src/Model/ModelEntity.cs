using System;
using BrileRix.Xmlaccess.Utils;
using System.Xml;
using QName = BrileRix.Xmlaccess.Xml.QName;
using Util = BrileRix.Util;

namespace BrileRix.Modman.Model
{
	
	/// <summary>Base class for entities in the BrileRix Manager model.
	/// 
	/// </summary>
	public abstract class ModelEntity:NamedEntity
	{
		/// <summary>The string 'selected' </summary>
		protected internal const System.String SELECTED = "selected";
		/// <summary>The string 'deselected' </summary>
		protected internal const System.String DESELECTED = "deselected";
		
		/// <summary>Data explaining what version of what release of BrileRix
		/// generated this entity.
		/// </summary>
		protected internal System.String M_release;
		/// <summary>True iff a entity should be visible to end-users. </summary>
		protected internal bool M_visible;
		/// <summary>True iff the entity has been selected either by the user or by
		/// some built-in selection logic in the loader.
		/// </summary>
		protected internal bool M_selected;
		/// <summary>True iff the entity is selectable by the end user. </summary>
		protected internal bool M_possible;
		/// <summary>The number of times the module has been included.</summary>
		protected internal int M_includedCount;
		
		public abstract void Select(bool selected, Selection sel);
		
		protected internal ModelEntity()
		{
			_AP_Init();
		}
		
		virtual public System.String GetRelease()
		{
			return M_release;
		}
		
		virtual public bool IsPossible()
		{
			// An entity is offered to users only when it is both visible and not marked
			// impossible.
			return M_visible && M_possible;
		}
		
		virtual public bool IsRequired()
		{
			// Required means included more than once, so an entity counted once by its own
			// selection is not yet required.
			return M_includedCount > 1;
		}
		
		virtual public bool IsSelected()
		{
			return M_selected;
		}
		
		virtual public bool IsVisible()
		{
			return M_visible;
		}
		
		internal virtual bool MarkIncluded(bool included)
		{
			// The count can go negative if entities are marked excluded more often than included.
			M_includedCount += included?1:- 1;
			return M_includedCount > 0;
		}
		
		protected internal virtual void MarkSelected(bool selected, Selection sel)
		{
			sel.Trace("{0} {1}", new System.Object[]{selected ? SELECTED : DESELECTED, this});
			
			if (selected)
			{
				if (!M_possible)
				{
					throw new System.ArgumentException("Can't select select " + this + " because it's been marked impossible.");
				}
				else if (!M_visible)
				{
					throw new System.ArgumentException("Can't select select " + this + " because it's been marked invisible.");
				}
			}
			else
			{
				// With a count of two or more, another inclusion still depends on this entity, so
				// it cannot be dropped.
				if (M_includedCount > 1)
				{
					throw new System.InvalidOperationException("Can't deselect " + this + " because it's included by more than one selection");
				}
			}
			
			// Recorded in the selection only after the checks, so a refused entity is not registered.
			sel.SetSelected(this);
			M_selected = selected;
			MarkIncluded(selected);
		}
		
		public override System.String ToString()
		{
			System.Text.StringBuilder res = new System.Text.StringBuilder();
			BrileRix.Framework.Lang.StringBufferSupport.Append(res, M_name);
			if (M_release != null)
				res.Append(" ").Append(M_release);
			else
				BrileRix.Framework.Lang.StringBufferSupport.Append(res.Append(" "), M_version);
			res.Append(" (");
			res.Append(M_selected?"s, ":"!s, ");
			res.Append(M_possible?"p, ":"!p, ");
			res.Append("i");
			res.Append(M_includedCount);
			res.Append(")");
			return res.ToString();
		}
		
		protected internal override void  HandleAttrs(XmlElement el, ErrorList errs)
		{
			base.HandleAttrs(el, errs);
			M_release = BrileRix.Xmlaccess.Xml.DOM.GetTrimmed(BrileRix.Xmlaccess.Xml.DOM.GetAttr(el, null, "release"));
			System.String visibleText = BrileRix.Xmlaccess.Xml.DOM.GetAttr(el, null, "visible");
			// A missing visible attribute means visible; only an explicit value can hide the
			// entity.
			M_visible = visibleText == null || Util.StringUtil.ToBoolean(BrileRix.Xmlaccess.Xml.DOM.GetTrimmed(visibleText));
		}

		static ModelEntity()
		{
		}

		private void _AP_Init()
		{
			// Entities start as possible; only later logic marks them impossible.
			M_possible = true;
		}
	}
}
