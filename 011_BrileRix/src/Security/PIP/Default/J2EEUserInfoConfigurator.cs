namespace BrileRix.Security.PIP.Default
{
	using System;
	using System.Xml;
	using System.Text;
	using BrileRix.Framework;
	using BrileRix.Framework.Util;
	using BrileRix.Framework.Lang;
	using BrileRix.AgentNS;
	using BrileRix.Xmlaccess;
	using BrileRix.Logging;
	using BrileRix.Util.Text;
	using BrileRix.Wsutility.Messaging.Messages;
	using BrileRix.Xmlaccess.Intrinsics;
	using BrileRix.Xmlaccess.Xml;

	/// <summary>A configurator for the J2EEUserInfo module.</summary>
	public class J2EEUserInfoConfigurator : ExtensionConfig, ContextDocumentBuilder,
		UserIdentityProvider, UserRoleProvider, UserProfileProvider, UserInfoProvider
	{
		/// <summary>The class name, for logging.</summary>
		private const string CLASS_LOCAL = "J2EEUserInfoConfigurator";
		private static readonly string CLASS_NAME
			= Package.NAME + "." + CLASS_LOCAL;

		private const string AMF_NS = "http://namespace.brilerix.com/amf";
		private const string AMF_PREFIX = "ap";

		private static readonly QName DOCUMENT_NAME = 
			new QName(null, DOCUMENT_ROOT_NAME_TAG);

		private const string DOCUMENT_ROOT_NAME_TAG  = "userInformation";
		private const string USER_ID_TAG   = "userIdentity";
		private const string USER_ROLES_TAG = "userRoles";
		private const string CLIENT_ADDRESS_TAG = "clientAddress";
		private const string XPATH_ROLE_FUNC_NAME = "isUserInRole";


		private static readonly string EDJ_PFX 
			= AMF_PREFIX + ":";
		private static readonly string USER_ID 
			= Support.ToString(EDJ_PFX) + USER_ID_TAG;
		private static readonly string USER_ROLES 
			= Support.ToString(EDJ_PFX) + USER_ROLES_TAG;
		private static readonly string CLIENT_ADDRESS 
			= Support.ToString(EDJ_PFX) + CLIENT_ADDRESS_TAG;


		// Logger
		private static Logger Logger = Logger.GetLogger(CLASS_NAME);


		// Texts
		private static TextManager Errors = Package.Errors;


		// Our User Identity Provider for this implementation
		private UserIdentityProvider UIdentityProv = null;


		// Our User Role Provider for this implementation
		private UserRoleProvider URoleProv = null;

		// Providers for this implementation
		private IJList UProfileProvList = null;
		private IJList URequestEnvironmentProvList = null;


		/// <summary>The J2EEUserInfo instance this configurator is associated with.</summary>
		private J2EEUserInfo J2eeMod = null;


		/// <summary>Whether the instance is enabled.</summary>
		private bool IsEnabled = true;



		/// <summary>Initializes the object with a new configuration.</summary>
		/// <param name="j2m">The new configuration.</param>
		public J2EEUserInfoConfigurator(J2EEUserInfo j2m)
		{
			J2eeMod = j2m;
		}


		/// <summary>Performs the configuration steps in preparation for reading the configuration document.
		/// Currently just call newConf.AddManagedContextDocument.</summary>
		/// <param name="newConf">The agent configuration.</param>
		/// <seealso cref="AgentConfig"/>
		public virtual void StartConfigSteps(AgentConfig newConf)
		{
			string msg;
			try
			{
				newConf.AddManagedContextDocument(DOCUMENT_NAME, this);
				msg = Errors.GetText("after-adding-context-doc", DOCUMENT_NAME);
				Logger.Log(Level.FINEST, msg);
			}
			catch (DuplicateDocumentException e)
			{
				ThrowableSupport.printStackTraceToConsole(e);
			}

			if (Logger.IsLoggable(Level.FINEST))
			{
				FunctionDescriptor desc
					= FunctionManager.GetFunction(AMF_NS, XPATH_ROLE_FUNC_NAME);
				if (desc != null)
				{
					msg = Errors.GetText("xpath-function-installed",
						desc.GetName(), desc.GetDescription(),
						new JInteger(desc.GetMinArgs()), new JInteger(desc.GetMaxArgs()));
					Logger.Log(Level.FINEST, msg);
				}
				else
				{
					msg = Errors.GetText("xpath-function-not-installed", XPATH_ROLE_FUNC_NAME);
					Logger.Log(Level.FINEST, msg);
				}
			}
		}


		/// <summary>Performs the configuration steps that must be done after the configuration document is read.
		/// Currently does nothing.</summary>
		/// <param name="newConf">The agent configuration.</param>
		/// <seealso cref="AgentConfig"/>
		public virtual void EndConfigSteps(AgentConfig newConf)
		{
		}


		/// <summary>Reads some part of the configuration document.
		/// Currently does nothing.</summary>
		/// <param name="newConf">The agent configuration.</param>
		/// <param name="configDoc">The part of the configuration document applicable to us.</param>
		/// <param name="step">The stage of the configuration process.</param>
		/// <seealso cref="AgentConfig"/>
		public virtual void ConfigReadStep(AgentConfig newConf, XmlNode configDoc, ConfigStep step)
		{
		}


		/// <summary>Processes some of the configuration.</summary>
		/// <param name="newConf">The agent configuration.</param>
		/// <param name="step">The stage of the configuration process.</param>
		/// <seealso cref="AgentConfig"/>
		public virtual void ConfigProcessStep(AgentConfig newConf, ConfigStep step)
		{
			string msg = null;

			UIdentityProv = null;
			URoleProv = null;

			IJList uipList = new JLinkedList();
			IJList upList = new JLinkedList();
			
			UProfileProvList = new JLinkedList();
			URequestEnvironmentProvList = new JLinkedList();

			// Identity Providers providing UserInfoProvider instances
			IJIterator iter = newConf.GetBackplane().GetModules().Iterator();
			while (iter.HasNext())
			{
				Module module = (Module)iter.Next();
				string name = module.GetName();
				ExtensionConfig mconfig = newConf.GetModuleConfig(name);

				// This configurator is left out of the identity and role candidates so that
				// another enabled module wins when there is exactly one. This configurator is
				// still the fallback when there are none or several. Profile and
				// request-environment providers are not filtered this way, so this configurator's
				// empty AttachUserProfile is always in the profile list while it is enabled.
				if (mconfig is UserIdentityProvider && mconfig != this)
				{
					UserIdentityProvider uip = (UserIdentityProvider)mconfig;
                    if(uip.IsIdentityProviderEnabled())
					    uipList.Add(uip);
				}
				if (mconfig is UserRoleProvider && mconfig != this)
				{
					UserRoleProvider up = (UserRoleProvider)mconfig;
                    if(up.IsRoleProviderEnabled())
					    upList.Add(up);
				}
				if (mconfig is UserProfileProvider)
				{
					UserProfileProvider upp = (UserProfileProvider)mconfig;
                    if(upp.IsProfileProviderEnabled())
					    UProfileProvList.Add(upp);
				}
				if(mconfig is UserRequestEnvironmentProvider)
				{
					UserRequestEnvironmentProvider urep = (UserRequestEnvironmentProvider)mconfig;
                    if(urep.IsRequestEnvironmentProviderEnabled())
					    URequestEnvironmentProvList.Add(urep);
				}
			}

			// When more than one module is an enabled identity provider, none of them is chosen.
			// The conflict is reported as a configuration error, and this configurator's own
			// identity handling is used instead. For example, two enabled providers give an error
			// plus a fallback to this configurator, one gives that module, and zero gives this
			// configurator.
			if (uipList.Size() > 1)
			{
				msg = Errors.GetText("multiple-providers", "Identity", UipNames(uipList));
				newConf.ReportError(AgentConfig_Constants.ERROR, null, null, msg, null);
				UIdentityProv = this;
			}
			else
			{
				if (uipList.Size() == 1)
					UIdentityProv = (UserIdentityProvider)uipList.Get(0);
				else
					UIdentityProv = this;
				msg = Errors.GetText("using-provider", "Identity",
				    UIdentityProv.GetName());
				Logger.Log(Level.FINE, msg);
			}

			// Role providers are chosen with the same rule as identity providers: several means an
			// error and this configurator, one means that module, none means this configurator.
			if (upList.Size() > 1)
			{
				msg = Errors.GetText("multiple-providers", "Role", UipNames(upList));
				newConf.ReportError(AgentConfig_Constants.ERROR, null, null, msg, null);
				URoleProv = this;
			}
			else
			{
				if (upList.Size() == 1)
					URoleProv = (UserRoleProvider)upList.Get(0);
				else
					URoleProv = this;
				msg = Errors.GetText("using-provider", "Role",
				    URoleProv.GetName());
				Logger.Log(Level.FINE, msg);
			}
			iter = UProfileProvList.Iterator();
			while(iter.HasNext())
			{
				UserProfileProvider upp = (UserProfileProvider)iter.Next();
				msg = Errors.GetText("using-provider", "Profile", upp.GetName());
				Logger.Log(Level.FINE, msg);
			}

			iter = URequestEnvironmentProvList.Iterator();
			while(iter.HasNext())
			{
				UserRequestEnvironmentProvider urep = (UserRequestEnvironmentProvider)iter.Next();
				msg = Errors.GetText("using-provider", "Request Environment", urep.GetName());
				Logger.Log(Level.FINE, msg);
			}

		}


		/// <summary>Performs the configuration steps that must be done once configuration is complete:
		/// installs the role function for the chosen role provider and makes this the current configuration.</summary>
		/// <param name="newConf">The agent configuration.</param>
		/// <seealso cref="AgentConfig"/>
		public virtual void ConfigurationComplete(AgentConfig newConf)
		{
			// The function is installed before this configurator becomes current, so the role
			// provider chosen in ConfigProcessStep is already bound when requests see the new
			// configuration. ConfigProcessStep must run first, or URoleProv is still null here.
			FunctionManager.InstallFunction(new IsUserInRoleDesc(), new IsUserInRoleExec(URoleProv));
			J2eeMod.SetCurrentConfigurator(this);
		}


		/// <summary>Performs the configuration steps that must be done if configuration is aborted.
		/// Currently does nothing.</summary>
		/// <param name="newConf">The agent configuration.</param>
		/// <seealso cref="AgentConfig"/>
		public virtual void ConfigurationAbort(AgentConfig newConf)
		{
		}


		/// <summary>Returns the version string constant from the J2EEUserInfo instance.</summary>
		/// <returns>The version string constant from the J2EEUserInfo instance.</returns>
		public virtual string GetVersion()
		{
			return J2eeMod.GetVersion();
		}


		/// <summary>Builds a single context document instance.</summary>
		/// <param name="name">Unused.</param>
		/// <param name="ctx">The invocation context.</param>
		/// <returns>A new <code>DocumentInstance</code> for this module.</returns>
		public virtual DocumentInstance GetDocument(QName name, Context ctx)
		{
			DocumentInstance result = null;

			XmlDocument doc = DocumentInstanceFactory.NewDocument();
			// The root element declares the namespace prefix. The children are created with
			// prefixed qualified names such as "ap:userIdentity" in the same namespace.
			XmlElement top = DOM.CreateElementWithNamespaceDecl(doc,
				AMF_NS, AMF_PREFIX, DOCUMENT_ROOT_NAME_TAG);
			XmlElement userID = doc.CreateElement(USER_ID, AMF_NS);
			XmlElement userRoles = doc.CreateElement(USER_ROLES, AMF_NS);
			doc.AppendChild(top);
			top.AppendChild(userID);
			top.AppendChild(userRoles);

			// The identity is attached before profiles and the request environment. userIdentity
			// and userRoles therefore always come first under the root, in that order, and the
			// other providers append after them. Nothing in this method fills userRoles.
			UIdentityProv.AttachUserIdentity(ctx, userID);

			IJIterator iter = UProfileProvList.Iterator();
			while(iter.HasNext())
			{
				UserProfileProvider upp = (UserProfileProvider)iter.Next();
				upp.AttachUserProfile(ctx, top);
			}

			iter = URequestEnvironmentProvList.Iterator();
			while(iter.HasNext())
			{
				UserRequestEnvironmentProvider urep = (UserRequestEnvironmentProvider)iter.Next();
				urep.AttachUserRequestEnvironment(ctx, top);
			}

			string clientAddress = null;
			RequestMessage reqMsg = null;
			// A null context is tolerated. In that case the clientAddress element is simply
			// omitted, and the document is still built.
			if(ctx == null)
			{
				Logger.Log(Level.FINEST, Errors.GetText("null-context"));
			}
			else
			{
				reqMsg = ctx.GetRequestMessage();
			}
			if(reqMsg != null)
			{	
				clientAddress = reqMsg.GetClientAddress();
			}
			if(clientAddress != null)
			{
				XmlElement clientAddressElem = doc.CreateElement(CLIENT_ADDRESS, AMF_NS);
				XmlText clientAddressTxt = doc.CreateTextNode(clientAddress);
				clientAddressElem.AppendChild(clientAddressTxt);
				top.AppendChild(clientAddressElem);
			}

			try
			{
				// If creation fails, the trace goes to the console and null is returned. Callers
				// can therefore receive null.
				result = DocumentInstanceFactory.Create(doc, false);
			}
			catch (System.Exception e)
			{
				ThrowableSupport.printStackTraceToConsole(e);
			}

			if(Logger.IsLoggable(Level.FINER))
			{
				Logger.Log(Level.FINER, Errors.GetText("get-document", GetDOMtoString(doc)));
			}
			return result;
		}


		/// <summary>Returns a string listing names of the Identity Providers given.</summary>
		/// <param name="uipList">List of Identity Provider names.</param>
		/// <returns>A string listing names of the Identity Providers given.</returns>
		private string UipNames(IJList uipList)
		{
			StringBuilder result = new StringBuilder();
			bool first = true;

			IJIterator iter = uipList.Iterator();
			while (iter.HasNext())
			{
				UserInfoProvider uip = (UserInfoProvider)iter.Next();
				if (!first)
					result.Append(", ");
				result.Append('"');
				result.Append(uip.GetName());
				result.Append('"');
				first = false;
			}

			return result.ToString();
		}


		/// <summary>Pretty-prints a DOM document, filling in line breaks and indents.</summary>
		/// <param name="doc">An XML document.</param>
		/// <returns>A pretty-printed string version of the given XML document.</returns>
		private string GetDOMtoString(XmlDocument doc)
		{
			DocumentPrettyPrinter dpp = null;
			try
			{
				dpp = new DocumentPrettyPrinter(doc);
			}
			catch (System.Exception e)
			{
				ThrowableSupport.printStackTraceToConsole(e);
				// dpp is always null on this path.
				return dpp.ToString();
			}
			dpp.SetPrefix("  ", false);
			dpp.SetLevelSpacing(2);
			dpp.SetTrimText(true);
			return dpp.ToString();
		}

		/// <summary>Returns the J2EEUserInfo instance name.</summary>
		/// <returns>The J2EEUserInfo instance name.</returns>
		public virtual string GetName()
		{
			return J2eeMod.GetName();
		}


		/// <summary>Indicates that we are enabled as an identity provider.</summary>
		/// <returns><code>true</code>.</returns>
		public virtual bool IsIdentityProviderEnabled()
		{
			return IsEnabled;
		}


		/// <summary>Indicates that we are enabled as a role provider.</summary>
		/// <returns><code>true</code>.</returns>
		public virtual bool IsRoleProviderEnabled()
		{
			return IsEnabled;
		}
		

		/// <summary>Indicates that we are enabled as a profile provider.</summary>
		/// <returns><code>true</code>.</returns>
		public virtual bool IsProfileProviderEnabled()
		{
			return IsEnabled;
		}
		
		/// <summary>Attaches the user identity information to the given parent element.</summary>
		/// <param name="ctx">The invocation context.</param>
		/// <param name="parent">The element to receive our children.</param>
		public virtual void AttachUserIdentity(Context ctx, XmlElement parent)
		{
			string remoteUser = null;
			RequestIdentity requestIdentity = RequestHelper.GetRequestIdentity(ctx, Logger);
			if(requestIdentity == null)
			{
				if(Logger.IsLoggable(Level.FINEST))
				{
					Logger.Log(Level.FINEST, Errors.GetText("no-ServletRequestMessage", "attachUserIdentity"));
				}
			}
			else
			{
				remoteUser = requestIdentity.GetUserName();
				if(Logger.IsLoggable(Level.FINEST))
				{
					Logger.Log(Level.FINEST, Errors.GetText("got-remote-user", remoteUser));
				}
			}
			
			// A missing identity becomes an empty text node, so userIdentity is always present but
			// empty for anonymous requests.
			if(remoteUser == null)
			{
				remoteUser = "";
			}
			
			XmlDocument doc = parent.OwnerDocument;
			XmlText text = doc.CreateTextNode(remoteUser);
			parent.AppendChild(text);
		}


		/// <summary>Attaches the user profile information to the given parent element.</summary>
		/// <param name="ctx">The invocation context.</param>
		/// <param name="parent">The element to receive our children.</param>
		public virtual void AttachUserProfile(Context ctx, XmlElement parent)
		{
		}


		/// <summary>Returns <code>true</code> iff the user is a member of the given role,
		/// via the J2EE <code>isUserInRole</code> method.</summary>
		/// <param name="role">The role defined in security-role-ref node.</param>
		/// <param name="ctx">The request-scoped information from the agent.</param>
		/// <returns><code>true</code> if the user is a member of the specified role;
		/// else <code>false</code>.</returns>
		public virtual bool IsUserInRole(Context ctx, string role)
		{
			// Without a request identity, the role check answers false rather than failing.
			bool result = false;

			RequestIdentity requestIdentity = RequestHelper.GetRequestIdentity(ctx, Logger);
			if(requestIdentity == null)
			{
				if (Logger.IsLoggable(Level.FINEST))
				{
					Logger.Log(Level.FINEST, Errors.GetText("no-ServletRequestMessage", XPATH_ROLE_FUNC_NAME));
				}
			}
			else
			{
				result = requestIdentity.IsUserInRole(role);
				
				if (Logger.IsLoggable(Level.FINEST))
				{
					Logger.Log(Level.FINEST, Errors.GetText("is-user-in-role", result ? "true" : "false"));
				}
			}

			return result;
		}
	}
}
