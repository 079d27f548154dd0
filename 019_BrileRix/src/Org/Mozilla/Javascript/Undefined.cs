/*
 * Implements the JavaScript undefined value as a Scriptable with a shared Instance made by the
 * static constructor. Has and InstanceOf return false. Reading, writing, deleting, attributes,
 * prototype, parent scope, ids and HasInstance throw the runtime error built by
 * Context.ReportRuntimeError0 under "msg.undefined". GetDefaultValue converts by type hint.
 * Members are virtual so subclasses such as ScriptPropertyUndefined can raise their own error. The
 * constructor is public, so other instances can exist and will not be reference-equal to Instance.
 */
using System;

namespace Org.Mozilla.Javascript {

	/// <summary>This class implements the JavaScript Undefined value.</summary>
	/// <remarks>This class implements the JavaScript Undefined value.</remarks>
	[Serializable]
	public class Undefined : Scriptable {

		public static readonly Scriptable Instance;
        static Undefined() => Instance = new Undefined();

		public virtual string GetClassName() {
			return "undefined";
		}

		public virtual bool Has(string id, Scriptable start) {
			return false;
		}

		public virtual bool Has(int index, Scriptable start) {
			return false;
		}

		public virtual object Get(string id, Scriptable start) {
			throw ReportError();
		}

		public virtual object Get(int index, Scriptable start) {
			throw ReportError();
		}

		public virtual void Put(string id, Scriptable start, object value) {
			throw ReportError();
		}

		public virtual void Put(int index, Scriptable start, object value) {
			throw ReportError();
		}

		public virtual void Delete(string id) {
			throw ReportError();
		}

		public virtual void Delete(int index) {
			throw ReportError();
		}

		public virtual short GetAttributes(string id, Scriptable start) {
			throw ReportError();
		}

		public virtual short GetAttributes(int index, Scriptable start) {
			throw ReportError();
		}

		public virtual void SetAttributes(string id, Scriptable start, short attributes) {
			throw ReportError();
		}

		public virtual void SetAttributes(int index, Scriptable start, short attributes) {
			throw ReportError();
		}

		public virtual Scriptable GetPrototype() {
			throw ReportError();
		}

		public virtual void SetPrototype(Scriptable prototype) {
			throw ReportError();
		}

		public virtual Scriptable GetParentScope() {
			throw ReportError();
		}

		public virtual void SetParentScope(Scriptable parent) {
			throw ReportError();
		}

		public virtual object[] GetIds() {
			throw ReportError();
		}

		public virtual object GetDefaultValue(Type cl) {
			// Picks a value by hint: string gives "undefined", number gives the NaN object,
			// boolean gives FALSE, and any other hint, including null, gives this object.
			if (cl == ScriptRuntime.StringClass) {
				return "undefined";
			} else {
                if (cl == ScriptRuntime.NumberClass) {
					return ScriptRuntime.NaNobj;
				} else {
                    if (cl == ScriptRuntime.BooleanClass) {
						return BrileRix.Framework.Lang.JBoolean.FALSE;
					} else {
						return this;
					}
				}
			}
		}

		public virtual bool HasInstance(Scriptable value) {
			throw ReportError();
		}

		public virtual bool InstanceOf(Scriptable prototype) {
			return false;
		}

		/// <summary>
		/// Returns the error rather than throwing it, so callers write throw ReportError() and the
		/// compiler knows those methods never return normally.
		/// </summary>
		private SystemException ReportError() {
			return Context.ReportRuntimeError0("msg.undefined");
		}

		public Undefined() {
		}

		/// <summary>
		/// Returns the shared Instance, so a deserializer that calls this gets the single value
		/// back rather than a copy.
		/// </summary>
		public virtual object ReadResolve() {
			return Instance;
		}
	}
}
