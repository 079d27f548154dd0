/*
 * Keeps parser tokens in a growable array used as a stack and addressed from the top. Shift pushes
 * and Reduce pops a count. Token, HasToken and HasTokenLike read by distance from the top, where 0
 * is the most recent token.
 */
using System;

using System.Text;

using BrileRix.System_Mappings;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;

namespace BrileRix.Util.Text.Parse
{
  public class TokenStack
  {
    int Pos;
    Token[] Tokens;

    public TokenStack()
    {
      _AP_Init();
    }

    /// <summary>
    /// When full, the array doubles, copying the live entries; from the initial 10 it grows to 20,
    /// then 40.
    /// </summary>
    public virtual void Shift( Token t )
    {
      if( Pos	     >= Tokens.Length )
      {
	Token[] newTokens = new Token[ 2*Tokens.Length ];
	for( int i = 0; i < Pos; i++ )
	  newTokens[ i ] = Tokens[ i ];

	Tokens	    = newTokens;
      }

      Tokens[ Pos++ ] = t;
    }

    /// <summary>
    /// Only moves Pos back, so the dropped entries stay in the array until Shift overwrites them.
    /// </summary>
    public virtual void Reduce( int positions )
    {
      Pos  -= positions;
    }

    /// <summary>
    /// The index is Pos - relativePos - 1, so with three tokens, 0 reads slot 2 and 2 reads slot 0.
    /// </summary>
    public virtual Token Token( int relativePos )
    {
      if( relativePos >= Pos )
	throw new InvalidOperationException( "illegal TokenStack parser state: token stack underrun" );

      return Tokens[ Pos - relativePos - 1 ];
    }

    public virtual int Size()
    {
      return Pos;
    }

    /// <summary>
    /// Counts down, so lexemes are joined oldest first: with positions 3, it appends the tokens at
    /// distances 2, 1, then 0 from the top.
    /// </summary>
    public virtual string AsText( int positions )
    {
      System.Text.StringBuilder	buf = new System.Text.StringBuilder();

      while( positions > 0 )
      {
	BrileRix.System_Mappings.StringBuilder.append( buf, this.Token( --positions ).Lexeme );
      }

      return buf.ToString();
    }

    /// <summary>
    /// Returns false instead of throwing when the stack holds too few tokens.
    /// </summary>
    public virtual bool HasToken( int relativePos, int number, string lexeme )
    {
      if( relativePos >= Pos )
	return false;

      return this.Token( relativePos ).IsToken( number, lexeme );
    }

    public virtual bool HasTokenLike( int relativePos, int number )
    {
      if( relativePos >= Pos )
	return false;

      return this.Token( relativePos ).IsTokenLike( number );
    }

    private void _AP_Init() 
    {
      Pos	    = 0;
      Tokens	    = new Token[ 10 ];
    }
    
  }
}
