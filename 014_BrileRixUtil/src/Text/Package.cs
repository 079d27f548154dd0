/*
 * Exposes one constant, NAME, holding a dotted package name string.
 */
using BrileRix.Framework.Lang;

namespace BrileRix.Util.Text
{
    public class Package
    {
        public const string NAME = "com.brilerix.util.text";
    }
}
