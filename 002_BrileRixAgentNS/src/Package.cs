using System;
using BrileRix.Util.Text;
using BrileRix.Util.TopLevel;

namespace BrileRix.AgentNS
{
    /// <summary>
    /// Symbols for the agent package.
    /// </summary>
    public class Package
    {
        /// <summary> The BrileRix package name.</summary>
        public const String NAME = "com.brilerix.agent";
        /// <summary>
        /// Shared error texts for this package, layered over the top-level package's errors;
        /// AttachmentControl and SendingActionBase both read their messages from it.
        /// </summary>
        public static TextManager Errors =
            TextManager.GetTextManager(Package.NAME,
                                       "Error",
                                       BrileRix.Util.TopLevel.Package.Errors,
                                       typeof(Package)
                                       );

    } //:~Package
} //:~namespace
