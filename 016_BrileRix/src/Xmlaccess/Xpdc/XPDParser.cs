/*
 * Recursive-descent parser for path destination expressions such as document::d/a/p:b[2] or !d/a.
 * It reads tokens from an XPDLexer into a one-token lookahead, shifts accepted tokens onto a
 * TokenStack, and reduces them as each construct completes. The result is an optional document
 * QName and an ordered list of Step objects. Parse must be called before GetDocument and GetSteps
 * return anything meaningful. Every syntax error, and any InvalidOperationException raised while
 * reading, ends as an XsltException built from a message key.
 */
namespace BrileRix.Xmlaccess.Xpdc
{
	using BrileRix.Framework;
	using BrileRix.Util.Text;
	using BrileRix.Util.Text.Parse;
	using BrileRix.Xmlaccess.Xml;

    using System;

    using ArrayList = System.Collections.ArrayList;
	using JArrayList = BrileRix.Framework.Util.JArrayList;
	using MissingResourceException = System.Resources.MissingManifestResourceException;
	using Stack = System.Collections.Stack;
    using String = System.String;
    using System.Xml.Xsl;
    using BrileRix.Framework.Lang;

    /// <summary>
	/// This is a syntax parser for Path Destination expressions.
	/// </summary>
	public class XPDParser
	{
        /// <summary>
        /// Token type codes that XPDLexer assigns and the parser matches against.
        /// </summary>
        internal const int UNKNOWN = 0;
        internal const int PUNCT = 1;
        internal const int NCNAME = 2;
        internal const int INTEGER = 3;

        /// <summary>
        /// The current lookahead token; it is null after Shift consumes it, or when a soft read
        /// reaches the end of input.
        /// </summary>
        private BrileRix.Util.Text.Parse.Token Look;
        private XPDLexer Lex;

        /// <summary>
        /// Holds shifted tokens; Token(0) is the most recently shifted one, and Reduce(n) drops the
        /// top n.
        /// </summary>
        private TokenStack Stack;
        private NamespaceResolver 	Res;

        private BrileRix.Xmlaccess.Xml.QName 		Doc;
        private JArrayList 		Steps;

        /// <summary>
        /// The step being built by ParseStep; it is added to Steps only for name steps, never for
        /// document axis steps.
        /// </summary>
        private Step 				Step;

        private static readonly String CLASS_NAME 
            = "com.brilerix.util.xmlaccess.xpdc" 
            + ".XPDParser";

        private static TextManager Text = Package.Errors;

        public XPDParser(String source, NamespaceResolver res)
        {
            _AP_Init();
            Lex = new XPDLexer(source);
            Res = res;
        }

        public virtual QName GetDocument()
        {
            return Doc;
        }

        public virtual JArrayList GetSteps()
        {
            return Steps;
        }

        /// <summary>
        /// For document::d/a/p:b[2], provided the resolver knows p, this yields Doc d with no
        /// namespace and two steps: a at position 1, and b in p's namespace at position 2. Once the
        /// loop ends, a pending token other than a slash is reported as trailing garbage.
        /// </summary>
        public virtual void Parse()
        {
            // Start/end logic must be handled a bit specially as
            // our lexer throws an exception for unfinished tokens

            try
            {
                ParseFirstStep();

                // Each pass handles one slash-led step. A step can end with Look already cleared
                // by Shift, so a fresh token is read first.
                while (Lex.HasMoreTokens())
                {
                    if (Look == null)
                    {
                        LookAhead();
                    }

                    ParseStep();
                }

                // If the next extended token is not a / the next
                // character must be a soft lookahead.

                if (Look != null && !Look.IsToken(PUNCT, "/"))
                {
                    Error("parse-trailing-garbage-2");
                }
            }
            catch (InvalidOperationException)
            {
                Error("parse-premature-expression-end-1", Lex.UsedText());
            }
        }

        /// <summary>
        /// An expression may begin with a slash, which names no document unless a later step does,
        /// or with a document axis; empty input is an error.
        /// </summary>
        private void ParseFirstStep()
        {
            LookAhead();
            if (Look == null)
            {
                Error("parse-empty-expression-0");
            }
            else if (Look.IsToken(PUNCT, "/"))
            {
                ParseStep();
            }
            else
            {
                ParseDocAxis();
            }
        }

