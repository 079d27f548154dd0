using System;
using BrileRix.Awpx.Page;
using BrileRix.Framework.IO;

namespace BrileRix.Awpx.Framework.View
{
	/// <summary>This imeplementation of {@link PageWriter} provides the delegee methods that allows it to access key root capabilities in the class in a 
	/// way where context-specific details may be understood (e.g. the root skip flag)
	/// </summary>
	public class EmbeddedPageWriter:PageWriter
	{
		
		/* JSDOC
		* constructor
		* param: out the parent page writer
		*/
		public EmbeddedPageWriter(PageWriter @out):base(@out)
		{
		}
		/* JSDOC
		* method: getParent
		* synopsis: Obtain the parent of this {@link PageWriter} tree
		* return: a {@link PageWriter} that is the immediate parent 
		*/
		protected internal virtual PageWriter GetParent()
		{
			// The constructor takes only a PageWriter, so this cast always succeeds.
			return (PageWriter) GetWriter();
		}
		
		/* JSDOC
		* method: getRoot
		* synopsis: The root output stream
		* return: the root output stream {@link RootPageWriter}
		*/
		public override RootPageWriter GetRoot()
		{
			// Walks up the parent chain until a RootPageWriter answers; the cost grows with
			// nesting depth.
			return GetParent().GetRoot();
		}
		
		/* JSDOC
		* inherited
		*/
		public override void  SetUseIndent(bool useIndent)
		{
			// Setting this on any nested writer changes indentation for the whole response.
			GetRoot().SetUseIndent(useIndent);
		}
		
		/* JSDOC
		* inherited
		*/
		public override bool IsUseIndent()
		{
			return GetRoot().IsUseIndent();
		}
		
		/* JSDOC
		* inherited
		*/
		public override void  SetSkip(bool skip)
		{
			// Skip is shared through the root, so one handler turning it on silences every nested
			// writer until it is cleared.
			GetRoot().SetSkip(skip);
		}
		
		/* JSDOC
		* inherited
		*/
		public override bool IsSkip()
		{
			return GetRoot().IsSkip();
		}
		
		/* JSDOC
		* inherited
		*/
		public override void  IncrementIndentLevel()
		{
			GetRoot().IncrementIndentLevel();
		}
		
		/* JSDOC
		* inherited
		*/
		public override void  DecrementIndentLevel()
		{
			GetRoot().DecrementIndentLevel();
		}
		
		/* JSDOC
		* inherited
		*/
		public override System.Int32 GetIndentLevel()
		{
			return GetRoot().GetIndentLevel();
		}
	}
}
