/*
 * Reports a failure to find, read or write an instrument value, using only a message.
 */
namespace BrileRix.Instruments
{
using System;

[Serializable()]
public class MethodCallException : Exception
{
    public
    MethodCallException(String message) : base(message)
    {
    }
}
}
