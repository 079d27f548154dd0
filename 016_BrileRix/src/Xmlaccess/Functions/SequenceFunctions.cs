/*
 * Registers XPath extension functions that work on sequences: a join that concatenates item
 * strings with a delimiter, and four element-wise arithmetic functions. LoadFunctions installs one
 * instance of each with FunctionManager, and each instance serves as both executor and descriptor.
 * The arithmetic functions share BaseNumericFunction. It sorts each of its two arguments into a
 * scalar or a sequence, turns both into iterators of equal length, and applies the subclass's
 * DoFunction pair by pair. ConstantIterator lets a scalar stand in for a sequence by repeating it.
 * ProcessArgs leaves its results in instance fields that Execute reads straight afterwards, so the
 * two calls belong together.
 */
using System;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Functions;
using BrileRix.Xmlaccess.Intrinsics;

namespace BrileRix.Xmlaccess.Functions
{
    public class SequenceFunctions
    {
        /// <summary>
        /// Set only inside the lock in LoadFunctions, so later calls skip installation and each
        /// function is registered once.
        /// </summary>
        private static bool FunctionsLoaded = false;

        private SequenceFunctions()
        {
        }

        public static void LoadFunctions()
        {
            // The check and the set of FunctionsLoaded both happen under this lock, so two threads
            // calling at once cannot install the functions twice.
            lock (typeof(SequenceFunctions))
            {
                if (!FunctionsLoaded)
                {
                    Install(new SequenceFunctions.Join());
                    Install(new SequenceFunctions.Add());
                    Install(new SequenceFunctions.Subtract());
                    Install(new SequenceFunctions.Multiply());
                    Install(new SequenceFunctions.Divide());

                    FunctionsLoaded = true;
                }
            }
        }

        private static void Install(SequenceFunctions.BaseSequenceFunction func)
        {
            // The same object is passed twice because every BaseSequenceFunction implements both
            // FunctionExecutor and FunctionDescriptor.
            FunctionManager.InstallFunction(func, func);
        }

		#region Classes

        /// <summary>
        /// Keeps the name and description given by each subclass and answers the descriptor
        /// queries, while leaving arity, return type and Execute to the subclasses.
        /// </summary>
        internal abstract class BaseSequenceFunction : FunctionExecutor, FunctionDescriptor
        {
            private string M_name;
            private string M_description;

            public abstract int GetMinArgs();

            public abstract int GetMaxArgs();

            public abstract int GetReturnType();

            public abstract XPathObject Execute(XPathObject[] @params, DocumentFinder finder);

            internal BaseSequenceFunction(string name, string description)
            {
                M_name = name;
                M_description = description;
            }

            public virtual string GetName()
            {
                return M_name;
            }

            /// <summary>
            /// Every function here reports the same fixed namespace URI, so all five share one
            /// namespace and are told apart only by name.
            /// </summary>
            public virtual string GetURI()
            {
                return "http://namespace.brilerix.com/amf";
            }

            public virtual string GetDescription()
            {
                return M_description;
            }

            public virtual bool CurrentNodeIsDefaultArg()
            {
                return false;
            }
        }

        internal class Join : SequenceFunctions.BaseSequenceFunction
        {
            internal Join() : base("join", "join strings from sequence")
            {
            }

            public override int GetMinArgs()
            {
                return 2;
            }

            public override int GetMaxArgs()
            {
                return 2;
            }

            public override int GetReturnType()
            {
                return XPathObject.STRING;
            }

            /// <summary>
            /// Takes a sequence and a delimiter, and takes each item's string value. An empty sequence
            /// gives an empty string. Items "a", "b", "c" with delimiter "," give "a,b,c".
            /// </summary>
            public override XPathObject Execute(XPathObject[] @params, DocumentFinder finder)
            {
                // Each list item is cast to XPathObject, so the sequence is expected to hold only
                // XPathObject items.
                IJList l = @params[0].AsSequence();
                string delim = @params[1].AsString();
                System.Text.StringBuilder buf = new System.Text.StringBuilder();
                int i;
                int size = l.Size();

                // Put a delimiter between the items, but not after the last one.
                for (i = 0; i < size; i++)
                {
                    buf.Append(((XPathObject)l.Get(i)).AsString());

                    if (i < size - 1)
                    {
                        buf.Append(delim);
                    }
                }

                return XPathObjectFactory.Create(buf.ToString());
            }
        }

        /// <summary>
        /// Base for element-wise arithmetic: each argument may be a scalar or a sequence, and the
        /// result is always a sequence of numbers.
        /// </summary>
        internal abstract class BaseNumericFunction : SequenceFunctions.BaseSequenceFunction
        {
            /// <summary>
            /// Filled by ProcessArgs and read by Execute within the same call; for each argument,
            /// either its sequence field or its scalar field is the one that counts.
            /// </summary>
            private IJList M_sequence1 = null;
            private IJList M_sequence2 = null;
            private XPathObject M_scalar1 = null;
            private XPathObject M_scalar2 = null;

            protected internal abstract double DoFunction(double d1, double d2);

            internal BaseNumericFunction(string name, string description) : base(name, description)
            {
            }

            public override int GetMinArgs()
            {
                return 2;
            }

            public override int GetMaxArgs()
            {
                return 2;
            }

            public override int GetReturnType()
            {
                return XPathObject.SEQUENCE;
            }

