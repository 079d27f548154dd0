using System;
using System.Reflection;
using System.Text;
using System.IO;

using BrileRix.Logging;
using BrileRix.Framework.Net;
using BrileRix.Framework.Util;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;

namespace BrileRix.Util
{
	/// <summary>
	/// Searches for a class resource on the assembly-lists in order that they
	/// appear on the assembly-lists.  The search for a resource is done by constructing
	/// a namespace-qualified name:
	/// 
	/// <example>
	/// so a class-resource specified as:
	///     
	///     myres/icons/flag16.gif
	///     
	/// would represit file:
	///      
	///     myres/icons/flag16.gif
	///   
	/// This is then modified to represent a namespace prefix:
	///   
	///     myres.icons.flag16.gif
	/// </example>
	/// </summary>
	public class Resources {

		private const string CLASS_NAME = "com.brilerix.util.Resources";
		/// <summary>
		/// This file is read from the directory of this assembly, and only when the ASSEMBLY_LIST
		/// property is unset.
		/// </summary>
		private const string ASSEMBLY_LIST_FILE = "assembly.list";
		/// <summary>
		/// A line is a comment only if it starts with "#" after trimming; "a # b" is kept whole as
		/// a name.
		/// </summary>
		private const string ASSEMBLY_LIST_COMMENT = "#";

		private const string PATH_SEPARATOR = "/";

		/// <summary>
		/// This is built once and then reused; SetAssemblyList replaces it.
		/// </summary>
		private static Assembly[] assemblyList = null;

		private static readonly BrileRix.Logging.Logger myLogger = BrileRix.Logging.Logger.GetLogger(CLASS_NAME);

		private Resources() {            // no instantiations allowed

		}

		private static string GetAssemblyName(Assembly asm) {
			string full = asm.FullName;
			// The full name begins with the simple name followed by a comma, so the text before
			// the first comma is the simple name.
			full = full.Substring(0, full.IndexOf(","));
			return full;
		}

		/// <summary>
		/// Convert a path-qualified resource name into a namespace qualified name.
		/// E.g. "myres/icons/flag16.gif" becomes "myres.icons.flag16.gif".
		/// </summary>
		private static string ConvertResourceName(string name) {
			// Names without "/" are returned unchanged.
			if (name.IndexOf(PATH_SEPARATOR) == -1)
				return name;

			StringBuilder buf = new StringBuilder();
			int ndx = 0;
			int lastNdx;
			// Every "/" becomes ".", and empty segments are kept: "/a" becomes ".a" and "a//b"
			// becomes "a..b".
			while ((lastNdx = name.IndexOf(PATH_SEPARATOR, ndx)) != -1) {
				int len = lastNdx - ndx;
				buf.Append(name.Substring(ndx, len));
				buf.Append(".");
				ndx = lastNdx + 1;
			}
			// Appends the tail after the last "/"; a trailing "/" leaves it empty, so "a/" becomes
			// "a.".
			buf.Append(name.Substring(ndx, (name.Length-ndx)));

			return buf.ToString();
		}

		/// <summary>
		/// Returns a class resource named "name", if the resource is in the same
		/// assembly as the given class.
		/// </summary>
		/// <param name="name">The name of a reference class resource.</param>
		/// <param name="cls">The <code>Type</code> whose assembly is to be searched.</param>
		/// <returns>A URL to the resource.</returns>
		/// <exception cref="ArgumentException">if the given class is either null.</exception>
		public static JUrl GetResource(String name, Type cls) {
			// A null class raises ArgumentException here, not ArgumentNullException.
			if (cls==null)
				throw new ArgumentException("Class is null");
			return GetResource(name, Assembly.GetAssembly(cls));
		}

		private static JUrl GetResource(String name, Assembly asm) {
			// The stream is opened at lookup time. The returned URL wraps that open stream and
			// does not reopen it later.
			JInputStream strm = GetResourceAsStream(name, asm);
			if (strm==null)
				return null;
			return new ResourceURL(strm, name);
		}

		private static JInputStream GetResourceAsStream(String name, Assembly asm) {
			if(asm==null)
				throw new ArgumentException("Assembly is null");

			String asmName = GetAssemblyName(asm);
			//shorten BrileRix.Util.Resources, etc, down to first part
			int ndx = asmName.IndexOf(".");
			// Only the text before the first dot is kept, and only when the dot is not at position
			// 0. For example, "BrileRix.Util" with "myres/icons/flag16.gif" looks up
			// "BrileRix.myres.icons.flag16.gif".
			if(ndx > 0)
				asmName = asmName.Substring(0, ndx);

			String ourName = ConvertResourceName(name);

			ourName = asmName+"."+ourName;

			// The lookup is case-sensitive. A missing resource gives null, which is passed on as
			// null instead of an exception.
			Stream strm = asm.GetManifestResourceStream(ourName);				
			if (strm==null)
				return null;

			return new NativeInputStream(strm);
		}

