/*
 * Renders the validation errors recorded on the request for one field. The errors are looked up by
 * Id and a source path, taken from Source, else from the rendered page handler's path, else
 * 'root'. Each error's message key is turned into localized text with its arguments where
 * possible. With child content, that content is processed once per error, with errorText,
 * isFirstError and isLastError set as page objects. Without child content, each message is written
 * in a red span.
 */
using System;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Awpx.Utils;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Framework.View;
using BrileRix.Awpx.Framework.Controller;

namespace BrileRix.Awpx.Tags
{
    public class AwpxErrorTag:AwpxBaseTag
    {
        /// <summary>
        /// Page object names that child content can read to tell the first and last error apart.
        /// </summary>
        public const String FIRSTERROR = "isFirstError" ;
        public const String LASTERROR = "isLastError" ;
        private String Id;
        private String Source;

        public virtual String GetSource() {
            return this.Source;
        }

        public virtual void SetSource(String value) {
            this.Source = value;
        }

        public virtual String GetId() {
            return this.Id;
        }

        public virtual void SetId(String value) {
            this.Id = value;
        }

        public override void Execute()
        {            
            AwpxRequestContext context = PageContext.GetRequestContext();

            if(context == null)
            {
                throw new TagEngineException("RequestContext is NULL");
            }

            AwpxErrors errors = context.GetErrors() ;
            // With no error collection nothing is written and no page objects are touched.
            if( errors != null )
            {
                String path = this.GetSource() ;
                if( path == null ) {
                    AwpxPageHandler renderedHandler = ((RequestContext)context).GetPageHandlerRendered();
                    if (renderedHandler != null) {
                        path = renderedHandler.GetHandlerPath();
                    }                    
                    else
                        path = "root";
                }
                // An empty list writes nothing, though the flag objects are still removed after
                // the loop.
                IJList errorsInFile = errors.GetErrors( path, Id);
                int errorCount = errorsInFile.Size();
                for( int index = 0 ; index < errorCount ; index++ )
                {
                    AwpxError error = ((AwpxError) errorsInFile.Get( index ) );
                    String errorMess = error.GetKey();
                    // The key itself is the message unless localized text is found; with no page
                    // descriptor or no text for the key, the raw key is shown.
                    if( errorMess != null )
                    {
                        // This error is a message key, resolve
                        // to the locale-dependent value, if there is one.
                        PageDescriptor crntPageDescriptor = PageContext.GetPageDescriptor();
                        if( crntPageDescriptor != null )
                        {
                            String nlsValue = PageContext.GetTextOrNull( errorMess, error.GetArguments() ) ;
                            if( nlsValue != null )
                            {
                                errorMess = nlsValue;
                            }
                        }
                    }
                    // Only a missing key falls back to the generic text naming the field Id.
                    if( errorMess == null ){
                        errorMess = "Error in field '" + Id + "'" ;
                    }
                    if( GetCurrentNode().HasChildNodes )
                    {
                        // Process the content using localized error messge
                        if( index == 0 )
                        {
                            // Example: with three errors, index 0 sets first true and last false,
                            // index 1 sets both false, and index 2 sets first false and last true;
                            // a single error sets both true.
                            PageContext.SetPageObject( FIRSTERROR, JBoolean.TRUE ) ;
                        }
                        else
                        {
                            PageContext.SetPageObject( FIRSTERROR, JBoolean.FALSE ) ;
                        }
                        if( index + 1 == errorCount )
                        {
                            PageContext.SetPageObject( LASTERROR, JBoolean.TRUE ) ;
                        }
                        else
                        {
                            PageContext.SetPageObject( LASTERROR, JBoolean.FALSE ) ;
                        }
                        PageContext.SetPageObject( "errorText" , errorMess ) ;
                        PageContext.ProcessContent();
                        // errorText is cleared after each pass, so it exists only while the
                        // content runs.
                        PageContext.RemovePageObject( "errorText" ) ;
                    }
                    else
                    {
                        Out.Write("<span style=\"color:red\">");
                        Out.WriteLiteralText(errorMess);
                        Out.Write("</span>");
                    }
                }
                // The flags are removed once after all errors, so no error state is left for later
                // tags.
                PageContext.RemovePageObject( FIRSTERROR );
                PageContext.RemovePageObject( LASTERROR );
            }
        }
    }
}
