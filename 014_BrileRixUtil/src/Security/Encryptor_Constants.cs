/*
 * Holds one shared string constant naming the encryption module.
 */
using System;

using BrileRix;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Util.Security;

namespace BrileRix.Util.Security
{
    public abstract class Encryptor_Constants
    {
        public const String ENCRYPTION_MODULE_NAME = "com.brilerix.Encryption";
    }
}
