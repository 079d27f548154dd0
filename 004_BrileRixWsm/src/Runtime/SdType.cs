namespace BrileRix.Wsm.Runtime
{
    using BrileRix.Wsm.Model;

    /// <summary>
    /// Type codes of a context property value. They are the property types of the model's
    /// ContextPropertyDef, which a runtime property starts from; AnyType means not yet known.
    /// </summary>
    public class SdType
    {
        public const int AnyType = ContextPropertyDef.UNKNOWN_TYPE;
        public const int Long = ContextPropertyDef.LONG_TYPE;
        public const int Double = ContextPropertyDef.DOUBLE_TYPE;
        public const int Integer = ContextPropertyDef.INTEGER_TYPE;
        public const int StringType = ContextPropertyDef.STRING_TYPE;
        public const int Boolean = ContextPropertyDef.BOOLEAN_TYPE;
        public const int Xml = ContextPropertyDef.NODESET_TYPE;
        public const int DateTime = ContextPropertyDef.TIMESTAMP_TYPE;
    }
}
