using System;
using System.Security.Cryptography;
using System.Text;

namespace BrileRix.Security.Util
{
    public partial class DigestHelper
    {
        public static string Digest(byte[] bytes)
        {
            byte[] bs = (bytes == null) ? new byte[]{} : bytes;
            try
            {
                SHA1 sha = new SHA1CryptoServiceProvider();
                byte[] hash = sha.ComputeHash(bs);
                return Convert.ToBase64String(hash);
            } catch (Exception gsae) {
                throw new System.Security.SecurityException(gsae.Message);
            }
        }

        public static string Digest(string text)
        {
            string txt = (text == null) ? "" : text;
            try
            {
                SHA1 sha = new SHA1CryptoServiceProvider();
                byte[] hash = sha.ComputeHash((new UTF8Encoding().GetBytes(txt))); 
                return Convert.ToBase64String(hash);
            }
            catch (Exception gsae)
            {
                throw new System.Security.SecurityException(gsae.Message);
            }   
        }

        public static string Digest(string[] textRay)
        {
            return Digest(textRay, "\0", true);
        }	
    }
}
