using System;

using BrileRix.Framework.Lang;

namespace BrileRix.Util.Text.Parse
{
/*
    <methodSet src="text/parse/Token.java"/>
    <memberSet>
        <m	name="IsToken(number: int, lexeme: String): boolean"	type="method" abstractness="concrete"	visibility="public"/>
        <m	name="IsTokenLike(number: int): boolean"	type="method" abstractness="concrete"	visibility="public"/>
        <m	name="Lexeme: String"	type="field"/>
        <m	name="Number: int"	type="field"/>
        <m	name="Token(number: int, lexeme: String)"	type="constructor"	visibility="public"/>
    </memberSet>
*/
    public class Token
    {
        public int Number;
        public string Lexeme;

        public Token(int number, String lexeme)
        {
            Number = number;
            Lexeme = lexeme;
        }

        ///<summary>Determines if this token has the given number</summary>
        public virtual bool IsTokenLike(int number)
        {
            return Number == number;
        }

        ///<summary>Determines if this token has the given number and lexeme</summary>
        public virtual bool IsToken(int number, String lexeme)
        {
            // The number is checked first; the lexeme only matters when numbers match.
            if (Number != number)
                return false;

            // A null lexeme argument matches only a token whose own lexeme is null.
            if (lexeme == null)
                return Lexeme == null;

            return lexeme.Equals(Lexeme);
        }
    }
}
