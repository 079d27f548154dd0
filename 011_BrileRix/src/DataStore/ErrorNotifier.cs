/*
 * Declares a callback reporting an error as a reason string plus exception.
 */
using System;
namespace BrileRix.DataStore
{
    public interface ErrorNotifier
    {
        void NotifyError(String reason, Exception e);
    }
}
