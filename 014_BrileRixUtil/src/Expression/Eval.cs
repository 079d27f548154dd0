using System;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Logging;

namespace BrileRix.Util.Expression
{
	/// <mudd  ver="4.0"  sver="99.1110" msgver="3.0" product="SOAPscope Server" group="Transformation" version="SOAPscope Server 10.5 (MS .Net Framework 1.1)" >
	///   <abstract>
	///     Token is an element in a tokenized Expression. Token is an
	///     abstarct class that models a component of the Expression.  All
	///     components have a type (that can be acquired by calling the
	///     getTokenType method), and a column (which can be acquired by
	///     calling the getColumn method).
	///   </abstract>
    /// </mudd>
	public abstract class Token {
		/// <var name="OPERAND" type="int" static="true">
		///   <abstract>
		///     Operand token type
		///   </abstract>
		/// </var>
		public const int OPERAND = 1;
		/// <var name="OPERATOR" type="int" static="true">
		///   <abstract>
		///     Operator token type
		///   </abstract>
		/// </var>
		public const int OPERATOR = 2;
		
		/// <var name="Column" type="int" static="false">
		///   <abstract>
		///     The column that the Token starts at
		///   </abstract>
		/// </var>
		protected internal int Column;
		
		/// <function name="getTokenType" returns="int">
		///     The getTokenType method returns one of the token type
		///     constant values defined in this class.  Subclasses must override
		///     this method.
		/// </function>
		public virtual int GetTokenType() {
			// Base tokens report -1, which matches neither OPERAND nor OPERATOR.
			return -1;
		}

		/// <function name="getColumn" returns="int">
		///     The getColumn method returns the column that the Token begins
		///     at in the Expression.
		/// </function>
		public virtual int GetColumn() {
			return(Column);
		}
		/// <function name="getPrecedence" returns="int">
		///     The getPrecedence method returns the precedence of the Token.
		///     This method is primarily used by OperatorToken implementations.
		///     It may be useful for other classes, so OperandTokens return 0
		///     precedence.
		/// </function>
		public virtual int GetPrecedence() {
			return 0;
		}
	} // Token
	
	/// <mudd  ver="4.0"  sver="99.1110" msgver="3.0" product="SOAPscope Server" group="Transformation" version="SOAPscope Server 10.5 (MS .Net Framework 1.1)" >
	///   <abstract>
	///     OperandToken is an element in a tokenized Expression. It models an
	///     Operand in the Expression.  An Operand is either a literal or a
	///     variable. A function reference is also treated as an Operand.  The
	///     classes that use tokenized expressions only concern themselves
	///     with Operands and Operators. Unary and Binary operators are also
	///     type Operand.  OperandTokens can represent string, floating point,
	///     boolean, and variables.
	///   </abstract>
    /// </mudd>
	public class OperandToken : Token {
		/// <var name="STR" type="int" static="true">
		///   <abstract>
		///     String Operand type
		///   </abstract>
		/// </var>
		public const int STR				= 1;
		/// <var name="FLOAT" type="int" static="true">
		///   <abstract>
		///     Floating point Operand type
		///   </abstract>
		/// </var>
		public const int FLOAT				= 2;
		/// <var name="VAR" type="int" static="true">
		///   <abstract>
		///     Variable Operand type
		///   </abstract>
		/// </var>
		public const int VAR				= 3;
		/// <var name="FUNC" type="int" static="true">
		///   <abstract>
		///     Function Operand type
		///   </abstract>
		/// </var>
		public const int FUNC				= 4;
		/// <var name="UNDEFINED" type="int" static="true">
		///   <abstract>
		///     Undefined Operand type
		///   </abstract>
		/// </var>
		public const int UNDEFINED			= 5;
		/// <var name="NOVALUE" type="int" static="true">
		///   <abstract>
		///     A value that the transform engine can treat as NULL (no value)
		///   </abstract>
		/// </var>
		public const int NOVALUE			= 6;
		/// <var name="BOOL" type="int" static="true">
		///   <abstract>
		///     Boolean Operand type
		///   </abstract>
		/// </var>
		public const int BOOL				= 7;
		/// <var name="OBJ" type="int" static="true">
		///   <abstract>
		///     Object Operand type
		///   </abstract>
		/// </var>
		public const int OBJ				= 8;
		/// <var name="FIXED" type="int" static="true">
		///   <abstract>
		///     Fixed point Operand type
		///   </abstract>
		/// </var>
		public const int FIXED				= 9;
		
		/// <var name="OperandType" type="int" static="false">
		///   <abstract>
		///		The operand type (Variable, String, etc)
		///   </abstract>
		/// </var>
		private int OperandType;
		
		/// <var name="NumParameters" type="int" static="false">
		///   <abstract>
		///     The number of parameters.  Set for function operands
		///   </abstract>
		/// </var>
		private int NumParameters;
		
		private string ValueAsString;
		private long ValueAsLong;
		private double ValueAsDouble;
		private bool ValueAsBoolean;
		private object ValueAsObject;

		/// <function name="OperandToken" returns="void">
		///     Construct an Operand without a value - this is needed for an
		///     undefined operand, which has a type but no value
		///     
		///     See the other OperadToken constructors for the meaning of the
		///     arguments.
		/// </function>
		public OperandToken(int	_column,
							int	_operandType)
		{		
			// Every typed constructor chains here first, so fields a case does not set keep these
			// defaults: text "0", zero numbers, false and a null object.
			Column				= _column;
			OperandType			= _operandType;

			ValueAsString		= "0";
			ValueAsDouble		= 0.0;
			ValueAsBoolean		= false;
			ValueAsObject		= null;
			ValueAsLong			= 0;
		}

