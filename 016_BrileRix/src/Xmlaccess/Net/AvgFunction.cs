namespace BrileRix.Xmlaccess.Net
{
using System;

using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Intrinsics.Objects;

/// <summary>XPath <code>avg()</code> function.</summary>
public class AvgFunction : NumericFunction, FunctionExecutor
{
/// <returns><code>"avg"</code></returns>
/// <see cref="FunctionDescriptor.GetName()"/>
public override String GetName() {return "avg";}
/// <returns>"return the average of the numeric values contained in the argument"</returns>
/// <see cref="FunctionDescriptor.GetDescription()"/>
public override String GetDescription() {return "return the average of the numeric values contained in the argument";}

/// <see cref="FunctionExecutor.Execute(XPathObject[], DocumentFinder)"/>
public override XPathObject Execute(XPathObject[] param, DocumentFinder finder) {
IJIterator it = ((XObject) param[0]).AsIterator();
Double res = 0;
Int32 size = 0;
while (it.HasNext()) {
XPathObject elem = (XPathObject) it.Next();
Double term = elem.AsNumber();
// NaN terms are skipped and not counted, so avg of 2, "x" and 4 is 6/2 = 3.
if (!Double.IsNaN(term)) {
res += term;
size++;
}
}
// An empty argument or one with only NaN terms gives NaN, never a division by zero.
return XPathObjectFactory.Create((size == 0) ? Double.NaN : (res/size));
}
}
}
