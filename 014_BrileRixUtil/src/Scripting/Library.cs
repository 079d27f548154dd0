namespace BrileRix.Util.Scripting
{
    /// <summary>
    /// Marks an object that scripts can be run against.
    /// </summary>
    public interface Library
    {
    }
}