		/// <summary>
		/// Returns a class resource named "name", if the resource is in the same
		/// assembly as the given class.
		/// </summary>
		/// <param name="name">The name of a reference class resource.</param>
		/// <param name="cls">The <code>Type</code> whose assembly is to be searched.</param>
		/// <returns>An input stream to the resource.</returns>
		/// <exception cref="ArgumentException">if the given class is either null.</exception>
		public static JInputStream GetResourceAsStream(String name, Type cls) {
			if (cls==null)
				throw new ArgumentException("Class is null");
			return GetResourceAsStream(name, Assembly.GetAssembly(cls));
		}

		/// <summary>
		/// Returns a class resource named "name", if the resource is in the same
		/// assembly as the given class.
		/// </summary>
		/// <param name="name">The name of a reference class resource.</param>
		/// <param name="cls">The <code>Type</code> whose assembly is to be searched.</param>
		/// <returns>An input stream to the resource.</returns>
		/// <exception cref="ArgumentException">if the given class is either null.</exception>
		public static JInputStream GetSystemResourceAsStream(String name, Type cls) {
			// This search, like the other single-result aliases below, covers only the assembly of
			// cls; only GetResources also searches the assembly list.
			return(GetResourceAsStream(name, cls));
		}
		
		/// <summary>
		/// Returns a class resource named "name", if the resource is in the same
		/// assembly as the given class.
		/// </summary>
		/// <param name="name">The name of a reference class resource.</param>
		/// <param name="cls">The <code>Type</code> whose assembly is to be searched.</param>
		/// <returns>A URL to the resource.</returns>
		/// <exception cref="ArgumentException">if the given class is either null.</exception>
		public static JInputStream GetServicesResourceAsStream(String name, Type cls) {
			return(GetResourceAsStream(name, cls));
		}

		/// <summary>
		/// Returns a class resource named "name", if the resource is in the same
		/// assembly as the given class.
		/// </summary>
		/// <param name="name">The name of a reference class resource.</param>
		/// <param name="cls">The <code>Type</code> whose assembly is to be searched.</param>
		/// <returns>A URL to the resource.</returns>
		/// <exception cref="ArgumentException">if the given class is either null.</exception>
		public static JUrl GetServicesResource(String name, Type cls) {
			return(GetResource(name, cls));
		}

		/// <summary>
		/// Returns a class resource named "name", if the resource is in the same
		/// assembly as the given class.
		/// </summary>
		/// <param name="name">The name of a reference class resource.</param>
		/// <param name="cls">The <code>Type</code> whose assembly is to be searched.</param>
		/// <returns>All URLs that point to the name.</returns>
		public static IJEnumerator GetServicesResources(String name, Type cls) {
			return(GetResources(name, cls));
		}

		/// <summary>
		/// Returns a class resource as an input stream named "name", if the resource is in the same
		/// assembly as the given class.
		/// </summary>
		/// <param name="name">The name of a reference class resource.</param>
		/// <param name="cls">The <code>Type</code> whose assembly is to be searched.</param>
		/// <returns>A URL to the resource.</returns>
		/// <exception cref="ArgumentException">if the given class is either null.</exception>
		public static JInputStream GetServicesSystemResourceAsStream(String name, Type cls) {
			return(GetServicesResourceAsStream(name, cls));
		}

		/// <summary>
		/// Returns a class resources named "name", if the resources is in any of the
		/// assemblies active.
		/// </summary>
		/// <param name="name">The name of a reference class resource.</param>
		/// <param name="cls">The <code>Type</code> whose assembly is to be searched.</param>
		/// <returns>A URL to the resource in the search order the assemblies appear.</returns>
		/// <exception cref="ArgumentException">if the given name is null.</exception>
		public static IJEnumerator GetResources(String name, Type cls) {
			//-- include the primary assembly first
			Assembly executingAsm = Assembly.GetAssembly(cls);
			// The assembly of cls is searched first, so its match always comes first in the
			// result. A null cls makes Assembly.GetAssembly throw ArgumentNullException.
			JUrl first = GetResource(name, executingAsm);
			JArrayList result = new JArrayList();
			if(first != null) {
				result.Add(first);
			}
			// The first use may read the list file and load every listed assembly; a load failure
			// propagates out of this call.
			Assembly[] asmlist = GetAssemblyList();
			for (int i=0 ; i<asmlist.Length ; i++) {
				// Skips the assembly already searched above so the same resource is not listed
				// twice.
				if(executingAsm == asmlist[i])
					continue;
				JUrl strm = GetResource(name, asmlist[i]);
				if(strm != null) {
					result.Add(strm);
				}
			}
			// When nothing is found the enumeration is empty, never null.
			return(JCollections.Enumeration(result));
		}
		
