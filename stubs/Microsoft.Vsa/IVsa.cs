// Stand-in for the Microsoft Visual Studio for Applications (VSA) script hosting contracts
// (Microsoft.Vsa), which Mono does not have. Only the members that BrileRix.Util.Scripting calls.
// The engines that implement them hand the script work on to Jint (see JScriptVsaEngine.cs).
using System.Reflection;

namespace Microsoft.Vsa
{
    /// <summary>The host of an engine: hands out global objects and hears of compiler errors.</summary>
    public interface IVsaSite
    {
        void GetCompiledState(out byte[] pe, out byte[] debugInfo);
        object GetEventSourceInstance(string itemName, string eventSourceName);
        object GetGlobalInstance(string name);
        void Notify(string notify, object info);
        bool OnCompilerError(IVsaError error);
    }

    /// <summary>A script engine: items are added, compiled together, then run.</summary>
    public interface IVsaEngine
    {
        string RootMoniker { get; set; }
        IVsaSite Site { get; set; }
        string RootNamespace { get; set; }
        bool GenerateDebugInfo { get; set; }
        IVsaItems Items { get; }
        bool IsRunning { get; }
        Assembly Assembly { get; }
        void InitNew();
        void SetOption(string name, object value);
        bool Compile();
        void Run();
        void Reset();
    }

    public interface IVsaItems
    {
        IVsaItem CreateItem(string name, VsaItemType itemType, VsaItemFlag itemFlag);
    }

    public interface IVsaItem
    {
        string Name { get; }
    }

    /// <summary>Script source.</summary>
    public interface IVsaCodeItem : IVsaItem
    {
        string SourceText { get; set; }
    }

    /// <summary>A global name whose object the site hands out at run time.</summary>
    public interface IVsaGlobalItem : IVsaItem
    {
        string TypeString { get; set; }
    }

    /// <summary>An assembly the script may use.</summary>
    public interface IVsaReferenceItem : IVsaItem
    {
        string AssemblyName { get; set; }
    }

    public interface IVsaError
    {
        int Severity { get; }
        int Line { get; }
        string Description { get; }
    }

    public enum VsaItemType
    {
        Reference,
        AppGlobal,
        Code
    }

    public enum VsaItemFlag
    {
        None
    }
}
