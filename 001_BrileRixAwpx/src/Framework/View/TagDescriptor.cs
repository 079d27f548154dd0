/*
 * Describes one tag from the tag.xml file: its name, the name of its handler class, and its
 * attributes, stored by attribute name. The handler type is looked up by class name on first use
 * and cached, so InstantiateHandler and Execute share a single lookup. InstantiateHandler creates
 * a handler object, SetHandlerProperty passes attribute values to it through the matching
 * AttributeDescriptor, and Execute then calls its parameterless execute method through reflection.
 * Lookup, creation and invocation failures caught here are rethrown as TagEngineException.
 */
namespace BrileRix.Awpx.Framework.View
{
	using JArrayList = BrileRix.Framework.Util.JArrayList;
	using JHashMap = BrileRix.Framework.Util.JHashMap;
	using IJIterator = BrileRix.Framework.Util.IJIterator;
	using Support = BrileRix.Framework.Support;
	using JClassLoader = BrileRix.Framework.Lang.JClassLoader;
	using JInstantiationException = BrileRix.Framework.Lang.JInstantiationException;
	using JNoSuchMethodException = BrileRix.Framework.Lang.JNoSuchMethodException;
	using ReflectionSupport = BrileRix.Framework.Lang.ReflectionSupport;
	using System;
	using System.Reflection;
	using System.Web;

	/// <summary>
	/// This object describes the XML within a particular Tag in the tag.xml file.
	/// 
	/// @since AWPX SP1
	/// </summary>
	public class TagDescriptor
	{

	  private string Name;
	  private string ClassName;
	  private bool HasContents;
	  /// <summary>
	  /// Keyed by each descriptor's GetName(), so lookups in GetAttributeDescriptor and
	  /// SetHandlerProperty use the exact attribute name.
	  /// </summary>
	  private JHashMap AttrHash;
	  private bool AllAttrsDefined;
	  /// <summary>
	  /// Stays null until Execute or InstantiateHandler first resolves ClassName, then is reused by
	  /// both.
	  /// </summary>
	  private Type HandlerClass;
	  /// <summary>
	  /// Cached after the first Execute, so later calls skip the reflective method lookup.
	  /// </summary>
	  private MethodInfo ExecuteMethod;
	  private JArrayList RequiredAttributes;

	  public TagDescriptor()
	  {
		AttrHash = new JHashMap();
	  }


	  public virtual string GetName()
	  {
		return Name;
	  }

	  public virtual void SetName(string value)
	  {
		Name = value;
	  }

	  public virtual string GetClassName()
	  {
		return ClassName;
	  }

	  public virtual void SetClassName(string value)
	  {
		ClassName = value;
	  }

	  public virtual bool GetHasContents()
	  {
		return HasContents;
	  }

	  public virtual void SetHasContents(bool value)
	  {
		HasContents = value;
	  }


	  public virtual bool GetAllAtributesDefined()
	  {
		return AllAttrsDefined;
	  }

	  public virtual void SetAllAtributesDefined(bool value)
	  {
		AllAttrsDefined = value;
	  }


	  public virtual AttributeDescriptor GetAttributeDescriptor(string name)
	  {
		return (AttributeDescriptor) AttrHash.Get(name);
	  }


	  public virtual void AddAttribute(AttributeDescriptor ad)
	  {
		AttrHash.Put(ad.GetName(), ad);
	  }

	  /// <summary>
	  /// Builds the list once, from the attributes added so far that are marked required.
	  /// Attributes added after the first call are not included. The list is stored only
	  /// when it is full, so a render running at the same time never sees it part built.
	  /// </summary>
	  public virtual JArrayList GetRequiredAttributes()
	  {
		if (RequiredAttributes == null)
		{
		  JArrayList required = new JArrayList();
		  IJIterator i = AttrHash.Values().Iterator();
		  while (i.HasNext())
		  {
			AttributeDescriptor ad = (AttributeDescriptor) i.Next();
			if (ad.IsRequired())
			{
			  required.Add(ad);
			}
		  }
		  RequiredAttributes = required;
		}
		return RequiredAttributes;
	  }



	  public virtual void Execute(TagHandler th)
	  {

		// An empty parameter list means only a no-argument execute overload can match.
		Type[] paramTypes = new Type[0];

		try
		{
		  if (HandlerClass == null)
		  {
			HandlerClass = ReflectionSupport.ClassForName(ClassName);
		  }
		  if (ExecuteMethod == null)
		  {
			// IgnoreCase lets a method named Execute match the lowercase "execute", and both
			// instance and static methods are accepted.
			ExecuteMethod = ReflectionSupport.GetMethod(HandlerClass, "execute", BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, CallingConventions.Any, paramTypes, null);
		  }
		  // Called with no arguments on the supplied handler. Exceptions from inside execute that
		  // arrive wrapped in TargetInvocationException are rethrown as TagEngineException at the
		  // last catch.
		  ReflectionSupport.Invoke(ExecuteMethod, th, new object[0]);

		}
		catch (System.Reflection.ReflectionTypeLoadException)
		{
		  throw new TagEngineException("Class '" + Support.ToString(ClassName) + "' was not found");
		}
		catch (JNoSuchMethodException)
		{
		  throw new TagEngineException("Class '" + Support.ToString(ClassName) + "' has no 'execute' method.");
		}
		catch (MemberAccessException)
		{
		  throw new TagEngineException("IllegalAccessException executing Tag Class '" + Support.ToString(ClassName) + "'");
		}
		catch (TargetInvocationException e)
		{
		  throw new TagEngineException(e);
		}

	  }


	  public virtual TagHandler InstantiateHandler()
	  {
		TagHandler th = null;
		try
		{
		  if (HandlerClass == null)
		  {
			HandlerClass = ReflectionSupport.ClassForName(ClassName);
		  }
		  // The cast throws InvalidCastException if the class is not a TagHandler; none of the
		  // catches below handle that, so it propagates unwrapped.
		  th = (TagHandler) JClassLoader.NewInstance(HandlerClass);
		}
		catch (System.Reflection.ReflectionTypeLoadException)
		{
		  throw new TagEngineException("Class '" + Support.ToString(ClassName) + "' was not found");
		}
		catch (JInstantiationException)
		{
		  throw new TagEngineException("InstantiationException on Tag Class '" + Support.ToString(ClassName) + "'");
		}
		catch (MemberAccessException)
		{
		  throw new TagEngineException("IllegalAccessException instantiating Tag Class '" + Support.ToString(ClassName) + "'");
		}
		return th;
	  }


	  public virtual bool SetHandlerProperty(PageContext pageContext, TagHandler th, string attrName, string value)
	  {

		AttributeDescriptor pd = GetAttributeDescriptor(attrName);

		// An unknown attribute fails only when it is not a namespace declaration. For example,
		// "xmlns:x" returns true without setting anything, while an undeclared "color" returns
		// false.
		if (pd == null)
		{
		  if (!attrName.StartsWith("xmlns:"))
		  {
			return false;
		  }
		}
		else
		{
		  pd.SetHandlerProperty(pageContext, th, value);
		}
		return true;

	  }

	}

}
