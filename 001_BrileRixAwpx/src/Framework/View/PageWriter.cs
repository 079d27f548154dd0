using System;
using BrileRix.Awpx.Page;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Xmlaccess.Xml;
using JStringWriter = BrileRix.Framework.IO.JStringWriter;

namespace BrileRix.Awpx.Framework.View
{
	/// <summary>The primary AWPX buffering writer, responsible for entering Page context into an intermediary buffer, which
	/// ultimately is written by a root "ServletWriter" (wrapper).
	/// <p>FEATURES:
	/// <br/>1. XML Pretty-Printing Indentation of the emitted response based on the current indent level
	/// <br/>2. \n Buffer atomicity -- always writes what it assumes is a complete, indented line out to its original parent stream</summary>
	public abstract class PageWriter:JWriter
	{
		/// <summary>The buffer</summary>
		private JStringWriter Buffer;
		/// <summary>The writer</summary>
		private JWriter Writer;
		
		// for tracking indents.
		//
		public const System.String INDENT_INCREMENT = "  ";
		/// <summary>
		/// True while the buffer ends with a newline and indentation that WriteLine itself wrote
		/// and nothing else has followed.
		/// </summary>
		private bool ImmediatePriorWriteLine;
		/// <summary>
		/// Indent level used for the trailing indentation, so later WriteLine calls can widen or
		/// trim it instead of starting another line.
		/// </summary>
		private int ImmediatePriorIndentLevel;
		
		public PageWriter(JWriter writer)
		{
			_AP_Init();
			Writer = writer;
		}
		
		/* JSDOC
		* method: getRoot
		* synopsis: Return the root/ultimate AWPX extended buffer responsible for writing the response
		* return: a {@link RootPageWriter}
		* see: <a href="RootPageWriter.html">RootPageWriter</a>
		*/
		public abstract RootPageWriter GetRoot();
		/* JSDOC
		* method: getWriter
		* synopsis: Returns the original response stream writer
		* return: a Java {@link java.io.Writer}
		*/
		protected internal virtual JWriter GetWriter()
		{
			return Writer;
		}

		/* JSDOC
		 * method: getBuffer
		 * synopsis: Return the string buffer maintained by this writer for
		 * 		fragments of partial lines.
		 */
		private JStringWriter GetBuffer()
		{
			return Buffer;
		}

		/* JSDOC
		 * method: setUseIndent
		 * synopsis: Set a pretty-printing indentation flag in the root buffered writer 
		 * param: useIndent that either enables or disables the flag
		 * see: RootPageWriter
		 */
		public abstract void SetUseIndent(bool useIndent);
		/* JSDOC
		 * method: isUseIndent
		 * synopsis: Get a flag honored at the root level for writing nicely indented/"pretty-printed" XML markup to matchup
		 * with current page frame indendation
		 * return: <code>true</code> to perform output indentation
		 */
		public abstract bool IsUseIndent();
		
		/* JSDOC
		* method: setSkip
		* synopsis: Set the skip flag, which is honored at the root AWPX level to avoid writing tag body output into the response
		* see: RootPageWriter
		* param: <code>true</code> to avoid writing
		*/
		public abstract void SetSkip(bool skip);
		/* JSDOC
		* method: isSkip
		* synopsis: Whether the skip flag is set, honored at the root level to avoid writing tag body output.
		* return: <code>true</code> if we must avoid invoking the renderer
		*/
		public abstract bool IsSkip();
		
		/* JSDOC
		 * method: incrementIndentLevel
		 * synopsis: Increment the page frame indendation by two again
		 * return: nothing
		 */
		public abstract void IncrementIndentLevel();
		/* JSDOC
		 * method: decrementIndentLevel
		 * synopsis: Decrement the page frame indendation by two again
		 * return: nothing
		 */
		public abstract void DecrementIndentLevel();
		/* JSDOC
		 * method: getIndentLevel
		 * synopsis: Return the integer amount that both represents the tag frame "stack depth" and represents how much indenting
		 * 		in characters should be performed during "pretty-printing"
		 * return: an int representing the page frame indendation 
		 */
		public abstract System.Int32 GetIndentLevel();
		
