/*
 * Holds one parsed destination step: optional namespace and prefix, element name, and a Position
 * that defaults to 1.
 */
namespace BrileRix.Xmlaccess.Xpdc
{
	using System;

	public class Step
	{
		public String 		Namespace;
		public String 		Prefix;
		public String 		Name;
		public int 		Position;

		public Step() 
			
		{
			_AP_Init();
		}	

		private void _AP_Init()
		{
Namespace = null;
			Prefix		= null;
			Name		= null;
			Position	= 1;
		}
	}
}
