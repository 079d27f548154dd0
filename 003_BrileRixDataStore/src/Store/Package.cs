using System;

namespace BrileRix.DataStore.Store
{
    using TextManager = BrileRix.Util.Text.TextManager;
	
    /// <summary> This package contains classes to store, fetch, update and query objects
    /// passed by users using various backend systems.
    /// </summary>
    
	public class Package
	{
        /// <summary> The constant name of the package value is "com.brilerix.datastore.store"</summary>
        public const System.String NAME = "com.brilerix.datastore.store";
        /// <summary> The package error resource bundle.</summary>
        public static TextManager Errors;

        static Package()
        {
            // The store error texts are built on the DataStore package texts, so that package's
            // static Errors must initialise first.
            Errors = TextManager.GetTextManager(NAME, "Error", BrileRix.DataStore.Package.Errors, typeof(Package));
        }
    }
}
