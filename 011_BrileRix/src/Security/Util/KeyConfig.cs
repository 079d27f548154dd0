/*
 * Holds a password and a unique id, set once at construction and exposed only through getters.
 */
namespace BrileRix.Security.Util
{
	public class KeyConfig
	{
		public KeyConfig(string password, string uId)
		{
			Password = password;
			UId = uId;
		}

		///////////////////////
		// AccessorsKeyConfig
		///////////////////////

		public virtual string GetPassword()
		{
			return Password;
		}

		public virtual string GetUniqueId()
		{
			return UId;
		}

		private string Password;
		private string UId;
	}
}
