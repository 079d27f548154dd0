/*
 * Published to scripts as the global SE by ScriptContext.Enter, giving them trace logging through
 * the owning context's logger, a platform check, pretty-printed XML dumps, and XML creation from
 * source text. It only reads the context's logger through its back-reference.
 */
using System;

namespace BrileRix.Ecmascript{
	using DocumentInstance	= BrileRix.Xmlaccess.DocumentInstance;
	using DocumentInstanceFactory = BrileRix.Xmlaccess.DocumentInstanceFactory;
	using DocumentPrettyPrinter	= BrileRix.Xmlaccess.Xml.DocumentPrettyPrinter;
	using Undefined			= Org.Mozilla.Javascript.Undefined;

	public class ScriptEnvironment
	{
		private readonly ScriptContext Sc;
		public ScriptEnvironment(ScriptContext sc)
		{
			this.Sc = sc;
		}
		
		public virtual void Trace(String msg)
		{
			// Each message is logged at info level with a "SCRIPT: " prefix so script output
			// stands apart.
			this.Sc.Lgr.Info("SCRIPT: " + msg);
		}
		public virtual bool IsDotNet()
		{
			return BrileRix.Util.ObjectUtil.IsDotNet();
		}
		private void DumpElement(System.Xml.XmlElement element)
		{
			DocumentPrettyPrinter pp = new DocumentPrettyPrinter(element);
			this.Sc.Lgr.Info(pp.ToString());
		}
		private void DumpDocument(DocumentInstance di)
		{
			DumpElement(di.GetDOM().DocumentElement);
		}
		public virtual void DumpXML(XML x)
		{
			// An XML value with no document instance logs nothing.
			if(x.Di != null)
			{
				DumpElement(x.Di.GetDOM().DocumentElement);
			}
		}
		public virtual Object CreateXML(String source)
		{
			// Parse failures become XMLParseException and I/O failures become ScriptException; on
			// success the built XML replaces the undefined value.
			Object result = Undefined.Instance;
            try
            {
                var ins = DocumentInstanceFactory.Create(source, false);
			    result = XML.Build(ins);
            }
            catch(System.Xml.XmlException e)
            {
                throw new XMLParseException(e.Message);
            }
			catch(System.IO.IOException e)
			{
				throw new ScriptException(e.Message);
			}
			return result;
		}
	}
}
