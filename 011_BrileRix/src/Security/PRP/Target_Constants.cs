/*
 * Shared constants: an all wildcard, a key separator, and power-of-two input, output and fault
 * codes.
 */
namespace BrileRix.Security.PRP {

		
	public abstract class Target_Constants {

		public const string ALL = "*";
		public const string KEY_SEPARATOR = "::";
	
		public const int INPUT  = 1;
		public const int OUTPUT = 2;
		public const int FAULT  = 4;
	}
}