		/// <function name="OperandToken" returns="void">
		///     Construct an Operand from a String.  The _operandType argument
		///     must be one of OperandToken.VAR, OperandToken.STR,
		///     OperandToken.FLOAT, OperandToken.OBJ, OperandToken.UNDEFINED,
		///     OperandToken.BOOL, OperandToken.FUNC, or OperandToken.FIXED
		///
		///     The _column argument is the column where the token was found in
		///     the expression.
		/// </function>
		public OperandToken(int		_column,
							int		_operandType,
							string	value) : this( _column,  _operandType)
		{
			switch (OperandType)
			{
				case VAR:
				case STR:
				case FUNC:
				case UNDEFINED:
				case NOVALUE:
				
					ValueAsString = value;							
					ValueAsObject = value;
					// Only the exact lowercase text "true" gives a true boolean; "True" and "1"
					// are false.
					ValueAsBoolean = value.CompareTo("true") == 0 ? true : false;
					
					// The quick character screen avoids the cost of a parse exception on plain
					// words; text that passes it but still fails to parse falls back to 0.
					if (PossibleNumeric(value))
					{
						try
						{
							// The double and long are parsed separately, so "3.5" gives 3.5 as a
							// double but 0 as a long, because the long parse fails and is caught.
							ValueAsDouble = JDouble.ParseDouble(value);
						}
						catch (FormatException)
						{
							ValueAsDouble = 0.0;
						}
				
						try
						{
							ValueAsLong = JLong.ParseLong(value);
						}
						catch (FormatException)
						{
							ValueAsLong = 0;
						}							
					}
					else
					{					
						ValueAsDouble = 0.0;
						ValueAsLong = 0;
					}
					break;

				case FLOAT:
					try 
					{
						// A FLOAT string that will not parse becomes 0.0 rather than throwing, and
						// then reads as false.
						ValueAsObject = JDouble.ValueOf(value);
					}
					catch (FormatException)
					{
						ValueAsObject = new JDouble(0.0);
					}
					
					ValueAsDouble = ((JDouble) ValueAsObject).DoubleValue();
					// System.Math.Round uses banker's rounding by default, so 2.5 gives 2 and 3.5
					// gives 4 for the long view.
					ValueAsLong = (long) System.Math.Round(ValueAsDouble);
					ValueAsString = JDouble.ToString(ValueAsDouble);
					if (ValueAsDouble != 0.0)
					{
						ValueAsBoolean = true;
					}
					break;	

				case FIXED:
					try 
					{
						// A FIXED string such as "3.7" does not parse as a long and silently
						// becomes 0.
						ValueAsObject = JLong.ValueOf(value);
					}
					catch (FormatException)
					{
						ValueAsObject = new JLong(0);
					}
					
					ValueAsLong = ((JLong) ValueAsObject).LongValue();
					ValueAsDouble = (double) ValueAsLong;
					ValueAsString = JLong.ToString(ValueAsLong);
					if (ValueAsLong != 0)
					{
						ValueAsBoolean = true;
					}
					break;	
				
				case BOOL:
					// Any text other than the exact "true" makes a BOOL false; all four views are
					// then set to matching true or false values.
					ValueAsBoolean = value.CompareTo("true") == 0 ? true : false;
					if (ValueAsBoolean)
					{
						ValueAsString = "true";
						ValueAsObject = JBoolean.TRUE;
						ValueAsDouble = 1.0;
						ValueAsLong = 1;
					}
					else
					{
						ValueAsString = "false";
						ValueAsObject = JBoolean.FALSE;
						ValueAsDouble = 0.0;
						ValueAsLong = 0;
					}
					break;
					
				default:
					// OBJ is rejected by the string constructor; object values must use the object
					// overload.
					throw new System.InvalidOperationException("Illegal operand type " + OperandType);
			} // switch
		} // OperandToken

		/// <function name="OperandToken" returns="void">
		///     Construct an Operand from a double.
		///
		///     The _operandType argument must be OperandToken.STR,
		///     OperandToken.FLOAT, or OperandToken.FIXED.
		///
		///     The _column argument is the column where the token was found in
		///     the expression.
		/// </function>
		public OperandToken(int		_column,
							int		_operandType,
							double	value) : this(_column, _operandType)
		{								
			switch (OperandType)
			{
				case STR:
					ValueAsDouble = value;
					// A STR built from a double keeps the number's text and its numeric views, so
					// it can still take part in numeric comparisons.
					ValueAsLong = (long) System.Math.Round(ValueAsDouble);
					ValueAsString = JDouble.ToString(ValueAsDouble);
					ValueAsObject = ValueAsString;
					if (ValueAsDouble != 0.0)
					{
						ValueAsBoolean = true;
					}
					break;

				case FLOAT:
					ValueAsDouble = value;
					ValueAsLong = (long) System.Math.Round(ValueAsDouble);
					ValueAsString = JDouble.ToString(ValueAsDouble);
					ValueAsObject = new JDouble(ValueAsDouble);
					if (ValueAsDouble != 0.0)
					{
						ValueAsBoolean = true;
					}
					break;	
					
				case FIXED:
					// Rounding happens before the long is stored, so the double view of a FIXED
					// token built from 2.7 is 3.0, not 2.7.
					ValueAsLong = (long) System.Math.Round(value);
					ValueAsDouble = ValueAsLong;
					ValueAsObject = new JLong(ValueAsLong);
					ValueAsString = JLong.ToString(ValueAsLong);
					if (ValueAsLong != 0)
					{
						ValueAsBoolean = true;
					}
					break;	
				
				case BOOL:
					if (value != 0.0)
					{
						ValueAsBoolean = true;
						ValueAsString = "true";
						ValueAsObject = JBoolean.TRUE;
						ValueAsDouble = 1.0;
						ValueAsLong = 1;
					}
					else
					{
						ValueAsBoolean = false;
						ValueAsString = "false";
						ValueAsObject = JBoolean.FALSE;
						ValueAsDouble = 0.0;
						ValueAsLong = 0;
					}
					break;
					
				default:					
					throw new System.InvalidOperationException("Illegal operand type " + OperandType);
			} // switch
		} // OperandToken

		/// <function name="OperandToken" returns="void">
		///     Construct an Operand from a long.  The _operandType argument
		///     must be OperandToken.STR, OperandToken.FLOAT, or
		///     OperandToken.FIXED.  In the case of STR, the FLOAT value of the
		///     token is set from the long.
		///
		///     The _column argument is the column where the token was found in
		///     the expression.
		/// </function>
		public OperandToken(int		_column,
							int		_operandType,
							long	value) : this(_column, _operandType)
		{								
			switch (OperandType)
			{
				case STR:
					ValueAsLong = value;
					ValueAsDouble = ValueAsLong;
					ValueAsString = JLong.ToString(ValueAsLong);
					ValueAsObject = ValueAsString;
					if (ValueAsLong != 0)
					{
						ValueAsBoolean = true;
					}
					break;
					
				case FLOAT:
					ValueAsLong = value;
					ValueAsDouble = ValueAsLong;
					ValueAsString = JDouble.ToString(ValueAsDouble);
					ValueAsObject = new JDouble(ValueAsDouble);
					if (ValueAsDouble != 0.0)
					{
						ValueAsBoolean = true;
					}
					break;	
					
				case FIXED:
					ValueAsLong = value;
					ValueAsDouble = ValueAsLong;
					ValueAsObject = new JLong(ValueAsLong);
					ValueAsString = JLong.ToString(ValueAsLong);
					if (ValueAsLong != 0)
					{
						ValueAsBoolean = true;
					}
					break;	
				
				case BOOL:
					if (value != 0)
					{
						ValueAsBoolean = true;
						ValueAsString = "true";
						ValueAsObject = JBoolean.TRUE;
						ValueAsDouble = 1.0;
						ValueAsLong = 1;
					}
					else
					{
						ValueAsBoolean = false;
						ValueAsString = "false";
						ValueAsObject = JBoolean.FALSE;
						ValueAsDouble = 0.0;
						ValueAsLong = 0;
					}
					break;
					
				default:
					throw new System.InvalidOperationException("Illegal operand type " + OperandType);
			} // switch
		} // OperandToken

