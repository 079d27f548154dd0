/*
 * Fetches a WSDL document over HTTP GET and returns its body as a stream, using timeout and
 * keep-alive values from the default reader config. Explicit credentials are sent when given;
 * otherwise the process's default credentials are used. HTTP error statuses are turned into
 * authentication or file exceptions.
 */
using System;
using System.Net;
using BrileRix.Framework.IO;

namespace BrileRix.Wsutility.Wsdl
{
	internal class WSDLCredHelper
	{
							   
		static WSDLReaderConfig config=WSDLReaderConfig.GetDefaultConfig();

		public static JInputStream GetWsdlStream(Uri uri, BrileRix.Protocol.UserPasswordCredentials creds)
		{
			
			HttpWebRequest req = (HttpWebRequest) WebRequest.Create(uri);
			req.Method="GET";
			req.Timeout=config.GetHttpWebRequest_Timeout();
			req.KeepAlive=config.IsHttpWebRequest_KeepAlive();

			if (creds != null)
			{
				string domain = null;
				string username = creds.GetUserName();
				string password = creds.GetPassword();
				// see if the username is qualified with a domain
				int dl = username.IndexOf('\\');
				if (dl >= 0)
				{
					domain = username.Substring(0, dl);
					username = username.Substring(dl + 1);
				}

				req.Credentials = new NetworkCredential(username, password, domain);
			}
			else
			{
				req.Credentials = CredentialCache.DefaultCredentials;
			}

			WebResponse resp = null;
			try
			{
				resp = req.GetResponse();
			}
			catch (WebException ex)
			{
				resp=ex.Response;
				if(resp!=null && resp is HttpWebResponse)
				{
					HttpWebResponse hresp = (HttpWebResponse) resp;
					System.Net.HttpStatusCode status=hresp.StatusCode;
					// A 401 status becomes an auth exception and any other non-success status a
					// file exception, with the response closed first. A success status carried by
					// the exception falls through, and its stream is returned.
					if (!statusIsOK(status))
					{
						string message = status.ToString() + " ... " + hresp.StatusDescription;
						hresp.Close();

						if (status == System.Net.HttpStatusCode.Unauthorized)
							throw new WSDLReader.WSDLAuthException(message);
						else
							throw new WSDLReader.WSDLFileException(message);
					}
				}
				else
					throw ex;
			}

			return new NativeInputStream(resp.GetResponseStream());
		}

		private static bool statusIsOK(System.Net.HttpStatusCode status)
		{
			return
				status==System.Net.HttpStatusCode.OK ||
				status==System.Net.HttpStatusCode.Created ||
				status==System.Net.HttpStatusCode.Accepted ||
				status==System.Net.HttpStatusCode.NonAuthoritativeInformation ||
				status==System.Net.HttpStatusCode.NoContent ||								  
				status==System.Net.HttpStatusCode.ResetContent ||
				status==System.Net.HttpStatusCode.PartialContent;
		}

	}

}
