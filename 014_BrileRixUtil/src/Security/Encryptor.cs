/*
 * Declares encryption to and from strings and bytes, first with no key argument and then with an
 * explicit password and scheme. Validate reports a problem as a returned
 * InvalidEncryptionException value.
 */
using System.Security.Cryptography;

namespace BrileRix.Util.Security
{
  public interface Encryptor
  {
    //#[//#]return clearBytes encoded as a base64 string.
    string          Encrypt( byte [] clearBytes );
    
    //#[//#]return cipher as decrypted bytes.
    byte []         Decrypt( string cipherText );


    string          Encrypt( string clearText );
    string          DecryptToString( string cipherText );
    InvalidEncryptionException         Validate( string cipherText );
    
    /// <summary>
    /// Encrypt takes both pwd and scheme, but the matching Decrypt takes only pwd, so no scheme is
    /// passed when decrypting.
    /// </summary>
    string          Encrypt( byte [] clearBytes, string pwd, string scheme );
    byte []         Decrypt( string cipherText, string pwd );


    string          Encrypt( string clearText, string pwd, string scheme );
    string          DecryptToString( string cipherText, string pwd );
    InvalidEncryptionException         Validate( string cipherText, string pwd );    
  }
}