		/// <function name="OperandToken" returns="void">
		///     Construct an Operand from a int.  The _operandType argument
		///     must be OperandToken.STR, OperandToken.FLOAT, or
		///     OperandToken.FIXED.  In the case of STR, the FLOAT value of the
		///     token is set from the int.
		///
		///     The _column argument is the column where the token was found in
		///     the expression.
		/// </function>
		public OperandToken(int		_column,
							int		_operandType,
							int		value) : this(_column, _operandType)
		{								
			switch (OperandType)
			{
				case STR:
					ValueAsLong = value;
					ValueAsDouble = ValueAsLong;
					ValueAsString = JLong.ToString(ValueAsLong);
					ValueAsObject = ValueAsString;
					if (ValueAsLong != 0)
					{
						ValueAsBoolean = true;
					}
					break;
					
				case FLOAT:
					ValueAsLong = value;
					ValueAsDouble = ValueAsLong;
					ValueAsString = JDouble.ToString(ValueAsDouble);
					ValueAsObject = new JDouble(ValueAsDouble);
					if (ValueAsDouble != 0.0)
					{
						ValueAsBoolean = true;
					}
					break;	
					
				case FIXED:
					ValueAsLong = value;
					ValueAsDouble = ValueAsLong;
					ValueAsObject = new JLong(ValueAsLong);
					ValueAsString = JLong.ToString(ValueAsLong);
					if (ValueAsLong != 0)
					{
						ValueAsBoolean = true;
					}
					break;	
				
				case BOOL:
					if (value != 0)
					{
						ValueAsBoolean = true;
						ValueAsString = "true";
						ValueAsObject = JBoolean.TRUE;
						ValueAsDouble = 1.0;
						ValueAsLong = 1;
					}
					else
					{
						ValueAsBoolean = false;
						ValueAsString = "false";
						ValueAsObject = JBoolean.FALSE;
						ValueAsDouble = 0.0;
						ValueAsLong = 0;
					}
					break;
					
				default:
					throw new System.InvalidOperationException("Illegal operand type " + OperandType);
			} // switch
		} // OperandToken

		/// <function name="OperandToken" returns="void">
		///     Construct an Operand from a boolean.  The _operandType argument
		///     must be OperandToken.STR, OperandToken.FLOAT,
		///     OperandToken.BOOL, or OperandToken.FIXED.  In the case of BOOL,
		///     if the boolean argument value is true, the BOOL value is set to
		///     "true" else it is set to "false".  In the case of FLOAT, if the
		///     boolean argument value is true, the FLOAT value is set to 1,
		///     else 0.
		///
		///     The _column argument is the column where the token was found in
		///     the expression.
		/// </function>
		public OperandToken(int		_column,
							int		_operandType,
							bool	value) : this(_column, _operandType)
		{
			// The operand type argument is not checked, so any type code gets the boolean's four
			// views, including types that are not BOOL.
			ValueAsBoolean = value;
			if (ValueAsBoolean)
			{
				ValueAsString = "true";
				ValueAsDouble = 1.0;
				ValueAsLong = 1;
				ValueAsObject = JBoolean.TRUE;
			}
			else
			{
				ValueAsString = "false";
				ValueAsDouble = 0.0;
				ValueAsLong = 0;
				ValueAsObject = JBoolean.FALSE;
			}							
		} // OperandToken
		
		/// <function name="OperandToken" returns="void">
		///     Construct an Operand from an object.  The _operandType argument
		///     must be OperandToken.OBJ.  The ValueAsObject value is set to
		///     the Object argument value.
		/// </function>
		public OperandToken(int	_column,
							int	_operandType,
							object value) : this(_column, _operandType)
		{	
			// Only the object and text views are set; the numbers stay 0 and the boolean stays
			// false, so an OBJ token always reads as false.
			ValueAsObject = value;
			if (value != null)
			{
				ValueAsString = value.ToString();
			}
			else
			{
				// A null object is shown as an empty string, unlike the "0" default set by the
				// base constructor.
				ValueAsString = "";
			}
		} // OperandToken
		
		/// <function name="getTokenType" returns="int">
		///     OperandToken implements this method to return the value
		///     Token.OPERAND
		/// </function>
		public override int GetTokenType() {
			return OPERAND;
		}
		
		/// <function name="getOperandType" returns="int">
		///     The getOperandType method returns an int with a value of one of
		///     the operand type constants defined in this class.
		/// </function>
		public virtual int GetOperandType() { 
			return OperandType;
		}

		/// <function name="setNumParameters" returns="void">
		///     The setNumParameters method set the number of arguments for a
		///     functional operand.  This method is called by the expression
		///     evaluator.
		/// </function>
		public virtual void SetNumParameters(int _nParameters) {
			NumParameters = _nParameters;
		}

		/// <function name="getNumParameters" returns="int">
		///     The getNumParameters method get the number of arguments for a
		///     functional operand.  This method is called by the expression
		///     evaluator.
		/// </function>
		public virtual int GetNumParameters() { 
			return(NumParameters);
		}
		
		/// <function name="getAsString" returns="String">
		///     The getAsString method returns the String value of the operand.
		///     This is a read of an internal variable and no conversion takes
		///     place.
		/// </function>
		public virtual string GetAsString() { 
			return ValueAsString;
		}
		
		/// <function name="getAsString" returns="double">
		///     The getAsDouble method returns the float value of the operand.
		///     This is a read of an internal variable and no conversion takes
		///     place.
		/// </function>
		public virtual double GetAsDouble() { 
			return ValueAsDouble;
		}
		
		/// <function name="getAsString" returns="long">
		///     The getAsLong method returns the fixed value of the operand.
		///     This is a read of an internal variable and no conversion takes
		///     place.
		/// </function>
		public virtual long GetAsLong() { 
			return ValueAsLong;
		}

