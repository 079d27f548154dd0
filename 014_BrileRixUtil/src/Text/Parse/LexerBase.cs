using System;

using BrileRix.Framework.Lang;

namespace BrileRix.Util.Text.Parse
{
/*
    <methodSet src="text/parse/LexerBase.java"/>
    <memberSet>
        <m	name="End: int"	type="field"/>
        <m	name="HasMoreTokens(): boolean"	type="method" abstractness="concrete"	visibility="public"/>
        <m	name="LexerBase(String str: Object)"	type="constructor"	visibility="protected"/>
        <m	name="NextToken(): Token"	type="method" abstractness="concrete"	visibility="public"/>
        <m	name="Pos: int"	type="field"/>
        <m	name="SoftNextToken(): Token"	type="method" abstractness="abstract"	visibility="public"/>
        <m	name="Source: String"	type="field"/>
        <m	name="Token: Token"	type="field"/>
        <m	name="UsedText(): String"	type="method" abstractness="concrete"	visibility="public"/>
        <m	name="GetToken(code: int, pos: int, end: int): Token"	type="method" abstractness="concrete"	visibility="protected"/>
	</memberSet>
*/
    public abstract class LexerBase : Lexer
    {
		///<summary> The input of the lexer</summary>
		protected internal string Source;

		///<summary> The token computed from a call to softTokenNext</summary>
		protected internal Token Token;

		///<summary> The position within the input where this lexer currently is</summary>
		protected internal int Pos;
		///<summary> The end of the input (initialized from allocation of Source, but changeable)</summary>
        protected internal int End;

		///<summary> Computes the next token and stores it in Token</summary>
        public abstract Token SoftNextToken();

		///<summary> Create a lexer for the argument String</summary>
        protected internal LexerBase(string str)
        {
			_AP_Init();
			Source = str;
			// A null string throws here; End starts as the whole length, and subclasses may lower
			// it.
			End = str.Length;
        }

		///<summary>
		/// Retrieve the string consumed so far, so UsedText
		/// can tell you where the lexer is at.
		///</summary>
        public virtual String UsedText()
        {
            // Text from the start up to Pos, exclusive; 0 gives an empty string.
            return StringSupport.Substring(Source, 0, Pos);
        }

		///<summary>A relatively public method (not protected!), semantics can vary, but this generally indicates
		/// the instantaneous state of the lexer. If there are more tokens remaining, then it returns true</summary>
        public virtual bool HasMoreTokens()
        {
            // True while Pos is before End, not whether another token can actually be produced.
            return Pos < End;
        }

		/// <summary> A relatively public method (not protected!), the lexer interface. This
		/// transforms the string into a return result.  The abstract method
		/// {@link #SoftNextToken} operates invisibly.
		///
		/// @exception InvalidOperationException if there are no additional tokens present
		///</summary>
        public virtual Token NextToken()
        {
            // SoftNextToken is expected to set Token; a null afterwards means the input is
            // exhausted.
            this.SoftNextToken();

			if (this.Token == null)
				throw new InvalidOperationException("no additional tokens present");

			return this.Token;
        }

		///<summary>Invocable by implementations of softNextToken, this create a token out of a range
		/// within the input and encapsulates it in Token, set the state variable and returns the
		/// result.</summary>
        protected internal virtual Token GetToken(int code, int tBegin, int tEnd)
        {
            // The range is begin inclusive and end exclusive, as for Substring.
            this.Token = new Token(code, StringSupport.Substring(Source, tBegin, tEnd));
            return this.Token;
        }

        void _AP_Init ()
        {
        Pos = 0;
        End = 0;
        }
    }
}
