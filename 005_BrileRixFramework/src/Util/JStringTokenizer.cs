/*
 * Splits a string into tokens once, at construction, and stores them in an array. It then hands
 * them out through a cursor that starts at -1. Consecutive delimiters never produce empty tokens.
 * When returnDelims is set, each delimiter character also becomes a one-character token.
 */
using System;

namespace BrileRix.Framework.Util
{
	public class JStringTokenizer: IJEnumerator 
	{
		private String theString;
		private string[] theTokens;
		private int curToken;
		/// <summary>
		/// The default delimiters are newline, carriage return, space, form feed and tab.
		/// </summary>
		private char[] delimiters = "\n\r \f\t".ToCharArray();
		private bool returnDelims = false;

		public JStringTokenizer(String str) 
		{
			theString = str;
			initTokens();
		}

		public JStringTokenizer(String str, String delims) 
		{
			// This can be very memory intensive for large strings
			theString = str;
			delimiters = delims.ToCharArray();
			initTokens();
		}

		public JStringTokenizer(String str, String delims, bool returnDelims) 
		{
			// This can be very memory intensive for large strings
			theString = str;
			delimiters = delims.ToCharArray();
			this.returnDelims = returnDelims;
			initTokens(returnDelims);
		}

		private void initTokens()
		{			
			bool emptyStr=false;
			curToken = -1;
			// Split leaves an empty string between adjacent delimiters, so "a,,b" with "," gives
			// "a", "", "b". The scan rebuilds the array only if such an empty string is present.
			theTokens = theString.Split(delimiters);
			for(int c = 0;c < theTokens.Length;c++)
			{				
				if(theTokens[c]==null || theTokens[c].Length==0)
				{
					emptyStr = true;
					break;
				}
			}
						
			if(!emptyStr)
				return;
			
			JArrayList tokenList = new JArrayList(theTokens.Length);
		   
			//Remove empty tokens
			for(int i=0;i<theTokens.Length;i++)
			{				
				if( (theTokens[i]==null) || (theTokens[i].Length==0))
					continue;
						  
				tokenList.Add(theTokens[i]);
			}

			theTokens = new String [0];
			theTokens = (String[]) tokenList.ToArray(theTokens);
		}

		private void initTokens(bool returnDelims) 
		{		  		  
			int start, end,streamLength;
			String word;

			curToken = -1;
									 	
			if (returnDelims == false) 
			{
				initTokens();
				return;
			}
			
			JArrayList tokenList = new JArrayList();

			start=0;								
			streamLength = theString.Length;
			// Each match adds the text before the delimiter if it is non-empty, then the delimiter
			// itself. "a,,b" with "," gives "a", ",", ",", "b", and the tail "b" is added after
			// the loop.
			while((start < streamLength) && (( end = theString.IndexOfAny(delimiters, start))!=-1))
			{                
				word = theString.Substring(start,end-start);			
				//Note: String.Equals() method throws NullReferenceException
				if( (word!=null) && (word.Length>0))
					tokenList.Add(word);
				
				word = theString.Substring(end,1);							
				//Note: String.Equals() method throws NullReferenceException
				if( (word!=null) && (word.Length>0))
					tokenList.Add(word);							
				
				start=end+1;				
			}

			if(start<streamLength)
			{
				word=theString.Substring(start,streamLength-start);
				tokenList.Add(word);		
			}
			
			theTokens = new String [0];
			theTokens =(String[]) tokenList.ToArray(theTokens);
		}

		// Enumeration implementation
		public bool HasMoreElements() 
		{
			return HasMoreTokens();
		}

		// Enumeration implementation
		public Object NextElement() 
		{
			return NextToken();
		}

		public int CountTokens() 
		{
			// The count of tokens not yet returned. For 3 tokens before any NextToken call it is 3
			// - (-1) - 1 = 3.
			return(theTokens.Length - curToken - 1);
		}
			
		public bool HasMoreTokens() 
		{
			if(curToken<theTokens.Length-1)
				return true;

			return false;
		}

		public String NextToken() 
		{
			// The cursor moves before the bounds check.
			curToken++;
			if (curToken < theTokens.Length)
				return theTokens[curToken];
			else
				throw new InvalidOperationException("No more tokens left.");
		}
	}
}
