/*
 * Turns policy-store operations, given as integer op codes, into PRP request messages, sends them
 * either to a remote store over SOAP or to a storekeeper in this process, and folds the replies
 * back into a PRPCache. Each public Dispatch overload wraps its work in one or more Reqlet objects
 * and hands the list to ProcessIt. ProcessIt runs BuildRequest (one message per Reqlet, via
 * BuildMessage), then SendRequest, then ProcessResponse, which updates the policies and the cache
 * or builds an error report. Which path a broker takes is fixed by its constructor: IsLocal
 * chooses the request type and the send path. The remote path shares the RemoteAccess, Session and
 * NeedLogin state with Login and Logout; the local path uses the dispatcher set by
 * StartStoreKeeper.
 */
#pragma warning disable 109

using System;
using System.Text;

namespace BrileRix.Security.PRP.Impl
{
using BrileRix.System_Mappings;

using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Security.PRP.Storekeeper;
using BrileRix.Security.PRP.Transport;
using BrileRix.Framework.Lang;
using BrileRix.Xmlaccess;
using BrileRix.Wsutility.WsClientFacade;
using IJIterator = BrileRix.Framework.Util.IJIterator;
using IJList = BrileRix.Framework.Util.IJList;
using IJCollection = BrileRix.Framework.Util.IJCollection;
using Util = BrileRix.Security.PRP.Util;

	/// <summary>
	/// Keeps one connection mode per instance, local or remote, for its whole lifetime, and shares
	/// a single Converter between the building of requests and the reading of replies.
	/// </summary>
	public class PRPBroker
	{
		
		/// <summary>
		/// Only used to build CLASS_NAME, which names the logger.
		/// </summary>
		private const string PACKAGE_NAME = "com.brilerix.security.prp.impl";
		/// <summary>
		/// IsWriteOp treats these three codes as writes. AsMessageOperation maps them to the wire
		/// names "add", "update" and "remove".
		/// </summary>
		public const int ADD = 1;
		public const int UPDATE = 2;
		public const int REMOVE = 3;

		/// <summary>
		/// Read codes. When a target is given, Dispatch first tries to answer GETEQUAL and
		/// GETBYMATCH from the cache. GETALL has no wire name in AsMessageOperation.
		/// </summary>
		public const int GETBYMATCH = 4;
		public const int GETEQUAL = 5;
		public const int GETALL = 6;

		public const int LISTGROUPS = 7;
		public const int GETBYGROUP = 8;
		
		/// <summary>
		/// IsWriteOp counts every group code here as a write except CHECKGROUP. CHECKGROUP is sent
		/// under the wire name "newgroup".
		/// </summary>
		public const int SETACTIVEGROUP = 9;
		public const int GETACTIVEGROUP = 10;
		public const int CHECKGROUP = 11;
		public const int CREATEGROUP = 12;
		public const int RENAMEGROUP = 13;
		public const int REMOVEGROUP = 14;
		
		private static readonly string CLASS_NAME = PACKAGE_NAME + ".PRPBroker";
		private static Logger Logger = Logger.GetLogger(CLASS_NAME);
		
		/// <summary>
		/// Set to true by the parameterless constructor and to false only by the URL constructor.
		/// BuildRequest and SendRequest branch on it, so it must match the kind of request being
		/// sent.
		/// </summary>
		private bool IsLocal;

		/// <summary>
		/// Stays null until Login succeeds, and Logout sets it back to null. While it is null, a
		/// remote SendRequest throws NEED_LOGIN before checking NeedLogin.
		/// </summary>
		private SOAPClient RemoteAccess;
		/// <summary>
		/// Set by Login(login) and by ProcessIt after a SOAPBrokerException. Cleared only when
		/// Login() completes, so a failed login leaves it unchanged and SendRequest tries again on
		/// the next call.
		/// </summary>
		private bool NeedLogin = false;
		private Login LoginInfo;

		private SKDispatcher LocalDispatcher;

		/// <summary>
		/// Replaced with a new HTTPSession on every Login() call. It is passed to each remote Call.
		/// </summary>
		internal HTTPSession Session;

		private string Url;
		/// <summary>
		/// Converts a Policy into a Convert body in BuildMessage, and a received Convert back into
		/// a PolicyImpl in ProcessCache.
		/// </summary>
		private PolicyConverter Converter;

		/// <summary>
		/// A local broker. Dispatching only works once PolicyStoreAction is initialized or
		/// StartStoreKeeper has run; otherwise the request fails with an error.
		/// </summary>
		public PRPBroker()
		{
			IsLocal = true;
			RemoteAccess = null;
			LocalDispatcher = null;
			Converter = new StandardConverter();
		}

