/*
 * Holds one static default Encryptor that callers register and later fetch.
 */
using BrileRix;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Util.Security;

namespace BrileRix.Util.Security
{
    public sealed class EncryptorFactory
    {
        /// <summary>
        /// Stays null until a registration, so earlier lookups return null; each later registration
        /// replaces it.
        /// </summary>
        private static Encryptor DefaultEncryptor = null;

        public static void RegisterDefaultEncryptor(Encryptor enc)
        {
            DefaultEncryptor = enc;
        }

        public static Encryptor GetDefaultEncryptor()
        {
            return DefaultEncryptor;
        }

    }
}
