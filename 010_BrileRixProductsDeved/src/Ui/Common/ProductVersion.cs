/*
 * Supplies the product version as static strings. The private constructor means callers only use
 * the static getters and never create an instance.
 */
using BrileRix.Framework;

namespace BrileRix.Products.Deved.Ui.Common {

    /**
     * Contains product version
     */

    public class ProductVersion {
        private const string VERSION_MAJOR = "0";
        private const string VERSION_MINOR = "9";
        private const string VERSION_REVISION = "1";
        private const string VERSION_TAG = "";

        /// <summary>
        /// Joins major, minor and revision with dots and then appends the tag with no separator, so
        /// the result has the form 0.9.1 followed by the tag.
        /// </summary>
        public static string GetVersion() {
            return Support.ToString(VERSION_MAJOR) + "."
                   + Support.ToString(VERSION_MINOR) + "."
                   + Support.ToString(VERSION_REVISION) + Support.ToString(VERSION_TAG);
        }

        public static string GetVersionMajor() {
            return VERSION_MAJOR;
        }

        public static string GetVersionMinor() {
            return VERSION_MINOR;
        }

        public static string GetVersionRevision() {
            return VERSION_REVISION;
        }

        /// <summary>
        /// DevedPageHandler.GetProductVersion puts this tag after the application name.
        /// </summary>
        public static string GetVersionTag() {
            return VERSION_TAG;
        }

        private ProductVersion() {
        }
    }
}