		/// <function name="getAsInteger" returns="int">
		///     The getAsInteger method returns the integer value of the operand.
		///     This is a read of an internal variable and no conversion takes
		///     place.
		/// </function>
		public virtual int GetAsInteger() { 
			// The cast keeps only the low 32 bits of the long, so values beyond the int range
			// wrap.
			return (int) ValueAsLong;
		}

		/// <function name="getAsBoolean" returns="boolean">
		///     The getAsBoolean method returns the boolean value of the
		///     operand. This is a read of an internal variable and no
		///     conversion takes place.
		/// </function>
		public virtual bool GetAsBoolean() { 
			return ValueAsBoolean;
		}
		
		/// <function name="getAsObject" returns="object">
		///     The getAsObject method returns the object value of the operand.
		///     This is not a read of an attribute value and no conversion
		///     takes place.
		/// </function>
		public virtual object GetAsObject() { 
			return ValueAsObject;
		}
		
		/// <function name="getOperandTypeAsString" returns="String">
		///     The getOperandTypeAsString method returns a String description
		///     of the OperandToken.  This method is used by the expression
		///     evaluator to create error messages.
		/// </function>
		public virtual string GetOperandTypeAsString() {
			string s;
			switch (OperandType) {
				case STR:
					s = "String";
					break;
				case FLOAT:
					s = "FloatingPoint";
					break;
				case FIXED:
					s = "FixedPoint";
					break;
				case VAR:
					s = "Variable";
					break;
				case FUNC:
					s = "Function";
					break;
				case UNDEFINED:
					s = "Undefined";
					break;
				case NOVALUE:
					s = "NoValue";
					break;
				case BOOL:
					s = "Boolean";
					break;
				case OBJ:
					s = "Object";
					break;
				default:
					s = "Unknown(" + OperandType + ")";
					break;
			} // switch
			return s;
		} // getOperandTypeAsString
		
		override public string ToString() {
			switch(OperandType) {
				case STR:
					// Only STR tokens are quoted, so a string "5" and the number 5 can be told
					// apart in messages.
					return "\"" + Support.ToString(GetAsString()) + "\"";
				default:
					return GetAsString();
			} // switch
		} // toString
		
		/// <function name="possibleNumeric" returns="boolean">
		///   <arg name="s" type="String"/>
		///   <abstract>
		///     Is the string argument possibly a number?
		///   </abstract>
		///   <example>
		///     true      =  possibleNumeric("3.34")
		///     true      =  possibleNumeric("3.3.4")
		///     true      =  possibleNumeric("33+")
		///     true      =  possibleNumeric("1e24")
		///     true      =  possibleNumeric("1e58")
		///     false     =  possibleNumeric("pizza pizza")
		///   </example>
		///   <notes>
		///     This is not intended to determine if the string is a number.
		///     It also does not determine if the string has a valid format.
		///     It intended to be fast and determines if the string
		///     DEFINITELY contains an invalid char.  Most strings might appear
		///     to be a number because they begin with a number, such as
		///     "123my name is scruffy mcgoo".  Another case is the string ".".
		///     Possible to be numeric because it starts with a '.' The string
		///     would then be invalid because it has nothing following it, but
		///     it is still possible, given the right circumstances.  This is
		///     NOT a precise test.  The only thing this method determines is
		///     if the string has a character that cannot occur in a valid
		///     number - it is a short circuit number check.
		///   </notes>
		/// </function>
		private bool PossibleNumeric(string s) {
			bool possible = true;
			
			// Surrounding whitespace is ignored for the screen, but the untrimmed string is still
			// what gets parsed.
			s = s.Trim();
			int len = s.Length;
			if (len > 0) {
				// An empty or all-blank string counts as possibly numeric; the parse then fails
				// and the value falls back to 0.
				for(int pos = len - 1; possible && pos > -1; pos--) {
					switch(s[pos]) {
						case '+':
						case '-':
						case '.':
						case '0':
						case '1':
						case '2':
						case '3':
						case '4':
						case '5':
						case '6':
						case '7':
						case '8':
						case '9':
						case 'e':
						case 'E':
							break;
						default:
							possible = false;
							break;
					} // switch
				} // for i = 0 to s.length
			}
			return possible;
		} // possibleNumeric
	} // OperandToken
	
