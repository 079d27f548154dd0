namespace BrileRix.Framework.Lang
{
    /// <summary>
    /// A task that a thread runs; ThreadSupport starts threads on Run.
    /// </summary>
    public interface IRunnable
    {
        void Run();
    }
}
