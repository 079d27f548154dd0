namespace BrileRix.Awpx.Utils
{
    /// <summary>
    /// Marks an exception that was already logged where it was raised, so it is not logged again.
    /// </summary>
    public interface AwpxLoggedException
    {
    }
}
