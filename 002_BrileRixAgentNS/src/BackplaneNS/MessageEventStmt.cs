/*
 * Builds, for one message-event owner, the set of MessageEventOperation objects keyed by operation
 * name. Built from XML, it reads each operation element under operationEvents and holds back "*"
 * operations as patterns. It also drops duplicate names and, for non-template owners, names absent
 * from the owner's WSDL operations, and it can add empty entries for the remaining WSDL
 * operations. Built from a template, it creates one entry per WSDL operation of the owner and
 * copies in the template's matching actions. The patterns are then appended to each entry, except
 * when the owner is itself a template read from XML.
 */
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using System.Xml;

namespace BrileRix.AgentNS.BackplaneNS
{
	/// <summary>
	/// The class represents an event that is monitored by the Agent: <code> onIn(inputAction) 
	/// </code> .
	/// </summary>
	internal class MessageEventStmt
	{
		private static readonly string CLASS_NAME = "com.brilerix.agent.backplane" + ".MessageEventStmt";
		private static readonly TextManager M_txtMgr = Package.Errors;
		private static Logger M_logger = Logger.GetLogger(CLASS_NAME);
		private static Logger M_patternLogger = Operation.PatternLogger;
		private MessageEventObject M_owner;
		private JHashMap M_operations;
		/// <summary>
		/// Operations named * in configuration order; it stays null until the first one is read,
		/// and ApplyPatternOpsTo treats null as having no patterns.
		/// </summary>
		private JArrayList M_patternOps;
		private string M_owningNS;
		private bool M_isFromTemplate;

		/// <summary>
		/// For a template owner the patterns are only kept here, and the template constructor takes
		/// them from the template's statement.
		/// </summary>
		internal MessageEventStmt(WebServiceConfigurator wsConfig, MessageEventObject owner, AgentConfig newConf, XmlNode configDoc)
		{
			_AP_Init();
			M_owningNS = newConf.GetCurrentNS();
			M_owner = owner;
			M_isFromTemplate = owner.IsTemplate();
			Configure(newConf, configDoc);
			if (!M_isFromTemplate)
			{
				ApplyPatternOps(newConf);
			}
		}

		/// <summary>
		/// Entries come from the owner's WSDL operations, not from the template's map, so template
		/// operations that the owner's interface lacks are dropped. A template with no statement
		/// leaves the map empty and applies no patterns.
		/// </summary>
		internal MessageEventStmt(AgentConfig conf, MessageEventObject owner, TemplateConfiguration tmpl)
		{
			_AP_Init();
			M_owningNS = tmpl.GetName().GetNamespace();
			M_owner = owner;
			M_isFromTemplate = true;

			MessageEventStmt tmplMES = tmpl.GetMessageEventStmt();
			if (tmplMES == null)
			{
				return;
			}

			// Create a default op for each one defined in the owners interface
			IJMap wsOps = M_owner.GetNameToOpMap();
			IJIterator itr = wsOps.Values().Iterator();
			while (itr.HasNext())
			{
				OperationExtension opExt = (OperationExtension) itr.Next();
				MessageEventOperation op = new MessageEventOperation(conf, opExt.GetOperation().GetName(), this);
				M_operations.Put(op.GetACFName(), op);
				// Only a template operation with the same name contributes. Patterns are applied
				// afterwards, so in each phase list the pattern actions follow the named
				// operation's actions.
				MessageEventOperation tmplOp = (MessageEventOperation) tmplMES.M_operations.Get(op.GetACFName());
				if (tmplOp != null)
				{
					tmplOp.ApplyTo(conf, op);
				}
			}
			// This assigns a reference, so the pattern list is shared with the template's
			// statement.
			M_patternOps = tmplMES.M_patternOps;
			ApplyPatternOps(conf);
		}

		public virtual IJMap GetOperationMap()
		{
			return M_operations;
		}

		public virtual string GetOwningNS()
		{
			return M_owningNS;
		}

		public virtual bool IsFromTemplate()
		{
			return M_isFromTemplate;
		}