		/// <summary>
		/// Sets the local defaults first, then switches to remote mode and logs in at once. The
		/// constructor can therefore throw PRPException for a bad URL or a failed login.
		/// </summary>
		public PRPBroker(string url, Login login)
		{
			IsLocal = true;
			RemoteAccess = null;
			LocalDispatcher = null;
			Converter = new StandardConverter();
			
			Url = url;
			IsLocal = false;
			Login(login);
		}

		/// <summary>
		/// Stores the credentials and forces the session path in Login().
		/// </summary>
		internal virtual void Login(Login login)
		{
			LoginInfo = login;
			NeedLogin = true;
			Login();
		}

		/// <summary>
		/// With credentials present and NeedLogin set, it logs the session in and opens a
		/// SOAPClient that also performs SimpleLogin. In every other case it opens a
		/// WebServiceClient with no session login. Either way the Session is a new one.
		/// </summary>
		internal virtual void Login()
		{
			System.Exception ucException;
			System.Exception rthe;
			try
			{
				Session = new HTTPSession();
				if (null != LoginInfo && NeedLogin)
				{
					Session.Login(LoginInfo);
					RemoteAccess = new SOAPClient(new BrileRix.Framework.Net.JUrl(Url), "");
					RemoteAccess.SimpleLogin(Session);
				}
				else
				{
					RemoteAccess = new WebServiceClient(new BrileRix.Framework.Net.JUrl(Url), "");
				}
				NeedLogin = false;
			}
			catch (System.UriFormatException iue)
			{
				// rthe is always a new PRPException, so the identity check never matches and the
				// wrapped exception is thrown. In this branch the URI error is not attached as the
				// cause.
				ucException = iue;
				rthe = new PRPException(PRPException.INVALID_PRP_URL);
				if ((object) rthe == (object) ucException)
				{
					throw;
				}
				throw rthe;
			}
			catch (SimpleLoginException spe)
			{
				ucException = spe;
				rthe = new PRPException((System.Exception)spe, PRPException.LOGIN_FAILED);
				if ((object) rthe == (object) ucException)
				{
					throw;
				}
				throw rthe;
			}
			catch (SOAPBrokerException wse)
			{
				ucException = wse;
				rthe = new PRPException((System.Exception)wse, PRPException.LOGIN_FAILED);
				if ((object) rthe == (object) ucException)
				{
					throw;
				}
				throw rthe;
			}
		}

		/// <summary>
		/// Only drops the client; Session and LoginInfo are kept. Later remote sends throw
		/// NEED_LOGIN until Login is called again.
		/// </summary>
		internal virtual void Logout()
		{
			RemoteAccess = null;
		}

		/// <summary>
		/// Closes any running dispatcher first, so at most one local storekeeper is open per
		/// broker.
		/// </summary>
		internal virtual void StartStoreKeeper(SKConfig config)
		{
			StopStoreKeeper();
			LocalDispatcher = new SKDispatcher();
			LocalDispatcher.Initialize(config);
		}

		internal virtual void StopStoreKeeper()
		{
			if (LocalDispatcher != null)
			{
				LocalDispatcher.Close();
				LocalDispatcher = null;
			}
		}

		/// <summary>
		/// Fills the message in two passes. The first pass takes key and group from the policy if
		/// there is one, else from the target. The second pass adds op-specific fields and may
		/// overwrite them. For example, GETEQUAL given both a policy and a target ends with the
		/// target's key and group. GETEQUAL and GETBYMATCH need a target or a policy.
		/// </summary>
		private void BuildMessage(PRPMessage msg, int op, Policy policy, Target target, string param)
		{
			msg.SetOperation(AsMessageOperation(op));
			PRPElement msgElement = msg.GetElement();
			if (policy != null)
			{
				msgElement.SetGroupName(policy.GetGroupName());
				msgElement.SetKey(policy.GetTarget().GetAsString());
				msgElement.SetUniqueId(policy.GetUniqueId());
				// The version travels as a decimal string. ProcessResponse and ProcessCache read
				// it back with ParseInt.
				msgElement.SetVersion(JInteger.ToString(policy.GetVersion()));
			}
			else
			{
				if (target != null)
				{
					msgElement.SetGroupName(target.GetGroupName());
					msgElement.SetKey(target.GetAsString());
				}
			}
			if ((op == ADD || op == UPDATE) && policy != null)
			{
				Convert converted = Converter.Convert(policy);
				msgElement.SetConvertType(converted.getType());
				msgElement.SetConvertVersion(converted.GetVersion());
				msgElement.SetConvert(converted.GetAsString());
			}
			else if (op == GETEQUAL || op == GETBYMATCH)
			{
				if (target == null)
				{
					target = policy.GetTarget();
				}
				msgElement.SetKey(target.GetAsString());
				msgElement.SetGroupName(target.GetGroupName());
			}
			else if (op == SETACTIVEGROUP || op == CHECKGROUP || op == CREATEGROUP || op == GETBYGROUP || op == RENAMEGROUP || op == REMOVEGROUP)
			{
				// For group operations the group name comes from param and replaces any group set
				// in the first pass.
				msgElement.SetGroupName(param);
			}
		}