        /// <summary>
        /// Accepts either !name or document::name at the start. The bang form shifts one token
        /// before the name and the other form shifts two, which ReduceDocAxis accounts for when
        /// popping.
        /// </summary>
        private void ParseDocAxis()
        {
            bool bang = false;

            if (Look.IsToken(PUNCT, "!"))
            {
                Shift();
                LookAhead();
                bang = true;
            }
            else
            {
                Expect(NCNAME, "document", "parse-invalid-initial-name-2");
                LookAhead();
                Expect(PUNCT, "::", "parse-abs-path-2");
                LookAhead();
            }

            ExpectLike(NCNAME, "parse-invalid-doc-name-2");
            ReduceDocAxis(bang);
        }

        /// Reads a single step of the format / [axis::] node-test [ predicate ]
        private void ParseStep()
        {
            // The leading slash stays on the stack for the whole step and is popped by the final
            // Reduce(1).
            Step = new Step();
            Expect(PUNCT, "/", "parse-missing-path-sep-2");
            LookAhead();

            if (Look.IsToken(PUNCT, "!"))
            {
                ParseDocAxisStep();
            }
            else
            {
                ExpectLike(NCNAME, "parse-invalid-initial-name-2");
                // A soft read lets a bare name end the expression, as in /a, without failing.
                SoftLookAhead();

                if (Look != null && Look.IsToken(PUNCT, "::"))
                {
                    ParseAxisStep();
                }
                else
                {
                    ParseAnyNameStep();
                }
            }

            Stack.Reduce(1);
        }

        /// <summary>
        /// On entry the stack holds the slash and the axis name, and after :: is shifted the axis
        /// name sits at Token(1). Only document and child are accepted, and a document axis here
        /// works only if none was named earlier.
        /// </summary>
        private void ParseAxisStep()
        {
            Shift();
            LookAhead();
            String after = Stack.Token(1).Lexeme;

            // Check for top-level document() or child::

            if (after.Equals("document"))
            {
                // The document name is shifted without a type check. ReduceDocAxis then pops the
                // axis, ::, the name and any prefix, leaving the slash.
                Shift();
                ReduceDocAxis(false);
            }
            else if (after.Equals("child"))
            {
                // Drops child and ::, so child::a is handled exactly like a.
                Stack.Reduce(2);
                ExpectLike(NCNAME, "parse-invalid-initial-name-2");
                SoftLookAhead();
                ParseAnyNameStep();
            }
            else
            {
                Error("parse-unsupported-axis-2", after);
            }
        }

        /// <summary>
        /// Handles /!name in mid-path: it shifts the bang and the name, then reduces them as a
        /// document axis.
        /// </summary>
        private void ParseDocAxisStep()
        {
            Shift();
            LookAhead();
            Shift();
            ReduceDocAxis(true);
        }

        /// <summary>
        /// A null lookahead means the name ended the input, so no prefix or position can follow.
        /// </summary>
        private void ParseAnyNameStep()
        {
            if (Look == null)
            {
                ReduceName();
            }
            else
            {
                if (Look.IsToken(PUNCT, ":"))
                {
                    Shift();
                    LookAhead();

                    ExpectLike(NCNAME, "parse-invalid-name-2");
                    ReduceNSName();

                    SoftLookAhead();
                }
                else
                {
                    ReduceName();
                }

                ParsePosition();
            }

            Steps.Add(Step);
        }


        /// <summary>
        /// Accepts [N] or [position()=N]; without a following [, the step keeps its default
        /// Position of 1.
        /// </summary>
        private void ParsePosition()
        {
            if (Look == null || !Look.IsToken(PUNCT, "["))
            {
                return;
            }

            Shift();
            LookAhead();

            if (Look.IsToken(NCNAME, "position")) 
            {
                Shift();

                LookAhead();
                Expect(PUNCT, "(", "parse-invalid-position-2");
                LookAhead();
                Expect(PUNCT, ")", "parse-invalid-position-2");
                LookAhead();
                Expect(PUNCT, "=", "parse-invalid-position-2");
                LookAhead();
            }

            ExpectLike(INTEGER, "parse-invalid-position-num-2");

            LookAhead();
            Expect(PUNCT, "]", "parse-invalid-position-2");

            ReducePosition();
        }

