/*
 * Declares a read-only query shared by policies, rules, rule lists, targets and expressions.
 */
namespace BrileRix.Security.PRP.Util
{
    public interface CheckReader
    {
        bool IsReadOnly();
    }
}
