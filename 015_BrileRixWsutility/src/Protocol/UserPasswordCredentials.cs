namespace BrileRix.Protocol
{
    /// <summary>
    /// A user name and password used to authenticate a request.
    /// </summary>
    public interface UserPasswordCredentials : UserCredentials
    {
        string GetUserName();

        string GetPassword();
    }
}