        private void ReducePosition()
        {
            try
            {
                // The integer sits just below the closing ] on the stack.
                Step.Position = JInteger.ParseInt(Stack.Token(1).Lexeme);
            }
            catch (System.FormatException)
            {
                Error("parse-invalid-position-num-2", Stack.Token(1).Lexeme);
            }

            // Token(6) is [ only in the long form, which has seven tokens: [ position ( ) = N ].
            // The short form [ N ] has three.
            Stack.Reduce(Stack.HasToken(6, PUNCT, "[") ? 7 : 3);
        }

        /// <summary>
        /// The stack holds prefix, colon and local name from bottom to top; a prefix the resolver
        /// cannot map is an error.
        /// </summary>
        private void ReduceNSName()
        {
            Step.Name = Stack.Token(0).Lexeme;
            Step.Prefix = Stack.Token(2).Lexeme;
            Step.Namespace = Res.GetNamespaceForPrefix(Step.Prefix);

            if (Step.Namespace == null)
            {
                Error("parse-unknown-ns-prefix-2", Step.Prefix);
            }

            Stack.Reduce(3);
        }

        private void ReduceName()
        {
            Step.Name = Stack.Token(0).Lexeme;
            Stack.Reduce(1);
        }


        /// <summary>
        /// Rejects a second document axis anywhere in the expression. It reads name or prefix:name,
        /// giving the bare form a null namespace, then pops (1 for a bang, 2 for document::) plus
        /// (1 if bare, 3 if prefixed) tokens; for document::p:d that is 2 + 3 = 5.
        /// </summary>
        private void ReduceDocAxis(bool hasBang)
        {
            if (Doc != null)
            {
                Error("parse-multiple-doc-axis-2", Stack.Token(0).Lexeme);
            }

            bool bare = true;

            SoftLookAhead();

            if (Look != null && Look.IsToken(PUNCT, ":"))
            {
                Shift();
                LookAhead();

                ExpectLike(NCNAME, "parse-invalid-name-2");

                String prefix = Stack.Token(2).Lexeme;
                String name = Stack.Token(0).Lexeme;
                Doc = new BrileRix.Xmlaccess.Xml.QName(Res.GetNamespaceForPrefix(prefix), name);

                bare =  false;
            }
            else
            {
                Doc = new QName(null, Stack.Token(0).Lexeme);
            }

            Stack.Reduce((hasBang ? 1 : 2) + (bare ? 1 : 3));
        }

        private void LookAhead()
        {
            Look = Lex.NextToken();
        }

        /// <summary>
        /// Uses SoftNextToken, which returns null at the end of input, wherever the expression may
        /// legally end.
        /// </summary>
        private void SoftLookAhead()
        {
            Look = Lex.SoftNextToken();
        }

        /// <summary>
        /// Consumes the lookahead by pushing it, so callers must read again before testing Look.
        /// </summary>
        private void Shift()
        {

            Stack.Shift(Look);
            Look = null;
        }

        /// <summary>
        /// Checks the lookahead for an exact type and text, then shifts it; a missing token is
        /// reported as a premature end.
        /// </summary>
        private void Expect(int type, String lexeme, String errKey)
        {
            if (Look == null)
            {
                Error("premature-expression-end-1", Lex.UsedText());
            }
            else if (!Look.IsToken(type, lexeme))
            {
                Error(errKey);
            }

            Shift();
        }

        /// <summary>
        /// Like Expect, but checks only the token type, so any name or integer is accepted.
        /// </summary>
        private void ExpectLike(int type, String errKey)
        {
            if (Look == null)
            {
                Error("premature-expression-end-0", Lex.UsedText());
            }
            else if (!Look.IsTokenLike(type))
            {
                Error(errKey);
            }

            Shift();
        }

        private void Error(String key)
        {
            Error(key, (Look == null) ? null : Look.Lexeme, Lex.UsedText());
        }

        private void Error(String key, String arg)
        {
            Error(key, arg, Lex.UsedText());
        }

        /// <summary>
        /// Wraps the specific message inside the parse-1 message and throws, so Error never returns
        /// to its caller.
        /// </summary>
        private void Error(String key, String arg, String arg2)
        {
            String msg = Text.GetText("parse-1", 
                Text.GetText(key, arg, arg2));

            throw new XsltException(msg, (Exception) null);
        }

        private void _AP_Init()
        {
Stack = new TokenStack();
            Steps = new JArrayList();
        }
    }
}
