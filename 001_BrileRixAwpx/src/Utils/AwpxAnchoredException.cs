/*
 * Declares a single GetAnchor method returning a String.
 */
using System;

namespace BrileRix.Awpx.Utils
{
    public interface AwpxAnchoredException
    {
        String GetAnchor();   
    }
}
