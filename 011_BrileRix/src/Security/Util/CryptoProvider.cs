/*
 * Byte-level helpers for random bytes and two reversible encodings. The RX64 pair stores a
 * length-prefixed SHA-1 digest in front of the clear bytes and checks it again on the way back.
 * The PBE pair uses DES in CBC mode with PKCS7 padding. Its key and IV come from the password and
 * salt through PasswordDeriveBytes with MD5, so decryption needs the same password and salt as
 * encryption.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using BrileRix.Framework;
using BrileRix.Util.Security;

namespace BrileRix.Security.Util
{
    public class CryptoProvider
    {
        /// <summary>
        /// A single generator is shared by every call.
        /// </summary>
        private static System.Security.Cryptography.RNGCryptoServiceProvider rand 
             = new System.Security.Cryptography.RNGCryptoServiceProvider();
        /// <summary>
        /// This is the iteration count for PasswordDeriveBytes; both PBE methods use it, so both
        /// derive the same key and IV.
        /// </summary>
        private const int Count = 20;
        public static void NextRandomBytes(byte[] sb)
        {
            // The whole array is filled, whatever its length.
            byte[] bytes = new byte[sb.Length];
            rand.GetBytes(bytes);
            Array.Copy(bytes, 0, sb, 0, bytes.Length);
        }
        public static byte[] EncryptRX64(ByteBuffer clearBuffer, byte[] salt, String pwd)
        { 
            byte[] clearBytes = clearBuffer.GetBytes();
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding(); 
            // The digest is the Base64 text of a 20-byte SHA-1 hash, so md is 28 bytes and the
            // prefix byte is 28.
            byte[] md= encoding.GetBytes(DigestHelper.Digest(clearBytes));
            byte mdl = (byte) md.Length;
            // The layout is the length byte, then the digest, then the clear bytes; 5 clear bytes
            // give 1 + 28 + 5 = 34 bytes.
            ByteBuffer mergeBuffer = new ByteBuffer(1 + md.Length + clearBytes.Length);
            mergeBuffer.Append(mdl).Append(md).Append(clearBytes);
            return mergeBuffer.GetBytes();
        }

        public static byte[] DecryptRX64(ByteBuffer cipherBuffer, byte[] salt, String pwd)
        {
            // The first byte gives the digest length, so the clear bytes start at mdl + 1; with a
            // 28-byte digest they start at 29.
            byte mdl = cipherBuffer.GetByte(0);
            int mdEnd = mdl + 1;
            byte[] mdBytes = cipherBuffer.GetBytes(1,mdEnd);
            string md = new string(Support.CharArray(mdBytes));
            byte[] clearBytes = cipherBuffer.GetBytes(mdEnd);
            string digest = DigestHelper.Digest(clearBytes);
            // Any change to the digest or the clear bytes makes the recomputed digest differ, and
            // the data is rejected.
            if (!digest.Equals(md))
            {
                throw new InvalidEncryptionException("msg digest no match");
            }
		 	return clearBytes;
        }

        public static Byte[] EncryptPBEMD5DES(ByteBuffer clearBuffer, Byte[] salt, String pwd)
        {
            // 8 bytes for DES key and 8 bytes for DES IV.
            byte[] key = new byte[8];
            byte[] iv = new byte[8];
            PasswordDeriveBytes pb = new PasswordDeriveBytes(
                pwd, salt, "MD5", Count);
            SymmetricAlgorithm rdg = new DESCryptoServiceProvider();
            rdg.Padding = PaddingMode.PKCS7;
            rdg.Mode = CipherMode.CBC;
            // One 16-byte derivation supplies both values: bytes 0 to 7 are the key and bytes 8 to
            // 15 are the IV.
            byte[] bytes = pb.GetBytes(16);
            Array.Copy(bytes, 0, key, 0, 8);
            Array.Copy(bytes, 8, iv, 0, 8);
            rdg.Key = key;
            rdg.IV = iv;
            
            MemoryStream ms = new MemoryStream();
            // PKCS7 pads the output to whole 8-byte blocks; 13 clear bytes give 16, and 16 clear
            // bytes give 24.
            CryptoStream cs = new CryptoStream(ms, rdg.CreateEncryptor(), CryptoStreamMode.Write);
            byte[] buffer = clearBuffer.GetBytes();
            cs.Write(buffer, 0, buffer.Length);
            // Closing the stream writes the final padded block, so it must come before ms.ToArray.
            cs.Close();
            byte[] data = ms.ToArray();
            ms.Close();
            return data;
        }

        public static byte[] DecryptPBEMD5DES(
            ByteBuffer cipherBuffer, byte[] salt, string pwd)
        {
            // 8 bytes for DES key and 8 bytes for DES IV.
            byte[] key = new byte[8];
            byte[] iv = new byte[8];
            // The derivation repeats the encrypting side exactly, so the key and IV match only
            // when the password and salt match.
            PasswordDeriveBytes pb = new PasswordDeriveBytes(
                pwd, salt, "MD5", Count);
            var rdg = new DESCryptoServiceProvider();
            rdg.Padding = PaddingMode.PKCS7;
            rdg.Mode = CipherMode.CBC;
            byte[] b = pb.GetBytes(16);
            System.Array.Copy(b, 0, key, 0, 8);
            System.Array.Copy(b, 8, iv, 0, 8);

            MemoryStream ms = new MemoryStream();
            // The key and IV go straight to CreateDecryptor here, instead of being set on the
            // algorithm object.
            CryptoStream cs = new CryptoStream(ms, rdg.CreateDecryptor(key, iv),
                CryptoStreamMode.Write);
            byte[] buf = cipherBuffer.GetBytes();
            cs.Write(buf, 0, buf.Length);
            cs.Close();
            byte[] data = ms.ToArray();
            ms.Close();
            return data;
        }

        private static Byte[] PbeTransform(int mode,ByteBuffer inbuf, Byte[] salt, string pwd)
        {
            return null;
        }
    }
}
