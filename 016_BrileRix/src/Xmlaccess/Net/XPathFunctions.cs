namespace BrileRix.Xmlaccess.Net {

using System;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Functions;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Intrinsics.Objects;

/// <summary>
/// Defines a method to invoke XPath intrinsic functions.
/// The finder mechanism is an example of how to add semantic sensitivity to XSLT and XPath
/// expressions.
/// </summary>
public class XPathFunctions : XsltContext {

/// <summary>its constructor</summary>
///
public XPathFunctions(DocumentFinder finder, IJMap pars, NamespaceResolver res) : base(new NameTable()) {
this.finder = finder;
if (pars != null) {
// The array is sized from the map and filled from its entry iterator, so both must report the same
// count.
variables = new XPathVariable[pars.Size()];
Int32 index = 0;
IJIterator it = pars.EntrySet().Iterator();
while (it.HasNext()) {
IJMap_Entry entry = (IJMap_Entry) it.Next();
variables[index++] = new XPathVariable((QName) entry.GetKey(), (XPathObject) entry.GetValue());
}
}
// The "ap" prefix is bound to the library namespace before resolver mappings, so a resolver entry
// for "ap" is added on top of it.
this.AddNamespace("ap", "http://namespace.brilerix.com/amf");
////
// put the namespaces from resolver
////
if (res != null) {
IJIterator it = res.GetMappings();
while (it.HasNext()) {
IJMap_Entry entry = (IJMap_Entry) it.Next();
String prefix = (String) entry.GetKey();
// this should only be needed for .NET (can't remap 'xml' to other than w3.org/XML);
// also, it will cause problems (can't add maps to reserved prefixes) lower down if left in
if (prefix != null && prefix.Length > 0 && !prefix.Equals("xml"))
this.AddNamespace((String) entry.GetKey(), (String) entry.GetValue());
}
}
}

////
// * inherited docs
////
public override String LookupNamespace(String prefix) {
// Atomising through the name table lets the base lookup match prefixes that were added as the same
// string instances.
String key = NameTable.Get(prefix);
return base.LookupNamespace(key);
}

////
// * inherited docs
////
public override IXsltContextFunction ResolveFunction(String prefix, String name,
System.Xml.XPath.XPathResultType[] args) {
String uri = LookupNamespace(NameTable.Get(prefix));
ExtendedXPathFunction exec = FunctionManager.GetFunctionObject(uri, name);
if (exec == null)
throw new XPathException("Unknown XPath function " + prefix + ":" + name);
FunctionDescriptor desc = exec.Desc;
Int32 nargs = args.Length;
Int32 max = desc.GetMaxArgs();
// A negative maximum means the function takes any number of arguments.
if (max<0) max = Int32.MaxValue;
if (nargs < desc.GetMinArgs() || nargs > max)
throw new XPathException(prefix + ":" + name + " can not take " + nargs + " arguments");
// Arity is checked here, at resolve time, so a bad call fails when the expression is compiled, not
// when it runs.
return new XSLTFunction(finder, desc, exec.Exec);
}


/// <summary>
/// A class that implements the <code>IXsltContextFunction</code> interface
/// to direct function invocation to an implementing <code>FunctionExecutor</code> object.
/// </summary>
///
private class XSLTFunction : IXsltContextFunction {

/// <summary>a singleton value</summary>
private static System.Xml.XPath.XPathResultType[] argTypes = new System.Xml.XPath.XPathResultType[0];
private DocumentFinder finder;
private FunctionDescriptor desc;
private FunctionExecutor exec;

internal XSLTFunction(DocumentFinder finder, FunctionDescriptor desc, FunctionExecutor exec) {
this.finder = finder;
this.desc = desc;
this.exec = exec;
}

/// <see cref="IXsltContextFunction.ArgTypes"/>
///
public System.Xml.XPath.XPathResultType[] ArgTypes{
get {
// An empty array of types is shared by every instance and tells XPath to pass arguments without
// coercion.
return argTypes;
}
}

/// <see cref="IXsltContextFunction.Minargs"/>
///
public Int32 Minargs{
get {
return desc.GetMinArgs();
}
}

/// <see cref="IXsltContextFunction.Maxargs"/>
///
public Int32 Maxargs{
get {
return desc.GetMaxArgs();
}
}

/// <see cref="IXsltContextFunction.ReturnType"/>
///
public System.Xml.XPath.XPathResultType ReturnType{
get {
return XPathFunctions.ResultType(desc.GetReturnType());
}
}


////
// * execute procedure
////
public Object Invoke(XsltContext xctx, Object[] args, XPathNavigator ctx) {
XPathObject[] xargs = new XPathObject[args.Length];
for (Int32 i=0; i<args.Length; i++) {
xargs[i] = XPathObjectSupport.CreateXPathObject(args[i]);
}
XPathObject obj = exec.Execute(xargs, finder);
// A null result of a function declared as string is the empty string, not an empty node-set.
if (obj == null && ReturnType == System.Xml.XPath.XPathResultType.String) return "";
return XPathObjectSupport.ExtractNative(obj);
}
}

/// <summary>
/// A class that implements the IXsltContextVariable interface.
/// </summary>
private class XPathVariable : IXsltContextVariable {

private Object value;
private System.Xml.XPath.XPathResultType type;
private QName name;

internal XPathVariable(QName nm, XPathObject xpobj) {
name = nm;
type = XPathFunctions.ResultType(xpobj.GetTypeCode());
value = XPathObjectSupport.ExtractNative(xpobj);
}

/// <see cref="IXsltContextVariable.VariableType"/>
///
public System.Xml.XPath.XPathResultType VariableType{
get {
return type;
}
}

/// <see cref="IXsltContextVariable.IsLocal"/>
///
public Boolean IsLocal{
get {
// Variables claim to be local, non-parameter values that hold the native value extracted once at
// construction.
return true;
}
}

/// <see cref="IXsltContextVariable.IsParam"/>
///
public Boolean IsParam{
get {
return false;
}
}

/// <see cref="IXsltContextVariable.Evaluate"/>
///
public Object Evaluate(XsltContext ctx) {
return value;
}

internal Boolean matches(String uri, String local) {
// Reference comparison on strings assumes both names come from the same atomised table; a null URI
// matches only an unprefixed name.
return uri == name.GetNamespace() && local == name.GetLocalname();
}
}

////
// * convenience from XPathFunctionClosure::createXPathObject
////
public static XPathResultType ResultType(Int32 returnType) {
// Both node-set codes map to NodeSet; any unlisted code throws, so every type a function can
// return must appear here.
switch (returnType) {
case XPathObjectFactory.XP_BOOLEAN:
return XPathResultType.Boolean;
case XPathObjectFactory.XP_NODESET:
case XPathObjectFactory.XP_NODESET_DOC:
return XPathResultType.NodeSet;
case XPathObjectFactory.XP_NUMBER:
return XPathResultType.Number;
case XPathObjectFactory.XP_STRING:
return XPathResultType.String;
case XPathObjectFactory.XP_ANY:
return XPathResultType.Any;
default:
throw new XsltException("Unknown XPath type " + returnType);
}
}


/// <summary>install the agent's functions</summary>
static XPathFunctions() {
// These installs run once per AppDomain, before the first XPathFunctions object exists, so their
// functions can always be resolved.
DocumentAxisFunction f1 = new DocumentAxisFunction();
FunctionManager.InstallFunction(f1, f1);
EncodedRefAxisFunction f2 = new EncodedRefAxisFunction();
FunctionManager.InstallFunction(f2, f2);
CurrentDateTimeFunction f3 = new CurrentDateTimeFunction();
FunctionManager.InstallFunction(f3, f3);
Functions.Conversions.LoadFunctions();
DateFunctions.LoadFunctions();
MiscFunctions.LoadFunctions();
NumericFunction.LoadFunctions();
SequenceFunctions.LoadFunctions();
}


/// <summary>the finder given to the constructor</summary>
private DocumentFinder finder;

private XPathVariable[] variables;

/// <see cref="XsltContext.CompareDocument(String, String)"/>
///
public override Int32 CompareDocument(String uri1, String uri2) {
// Documents are ordered by ordinal comparison of their URIs, which gives a fixed but arbitrary
// order across documents.
return uri1.CompareTo(uri2);
}

/// <see cref="XsltContext.Whitespace"/>
///
public override Boolean Whitespace{
get {
// Whitespace is always kept, so whitespace-only text nodes remain visible to expressions.
return true;
}
}

/// <see cref="XsltContext.PreserveWhitespace(XPathNavigator)"/>
///
public override Boolean PreserveWhitespace(XPathNavigator node) {
return true;
}

/// <see cref="XsltContext.ResolveVariable(String, String)"/>
///
public override IXsltContextVariable ResolveVariable(String prefix, String name) {
if (variables != null) {
////
// Check for variables, and return it if we find an exact match
////
String uri = null;
if (prefix != null && !(prefix=="")) {
uri = LookupNamespace(NameTable.Get(prefix));
}
for (Int32 i=0; i<variables.Length; i++) {
if (variables[i].matches(uri, name))
return variables[i];
}
}
// Only reached when no variable matched, so unknown variables fail at resolve time with their
// qualified name.
String varname = (prefix == null || prefix == "") ? name : prefix + ":" + name;
throw new XmlException("There is no variable '" + varname + "' in scope '" +
XPathObjectSupport.GetVariableScopeName() + ".'");
}
}


/// <remarks>
/// XSLT function object to instantiate to add function semantics to an XSL sheet.
/// </remarks>
public class XSLTFunctions
{
/// <summary>modification level of FunctionManager's stock at last makeTypes().</summary>
///<see cref="makeTypes()"/>
private static Int32 LastModLevel = -1;

/// <summary>the types generated per namespace via dynamic class-generation</summary>
///<see cref="makeTypes()"/>
private static UriFunction[] ArgFuncs;

/// <summary>used to serialize new types allocated</summary>
private static Int32 SerialNumber = 0;

/// <summary>the name of the assembly containing the extension types</summary>
private const String ASSEMBLY_NAME = "Xmlaccess_XSLT_Extensions";

/// <summary>the name of the module containing the extension types</summary>
private const String MODULE_NAME = "XSLT_Extensions";

/// <summary>the name of the document finder instance variable</summary>
private const String FIELD_FINDER = "Finder";

/// <summary>the name of the function map instance variable</summary>
private const String FIELD_MAP = "Map";

////
// constant arrays
////
private static System.Type[] noArgs = new System.Type[] {};
private static System.Type[] objectArg = new System.Type[]{typeof(Object)};
private static System.Type[] finderArg = new System.Type[]{typeof(DocumentFinder)};
private static System.Type[] finderHashtableArgs = new System.Type[]{typeof(DocumentFinder), typeof(Hashtable)};

/// <summary>the default constructor of System.Object</summary>
///<see cref="System.Object"/>
///
private static System.Reflection.ConstructorInfo objCtor = typeof(System.Object).GetConstructor(noArgs);

/// <summary>the method to create an XPathObject out of a native type</summary>
///<see cref="XPathObjectSupport.CreateXPathObject(Object)"/>
///
private static System.Reflection.MethodInfo createXPO =
typeof(XPathObjectSupport).GetMethod("CreateXPathObject", objectArg);

/// <summary>the method to invoke the execute via the ExtendedXPathFunction.Exec handle</summary>
///<see cref="FunctionExecutor.Execute"/>
///
private static System.Reflection.MethodInfo executeFunc =
typeof(FunctionExecutor).GetMethod("Execute");

/// <summary>the method to lookup the XPathFunction in the extension table</summary>
///<see cref="Hashtable"/>
private static System.Reflection.MethodInfo getItem =
typeof(Hashtable).GetMethod("get_Item", objectArg);

/// <summary>the method to extract the native object out of an XPathObject</summary>
///<see cref="XPathObjectSupport.ExtractNative"/>
///
private static System.Reflection.MethodInfo extractNative =
typeof(XPathObjectSupport).GetMethod("ExtractNative");

/// <summary>the field accessor to the Exec field of ExtendedXPathFunction</summary>
///<see cref="ExtendedXPathFunction"/>
///
private static System.Reflection.FieldInfo execField =
typeof(ExtendedXPathFunction).GetField("Exec");

/// <summary>the assembly builder that owns types generated</summary>
///<see cref="makeTypes()"/>
private static System.Reflection.Emit.AssemblyBuilder DynAssembly;

/// <summary>the module builder that owns types generated</summary>
///<see cref="makeTypes()"/>
private static System.Reflection.Emit.ModuleBuilder DynModule;

////
// static initializer
////
static XSLTFunctions()
{
////
// create extension niche
////
AppDomain appDom = AppDomain.CurrentDomain;
AssemblyName asmName = new AssemblyName();
asmName.Name = ASSEMBLY_NAME;
// Run-only access means the generated types live in memory and are never saved to disk.
XSLTFunctions.DynAssembly =
appDom.DefineDynamicAssembly(asmName, System.Reflection.Emit.AssemblyBuilderAccess.Run);
// create a module within the assembly
XSLTFunctions.DynModule = DynAssembly.DefineDynamicModule(MODULE_NAME);
}


/// <summary>
/// Arguments passed to each stylesheet which allow
/// the creation of new types on a per-stylesheet basis.
/// </summary>
//////
internal static void AddExtensionObjects(XsltArgumentList argList, DocumentFinder finder)
{
UriFunction[] uriFuncs;
// The lock covers regeneration and the swap of ArgFuncs, so a sheet never sees a half-built array.
lock(typeof(XSLTFunctions)) {
checkTypes();
uriFuncs = ArgFuncs;
}
// The array is read outside the lock; this holds because makeTypes replaces ArgFuncs rather than
// changing the old array.
for(Int32 i=0;i<uriFuncs.Length;i++)
{
uriFuncs[i].AddToArgList(argList, finder);
}
}

private static void checkTypes()
{
Int32 curModLevel = FunctionManager.GetModificationLevel();
////
// there have been new extensions added since last makeTypes()
////
if (XSLTFunctions.LastModLevel != curModLevel) {
XSLTFunctions.makeTypes();
XSLTFunctions.LastModLevel = curModLevel;
}
}

/// <summary>
///  Create the types from stock FunctionManager function map. This
///  method is invoked when either:
///   (1) the first xsl sheet is to be applied;<br/>
///   OR<br/>
///  (2)  a new function has been added and a new sheet is being applied.
/// </summary>
///
private static void makeTypes()
{
////
// get the map
////
Hashtable map = FunctionManager.GetFunctionTable();
IDictionaryEnumerator mapEnum = map.GetEnumerator();
System.Collections.ArrayList uriTypes = new System.Collections.ArrayList();
while(mapEnum.MoveNext())
{
String uri = (String) mapEnum.Key;
Hashtable nameMap = (Hashtable) mapEnum.Value;
uriTypes.Add(makeType(uri, nameMap));
} //end while
ArgFuncs = (UriFunction[]) uriTypes.ToArray(typeof(UriFunction));
}

/// <summary>
/// create the extension type holding one method per function and argument count of a namespace.
/// </summary>
///
private static UriFunction makeType(String uri, Hashtable map)
{
// The serial number keeps type names unique within the one module, because older types can never
// be removed.
TypeBuilder typ = DynModule.DefineType("Type" + SerialNumber++, TypeAttributes.Public);
FieldBuilder finder = typ.DefineField(FIELD_FINDER, typeof(DocumentFinder), FieldAttributes.Private);
FieldBuilder mapField = typ.DefineField(FIELD_MAP, typeof(Hashtable), FieldAttributes.Private);
ConstructorBuilder cb = typ.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, finderHashtableArgs);
ILGenerator ctorGen = cb.GetILGenerator();
ctorGen.Emit(OpCodes.Ldarg_0);
ctorGen.Emit(OpCodes.Call, objCtor);
ctorGen.Emit(OpCodes.Ldarg_0);
ctorGen.Emit(OpCodes.Ldarg_1);
ctorGen.Emit(OpCodes.Stfld, finder);
ctorGen.Emit(OpCodes.Ldarg_0);
ctorGen.Emit(OpCodes.Ldarg_2);
ctorGen.Emit(OpCodes.Stfld, mapField);
ctorGen.Emit(OpCodes.Ret);

IDictionaryEnumerator funcEnum = map.GetEnumerator();
while (funcEnum.MoveNext()) {
ExtendedXPathFunction func = (ExtendedXPathFunction) funcEnum.Value;
// One overload is emitted per allowed argument count, so min 1 and max 3 give three methods; a
// negative maximum emits none.
for (Int32 argno = func.Desc.GetMinArgs(); argno <= func.Desc.GetMaxArgs(); argno++) {
Type[] argTypes = new Type[argno];
for (Int32 i=0; i<argno; i++) argTypes[i] = typeof(Object);
MethodBuilder mb =
typ.DefineMethod(func.Desc.GetName(), MethodAttributes.Public, typeof(Object), argTypes);
ILGenerator gen = mb.GetILGenerator();

LocalBuilder XPathObjectSupport = gen.DeclareLocal(typeof(XPathObject[]));
LocalBuilder functionInfo = gen.DeclareLocal(typeof(ExtendedXPathFunction));
LocalBuilder returned = gen.DeclareLocal(typeof(XPathObject));
////
// generate XPathObject[] param = {arg0, arg1, ...}
////
gen.Emit(OpCodes.Ldc_I4, argno);
gen.Emit(OpCodes.Newarr, typeof(XPathObject));
gen.Emit(OpCodes.Stloc, XPathObjectSupport);
for(Int32 i=0; i<argno; i++) {
gen.Emit(OpCodes.Ldloc, XPathObjectSupport);
gen.Emit(OpCodes.Ldc_I4, i);
// Argument 0 is this, so stylesheet argument i is at index i+1.
gen.Emit(OpCodes.Ldarg, (short)(i+1));
gen.Emit(OpCodes.Call, createXPO);
gen.Emit(OpCodes.Stelem_Ref);
}
////
// generate ExtendedXPathFunction.Exec(param, this.finder)
////
// lookup the appropriate FunctionInfo instance from the HashMap
gen.Emit(OpCodes.Ldarg_0);
gen.Emit(OpCodes.Ldfld, mapField);
// The function is looked up by name in the map at call time, so the map passed to the constructor
// must contain it.
gen.Emit(OpCodes.Ldstr, func.Desc.GetName());
gen.Emit(OpCodes.Callvirt, getItem);
gen.Emit(OpCodes.Castclass, typeof(ExtendedXPathFunction));
gen.Emit(OpCodes.Stloc, functionInfo);

gen.Emit(OpCodes.Ldloc, functionInfo);
// The call goes through the Exec field, so only this table entry's executor is used, not the
// descriptor.
gen.Emit(OpCodes.Ldfld, execField);
gen.Emit(OpCodes.Ldloc, XPathObjectSupport);

gen.Emit(OpCodes.Ldarg_0);
gen.Emit(OpCodes.Ldfld, finder);
////
// generate the call and return the converted return value
////
gen.Emit(OpCodes.Callvirt, executeFunc);
gen.Emit(OpCodes.Stloc, returned);
gen.Emit(OpCodes.Ldloc, returned);
gen.Emit(OpCodes.Call, extractNative);
gen.Emit(OpCodes.Ret);
} // end for argno
} // end it
    var createType = typ.CreateType();
    // The constructor takes the finder and the namespace's function map, in that order, to match
    // the emitted fields.
    return new UriFunction(uri, createType.GetConstructor(finderHashtableArgs), map);
}

/// <summary>presents the initial arguments to the function generator type</summary>
///<see cref="finderHashtableArgs"/>
internal class UriFunction
{
internal String Uri;
internal System.Reflection.ConstructorInfo Ctor;
internal Hashtable FunctionMap;
internal UriFunction(String uri, System.Reflection.ConstructorInfo ctor, Hashtable map)
{
Uri = uri;
Ctor = ctor;
FunctionMap = map;
}
internal void AddToArgList(XsltArgumentList argList, DocumentFinder finder)
{
Object[] args = new Object[] {finder, FunctionMap};
// A new instance is made for each argument list, so every sheet run gets its own finder.
argList.AddExtensionObject(Uri, Ctor.Invoke(args));
}
}
}
}