            protected internal virtual void ProcessArgs(XPathObject[] args)
            {
                // The sequences are reset on each call so that a sequence from an earlier call is
                // not mistaken for this one; the scalar fields are read only when their sequence
                // is null.
                M_sequence1 = M_sequence2 = null;

                // A type code at or below XPathObject.OBJECT is kept as a scalar; any higher code
                // is converted with AsSequence.
                if (args[0].GetTypeCode() <= XPathObject.OBJECT)
                {
                    M_scalar1 = args[0];
                }
                else
                {
                    M_sequence1 = args[0].AsSequence();
                }
                if (args[1].GetTypeCode() <= XPathObject.OBJECT)
                {
                    M_scalar2 = args[1];
                }
                else
                {
                    M_sequence2 = args[1].AsSequence();
                }

                // Two sequences must pair up item by item, so unequal sizes are rejected with an
                // XsltException; a scalar has no length to check.
                if ((M_sequence1 != null) && (M_sequence2 != null))
                {
                    int size1 = M_sequence1.Size();
                    int size2 = M_sequence2.Size();

                    if (size1 != size2)
                    {
                        string template   = "Cannot operate on two sequences of different sizes ({0} vs. {1})";
                        string message    = JMessageFormat.Format(template,
                                                                  new object[] { new JInteger(size1),
                                                                                 new JInteger(size2) });
                        throw new System.Xml.Xsl.XsltException(message, null);
                    }
                }
            }

            public override XPathObject Execute(XPathObject[] @params, DocumentFinder finder)
            {
                IJIterator i1 = null;
                IJIterator i2 = null;

                ProcessArgs(@params);

                // Chooses the iterators. Two scalars give one pair and a one-item result, and a
                // scalar beside a sequence is repeated to that sequence's length. For example,
                // add(2, (1, 2, 3)) pairs a ConstantIterator of 2 with size 3 against the sequence
                // and yields (3, 4, 5).
                if (M_sequence1 == null)
                {
                    if (M_sequence2 == null)
                    {
                        i1 = new SequenceFunctions.ConstantIterator(M_scalar1, 1);
                        i2 = new SequenceFunctions.ConstantIterator(M_scalar2, 1);
                    }
                    else
                    {
                        i1 = new SequenceFunctions.ConstantIterator(M_scalar1, M_sequence2.Size());
                        i2 = M_sequence2.Iterator();
                    }
                }
                else
                {
                    i1 = M_sequence1.Iterator();

                    if (M_sequence2 == null)
                    {
                        i2 = new SequenceFunctions.ConstantIterator(M_scalar2, M_sequence1.Size());
                    }
                    else
                    {
                        i2 = M_sequence2.Iterator();
                    }
                }

                return DoExecute(i1, i2);
            }

            /// <summary>
            /// The loop is driven by arg1 alone, which works because Execute gives both iterators
            /// the same length; an empty sequence yields an empty result sequence.
            /// </summary>
            public virtual XPathObject DoExecute(IJIterator arg1, IJIterator arg2)
            {
                IJList ret = new JArrayList();

                while (arg1.HasNext())
                {
                    double d1 = ((XPathObject)(arg1.Next())).AsNumber();
                    double d2 = ((XPathObject)(arg2.Next())).AsNumber();

                    ret.Add(XPathObjectFactory.Create(DoFunction(d1, d2)));
                }

                return XPathObjectFactory.Create(ret);
            }
        }

        internal class Add : SequenceFunctions.BaseNumericFunction
        {
            internal Add() : base("add", "add function")
            {
            }

            protected internal override double DoFunction(double d1, double d2)
            {
                return d1 + d2;
            }
        }

        internal class Subtract : SequenceFunctions.BaseNumericFunction
        {
            internal Subtract() : base("subtract", "subtract function")
            {
            }

            protected internal override double DoFunction(double d1, double d2)
            {
                // Order matters: the item from the first argument minus the item from the second.
                return d1 - d2;
            }
        }

        internal class Multiply : SequenceFunctions.BaseNumericFunction
        {
            internal Multiply() : base("multiply", "multiply function")
            {
            }

            protected internal override double DoFunction(double d1, double d2)
            {
                return d1 * d2;
            }
        }

        internal class Divide : SequenceFunctions.BaseNumericFunction
        {
            internal Divide() : base("divide", "divide function")
            {
            }

            protected internal override double DoFunction(double d1, double d2)
            {
                // Doubles follow IEEE rules, so dividing by zero gives infinity or NaN rather than
                // an exception.
                return d1 / d2;
            }
        }

        /// <summary>
        /// Presents one object as a read-only sequence of a given length, so a scalar argument can
        /// be paired item by item with a sequence.
        /// </summary>
        internal class ConstantIterator : IJIterator
        {
            private object M_obj;
            private int M_size;
            private int M_current;

            internal ConstantIterator(object obj, int size)
            {
                M_obj = obj;
                M_size = size;
                M_current = 0;
            }

            public virtual bool HasNext()
            {
                return M_current < M_size;
            }

            public virtual object Next()
            {
                // The counter moves even on failure; after size items, every further call throws
                // InvalidOperationException.
                if (M_current++ < M_size)
                {
                    return M_obj;
                }
                else
                {
                    throw new System.InvalidOperationException();
                }
            }

            public virtual void Remove()
            {
                // Removal is refused because there is no backing list to remove from.
                throw new System.NotSupportedException();
            }
        }

		#endregion
    }
}
