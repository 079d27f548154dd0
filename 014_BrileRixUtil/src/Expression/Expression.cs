using System;
using System.Text;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;
using BrileRix.Logging;


namespace BrileRix.Util.Expression
{

/// <summary>
/// <p>This is a very simple math expression parser and evaluator. It evaluates math 
/// expression and supports a limited set of mathematical operators, built-in and 
/// user define functions and variables.</p>
/// <p>Following built-in functions are supported:</p>
/// 
/// 
///    <table border="1">
///        <tr>
///            <th>Function</th>
///            <th>Description</th>
///            <th>Example</th>
///        </tr>
///        <tr>
///            <td><code>toString</code></td>
///            <td>Converts the given argument to a string</td>
///            <td><code>toString(10) &rArr; "10"</code></td>
///        </tr>
///        <tr>
///            <td><code>toFloat</code></td>
///            <td>Converts the given argument to a float</td>
///            <td><code>toFloat(10) &rArr; 10.0</code></td>
///        </tr>
///        <tr>
///            <td><code>toFixed</code></td>
///            <td>Converts the given argument to a fixed</td>
///            <td><code>toFixed("10") &rArr; 10</code></td>
///        </tr>
///    </table>
///    
/// <p>The following are the build in types and their implementation classes</p>
///    <table border="1">
///        <tr>
///            <th>Type</th>
///            <th>Description</th>
///            <th>C# Class</th>
///        </tr>
///        <tr>
///            <td>Float</td>
///            <td>Represents a floating point number, ex: 2.0, 3, .07</td>
///            <td><code>Double</code></td>
///        </tr>
///        <tr>
///            <td>Fixed</td>
///            <td>Represents a integer number, ex: 0x0, 07777, 1234</td>
///            <td><code>Long</code></td>
///        </tr>
///        <tr>
///            <td>String</td>
///            <td>Double or single quoted string literal, ex: "abc", 'a', "\"\n\ta\""</td>
///            <td><code>String</code></td>
///        </tr>
///        <tr>
///            <td>Boolean</td>
///            <td>Two bool literals, true and false</td>
///            <td><code>Boolean</code></td>
///        </tr>
///        <tr>
///            <td>Object</td>
///            <td>C# Object, use this to pass an C# object as a variable</td>
///            <td>Any C# object</td>
///        </tr>
///        <tr>
///            <td>Variable</td>
///            <td>An identifier for a user defined variable</td>
///            <td>N/A</td>
///        </tr>
///    </table>
///
/// <p>Expression tokenizer uses the following simple rules to determine the type 
///  of a token:</p>
/// <ul>
///  <li>If the first character is a letter, underscore or $ and,
///      <ul>
///        <li>it is followed by a '(' => it is a function
///        <li>it is followed by anything else => operator/variable
///      </ul>
///      
///  <li>If the first character is a digit or period and
///      <ul>
///        <li>it contains a period => its a float
///        <li>it contains leading zero => its a fixed
///        <li>it is followed by anything else => its a fixed
///      </ul>
///  
///  <li>If the first character is a quote => its a string
///  <li>If the first character is a '(' => its indicates the start of 
///                        a subexpression, 'start'
///  <li>If the first character is a ')' => its indicates the start of a
///                        end of a subexpression, 'end'
///  <li>If the first character is a space, tab or newline => Its a white space
///  <li>Else the character is considered an operator.
///  </ul>
///  
///  
///  <p>Evaluation is a two step process:
///  <li><p>Compilation, converts the expression text into a postfix notation, 
///                         and produces a parse tree, if the expression text is
///                         successfully parsed
///  <li><p>Evaluation using the generated postfix notation.
/// 
///  @see     Expression#Compile
///  @see     Expression#Evaluate
///
///  The expression can also be translated into a target specific expression
///  through a TranslationCallBack. In this mode, we do not perform any calculations,
///  but rather build the proper output. Thus the expression evaluation still works,
///  but we do not use the BuiltInCallBack.
/// </summary>
public class Expression
{
    private Logger Lgr;
    // Operand types under the names the callers of the engine use.
    public const int T_STRING = OperandToken.STR;
    public const int T_NUMBER = OperandToken.FLOAT;
    public const int T_VAR_REF = OperandToken.VAR;
    public const int T_BOOLEAN = OperandToken.BOOL;
    public const int T_OBJECT = OperandToken.OBJ;
    public const int T_INTEGER = OperandToken.FIXED;

    // valid (next) token types
    private const int NEXT_VALUE = 1;
    private const int NEXT_MAYBE_OPERATOR = 2;

    // operator types
    private const int OP_U_PLUS = 1;
    private const int OP_U_MINUS = 2;
    private const int OP_U_NOT = 3;
    private const int OP_ADD = 10;
    private const int OP_SUB = 11;
    private const int OP_MUL = 12;
    private const int OP_DIV = 13;
    private const int OP_NE = 14;
    private const int OP_LTE = 15;
    private const int OP_GTE = 16;
    private const int OP_EQ = 17;
    private const int OP_LT = 18;
    private const int OP_GT = 19;
    private const int OP_AND = 20;
    private const int OP_OR = 21;
    private const int OP_MOD = 22;
    private const int OP_BW_AND = 23;
    private const int OP_BW_OR = 24;
    private const int OP_BW_XOR = 25;
    private const int OP_CONDITIONAL = 30;
    private const int OP_TRINARY = 31;
    private const int OP_COMMA = -3;
    private const int OP_PAREN_OPEN = -2;
    private const int OP_PAREN_CLOSE = -1;

    // token types
    private const int TOKEN_OPERAND = 1;
    private const int TOKEN_OPERATOR = 2;

    // operand types
    private const int OPERAND_STRING = 1;
    private const int OPERAND_FLOAT = 2;
    private const int OPERAND_VARIABLE = 3;
    private const int OPERAND_FUNCTION = 4;
    private const int OPERAND_UNDEFINED = 5;
    private const int OPERAND_NOVALUE = 6;
    private const int OPERAND_BOOLEAN = 7;
    private const int OPERAND_OBJDEF = 8;
    private const int OPERAND_FIXED = 9;

