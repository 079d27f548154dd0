namespace BrileRix.Xmlaccess.Net
{
using System;

using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Intrinsics.Objects;

/// <summary>XPath <code>product()</code> function.</summary>
public class ProductFunction : NumericFunction, FunctionExecutor
{
/// <returns><code>"product"</code></returns>
/// <see cref="FunctionDescriptor.GetName()"/>
public override String GetName() {return "product";}
/// <returns>"return the product of the numeric values contained in the argument"</returns>
/// <see cref="FunctionDescriptor.GetDescription()"/>
public override String GetDescription() {return "return the product of the numeric values contained in the argument";}

/// <see cref="FunctionExecutor.Execute(XPathObject[], DocumentFinder)"/>
public override XPathObject Execute(XPathObject[] param, DocumentFinder finder) {
IJIterator it = ((XObject) param[0]).AsIterator();
// An empty argument yields 0, not 1; unlike avg, a NaN term makes the whole product NaN.
Double res = 0;
Boolean first = true;
while (it.HasNext()) {
XPathObject elem = (XPathObject) it.Next();
Double term = elem.AsNumber();
if (first) {
res = term;
first = false;
} else
res *= term;
}
return XPathObjectFactory.Create(res);
}
}
}
