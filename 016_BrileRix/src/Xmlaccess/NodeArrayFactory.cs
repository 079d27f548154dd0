using System;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Xmlaccess
{
	/// <summary>
	/// Creates NodeArray instances.
	/// 
	/// This class exists because the NodeArray constructors can not be made public.
	/// </summary>
	public class NodeArrayFactory
	{
		/// <summary>
		/// All members are static, and the private constructor prevents instances.
		/// </summary>
		private NodeArrayFactory() {}


		/// <summary>
		/// Responsible for creating a NodeArray instance for the given document finder.
		/// </summary>
		public static NodeArray Create(DocumentFinder finder)
		{
			// Each call returns a new NodeArrayImpl bound to the given finder.
			return new NodeArrayImpl(finder);
		}

		/// <summary>
		/// Returns the top level node from the DocumentFinder
		///
		/// </summary>
		/// <param name="finder">	the document finder
		///
		/// </param>
		/// <returns> NodeArray root.
		///
		/// </returns>
		public static NodeArray GetTopNode(DocumentFinder finder)
		{
			// The three GetTopNode overloads pass straight through to NodeArrayImpl. They differ
			// only in how the document is named: not at all, by a plain name, or by a QName.
			return NodeArrayImpl.GetTopNode(finder);
		}

		/// <summary>
		/// Returns the top level node from the DocumentFinder with a given name.
		///
		/// </summary>
		/// <param name="finder">	the document finder
		///
		/// </param>
		/// <returns> NodeArray root of applying a document find.
		///
		/// </returns>
		public static NodeArray GetTopNode(DocumentFinder finder, System.String docName)
		{
			return NodeArrayImpl.GetTopNode(finder, docName);
		}


		/// <summary>
		/// Returns the top level node from the DocumentFinder with a given namespace name.
		///
		/// </summary>
		/// <param name="finder">	the document finder
		///
		/// </param>
		/// <returns> NodeArray root of applying a document find.
		///
		/// </returns>
		public static NodeArray GetTopNode(DocumentFinder finder, QName docName)
		{
			return NodeArrayImpl.GetTopNode(finder, docName);
		}
	}
}
