/*
 * Defines the serializable exception the pool code uses to wrap another exception; Pool's purge
 * loops catch and ignore it.
 */
using System;

using BrileRix;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using BrileRix.Util;
using BrileRix.Util.Text;

namespace BrileRix.Util.Pool
{
    [Serializable]
    public class PoolException : ExceptionWithCause
    {
        /// <summary>
        /// Every instance carries the same fixed message, with the wrapped exception as its cause.
        /// </summary>
        public PoolException(System.Exception e)
            : base("pooling exception", e)
        {

        }
    }

}
