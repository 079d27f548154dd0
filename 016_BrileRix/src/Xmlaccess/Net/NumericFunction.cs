namespace BrileRix.Xmlaccess.Net
{
using System;
using BrileRix.Xmlaccess.Intrinsics;

/// <summary>Defines the default methods for an extendable function.</summary>
/// <see cref="FunctionDescriptor"/>
public abstract class NumericFunction : FunctionDescriptor, FunctionExecutor
{
///<summary>Indication that functions have been loaded.</summary>
///<see cref="LoadFunctions()"/>
private static Boolean FunctionsLoaded = false;

/// <returns> the name of the procedure</returns>
/// <see cref="FunctionDescriptor.GetName()"/>
public abstract String GetName();
/// <returns> a brief description of the implemented procedure</returns>
/// <see cref="FunctionDescriptor.GetDescription()"/>
public abstract String GetDescription();
/// <returns>the text of the procedure</returns>
/// <see cref="FunctionExecutor.Execute(XPathObject[], DocumentFinder)"/>
public abstract XPathObject Execute(XPathObject[] param, DocumentFinder finder);

/// <summary>Load XSLT and XPath functions into the function manager</summary>
/// <see cref="FunctionManager.InstallFunction(FunctionDescriptor, FunctionExecutor)"/>
public static void LoadFunctions() {
Type type = typeof(NumericFunction);
// Locking on the type object serialises concurrent first calls so each function is installed once.
System.Threading.Monitor.Enter(type);
try
{
// Later calls only reset the flag, so installing again after FunctionsLoaded is set never happens.
if (!FunctionsLoaded) {
Install(new AvgFunction());
Install(new MaxFunction());
Install(new MinFunction());
Install(new ProductFunction());
}
FunctionsLoaded = true;
}
finally
{
System.Threading.Monitor.Exit(type);
}
}

/// <summary>convenience routine to Install() function</summary>
/// <param name="func">the object that describes the function</param>
/// <see cref="FunctionManager.InstallFunction(FunctionDescriptor, FunctionExecutor)"/>
private static void Install(NumericFunction func) {
FunctionManager.InstallFunction(func, func);
}

/// <returns>the namespace URI for BrileRix XPath functions</returns>
/// <see cref="FunctionDescriptor.GetURI()"/>
public String GetURI() {return "http://namespace.brilerix.com/amf";}
/// <returns><see cref="FunctionDescriptor.CurrentNodeIsDefaultArg()"/></returns>
public Boolean CurrentNodeIsDefaultArg() {return false;}
/// <returns><see cref="XPathObjectFactory.XP_NUMBER"/></returns>
public Int32 GetReturnType() {return XPathObjectFactory.XP_NUMBER;}
/// <returns>1</returns>
public Int32 GetMinArgs() {return 1;}
/// <returns>1</returns>
public Int32 GetMaxArgs() {return 1;}
}
}
