/*
 * Writes the expression value as literal text, optionally passing it through a named formatter.
 * The formatter is built by AwpxFormatterFactory from the module, the formatter name and the tag's
 * unchecked attributes. A null expression writes nothing, and an AwpxException is rethrown wrapped
 * in a TagEngineException.
 */
using System;
using BrileRix.Awpx.Utils;
using BrileRix.Awpx.Format;
using BrileRix.Awpx.Framework.View;


namespace BrileRix.Awpx.Tags
{
    public class AwpxEvalTag:AwpxBaseTag
    {
        private Object Expr;
        private String Formatter;
        public virtual Object GetExpression() {
            return this.Expr;
        }

        public virtual void SetExpression(Object value) {
            this.Expr = value;
        }

        public virtual String GetFormatter() {
            return this.Formatter;
        }

        public virtual void SetFormatter(String value) {
            this.Formatter = value;
        }

        private AwpxFormatter CreateFormatter()
        {
            // A new formatter is created on each call, so it receives the tag's current unchecked
            // attributes.
            return AwpxFormatterFactory.Create( GetModule(), Formatter, GetUncheckedAttributesAsMap() ) ; 
        }
        public override void Execute()
        {
            try
            {
                if( Expr != null )
                {
                    String evalText = null;
                    if( Formatter != null ) {
                        
                        AwpxFormatter f = CreateFormatter();
                        if (f != null) {
                            evalText = f.Format( PageContext.GetRequestContext(), Expr ) ;
                        }
                    }
                    else
                    {
                        // Without a formatter name, the value's ToString result is written as is.
                        evalText = Expr.ToString() ;
                    }
                    Out.WriteLiteralText(evalText);
                }
            }
            catch( AwpxException e )
            {
                Exception thrown = new TagEngineException( e );
                if (thrown == e) throw;
                throw thrown;
            }
        }
    }
}
