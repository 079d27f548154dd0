namespace BrileRix.Protocol
{
    /// <summary>
    /// Credentials holding a fixed user name and password.
    /// </summary>
    public class BasicUserPassword : UserPasswordCredentials
    {
        private string M_userName;
        private string M_password;

        public BasicUserPassword(string userName, string password)
        {
            M_userName = userName;
            M_password = password;
        }

        /// <summary>
        /// Copies the user name and password of other credentials.
        /// </summary>
        public BasicUserPassword(UserPasswordCredentials credentials)
            : this(credentials.GetUserName(), credentials.GetPassword())
        {
        }

        public virtual string GetUserName()
        {
            return M_userName;
        }

        public virtual string GetPassword()
        {
            return M_password;
        }
    }
}
