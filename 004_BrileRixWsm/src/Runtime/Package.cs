namespace BrileRix.Wsm.Runtime
{
    using BrileRix.Util.Text;


    /// <summary>Text managers for this package.</summary>
    public class Package
    {
        /// <summary>The package name.</summary>
        public const string NAME = "com.brilerix.wsm.runtime";

        /// <summary>To replace all calls of form:
        ///
        ///   BrileRix.Util.Text.TextManager.GetTextManager( Runtime.Package.NAME, "Error", ... )
        /// </summary>
        public static readonly TextManager Errors;

        /// <summary>To replace all calls of form:
        ///
        ///   BrileRix.Util.Text.TextManager.GetTextManager( Runtime.Package.NAME, "Message", ... )
        /// </summary>
        public static readonly TextManager Messages;

        static Package()
        {
            Errors = BrileRix.Util.Text.TextManager.GetTextManager( NAME, "Error", BrileRix.Util.TopLevel.Package.Errors, typeof( Package ) );
            Messages = BrileRix.Util.Text.TextManager.GetTextManager( NAME, "Message", BrileRix.Util.TopLevel.Package.Errors, typeof( Package ) );
        }
    }
}
