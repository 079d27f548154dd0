/*
 * Holds the broker package name and the error text manager built from it and linked to the data
 * store package's Errors manager.
 */
namespace BrileRix.DataStore.Broker {
    using System;
    using BrileRix.Util.Text;

    public class Package {
        public const String NAME = "com.brilerix.datastore.broker";
        
        public static TextManager Errors = TextManager.GetTextManager(NAME, "Error", BrileRix.DataStore.Package.Errors, typeof(Package));
    }
}
