/*
 * Writes every document of an authorization context to the log at FINEST, between begin and end
 * markers, and does nothing when FINEST is off.
 */
using BrileRix.AgentNS;
using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Util.Text;

using System;

namespace BrileRix.AgentSec.Authz {
  // ============================================================================
  internal class ContextDumper {
    // --------------------------------------------------------------------------
    private static readonly string CLASS_NAME = Support.ToString(
      "com.brilerix.agent.authz") + ".ContextDumper";
    private static Logger Logger = Logger.GetLogger(CLASS_NAME);
    private static TextManager Errors = Package.Errors;
    // --------------------------------------------------------------------------
    internal static void ToLog(Context ctx) {
      if (Logger.IsLoggable(Level.FINEST)) {
        Logger.Log(Level.FINEST, Errors.GetText("dumping-context-docs-begin"));

        // One printer is reused for every document; SetDocument swaps the content, while the line
        // prefix and the four-space level indent set here stay.
        DocumentPrettyPrinter docPP = new DocumentPrettyPrinter();

        docPP.SetPrefix("    ||  ", false);
        docPP.SetLevelSpacing(4);

        // Documents are logged in the order the context's name iterator yields them, each labelled
        // with its QName.
        for (IJIterator names = ctx.GetNames().Iterator(); names.HasNext(); ) {
          QName name = (QName)names.Next();

          docPP.SetDocument(ctx.GetDocument(name));

          Logger.Log(Level.FINEST, Errors.GetText("doc-dump", (Object)name, (Object)(docPP)));
        }

        Logger.Log(Level.FINEST, Errors.GetText("dumping-context-docs-end"));
      }
    }
  }
}