    static Expression()
    {
        // Table order matters: ParseOperator stops at the first entry whose text matches and whose
        // role equals the expected token kind, so the unary forms of "+" and "-" come before the
        // binary ones, and longer texts such as "<=", ">=" and "==" come before the one-character
        // "<", ">" and "=" that they start with.
        var ops = new BrileRix.Util.Expression.Operator[34];    // the list of operators recognized by the tokenizer
        // Constructor arguments are type, text, precedence, role and the kind of token expected
        // next; role 1 equals NEXT_VALUE and role 2 equals NEXT_MAYBE_OPERATOR, which is how the
        // tokenizer tells a unary operator from a binary one.
        ops[0] = new BrileRix.Util.Expression.Operator(Expression.OP_U_PLUS, "+",    12, 1, NEXT_VALUE);
        ops[1] = new BrileRix.Util.Expression.Operator(Expression.OP_U_MINUS, "-",   12, 1, NEXT_VALUE);
        // mult, div, mod
        ops[2] = new BrileRix.Util.Expression.Operator(Expression.OP_MUL, "*",  11, 2, NEXT_VALUE);
        ops[3] = new BrileRix.Util.Expression.Operator(Expression.OP_DIV, "/",  11, 2, NEXT_VALUE);
        ops[4] = new BrileRix.Util.Expression.Operator(Expression.OP_MOD, "%",  11, 2, NEXT_VALUE);
        // plus, minus
        ops[5] = new BrileRix.Util.Expression.Operator(Expression.OP_ADD, "+",  10, 2, NEXT_VALUE);
        ops[6] = new BrileRix.Util.Expression.Operator(Expression.OP_SUB, "-",  10, 2, NEXT_VALUE);
        // relational operators
        ops[7] =  new BrileRix.Util.Expression.Operator(Expression.OP_LTE, "<=", 9, 2, NEXT_VALUE);
        ops[8] =  new BrileRix.Util.Expression.Operator(Expression.OP_GTE, ">=", 9, 2, NEXT_VALUE);
        ops[9] =  new BrileRix.Util.Expression.Operator(Expression.OP_LT,  "<",  9, 2, NEXT_VALUE);
        ops[10] = new BrileRix.Util.Expression.Operator(Expression.OP_GT,  ">",  9, 2, NEXT_VALUE);
        ops[11] = new BrileRix.Util.Expression.Operator(Expression.OP_LTE, "LE", 9, 2, NEXT_VALUE);
        ops[12] = new BrileRix.Util.Expression.Operator(Expression.OP_GTE, "GE", 9, 2, NEXT_VALUE);
        ops[13] = new BrileRix.Util.Expression.Operator(Expression.OP_LT,  "LT",  9, 2, NEXT_VALUE);
        ops[14] = new BrileRix.Util.Expression.Operator(Expression.OP_GT,  "GT",  9, 2, NEXT_VALUE);
        // alternative forms for 'equal' and 'not equal'
        ops[15] = new BrileRix.Util.Expression.Operator(Expression.OP_EQ, "EQ", 8, 2, NEXT_VALUE);
        ops[16] = new BrileRix.Util.Expression.Operator(Expression.OP_EQ, "==", 8, 2, NEXT_VALUE);
        ops[17] = new BrileRix.Util.Expression.Operator(Expression.OP_EQ, "=",  8, 2, NEXT_VALUE);
        ops[18] = new BrileRix.Util.Expression.Operator(Expression.OP_NE, "NE", 8, 2, NEXT_VALUE);
        ops[19] = new BrileRix.Util.Expression.Operator(Expression.OP_NE, "!=", 8, 2, NEXT_VALUE);
        ops[20] = new BrileRix.Util.Expression.Operator(Expression.OP_U_NOT, "NOT", 12, 1, NEXT_VALUE);
        ops[21] = new BrileRix.Util.Expression.Operator(Expression.OP_U_NOT, "!",   12, 1, NEXT_VALUE);
        // logical and
        ops[22] = new BrileRix.Util.Expression.Operator(Expression.OP_AND, "AND", 4, 2, NEXT_VALUE);
        ops[23] = new BrileRix.Util.Expression.Operator(Expression.OP_AND, "&&",  4, 2, NEXT_VALUE);
        // binary
        ops[24] = new BrileRix.Util.Expression.Operator(Expression.OP_BW_AND, "&",  7, 2, NEXT_VALUE);
        ops[25] = new BrileRix.Util.Expression.Operator(Expression.OP_BW_XOR, "^",  6, 2, NEXT_VALUE);
        ops[26] = new BrileRix.Util.Expression.Operator(Expression.OP_OR, "OR", 3, 2, NEXT_VALUE);
        ops[27] = new BrileRix.Util.Expression.Operator(Expression.OP_OR, "||", 3, 2, NEXT_VALUE);
        ops[28] = new BrileRix.Util.Expression.Operator(Expression.OP_BW_OR, "|",  5, 2, NEXT_VALUE);
        // conditional
        ops[29] = new BrileRix.Util.Expression.Operator(Expression.OP_CONDITIONAL, "?",  2, 2, NEXT_VALUE);
        ops[30] = new BrileRix.Util.Expression.Operator(Expression.OP_TRINARY, ":",  2, 2, NEXT_VALUE);
        // fictitious operator for comma (,)
        ops[31] = new BrileRix.Util.Expression.Operator(Expression.OP_COMMA, ",",   1, 2, NEXT_VALUE);
        // parenthesis 
        ops[32] = new BrileRix.Util.Expression.Operator(Expression.OP_PAREN_OPEN, "(", 0, 1, NEXT_VALUE);
        // A close parenthesis plays a binary role and is followed by an operator, as after any
        // finished value; ParseOperator makes an exception for an empty function call such as
        // "f()".
        ops[33] = new BrileRix.Util.Expression.Operator(Expression.OP_PAREN_CLOSE, ")", 0, 2, NEXT_MAYBE_OPERATOR);
        OperatorList = ops;
    }

    /// <summary>
    /// The list of operators recognized by the tokenizer
    /// </summary>
    private static readonly BrileRix.Util.Expression.Operator[] OperatorList;

    /// <summary>
    /// The current position.
    /// </summary>
    internal int Pc;
    
    /// <summary>
    /// The current number of paren.
    /// </summary>
    internal int Paren;
    /// <summary>
    /// Open parentheses that belong to a function call; ParseIdentifier counts them here and not in
    /// Paren, and ParseOperator uses the split to match each ')' to the right kind of '('.
    /// </summary>
    internal int FuncParen;
    /// <summary>
    /// The current expected type - valid (next) token types.
    /// </summary>
    internal int Expect;
    
    /// <summary>
    /// The expression text 
    /// </summary>
    internal string Text;

    /// <summary>
    /// Text length
    /// </summary>
    internal int TextLength;
    
    /// <summary>
    /// In-fix expression
    /// </summary>
    internal JArrayList InFix;
    
    /// <summary>
    /// Post-fix expression
    /// </summary>
    internal JArrayList PostFix;
    
    /// <summary>
    /// Call back instance for methods/variables during expression evaluation
    /// </summary>
    internal CallBack BuiltInCb;
    
    /// <summary>
    /// Call back instance for methods during expression evaluation only
    /// </summary>
    internal CallBack Cb;
    
