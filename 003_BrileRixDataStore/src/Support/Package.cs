using System;
using TextManager = BrileRix.Util.Text.TextManager;

namespace BrileRix.DataStore.Support
{
    /// <summary> This package contains general, high level classes useful for accessing and present
    /// DataStore object from and to frequently used external formats.
    /// </summary>
    
    public class Package
    {
        /// <summary> Name of this package.</summary>
        public const System.String NAME = "com.brilerix.datastore.support";
        /// <summary> The package error resource bundle.</summary>
        public static TextManager Errors;
        static Package()
        {
            // The support error texts build on the DataStore package texts, so that package must
            // initialise first.
            Errors = TextManager.GetTextManager(NAME, "Error", DataStore.Package.Errors, typeof(Package));
        }
    }
}
