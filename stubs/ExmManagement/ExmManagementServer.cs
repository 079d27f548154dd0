// Stand-in for the ExM management server, the remote exception-manager endpoint that the deploy
// client (BrileRix.Wsm.Deploy.Impl.Deployer, MessagedDeployer) talks SOAP to; it is not in the tree.
// A small HTTP listener on this machine that keeps deployed applications and exception records in
// memory and answers the operations the client sends: startupMessage, deployGroup, undeployGroup,
// fetchGroupDefns, fetchExceptions, updateException and removeExceptions. Any other operation is
// answered with a SOAP fault.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace BrileRix.Stubs.ExmManagement
{
    public class ExmManagementServer : IDisposable
    {
        private const string SOAP_ENV = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string AP = "http://namespace.brilerix.com/amf";
        private const string EXM = "urn:com.brilerix.exm";

        private readonly HttpListener listener = new HttpListener();
        private readonly XmlDocument store = new XmlDocument();
        private readonly XmlElement applications;
        private readonly XmlElement exceptions;
        private Thread thread;

        /// <summary>Listens at the URL, e.g. http://127.0.0.1:8095/exm/brilerix/management/.</summary>
        public ExmManagementServer(string url)
        {
            listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            XmlElement root = store.CreateElement("store");
            store.AppendChild(root);
            applications = (XmlElement) root.AppendChild(store.CreateElement("applications"));
            exceptions = (XmlElement) root.AppendChild(store.CreateElement("exceptions"));
        }

        /// <summary>Adds an exception record, as the detecting engine would.</summary>
        public void AddException(string exceptionXml)
        {
            lock (store)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(exceptionXml);
                exceptions.AppendChild(store.ImportNode(doc.DocumentElement, true));
            }
        }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string reply;
                try
                {
                    XmlDocument request = new XmlDocument();
                    request.Load(context.Request.InputStream);
                    lock (store)
                    {
                        reply = Answer(request);
                    }
                }
                catch (Exception e)
                {
                    reply = Fault(e.Message);
                }
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private string Answer(XmlDocument request)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(request.NameTable);
            ns.AddNamespace("soapenv", SOAP_ENV);
            XmlElement op = (XmlElement) request.SelectSingleNode("/soapenv:Envelope/soapenv:Body/*", ns);
            StringBuilder content = new StringBuilder();
            switch (op == null ? "" : op.LocalName)
            {
                case "startupMessage":
                    break;
                case "deployGroup":
                    XmlElement app = FirstElement(op);
                    RemoveApplication(app.GetAttribute("idNumber"));
                    applications.AppendChild(store.ImportNode(app, true));
                    content.Append(app.OuterXml);
                    break;
                case "undeployGroup":
                    RemoveApplication(op.GetAttribute("applicationId"));
                    break;
                case "fetchGroupDefns":
                    foreach (XmlNode n in applications.ChildNodes)
                    {
                        content.Append(n.OuterXml);
                    }
                    break;
                case "fetchExceptions":
                    // After skip records, at most resultSize of them; 0 or less (the client's -1) is all.
                    int skip = int.Parse(op.GetAttribute("skip")), size = int.Parse(op.GetAttribute("resultSize")), taken = 0;
                    foreach (XmlElement e in Matching(op))
                    {
                        if (skip-- <= 0 && (size <= 0 || taken++ < size))
                        {
                            content.Append(e.OuterXml);
                        }
                    }
                    break;
                case "updateException":
                    XmlElement exc = FirstElement(op);
                    foreach (XmlElement e in exceptions.ChildNodes)
                    {
                        if (Text(e, "id") == Text(exc, "id"))
                        {
                            exceptions.ReplaceChild(store.ImportNode(exc, true), e);
                            break;
                        }
                    }
                    break;
                case "removeExceptions":
                    foreach (XmlElement e in Matching(op))
                    {
                        exceptions.RemoveChild(e);
                    }
                    break;
                default:
                    return Fault("operation not available: " + (op == null ? "none" : op.LocalName));
            }
            return Envelope("<ap:" + op.LocalName + "Response xmlns:ap=\"" + AP + "\" xmlns:exm=\"" + EXM + "\">" + content + "</ap:" + op.LocalName + "Response>");
        }

        private void RemoveApplication(string id)
        {
            foreach (XmlElement a in applications.SelectNodes("*[@idNumber='" + id + "']"))
            {
                applications.RemoveChild(a);
            }
        }

        /// <summary>
        /// The exception records a criterion selects, or all of them.
        /// </summary>
        private XmlElement[] Matching(XmlElement op)
        {
            XmlElement crit = FirstElement(op);
            System.Collections.Generic.List<XmlElement> found = new System.Collections.Generic.List<XmlElement>();
            foreach (XmlElement e in exceptions.ChildNodes)
            {
                if (crit == null || Meets(e, crit))
                {
                    found.Add(e);
                }
            }
            return found.ToArray();
        }

        /// <summary>
        /// Whether a record meets a criterion as 003's Criterion.ToXML writes it: ap:and, ap:or, or a
        /// comparison of a property with a constant, numeric when both sides are numbers. A record
        /// without the property meets no comparison.
        /// </summary>
        private static bool Meets(XmlElement e, XmlElement crit)
        {
            XmlElement left = FirstElement(crit);
            XmlElement right = (XmlElement) left.NextSibling;
            if (crit.LocalName == "and" || crit.LocalName == "or")
            {
                return crit.LocalName == "and" ? Meets(e, left) && Meets(e, right) : Meets(e, left) || Meets(e, right);
            }
            string a = Operand(e, left), b = Operand(e, right);
            if (a == null || b == null)
            {
                return false;
            }
            double x, y;
            int c = double.TryParse(a, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x)
                && double.TryParse(b, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y)
                ? x.CompareTo(y) : string.CompareOrdinal(a, b);
            switch (crit.LocalName)
            {
                case "equals": return c == 0;
                case "notEquals": return c != 0;
                case "lessThan": return c < 0;
                case "greaterThan": return c > 0;
                case "lessOrEquals": return c <= 0;
                case "greaterOrEquals": return c >= 0;
            }
            throw new ArgumentException("criterion not available: " + crit.LocalName);
        }

        private static string Operand(XmlElement e, XmlElement operand)
        {
            return operand.LocalName == "property" ? Text(e, operand.GetAttribute("name")) : operand.GetAttribute("value");
        }

        private static XmlElement FirstElement(XmlNode parent)
        {
            foreach (XmlNode n in parent.ChildNodes)
            {
                if (n is XmlElement)
                {
                    return (XmlElement) n;
                }
            }
            return null;
        }

        /// <summary>A property of a record, written as an attribute or as a child element.</summary>
        private static string Text(XmlElement e, string child)
        {
            if (e.HasAttribute(child))
            {
                return e.GetAttribute(child);
            }
            foreach (XmlNode n in e.ChildNodes)
            {
                if (n is XmlElement && n.LocalName == child)
                {
                    return n.InnerText.Trim();
                }
            }
            return null;
        }

        private static string Envelope(string body)
        {
            return "<soapenv:Envelope xmlns:soapenv=\"" + SOAP_ENV + "\"><soapenv:Body>" + body + "</soapenv:Body></soapenv:Envelope>";
        }

        private static string Fault(string text)
        {
            return Envelope("<soapenv:Fault><faultcode>soapenv:Server</faultcode><faultstring>" + System.Security.SecurityElement.Escape(text) + "</faultstring></soapenv:Fault>");
        }
    }
}
