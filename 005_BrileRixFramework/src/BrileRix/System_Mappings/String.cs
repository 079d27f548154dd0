using System;

namespace BrileRix.System_Mappings
{
	/// <summary>
	/// Java-style string methods mapped onto System.String.
	/// </summary>
	public class String
	{
		public static string substring(string arg0, int arg1)
		{
			try
			{ 
				// arg1 equal to the length gives an empty string; larger or negative values raise
				// IndexOutOfRangeException.
				return arg0.Substring(arg1);				
			}
			catch(ArgumentOutOfRangeException e)
			{
				throw new IndexOutOfRangeException(e.Message, e.InnerException);
			}
		}
	}
}
