/*
 * Names a script object and a property it lacks. Message is redirected to ToString, so the shown
 * text reads like "ScriptReferenceException: doc.b has no property 'x'". So must be non-null,
 * because ToString calls GetFullName on it.
 */
namespace BrileRix.Ecmascript
{
	
	[System.Serializable]
	public class ScriptReferenceException:System.SystemException
	{
        public override string Message => ToString();

		private ScriptObject So;
		private string UndefinedProperty;

		public ScriptReferenceException(string msg, ScriptObject so, string undefinedProperty):base(msg)
		{
			this.So = so;
			this.UndefinedProperty = undefinedProperty;
		}

		public override string ToString()
		{
			return "ScriptReferenceException: " + this.So.GetFullName() + " has no property '" + this.UndefinedProperty + "'";
		}

		public virtual ScriptObject GetScriptObject()
		{
			return this.So;
		}

		public virtual string GetUndefinedProperty()
		{
			return this.UndefinedProperty;
		}
	}
}