    /// <summary>
    /// Call back instance for operators within an expression
    /// </summary>
    internal OperatorOverloadingCallBack Oocb;
    
    /// <summary>
    /// Translation Callback for the methods and variables within the expression
    /// and the operator overloading methods
    /// </summary>
    internal TranslationCallBack Tcb;

    /// <summary>
    /// Shared by every constructor; the built-in callback is always present, so toString, toFloat
    /// and toFixed resolve whatever user callback is set.
    /// </summary>
    private void _AP_Init()
    {
        Lgr = Logger.GetLogger("com.brilerix.util.expression.Expression");
        BuiltInCb = new BuiltInCallBack();

    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="_text">_text</param>
    /// <param name="cb">cb</param>
    public Expression(string _text, CallBack cb)
    {
        _AP_Init();
        // Constructors 1 and 3 set the user callback; constructors 2 and 4 leave Cb unset, which
        // matters for any later step that looks names up through Cb.
        SetCallBack(cb);
        SetText(_text);

    }

    /// <summary>
    /// Constructor 2.
    /// </summary>
    /// <param name="_text">_text</param>
    /// <param name="tcb">tcb</param>
    public Expression(string _text, TranslationCallBack tcb)
    {
        _AP_Init();
        SetTranslationCallBack(tcb);
        SetText(_text);

    }

    /// <summary>
    /// Constructor 3.
    /// </summary>
    /// <param name="_text">_text</param>
    /// <param name="cb">cb</param>
    /// <param name="oocb">oocb</param>
    public Expression(string _text, CallBack cb, OperatorOverloadingCallBack oocb)
    {
        _AP_Init();
        SetCallBack(cb);
        SetOperatorOverloadingCallBack(oocb);
        SetText(_text);

    }

    /// <summary>
    /// Constructor 4.
    /// </summary>
    /// <param name="_text">_text</param>
    /// <param name="oocb">oocb</param>
    public Expression(string _text, OperatorOverloadingCallBack oocb)
    {
        _AP_Init();
        SetOperatorOverloadingCallBack(oocb);
        SetText(_text);

    }

    /// <summary>
    /// Set the expression text this evaluator is suppose to evaluate.
    /// This also sets the position and length of the expression, 
    /// this can be called after the first expression is evaluated and 
    /// thus saves a call to instantiate this expression evaluator.
    /// </summary>
    /// <param name="_text">_text</param>
    public virtual void SetText(string _text)
    {
        // Only the text and its length change here; the InFix and PostFix lists of an earlier
        // Compile stay as they were until Compile runs again, so Evaluate and Translate keep
        // working on the old expression until then.
        this.Text = _text;
        if(this.Text != null)
        {
            TextLength = this.Text.Length;
        }
        else
        {
            // A null text gets length 0, so tokenizing finds no tokens and Evaluate later reports
            // "Empty expression".
            TextLength = 0;
        }
    }

    /// <summary>
    /// Returns the exact expression text this evaluator is parsing.
    /// </summary>
    /// <returns>string</returns>
    public virtual string GetText()
    {
        return this.Text;
    }

    /// <summary>
    /// ToString
    /// </summary>
    /// <returns>string</returns>
    public override string ToString()
    {
        return GetText();
    }

    /// <summary>
    /// Returns the call back used for evaluation
    /// </summary>
    public virtual CallBack GetCallBack()
    {
        return Cb;
    }

    /// <summary>
    /// Set the call back to be used for evaluation
    /// </summary>
    /// <param name="cb">cb</param>
    public virtual void SetCallBack(CallBack cb)
    {
        Cb = cb;
    }

    /// <summary>
    /// Returns the translation call back used for translation
    /// </summary>
    public virtual TranslationCallBack GetTranslationCallBack()
    {
        return Tcb;
    }

    /// <summary>
    /// Set the call back to be used for translation
    /// </summary>
    /// <param name="tcb">tcb</param>
    public virtual void SetTranslationCallBack(TranslationCallBack tcb)
    {
        Tcb = tcb;
    }

    /// <summary>
    /// Returns the call back used while evaluating an operator
    /// </summary>
    public virtual OperatorOverloadingCallBack GetOperatorOverloadingCallBack()
    {
        return Oocb;
    }

    /// <summary>
    /// Set the call back to be used while evaluating an operator
    /// </summary>
    /// <param name="oocb">oocb</param>
    public virtual OperatorOverloadingCallBack SetOperatorOverloadingCallBack(OperatorOverloadingCallBack oocb)
    {
        // Returns the callback it just stored, so a call can be chained.
        return Oocb = oocb;
    }

    /// <summary>
    /// Returns the in-fix expression
    /// </summary>
    /// <returns>string</returns>
    public virtual string GetInFixSrc()
    {
        return this.GetSrc(false, InFix);
    }

    /// <summary>
    /// Returns the post-fix notation
    /// </summary>
    /// <returns>string</returns>
    public virtual string GetPostFixSrc()
    {
        // The postfix form marks each function with "#" and its parameter count, which makes the
        // count check easy in debug output.
        return this.GetSrc(true, PostFix);
    }

    private bool IsSpace(char c)
    {
        return c == ' ' || c == '\n' || c == '\t' || c == '\r';
    }

    private bool IsDigit(char c)
    {
        return '0' <= c && c <= '9';
    }

    private bool IsHexDigit(char c)
    {
        return IsDigit(c) || 'a' <= c && c <= 'f' || 'A' <= c && c <= 'F';
    }

    private bool IsLetter(char c)
    {
        return ('a' <= c && c <= 'z') ||
                ('A' <= c && c <= 'Z');
    }

    private bool IsStartOfIdentifier(char c)
    {
        return IsLetter(c) || c == '_' || c == '$';
    }

    private bool IsIdentifier(char c)
    {
        return IsStartOfIdentifier(c) || IsDigit(c) || c == '.';
    }

    private void SkipSpace()
    {
        while (Pc < TextLength && IsSpace(this.Text[Pc]))
        {
            Pc++;
        }
    }

    private Token NextToken()
    {
        // yank out all white spaces
        SkipSpace();

        // Null is the end-of-input signal that ToInfix loops on.
        if (Pc >= TextLength)         
        {
            return null;
        }

        char c = this.Text[Pc];    

        if (c == '\"' || c == '\'')
        {
            // A value is legal only where one is expected; a literal right after another value, as
            // in "1 'a'", is a syntax error.
            if (Expect != NEXT_VALUE)
            {
                throw new ExSyntax("Unexpected string literal '" + c + "' at column " + (Pc+1));
            }
            Expect = NEXT_MAYBE_OPERATOR;
            return ParseStringLiteral();
        }

        // A word that is an operator, such as AND, OR, NOT, LT or EQ, goes to ParseOperator.
        // The match is case-sensitive, so "and" is read as a variable.
        if (IsStartOfIdentifier(c))
        {
            int      i;
            int      size;
            int      maxlen;
            int      len;
            int      savedExpect;
            int      savedPc;
            OperandToken      s;

            // The whole word must match, so an identifier that begins with an operator word,
            // such as "ORDER", is read as an identifier.
            for (i=0, size=OperatorList.Length; i<size; i++)
            {
                len = OperatorList[i].Text.Length;
                maxlen = TextLength - Pc;

                if (maxlen >= len && StringSupport.RegionMatches(OperatorList[i].Text, false, 0, Text, Pc, len)
                    && (maxlen == len || !IsIdentifier(Text[Pc + len])))
                {
                    return ParseOperator();
                }
            }

            // Position and expectation are saved first because ParseIdentifier advances Pc and
            // overwrites Expect before the check below can report the original column.
            savedExpect = Expect;
            savedPc = Pc;
            s = ParseIdentifier();
            // The identifier is parsed before the check so that the error message can show the
            // whole name.
            if (savedExpect != NEXT_VALUE)
            {
                throw new ExSyntax("Unexpected identifier '" + Support.ToString(s.GetAsString()) + "' at column " + (savedPc+1));
            }
            return s;
        }

        if (IsDigit(c) || c == '.')
        {
            int         column;


            column = Pc;
            // A leading '.' is only allowed when a digit follows, so ".5" parses but a lone "." or
            // ".x" is rejected here with its column.
            if (c == '.')
            {
                // A number may start with '.', like .5, but only
                // if the next character is numeric.
                if (Pc+1 >= TextLength || !IsDigit(this.Text[Pc+1]))
                {
                    throw new ExSyntax("Illegal numeric literal '" + c + "' at column " + (column+1));
                }
            }
            OperandToken tk = ParseNumericLiteral(); 
            
            // The check comes after parsing so the message shows the complete literal; Expect is
            // untouched by ParseNumericLiteral, so it still holds the value from before.
            if (Expect != NEXT_VALUE)
            {
                throw new ExSyntax("Unexpected numeric literal '" + Support.ToString(tk.GetAsString()) + "' at column " + (column+1));
            }
            
            Expect = NEXT_MAYBE_OPERATOR;
            return tk;
        }

        return ParseOperator();
    }


    /// <summary>
    /// Pc must be on the opening quote. The same quote character ends the literal, so "'" may
    /// appear inside "..." and the reverse.
    /// </summary>
    private Token ParseStringLiteral()
    {
        // The column is 1-based and points at the opening quote, for use in error messages and on
        // the token.
        int        i = Pc+1;
        StringBuilder buffer = new StringBuilder();
        char       t = this.Text[Pc++];      

        while (Pc < TextLength && this.Text[Pc] != t)
        {
            char c = this.Text[Pc];
            // The character after a backslash is appended as it stands and never ends the literal,
            // so \" keeps a quote inside a "..." string. A backslash as the last character of the
            // text is appended itself.
            if(Pc + 1 < TextLength && c == '\\')
            {
                Pc++;
                c = this.Text[Pc];
            }
            buffer.Append(c);
            Pc++;
        }
        


        // Running out of text before the closing quote means the literal was never closed; the
        // message repeats the quote and what was collected.
        if(Pc >= TextLength)
        {
            throw new ExSyntax("Unterminated string literal at column " + i +": " + t + Support.ToString(buffer.ToString()));
        }

        // Steps past the closing quote so the next token starts after it.
        Pc++;
        
        return new OperandToken(i, OPERAND_STRING, buffer.ToString());
    }


    /// <summary>
    /// Pc is on the first digit or '.'. Digits, at most one '.', then more digits are consumed, so
    /// "1.", ".5" and "2.0" are all floats and "1.2.3" stops before the second '.'.
    /// </summary>
    private OperandToken ParseNumericLiteral()
    {
        int      i = (Pc+1);
        // The digit loop below takes the first character when it is a digit, which is why a lone
        // "0" leaves Pc == start + 1 for the hex check; a leading '.' is left to the '.' branch.
        int      start = Pc;
        bool     isFloat = false;

        while (Pc < TextLength && IsDigit(this.Text[Pc]))
        {
            Pc++;
        }

        if (Pc < TextLength && this.Text[Pc] == '.')
        {
            Pc++;

            isFloat = true;
            while (Pc < TextLength && IsDigit(this.Text[Pc]))
            {
                Pc++;
            }
        }
        
        // We've got a hex number.
        if(Pc == (start + 1) && (Pc + 1 < TextLength) && 
            (this.Text[start] == '0') && ((this.Text[Pc] == 'x') || (this.Text[Pc] == 'X')) && (IsHexDigit(this.Text[Pc+1])))
        {
            int value = 0;
            char c;
            // This should advance us past the x or X...
            Pc++;
            while(Pc < TextLength && IsHexDigit(this.Text[Pc]))
            {
                c = this.Text[Pc++];
                // Each digit shifts in four bits, so "0x1F" gives 1 * 16 + 15 = 31. The value is a
                // plain int, so past eight hex digits the high bits are shifted out.
                value <<= 4;
                if(IsDigit(c))
                {
                    value += (c - '0');
                }
                else if(('a' <= c) && (c <= 'f'))
                {
                    value += (10 + (c - 'a'));
                }
                else
                {
                    value += (10 + (c - 'A'));
                }
            }
            // Hex literals carry a ready int value; every other literal keeps its source text,
            // converted later by OperandToken.
            return new OperandToken(i, OPERAND_FIXED, value);
        }

        if (isFloat)
        {
            // Substring takes start and end indexes here; Pc sits one past the last character
            // consumed.
            return new OperandToken(i, OPERAND_FLOAT, StringSupport.Substring(Text, start, Pc));            
        }
        else
        {
            // A leading zero such as "07777" is just a fixed literal kept as text; any octal
            // reading would depend on OperandToken.
            return new OperandToken(i, OPERAND_FIXED, StringSupport.Substring(Text, start, Pc));            
        }
    }       



    /// <summary>
    /// After the first character, identifiers may hold letters, digits, '_', '$' and '.', so dotted
    /// names like "a.b" form one variable.
    /// </summary>
    private OperandToken ParseIdentifier()
    {
        int        i = (Pc+1);
        int start = Pc++;

        while (Pc < TextLength && IsIdentifier(this.Text[Pc]))
        {
            Pc++;
        }

        // A '(' right after the name, with no space in between, makes it a function; "f (x)" is
        // read as the variable f followed by a parenthesis.
        if (Pc < TextLength && this.Text[Pc] == '(')
        {
            // The '(' becomes part of the function token's text, which is why every later name
            // lookup drops the last character.
            Pc++;
            FuncParen++;
            // A function call is followed by an argument, or by ')' for an empty call.
            Expect = NEXT_VALUE;
            return new OperandToken(i, OPERAND_FUNCTION, StringSupport.Substring(Text, start, Pc));
        }
        else
        {
            Expect = NEXT_MAYBE_OPERATOR;
            return new OperandToken(i, OPERAND_VARIABLE, StringSupport.Substring(Text, start, Pc));                
        }
    }


    /// <summary>
    /// Chooses the operator entry that fits both the text at Pc and the current expectation,
    /// updates the parenthesis counts and moves Pc past the operator text.
    /// </summary>
    private Token ParseOperator()
    {
        int        i = (Pc+1);
        int     k;
        // found records the last entry whose text matched, even with the wrong role; it separates
        // "no such operator" from "operator in the wrong place".
        int     found = -1;
        int     existing = 0;
        // A ')' right after a function's '(' ends an empty call such as "f()", also inside plain
        // parentheses.
        bool emptyCall = InFix.Size() > 0 && InFix.Get(InFix.Size() - 1) is OperandToken && ((OperandToken)InFix.Get(InFix.Size() - 1)).GetOperandType() == OPERAND_FUNCTION;

        for (k=0; k<OperatorList.Length; k++) 
        {
            existing = OperatorList[k].Text.Length;
            int avail = TextLength - Pc;

            if (avail >= existing && StringSupport.RegionMatches(OperatorList[k].Text, false, 0, Text, Pc, existing))
            {
                found = k;

                // When the loop breaks here, k is the chosen entry; when it runs to the end
                // without a break, k equals the table length.
                if (OperatorList[k].Role == Expect)
                {
                    break;
                }
                else if (OperatorList[k].Type == Expression.OP_PAREN_CLOSE && Expect == NEXT_VALUE && emptyCall)
                {
                    break;
                }
            }
        }

        if (found < 0)
        {
            throw new ExSyntax("Unknown operator '" + Text[Pc] + "' at column " + i);
        }
        else if (k >= OperatorList.Length)
        {
            // We are here because the token starts with a valid operator but 
            // none is expected at this very position, ex: +- 
            throw new ExSyntax("Unexpected operator '" + Text[Pc] + "' at column " + i);
        }
        else if (OperatorList[k].Role != Expect)
        {
            // Only reachable through the empty-call break above; that one role mismatch is allowed
            // and needs no action.
            if (OperatorList[k].Type == Expression.OP_PAREN_CLOSE && emptyCall)
            {

            }
            else
            {
                throw new ExSyntax("Unexpected operator '" + Text[Pc] + "' at column " + i);
            }
        }


        if (OperatorList[k].Type == Expression.OP_PAREN_CLOSE)
        {
            // With no plain parentheses open, a ')' must close a function call; FuncParen reaching
            // zero with none left is an unmatched ')'.
            if (Paren == 0)
            {
                if (FuncParen == 0)
                    throw new ExSyntax("Unmatched ')' at column " + i);
                FuncParen--;
            }
            else
            {
                Paren--;
            }
        }
        else if (OperatorList[k].Type == Expression.OP_PAREN_OPEN)
        {
            Paren++;
        }

        OperatorToken s = new OperatorToken(i, OperatorList[k]);
        s.SetPrecedence(OperatorList[k].Precedence);

        // Reading the next expectation from the table is what lets the same text, such as "-", be
        // unary after an operator and binary after a value.
        Expect = OperatorList[k].NextTokenType;
        // existing holds the text length of entry k, because the loop left it there on the break.
        Pc += existing;

        return s;
    }


    private string GetSrc(bool isPostFix, JArrayList l)
    {
        StringBuilder buff = new StringBuilder();

        if(l != null)
        {
            for (int i=0; i<l.Size(); i++)
            {
                if (i > 0)
                {
                    buff.Append(" ");
                }

                Token s = (Token)l.Get(i);
                buff.Append(s.ToString());

                if (isPostFix && s.GetTokenType() == TOKEN_OPERAND)
                {
                    OperandToken o = (OperandToken)s;

                    if (o.GetOperandType() == OPERAND_FUNCTION)
                    {
                        buff.Append("#");
                        buff.Append(o.GetNumParameters());
                        buff.Append(")");
                    }
                }
             }
        }

        return buff.ToString();
    }

    /// <summary>
    /// Try to generate the infix expression from the input expression.
    /// </summary>
    private void ToInfix()
    {
        // All tokenizer state is reset, so Compile can run again after SetText.
        Pc = 0;
        Paren = 0;
        FuncParen = 0;
        Expect = NEXT_VALUE;
        InFix = new JArrayList(32);
        Token s;

        while ((s = NextToken()) != null)
        {
            InFix.Add(s);
        }
    }    

    /// <summary>
    /// Walks the operator stack from top to bottom and adds the net effect of the token last put
    /// in PostFix to the count of the first function operand it finds, the innermost open call:
    /// one for a value, none for a unary operator, minus one for a binary operator and minus two
    /// for the conditional ':'. With no function on the stack it does nothing.
    /// </summary>
    private void IncrementCurFuncNumParameters(JStack s)
    {
        Token last = (Token)PostFix.Get(PostFix.Size() - 1);
        int n = last.GetTokenType() != TOKEN_OPERAND ? (((OperatorToken)last).GetOperatorType() == OP_TRINARY ? -2 : 1 - ((OperatorToken)last).GetOperator().Role) : 1;
        BrileRix.Framework.Util.IJListIterator li = s.ListIterator(s.Size());
        // walk back through the stack to the innermost function operand
        // and add n to its numParameters
        while (li.HasPrevious())
        {
            Token token = (Token)li.Previous();
            if (token.GetTokenType() == TOKEN_OPERAND)
            {
                OperandToken oToken = (OperandToken)token;
                if (oToken.GetOperandType() == OPERAND_FUNCTION)
                {
                    oToken.SetNumParameters(oToken.GetNumParameters() + n);
                    break;
                }

            }
        }

    }

    /// <summary>
    /// Converts an in-fix expression to post-fix expression using the Shunting Yard Algorithm. 
    /// http://mathworld.wolfram.com/Shunting-YardAlgorithm.html
    /// </summary>
    private void ToPostfix()
    {
        // Remembers a '?' waiting for its ':'. Only one is held at a time, so a second '?' before
        // a ':' replaces the first.
        OperatorToken pendingConditionalTokenPosition = null;     
        
        JStack s = new JStack();
        PostFix = new JArrayList();
        // Counts opening parentheses and function calls during this pass only; the tokenizer's
        // count is overwritten.
        Paren = 0;
        
        // Walk the in-fix expression, and convert it to post-fix
        for(int i=0;i< InFix.Size();i++)
        {
            Token token = (Token)InFix.Get(i);
            
            switch (token.GetTokenType())
            {
                case TOKEN_OPERAND:
                    OperandToken oToken = (OperandToken)token;
                    switch (oToken.GetOperandType())
                    {
                        case OPERAND_FUNCTION:
                            string name = oToken.GetAsString();
                            // remove the '('from the function name
                            name = StringSupport.Substring(name, 0, name.Length-1);
                            // unless translating, either the call back
                            // or the built-in call back needs to support this
                            if(Tcb == null)
                            {
                                // Any other name needs a user callback; the built-in set holds
                                // only toString, toFixed and toFloat.
                                if((Cb == null || !Cb.FuncExists(name)) && !((BuiltInCallBack)BuiltInCb).FuncExists(name))
                                {
                                    throw new ExSyntax("Unknown function '" + Support.ToString(name) + "' at column " + oToken.GetColumn());
                                }
                            }
                            Paren++;
                            // The count starts at zero and IncrementCurFuncNumParameters keeps it
                            // at the number of argument values while the call stays on the stack.
                            oToken.SetNumParameters(0);
                            // The function waits on the operator stack, below its arguments, and
                            // goes to the output when its ')' is reached.
                            s.Push(oToken);
                            break;

                        case OPERAND_VARIABLE:
                            // unless translating, either the call back
                            // or the built-in call back needs to support this
                            if(Tcb == null)
                            {
                                // BuiltInCallBack.VarExists always returns false, so every
                                // variable has to be known to the user callback.
                                if ((Cb == null || !Cb.VarExists(oToken.GetAsString())) && !((BuiltInCallBack) BuiltInCb).VarExists(oToken.GetAsString()))
                                {
                                    throw new ExSyntax("Unknown variable '" + Support.ToString(oToken.GetAsString()) + "' at column " + oToken.GetColumn());
                                }
                            }
                            PostFix.Add(oToken);
                            IncrementCurFuncNumParameters(s);
                            
                            break;

                        default:
                            // Literals go straight to the output; they need no lookup.
                            PostFix.Add(oToken);
                            IncrementCurFuncNumParameters(s);
                            break;
                    }
                    break;
                    
                case TOKEN_OPERATOR:
                    OperatorToken opToken = (OperatorToken)token;
                    switch (opToken.GetOperatorType())
                    {
                        case OP_PAREN_OPEN:
                            Paren++;
                            s.Push(opToken);
                            break;

                        case OP_PAREN_CLOSE:
                            Paren--;

                            // Pops until a '(' (dropped) or a function operand (output, then
                            // stop), so a function's closing parenthesis places the function after
                            // its arguments in postfix order.
                            while (s.Size() > 0)
                            {
                                Token st = (Token)s.Pop();
                                if (st.GetTokenType() == TOKEN_OPERATOR && ((OperatorToken)st).GetOperatorType() == OP_PAREN_OPEN)
                                {
                                    break;
                                }

                                PostFix.Add(st);
                                // Each operator taken off the stack here lowers the count of the
                                // function below it by the operands it takes beyond one; a function
                                // taken off counts as one value of the next outer call.
                                IncrementCurFuncNumParameters(s);

                                if (st.GetTokenType() == TOKEN_OPERAND && ((OperandToken)st).GetOperandType() == OPERAND_FUNCTION)
                                {
                                    break;
                                }
                            }
                            break;

                        default:
                            
                            // a conditional must be of the form x? y: z
                            // and since this was implemented as a binary operator
                            // we must check what the ordering was - we do that here.
                            if(opToken.GetOperatorType() == OP_TRINARY)
                            {
                                // A ':' is only valid while a '?' is pending; matching clears the
                                // pending state so another conditional can follow.
                                if(pendingConditionalTokenPosition != null)
                                {
                                    pendingConditionalTokenPosition = null;
                                }
                                else
                                {
                                    throw new ExSyntax("Conditional sequence at column " + opToken.GetColumn() + " must be of the form (x ? y : z)");
                                }
                            }
                            
                            
                            while (s.Size() > 0)
                            {
                                Token st = (Token)s.Peek();
                                
                                // Using <= pops equal-precedence operators too, so operators of
                                // one level group left to right: "a - b - c" becomes "a b - c -".
                                // A waiting ':' stays, so conditionals group right to left:
                                // "a ? b : c ? d : e" becomes "a b c d e : :". A unary operator
                                // stays too, as its operand is still to come: "- -a" becomes "a - -".
                                if (opToken.GetPrecedence() < st.GetPrecedence() || opToken.GetPrecedence() == st.GetPrecedence()
                                    && !(st.GetTokenType() == TOKEN_OPERATOR && ((OperatorToken)st).GetOperatorType() == OP_TRINARY)
                                    && opToken.GetOperator().Role != 1)
                                {
                                    PostFix.Add(s.Pop());
                                    IncrementCurFuncNumParameters(s);
                                }
                                else
                                {
                                    break;
                                }
                            }

                            // Comma and '?' only flush the stack. The ':' stays as the single
                            // operator that later takes all three conditional operands.
                            if(opToken.GetOperatorType() != OP_COMMA && opToken.GetOperatorType() != OP_CONDITIONAL)
                            {
                                s.Push(opToken);
                            }
                            // and now we set it after doing the work above - but only for the
                            // conditional token position...we check that while dealing with
                            // post-fix conversion
                            if(opToken.GetOperatorType() == OP_CONDITIONAL)
                            {
                                pendingConditionalTokenPosition = opToken;
                            }
                            
                            break;
                    }
                    break;
            }
            
        }

        // there is a pending conditional but the statement is terminated - so an error
        if(pendingConditionalTokenPosition != null)
        {
            // A '?' with no ':' before the end of input is reported at the column of the '?'.
            throw new ExSyntax("Conditional sequence at column " + pendingConditionalTokenPosition.GetColumn() + " not terminated - must be of the form (x ? y : z)");
        }        
        
        // pop off the remaining operators and push it as a post-fix expression
        while (s.Size() > 0)
        {
            // What is left in the stack goes out in reverse push order, the usual end of the
            // shunting-yard pass.
            PostFix.Add(s.Pop());
        }
    }

    /// <summary>
    /// Generate the parse tree / post-fix expression 
    /// to be used later during expression 'evaluation'
    /// </summary>
    public virtual void Compile()
    {
        // Tokenizing must come first; ToPostfix reads the InFix list it builds, and either step
        // may throw ExSyntax with a column.
        ToInfix();
        ToPostfix();
    }

    /// <summary>
    /// Evaluate will set up the call back first, and then it will run a 
    /// post-fix expression evaluation.
    /// </summary>
    /// <returns>OperandToken</returns>
    public virtual OperandToken Evaluate()
    {
        // PostFix stays null until Compile has run without error.
        if(PostFix == null)
        {
            throw new ExEval("Expression cannot be evaluated until it has been sucessfully compiled");
        }

        if(Oocb == null)
        {
            // Default operator semantics are set up lazily and then stay on the instance for later
            // calls.
            Oocb = new OpOverloadCallBackImpl();
        }

        JStack s = new JStack();

        for (int i = 0; i<PostFix.Size(); i++)
        {
            Token token = (Token)PostFix.Get(i);

            switch (token.GetTokenType())
            {
                case TOKEN_OPERAND:
                    
                    OperandToken oToken = (OperandToken)token;
                    switch (oToken.GetOperandType())
                    {
                        case OPERAND_FUNCTION:
                            JArrayList args = new JArrayList();

                            for (int j=0; j<oToken.GetNumParameters(); j++)
                            {
                                // Arguments come off the stack last first, so inserting each at
                                // index 0 restores source order: for f(a, b) the list is [a, b].
                                args.Add(0, s.Pop());
                            }
                            // Built-ins are checked first, so a user function named toString,
                            // toFixed or toFloat is never reached during evaluation.
                            if(IsBuiltInFunction(oToken))
                            {
                                s.Push(BuiltInCb.FuncValue(oToken, args));
                            }
                            else
                            {
                                s.Push(Cb.FuncValue(oToken, args));
                            }
                            break;

                        case OPERAND_VARIABLE:
                            if(IsBuiltInVariable(oToken))
                            {
                                s.Push(BuiltInCb.VarValue(oToken));
                            }
                            else
                            {
                                s.Push(Cb.VarValue(oToken));
                            }
                            break;

                        default:
                            s.Push(oToken);
                            break;
                    }                               
                    break;

                case TOKEN_OPERATOR:
                    
                    OperatorToken oper = (OperatorToken)token;

                    switch (oper.GetOperatorType())
                    {
                        // unary operator
                        case OP_U_PLUS:
                        case OP_U_MINUS:
                        case OP_U_NOT:
                            OperandToken n = (OperandToken)s.Pop();
                            OperatorOverloadingCallBack callBackImpl = GetOperatorOverloadingCallBack();
                            if(callBackImpl != null)
                            {
                                s.Push(callBackImpl.UnaryOpValue(oper, n));
                            }
                            else
                            {
                                throw new ExEval("Operator evaluator is null");
                            }
                            break;
                            
                        // binary operator
                        case OP_ADD:
                        case OP_SUB:
                        case OP_MUL:
                        case OP_DIV:
                        case OP_MOD:
                        case OP_AND:
                        case OP_OR:
                        case OP_BW_AND:
                        case OP_BW_XOR:
                        case OP_BW_OR:
                        case OP_EQ:
                        case OP_NE:
                        case OP_LT:
                        case OP_GT:
                        case OP_LTE:
                        case OP_GTE:
                            OperandToken b = (OperandToken)s.Pop();
                            OperandToken a = (OperandToken)s.Pop();

                            callBackImpl = GetOperatorOverloadingCallBack();
                            if(callBackImpl != null)
                            {
                                s.Push(callBackImpl.BinaryOpValue(oper, a, b));
                            }
                            else
                            {
                                throw new ExEval("Operator evaluator is null");
                            }
                            break;
                        
                        // conditional
                        case OP_TRINARY:
                            // Without a '?' the stack may hold fewer than the three values the
                            // conditional needs.
                            if (s.Size() < 3)
                            {
                                throw new ExEval("Malformed conditional expression (missing '?')");
                            }         
                            
                            // Postfix order is condition, then-value, else-value, so the pops come
                            // in reverse: c is the else-value, z the then-value and v the
                            // condition.
                            OperandToken c = (OperandToken)s.Pop();
                            OperandToken z = (OperandToken)s.Pop();
                            OperandToken v = (OperandToken)s.Pop();

                            callBackImpl = GetOperatorOverloadingCallBack();
                            if(callBackImpl != null)
                            {
                                s.Push(callBackImpl.TrinaryOpValue(oper, v, z, c));
                            }
                            else
                            {
                                throw new ExEval("Operator evaluator is null");
                            }
                            break;

                    }
                    break;    
            }
        }
        
        // Only the top value is returned; anything below it on the stack is not inspected.
        if (s.Size() > 0)
        {
            OperandToken result = (OperandToken) s.Pop();
            // A NOVALUE result is raised as ExNoValue with its own text and column.
            if (result.GetOperandType() == OPERAND_NOVALUE)
            {
                throw new ExNoValue(result.GetAsString(), result.GetColumn());
            }
            return result;
        }
        else
        {
            throw new ExEval("Empty expression");
        }   

    }

    /// <summary>
    /// Translate the expression using the translation call back
    /// </summary>
    /// <returns>string</returns>
    public virtual string Translate()
    {
        // In translation mode every stack entry is a string of target text returned by the
        // translation callback.
        JStack s = new JStack();

        if(PostFix == null)
        {
            throw new ExEval("Expression cannot be evaluated until it has been sucessfully compiled");
        }

        for (int i = 0; i<PostFix.Size(); i++)
        {
            Token token = (Token)PostFix.Get(i);

            switch (token.GetTokenType())
            {
                case TOKEN_OPERAND:
                    
                    OperandToken oToken = (OperandToken)token;
                    switch (oToken.GetOperandType())
                    {
                        case OPERAND_FUNCTION:
                            JArrayList args = new JArrayList();

                            for (int j=0; j<oToken.GetNumParameters(); j++)
                            {
                                // Same reverse pop and insert at index 0 as in Evaluate, so the
                                // callback gets arguments in source order.
                                args.Add(0, s.Pop());
                            }
                            s.Push(Tcb.FuncValue(oToken, args));
                            break;

                        case OPERAND_VARIABLE:
                            s.Push(Tcb.VarValue(oToken));
                            break;
                        case OPERAND_STRING:
                            s.Push(Tcb.StrValue(oToken));
                            break;
                        case OPERAND_FLOAT:
                            s.Push(Tcb.NumValue(oToken));
                            break;
                        case OPERAND_FIXED:
                            s.Push(Tcb.NumValue(oToken));
                            break;
                        case OPERAND_BOOLEAN:
                            s.Push(Tcb.BoolValue(oToken));
                            break;
                        case OPERAND_OBJDEF:
                            s.Push(Tcb.ObjValue(oToken));
                            break;
                        case OPERAND_UNDEFINED:
                            s.Push(Tcb.UndefinedValue(oToken));
                            break;
                        case OPERAND_NOVALUE:
                            s.Push(Tcb.NoValue(oToken));
                            break;
                    }  
                    break;

                case TOKEN_OPERATOR:
                    
                    OperatorToken oper = (OperatorToken)token;

                    switch (oper.GetOperatorType())
                    {
                        // unary operator
                        case OP_U_PLUS:
                        case OP_U_MINUS:
                        case OP_U_NOT:
                            string n = (string) s.Pop();
                            s.Push(Tcb.UnaryOpValue(oper, n));
                            break;
                            
                        // binary operator
                        case OP_ADD:
                        case OP_SUB:
                        case OP_MUL:
                        case OP_DIV:
                        case OP_MOD:
                        case OP_AND:
                        case OP_OR:
                        case OP_BW_AND:
                        case OP_BW_XOR:
                        case OP_BW_OR:
                        case OP_EQ:
                        case OP_NE:
                        case OP_LT:
                        case OP_GT:
                        case OP_LTE:
                        case OP_GTE:
                            string b = (string)s.Pop();
                            string a = (string)s.Pop();

                            s.Push(Tcb.BinaryOpValue(oper, a, b));
                            break;
                        
                        // conditional
                        case OP_TRINARY:
                            if (s.Size() < 3)
                            {
                                throw new ExEval("Malformed conditional expression (missing '?')");
                            }         
                            
                            // Same order as Evaluate: c is the else-text, z the then-text and v
                            // the condition text.
                            string c =(string) s.Pop();
                            string z =(string) s.Pop();
                            string v =(string) s.Pop();

                            s.Push(Tcb.TrinaryOpValue(oper, v, z, c));
                            break;

                    }
                    break;    
            }
        }
        
        if (s.Size() <= 0)
        {
            throw new ExEval("Empty expression");
        }
        
        // Unlike Evaluate, leftover values are an error here, as with two values and no operator
        // between them.
        if (s.Size() > 1)
        {
            throw new ExEval("Multiple values on stack, possible missing parentheses");
        }   
        
        return (string) s.Pop();
    }

    /// <summary>
    /// Checks the name of the method specified in operand token
    /// to see if its a built-in function
    /// </summary>
    /// <param name="t">t</param>
    /// <returns>bool</returns>
    protected internal virtual bool IsBuiltInFunction(OperandToken t)
    {
        string name = t.GetAsString();
        // The token text ends with '(', which is removed before the lookup.
        return ((BuiltInCallBack)BuiltInCb).FuncExists(BrileRix.Framework.Lang.StringSupport.Substring(name, 0, name.Length-1));
    }
    
    /// <summary>
    /// Checks the name of the variable specified in operand token
    /// to see if its a built-in variable
    /// </summary>
    /// <param name="t">t</param>
    /// <returns>bool</returns>
    protected internal virtual bool IsBuiltInVariable(BrileRix.Util.Expression.OperandToken t)
    {
        return ((BuiltInCallBack)BuiltInCb).VarExists(t.GetAsString());
    }

    /// <summary>
    /// Implements built-in:
    /// <p>
    ///    +---------------+--------+-----------------------------+----------------------------------------+
    ///    | Function Name | #Args  |          Returns            |                Action                  |
    ///    +---------------+--------+-----------------------------+----------------------------------------+
    ///    |  toString     |   1    |   string argument [string]  | Convert the given object to a string   |
    ///    |---------------+--------+-----------------------------+----------------------------------------|
    ///    |  toFloat      |   1    |   float argument [float]    | Convert the given object to a float    |
    ///    |---------------+--------+-----------------------------+----------------------------------------|
    ///    |  toFixed      |   1    |   double argument [fixed]   | Convert the given object to a fixed    |
    ///    +---------------+--------+-----------------------------+----------------------------------------+
    /// </summary>
    internal class BuiltInCallBack : CallBack
    {
        /*
        *  Empty default constructor.
        */
        public BuiltInCallBack() 
        {
        }

        /// <summary>
        /// Tests if the variable exists
        /// </summary>
        /// <param name="name">name</param>
        /// <returns>bool</returns>
        public virtual bool VarExists(string name)
        {
           // There are no built-in variables, so this callback never claims a variable name.
           return false;
        }

        /// <summary>
        /// Return the value of the variable token.
        /// This will throw an exception, as there are no built-in variables
        /// </summary>
        /// <param name="t">t</param>
        /// <returns>OperandToken</returns>
        public virtual OperandToken VarValue(OperandToken t)
        {
            throw new ExSyntax("Variable '" + Support.ToString(t.GetAsString()) + "' not known");
        }

        /// <summary>
        ///  Test if the function exists - if any of the built-in methods are called
        /// </summary>
        /// <param name="name">name</param>
        /// <returns>bool</returns>
        public virtual bool FuncExists(string name)
        {
            return "toString".Equals(name) || "toFixed".Equals(name) || "toFloat".Equals(name);
        }

        /// <summary>
        /// Handles toString, toFixed and toFloat; each takes exactly one argument, and the new
        /// token keeps the function's column.
        /// </summary>
        public virtual OperandToken FuncValue(OperandToken t, JArrayList args)
        {
            string name = t.GetAsString();
            name = BrileRix.Framework.Lang.StringSupport.Substring(name, 0, name.Length-1);
            // Any other argument count is a syntax error raised during evaluation, because the
            // count is only checked here.
            if (args.Size() != 1)
            {
                throw new ExSyntax("The function '" + Support.ToString(name) + "' requires a single argument");
            }

            OperandToken argument = (OperandToken)args.Get(0);

            if ("toString".Equals(name))
            {
                return new OperandToken(t.GetColumn(), OPERAND_STRING, argument.GetAsString());
            }
            else if ("toFixed".Equals(name))
            {
                // How the argument becomes a long, for a string, float or boolean, is up to
                // OperandToken.GetAsLong.
                return new OperandToken(t.GetColumn(), OPERAND_FIXED, argument.GetAsLong());
            }
            else if ("toFloat".Equals(name))
            {
                return new OperandToken(t.GetColumn(), OPERAND_FLOAT, argument.GetAsDouble());
            }
            else
            {
                throw new ExSyntax("Unknown function '" + Support.ToString(name) + "'");
            }
        }
    }
}

/// <summary>
/// ExSyntax
/// </summary>
[System.Serializable]
public class ExSyntax : System.Exception
{
    /// <summary>
    /// Constructor - Pass internal device message to this exception
    /// </summary>
    public ExSyntax(string m) : base(m)
    {
    }
}

}
