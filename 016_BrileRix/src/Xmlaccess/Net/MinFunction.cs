namespace BrileRix.Xmlaccess.Net
{
using System;

using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Intrinsics.Objects;

/// <summary>XPath <code>min()</code> function.</summary>
public class MinFunction : NumericFunction, FunctionExecutor
{
/// <returns><code>"min"</code></returns>
/// <see cref="FunctionDescriptor.GetName()"/>
public override String GetName() {return "min";}
/// <returns>"return the minimum of the numeric values contained in the argument"</returns>
/// <see cref="FunctionDescriptor.GetDescription()"/>
public override String GetDescription() {return "return the minimum of the numeric values contained in the argument";}

/// <see cref="FunctionExecutor.Execute(XPathObject[], DocumentFinder)"/>
public override XPathObject Execute(XPathObject[] param, DocumentFinder finder) {
IJIterator it = ((XObject) param[0]).AsIterator();
// NaN marks "no value yet", so an empty argument yields NaN.
Double res = Double.NaN;
while (it.HasNext()) {
XPathObject elem = (XPathObject) it.Next();
Double term = elem.AsNumber();
// A NaN term never compares less, but a NaN term is taken whenever res is still NaN, so a NaN that
// comes first is replaced by the next term.
if (Double.IsNaN(res) || (term<res)) res = term;
}
return XPathObjectFactory.Create(res);
}
}
}