		/// <summary>
		/// Adds one message per Reqlet, in list order. ProcessResponse depends on that order to
		/// pair each reply message with its Reqlet. The access flags record whether any op writes
		/// and whether any op reads. For example, [ADD, GETEQUAL] sets both flags, while [REMOVE]
		/// sets only write access.
		/// </summary>
		internal virtual PRPRequest BuildRequest(BrileRix.Framework.Util.JArrayList list)
		{
			PRPRequest request;
			if (IsLocal)
			{
				request = new PRPRequestImpl();
			}
			else
			{
				request = new PRPRequestWrapper();
			}
			bool write = false;
			bool read = false;
			for (int i = 0; i < list.Size(); i++)
			{
				PRPMessage msg = request.AddMessage();
				Reqlet req = (Reqlet) list.Get(i);
				if (req.Policy != null)
				{
					// Puts each policy into progress state 512 before sending. On failure,
					// CancelProcessingState moves only policies still in 512 to 256.
					req.Policy.SetProgressState(512);
				}
				BuildMessage(msg, req.Op, req.Policy, req.Target, req.Param);
				bool isWrite = IsWriteOp(req.Op);
				// A flag only ever goes from false to true, so one op of the matching kind is
				// enough to set it for the whole request.
				if (!write)
				{
					write = isWrite;
				}
				if (!read)
				{
					read = !isWrite;
				}
			}
			request.SetWriteAccess(write);
			request.SetReadAccess(read);
			return request;
		}

		/// <summary>
		/// Every code not listed here counts as a read, including CHECKGROUP, GETACTIVEGROUP and
		/// LISTGROUPS.
		/// </summary>
		private bool IsWriteOp(int op)
		{
			switch (op)
			{
				case ADD:
				case UPDATE:
				case REMOVE:
				case SETACTIVEGROUP:
				case CREATEGROUP:
				case RENAMEGROUP:
				case REMOVEGROUP: 
					return true;
				default: 
					break;
			}
			return false;
		}

		/// <summary>
		/// Used for group operations that carry only a name. The cache is not consulted before the
		/// request is sent.
		/// </summary>
		public virtual PRPStatus Dispatch(int op, string param, PRPCache cache)
		{
			BrileRix.Framework.Util.JArrayList list = new BrileRix.Framework.Util.JArrayList();
			list.Add(new Reqlet(this, op, param));
			return ProcessIt(cache, list);
		}

		/// <summary>
		/// For ADD, UPDATE and REMOVE the cache is changed before the store is contacted. With
		/// autosave off, the method stops after the cache change and returns SimpleStatus(1)
		/// without sending anything. Reads given a target are answered from the cache when it can;
		/// otherwise one request is sent.
		/// </summary>
		public virtual PRPStatus Dispatch(int op, Policy policy, Target target, PRPCache cache, bool autosave)
		{
			bool updateCache = false;
			
			switch (op)
			{
				case ADD: 
					cache.Add(policy);
					updateCache = true;
					break;
				
				case UPDATE: 
					cache.Update(policy);
					updateCache = true;
					break;
				
				case REMOVE: 
					if (policy != null)
					{
						cache.Remove(policy);
					}
					else
					{
						cache.Remove(target);
					}
					// A remove by target, or of a policy with no unique id, is also dropped from
					// the cache right away. A policy that has an id is dropped from the cache in
					// ProcessResponse instead, after the store confirms.
					if (policy == null || !Util.Common.IsStringDefined(policy.GetUniqueId()))
					{
						if (policy != null)
						{
							cache.RemoveFromCache(policy);
						}
						else
						{
							cache.RemoveFromCache(target);
						}
					}
					updateCache = true;
					break;
			}
			if (!autosave && updateCache)
			{
				if (policy != null)
				{
					((PolicyImpl) policy).Touch();
				}
				return new SimpleStatus(1);
			}
			
			if (target != null)
			{
				switch (op)
				{
					case GETEQUAL: 
						
						// Locks the cache so that HasPolicy and GetEqual see the same state.
						// ProcessCache locks the same object.
						lock (cache)
						{
							string targetString = target.GetAsString();
							if (cache.HasPolicy(targetString))
							{
								return new PRPResult(cache.GetEqual(targetString));
							}
						}
						break;
					
					case GETBYMATCH: 
						// A null result is a cache miss and falls through to a store request.
						// ProcessResponse stores GETBYMATCH results under their key, which is what
						// lets later calls hit here.
						PRPResult result = cache.GetByMatch(target.GetAsString());
						if (result != null)
						{
							return result;
						}
						break;
					
				}
			}

			BrileRix.Framework.Util.JArrayList list = new BrileRix.Framework.Util.JArrayList();
			list.Add(new Reqlet(this, op, policy, target));
			return ProcessIt(cache, list);
		}