	/// <mudd  ver="4.0"  sver="99.1110" msgver="3.0" product="SOAPscope Server" group="Transformation" version="SOAPscope Server 10.5 (MS .Net Framework 1.1)" >
	///   <breif>
	///     Operator contains statically defined operators for tokenized
	///     expressions.
	///   </breif>
    /// </mudd>
	public class Operator {
		/// <var name="SEP" type="int" static="true">
		///     SEP is a constant meaning Separator
		/// </var>
		public const int SEP				= -3;
		/// <var name="LP" type="int" static="true">
		///     LP is a constant meaning Left Parenthesis
		/// </var>
		public const int LP					= -2;
		/// <var name="RP" type="int" static="true">
		///     RP is a constant meaning Right Parenthesis
		/// </var>
		public const int RP					= -1;
		/// <var name="POS" type="int" static="true">
		///     POS is a constant meaning Unary Plus operator
		/// </var>
		public const int POS				=  1;
		/// <var name="NEG" type="int" static="true">
		///     NEG is a constant meaning Unary Negate operator
		/// </var>
		public const int NEG				=  2;
		/// <var name="NOT" type="int" static="true">
		///     NOT is a constant meaning Logical Not operator
		/// </var>
		public const int NOT				=  3;
		/// <var name="ADD" type="int" static="true">
		///     ADD is a constant meaning Addition operator
		/// </var>
		public const int ADD				= 10;
		/// <var name="SUB" type="int" static="true">
		///     SUB is a constant meaning Subtraction operator
		/// </var>
		public const int SUB				= 11;
		/// <var name="MUL" type="int" static="true">
		///     MUL is a constant meaning Multiplication operator
		/// </var>
		public const int MUL				= 12;
		/// <var name="DIV" type="int" static="true">
		///     DIV is a constant meaning Division operator
		/// </var>
		public const int DIV				= 13;
		/// <var name="NE" type="int" static="true">
		///     NE is a constant meaning Not Equal operator
		/// </var>
		public const int NE					= 14;
		/// <var name="LE" type="int" static="true">
		///     LE is a constant meaning Less Than Or Equal operator
		/// </var>
		public const int LE					= 15;
		/// <var name="GE" type="int" static="true">
		///     GE is a constant meaning Greater Than Or Equal operator
		/// </var>
		public const int GE					= 16;
		/// <var name="EQ" type="int" static="true">
		///     EQ is a constant meaning Equal operator
		/// </var>
		public const int EQ					= 17;
		/// <var name="LT" type="int" static="true">
		///     LT is a constant meaning Less Than operator
		/// </var>
		public const int LT					= 18;
		/// <var name="GT" type="int" static="true">
		///     GT is a constant meaning Greater Than operator
		/// </var>
		public const int GT					= 19;
		/// <var name="AND" type="int" static="true">
		///     AND is a constant meaning Logical AND operator
		/// </var>
		public const int AND				= 20;
		/// <var name="OR" type="int" static="true">
		///     OR is a constant meaning Logical OR operator
		/// </var>
		public const int OR					= 21;
		/// <var name="MOD" type="int" static="true">
		///     MOD is a constant meaning Modulus operator
		/// </var>
		public const int MOD				= 22;
		/// <var name="BAND" type="int" static="true">
		///     BAND is a constant meaning Bitwise AND operator
		/// </var>
		public const int BAND				= 23;
		/// <var name="BOR" type="int" static="true">
		///     BOR is a constant meaning Bitwise OR operator
		/// </var>
		public const int BOR				= 24;
		/// <var name="BXOR" type="int" static="true">
		///     BXOR is a constant meaning Bitwise Exclusive OR operator
		/// </var>
		public const int BXOR				= 25;
		/// <var name="TRI1" type="int" static="true">
		///     TRI1 is a constant meaning first half of Trinary operator
		/// </var>
		public const int TRI1				= 30;
		/// <var name="TRI2" type="int" static="true">
		///     TRI2 is a constant meaning Second half of Trinary operator
		/// </var>
		public const int TRI2				= 31;
		/// <var name="Type" type="int">
		///     Operator type.
		/// </var>
		public int Type;
		/// <var name="Text" type="String">
		///     String representation of a Token
		/// </var>
		public String Text;
		/// <var name="Precedence" type="int" static="false">
		///   <abstract>
		///     The expression precedence of the operator
		///   </abstract>
		/// </var>
		public int Precedence;
		/// <var name="Role" type="int" static="false">
		///   <abstract>
		///     The role of the operator, as either a unary or binary operator
		///   </abstract>
		/// </var>
		public int Role;
		/// <summary>
		/// Stored with the other operator attributes and read only by callers outside this file.
		/// </summary>
		public int NextTokenType;

		/// <function name="Operator" static="false" returns="void">
		///     Create an operator.  This constructor is normally only called
		///     by the Operator Interface within this class.  It is never
		///     called by the Expression tokenizer or Evaluator, since they
		///     only deal with the static instances of this class.
		/// </function>
		internal Operator(int _type, 
						  String _text, 
						  int _precedence, 
						  int _role,
						  int _nextTokenType) {
			Type = _type;
			Text = _text;
			Precedence = _precedence;
			Role = _role;
			NextTokenType = _nextTokenType;
		} // Operator constructor
	} // Operator

	/// <mudd  ver="4.0"  sver="99.1110" msgver="3.0" product="SOAPscope Server" group="Transformation" version="SOAPscope Server 10.5 (MS .Net Framework 1.1)" >
	///   <breif>
	///     OperatorToken is an element in a tokenized Expression. It models an
	///     operator in the Expression.  Unary operators are a type of
	///     Operand.  Classes that deal with tokenized Expressions only process
	///     Operands and Operators.  OperatorTokens contain pre-defined
	///     Operators
	///   </breif>
    /// </mudd>
	public class OperatorToken : Token {
		private Operator	Op;

		/// <summary>
		/// This precedence is separate from Op.Precedence and stays 0 until SetPrecedence is
		/// called.
		/// </summary>
		private int Precedence;

		/// <function name="OperatorToken" returns="void">
		///     The constructor sets the column and operator member values.
		/// </function>
		public OperatorToken(int	 _column,
							 Operator _op) {
			Column = _column;
			Op = _op;			
		} // Operator Constructor
		
		/// <function name="getTokenType" returns="int">
		///     The method overrides Toke.getTokenType.  It returns the
		///     Token.OPERATOR value.
		/// </function>
		public override int GetTokenType() {
			return OPERATOR;
		}

		/// <function name="getOperatorType" returns="int">
		///     The method returns the operator type, which is one of the
		///     pre-defined operator type constants in this class.
		/// </function>
		public virtual int GetOperatorType() {
			return Op.Type;
		}

		/// <function name="getOperator" returns="Operator">
		///     The method returns the operator object that this OperatorToken
		///     represents.  This method is called by the expression
		///     evaluator. It should not be called by any other class.
		/// </function>
		public virtual Operator GetOperator() {
			return Op;
		}
		
		/// <function name="setPrecedence" returns="void">
		///     The method sets the expression precedence of the operator (as
		///     opposed to the Java precedence). This method is called by the
		///     evaluator.  It should not be called by any other class.
		/// </function>
		public virtual void SetPrecedence(int precedence) {
			Precedence = precedence;
		}
		
		/// <function name="getPrecedence" returns="int">
		///     The method overrides Token.getPrecedence.  It returns the
		///     Token's expression precedence value.
		/// </function>
		public override int GetPrecedence() {
			return Precedence;
		}

		override public string ToString() {
			return Op.Text;
		}
	} // OperatorToken
	
