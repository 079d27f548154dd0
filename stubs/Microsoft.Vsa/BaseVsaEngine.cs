// Stand-in for Microsoft VSA (not in Mono): the item bookkeeping shared by the engines in this folder.
using System.Collections;
using System.Reflection;

namespace Microsoft.Vsa
{
    /// <summary>
    /// Holds an engine's settings and items; the engines compile and run the items.
    /// </summary>
    public abstract class BaseVsaEngine : IVsaEngine, IVsaItems
    {
        protected readonly ArrayList ItemList = new ArrayList();
        protected readonly Hashtable Options = new Hashtable();
        protected Assembly CompiledAssembly;
        protected bool Running;

        public string RootMoniker { get; set; }
        public IVsaSite Site { get; set; }
        public string RootNamespace { get; set; }
        public bool GenerateDebugInfo { get; set; }
        public IVsaItems Items { get { return this; } }
        public bool IsRunning { get { return Running; } }
        public Assembly Assembly { get { return CompiledAssembly; } }

        public void InitNew()
        {
            ItemList.Clear();
            Options.Clear();
            CompiledAssembly = null;
            Running = false;
        }

        public void SetOption(string name, object value)
        {
            Options[name] = value;
        }

        public IVsaItem CreateItem(string name, VsaItemType itemType, VsaItemFlag itemFlag)
        {
            VsaItem item = new VsaItem(name, itemType);
            ItemList.Add(item);
            return item;
        }

        /// <summary>Keeps the items; the next Compile and Run start afresh.</summary>
        public virtual void Reset()
        {
            Running = false;
        }

        public abstract bool Compile();

        public abstract void Run();

        /// <summary>Tells the site of an error; false when the site asks to stop.</summary>
        protected bool ReportError(int line, string description)
        {
            return Site == null || Site.OnCompilerError(new VsaError(1, line, description));
        }

        protected class VsaItem : IVsaCodeItem, IVsaGlobalItem, IVsaReferenceItem
        {
            public VsaItem(string name, VsaItemType itemType)
            {
                Name = name;
                ItemType = itemType;
            }

            public string Name { get; private set; }
            public VsaItemType ItemType { get; private set; }
            public string SourceText { get; set; }
            public string TypeString { get; set; }
            public string AssemblyName { get; set; }
        }

        private class VsaError : IVsaError
        {
            public VsaError(int severity, int line, string description)
            {
                Severity = severity;
                Line = line;
                Description = description;
            }

            public int Severity { get; private set; }
            public int Line { get; private set; }
            public string Description { get; private set; }
        }
    }
}