		/// <summary>
		/// Sends a batch in one request and picks each op from the policy's action state. State 2
		/// with a unique id becomes UPDATE, state 2 without one becomes ADD, and state 3 becomes
		/// REMOVE. Any other state returns SimpleStatus(2) before anything is sent. An empty list
		/// still sends an empty request.
		/// </summary>
		public virtual PRPStatus Dispatch(IJList policies, PRPCache cache)
		{
			BrileRix.Framework.Util.JArrayList list = new BrileRix.Framework.Util.JArrayList();
			for (IJIterator it = policies.Iterator(); it.HasNext(); )
			{
				PolicyImpl policy = (PolicyImpl) it.Next();
				
				int op;
				if (policy.HasActionState(2))
				{
					if (Util.Common.IsStringDefined(policy.GetUniqueId()))
					{
						op = UPDATE;
					}
					else
					{
						op = ADD;
					}
				}
				else if (policy.HasActionState(3))
				{
					op = REMOVE;
				}
				else
				{
					return new SimpleStatus(2);
				}
				list.Add(new Reqlet(this, op, policy, null));
			}
			return ProcessIt(cache, list);
		}

		/// <summary>
		/// A SOAPBrokerException from sending resets the progress states, marks the session for a
		/// fresh login, and comes back as PRPResult(2) carrying the fault code, reason and detail.
		/// Other exceptions propagate to the caller.
		/// </summary>
		private PRPStatus ProcessIt(PRPCache cache, BrileRix.Framework.Util.JArrayList reqList)
		{
			PRPRequest req = BuildRequest(reqList);
			
			try
			{
				req = SendRequest(req);
			}
			catch (SOAPBrokerException soape)
			{
				CancelProcessingState(reqList);
				//get the login ready if trying again is allowed
				NeedLogin = true;
				PRPResult p = new PRPResult(2);
				p.SetFaultCode(soape.AsFaultCode());
				p.SetFaultReason(soape.AsFaultReason());
				p.SetFaultDetail(soape.AsFaultDetail());
				return p;
			}
			
			return ProcessResponse(cache, reqList, req);
		}

