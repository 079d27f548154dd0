namespace BrileRix.Xmlaccess.Xpdc 
{
    using System;

    using BrileRix.Framework.Lang;
    using BrileRix.Util.Text.Parse;
    using BrileRix.Xmlaccess.Intrinsics;
    /// <summary>
    /// Splits a path destination into punctuation, NCName, integer and unknown tokens.
    /// </summary>
    public class XPDLexer: LexerBase
    {
        internal XPDLexer(String str): base(str)
        {

        }

        /// <summary>
		/// Grabs the next token from the source filtering white-space.
		/// </summary>
		/// <remarks>
		/// Does not throw an exception when false ending tokens are seen.
		/// </remarks>
		/// <returns>A soft token representing the current lexical token.</returns>
		public override Token SoftNextToken()
		{
			// ntBegin is -1 while no name or number is being collected; otherwise it is where that
			// run started.
			int ntBegin = -1;
			Token = null;

			while (Token == null)
			{
				if (!(Pos < End))
				{
					if (ntBegin != -1)
					{
						Token = GetTypeAndToken(ntBegin, Pos);
					}

					break;
				}

				char ch = Source[Pos];

				switch (ch)
				{
					case '\t':
					case '\n':
					case '\r':
					case ' ' :

						// A whitespace or punctuation character ends a pending run without being
						// consumed, so the next call sees it again as a separator.
						if (ntBegin != -1)
						{
							Token = GetTypeAndToken(ntBegin, Pos);
							ntBegin = -1;
						}
						else
						{
							Pos++;
						}

						break;

					case '(':
					case ')':
					case '[':
					case ']':
					case '!':
					case '=':
					case '/':

						if (ntBegin != -1)
						{
							Token = GetTypeAndToken(ntBegin, Pos);
							ntBegin = -1;
						}
						else
						{
							Token = GetToken(XPDParser.PUNCT, Pos, Pos + 1);
							Pos++;
						}

						break;

					// A colon outside a run is emitted as either a one-character ":" or a
					// two-character "::" token; inside a run it ends the run, so a:b lexes as a,
					// :, b.
					case ':':
						if (ntBegin == -1)
						{
							// unlike qnames, the xpd expression spec requires us to
							// tokenize the :: pseudo-axis delimiter 

							int si = Pos;
							char charNext = (Pos + 1 < End) ? Source[Pos + 1] : '\0';

							if (charNext == ':')
							{
								// consume the other colon if it's there.
								Pos++;
							}
							Token = GetToken(XPDParser.PUNCT, si, ++Pos);
						}
						else
						{
							Token = GetTypeAndToken(ntBegin, Pos);
							ntBegin = -1;
						}

						break;

					default:
						if (ntBegin == -1)
						{
							ntBegin = Pos;
						}
						else
						{
							Pos++;
						}
						break;
				}
			}

			return Token;
		}

		/// <summary>
		/// Creates a specific token given a start/end position in our source.
		/// </summary>
		/// <param name="tStart">The start of the token.</param>
		/// <param name="tEnd">The end of the token.</param>
		/// <returns>The specific token of appropriate type.</returns>
		private Token GetTypeAndToken(int tStart, int tEnd)
		{
			int type = XPDParser.UNKNOWN;
			String lexeme = StringSupport.Substring(Source, tStart, tEnd);

			// A run that is neither a valid NCName nor all digits becomes UNKNOWN, which
			// ExpectLike later rejects.
			if (XMLChar.IsValidNCName(lexeme))
			{
				type = XPDParser.NCNAME;
			}
			else
			{
				type = XPDParser.INTEGER;
				
				for (int i = 0, n = lexeme.Length; i < n; i++)
				{
					if (!char.IsDigit(lexeme[i]))
					{
						type = XPDParser.UNKNOWN;
						break;
					}
				}
			}

			return new Token(type, lexeme);
		}
	}
}
