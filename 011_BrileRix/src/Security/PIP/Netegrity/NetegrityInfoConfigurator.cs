using System;
using System.Xml;
using BrileRix.Framework.Lang;
using Support = BrileRix.Framework.Support;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Security.PRP.Util;
using BrileRix.Security.PIP;
using BrileRix.Util.Text;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.System_Mappings;
using System_String = System.String;
using BrileRix.AgentNS;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using Xml_DOM = BrileRix.Xmlaccess.Xml.DOM;
namespace BrileRix.Security.PIP.Netegrity
{
	using Object = System.Object;
	using Xml_Mappings = BrileRix.System_Mappings.Xml_Mappings;
	using Common = BrileRix.Security.PRP.Util.Common;
	public class NetegrityInfoConfigurator:
			ExtensionConfig,
			UserIdentityProvider,
			UserRoleProvider,
			UserProfileProvider,
			UserInfoProvider
		{
		////////////////////////////////////////////////////////////////////////
		//%begin keep JavaDoc old comment
		/**
		 * NetegrityInfoConfigurator Configurator responsible for reading of the
		 * Configuration XML for netegrity related configuration declared by the
		 * user.
		 *
		 * @see ConfigReader, Extension
		 * @see AgentConfig, AgentConfigurationConstants
		 */
		//%end keep JavaDoc old comment
		////////////////////////////////////////////////////////////////////////
		public const System_String MODULE_NAME                    = "com.brilerix.security.pip.netegrity";
		private const System_String CLASS_LOCAL                   = "NetegrityInfoConfigurator";
		 
		////////////////////////////////////////////////////////////////////////
		//%begin keep Constructor JavaDoc c_4
		/**
		 * Instantiates NetegrityInfoConfigurator
		 * @param ni Netegrity identity information provider module.
		 */
		//%end keep Constructor JavaDoc c_4
		public NetegrityInfoConfigurator(NetegrityInfo ni)
		{
		// _AP_Init resets NtyMod to null, so it must run before the assignment.
		_AP_Init();
		NtyMod = ni;
		}

		////////////////////////////////////////////////////////////////////////
		//%begin keep Method JavaDoc om_5
		/**
		 * Called during the beginning of a configuration read by the
		 * Configuration Manger with the intent of notifying the Configurator
		 * that a configuration read is about to take place.  This method is
		 * called <code>prior</code> to the start of the new configurations
		 * processing steps, hence, there will not be any ConfigStep objects
		 * being created.
		 * @param newConf The new Configuration object.  This object will not
		 * have any configuration elements in it because only configuration
		 * steps are considered here, not the actual configuration settings
		 * themselves.  
		 * @see AgentConfig#readAndProcessConfiguration
		 */
		//%end keep Method JavaDoc om_5
		public virtual void StartConfigSteps(AgentConfig newConf)
		{
		}

		////////////////////////////////////////////////////////////////////////
		//%begin keep Method JavaDoc om_6
		/**
		 * Called during the end of a configuration read by the Configuration
		 * Manger with the intent of notifying the Configurator that a
		 * configuration read has been completed to that point.  This method is
		 * called <code>after</code> the configuration steps have been processed
		 * up to this point, and this is where the Configurator would run the
		 * processing steps defined in their own ConfigStep objects.
		 * @param newConf The new Configuration object.  This object will not
		 * have any configuration elements in it because only configuration
		 * steps are considered here, not the actual configuration settings
		 * themselves.  
		 * @see AgentConfig#readAndProcessConfiguration
		 */
		//%end keep Method JavaDoc om_6
		public virtual void EndConfigSteps(AgentConfig newConf)
		{
		}

		////////////////////////////////////////////////////////////////////////
		//%begin keep Method JavaDoc om_8
		/** <p>
		 * Called during a configuration read by the Configuration Manger with
		 * the intent of notifying the Configurator that a configuration read is
		 * about to occur for a specified ConfigStep.  This is the method called
		 * when the Configuration Manager is reading the configuration from the
		 * configuration file and would like the Configurator to read in its
		 * ConfigStep and place the information contained in the XML structure
		 * into the new Configuration object.  It is important to note that the
		 * XML Document Root element that is passed in this method is NOT the
		 * entire Document Root of the Configuration file, but instead it is
		 * just the Document Element node that the ConfigStep is responsible
		 * for being configured from - this element is the element that was
		 * specified when the ConfigStep was created.
		 * </p><p>
		 * This method is typically implemented as a series of <code>if</code>
		 * statements that determine the type of the ConfigStep being processed
		 * and it then calls the specific method that can handle that config
		 * step type.
		 * </p><p>
		 * The Configurator is also responsible for indicating some form of an
		 * exception when an error on reading the configuration file occurs.
		 * This should be done using ErrorMessageElement instances to interact
		 * with the central configuration message logging system.
		 * </p>
		 * @param newConf The new Configuration object, which will have its
		 * fields set by the syntactic element-specific methods while
		 * <code>configReadStep</code> is executing.
		 * @param docRoot The Document Element for the xml fragment that this
		 * method should read into <code>newConf</code>
		 * @param step The ConfigStep that indicates the type of configuration
		 * parameters defined within the <code>docRoot</code> element.
		 * @see AgentConfig#readAndProcessConfiguration
		 */
		//%end keep Method JavaDoc om_8
		public virtual void ConfigReadStep(AgentConfig newConf, XmlNode configDoc, ConfigStep step)
		{
			System_String sucmsg = null;
			// The guard avoids pretty-printing the whole fragment unless FINEST logging is on.
			if (Logger.IsLoggable(Level.FINEST))
			{
				Logger.Log(Level.FINEST, new DocumentPrettyPrinter(configDoc).ToString());
			}
			// Only the module root tag in the AP namespace is parsed. If none is found, nothing is
			// read and the fields keep their current values.
			XmlNode iter = Common.SearchChild(configDoc, NETEGRITY_CONFIG_TAG, BrileRix.Xmlaccess.Xml.Namespace.AP);
			if (iter != null)
			{
				sucmsg = Errors.GetText("got-config");
				Logger.Log(Level.CONFIG, sucmsg);
				// A match that is not an element is ignored.
				if (iter is XmlElement)
				{
					XmlElement ele = (XmlElement) iter;
					sucmsg = Errors.GetText("get-tag","configuration",ele.Name);
					Logger.Log(Level.FINEST, sucmsg);
					ParseConfig(newConf, ele);
				}
			}
		}

		////////////////////////////////////////////////////////////////////////
		//%begin keep Method JavaDoc om_9
		/**
		 * Called once the read operation is complete to indicates that any
		 * referenced processing steps that should be resolved by the agent
		 * itself can now be processed.  This is the method called when the
		 * Configuration Manager is done reading the configuration from the
		 * configurationfile and would like the Configurator to process its own
		 * processing steps that would normally have returned false from the
		 * <code>computeStep</code method of the ConfigStep.
		 * @param newConf The new Configuration object, which will have its
		 * fields set by the syntactic element-specific methods while
		 * <code>configReadStep</code> is executing.
		 * @param step The ConfigStep that indicates the type of configuration
		 * parameters defined within the <code>docRoot</code> element.
		 * @see AgentConfig#readAndProcessConfiguration
		 */
		//%end keep Method JavaDoc om_9
		public virtual void ConfigProcessStep(AgentConfig newConf, ConfigStep step)
		{
		}

		////////////////////////////////////////////////////////////////////////
		//%begin keep Method JavaDoc om_10
		/**
		 * Called after a configuration has been successfully read by the
		 * Configuration Manager and needs to be completed.  This is typically
		 * done because some configuration information cannot be completed until
		 * other configuration issues like logging are completed.
		 * @param newConf The new Configuration object created anew during this
		 * read.
		 * @see AgentConfig#readAndProcessConfiguration
		 */
		//%end keep Method JavaDoc om_10
		public virtual void ConfigurationComplete(AgentConfig newConf)
		{
		Logger.Log(Level.FINEST, Errors.GetText("success-config", new JBoolean(EnableNetegrity), AttributePatterns, UserIdenAttribute, UserRoleAttribute));
		// The module receives this configurator only once the read is complete, so it sees the
		// parsed settings.
		NtyMod.SetCurrentConfigurator(this);
		}

		////////////////////////////////////////////////////////////////////////
		//%begin keep Method JavaDoc om_11
		/**
		 * Called after a configuration read aborts because some error
		 * conditions were encountered during the read.  This function is called
		 * so that the configurator can clean up after itself if needed (though
		 * generally no Configurator should have to do anything in this method).
		 * @param newConf The new Configuration object created anew during this
		 * read.
		 * @see AgentConfig#readAndProcessConfiguration
		 */
		public virtual void ConfigurationAbort(AgentConfig newConf)
		{
		}

		////////////////////////////////////////////////////////////////////////
		//%begin keep Method JavaDoc om_29
		/**
		 * Accesses and returns the version String of the module.
		 * @return Returns the version of the Netegrity information module as a String.
		 */
		//%end keep Method JavaDoc om_29
		public virtual System_String GetVersion()
		//%begin keep MethodBody om_29
		//%end keep MethodBody om_29
		{
		return NtyMod.GetVersion();
		}

		////////////////////////////////////////////////////////////////////////
		//%begin keep Method JavaDoc om_36
		/**
		 * Convenience method to check the attName against the setup of
		 * AttributePatterns.
		 */
		//%end keep Method JavaDoc om_36
		public virtual bool CheckItAgainstPattern(System_String attName)
		//%begin keep MethodBody om_36
		{
		bool found = false;
		// The list holds exact names as strings and wildcard patterns as SimpleStringPattern
		// objects; null entries and other types are ignored. The first hit ends the scan. An empty
		// list returns false, so AttachUserProfile handles the match-all case itself.
		IJIterator it = AttributePatterns.Iterator();
		while (it.HasNext())
			{
			Object o = it.Next();
			if (o != null)
				{
				if (o is SimpleStringPattern)
					{
					SimpleStringPattern pat = (SimpleStringPattern) o;
					if (pat.Matches(attName))
						{
						found = true;
						break;
						}
					}
				else if (o is System_String)
					{
					System_String patternStr = (System_String) o;
					if (patternStr.Equals(attName))
						{
						found = true;
						break;
						}
					}
				}
			}
		return found;
		}
		//%end keep MethodBody om_36

		////////////////////////////////////////////////////////////////////////
		//%begin keep Method JavaDoc om_37
		/**
		* Convenience method to parse the Netegrity Information Module
		* configuration document and set the required properties.
		*/
		//%end keep Method JavaDoc om_37
		private void ParseConfig(AgentConfig newConfig, XmlNode root)
		//%begin keep MethodBody om_37
		{
		int attCount = 0;
		System_String uidenErrMsg = null;
		System_String urolErrMsg = null;
		XmlNode child = root.FirstChild;
		XmlNode resumeAt = null;
		// Walks the children of root and descends one level into a userAttributes element. While
		// that element's children are read, resumeAt holds it; at top level it is null. The loop
		// ends only when both the current node and resumeAt are gone.
		while (child != null || resumeAt != null)
			{
			// The children of the userAttributes element are used up, so parsing continues with
			// the element that follows it. For
			// <userAttributes><attributeSelector/></userAttributes><enable/> the order is
			// userAttributes, attributeSelector, enable.
			if (child == null)
				{
				child = resumeAt.NextSibling;
				resumeAt = null;
				continue;
				}
			if (child.NodeType != XmlNodeType.Element)
				{
				child = child.NextSibling;
				continue;
				}

			// Elements from another namespace are skipped together with their children and never
			// descended into.
			if (!BrileRix.Xmlaccess.Xml.Namespace.AP.Equals(child.NamespaceURI))
				{
				newConfig.ReportError(ErrorList.WARNING, child, null, 
					Errors, "unknown-child", root.Name);
				}
			else
				{
				System_String ctn = child.LocalName;
				try
					{
					if (ctn.Equals(ENABLE_TAG))
						{
						System_String enable = GetTextChildValue(child);
						Logger.Log(Level.FINEST,
							Errors.GetText("get-tag-value", "parseConfig()", ctn, enable));
						JBoolean ebool = new JBoolean(enable);
						EnableNetegrity = ebool.BooleanValue();
						}
					else if (ctn.Equals(USER_IDENTITY_TAG))
						{
						System_String id = null;
						try
							{
							id = GetTextChildValue(child);
							}
						catch (System.Exception e)
							{
							// A missing or empty value only records the message and skips this
							// element. The message is reported after the loop, and only if the
							// module ends up enabled. The continue bypasses the advance at the
							// loop end, so the sibling step is taken here.
							uidenErrMsg = Errors.GetText("empty-uiden-tag", "parseConfig()");
							child = child.NextSibling;
							continue;
							}
						System_String useAsAttribute = Xml_DOM.GetAttr((XmlElement) child,
							null, USE_AS_ATTRIBUTE_SELECTOR_ATTR
							);
						Logger.Log(Level.FINEST,
							Errors.GetText("get-tag-value", "parseConfig()", ctn, id));
						JBoolean isAttributeSelector = new JBoolean(useAsAttribute);

						// The identity must be an exact header name. A value holding the wildcard
						// is rejected with the same message as an empty one, and UserIdenAttribute
						// keeps its earlier value.
						if (id.IndexOf(PatternWildCard) != -1)
							{
							uidenErrMsg = Errors.GetText("empty-uiden-tag", "parseConfig()");
							child = child.NextSibling;
							continue;
							}

						if (isAttributeSelector.BooleanValue())
							{
							attCount++;
							// Stored as a plain string, so CheckItAgainstPattern picks this header
							// only by an exact, case-sensitive name match.
							AttributePatterns.Add(StringSupport.CreateString(id));
							}

						UserIdenAttribute = id;
						}
					else if (ctn.Equals(USER_ROLE_TAG))
						{
						System_String role = null;
						try
							{
							role = GetTextChildValue(child);
							}
						catch (System.Exception e)
							{
							urolErrMsg = Errors.GetText("empty-urole-tag", "parseConfig()");
							child = child.NextSibling;
							continue;
							}
						System_String useAsAttribute = Xml_DOM.GetAttr((XmlElement) child,
							null, USE_AS_ATTRIBUTE_SELECTOR_ATTR
							);
						Logger.Log(Level.FINEST,
							Errors.GetText("get-tag-value", "parseConfig()", ctn, role));
						JBoolean isAttributeSelector = new JBoolean(useAsAttribute);
						// The role value gets no wildcard check. When marked as a selector, it is
						// added as a plain string and matches only a header of exactly that name.
						if (isAttributeSelector.BooleanValue())
							{
							attCount++;
							AttributePatterns.Add(StringSupport.CreateString(role));
							}

						UserRoleAttribute = role;
						}
					else if (ctn.Equals(USER_ATTRIBUTE_TAG))
						{
						Logger.Log(Level.FINEST,
							Errors.GetText("get-tag", "parseConfig()", ctn));
						XmlNode attChild = child;
						if (attChild != null && attChild.FirstChild != null)
							{
							// Remember the userAttributes element and step into its children. The
							// continue skips the advance at the loop end, so the first child is
							// not passed over.
							resumeAt = attChild;
							child = attChild.FirstChild;
							continue;
							}
						else
							{
							child = child.NextSibling;
							continue;
							}
						}
					else if (ctn.Equals(ATTRIBUTE_SELECTOR_TAG))
						{
						// Counted before the value is read, so an element whose text is missing
						// still counts toward the selector total. Its exception is reported by the
						// catch below.
						attCount++;
						System_String pat = GetTextChildValue( child );
						Logger.Log(Level.FINEST,
							Errors.GetText("get-tag-value", "parseConfig()", ctn, pat));

						// Text without the wildcard becomes an exact-name entry; text with it is
						// split into a SimpleStringPattern.
						if (pat.IndexOf(PatternWildCard) == -1)
							{
							AttributePatterns.Add(pat);
							}
						else
							{
							AttributePatterns.Add(new SimpleStringPattern(this, pat));
							}
						}
					else if (ctn.Equals(NETEGRITY_CONFIG_TAG))
						{
						// A nested module root tag is only logged; its children are not read.
						Logger.Log(Level.FINEST,
							Errors.GetText("get-tag", "parseConfig()", ctn));
						}
					else
						{
						// Unknown elements in the module namespace are errors, while elements from
						// other namespaces only draw a warning.
						newConfig.ReportError(ErrorList.ERROR, child, null,
							Errors, "unknown-tag", ctn);
						Logger.Log(Level.FINEST, Errors.GetText("unknown-tag", ctn));
						}
					}
				catch (System.Exception e)
					{
					// A failure in one element is reported against that element, and parsing goes
					// on with its next sibling.
					newConfig.ReportError(ErrorList.ERROR, child, null,
						Errors, "error-exception", "parseConfig()", ctn, e.Message);
					}			
				}

			child = child.NextSibling;
			}

		// Checked after the loop, so an enable element anywhere among the children decides whether
		// these errors are raised. A disabled module accepts a missing identity, role and
		// selectors without error.
		if (EnableNetegrity)
			{
			if (uidenErrMsg != null)
				newConfig.ReportError(AgentConfig_Constants.ERROR, root, null, uidenErrMsg);
			if (urolErrMsg != null)
				newConfig.ReportError(AgentConfig_Constants.ERROR, root, null, urolErrMsg);
			// An enabled module needs at least one attributeSelector element, or an identity or
			// role marked useAsAttributeSelector. An empty pattern list makes AttachUserProfile
			// copy every request header.
			if (attCount == 0)
				newConfig.ReportError(ErrorList.ERROR, root, null,
					Errors, "no-attSelector", "parseConfig()");
			}
		}
		//%end keep MethodBody om_37

		////////////////////////////////////////////////////////////////////////
		//%begin keep Method JavaDoc Om_38
		/**
		 * Convenience method to return the text contained within
		 * the node which has no html element children.
		 * The value returned must be valid and not null or empty string.
		 * @param n XmlNode to be used to get the value.
		 * @return value for n
		 * @exception throws Exception is no text node is immediate child
		 * of <code>n</code> or <code>n</code> is null, also
		 * if 0 length text node is found.
		 */
		//%end keep Method JavaDoc Om_38
		private static System_String GetTextChildValue(XmlNode n)
		{
		// Reuses n as the cursor; a null n throws on the first access. Only the first XmlText
		// child counts. Other node kinds, such as comments, whitespace nodes and CDATA sections,
		// are passed over, and the text is returned without trimming.
		for (n = n.FirstChild; n != null; n = n.NextSibling) 
			{
			if (n is XmlText) 
				{
				System_String s = n.Value;
				// An empty first text node throws rather than falling through to a later one.
				if (s == null || "".Equals(s))
					throw new System.Exception("Empty Text Node");
				return s;
				}
			}
		throw new System.Exception("Missing Text Node");
		}

		////////////////////////////////////////////////////////////////////////
		//%begin keep Method JavaDoc om_29
		/**
		 * Get Name of NIP Object.
		 * @return Returns the name of the Netegrity Information Provider module
		 * as a String.
		 */
		//%end keep Method JavaDoc om_29
		public virtual System_String GetName()
		//%begin keep MethodBody om_29
		//%end keep MethodBody om_29
		{
		return NtyMod.GetName();
		}

		////////////////////////////////////////////////////////////////////////
		//%begin keep Method JavaDoc om_36
		/**
		 * Returns true if the Netegirty configuration is enabled.
		 * @return true if enabled, otherwise false.
		 */
		//%end keep Method JavaDoc om_36
		public virtual bool IsIdentityProviderEnabled()
		//%begin keep MethodBody om_36
		{
		return EnableNetegrity;
		}
		//%end keep MethodBody om_36

		////////////////////////////////////////////////////////////////////////
		//%begin keep Method JavaDoc om_37
		/**
		 * Returns true if the Netegirty configuration is enabled.
		 * @return true if enabled, otherwise false.
		 */
		//%end keep Method JavaDoc om_37
		public virtual bool IsRoleProviderEnabled()
		//%begin keep MethodBody om_37
		{
		return EnableNetegrity;
		}
		//%end keep MethodBody om_37

		////////////////////////////////////////////////////////////////////////
		//%begin keep Method JavaDoc om_38
		/**
		 * Returns true if the Netegirty configuration is enabled.
		 * @return true if enabled, otherwise false.
		 */
		//%end keep Method JavaDoc om_38
		public virtual bool IsProfileProviderEnabled()
		//%begin keep MethodBody om_38
		{
		return EnableNetegrity;
		}
		//%end keep MethodBody om_38

		////////////////////////////////////////////////////////////////////////
		//%begin keep Method JavaDoc om_39
		/**
		 * Attaches the user identity to <code>parent</code>.
		 * @param ctx Context which provides the request message
		 * @param parent node to attach the user identity as a child.
		 */
		//%end keep Method JavaDoc om_39
		public virtual void AttachUserIdentity(Context ctx, XmlElement parent)
		//%begin keep MethodBody om_39
		{
		System_String uidenValue = null;
		System_String uidenAttr = null;
		if (EnableNetegrity)
			{
			Logger.Log(Level.FINER,
			           Errors.GetText("is-module-enabled", "enabled"));
			RequestMessage rm = ctx.GetRequestMessage();
			if (rm == null)
				{
				Logger.Log(Level.FINEST, Errors.GetText("no-request-message", "attachUserIndentity"));
				}
			else
				{
				// With no identity header configured, "sm_user" is tried first and "SM-USER"
				// second.
				if (UserIdenAttribute == null)
					{
					uidenAttr = "sm_user";
					uidenValue = rm.GetMessageHeader(uidenAttr);
					if (uidenValue == null)
						{
						uidenAttr = "SM-USER";
						uidenValue = rm.GetMessageHeader(uidenAttr);
						}
					// A missing header yields an empty text node rather than no node.
					if (uidenValue == null)
						uidenValue = "";
					Logger.Log(Level.FINEST, Errors.GetText("no-user-iden", uidenAttr));
					}
				else
					{
					uidenAttr = UserIdenAttribute;
					uidenValue = rm.GetMessageHeader(uidenAttr);
					if (uidenValue == null)
						uidenValue = "";
					}
				Logger.Log(Level.FINEST, Errors.GetText("user-iden-value", uidenAttr, uidenValue));
				}
			}
		else
			{
			Logger.Log(Level.FINER,
				Errors.GetText("is-module-enabled", "disabled"));
			}
		// The text node is appended in every case. When the module is disabled or there is no
		// request message, uidenValue is still null here.
		XmlDocument doc = parent.OwnerDocument;
		XmlText tt = doc.CreateTextNode(uidenValue);
		Xml_Mappings.XmlNode.appendChild(parent, tt);
		}
		//%end keep MethodBody om_39

		////////////////////////////////////////////////////////////////////////
		//%begin keep Method JavaDoc om_40
		/**
		 * Attaches the user profile attributes to <code>parent</code>.
		 * @param ctx Context which provides the request message
		 * @param parent node to attach the user profile attributes as children's.
		 */
		//%end keep Method JavaDoc om_40
		public virtual void AttachUserProfile(Context ctx, XmlElement parent)
		//%begin keep MethodBody om_40
		{
		if (EnableNetegrity)
			{
			Logger.Log(Level.FINER,
			           Errors.GetText("is-module-enabled", "enabled"));
			XmlDocument doc = parent.OwnerDocument;
			XmlElement profileElement = Xml_DOM.CreateElement(doc,
				BrileRix.Xmlaccess.Xml.Namespace.AP, BrileRix.Xmlaccess.Xml.Namespace.AP_PREFIX,
				DOCUMENT_ROOT_NAME_TAG
				);
			// The wrapper element is appended before the request message is checked. Without a
			// request message, parent therefore gets an empty netegrityInformation element.
			Xml_Mappings.XmlNode.appendChild(parent, profileElement);
			RequestMessage rm = ctx.GetRequestMessage();
			if (rm == null)
				{
				Logger.Log(Level.FINEST, Errors.GetText("no-request-message", "attachUserProfile"));
				}
			else
				{
				MessageHeaderIterator mheaders = rm.GetMessageHeaders();
				bool attrPattMatchAll = false;
				// An empty pattern list copies every header.
				if (AttributePatterns.IsEmpty())
					{
					attrPattMatchAll = true;
					}
				Logger.Log(Level.FINEST, Errors.GetText("start-proc-headers", new JBoolean(!attrPattMatchAll)));
				while (mheaders.Next())
					{
					bool matches = attrPattMatchAll;
					System_String attName = mheaders.Name();
					System_String attValue = mheaders.Value();
	
					if (!matches)
						{
						Logger.Log(Level.FINEST, Errors.GetText("ck-att-name", attName));
						matches = CheckItAgainstPattern(attName);
						}
	
					if (matches)
						{
						XmlText tt = doc.CreateTextNode(attValue);
						// Each matching header becomes a child element named after the header and
						// holding its value.
						XmlElement tmpElement = Xml_DOM.CreateElement(doc,
							BrileRix.Xmlaccess.Xml.Namespace.AP, BrileRix.Xmlaccess.Xml.Namespace.AP_PREFIX,
							attName);
						Xml_Mappings.XmlNode.appendChild(tmpElement, tt);
						Xml_Mappings.XmlNode.appendChild(profileElement, tmpElement);
						Logger.Log(Level.FINEST, Errors.GetText("add-skip-hd", "Adding", attName, attValue));
						}
					else
						{
						Logger.Log(Level.FINEST, Errors.GetText("add-skip-hd", "Skipping", attName, attValue));
						}
					}
				}

			}
		else
			{
			Logger.Log(Level.FINER,
				Errors.GetText("is-module-enabled", "disabled"));
			}
		}
		//%end keep MethodBody om_40

		////////////////////////////////////////////////////////////////////////
		//%begin keep Method JavaDoc om_41
		/**
		 * Checks wheather user is in role.
		 * @param ctx Context which provides the request message
		 * @param role role to be matched against what the provider has.
		 */
		//%end keep Method JavaDoc om_41
		public virtual bool IsUserInRole(Context ctx, System_String role)
		//%begin keep MethodBody om_41
		{
		bool userInRole = false;
		if (EnableNetegrity)
			{
			Logger.Log(Level.FINER,
				Errors.GetText("is-module-enabled", "enabled"));
			RequestMessage rm = ctx.GetRequestMessage();
			if (rm == null)
				{
				Logger.Log(Level.FINEST, Errors.GetText("no-HttpServletRequest", "isUserInRole"));
				}
			else 
				{
				// With no role header configured, the answer is false.
				if (UserRoleAttribute == null)
					{
					Logger.Log(Level.FINEST, Errors.GetText("no-user-role"));
					}
				else
					{
					// A missing header gives null, which IsUserRoleMatch treats as no match.
					System_String userRoles = rm.GetMessageHeader(UserRoleAttribute);
					userInRole = IsUserRoleMatch(userRoles, role);
					}
				Logger.Log(Level.FINEST, Errors.GetText("is-user-in-role",
					(userInRole?"true":"false")));
				}
			}
		else
			{
			Logger.Log(Level.FINER,
				Errors.GetText("is-module-enabled", "disabled"));
			}
		return userInRole;
		}
		//%end keep MethodBody om_41


		////////////////////////////////////////////////////////////////////////
		//%begin keep Method JavaDoc om_42
		/**
		 * returns false if userroles is null.
		 */
		//%end keep Method JavaDoc om_42
		public virtual bool IsUserRoleMatch(System_String userRoles, System_String role)
		//%begin keep MethodBody om_42
		{
		bool matches = false;
		if (userRoles != null)
			{
			// The header carries roles separated by '^', and each role is compared exactly and
			// case-sensitively. For example, "admin^user" matches "user" but not "User".
			System_String delim = "^";
			JStringTokenizer st = new JStringTokenizer(userRoles, delim
				);
			while (st.HasMoreTokens())
				{
				System_String userRole = st.NextToken();
				if (userRole.Equals(role))
					{
					matches = true;
					break;
					}
				}
			}
		return matches;
		}
		//%end keep MethodBody om_42

		////////////////////////////////////////////////////////////////////////
		//%begin keep Method JavaDoc Om_43
		/**
		 * Return the name defined to use for User identity from the header.
		 */
		//%end keep Method JavaDoc Om_43
		public virtual System_String GetUserIdenAttribute()
		//%begin keep MethodBody om_43
		{
		return UserIdenAttribute;
		}
		//%end keep MethodBody om_43

		////////////////////////////////////////////////////////////////////////
		//%begin keep Method JavaDoc Om_44
		/**
		 * Return the name defined to use for User role from the header.
		 */
		//%end keep Method JavaDoc Om_44
		public virtual System_String GetUserRoleAttribute()
		//%begin keep MethodBody om_44
		{
		return UserRoleAttribute;
		}
		//%end keep MethodBody om_44


		////////////////////////////////////////////////////////////////////////
		//%begin keep Method JavaDoc Om_45
		/**
		 * Return a JArrayList of pattern enables Netegrity Module to use some or
		 * all of the incoming message headers as user attributes.
		 */
		//%end keep Method JavaDoc Om_45
		public virtual JArrayList GetAttributePatterns()
		//%begin keep MethodBody om_45
		{
		return AttributePatterns;
		}
		//%end keep MethodBody om_45

		//%begin keep Complete.JavaDoc.Sentence Field
		////////////////////////////////////////////////////////////////////////
		/**
		 * Netegrity information module this configurator belongs to.
		 */
		//%end keep Complete.JavaDoc.Sentence Field
		private NetegrityInfo    NtyMod;
		
		//%begin keep Complete.JavaDoc.Sentence Field
		////////////////////////////////////////////////////////////////////////
		/** Root node to look for configuration */
		//%end keep Complete.JavaDoc.Sentence Field
		private const System_String DOCUMENT_ROOT_NAME_TAG      = "netegrityInformation";

		//%begin keep Complete.JavaDoc.Sentence Field
		////////////////////////////////////////////////////////////////////////
		/** Indicates whether the Netegirty module is enabled. */
		//%end keep Complete.JavaDoc.Sentence Field
		private bool            EnableNetegrity;

		//%begin keep Complete.JavaDoc.Sentence Field
		////////////////////////////////////////////////////////////////////////
		/** Agent config root tag for this module */
		//%end keep Complete.JavaDoc.Sentence Field
		private const System_String NETEGRITY_CONFIG_TAG        = "netegrityInfoModuleConfiguration";
	
		//%begin keep Complete.JavaDoc.Sentence Field
		////////////////////////////////////////////////////////////////////////
		/**
		 * Attribute for defining the Netegirty module Enabled/Disabled state.
		 */
		//%end keep Complete.JavaDoc.Sentence Field
		private const System_String ENABLE_TAG                  = "enable";
		
		//%begin keep Complete.JavaDoc.Sentence Field
		////////////////////////////////////////////////////////////////////////
		/**
		 * Tag for defining a pattern of header names used as user attributes.
		 */
		//%end keep Complete.JavaDoc.Sentence Field
		private const System_String ATTRIBUTE_SELECTOR_TAG      = "attributeSelector";
		
		//%begin keep Complete.JavaDoc.Sentence Field
		////////////////////////////////////////////////////////////////////////
		/** Attribute for the profile in the configuration */
		//%end keep Complete.JavaDoc.Sentence Field
		private const System_String USER_ATTRIBUTE_TAG          = "userAttributes";

		//%begin keep Complete.JavaDoc.Sentence Field
		////////////////////////////////////////////////////////////////////////
		/** Attribute for the user identity in the configuration */
		//%end keep Complete.JavaDoc.Sentence Field
		private const System_String USER_IDENTITY_TAG           = "userIdentityAttribute";

		//%begin keep Complete.JavaDoc.Sentence Field
		////////////////////////////////////////////////////////////////////////
		/** Attribute for the user role in the configuration */
		//%end keep Complete.JavaDoc.Sentence Field
		private const System_String USER_ROLE_TAG               = "userRoleAttribute";

		//%begin keep Complete.JavaDoc.Sentence Field
		////////////////////////////////////////////////////////////////////////
		/** Attribute for whether the user identity is attribute selector */
		//%end keep Complete.JavaDoc.Sentence Field
		private const System_String USE_AS_ATTRIBUTE_SELECTOR_ATTR
		                                                        = "useAsAttributeSelector";
		
		//%begin keep Complete.JavaDoc.Sentence Field
		////////////////////////////////////////////////////////////////////////
		/** This particular class name */
		//%end keep Complete.JavaDoc.Sentence Field
		private static readonly System_String CLASS_NAME         = Support.ToString(MODULE_NAME) + "." + Support.ToString(CLASS_LOCAL);

		//%begin keep Complete.JavaDoc.Sentence Field
		////////////////////////////////////////////////////////////////////////
		/**
		 * Instance of the logger as defined by the Logger system.  It contains
		 * the error messages for this class within the Errors TextManager -
		 * These error messages allow this Configurator to indicate logging and
		 * support notifications to the user and system administrator.
		 */
		//%end keep Complete.JavaDoc.Sentence Field
		private static Logger    Logger                          =
		                         Logger.GetLogger(CLASS_NAME);

		//%begin keep Complete.JavaDoc.Sentence Field
		////////////////////////////////////////////////////////////////////////
		/**
		 * Instance reference to the message file that we are using in this
		 * class.  This file is loaded and created first when this class is
		 * loaded by the runtime.
		 */
		//%end keep Complete.JavaDoc.Sentence Field
		private static TextManager  Errors = BrileRix.Security.PIP.Netegrity.Package.Errors;


		//%begin keep Complete.JavaDoc.Sentence Field
		////////////////////////////////////////////////////////////////////////
		/** A configuration variable private to this instance to persist the
		* name defined to be used for User identity from the header Attribute.
		*/
		//%end keep Complete.JavaDoc.Sentence Field
		private System_String UserIdenAttribute;


		//%begin keep Complete.JavaDoc.Sentence Field
		////////////////////////////////////////////////////////////////////////
		/** A configuration variable private to this instance to persist the
		* name defined to be used for User role from the header Attribute.
		*/
		//%end keep Complete.JavaDoc.Sentence Field
		private System_String UserRoleAttribute;

		
		//%begin keep Complete.JavaDoc.Sentence Field
		////////////////////////////////////////////////////////////////////////
		/** A configuration variable private to this instance to persist a list
		* of attribute patterns.
		*/
		//%end keep Complete.JavaDoc.Sentence Field
		private JArrayList      AttributePatterns;
		
		//%begin keep Complete.JavaDoc.Sentence Field
		////////////////////////////////////////////////////////////////////////
		/** A configuration variable private to this instance to persist a
		*  PatternWildCard.
		*/
		//%end keep Complete.JavaDoc.Sentence Field
		internal System_String PatternWildCard;

		//%begin keep Complete.JavaDoc.Sentence Field
		////////////////////////////////////////////////////////////////////////
		/** A Class private to this instance to do simple String matching.
		*/
		//%end keep Complete.JavaDoc.Sentence Field
		internal class SimpleStringPattern
		{
			////////////////////////////////////////////////////////////////////////
			//%begin keep Constructor JavaDoc c_4 public-constructor
			/**
			 * SimpleStringPattern Constructor.
			 * @param pattern Pattern to base the SimpleStringPattern objet on.
			 * Pattern can can be the whole System_String to be considered or softened by the
			 * p atternWildCard on either side.  Id the PatternWildCard is placed within the string,
			 * while being softend by the PatternWildCard on either side, it is a match made.
			 */
			//%end keep Constructor JavaDoc c_4
			internal SimpleStringPattern( NetegrityInfoConfigurator _AP_this, System_String pat )
				{
				// _AP_this must be set before Add, which reads PatternWildCard through it.
				// _AP_Init must also run first, so that Contains exists when Add fills it.
				this._AP_this = _AP_this;
				_AP_Init();
				Add( pat );
				}

			////////////////////////////////////////////////////////////////////////
			//%begin keep Method JavaDoc om_36
			/**
			* splits the pattern provided at the PatternWildCard into the starting,
			* ending and contained parts of the SimpleStringPattern objet.
			*/
			//%end keep Method JavaDoc om_36
			private void Add(System_String pattern)
				//%begin keep MethodBody om_36
				{
				// last stays 1, the position of the first part; count is the number of parts
				// between wildcards.
				int last = 1;
				int count = 0;
				// Splits the pattern at each wildcard. For example, "ab*cd*ef" gives three parts:
				// Starts "ab", Contains ["cd"] and Ends "ef".
				JStringTokenizer st = new JStringTokenizer( pattern, _AP_this.PatternWildCard );
				count = st.CountTokens();
				int i = 0;
				System_String msg = "pattern = " + Support.ToString(pattern)
					+ " last = " + count;
				Logger.Log( Level.FINEST, msg );

				while(st.HasMoreTokens())
					{
					i++;
					System_String cur = st.NextToken();
					msg = "Token = " + Support.ToString(cur) + " i = " + i;
					Logger.Log( Level.FINEST, msg );

					// When the pattern yields a single part, its place depends on where the
					// wildcard sits. A pattern that begins and ends with the wildcard puts the
					// part in Contains. One that only begins with it sets Ends. Otherwise the part
					// becomes Starts.
					if (last == count)
						{
						int index =
							pattern.IndexOf( _AP_this.PatternWildCard );
						if (index == 0 && pattern.EndsWith(_AP_this.PatternWildCard))
							Contains.Add(cur);
						else if (index == 0)
							Ends = cur;
						else
							Starts = cur;
						break;
						}
					// The first part is the fixed prefix only when the pattern does not begin with
					// the wildcard; otherwise it falls through to Contains.
					if (i == last && !pattern.StartsWith(_AP_this.PatternWildCard))
						{
						Starts = cur;
						continue;
						}
					// Likewise, the last part is the fixed suffix only when the pattern does not
					// end with the wildcard. The break ends the split here.
					if (i == count && !pattern.EndsWith(_AP_this.PatternWildCard))
						{
						Ends = cur;
						break;
						}
					// Middle parts, and outer parts that sit next to a wildcard, must appear
					// somewhere in the name, in this order.
					Contains.Add(cur);
					}
				}
			//%end keep MethodBody om_36

			////////////////////////////////////////////////////////////////////////
			//%begin keep Method JavaDoc om_39 public-method matches()
			/**
			* matches SimpleStringPattern objet on the basis of the pattern provided.
			*/
			//%end keep Method JavaDoc om_39
			public virtual bool Matches( System_String inStr )
				//%begin keep MethodBody om_39
				{
				bool matches = false;
				bool startsWith = false;
				bool endsWith = false;
				bool containsAll = false;
				// An empty Starts or Ends leaves that side open. Ends is tested only once Starts
				// has passed.
				if ("".Equals(Starts))
					startsWith = true;
				else
					startsWith = inStr.StartsWith(Starts);
				if (startsWith)
					{
					if ("".Equals(Ends))
						endsWith = true;
					else
						endsWith = inStr.EndsWith(Ends);
					}
				if (startsWith && endsWith)
					{
					if (Contains.IsEmpty())
						containsAll = true;
					else
						{
						int lastIndex = 0;
						int index = 0;
						containsAll = true;

						IJIterator it = Contains.Iterator();
						while (it.HasNext())
							{
							System_String cur = (System_String)it.Next();
							// Each contained part is searched from the position where the previous
							// one was found, so the parts must occur in pattern order. With
							// "ab*cd*ef", "abcdxef" matches and "abxef" does not.
							index = inStr.IndexOf(cur, lastIndex);
							if (index != -1)
								lastIndex = index;
							else
								{
								containsAll = false;
								break;
								}
							}
						}
					}
				matches = startsWith && endsWith != false && containsAll;
				return matches;
				}
				//%end keep MethodBody om_39

			////////////////////////////////////////////////////////////////////////
			//%begin keep Method JavaDoc om_40 public-method Object.toString()
			/**
	 		 * Return a string representation of the current Object, listing its
			 * starting, ending and contained parts.
			 *
	 		 * @return System_String containing text version of the Object instance's value
			 */
			//%end keep Method JavaDoc om_40
			public override System_String ToString()
				//%begin keep MethodBody om_40
				{
				System_String ret = "[starts="+Support.ToString(Starts)+",ends="+Support.ToString(Ends)+",contains="+Support.ToString(Contains.ToString())+"]";
				return ret;
				}
				//%end keep MethodBody om_40

			//%begin keep Complete.JavaDoc.Sentence Field
			////////////////////////////////////////////////////////////////////////
			/** System_String that we want to begin with (no wildcard if "") */
			//%end keep Complete.JavaDoc.Sentence Field
			private System_String Starts;

			//%begin keep Complete.JavaDoc.Sentence Field
			////////////////////////////////////////////////////////////////////////
			/** System_String that we want to end with (no wildcard if "") */
			//%end keep Complete.JavaDoc.Sentence Field
			private System_String Ends;

			//%begin keep Complete.JavaDoc.Sentence Field
			////////////////////////////////////////////////////////////////////////
			/** Sub-Strings that we wish to contain */
			//%end keep Complete.JavaDoc.Sentence Field
			private JArrayList Contains;


			private NetegrityInfoConfigurator _AP_this;

			private void _AP_Init()
			{
				Starts = "";
				Ends = "";
				Contains = new JArrayList();
			}
		}
		private void _AP_Init()
		{
			NtyMod = null;
			EnableNetegrity = false;
			UserIdenAttribute = null;
			UserRoleAttribute = null;
			AttributePatterns = new JArrayList();
			// This is the default wildcard. It is internal and is read by both ParseConfig and the
			// nested SimpleStringPattern.
			PatternWildCard = "*";
		}
		}
	}
