/*
 * Convert carries a conversion type and version with a payload held as a string, an XML node, or
 * both. GetAsNode parses the string form when no node is stored. IteratorWrapper walks the direct
 * children of an XML node and yields only those whose name equals the given path. Each one is
 * placed in a new instance of the given type, cast to PRPWrapper.
 */
using System;
using System.Xml;

using BrileRix.Framework.Lang;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;


namespace BrileRix.Security.PRP.Transport
{


    public class Convert
    {

        public Convert(String type, String version)
        {
            Type = type;
            Version = version;
        }

        public Convert(String type, String version, String data)
            : this(type, version)
        {
            Data = data;
        }

        public Convert(String type, String version, XmlNode node)
            : this(type, version)
        {
            Node = node;
        }

        public virtual String GetVersion()
        {
            return Version;
        }

        public virtual String getType()
        {
            return Type;
        }

        public virtual void SetString(String data)
        {
            Data = data;
        }

        public virtual void SetNode(XmlNode node)
        {
            Node = node;
        }

        public virtual String GetAsString()
        {
            return Data;
        }

        /// <summary>
        /// A stored node wins over the string. The string is parsed again on every call and the
        /// result is not stored. On a parse error the string and stack trace are printed and null
        /// is returned. With neither form set the result is null.
        /// </summary>
        public virtual XmlNode GetAsNode()
        {
            if (Node != null)
            {
                return Node;
            }
            if (Data != null)
            {
                XmlDocument doc = null;
                try
                {
                    doc = BrileRix.Xmlaccess.DocumentInstanceFactory.Create(Data, false).GetDOM();
                }
                catch (Exception t)
                {
                    JSystem.Out.Println(Data);
                    ThrowableSupport.printStackTraceToConsole(t);
                    return null;
                }

                if (doc != null)
                {
                    return doc.DocumentElement;
                }
            }
            return null;
        }

        internal String Version;
        internal String Type;
        internal String Data;
        internal XmlNode Node;
    }

    public class IteratorWrapper : IJIterator
    {
        /// <summary>
        /// Starts on the first child whose name equals the path. When n is null or no child
        /// matches, it starts at null and HasNext is false at once.
        /// </summary>
        public IteratorWrapper(XmlNode n, string path, Type cls)
        {
            Path = path;
            Cls = cls;

            if (n != null)
            {
                Node = n.FirstChild;
                Node = GoNext(Node, false);
            }
        }

        public virtual bool HasNext()
        {
            return (Node != null);
        }

        public virtual Object Next()
        {
            if (Node != null)
            {
                PRPWrapper wrapper = null;
                try
                {
                    wrapper = (PRPWrapper)(JClassLoader.NewInstance(Cls));
                }
                catch (Exception t)
                {
                    // If the wrapper cannot be built, the error is printed, the current node is
                    // passed over and null is returned.
                    ThrowableSupport.printStackTraceToConsole(t);
                    Node = GoNext(Node, true);
                    return null;
                }
                wrapper.SetNode(Node);
                Node = GoNext(Node, true);
                return wrapper;
            }

            // Calling Next after the last match throws, since HasNext has already turned false.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// With skip false it returns the first matching node from n onward. With skip true the
        /// first match is passed over; when called from Next, that match is the current node.
        /// Example: children a, b, a with path a. The constructor stops on the first a, and Next
        /// then moves past it and b to the second a.
        /// </summary>
        private XmlNode GoNext(XmlNode n, bool skip)
        {
            while (n != null)
            {
                if (n.Name.Equals(Path))
                {
                    if (!skip)
                    {
                        return n;
                    }
                    else
                    {
                        skip = false;
                    }
                }
                n = n.NextSibling;
            }

            return null;
        }

        public virtual void Remove()
        {
            throw new NotSupportedException();
        }
        private XmlNode Node;
        private string Path;
        private Type Cls;
    }
}
