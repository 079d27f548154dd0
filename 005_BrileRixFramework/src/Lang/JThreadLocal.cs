using System;
using System.Threading;

namespace BrileRix.Framework.Lang
{
    /// <summary>
    /// Holds one value for each thread; a thread that has set nothing gets null.
    /// </summary>
    public class JThreadLocal
    {
        private readonly ThreadLocal<object> values = new ThreadLocal<object>();

        public virtual object Get()
        {
            return values.Value;
        }

        public virtual void Set(object value)
        {
            values.Value = value;
        }
    }
}
