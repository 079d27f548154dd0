/*
 * Holds the binding-level side of one WSDL operation: its name, its phase extensions and the
 * abstract Operation they bind. A constructor given an Operation creates one phase extension per
 * phase straight away. Otherwise Read takes the name and ReadPhases the phase extensions from XML,
 * and SetOperation pairs those with the operation's phases. Subclasses decide what a phase
 * extension is through the NewPhaseExt methods, and SetOverload derives a name that tells
 * overloaded operations apart.
 */
using System;
using System.Xml;
using BrileRix.DOM;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Wsutility;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Utils;

namespace BrileRix.Wsutility.Wsdl
{
	public abstract class OperationExtension {

		protected internal BindingExtension OwningBindingExt;
		protected internal string Name;
		/// <summary>
		/// Set only by SetOverload; GetOverloadName uses the operation's own name instead whenever
		/// Op is set.
		/// </summary>
		protected internal string OverloadName;
		protected internal Operation Op;
		/// <summary>
		/// Created by _AP_Init, which both constructors call before anything is added.
		/// </summary>
		protected internal JArrayList Phases; // PhaseExtension

		/// <summary>
		/// Leaves Op null until SetOperation attaches one.
		/// </summary>
		protected internal OperationExtension(BindingExtension owningBindingExt) {
			_AP_Init();
			OwningBindingExt = owningBindingExt;
		}

		// used by factory to create
		protected internal OperationExtension(BindingExtension owningBindingExt, Operation op) {
			_AP_Init();
			OwningBindingExt = owningBindingExt;
			Op = op;

			// init new
			IJIterator it = op.GetPhases().Iterator();
			while (it.HasNext()) {
				Phase p = (Phase)it.Next();
				PhaseExtension pe = NewPhaseExt(p);
				Phases.Add(pe);
			}
		}

		protected internal abstract PhaseExtension NewPhaseExt(Phase p);

		protected internal abstract PhaseExtension NewPhaseExt(WSDLReader reader, System.Xml.XmlElement elm);

		public virtual Operation GetOperation() {
			return Op;
		}

		public virtual bool IsOneWay() {
			return Op.getType() == Operation.Type.ONE_WAY;
		}

		/// <summary>
		/// Each phase of op goes to the first listed extension whose MatchPhase accepts it, and
		/// that extension gets SetPhase; a phase that none accepts gets a new extension appended.
		/// Extensions still without a phase are then reported as unknown-phase-soap and are kept in
		/// the list.
		/// </summary>
		internal virtual void SetOperation(WSDLReader reader, Operation op) {
			Op = op;
			IJIterator it = op.GetPhases().Iterator();
			while (it.HasNext()) {
				Phase p = (Phase)it.Next();
				PhaseExtension pe = null;
				for (int index = 0; index < Phases.Size(); index++) {
					PhaseExtension pext = (PhaseExtension)((BaseList)Phases).Get(index);
					if (pext.MatchPhase(p)) {
						pe = pext;
						break;
					}
				}

				if (pe == null) {
					// new add to extension list
					pe = NewPhaseExt(p);
					Phases.Add(pe);
				}
				else {
					pe.SetPhase(reader, p);
				}
			}

			// finish with error reporting
			it = Phases.Iterator();
			while (it.HasNext()) {
				PhaseExtension pe = (PhaseExtension)it.Next();
				if (pe.GetPhase() == null) {
					reader.ReportErrorWithID(ErrorList.ERROR, null, null, "unknown-phase-soap", pe.GetPhaseDescription(), Name, GetBinding().GetName(), GetBinding().GetPortType().GetName());
				}
			}
		}

		/// <summary>
		/// A missing name is reported as req-attr-missing and Name stays null.
		/// </summary>
		protected internal virtual void Read(WSDLReader reader, XmlElement elm) {
			Name = XMLUtil.GetTextAttr(elm, "name");
			if (Name == null) {
				reader.ReportErrorWithID(ErrorList.ERROR, elm, null, "req-attr-missing", "name", "operation");
			}
		}

