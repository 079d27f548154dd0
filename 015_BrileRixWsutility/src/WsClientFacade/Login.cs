/*
 * Login adds no members; its two constructors hand credentials straight to BasicUserPassword.
 */
using BrileRix.Protocol;
namespace BrileRix.Wsutility.WsClientFacade {

    public class Login : BasicUserPassword {

        public Login (string username, string password): base(username, password) {}

        public Login (UserPasswordCredentials usrPwd): base(usrPwd) {}

	}//Login
}//namespace 
