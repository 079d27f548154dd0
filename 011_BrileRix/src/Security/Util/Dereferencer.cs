/*
 * Declares a lookup from a QName to an object of unspecified type.
 */
using System;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Security.Util {
    public interface Dereferencer {
        Object          FindObject          (QName qname);
    }
}