	public class OpOverloadCallBackImpl : OperatorOverloadingCallBack {
		public virtual OperandToken UnaryOpValue(OperatorToken opToken, OperandToken lhs) {
			// An illegal operation is an operation on a boolean (see JLS14.8)		
			if (lhs.GetOperandType() == OperandToken.UNDEFINED) {
				throw new ExEval("Undefined variable '" +  Support.ToString(lhs.GetAsString()) + "' at column " + lhs.GetColumn());					
			} else if (lhs.GetOperandType() == OperandToken.NOVALUE) {
				// Unlike binary operators, a unary operator on NOVALUE throws ExNoValue instead of
				// passing the no-value marker along.
				throw new ExNoValue(lhs.GetAsString(), lhs.GetColumn());					
			} else if (lhs.GetOperandType() == OperandToken.OBJ) {
				throw new ExEval("Operation not allowed on Object variable '" +  Support.ToString(lhs.GetAsString()) + "' at column " + lhs.GetColumn());					
			}

			int lhsType = lhs.GetOperandType();
			switch(lhsType) {
				case OperandToken.FIXED:
					switch(opToken.GetOperatorType()) {
						case Operator.POS:
							return new OperandToken(opToken.GetColumn(), OperandToken.FIXED, + lhs.GetAsLong()); 
						case Operator.NEG:
							// Negating long.MinValue wraps back to itself, because unchecked long
							// arithmetic is used.
							return new OperandToken(opToken.GetColumn(), OperandToken.FIXED,- lhs.GetAsLong());
						case Operator.NOT:																
							return new OperandToken(opToken.GetColumn(), OperandToken.BOOL, !(lhs.GetAsBoolean())); 
					} // switch
					break;
				case OperandToken.FLOAT:
					switch(opToken.GetOperatorType()) {
						case Operator.POS:
							return new OperandToken(opToken.GetColumn(), OperandToken.FLOAT, + lhs.GetAsDouble()); 
						case Operator.NEG:
							return new OperandToken(opToken.GetColumn(), OperandToken.FLOAT, - lhs.GetAsDouble());
						case Operator.NOT:																
							return new OperandToken(opToken.GetColumn(), OperandToken.BOOL, !(lhs.GetAsBoolean())); 
					} // switch
					break;
				case OperandToken.STR:
					switch(opToken.GetOperatorType()) {
						case Operator.POS:
							throw new ExEval("Positive unary operator is illegal on a string"); 
						case Operator.NEG:
							throw new ExEval("Negative unary operator is illegal on a string"); 
						// NOT on a string uses the stored boolean, which is true only for the
						// exact text "true", so !"yes" is true.
						case Operator.NOT:	
							// rule in JLS - ! 3.10.0 "john" == CAST to boolean(3.10.0 "john")
							return new OperandToken(opToken.GetColumn(), OperandToken.BOOL, !(lhs.GetAsBoolean())); 
					} // switch
					break;
				case OperandToken.BOOL:
					switch(opToken.GetOperatorType()) {
						case Operator.POS:
							throw new ExEval("Positive unary operator is illegal on a boolean"); 
						case Operator.NEG:
							throw new ExEval("Negative unary operator is illegal on a boolean"); 
						case Operator.NOT:																
							return new OperandToken(opToken.GetColumn(), OperandToken.BOOL, !(lhs.GetAsBoolean())); 
					} // switch
					break;
				default:
					throw new ExEval("Unary operator is illegal on operand of type " + Support.ToString(lhs.GetOperandTypeAsString()));
			}
			
			// Reached only when a known operand type meets an operator other than POS, NEG or NOT.
			throw new ExEval("Unknown unary operator '" + Support.ToString(opToken) + "'");		
		}
	
