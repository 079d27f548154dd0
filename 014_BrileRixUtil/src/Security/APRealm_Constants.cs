/*
 * Holds the string names of two digest algorithms, SHA1 and MD5, as shared constants.
 */
using System;

using BrileRix;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Util.Security;

namespace BrileRix.Util.Security
{
    public abstract class APRealm_Constants
    {
        public const String DIGEST_ALG_SHA1 = "SHA1";
        public const String DIGEST_ALG_MD5 = "MD5";
    }
}