		/* JSDOC
		* method: close
		* synopsis: Close the associated stream
		* return: nothing
		*/
		public  override void Close()
		{
			// Close only flushes; the underlying writer stays open for the other writers in the
			// chain.
			Flush();
		}
		
		/* JSDOC
		 * method: flush
		 * synopsis: Close the current string buffer and sque down a string buffer entry to the completed buffer
		 * return: nothing
		 */
		public override void Flush()
		{
			try
			{
				// The whole buffer, partial line included, goes to the parent writer and is then
				// emptied; an I/O error leaves the buffer as it was.
				GetWriter().Write(GetBuffer().ToString());
				ClearBuffer();
			}
			catch (System.IO.IOException)
			{
				/* Ignore I/O errors on flush */
			}
		}
		
		/* JSDOC
		* method: write
		* synopsis: Write an array of characters
		* return: nothing
		* param: cbuf the char buffer
		*/
		public  override void Write(System.Char[] cbuf)
		{
			Write(cbuf, 0, cbuf.Length);
		}
		
		/* JSDOC
		* method: write 
		* synopsis: Write a single unicode character into the underlying page write buffer
		* return: nothing
		* param: c the character
		*/
		public  override void Write(System.Int32 c)
		{
			this.Write(new System.Char[]{(System.Char) c});
		}
		
		/* JSDOC
		* method: write
		* synopsis: Write a "string literal", representing the active string parameter
		* return: nothing
		* param: str a string
		*/
		public  override void Write(System.String str)
		{
			Write(str.ToCharArray());
		}
		
		/* JSDOC
		* method: write(2)
		* synopsis: Write a given "string literal", representing the active string parameter
		* return: nothing
		* param: str a string
		* param: off offset
		* param: len length
		*/
		public  override void Write(System.String str, System.Int32 off, System.Int32 len)
		{
			Write(str.ToCharArray(), off, len);
		}
		
		/* JSDOC
		* method: write (4)
		* synopsis: Write a the content of a character array over whichever offset and length was specified
		* return: nothing
		* param: cbuf the char array
		* param: off offset
		* param: len length
		*/
		public  override void Write(System.Char[] cbuf, System.Int32 off, System.Int32 len)
		{
			// While skip is set, body text is dropped completely and the newline tracking state is
			// left unchanged.
			if (IsSkip())
			{
				/* Skip body of this tag because handler doesn't want it (bug 4333) */
				return ;
			}
			
			GetBuffer().Write(cbuf, off, len);
			
			/* Indicate no longer writing a newline back to back, so next \n write will
			* start fresh buffer.
			*/
			ImmediatePriorWriteLine = false;
			// Any ordinary text ends the run of newlines, so the next WriteLine starts a new line
			// rather than adjusting indentation.
			ImmediatePriorIndentLevel = 0;
		}
		
		/* JSDOC
		* method: clearBuffer
		* synopsis: Reset the buffer
		*/
		public virtual void ClearBuffer()
		{
			System.Text.StringBuilder buf = GetBuffer().GetBuffer();
			StringBufferSupport.Delete(buf, 0, buf.Length);
		}
		
		/// <summary>
		/// Removes the last lastNChars characters; a count larger than the buffer length would give
		/// a negative start, which is why WriteLine checks the length before calling this.
		/// </summary>
		public virtual void ClearBuffer(System.Int32 lastNChars)
		{
			System.Text.StringBuilder buf = GetBuffer().GetBuffer();
			System.Int32 mark = buf.Length - lastNChars;
			StringBufferSupport.Delete(buf, mark, buf.Length);
		}
		
