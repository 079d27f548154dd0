/*
 * Renders a drop-down bound to a page value. It turns the bindTo attribute into a concrete binding
 * path, then writes a hidden form field named by the encoded binding, a placeholder span, and an
 * inline script. That script defines a Menu subclass, creates an instance, shows it in the span
 * and keeps the hidden field in step with the selection. A bindTo starting with 'this.' is
 * rewritten against the nearest enclosing for or forTable tag, one level further out on each pass.
 * Child content is processed inside the generated constructor, and optional OnClick script text
 * runs after each change.
 */
using System;
using BrileRix.Framework.Lang;
using BrileRix.Awpx.Utils;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Framework.Controller;
using BrileRix.Awpx.Framework.View;

namespace BrileRix.Awpx.Tags {
    public class AwpxDropDownTag:AwpxBaseTag
    {
        /// <summary>
        /// Held only through SetBindTo/GetBindTo; Execute reads the bindTo attribute text instead
        /// of this field.
        /// </summary>
        private Object BindTo ;
        /// <summary>
        /// Script text copied verbatim into the change listener body when non-null.
        /// </summary>
        private String OnClick ;
        public virtual Object GetBindTo() {
            return BindTo;
        }
        public virtual void SetBindTo(Object value) {
            BindTo = value;
        }
        public virtual String GetOnClick() {
            return OnClick;
        }
        public virtual void SetOnClick(String value) {
            OnClick = value;
        }
        public override void Execute()
        {
            // The attribute text drives the binding, and a leading '@' is stripped below, so
            // '@this.color' and 'this.color' resolve alike.
            String strBindTo = GetAttributeValue( "bindTo" ) ;
            if( strBindTo == null)
            {
                throw new TagEngineException( "ap:bindTo attribute of &lt;dropDown&gt; must not be null" ) ;
            }

            String crntBindTo ;
            if( strBindTo[ 0 ] == '@' ) {
                strBindTo = System_Mappings.String.substring( strBindTo, 1 );
            }
            crntBindTo = strBindTo ;

            // searchFrom marks where the next search for an enclosing loop tag starts. It moves
            // above each loop tag found, so a rewritten path that again begins with 'this.'
            // resolves against the next outer loop.
            TagHandler searchFrom = this.ParentTH ;
            while( crntBindTo.StartsWith( "this." ) )
            {
                // resolve all 'this', 'this.this', 'this.this.this', etc.
                // The idea here is that the dropDown tag can be nested within 
                // a for tag which is itself nested in a for tag. In this case
                // 'this' means the closest enclosing for tag, 'this.this'
                // means the next closest enclosing for tag, 'this.this.this'
                // means the next closes, and so on.
                String parentContext = null ;
                String collectionId = null ;
                String parentTagname = null ;
                TagHandler walk = searchFrom ;
                // Walks up through the parents and stops at the first for or forTable tag; other
                // tag types are passed over.
                while( ( walk  != null ) && ( collectionId == null ) )
                {   
                    if( walk is AwpxForTag )
                    {
                        parentTagname = "for";
                        collectionId = ((AwpxForTag)walk).GetAttributeValue( "collectionId" ) ;
                        parentContext = ((AwpxForTag)walk).GetElementId() ;
                        searchFrom = walk.GetParentTagHandler();
                        break;
                    }
                    if ( walk is AwpxForTableTag)
                    {
                        parentTagname = "forTable";
                        collectionId = ((AwpxForTableTag)walk).GetAttributeValue( "collectionId" ) ;
                        parentContext = ((AwpxForTableTag)walk).GetElementId() ;
                        searchFrom = walk.GetParentTagHandler();
                        break;
                    }
                    walk = walk.GetParentTagHandler() ;
                }
                Lgr.Finer( "Nested within tagname=" + parentTagname + " elementId=" + parentContext + " collectionId=" + collectionId ) ;
                // Reaching the root without finding a loop tag means 'this.' has nothing to refer
                // to.
                if( collectionId == null )
                {
                    throw new TagEngineException( "ap:bindTo attribute of &lt;dropDown&gt; has value of '" + strBindTo + "'; the value must start with 'this.' unless the tag is nested within a matching &lt;for&gt; or &lt;forTable&gt; tag whose 'collectionId' starts with 'this'.") ;
                }
                if( collectionId[ 0 ] == '@' ) {
                    collectionId = System_Mappings.String.substring( collectionId, 1 );
                }

                // The text before the first dot is the index variable, here 'this', and property
                // keeps the dot, e.g. '.color' from 'this.color'.
                int firstDot = crntBindTo.IndexOf( "." )  ;
                if( firstDot < 1 )
                {
                    throw new TagEngineException( "ap:bindTo attribute of &lt;dropDown&gt; has value of '" + strBindTo + "'; the value must be of the form 'indexvariable.property'") ;
                }
                String indexvariable = StringSupport.Substring( crntBindTo, 0, firstDot ) ;
                String property = System_Mappings.String.substring( crntBindTo, firstDot ) ;
        
                // See if there's a variable indexVariable_index which is an Integer
                String indexName = indexvariable + "_index" ;
                // An integer index takes precedence over a string key. Example: collectionId
                // '@orders' with this_index = 2 gives 'orders.2.color'; with no this_index but
                // this_key 'red' it gives 'orders.red.color'. If collectionId itself began with
                // 'this.', the result starts with 'this.' again and the outer loop resolves it one
                // level further out.
                Object indexValue = this.PageContext.GetPageObject( indexName ) ;
                if( indexValue != null )
                {
                    // this.foo - we're guaranteed there's a variable foo_index, which is an Integer
                    crntBindTo = collectionId + "." + ((JInteger)indexValue).ToString() + property ;
                }
                else
                {
                    // See if there's a variable indexVariable_key which is an String
                    String keyName = indexvariable + "_key" ;
                    indexValue = this.PageContext.GetPageObject( keyName ) ;
                    if( indexValue != null )
                    {
                        // this.foo - there's a variable foo_key, which is a String
                        crntBindTo = collectionId + "." + ((String)indexValue) + property ;
                    }
                    else
                    {
                        // The enclosing loop set neither variable, so the current row cannot be
                        // located.
                        throw new TagEngineException( "An &lt;dropDown&gt; tag nested inside a &lt;" + parentTagname 
                            + "&gt; could not find the '" + indexName
                            + "' or '" + keyName + "' variable" );
                    }
                }
            }

            Lgr.Finer( "effBindTo=" + crntBindTo ) ;
            AwpxPageHandler doco = ((RequestContext)this.PageContext.GetRequestContext() ).GetPageHandlerRendered() ;
            // The encoded binding becomes the hidden field's name, so the posted value lands on
            // the resolved path.
            String strBindToEncoded = AwpxHtmlUtils.EncodeBinding( doco, crntBindTo ) ;
            // The hidden field starts empty and is filled only by the generated script.
            String selected = "" ;
            
            // Example: a unique id of 7 yields dd7, dd7Menu, dd7Hidden and dd7Span, which keeps
            // several drop-downs on one page apart.
            String prefix = "dd" + AwpxHtmlUtils.GetUniqueId( this );
            String menuName = prefix + "Menu";
            String fieldName = prefix + "Hidden";
            String spanId = prefix + "Span";

            // We put out the hidden form field here since it
            // it has to appear before the Javascript.
            Out.Write( "<input id=\"" );
            // Both the constructor and the listener look the field up by id when they run, and the
            // constructor runs as soon as the script reaches the new expression.
            Out.Write( fieldName );
            Out.Write( "\" type=\"hidden\" name=\"" );
            Out.Write( strBindToEncoded );
            Out.Write( "\" value=\"" );
            Out.Write( selected );
            Out.Write( "\"/>" );
            Out.WriteLine();

            // This table element will get replaced by the Javascript
            // "program".
            Out.Write( "<span id=\"" );
            Out.Write( spanId );
            Out.Write( "\"></span>" );
            Out.WriteLine();
            
            // Create a Javascript "program".
            Out.Write( "<script>\n" );
            Out.Write( "function " );
            Out.Write( menuName );
            Out.Write( "() {\n" );
            Out.Write( "  this.options = new Array();\n\n" );
            Out.Write( "  var index = -1;\n" );
            // Child content is written into the constructor body after options and index are
            // declared, so it can use both.
            PageContext.ProcessContent() ;
            
            // When the combo estate changes, copy the state 
            // to the hidden field.
            Out.Write( "  awpxGetElement(\"" );
            // At the end of construction the hidden field takes the value of the currently
            // selected option, so it holds a value even if the selection never changes.
            Out.Write( fieldName );
            Out.Write( "\").value = " +
                       "this.options[this.selectedIndex].value.getValue();\n" );

            Out.Write( "}\n" );
            Out.Write( menuName );
            // Makes Menu the prototype of the instance created next, before show and
            // addChangeListener are called on it.
            Out.Write( ".prototype = new Menu();\n\n" ) ;

            Out.Write( "var " );
            Out.Write( prefix );
            Out.Write( " = new " );
            Out.Write( menuName );
            Out.Write( "();\n" );

            Out.Write( prefix );
            // Renders the menu into the placeholder span by its id.
            Out.Write( ".show(\"" );
            Out.Write( spanId );
            Out.Write( "\");\n" );

            Out.Write( prefix );
            Out.Write( ".addChangeListener(function() {\n" );
            // When the combo estate changes, copy the state 
            // to the hidden field.
            Out.Write( "  awpxGetElement(\"" ) ;
            Out.Write( fieldName ) ;
            Out.Write( "\").value = this.getValue();\n" ) ;
            {
                // OnClick text is emitted after the hidden field update, so it runs with the new
                // value already stored.
                if( this.OnClick != null) {
                    Out.Write(this.OnClick);
                    Out.Write("\n");
                }
            }
            Out.Write( "});\n" );
            Out.Write( "</script>" ) ;
            Out.WriteLine();
        }
    }
}
