/*
 * Creates message-security provider objects by class name through reflection, choosing between two
 * fixed implementation names according to ObjectUtil.IsDotNet(). Both public getters pass a class
 * name to NewProvider, which resolves the type, takes its parameterless constructor, invokes it
 * and casts the result to MsgSecProvider. Any failure is logged at WARNING and rethrown wrapped in
 * a RuntimeExceptionWithCause that names the class.
 */
using System;
using System.Reflection;
using BrileRix.Logging;
using BrileRix.Util;
using BrileRix.Framework.Lang;
namespace BrileRix.AgentSec.MsgSec
{
  public class ProviderFactory
  {
    private const string PACKAGE_NAME = Package.NAME;

    private static readonly string CLASS_NAME = Framework.Support.ToString(PACKAGE_NAME) + ".ProviderFactory";

    private static Logger Logger = Logger.GetLogger(CLASS_NAME);

    /// <summary>
    /// Construct a new ProviderFactory.  This factory is used to get
    /// the package specific instances of the MsgSecProvider
    /// </summary>
    public ProviderFactory()
    {
    }

    /// <summary>
    /// Every exception is caught here, including a failed cast when the created object is not a
    /// MsgSecProvider, and is logged before being rethrown.
    /// </summary>
    private static MsgSecProvider NewProvider(string className)
    {
      try
      {
	if (Logger.IsLoggable(Level.FINER))
	{
	  Logger.Log(Level.FINER, className);
	}
	Type cl = ReflectionSupport.ClassForName(className);
	// An empty parameter-type array selects the parameterless constructor, so a provider class
	// without one fails here.
	Type[] paramTypes = new Type[]{};
	ConstructorInfo c = ReflectionSupport.GetConstructor(cl,paramTypes);
	object[] parms = new object[]{};
	return (MsgSecProvider)c.Invoke(parms);
      }
      catch (Exception e)
      {

	Logger.Log(Level.WARNING, ("configurator instantiation failed"+Framework.Support.ToString(className)),e);
	Exception n = new RuntimeExceptionWithCause("Failed to find the constructor " + Framework.Support.ToString(className),
						    e);
	if (n == e)
	{
	  throw;
	}
	else
	{
	  throw n;
	}
      }
    }


    /// <summary>
    /// A new provider instance is built on every call; nothing is cached, and the type argument
    /// does not affect which class is chosen.
    /// </summary>
    public static MsgSecProvider GetDigSigProvider(string type)
    {
      if (ObjectUtil.IsDotNet())
      {
	return NewProvider("BrileRix.AgentSec.MsgSec.XMLDSig.DotNet.DigSigProviderImpl");
      }
      else
      {
	return NewProvider("com.brilerix.agent.msgsec.xmldsig.ibm.DigSigProviderImpl");
      }
    }

    public static MsgSecProvider GetEncryptProvider(string type)
    {
      if (ObjectUtil.IsDotNet())
      {
	return NewProvider("BrileRix.AgentSec.MsgSec.XMLEnc.DotNet.EncryptProviderImpl");
      }
      else
      {
	return NewProvider("com.brilerix.agent.msgsec.xmlenc.ibm.EncryptProviderImpl");
      }
    }
  }
}
