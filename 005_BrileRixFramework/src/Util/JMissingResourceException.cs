/*
 * An exception for a resource lookup that failed. It can carry the name of the class and the key
 * that were involved.
 */
using System;

namespace BrileRix.Framework.Util
{
	public class JMissingResourceException : System.SystemException
	{
		private string className;
		private string key;
		
		/// <summary>
		/// This constructor leaves className and key null.
		/// </summary>
		public JMissingResourceException(string msg, System.Exception inner) : base(msg, inner)
		{
		}
		
		public JMissingResourceException(string msg, string className, string key) : this(msg, null, className, key)
		{
		}
		
		public JMissingResourceException(string msg, System.Exception inner, string className, string key) : base(msg, inner)
		{
			this.className = className;
			this.key = key;
		}
		
		public virtual string getClassName()
		{
			return className;
		}
		
		public virtual string getKey()
		{
			return key;
		}
	}
}
