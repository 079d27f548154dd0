/*
 * A composite chooser that keeps an ordered list of child choosers and delegates to each child in
 * list order. Parsing runs the text through the children in turn: each child consumes its part and
 * passes the trimmed remainder on. Serialization joins the children's strings with single spaces.
 * For script output, a predefined group emits each child's instance under the name displayId_i and
 * passes those same names as an array constructor argument. The definition body instead builds the
 * children as el_0, el_1, ... inside this.elements.
 */
using System;
using System.Text;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;

namespace BrileRix.Awpx.Handlers.Choosable
{
	/// <summary>
	///The Awpx group chooser handler.
	/// </summary>

	[Serializable]
	   
	public class AwpxGroupChooser : AwpxChoosableExpression
	{
        /// <summary>
        /// The list of child choosers. GetChoosers and GetDependentExpressions return this same
        /// list, so changes made through those results also change this group.
        /// </summary>
        private IJList _elements;
		private bool _useSpacer;
        public AwpxGroupChooser () : this ((IJList)null) { }
		public AwpxGroupChooser (AwpxChoosableExpression[] choosers) : this (Arrays.AsList (choosers)) { }
		public AwpxGroupChooser (AwpxChoosableExpression[] choosers, bool useTable) : this (Arrays.AsList (choosers), useTable) { }
		/// <summary>
		/// useTable makes the base's second argument TableGroup instead of Group. The given
		/// choosers are copied into a new list, and a null list leaves the group empty.
		/// </summary>
		public AwpxGroupChooser (IJList choosers, bool useTable) : base ("Chooser", useTable ? "TableGroup" : "Group") {
            _elements = new JLinkedList();
            _useSpacer = true;
            SetPredefined (true);
            if (choosers != null) {
                _elements.AddAll (choosers);
            }
        }
		
		public AwpxGroupChooser (IJList choosers) : this (choosers, false) { }
		/// <summary>
		/// Unlike the public constructors, this one passes the group kind as the base's first
		/// argument and jsClass as the second, and it does not call SetPredefined(true).
		/// </summary>
		protected internal AwpxGroupChooser (string jsClass, bool useTable) : base (useTable ? "TableGroup" : "Group", jsClass) {
            _elements = new JLinkedList();
            _useSpacer = true;
        }
		protected internal AwpxGroupChooser (string jsClass) : this (jsClass, false) { }
		
		public virtual AwpxChoosableExpression AddChooser (AwpxChoosableExpression expr) {
            _elements.Add (expr);
            return expr;
        }
		
		public virtual void RemoveChooser (AwpxChoosableExpression expr) {
            _elements.Remove (expr);
        }
		
		public virtual IJList GetChoosers () {
            return _elements;
        }
		
		public virtual void SetUseSpacer (bool useSpacer) {
			_useSpacer = useSpacer;
		}
		
		public virtual bool IsUseSpacer () {
			return _useSpacer;
		}
		
		public override string SetExpressionString (string expression) {
            string rem = expression;
            IJIterator it = _elements.Iterator ();
            while (it.HasNext ()) {
                AwpxChoosableExpression expr = (AwpxChoosableExpression)it.Next ();
                // Example: for the input a b c, if the first child consumes a, the second child
                // receives b c. A child that consumes nothing, such as the dynamic adder/deleter,
                // passes the text on unchanged.
                rem = expr.SetExpressionString (rem).Trim ();
            }
            return rem;
        }

		public override string GetExpressionString () {
        	StringBuilder b = new StringBuilder ();
            IJIterator it = _elements.Iterator ();
            while (it.HasNext ()) {
            	AwpxChoosableExpression expr = (AwpxChoosableExpression) it.Next ();
            	b.Append (expr.GetExpressionString ());
            	// A space goes between children, never after the last one, so an empty child still
            	// adds a separator: the children x, empty and y give x followed by two spaces and
            	// y.
            	if (it.HasNext ()) b.Append (' ');
            }
            return b.ToString ();
		}
		
		public override IJCollection GetDependentExpressions () {
			return _elements;
		}

		public override IJList GetConstructorArgs (string displayId) {
			IJList args = new JLinkedList ();
			// A group that is not predefined gets no arguments. For displayId g with two children,
			// the single argument is the text [ g_0,g_1 ].
			if (IsPredefined ()) {
				StringBuilder b = new StringBuilder ();
				b.Append ("[ ");
				for (int i = 0;i < GetChoosers ().Size ();i++) {
					if (i > 0) b.Append (',');
					b.Append (Support.ToString (displayId) + "_" + i);
				}
				b.Append (" ]");
				args.Add (b.ToString ());
			}
			return args;
 		}
 		
    public override string GetExpressionInstance (string displayId) {
        StringBuilder b = new StringBuilder ();
        if (IsPredefined ()) {
            IJIterator it = GetChoosers ().Iterator ();
            int i = 0;
            while (it.HasNext ()) {
                AwpxChoosableExpression chooser = (AwpxChoosableExpression)it.Next ();
                // This uses the same displayId_i naming as GetConstructorArgs. Every child
                // instance is written before the group's own base instance text.
                string childDisplayId = Support.ToString (displayId) + "_" + i;
                b.Append (chooser.GetExpressionInstance (childDisplayId));
                b.Append ('\n');
                ++i;
            }
        }
        b.Append (base.GetExpressionInstance (displayId));
        b.Append ('\n');
        // useSpacer is always written. The className line is added only for a predefined group
        // that has a style class.
        b.Append (displayId).Append (".useSpacer = ").Append (StringSupport.ValueOf (IsUseSpacer ())).Append (";");
		if (IsPredefined () && GetStyleClass () != null) {
			b.Append ('\n');
			b.Append (displayId).Append (".className = \"").Append (GetStyleClass ()).Append ("\";");
		}
        return b.ToString ();
    }
		
    public override string GetExpressionDefinitionBody () {
        StringBuilder b = new StringBuilder ();
        b.Append ("this.elements = new Array();\n");
        IJIterator it = GetChoosers ().Iterator ();
        int i = 0;
        while (it.HasNext ()) {
            AwpxChoosableExpression chooser = (AwpxChoosableExpression)it.Next ();
            // The el_i names are used only inside this body. Each child is appended to
            // this.elements in list order, and any custom body text comes after all of them.
            string childName = "el_" + i;
            b.Append (chooser.GetExpressionInstance (childName));
            b.Append ('\n');
            b.Append ("this.elements[this.elements.length] = ").Append (childName).Append (";\n");
            ++i;
        }
        string customBody = GetCustomExpressionDefinitionBody ();
        if (customBody != null) {
            b.Append (customBody);
        }
        return b.ToString ();
    }
        
		public override string ToString (string indent) {
			StringBuilder b = new StringBuilder ();
			b.Append (indent);
			b.Append ("<AwpxGroupChooser>");
			// An empty group renders on one line as an open and a close tag. Otherwise each child
			// is indented two more spaces than the group, and consecutive children are separated
			// by a blank line.
			if (GetChoosers ().Size () > 0) {
				for (IJIterator it = GetChoosers ().Iterator ();it.HasNext ();) {
					AwpxChoosableExpression chooser = (AwpxChoosableExpression)it.Next ();
					b.Append ('\n');
					b.Append (chooser.ToString (Support.ToString (indent) + "  "));
					b.Append ('\n');
				}
				b.Append (indent);
			}
			b.Append ("</AwpxGroupChooser>");
			return b.ToString ();
		}

	}
}
