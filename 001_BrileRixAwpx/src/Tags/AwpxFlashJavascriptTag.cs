/*
 * Writes the script glue a plugin movie calls into. A JavaScript function <Id>_DoFSCommand handles
 * the 'error' and 'debug' commands itself and hands every other command to the tag's child
 * content. A VBScript sub <Id>_FSCommand forwards to that function. Debug mode comes from the
 * Debug attribute or, if that is unset, from the page handler's DebugFlash navigation state
 * attribute; in debug mode the tag also declares log and counter variables and writes a panel to
 * view, clear and count logged messages.
 */
using System;
using BrileRix.Framework.Lang;

namespace BrileRix.Awpx.Tags {
    /// <summary>
    /// Required for Macromedia Flash.  Creates a JavaScript/VBScript that the Macromedia
    /// Flash playback mechanism actually talks to.
    /// </summary>
    public class AwpxFlashJavascriptTag:AwpxBaseTag
    {
        /// <summary>
        /// Navigation state attribute consulted only when Debug is not set.
        /// </summary>
        private const String FLASH_DEBUG_MODE = "DebugFlash" ;
        private String Id;
        /// <summary>
        /// Text parsed through JBoolean.ValueOf; while null, debug mode stays off.
        /// </summary>
        private String Debug;
        /// <summary>
        /// Name of a page JavaScript function that receives error commands in place of the debug
        /// log.
        /// </summary>
        private String Error;
        public virtual String GetDebug() {
            return this.Debug;
        }
        public virtual void SetDebug(String debug) {
            this.Debug = debug;
        }
        public virtual String GetError() {
            return this.Error;
        }
        public virtual void SetError(String error) {
            this.Error = error;
        }
        public virtual String GetId() {
            return this.Id;
        }
        public virtual void SetId(String id) {
            this.Id = id;
        }
        public override void Execute()
        {
            bool makeDebug = false ;
            // DebugFlash can show debug output in a nice debug window
            // rather than a alert().  The debug can go to a table
            // appended to the bottom of a page.
            if( this.Debug == null )
            {
                if( this.GetPageHandler() != null )
                {
                    // A value found here is stored back into Debug, so a later Execute on this
                    // instance skips the lookup.
                    this.Debug = this.GetPageHandler().GetNavigationStateAttribute( FLASH_DEBUG_MODE ) ;
                }
            }
            if( this.Debug != null )
            {
                makeDebug = JBoolean.ValueOf( this.Debug ).BooleanValue();
            }

            Out.Write( "<script language=\"JavaScript\">");
            Out.WriteLine();
            Out.Write( "function ");
            Out.Write( Id );
            Out.Write("_DoFSCommand(command, arg)");
            Out.Write("{");
            Out.WriteLine();
            // The names carry the Id so several movies on one page keep separate logs; Id 'm1'
            // gives debugFlashList_m1, debugFlashListCount_m1 and debugFlashErrorCount_m1.
            String debugVar = "debugFlashList_" + this.Id ;
            String countVar = "debugFlashListCount_" + this.Id ;
            String errCountVar = "debugFlashErrorCount_" + this.Id ;
            String bumpCount = "++" + countVar + ";" ;
            Out.WriteLine();
            Out.Write("if (command == 'error') {");
            // An Error handler takes precedence over debug logging. Example: Error 'onErr' with Id
            // 'm1' emits onErr('m1',encodeURIComponent(arg));.
            if( this.Error != null)
            {
                Out.Write( this.Error ) ;
                Out.Write("('");
                Out.Write(Id);
                Out.Write("',");
                Out.Write("encodeURIComponent(arg)");
                Out.Write(");");
            }
            else
            {
                // Logs the error with a running number and the time, then shows the raised error
                // count in the element whose id equals the log variable name, which is the span
                // written in the debug panel.
                if( makeDebug )
                {
                    Out.Write( bumpCount ) ;
                    Out.WriteLine();
                    Out.Write( debugVar ) ;
                    Out.Write(" += \"\\n+++ \" + ") ;    
                    Out.Write( countVar ) ;    
                    Out.Write(" + \": \" + new Date() + \" ERROR: \" + arg;");
                    Out.WriteLine();
                    Out.Write("document.getElementById('");
                    Out.Write( debugVar );
                    Out.Write("').innerHTML = ++" );
                    Out.Write( errCountVar ) ;
                    Out.Write(";");
                }
            }
            // Returning here keeps error commands away from the child content; with neither Error
            // nor debug mode set, errors are dropped.
            Out.Write("return;");

            Out.Write("}");
            Out.WriteLine();
            Out.Write("if (command == 'debug') {");
            // Debug messages are logged only in debug mode and are never counted as errors.
            if( makeDebug )
            {
                Out.Write( bumpCount ) ;
                Out.WriteLine();
                Out.Write( debugVar ) ;
                Out.Write(" += \"\\n*** \" + ") ;    
                Out.Write( countVar ) ;    
                Out.Write(" + \": \" + new Date() + \": \" + arg;");
            }
            Out.Write("return;");
            Out.Write("}");
            Out.WriteLine();
            // Child content lands inside the function body after both checks, so it sees command
            // and arg for every other command.
            PageContext.ProcessContent();
            Out.WriteLine();
            Out.Write("}");
            Out.WriteLine();

            Out.WriteLine();
            Out.Write("</script>");
            Out.WriteLine();

            // The VBScript sub only forwards to the JavaScript function, so both entry points
            // share the same handling.
            Out.Write( "<script language=\"VBScript\">" );
            Out.WriteLine();
            Out.Write(  "Sub " );
            Out.Write( Id );
            Out.Write("_FSCommand(ByVal command, ByVal arg)");
            Out.WriteLine();
            Out.Write( "call ");
            Out.Write( Id );
            Out.Write("_DoFSCommand(command, arg)");
            Out.WriteLine();
            Out.Write( "end sub" );
            Out.WriteLine();
            Out.Write( "</script>" );
            Out.WriteLine();
            // Debug mode on, make the debug area!
            if( makeDebug )
            {
                Out.Write( "<script language=\"javascript\">" );
                Out.WriteLine();
                Out.Write( "var ");
                Out.Write( debugVar );
                Out.Write(" = \"\";" ) ;
                Out.WriteLine();
                Out.Write( "var ");
                Out.Write( countVar );
                Out.Write(" = 0;" ) ;
                Out.WriteLine();
                Out.Write( "var ");
                Out.Write( errCountVar );
                Out.Write(" = 0;" ) ;
                Out.WriteLine();
                Out.Write( "</script>" );
                Out.WriteLine();
                Out.Write( "<fieldset style=\"font-size: smaller;overflow: visible;\">");
                Out.Write( "<legend>Debug Flash" ) ;
                Out.Write( " (<a href=\"../awpx/flash/flash_detect.html\" target=\"flashDetect\">version ?</a>)" ) ;
                Out.Write( "</legend><nobr>" );
                Out.Write( "<form>") ;
                // The show button opens or reuses a window named flashError, writes the log inside
                // an xmp block, and returns false so the form is not submitted; clear empties the
                // log the same way.
                Out.Write( "<input type=\"submit\" value=\"show\" onClick=\"var errWin=window.open('','flashError');errWin.document.writeln('<xmp>' + ");
                Out.Write( debugVar ) ;
                Out.Write( " + '</xmp>');errWin.document.close();errWin.focus;errWin.scrollTo(0,999999);return false;\"/>" );
                Out.Write( "<input type=\"submit\" value=\"clear\" onClick=\"" );
                Out.Write( debugVar ) ;
                Out.Write( "='';return false;\"/>" );
                Out.Write( "&nbsp;Errors:&nbsp;<span id=\"" );
                Out.Write( debugVar );
                Out.Write( "\">0</span>" );
                Out.Write( "</nobr></form>") ;
                Out.Write( "</fieldset>" ) ;
                Out.WriteLine();
            }
        }
    }
}
