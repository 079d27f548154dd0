// Stand-in for the ANTLR 2 C# runtime class antlr.Parser: the base of a parser, reading tokens
// with any lookahead from a TokenStream and keeping the tree it builds.
using System.Collections;

namespace Antlr
{
	public abstract class Parser
	{
		private TokenStream Input;
		private ArrayList Lookahead = new ArrayList();
		protected ASTFactory astFactory = new ASTFactory();
		protected Collections.AST returnAST;
		protected string[] tokenNames;

		protected Parser(TokenStream input)
		{
			Input = input;
		}

		/// <summary>The i-th token ahead, from 1.</summary>
		public virtual Token LT(int i)
		{
			while (Lookahead.Count < i)
				Lookahead.Add(Input.NextToken());
			return (Token) Lookahead[i - 1];
		}

		/// <summary>The type of the i-th token ahead, from 1.</summary>
		public virtual int LA(int i)
		{
			return LT(i).getType();
		}

		public virtual void Consume()
		{
			LT(1);
			Lookahead.RemoveAt(0);
		}

		/// <summary>Consumes the next token, which must have type t.</summary>
		public virtual Token Match(int t)
		{
			Token token = LT(1);
			if (token.getType() != t)
				throw new RecognitionException("expecting " + TokenName(t) + ", found '" + token.GetText() + "'", token);
			Consume();
			return token;
		}

		protected virtual string TokenName(int t)
		{
			return (tokenNames != null && t >= 0 && t < tokenNames.Length) ? tokenNames[t] : t.ToString();
		}

		public virtual Collections.AST GetAST()
		{
			return returnAST;
		}

		public virtual string[] GetTokenNames()
		{
			return tokenNames;
		}
	}
}