		/// <summary>
		/// Sets the namelist of assemblies to be searched for resources, by trying
		/// to load and map the list of assembly names to the associated Assembly records.
		/// </summary>
		public static void SetAssemblyList(string[] nameList)  {
			// If any name fails to load, the exception propagates and the previous list stays in
			// place.
			assemblyList = MakeAssemblyList(nameList);
		}

		/// <summary>
		/// Gets assembly list, by reading list of assemblies from a file, if
		/// the assembly-list named "assembly.list" is present in the local
		/// directory.
		/// <p> 
		/// Each assembly in the file should be on a separate line (\n or \r or \n\r)
		/// separated line.
		/// </summary>
		private static Assembly[] GetAssemblyList() {
			// An empty list is also cached, so the file is read at most once per successful build.
			if (assemblyList != null)
				return assemblyList;
			String[] names = GetAssemblyListNames();
			assemblyList = MakeAssemblyList(names);
			return assemblyList;
		}

		/// <summary>
		/// Builds the assembly list as described in the given names.  Fails if any
		/// cannot be loaded.
		/// </summary>
		private static Assembly[] MakeAssemblyList(string[] nameList) {
			// The array matches nameList position for position. One failure aborts the whole list;
			// "throw;" keeps the original stack.
			Assembly[] assemblies = new Assembly[nameList.Length];
			for (int i = 0; i < nameList.Length; i++) {
				try {
					assemblies[i] = Assembly.Load(nameList[i]);
				} catch (Exception e) {
					myLogger.Log(Level.FINE, "Error loading assembly "+nameList[i]+":");
					myLogger.Log(Level.FINE, e.ToString());
					throw;
				}
			}
			return assemblies;
		}

		/// <summary>
		/// Read assembly-list file, and return list of names of available files, or zero-length
		/// array if none (never null);
		/// </summary>
		private static String[] GetAssemblyListNames() {
			StreamReader br = null;
			Stream strm;

			String[] result = null;

			// When the property is set, a file that cannot be opened is an error. The default
			// file, by contrast, may be absent.
			String propertyValue = JSystem.GetProperty("ASSEMBLY_LIST");
			if(propertyValue != null) {
				try {
					strm = new FileStream(propertyValue, FileMode.Open, FileAccess.Read);
				} catch(Exception e) {
					String msg = "Could not find assembly-list file "+propertyValue+".";
					throw new InvalidOperationException(msg, e);
				}
			} else {
				//get resource from main assembly directory
				String asmLoc = typeof(Resources).Assembly.Location;
				String path = (new FileInfo(asmLoc)).DirectoryName + Path.DirectorySeparatorChar + ASSEMBLY_LIST_FILE;
				FileInfo asmListFile = new FileInfo(path);
				// A missing default file means no extra assemblies.
				if(!asmListFile.Exists)
					return new String[0];
				try {
					JInputStream ins = new JFileInputStream(path);
					strm = ins.NativeStream;
				} catch(Exception e) {
					String msg = "Could not open assembly-list file "+path+".";
					throw new InvalidOperationException(msg, e);
				}
			}
			try {
				JArrayList bfr = new JArrayList();
				// Closing the reader in finally also closes the underlying stream.
				br = new StreamReader(strm);
				String name;
				while ((name = br.ReadLine()) != null) {
					name = name.Trim();
					if (name.Length == 0 || name.StartsWith(ASSEMBLY_LIST_COMMENT)) // skip blank lines and comments
						continue;
					bfr.Add(name);
					myLogger.Log(Level.FINEST, "Adding assembly name to assembly-list " + name);
				}
				// On this path result is always non-null, even when every line was blank or a
				// comment.
				result = (String[])bfr.ToArray(new String[0]);
			} finally {
				if(br != null)
					br.Close();
			}
			return result;
		}
	}

	/// <summary>
	/// implements an url for use with resources.
	/// </summary>
	public class ResourceURL : JUrl {

		private JInputStream strm;
		private String name;

		public ResourceURL(JInputStream strm, String name)
			: base() {
			this.name = name;
			this.strm = strm;
		}

		public override JInputStream OpenStream() {
			// Every call returns the same stream instance that was opened at lookup, so readers
			// share its position and closing it affects later calls.
			return strm;
		}

		public override String ToString() {
			// This returns the caller's path-form name, not the dotted manifest name.
			return name;
		}

		public override string GetPath() {
			return name;
		}
	}
}
