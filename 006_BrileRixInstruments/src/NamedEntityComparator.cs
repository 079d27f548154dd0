/*
 * Orders named entities by name using StringSorter.Sorter. Both arguments must be NamedEntity, or
 * the cast throws.
 */
namespace BrileRix.Instruments
{
using System;
using System.Collections;
using BrileRix.Util;

public class NamedEntityComparator : IComparer
{
    public virtual int
    Compare(Object o1, Object o2)
    {
        NamedEntity e1 = (NamedEntity) o1;
        NamedEntity e2 = (NamedEntity) o2;
        return StringSorter.Sorter.Compare(e1.GetName(), e2.GetName());
    }
}
}
