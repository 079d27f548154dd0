using System;
using System.Reflection;
using BrileRix.Awpx.Framework.View;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;

namespace BrileRix.Awpx.Tags
{
	
	/// <summary>
	/// Creates an object by class name once and stores it under the given id at the chosen scope.
	/// </summary>
	public class AwpxDefineObjectTag:AwpxBaseTag
	{
		private System.String _Id;
		private System.String _Classname;
		private System.String _Scope;
		
		public AwpxDefineObjectTag()
		{
			// Scope defaults to page when the tag sets none.
			_Scope = "page";
		}
		
		/// <summary> instance method Id get
		/// 
		/// </summary>
		/// <returns> method Id
		/// </returns>
		public virtual System.String GetId()
		{
			return _Id;
		}
		
		/// <summary> instance method Id set
		/// 
		/// </summary>
		/// <param name="value">method Id
		/// </param>
		public virtual void SetId(System.String value)
		{
			_Id = value;
		}
		
		/// <summary> instance method Classname get
		/// 
		/// </summary>
		/// <returns> method Classname
		/// </returns>
		public virtual System.String GetClassname()
		{
			return _Classname;
		}
		
		/// <summary> instance method Classname set
		/// 
		/// </summary>
		/// <param name="value">method Classname
		/// </param>
		public virtual void SetClassname(System.String value)
		{
			_Classname = value;
		}
		
		/// <summary> instance method Scope get
		/// 
		/// </summary>
		/// <returns> method Scope
		/// </returns>
		public virtual System.String GetScope()
		{
			return _Scope;
		}
		
		/// <summary> instance method Scope set
		/// 
		/// </summary>
		/// <param name="value">method Scope
		/// </param>
		public virtual void SetScope(System.String value)
		{
			_Scope = value;
		}
		
		public override void  Execute()
		{
			System.Object obj;
			
			// An object already found under this id in any scope is reused, so the class is never
			// instantiated twice for the same id.
			obj = PageContext.GetScopeObject(_Id);
			if (obj == null)
			{
				Type objClass;
				
				try
				{
					objClass = ReflectionSupport.ClassForName(_Classname);
					obj = JClassLoader.NewInstance(objClass);
				}
				catch (System.Reflection.ReflectionTypeLoadException ex)
				{
					// A failed type load is reported as a tag error naming the class.
					TagEngineException newEx = new TagEngineException("Class '" + BrileRix.Framework.Support.ToString(_Classname) + "' was not found");
					
					// A freshly created exception never equals the caught one, so the new one is
					// always thrown.
					if ((System.Object) newEx == (System.Object) ex)
					{
						throw;
					}
					else
					{
						throw newEx;
					}
				}
				catch (System.MemberAccessException ex)
				{
					// Access failures during construction are reported as a tag error naming the
					// class.
					TagEngineException newEx = new TagEngineException("IllegalAccessException instantiating " + "Class '" + BrileRix.Framework.Support.ToString(_Classname) + "'");
					
					if ((System.Object) newEx == (System.Object) ex)
					{
						throw;
					}
					else
					{
						throw newEx;
					}
				}
				catch (JInstantiationException ex)
				{
					// The instantiation failure is wrapped so its cause is kept.
					TagEngineException newEx = new TagEngineException(ex);
					
					if ((System.Object) newEx == (System.Object) ex)
					{
						throw;
					}
					else
					{
						throw newEx;
					}
				}
				
				
				// Scope names are compared case-sensitively; any other value creates the object
				// but stores it nowhere.
				if (_Scope.Equals("page"))
				{
					PageContext.SetPageObject(_Id, obj);
				}
				else if (_Scope.Equals("request"))
				{
					PageContext.SetRequestObject(_Id, obj);
				}
				else if (_Scope.Equals("session"))
				{
					PageContext.SetSessionObject(_Id, obj);
				}
				else if (_Scope.Equals("application"))
				{
					PageContext.SetApplicationObject(_Id, obj);
				}
			}
		}
	}
}