		/// <function name="evaluateBinaryOperator" returns="OperandToken">
		///     The purpose of this method is to take a binary operator and two
		///     operands and created a new Operand whose value is the result of
		///     applying the operator to the operand.  This method contains
		///     code that enforces java type precedence as well.
		/// </function>
		public virtual OperandToken BinaryOpValue(OperatorToken opToken, OperandToken lhs, OperandToken rhs) {
			// The result's column is taken from the left operand, not the operator, so errors
			// raised later point at where the expression part begins.
			int column = lhs.GetColumn();
			int opType = opToken.GetOperatorType();
						
			// An undefined variable is not the same as a variable with value undefined.
			// an undefined variable means the variable could not be located in the
			// variable hashtable.  This check should already have happened, so
			// this code seems it might be a bit redundant.
			if (lhs.GetOperandType() == OperandToken.UNDEFINED) {
				throw new ExEval("Undefined variable '" +  Support.ToString(lhs.GetAsString()) + "' at column " + lhs.GetColumn());					
			} else if (rhs.GetOperandType() == OperandToken.UNDEFINED) {
				throw new ExEval("Undefined variable '" +  Support.ToString(rhs.GetAsString()) + "' at column " + rhs.GetColumn());					
			}
			
			// Object and string equality is settled here before the OBJ rejection below, so EQ and
			// NE are the only operators allowed on OBJ operands, and only when both sides are OBJ
			// or STR.
			if (opType == Operator.EQ || opType == Operator.NE) {
			// variables that are JNull to the expression may be COM or other wrapper objects to the transformation engine.
			// Java VM treats all objects (except boolean and primitives) as reference and therefore checks for the reference
			// being null.
				int lhsType = lhs.GetOperandType();
				int rhsType = rhs.GetOperandType();
			
				// A string compared with an object compares the stored objects, so a STR token
				// built from a string only equals an OBJ token whose object equals that same
				// string.
				if ((lhsType == OperandToken.OBJ || lhsType == OperandToken.STR) &&
					 (rhsType == OperandToken.OBJ || rhsType == OperandToken.STR))	{
				// if either variable is not an object or a string return.
					Object lhsValue = lhs.GetAsObject();
					Object rhsValue = rhs.GetAsObject();					
					bool equal = false;
				
					// Two null objects are equal and a null never equals a non-null, so a "no
					// object" value can be tested with EQ or NE without throwing.
					if (lhsValue == null) {
						if (rhsValue == null)
							equal = true;
						else
							equal = false;
					} else {
						if (rhsValue == null)
							equal = false;
						else
							if (lhsValue.Equals(rhsValue))
								equal = true;
							else
								equal = false;
					}
				
					if (opType == Operator.NE) {
						return new OperandToken(column, OperandToken.BOOL, !equal);
					} else {
						return new OperandToken(column, OperandToken.BOOL, equal);
					} // else
				}	// if
			} // if
		
			// An illegal operation is an operation on a boolean (see JLS14.8)
			if (lhs.GetOperandType() == OperandToken.OBJ || rhs.GetOperandType() == OperandToken.OBJ) {
				throw new ExEval("Operation '" + Support.ToString(opToken.GetOperator().Text) + "' not allowed between " + Support.ToString(lhs.GetOperandTypeAsString()) + " variable and " + Support.ToString(rhs.GetOperandTypeAsString()) + " variable at column " + rhs.GetColumn());					
			}

			// Any operation on a no value variable is a no value variable
			
			if (opType == Operator.OR) {
				// Only when both sides are NOVALUE does OR stay NOVALUE, keeping the left side's
				// text.
				if (lhs.GetOperandType() == OperandToken.NOVALUE && rhs.GetOperandType() == OperandToken.NOVALUE) {
					return new OperandToken(column, OperandToken.NOVALUE, lhs.GetAsString());
				} else if (rhs.GetOperandType() == OperandToken.NOVALUE) {
					bool lhsValue = false;								
					if (lhs.GetOperandType() == OperandToken.FLOAT) {
						if (lhs.GetAsDouble() != 0) {
							lhsValue = true;
						} else {
							lhsValue = false;
						}
					} else if (lhs.GetOperandType() == OperandToken.FIXED) {
						if (lhs.GetAsLong() != 0) {
							lhsValue = true;
						} else {
							lhsValue = false;
						}					
					} else if (lhs.GetOperandType() == OperandToken.STR) {
						// A string side counts as true only when its text is exactly "true"; "1",
						// "TRUE" or " true" are all false here.
						if (lhs.GetAsString().Equals("true")) {
							lhsValue = true;
						} else {
							lhsValue = false;
						}
					} else if (lhs.GetOperandType() == OperandToken.BOOL) {
						lhsValue = lhs.GetAsBoolean();
					}
					
					return new OperandToken(column, OperandToken.BOOL, lhsValue);
				} else if (lhs.GetOperandType() == OperandToken.NOVALUE) {
					bool rhsValue = false;
						
					if (rhs.GetOperandType() == OperandToken.FLOAT) {
						if (rhs.GetAsDouble() != 0) {
							rhsValue = true;
						} else {
							rhsValue = false;
						}
					} else if (rhs.GetOperandType() == OperandToken.FIXED) {
						if (rhs.GetAsLong() != 0) {
							rhsValue = true;
						} else {
							rhsValue = false;
						}					
					} else if (rhs.GetOperandType() == OperandToken.STR) {
						if (rhs.GetAsString().Equals("true")) {
							rhsValue = true;
						} else {
							rhsValue = false;
						}
					} else if (rhs.GetOperandType() == OperandToken.BOOL) {
						rhsValue = rhs.GetAsBoolean();
					}
				
					return new OperandToken(column, OperandToken.BOOL, rhsValue);
				}				
			} else {
				// Every operator other than OR returns NOVALUE as soon as either side is NOVALUE,
				// left side checked first, so the no-value marker passes up through the whole
				// expression.
				if (lhs.GetOperandType() == OperandToken.NOVALUE) {
					return new OperandToken(column, OperandToken.NOVALUE, lhs.GetAsString());
				}	else if (rhs.GetOperandType() == OperandToken.NOVALUE) {
					return new OperandToken(column, OperandToken.NOVALUE, rhs.GetAsString());
				}
			}
			
			// Mixed types are allowed only within the numeric family (FLOAT with FIXED) or within
			// the text family (BOOL with STR); any other pairing is a type mismatch.
			if (lhs.GetOperandType() != rhs.GetOperandType()) {
				if ((lhs.GetOperandType() == OperandToken.FLOAT || lhs.GetOperandType() == OperandToken.FIXED) &&
					(rhs.GetOperandType() == OperandToken.FLOAT || rhs.GetOperandType() == OperandToken.FIXED)) {
					// perform operation listed in the cases
				} else if ((lhs.GetOperandType() == OperandToken.BOOL || lhs.GetOperandType() == OperandToken.STR) &&
							(rhs.GetOperandType() == OperandToken.BOOL || rhs.GetOperandType() == OperandToken.STR)) {
					// perform operation listed in the cases
				}	else {
					throw new ExEval("Type mismatch between '" +  Support.ToString(lhs.GetAsString()) + "' near column " + lhs.GetColumn() + " and '" +  Support.ToString(rhs.GetAsString()) + "' near column " + rhs.GetColumn());					
				}
			}

			String rhsValueS;
			String lhsValueS;
			bool rhsValueB;
			bool lhsValueB;
			double rhsValueD;
			double lhsValueD;
			long rhsValueF;
			long lhsValueF;
			int rhsValueI;
			int lhsValueI;

			switch(opType) {
				case Operator.ADD:
				case Operator.SUB:
				case Operator.MUL:
				case Operator.DIV:
				case Operator.MOD:
					// Evaluate the expression
					if (opType == Operator.ADD && lhs.GetOperandType() == OperandToken.STR) {
						return new OperandToken(column, OperandToken.STR,  Support.ToString(lhs.GetAsString()) +  Support.ToString(rhs.GetAsString()));
					} else if (lhs.GetOperandType() == OperandToken.FLOAT || rhs.GetOperandType() == OperandToken.FLOAT)	{
						rhsValueD = rhs.GetAsDouble();
						lhsValueD = lhs.GetAsDouble();

						// Operations are VAL1 OP VAL2, VAL1 == lhs and VAL2 == rhs
						double dResult = 0.0;
						switch(opType) {
							case Operator.ADD:
								dResult = (lhsValueD + rhsValueD);
								break;
							case Operator.SUB:
								dResult = (lhsValueD - rhsValueD);
								break;
							case Operator.MUL:
								dResult = (lhsValueD * rhsValueD);
								break;
							case Operator.DIV:
								// Double division by zero does not throw; it yields infinity or
								// NaN, which then becomes the FLOAT token's value.
								dResult = (lhsValueD / rhsValueD);
								break;
							case Operator.MOD:
								dResult = (lhsValueD % rhsValueD);
								break;
						}
						return new OperandToken(column, OperandToken.FLOAT, dResult);
					} else {
						// Only FIXED, or BOOL with a non-string left side, reaches here; such
						// values are used as longs, so true is 1 and false is 0.
						rhsValueF = rhs.GetAsLong();
						lhsValueF = lhs.GetAsLong();
									
						// Operations are VAL1 OP VAL2, VAL1 == lhs and VAL2 == rhs
						long lResult = 0;
						switch(opType) {
							case Operator.ADD:
								lResult = (lhsValueF + rhsValueF);
								break;
							case Operator.SUB:
								lResult = (lhsValueF - rhsValueF);
								break;
							case Operator.MUL:
								lResult = (lhsValueF * rhsValueF);
								break;
							case Operator.DIV:
								// Long division or modulus by zero throws DivideByZeroException,
								// and the product and sum wrap silently on overflow because the
								// code does not use a checked context.
								lResult = (lhsValueF / rhsValueF);
								break;
							case Operator.MOD:
								lResult = (lhsValueF % rhsValueF);
								break;
						}
						
						return new OperandToken(column, OperandToken.FIXED, lResult);						
					}
				case Operator.BAND:
				case Operator.BOR:
				case Operator.BXOR:
					// Bitwise operators work on the low 32 bits only; a FIXED value of 4294967297
					// becomes 1 before the mask is applied.
					rhsValueI = rhs.GetAsInteger();
					lhsValueI = lhs.GetAsInteger();

					int iResult = 0;
					switch(opType) {
						case Operator.BAND:
							iResult = lhsValueI & rhsValueI;
							break; 
						case Operator.BXOR:
							iResult = lhsValueI ^ rhsValueI;
							break; 
						case Operator.BOR:
							iResult = lhsValueI | rhsValueI;
							break; 
					}
					// The result is always FIXED, even for two BOOL operands, so true BAND true
					// gives 1, not true.
					return new OperandToken(column, OperandToken.FIXED, iResult);						
				case Operator.NE:
				case Operator.LE:
				case Operator.GE:
				case Operator.EQ:
				case Operator.LT:
				case Operator.GT:
				case Operator.AND:
				case Operator.OR:	
					// Comparison follows the left operand's type; a STR on the left compares the
					// right side's text, so "10" < "9" is true and a BOOL on the right compares as
					// "true" or "false".
					if (lhs.GetOperandType() == OperandToken.STR) {
						rhsValueS = rhs.GetAsString();
						lhsValueS = lhs.GetAsString();					
						// String.CompareTo uses culture-sensitive ordering under the current
						// culture, not ordinal code-point order.
						int status = lhsValueS.CompareTo(rhsValueS);
						bool result = false;
										
						switch (opType) {
							case Operator.NE:
								if (status != 0) {
									result = true;
								}
								break;
							case Operator.LE:
								if (status <= 0) {
									result = true;
								}
								break;
							case Operator.LT:
								if (status < 0) {
									result = true;
								}
								break;
							case Operator.GE:
								if (status >= 0) {
									result = true;
								}
								break;
							case Operator.GT:
								if (status > 0) {
									result = true;
								}
								break;
							case Operator.EQ:
								if (status == 0) {
									result = true;
								}
								break;
							case Operator.AND:
							case Operator.OR:
								bool lhsBool = false;
								bool rhsBool = false;
								if (lhsValueS.Equals("true")) {
									lhsBool = true;
								}
								if (rhsValueS.Equals("true")) {
									rhsBool = true;
								}
							
								if (opType == Operator.AND) {								
									if (lhsBool && rhsBool) {
										result = true;
									}									
								} else {
									if (lhsBool || rhsBool) {
										result = true;
									}
								}
								break;
						} // switch
						return new OperandToken(column, OperandToken.BOOL, result);
					} else if (lhs.GetOperandType() == OperandToken.BOOL) {					
						// A STR on the right is read through its stored boolean, which is true
						// only for the exact text "true".
						rhsValueB =  rhs.GetAsBoolean();
						lhsValueB = lhs.GetAsBoolean();
						bool result = false;
										
						// Only EQ, NE, AND and OR are handled for BOOL; LT, LE, GT and GE fall
						// through and return false.
						switch (opType) {
							case Operator.NE:
								if (lhsValueB != rhsValueB) {
									result = true;
								}
								break;
							case Operator.EQ:
								if (lhsValueB == rhsValueB) {
									result = true;
								}
								break;
							case Operator.AND:
								if (lhsValueB && rhsValueB) {
									result = true;
								}
								break;
							case Operator.OR:
								if (lhsValueB || rhsValueB) {
									result = true;
								}
								break;
						} // switch
				
						return new OperandToken(column, OperandToken.BOOL, result);
					} else if (lhs.GetOperandType() == OperandToken.FLOAT || rhs.GetOperandType() == OperandToken.FLOAT) {
						rhsValueD = rhs.GetAsDouble();
						lhsValueD = lhs.GetAsDouble();
						bool result = false;
										
						switch (opType) {
							case Operator.NE:
								if (lhsValueD != rhsValueD) {
									result = true;
								}
								break;
							case Operator.LE:
								if (lhsValueD <= rhsValueD) {
									result = true;
								}
								break;
							case Operator.LT:
								if (lhsValueD < rhsValueD) {
									result = true;
								}
								break;
							case Operator.GE:
								if (lhsValueD >= rhsValueD) {
									result = true;
								}
								break;
							case Operator.GT:
								if (lhsValueD > rhsValueD) {
									result = true;
								}
								break;
							case Operator.EQ:
								if (lhsValueD == rhsValueD) {
									result = true;
								}
								break;
							// Numeric AND and OR treat any non-zero value as true; NaN is non-zero
							// and so counts as true.
							case Operator.AND:
								if (lhsValueD != 0 && rhsValueD != 0) {
									result = true;
								}
								break;
							case Operator.OR:
								if (lhsValueD != 0 || rhsValueD != 0) {
									result = true;
								}
								break;
						} // switch
				
						return new OperandToken(column, OperandToken.BOOL, result);
					} else {
						rhsValueF = rhs.GetAsLong();
						lhsValueF = lhs.GetAsLong();
						bool result = false;
										
						switch (opType) {
							case Operator.NE:
								if (lhsValueF != rhsValueF) {
									result = true;
								}
								break;
							case Operator.LE:
								if (lhsValueF <= rhsValueF) {
									result = true;
								}
								break;
							case Operator.LT:
								if (lhsValueF < rhsValueF) {
									result = true;
								}
								break;
							case Operator.GE:
								if (lhsValueF >= rhsValueF) {
									result = true;
								}
								break;
							case Operator.GT:
								if (lhsValueF > rhsValueF) {
									result = true;
								}
								break;
							case Operator.EQ:
								if (lhsValueF == rhsValueF) {
									result = true;
								}
								break;
							case Operator.AND:
								if (lhsValueF != 0 && rhsValueF != 0) {
									result = true;
								}
								break;
							case Operator.OR:
								if (lhsValueF != 0 || rhsValueF != 0) {
									result = true;
								}
								break;
						} // switch
				
						return new OperandToken(column, OperandToken.BOOL, result);
					} // else
				default:
					throw new ExEval("Unknown binary operator '" + Support.ToString(opToken) + "'");					
			} // Switch					
		} // evaluateBinaryOperator		

		/// <function name="evaluateTrinaryOperator" returns="OperandToken">
		///     The purpose of this method is to take a trinary operator and three
		///     operands and created a new Operand whose value is the result of
		///     applying the operator/operands.  
		/// </function>
		public virtual OperandToken TrinaryOpValue(OperatorToken t,
													OperandToken condition,
													OperandToken trueCond,
													OperandToken falseCond) {
			// Only the condition's stored boolean is checked, so a NOVALUE, UNDEFINED or OBJ
			// condition is not rejected here. Its boolean decides the result: for NOVALUE and
			// UNDEFINED it is true only when the text was "true", and for OBJ it is always false.
			if (condition.GetAsBoolean()) {
				// The chosen branch token is returned as it is, keeping its own column and type,
				// and the branch not chosen is never checked for type.
				return trueCond;
			}
			
			return falseCond;
		}
	} // OpOverloadCallBackImpl
} // namespace BrileRix.Util.Expression
