namespace BrileRix.Protocol
{
    /// <summary>
    /// Credentials that identify a user.
    /// </summary>
    public interface UserCredentials
    {
    }
}
