/*
 * Holds an endpoint's location as a URI, plus an optional SOAP action. Every way of setting the
 * location rejects null, and string locations are parsed into a URI first, with parse errors
 * rethrown as a runtime error that includes the text. ToString prints the location and adds the
 * SOAP action only when one is present.
 */
using System;
using BrileRix.Framework.Net;
using System.Text;
using BrileRix.System_Mappings;
using BrileRix.Framework.Lang;

namespace BrileRix.Wsutility.Messaging.Transports 
{

public class UriEndpoint {
        private const string CLASS = "UriEndpoint";
        private JUri M_location;
        private string M_soapAction;

        public UriEndpoint(JUri location):this(location, (string) null)
        {
        }


        /// <summary>
        /// The string is parsed by CreateURI before the main constructor runs.
        /// </summary>
        public UriEndpoint(string location):this(CreateURI(location), (string) null)
        {
        }


        /// <summary>
        /// The SOAP action is stored as given, so an empty string is kept here, unlike in
        /// SetSoapAction.
        /// </summary>
        public UriEndpoint(JUri location, string soapAction) {
            {
                CheckLocation(location);
                M_location = location;
                M_soapAction = soapAction;
            }
        }

        public virtual JUri GetLocation() {
            return M_location;
        }

        public virtual void  SetLocation(JUri location) {
            CheckLocation(location);
            M_location = location;
        }

        public virtual void  SetLocation(string location) {
            SetLocation(CreateURI(location));
        }

        public virtual string GetSoapAction() {
            return M_soapAction;
        }

        /// <summary>
        /// An empty string is normalized to null, so "" behaves as no SOAP action and ToString
        /// leaves it out.
        /// </summary>
        public virtual void  SetSoapAction(string soapAction) {
            int soapActionLength;
            if (soapAction != null) {
                soapActionLength = soapAction.Length;
                if (soapActionLength == 0) {
                    soapAction = null;
                }
            }
            M_soapAction = soapAction;
        }

        public override string ToString() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(CLASS);
            sb.Append(": location=");
            StringBufferSupport.Append(sb, M_location);
            if (M_soapAction != null) {
                sb.Append(", soapAction=");
                sb.Append(M_soapAction);
            }
            return sb.ToString();
        }

        /// <summary>
        /// A null location raises a null reference error, and malformed text becomes a runtime
        /// error that carries both the text and the parser's message.
        /// </summary>
        private static JUri CreateURI(string location) {
            if (location == null) {
                throw new NullReferenceException("location is null");
            }
            try {
                return new JUri(location);
            }
            catch (System.UriFormatException e)  {
                throw new SystemException("Invalid endpoint location URI '" + location + "': " + e.Message);
            }
        }

        private static void  CheckLocation(JUri location) {
            if (location == null) {
                throw new NullReferenceException("location is null");
            }
        }
    }
}
