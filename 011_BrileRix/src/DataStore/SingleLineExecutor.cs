/*
 * Declares a single call that executes one string value.
 */
using System;
namespace BrileRix.DataStore
{
    public interface SingleLineExecutor
    {
        void Execute(String value);
    }
}