		/// <summary>
		/// Only direct children in the WSDL namespace whose local name is a phase name become
		/// extensions, in document order; all other nodes are skipped.
		/// </summary>
		protected internal virtual void ReadPhases(WSDLReader reader, XmlElement elm) {
			XmlNode node = elm.FirstChild;
			while (node != null) {
				string ns = NodeSupport.GetNamespaceURI(node);
				if (ns != null && ns.Equals("http://schemas.xmlsoap.org/wsdl/")) {
					// only match these phases
					if (Phase.IsPhaseName(node.LocalName)) {
						Phase.Type type = Phase.Type.Create(node.LocalName);
						PhaseExtension pe = NewPhaseExt(reader, (XmlElement)node);
						Phases.Add(pe);
					}
				}

				node = node.NextSibling;
			}
		}

		internal virtual string GetOverloadName() {
			if (Op != null) {
				// safest to return just the name, if Op is available
				return Op.GetName();
			}
			else if (OverloadName != null) {
				return OverloadName;
			}
			else {
				return Name;  // only in error case
			}
		}

		internal virtual string GetBaseName() {
			return Name;
		}

		/// <summary>
		/// Scans the phases until it has seen both an input and an output; an input found after an
		/// output sets ambigReq, which changes the generated names. Named phases keep their names,
		/// so an input In with an output Out gives Op(In,Out), and a lone output Out gives
		/// Op(,Out).
		/// </summary>
		internal virtual void SetOverload() {
			string reqName = null;
			string resName = null;
			bool ambigReq = false;
			bool isReq = false;
			bool isRes = false;
			for (int i = 0; i < Phases.Size(); i++) {
				PhaseExtension pe = (PhaseExtension)((BaseList)Phases).Get(i);
				if (pe.Type == Phase.Type.INPUT) {
					isReq = true;
					if (isRes) {
						ambigReq = true;
					}

					reqName = pe.Name;
				}
				else if (pe.Type == Phase.Type.OUTPUT) {
					isRes = true;
					resName = pe.Name;
				}

				// Phases after the first input and output pair have no effect on the name.
				if (isReq && isRes) {
					break;
				}
			}

			if (reqName == null && isReq) {
				// make a Request variant
				if (isRes) {
					// As on the port type: an operation "Op" with unnamed phases gives
					// "Op(OpRequest,OpResponse)" in input-first order and
					// "Op(OpResponse,OpSolicit)" when output comes first.
					if (ambigReq) {
						reqName = Support.ToString(Name) + "Response";
					}
					else {
						reqName = Support.ToString(Name) + "Request";
					}
				}
				else {
					// With only an input or only an output, that phase takes the bare name, e.g.
					// "Op(Op)".
					reqName = Name;
				}
			}

			if (resName == null && isRes) {
				// make Response/Solicit variants
				if (isReq) {
					if (ambigReq) {
						resName = Support.ToString(Name) + "Solicit";
					}
					else {
						resName = Support.ToString(Name) + "Response";
					}
				}
				else {
					resName = Name;
				}
			}

			OverloadName = Support.ToString(Name) + "(" + Support.ToString(reqName != null ? reqName : "") + (resName != null ? "," : "") + Support.ToString(resName != null ? resName : "") + ")";
		}

		public virtual Binding GetBinding() {
			return OwningBindingExt.GetBinding();
		}

		public virtual BindingExtension GetBindingExtension() {
			return OwningBindingExt;
		}

		public virtual IJCollection GetPhases() {
			return Phases;
		}

		/// <summary>
		/// Returns the base location unchanged; it is virtual, so a subclass can change it per
		/// operation.
		/// </summary>
		public virtual string ModifyLocation(string baseLocation) {
			return baseLocation;
		}
		private void _AP_Init() {
			Phases = new JArrayList();
		}
	}
}
