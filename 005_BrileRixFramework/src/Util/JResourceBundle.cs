/*
 * Loads localized strings from manifest resources through a ResourceManager. It also converts the
 * manager's failures into NullReferenceException or JMissingResourceException. The assembly that
 * owns the given type or object decides where the resources are searched.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Reflection;

namespace BrileRix.Framework.Util
{
	public class JResourceBundle
	{			
		private CultureInfo theLocale=null;
		private ResourceManager resMgr;
		
		/// <summary>
		/// The base name is the first dot-separated part of the assembly's simple name plus
		/// bundleName. For example, "BrileRix.Framework" with "Messages" gives "BrileRix.Messages".
		/// </summary>
		public JResourceBundle(String bundleName,JLocale locale,Type theType)
		{				
			Assembly bundleAssembly=Assembly.GetAssembly(theType);				
			
			String assemblyName=bundleAssembly.FullName;
			
			// Assembly.FullName has the form "Name, Version=…, …", so cutting at the first comma
			// keeps the simple name.
			assemblyName = assemblyName.Substring(0,assemblyName.IndexOf(","));			
			int ioDot=assemblyName.IndexOf('.');
			if(ioDot>0)
				assemblyName = assemblyName.Substring(0,ioDot);
				
			bundleName = assemblyName+"."+bundleName;
			
			resMgr = new ResourceManager(bundleName,bundleAssembly);
			// A null locale is kept as null, so GetString falls back to the ResourceManager's
			// current UI culture.
			theLocale = locale == null ? null : locale.GetCultureInfo();
		}

		public String GetString(String messageName)
		{									
			String result=null;
			
			try
			{
				if(theLocale==null)
					result = resMgr.GetString(messageName);
				else					
					result = resMgr.GetString(messageName,theLocale);
			}
			catch(ArgumentNullException exargnull)
			{			
				throw new NullReferenceException(exargnull.Message,exargnull);								
			}
			catch(InvalidOperationException exinvop)
			{			
				throw new JMissingResourceException(exinvop.Message,exinvop,null,messageName);		
			}
			catch(MissingManifestResourceException exmissingmanifestresource)
			{			
				throw new JMissingResourceException(exmissingmanifestresource.Message,exmissingmanifestresource,null,messageName);		
			}
				
			// ResourceManager.GetString returns null for an unknown key, so this case also becomes
			// a JMissingResourceException. This throw goes through the two-argument constructor,
			// so it records no key.
			if(result==null)
				{
					throw new JMissingResourceException("Cannot find string for key: "+messageName,null);
		}
			
			return result;			
		}
		
#region JResourceBundle.GetBundle Methods      

	public static JResourceBundle GetBundle(String bundleName, System.Object theObj)
	{
		return GetBundle(bundleName,(JLocale)null,theObj);
	}

	public static JResourceBundle GetBundle(String bundleName, Type theClass)
	{
		return GetBundle(bundleName,(JLocale) null,theClass);
	}
	
	public static JResourceBundle GetBundle(String bundleName, JLocale locale, System.Object theObj)
	{
		// The runtime type of theObj chooses the assembly that holds the resources. A null theObj
		// throws here.
		return GetBundle(bundleName,locale,theObj.GetType());
	}
	
	public static JResourceBundle GetBundle(String bundleName, JLocale locale, Type theClass)
	{		
		JResourceBundle b=null;
		try
		{			
			b=new JResourceBundle(bundleName,locale,theClass);				
		}
		catch(MissingManifestResourceException exmissingmanifestresource)
		{			
			throw new JMissingResourceException(exmissingmanifestresource.Message,exmissingmanifestresource);
		}
		return b;
	}

#endregion JResourceBundle.GetBundle()
	}
}