		protected internal virtual void Configure(AgentConfig newConf, XmlNode rootNode)
		{
			// A wrong root element is reported and leaves the operation map empty.
			if (!Namespace.IsNodeNamed(rootNode, "http://namespace.brilerix.com/amf", "operationEvents"))
			{
				newConf.ReportError(AgentConfig_Constants.ERROR, rootNode, null, M_txtMgr,
					"unexpected-node-err", new object[] { rootNode.Name, "ap:" + "operationEvents" });
				return;
			}
			JHashSet dups = new JHashSet();
			IJMap opMap = M_owner.GetNameToOpMap();
			XmlNode current = rootNode.FirstChild;
			while (current != null)
			{
				if (Namespace.IsNodeNamed(current, "http://namespace.brilerix.com/amf", "operation"))
				{
					MessageEventOperation m = new MessageEventOperation(newConf, current, this);
					// Patterns bypass the duplicate and WSDL checks, so several * operations can
					// coexist and all of them apply.
					if (m.IsPattern())
					{
						if (M_patternOps == null)
						{
							M_patternOps = new JArrayList();
						}
						M_patternOps.Add(m);
						current = current.NextSibling;
						continue;
					}
					// A repeated name is an error; otherwise a name missing from the WSDL is a
					// warning for non-template owners. Either way the operation is dropped, and
					// only accepted names enter dups.
					if (dups.Contains(m.GetACFName()))
					{
						newConf.ReportError(AgentConfig_Constants.ERROR, current, null, M_txtMgr,
							"duplicate-op", new object[] { m.GetACFName(), M_owningNS });
					}
					else if (!M_owner.IsTemplate() && opMap.Get(m.GetACFName()) == null)
					{
						newConf.ReportError(AgentConfig_Constants.WARNING, current, null, M_txtMgr,
							"op-not-wsdl", new object[] { m.GetACFName(), M_owningNS });
					}
					else
					{
						M_operations.Put(m.GetACFName(), m);
						M_owner.CheckOperation(newConf, m, current);
						dups.Add(m.GetACFName());
					}
				}
				current = current.NextSibling;
			}
			// WSDL operations the configuration did not name get empty entries, so pattern
			// application later reaches them as well.
			if (M_owner.ApplyPatternsToUnnamedOps())
			{
				IJIterator itr = opMap.KeySet().Iterator();
				while (itr.HasNext())
				{
					string name = (string) itr.Next();
					if (dups.Contains(name))
					{
						continue;
					}
					OperationExtension opExt = (OperationExtension) opMap.Get(name);
					MessageEventOperation m = new MessageEventOperation(newConf,
								    ((NamedWSDLElement) opExt.GetOperation()).GetName(), this);
					M_operations.Put(m.GetACFName(), m);
				}
			}
		}

		protected internal virtual void ApplyPatternOps(AgentConfig conf)
		{
			M_patternLogger.Log(Level.FINEST, "Applying internal pattern ops to {0} in {1}",
				new object[] { M_owner.GetName(), M_owningNS });
			// Runs over every entry in the map, including the empty ones added for unnamed WSDL
			// operations.
			IJIterator itr = GetOperationMap().Values().Iterator();
			while (itr.HasNext())
			{
				MessageEventOperation o = (MessageEventOperation) itr.Next();
				ApplyPatternOpsTo(conf, o);
			}
		}

		/// <summary>
		/// Patterns are tried in configuration order and applied whenever Matches holds, which for
		/// a * pattern is every time.
		/// </summary>
		internal virtual void ApplyPatternOpsTo(AgentConfig conf, MessageEventOperation op)
		{
			if (M_patternOps != null)
			{
				M_patternLogger.Log(Level.FINE, "Applying pattern ops from web service {0} to {1}",
					new object[] { M_owningNS, op.GetFullACFName() });
				for (int i = 0; i < M_patternOps.Size(); i++)
				{
					MessageEventOperation pattern = (MessageEventOperation) M_patternOps.Get(i);
					if (pattern.Matches(op))
					{
						pattern.ApplyTo(conf, op);
					}
				}
			}
		}

		/// <summary>
		/// Returns null when the owner's WSDL has no operation of that name.
		/// </summary>
		internal virtual OperationExtension GetWSDLOpExt(string name)
		{
			return (OperationExtension) M_owner.GetNameToOpMap().Get(name);
		}

		private void _AP_Init() {
			M_operations = new JHashMap();
		}
	}
}