		/// <summary>
		/// On the remote path, a reply holding an ap:request element becomes a new
		/// PRPRequestWrapper, which is returned in place of the request that was sent. Every other
		/// outcome records an error on the original request and returns that request. On the local
		/// path the request is processed in place.
		/// </summary>
		internal virtual PRPRequest SendRequest(PRPRequest request)
		{
			if (!IsLocal)
			{
				if (null == RemoteAccess)
				{
					throw new PRPException(PRPException.NEED_LOGIN);
				}
				if (Logger.IsLoggable(Level.FINEST))
				{
					Logger.Log(Level.FINEST, "request: " + Support.ToString(BrileRix.Security.PRP.Util.Common.DumpRequest(request)));
				}

				
				// The cast holds because BuildRequest creates wrappers whenever IsLocal is false.
				PRPRequestWrapper requestWrapper = (PRPRequestWrapper) request;

				try
				{
					string requestString = BrileRix.Security.PRP.Util.Common.SOAPHeaderDecorator("accessPolicyStore", requestWrapper.GetNode(), false);
					// The re-login happens after serialization and just before the call, whenever
					// NeedLogin was set by the constructor path or by an earlier SOAP failure.
					if (NeedLogin)
					{
						Login();
					}
					DocumentInstance reply = RemoteAccess.Call(Session, DocumentInstanceFactory.Create(requestString, false));
					if (reply != null)
					{
						System.Xml.XmlNode replyNode = BrileRix.Security.PRP.Util.Common.SearchChild(reply.GetDOM().DocumentElement, "ap:request", "http://namespace.brilerix.com/amf");
						if (replyNode != null)
						{
							return new PRPRequestWrapper(replyNode);
						}
					}
					// Reached when the reply held no ap:request. A SOAP fault is then reported in
					// structured form.
					System.Xml.XmlNode soapFaultNode = BrileRix.Security.PRP.Util.Common.SearchChild(reply.GetDOM().DocumentElement, "soap:Fault", null);
					if (soapFaultNode != null)
					{
						// Sets the error twice: first as readable text, then as code, string and
						// detail. The code stays null when its namespace cannot be resolved.
						request.SetError("Received a SOAP Fault (" + Support.ToString(BrileRix.Security.PRP.Util.Common.GetPathValue(soapFaultNode, "faultcode")) + ") " + Support.ToString(BrileRix.Security.PRP.Util.Common.GetPathValue(soapFaultNode, "faultstring")));
						BrileRix.Xmlaccess.Xml.QName faultCode = null;
						System.Xml.XmlNode faultCodeNode = BrileRix.Security.PRP.Util.Common.GetPathNode(soapFaultNode, "faultcode");
						if (faultCodeNode != null)
						{
							try
							{
								faultCode = new BrileRix.Xmlaccess.Xml.QName(faultCodeNode);
							}
							catch (BrileRix.Xmlaccess.Xml.QName.UnknownNamespaceException)
							{
							}
						}
						request.SetError(faultCode, BrileRix.Security.PRP.Util.Common.GetPathValue(soapFaultNode, "faultstring"), BrileRix.Security.PRP.Util.Common.GetPathValue(soapFaultNode, "detail"));
					}
					else
					{
						request.SetError("Failed to get the response");
						if (reply.GetDOM() != null)
						{
							request.SetErrorInfo((new BrileRix.Xmlaccess.Xml.DocumentPrettyPrinter(reply.GetDOM())).ToString());
						}
					}
					if (Logger.IsLoggable(Level.FINEST) && reply.GetDOM() != null)
					{
						Logger.Log(Level.FINEST, (new BrileRix.Xmlaccess.Xml.DocumentPrettyPrinter(reply.GetDOM())).ToString());
					}

				}
				catch (SOAPBrokerException wse)
				{
					System.Exception ucException = wse;
					System.Exception rthe = wse;
				
					if ((object) rthe == (object) ucException)
					{
						throw;
					}
					throw rthe;
				}
				catch (Exception e)
				{
					request.SetError("Get exception while sending to remote PRP:\n" + Support.ToString(e.ToString()));
				}
			}
			else
			{
				// An initialized PolicyStoreAction takes precedence over this broker's own
				// dispatcher.
				if (PolicyStoreAction.IsPolicyStoreInitialized())
				{
					//recuring on itself dispatching 
					PolicyStoreAction.LocalDispatch(request);
				}
				else if (LocalDispatcher != null)
				{
					LocalDispatcher.Process(request);
				}
				else
				{
					request.SetError("Cannot dispatch to the local storekeeper: no storekeeper initialized locally");
				}
			}
			return request;
		}

		/// <summary>
		/// Returns the cached instance when the key is already cached. It returns null when only
		/// the unique id matches, and callers skip nulls. Otherwise it converts the element into a
		/// new policy and stamps it with the id and version, caches it, and sets action state 2 and
		/// progress state 1024. For example, a cached key k gives back the cached object, while a
		/// new key whose id is already cached gives null. A null conversion throws CONVERT_ERROR.
		/// </summary>
		private Policy ProcessCache(PRPCache cache, PRPElement e)
		{
			lock (cache)
			{
				// This may be wrong, but ProcessCache is always used just before testing
				// the value of if (!matched), so there's no harm if matchedById is false
				// when cache.hasPolicyById() is called.
				bool matchedById = false;
				
				// check to see if this policy was already received
				bool matched = cache.HasPolicy(e.GetKey());
				if (!matched)
				{
					matchedById = cache.HasPolicyById(e.GetUniqueId());
				}
				if (!matched && !matchedById)
				{
					Convert c = new Convert(e.GetConvertType(), e.GetConvertVersion(), e.GetConvert());
					PolicyImpl policy = (PolicyImpl) Converter.Convert(c);
					
					if (policy != null)
					{
						policy.SetUniqueId(e.GetUniqueId());
						policy.SetVersion(JInteger.ParseInt(e.GetVersion()));
						cache.Add(policy);
						policy.SetActionState(2);
						policy.SetProgressState(1024);
					}
					else
					{
						throw new PRPException(PRPException.CONVERT_ERROR);
					}
					return policy;
				}
				else if (matched)
				{
					return cache.GetEqual(e.GetKey());
				}
			}
			return null;
		}

