using BrileRix.Framework.Util;

namespace BrileRix.Util.Security {
  /// <summary>
  /// Realm of users, passwords and roles for authentication checks.
  /// </summary>
  public interface APRealm {
    //#[//#]The name of the Realm
    string	    GetName();

    //#[//#]returns set of Strings (this user's users with this role)
    IJSet	    GetUsers();

    //#[//#]returns true if the given username is in iPlanet Realm, false otherwise
    bool	    DoesUserExist( string usr );
      
    //#[//#]returns this Realm's copy
    string	    GetPassword( string usr );
      
    //#[//#]returns true if user and passwd matches this Realm; false otherwise
    //#[//#]clearPwd is the cleartext password mentioned above
    bool	    CheckPwd( string usr, string clearPwd, System.Text.StringBuilder errMsg );

    //#[//#]returns true if user and passwd matches this Realm; false otherwise
    //#[//#]digestedPwd is the encrypted password ( digest alg applied then prefix/suffix)
    //#[//#]that we get from the request.
    bool	    CheckPwd( string usr, string digestedPwd, string digestAlg, byte [] prefixBytes, byte [] suffixBytes, System.Text.StringBuilder errMsg);

    //#[//#]returns set of Strings (the roles this user belongs to).
    //#[//#]If the user has no roles, an empty set will be returned
    IJSet	    GetRoles( string usr );

    //#[//#]returns set of Strings (all the roles in a given Realm).
    //#[//#]If the realm has no roles, an empty set will be returned
    IJSet	    GetRoles();

    //#[//#]returns true if the user is a member of the role, false otherwise
    bool	    IsUserInRole( string usr, string role ); 
  }
}