		public virtual void WriteEscapedText(System.String text)
		{
			// A lone newline is treated as a line break with indentation, not as text, so it is
			// never escaped.
			if (text.Length == 1 && text[0] == '\n')
			{
				/* JSPv2, pgs 1-123 & 1-124:
				* Newline at end of tag should be omitted this time, but output next time.
				* We only get newlines by themselves when the tag handler explicity
				* prints a newline--(and we are executing such a statement).
				*/
				WriteLine();
				return ;
			}
			
			System.Text.StringBuilder escapedTemplate = new System.Text.StringBuilder(text.Length);
			BrileRix.Xmlaccess.Xml.XMLCreator.AppendText(escapedTemplate, text);
			Write(escapedTemplate.ToString());
		}
		
		/* JSDOC
		 * method: writeLine
		 * synopsis: Writes a line terminator and the whitespace indentation for the current indent level
		 * into the buffer, and tracks the indentation level.
		 */
		public virtual void WriteLine()
		{
			System.Int32 i;
			
			// Without indentation enabled, line breaks that come through here are dropped
			// entirely.
			if (IsSkip() || !IsUseIndent())
			{
				return ;
			}
			
			// Runs of WriteLine calls collapse into a single newline whose indentation follows the
			// latest level.
			if (ImmediatePriorWriteLine == false)
			{
				/* If not directly behind prior newlines, note that we have now
				* started printing whitespace.
				*/
				GetBuffer().Write('\n');
				
				// Two spaces per level; at level 3 this writes "\n" followed by 6 spaces.
				for (i = GetIndentLevel(); i > 0; --i)
				{
					GetBuffer().Write(INDENT_INCREMENT);
				}
				
				// save for next time
				ImmediatePriorWriteLine = true;
				ImmediatePriorIndentLevel = GetIndentLevel();
			}
			else if (ImmediatePriorIndentLevel < GetIndentLevel())
			{
				/* Increase the indentation for next time. */
				for (i = GetIndentLevel() - ImmediatePriorIndentLevel; i > 0; --i)
				{
					GetBuffer().Write(INDENT_INCREMENT);
				}
			}
			else if (ImmediatePriorIndentLevel > GetIndentLevel())
			{
				/* Decrease the indentation for next time. */
				
				System.Int32 amountToClear = (ImmediatePriorIndentLevel - GetIndentLevel()) * INDENT_INCREMENT.Length;
				
				// When the buffer holds no more than the indentation to remove, the whole buffer
				// is cleared instead of cutting past its start.
				if (GetBuffer().GetBuffer().Length > amountToClear)
				{
					// not going to zero indentation level
					ClearBuffer(amountToClear);
				}
				else
				{
					// writing decrease to indentation leval zero
					ClearBuffer();
				}
			}
			// Recorded in every branch so that the next call compares against the indentation now
			// at the end of the buffer.
			ImmediatePriorIndentLevel = GetIndentLevel();
		}
		
		/* JSDOC
		* method: writeLiteralText
		* synopsis: Writes the text as is, or ends a line via {@link #writeLine} if the text is a single newline
		* param: text the text
		*/
		public virtual void WriteLiteralText(System.String text)
		{
			// As in WriteEscapedText, a lone newline goes through WriteLine; other text is written
			// without XML escaping.
			if (text.Length == 1 && text[0] == '\n')
			{
				/* JSPv2, pgs 1-123 & 1-124:
				* Newline at end of tag should be omitted this time, but output next time.
				* We only get newlines by themselves when the tag handler explicity
				* prints a newline--(and we are executing such a statement).
				*/
				WriteLine();
				return ;
			}
			
			Write(text);
		}

		static PageWriter()
		{
		}

		private void _AP_Init()
		{
			Buffer = new JStringWriter();
			Writer = null;
			ImmediatePriorWriteLine = false;
			ImmediatePriorIndentLevel = 0;
		}
	}
}
