/*
 * Declares XSLT transformer settings: a synchronization flag, output properties set whole or one
 * at a time, and trace writer registration that returns a boolean.
 */
namespace BrileRix.Xmlaccess {
    using BrileRix.Framework.IO;
    using BrileRix.Framework.Util;
    public interface XSLTTransformer
    {
        void SetSynchronized(bool sync);
        void SetOutputProperties(Properties oformat);
        Properties GetOutputProperties();
        void SetOutputProperty(System.String name, System.String value);
        System.String GetOutputProperty(System.String name);
        bool AddTracePrintWriter(JPrintWriter pw);
    }
}
