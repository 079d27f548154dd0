/*
 * Marks the undefined value of one property of a script object. The object operations it overrides
 * (Get, Put, Delete, attributes, prototype, parent scope, ids and HasInstance) throw a
 * ScriptReferenceException naming the object's full path and the missing property, instead of
 * Undefined's generic error. GetClassName, Has, InstanceOf and GetDefaultValue are not overridden,
 * so they keep Undefined's behavior: Has and InstanceOf return false, and conversions to string,
 * number or boolean still work.
 */
namespace BrileRix.Ecmascript
{
	using Undefined	= Org.Mozilla.Javascript.Undefined;
    using SystemException = System.SystemException;
    using javascript = Org.Mozilla.Javascript;

	[System.Serializable]
	public class ScriptPropertyUndefined:Undefined
	{
		private ScriptObject So;
		private string UndefinedProperty;

		public ScriptPropertyUndefined(ScriptObject so, string undefinedProperty) : base()
		{
			this.So = so;
			this.UndefinedProperty = undefinedProperty;
		}

		public override object Get(string id, javascript.Scriptable start)
		{
			// Each override throws the exception that ReportError returns, so every failing access
			// carries the same object and property.
			throw ReportError();
		}

		public override object Get(int index, javascript.Scriptable start)
		{
			throw ReportError();
		}

		public override void  Put(string id, javascript.Scriptable start, object value)
		{
			throw ReportError();
		}

		public override void  Put(int index, javascript.Scriptable start, object value)
		{
			throw ReportError();
		}

		public override void  Delete(string id)
		{
			throw ReportError();
		}

		public override void  Delete(int index)
		{
			throw ReportError();
		}

		public override short GetAttributes(string id, javascript.Scriptable start)
		{
			throw ReportError();
		}

		public override short GetAttributes(int index, javascript.Scriptable start)
		{
			throw ReportError();
		}

		public override void  SetAttributes(string id, javascript.Scriptable start, short attributes)
		{
			throw ReportError();
		}

		public override void  SetAttributes(int index, javascript.Scriptable start, short attributes)
		{
			throw ReportError();
		}

		public override javascript.Scriptable GetPrototype()
		{
			throw ReportError();
		}

		public override void  SetPrototype(javascript.Scriptable prototype)
		{
			throw ReportError();
		}

		public override javascript.Scriptable GetParentScope()
		{
			throw ReportError();
		}

		public override void  SetParentScope(javascript.Scriptable p)
		{
			throw ReportError();
		}

		public override object[] GetIds()
		{
			throw ReportError();
		}

		public override bool HasInstance(javascript.Scriptable value)
		{
			throw ReportError();
		}

		/// <summary>
		/// The key "msg.undefined" becomes only the base message. ScriptReferenceException
		/// overrides Message with ToString, so what readers see is the full path and property text.
		/// </summary>
		private SystemException ReportError()
		{
			return new ScriptReferenceException("msg.undefined", this.So, this.UndefinedProperty);
		}
	}
}