		/// <summary>
		/// On success it walks the Reqlets and the reply messages together. Write ops set res and
		/// continue. The first read or group op returns at once, so any Reqlets after it are not
		/// processed. Fewer messages than Reqlets returns SimpleStatus(2). On failure it builds an
		/// error report instead.
		/// </summary>
		internal virtual PRPStatus ProcessResponse(PRPCache cache, BrileRix.Framework.Util.JArrayList reqList, PRPRequest request)
		{
			PRPStatus res = null;
			if (Logger.IsLoggable(Level.FINEST))
			{
				Logger.Log(Level.FINEST, "response: " + Support.ToString(BrileRix.Security.PRP.Util.Common.DumpRequest(request)));
			}

			if (request.HasCompleted())
			{
				IJIterator messageIt = request.GetMessages();
				
				for (int i = 0; i < reqList.Size(); i++)
				{
					Reqlet req = (Reqlet) reqList.Get(i);
					if (!messageIt.HasNext())
					{
						// should not happen
						return new SimpleStatus(2);
					}
					
					PRPMessage srcMsg = (PRPMessage) messageIt.Next();
					
					PRPElement msgElement = srcMsg.GetElement();
					PRPResponse msgResponse = srcMsg.GetResponse();
					switch (req.Op)
					{
						//--------------
						case ADD: 
							
							//--------------
							
							//just update the version
							req.Policy.SetUniqueId(msgElement.GetUniqueId());
							// ADD copies back the unique id and version that the store assigned.
							req.Policy.SetVersion(JInteger.ParseInt(msgElement.GetVersion()));
							req.Policy.SetProgressState(1024);
							res = new SimpleStatus(1);
							break;
						
						//--------------
						case REMOVE: 
							
							//--------------
							
							PolicyImpl removedPolicy = null;
							if (req.Policy != null)
							{
								// Drops the instance from the cache only now that the store has
								// confirmed. Its unique id is cleared as well.
								removedPolicy = (PolicyImpl) cache.RemoveFromCache(req.Policy);
							}
							else
							{
								removedPolicy = (PolicyImpl) cache.RemoveFromCache(req.Target);
							}
							if (removedPolicy != null)
							{
								removedPolicy.SetUniqueId(null);
							}
							res = new SimpleStatus(1);
							break;
						
						//--------------
						case UPDATE: 
							
							//--------------
							
							//just update the version
							req.Policy.SetVersion(JInteger.ParseInt(msgElement.GetVersion()));
							// UPDATE keeps the existing unique id and takes only the new version.
							req.Policy.SetProgressState(1024);
							res = new SimpleStatus(1);
							break;
						
						//--------------
						case GETBYMATCH: 
							
							//--------------
							IJIterator policyIt = msgResponse.GetElements();
							PRPResult result = new PRPResult();
							while (policyIt.HasNext())
							{
								try
								{
									Policy policy = ProcessCache(cache, (PRPElement) policyIt.Next());
									if (policy != null)
									{
										result.Add(policy);
									}
								}
								catch (PRPException ce)
								{
									string MSG = "Failed converting policy:\n" + Support.ToString(BrileRix.Security.PRP.Util.Common.DumpRequest(request));
									ThrowableSupport.printStackTraceToConsole(ce);
									
									if (Logger.IsLoggable(Level.WARNING))
									{
										Logger.Warning(MSG);
									}
									result.SetStatus(PRPStatus_Constants.ERROR);
									result.SetErrorInfo(MSG);
									return result;
								}
							}
							cache.Add(msgElement.GetKey(), result);
							return result;
						
						//--------------
						case GETEQUAL: 
							
							//--------------
							IJIterator resultIt = msgResponse.GetElements();
							// Only the first element is used. An empty reply gives an empty
							// PRPResult. ProcessCache may return null here when only the id
							// matched.
							if (resultIt.HasNext())
							{
								try
								{
									Policy policy = ProcessCache(cache, (PRPElement) resultIt.Next());
									return new PRPResult(policy);
								}
								catch (PRPException ce)
								{
									string MSG = "Failed converting policy:\n" + Support.ToString(BrileRix.Security.PRP.Util.Common.DumpRequest(request));
									ThrowableSupport.printStackTraceToConsole(ce);
									
									if (Logger.IsLoggable(Level.WARNING))
									{
										Logger.Warning(MSG);
									}
									PRPResult prpResult = new PRPResult(2);
									prpResult.SetErrorInfo(MSG);
									return prpResult;
								}
							}
							else
							{
								return new PRPResult();
							}
						
						//--------------
						case GETACTIVEGROUP: 
							
							//--------------
							IJIterator nameIt = msgResponse.GetElements();
							PRPResult result1 = new PRPResult();
							// Only the first element's group name is reported.
							if (nameIt.HasNext())
							{
								PRPElement nameElement = (PRPElement) nameIt.Next();
								result1.Add(nameElement.GetGroupName());
							}
							return result1;
						
						//--------------
						case SETACTIVEGROUP: 
						case CHECKGROUP: 
						case CREATEGROUP: 
						case RENAMEGROUP: 
						case REMOVEGROUP: 
							
							//--------------
							return new SimpleStatus();
						
						//--------------
						case GETALL: 
							
							//--------------
							break;
						
						//--------------
						case LISTGROUPS: 
							
							//--------------
						{
							// Returns every group name in reply order.
							IJIterator namesIt = msgResponse.GetElements();
							PRPResult names = new PRPResult();
							while (namesIt.HasNext())
							{
								PRPElement nameElement = (PRPElement) namesIt.Next();
								names.Add(nameElement.GetGroupName());
							}
							return names;
						} 
						//--------------
						case GETBYGROUP: 
							
							//--------------
							IJIterator groupIt = msgResponse.GetElements();
							PRPResult groupResult = new PRPResult();
							while (groupIt.HasNext())
							{
								try
								{
									Policy policy = ProcessCache(cache, (PRPElement) groupIt.Next());
									if (policy != null)
									{
										groupResult.Add(policy);
									}
								}
								catch (PRPException ce)
								{
									string MSG = "Failed converting policy:\n" + Support.ToString(BrileRix.Security.PRP.Util.Common.DumpRequest(request));
									ThrowableSupport.printStackTraceToConsole(ce);
									
									if (Logger.IsLoggable(Level.WARNING))
									{
										Logger.Warning(MSG);
									}
									PRPResult prpResult = new PRPResult(2);
									prpResult.SetErrorInfo(MSG);
									return prpResult;
								}
							}
							// Returns the policies the store holds for this group.
							return groupResult;
						
						default: 
							throw new System.InvalidOperationException("Missed operation " + req.Op + " while processing response");
						
					}
				}
				// Still null only when reqList was empty or held nothing but GETALL.
				if (res == null)
				{
					res = new SimpleStatus(1);
				}
			}
			else
			{
				// A request-level error takes precedence over per-message details. Without one,
				// each message adds a failure block (with controller and processor errors) or a
				// success line.
				res = new PRPResult(2);
				
				System.Text.StringBuilder s = new System.Text.StringBuilder();
				if (Util.Common.IsStringDefined(request.GetError()))
				{
					BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(s, "Request failed for the following reason: "), request.GetError());
					
					string errorInfo = request.GetErrorInfo();
					
					if (Util.Common.IsStringDefined(errorInfo))
					{
						BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(s, "\nError information:\n"), errorInfo);
					}
					
				}
				else
				{
					IJIterator msgIt = request.GetMessages();
					int completeMessages = 0;
					
					while (msgIt.HasNext())
					{
						PRPMessage msg = (PRPMessage) msgIt.Next();
						
						completeMessages++;
						
						PRPResponse rsp = msg.GetResponse();
						PRPElement ele = msg.GetElement();
						string info;
						if (!rsp.HasCompleted())
						{
							// The arguments are filled in the order operation name, key, group.
							info = BrileRix.Framework.Text.JMessageFormat.Format(ERROR_REPORT_HEADER, new object[] { msg.GetOperation(), ele.GetKey(), ele.GetGroupName() });
							BrileRix.System_Mappings.StringBuilder.append(s, "\n");
							BrileRix.System_Mappings.StringBuilder.append(s, info);
							info = rsp.GetError(BrileRix.Security.PRP.Transport.PRPErrors.ERRTYPE_CONTROLLER);
							if (Util.Common.IsStringDefined(info))
							{
								BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(s, "DataController: "), info), "\n");
								BrileRix.System_Mappings.StringBuilder.append(s, rsp.GetErrorInfo(BrileRix.Security.PRP.Transport.PRPErrors.ERRTYPE_CONTROLLER));
							}
							info = rsp.GetError(BrileRix.Security.PRP.Transport.PRPErrors.ERRTYPE_PROCESSOR);
							if (Util.Common.IsStringDefined(info))
							{
								BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(s, "OpProcessor: "), info), "\n");
								BrileRix.System_Mappings.StringBuilder.append(s, rsp.GetErrorInfo(BrileRix.Security.PRP.Transport.PRPErrors.ERRTYPE_PROCESSOR));
							}
						}
						else
						{
							info = BrileRix.Framework.Text.JMessageFormat.Format(SUCCESS_REPORT_HEADER, new object[] { msg.GetOperation(), ele.GetKey(), ele.GetGroupName() });
							BrileRix.System_Mappings.StringBuilder.append(s, info);
						}
					}
					// completeMessages counts every message, not only the completed ones. So any
					// batch of two or more gets the note that nothing was committed.
					if (completeMessages > 1)
					{
						BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(s, "\nNone of the above operations have been "), "commited to the policy store keeper");
					}
				}
				
				((PRPResult) res).SetErrorInfo(s.ToString());
				// Copies the SOAP fault fields so the caller sees the same fault data that
				// ProcessIt reports.
				if (request.IsSOAPFault())
				{
					res.SetFaultCode(request.GetFaultCode());
					res.SetFaultReason(request.GetFaultReason());
					res.SetFaultDetail(request.GetFaultDetail());
				}
				if (Logger.IsLoggable(Level.FINEST))
				{
					Logger.Log(Level.FINEST, "response error: " + Support.ToString(res));
				}

				CancelProcessingState(reqList);
			}
			return res;
		}

		/// <summary>
		/// Message patterns used by ProcessResponse to build the per-message failure and success
		/// lines.
		/// </summary>
		internal static string ERROR_REPORT_HEADER = "operation \'\'{0}\'\' on policy target \'\'{1}\'\' for group \'\'{2}\'\' failed for the following reason:\n";
		internal static string SUCCESS_REPORT_HEADER = "operation \'\'{0}\'\' on policy target \'\'{1}\'\' for group \'\'{2}\'\' succeeded";

		/// <summary>
		/// Only policies still in progress state 512 change to 256. Any other progress state is
		/// left as it is.
		/// </summary>
		private void CancelProcessingState(BrileRix.Framework.Util.JArrayList reqList)
		{
			for (int i = 0; i < reqList.Size(); i++)
			{
				Reqlet req = (Reqlet) reqList.Get(i);
				if (req.Policy != null && req.Policy.HasProgressState(512))
				{
					req.Policy.SetProgressState(256);
				}
			}
		}

		/// <summary>
		/// GETBYMATCH and GETBYGROUP share the wire name "getmatch"; BuildMessage sets the group
		/// name to param for GETBYGROUP. GETALL has no case, so building a request for it throws
		/// ArgumentException.
		/// </summary>
		internal static string AsMessageOperation(int op)
		{
			switch (op)
			{
				case PRPBroker.ADD: 
					return "add";
				case PRPBroker.UPDATE: 
					return "update";
				case PRPBroker.REMOVE:  
					return "remove";
					
				case PRPBroker.GETBYMATCH: 
				case PRPBroker.GETBYGROUP: 
					return "getmatch";
				case PRPBroker.GETEQUAL: 
					return "getone";
				case PRPBroker.SETACTIVEGROUP: 
					return "setactivegroup";
				case PRPBroker.GETACTIVEGROUP:
					return "getactivegroup";
				case PRPBroker.CHECKGROUP:
					return "newgroup";
				case PRPBroker.LISTGROUPS: 
					return "listgroups";
				case PRPBroker.CREATEGROUP: 
					return "creategroup";
				case PRPBroker.RENAMEGROUP: 
					return "renamegroup";
				case PRPBroker.REMOVEGROUP: 
					return "removegroup";
				default: 
					throw new System.ArgumentException("unknown operation: " + op);
				
			}
			
		}
		
		/// <summary>
		/// One pending operation in a request list. ProcessResponse pairs it with the reply message
		/// at the same position.
		/// </summary>
		internal class Reqlet
		{
			private void InitBlock(PRPBroker _AP_this)
			{
				this._AP_this = _AP_this;
			}
			private PRPBroker _AP_this;
			
			internal int Op;
			internal PolicyImpl Policy;
			internal TargetImpl Target;
			internal string Param;

			/// <summary>
			/// The casts require PolicyImpl and TargetImpl; other implementations throw
			/// InvalidCastException here.
			/// </summary>
			public Reqlet(PRPBroker _AP_this, int op, Policy policy, Target target)
			{
				InitBlock(_AP_this);
				this.Policy = (PolicyImpl) policy;
				this.Target = (TargetImpl) target;
				Param = null;
				Op = op;
			}

			/// <summary>
			/// For group operations: policy and target stay null, and BuildMessage uses param as
			/// the group name.
			/// </summary>
			public Reqlet(PRPBroker _AP_this, int op, string param)
			{
				InitBlock(_AP_this);
				Policy = null;
				Target = null;
				Param = param;
				Op = op;
			}
		}

	}
}
