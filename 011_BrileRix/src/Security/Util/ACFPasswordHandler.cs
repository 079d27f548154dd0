namespace BrileRix.Security.Util
{
	using System;
	using System.Xml;
	using Encryptor = BrileRix.Util.Security.Encryptor;

	/// <summary>
	/// Reads the password of a configuration (ACF) element from its password or encryptedPassword
	/// attribute. With an encryptor, a clear password wins and is written back encrypted in place
	/// of the clear one; otherwise the encrypted one is decrypted.
	/// </summary>
	public class ACFPasswordHandler
	{
		public const String PWD_ATTR = "password";
		public const String ENCPWD_ATTR = "encryptedPassword";

		private String Pwd;

		public ACFPasswordHandler(XmlElement elem, Encryptor encr)
		{
			String pwd = elem.GetAttribute(PWD_ATTR);
			String encpwd = elem.GetAttribute(ENCPWD_ATTR);
			if (!"".Equals(pwd))
			{
				Pwd = pwd;
				if (encr != null)
				{
					elem.RemoveAttribute(PWD_ATTR);
					elem.SetAttribute(ENCPWD_ATTR, encr.Encrypt(pwd));
				}
			}
			else if (!"".Equals(encpwd) && encr != null)
			{
				Pwd = encr.DecryptToString(encpwd);
			}
		}

		/// <summary>
		/// The clear password; null when the element gives none (or only an encrypted one and no
		/// encryptor).
		/// </summary>
		public virtual String GetPassword()
		{
			return Pwd;
		}
	}
}
