using System;
using System.Text;

using BrileRix.Framework;
using BrileRix.Framework.Lang;

namespace BrileRix.Awpx.Handlers.Choosable
{
	using BrileRix.Framework.Util;

	
	/// <summary>
	///  A chooser element.
	///  This chooser wraps its internal chooser expression to ensure that
	///  only a single instance is ever generated in the final output.
	///  This is required when an AwpxConfigurableExpression appears multiple
	///  times throughout the AWPX config.  Each occurence must refer to a
	///  single JavaScript expression, or else the app's states won't synch
	///  across te different occurences of the expression.
	///   The "lazy" factory is used to generate anonymous instances, since it's too
	///  much work to predefine exactly what is required.
	/// </summary>
	[Serializable]
	public class AwpxLazyChooser : AwpxChoosableExpression
	{
		private AwpxDynamicChooserFactory _factory;
		private AwpxChoosableExpression _chooser;
		private bool _requiresDefinition;

		/// <summary>
		///  The constructor.
		/// </summary>
		/// <param name="factory"> The factory for constructing the internal AwpxChoosableExpression.
		/// </param>
		public AwpxLazyChooser(AwpxDynamicChooserFactory factory) : base("Chooser", "LazyChooser")
		{ _AP_Init();
			// The lazy chooser is marked predefined before the factory is attached, and the
			// factory is never checked for null. Every method that calls GetFactory() needs a
			// factory set by then.
			SetPredefined(true);
			SetDynamicChooserFactory(factory);
		}

		/// <summary>
		///  Sets the factory for constructing the internal choosable expression.
		/// </summary>
		/// <param name="factory"></param>
		public virtual void  SetDynamicChooserFactory(AwpxDynamicChooserFactory factory)
		{
			_factory = factory;
		}
		
		/// <summary>
		///  Returns the factory for constructing the internal choosable expression.
		/// </summary>
		/// <returns> The factory construct.
		/// </returns>
		public virtual AwpxDynamicChooserFactory GetFactory()
		{
			return _factory;
		}
		
		/// <summary>
		///  Sets whether the created chooser is generic (not specific to a module).
		///  If it is generic, it will need defining in the app. 
		/// </summary>
		/// <param name="requiresDefinition"> Whether this expression needs to be defined.
		/// </param>
		public virtual void  SetRequiresDefinition(bool requiresDefinition)
		{
			_requiresDefinition = requiresDefinition;
		}
		
		/// <summary>
		///  Returns whether this chooser requires definition.
		/// </summary>
		/// <returns> The requires definition flag.
		/// </returns>
		public virtual bool  IsRequiresDefinition()
		{
			return _requiresDefinition;
		}
		
		/// <summary>
		///  Returns the internal chooser.
		/// </summary>
		/// <param name="createIfNecessary"> If the internal chooser is null, whether to create it.
		/// </param>
		/// <returns> The chooser.
		/// </returns>
		public virtual AwpxChoosableExpression GetChooser(bool createIfNecessary)
		{ if(!(_chooser != null || !createIfNecessary))
			{ _chooser = GetFactory().Construct(); }
			// A chooser is built only when none exists and createIfNecessary is true. Otherwise
			// the stored one is returned, which is null if nothing has created it yet. Once built,
			// the same instance is reused, so every occurrence shares one chooser.
			return _chooser;
		}
		
		/// <summary>
		///  Returns the expressions that we depend on.
		/// </summary>
		/// <returns> Null or a collection of AwpxConfigurableExpressions.
		/// </returns>
		public override IJCollection GetDependentExpressions()
		{ IJList dependents = new JLinkedList(base.GetDependentExpressions());
			// Construct() is called again here, so this dependent is a separate instance from the
			// one held in _chooser.
			if(IsRequiresDefinition())
			{ ((IJCollection) dependents).Add(GetFactory().Construct()); }
			return dependents;
		}
		
		/// <summary>
		///  Returns the constructor args passed to the expression definition call.
		///  Returns null if the expression does not use a constructor.
		/// </summary>
		/// <param name="displayId"> The target HTML container for the expression.
		///                  May be null.
		/// </param>
		/// <returns> A list of args.  Null if no constructor.
		/// </returns>
		public override IJList GetConstructorArgs(System.String displayId)
		{ IJList args = new JLinkedList();
			((IJCollection) args).Add("'" + BrileRix.Framework.Support.ToString(GetFactory().GetJSClass()) + "'");
			// The only argument is the factory's JavaScript class name in single quotes, e.g.
			// class Foo gives 'Foo'.
			return args;
		}
		
		/// <summary>
		///  Sets the internal expression string.
		///  Creates the chooser if required.
		/// </summary>
		/// <param name="expression"> The expression to set.
		/// </param>
		/// <returns> Any unparsed remainder of the expression.
		/// </returns>
		public override System.String SetExpressionString(System.String expression)
		{
			// Parsing forces the chooser into existence so the selection has an owner. Before
			// this, GetExpressionString reports "".
			AwpxChoosableExpression chooser = GetChooser(true);
			return chooser.SetExpressionString(expression);
		}
		
		/// <summary>
		///  Returns the current expression string.
		/// </summary>
		/// <returns> The expression or empty string if chooser is null.
		/// </returns>
		public override System.String GetExpressionString()
		{
			// The chooser is only read here, never created, so a chooser that was never parsed or
			// requested stays absent.
			if(_chooser != null)
			{ return _chooser.GetExpressionString(); }
			else
			{ return ""; }
		}
		
		/// <summary>
		///  Returns the expression as a string.
		/// </summary>
		/// <returns> A String representation of the object.
		/// </returns>
		public override System.String ToString(System.String indent)
		{ System.Text.StringBuilder ret = new System.Text.StringBuilder();
			BrileRix.System_Mappings.StringBuilder.append(ret, indent);
			BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(ret, "<AwpxLazyChooser jsClass=\""), GetFactory().GetJSClass()), "\">");
			// The nested chooser appears only once it exists and is indented two spaces deeper
			// than this element.
			if(_chooser != null)
			{ BrileRix.System_Mappings.StringBuilder.append(ret, '\n');
				BrileRix.System_Mappings.StringBuilder.append(ret, _chooser.ToString(BrileRix.Framework.Support.ToString(indent) + "  "));
				BrileRix.System_Mappings.StringBuilder.append(ret, '\n');
				BrileRix.System_Mappings.StringBuilder.append(ret, indent);
			}
			BrileRix.System_Mappings.StringBuilder.append(ret, "</AwpxLazyChooser>");
			return ret.ToString();
		}
		private void  _AP_Init()
		{
			_factory = null;
			_chooser = null;
			_requiresDefinition = false;
		}
	}
}
