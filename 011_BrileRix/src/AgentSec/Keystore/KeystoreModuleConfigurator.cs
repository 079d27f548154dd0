/*
 * Builds and serves the named keystores that an agent configuration declares. StartConfigSteps
 * creates an empty map. ConfigReadStep creates one keystore per keystore element, keyed by QName,
 * and registers optional key passwords or aliases. ConfigProcessStep then validates each keystore,
 * and problems are reported through the configuration's digester. ConfigurationComplete hands this
 * configurator to the owning module. FindObject resolves keystore references by QName, and
 * DispatchMessage answers keystoreQuery SOAP messages. The map stays null until StartConfigSteps
 * runs, so that call has to come before any of the others that use it.
 */
using BrileRix.AgentNS;
using BrileRix.DOM;
using BrileRix.Logging;
using BrileRix.Security.Util;
using BrileRix.Util.Security;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Framework.Util;
using System;
using System.Text;
using System.Xml;
namespace BrileRix.AgentSec.Keystore
{
	
	/// <summary>
	/// Serves both as the keystore module's configuration extension and as the dereferencer that
	/// turns keystore QNames into keystores. Each StartConfigSteps replaces the map, so an instance
	/// only holds the keystores of its latest run.
	/// </summary>
	public class KeystoreModuleConfigurator : ExtensionConfig, Dereferencer
	{
		private const string CLASS_LOCAL = "KeystoreModuleConfigurator";
		private static readonly string CLASS_NAME = ("com.brilerix.agent.keystore" + "." + CLASS_LOCAL);
		private const string KEYSTORES_TAG = ("keystores");
		private const string KEYSTORE_TAG = ("keystore");
		private const string KEY_ACCESS_MAP_TAG = ("keyAccessMap");
		private const string KEY_ACCESS_TAG = ("keyAccess");
		private const string NAME_ATTR = ("name");
		private const string PWD_ATTR = ("password");
		private const string KEY_ALIAS_MAP_TAG = ("keyAliasMap");
		private const string KEY_ALIAS_DEF_TAG = ("keyAliasDef");
		private const string KEY_IDENTIFIER_ATTR = ("keyIdentifier");
		/// <summary>
		/// Selects keystores elements at any depth below the node given to ConfigReadStep.
		/// </summary>
		private static readonly string KEYSTORES_XPATH = (".//" + "ap" + ":" + KEYSTORES_TAG);
		private static BrileRix.Logging.Logger Logger = BrileRix.Logging.Logger.GetLogger(CLASS_NAME);
		private static BrileRix.Util.Text.TextManager Errors = BrileRix.AgentSec.Keystore.Package.Errors;
		private KeystoreModule KsModule;
		/// <summary>
		/// Keystores keyed by QName. The map is null until StartConfigSteps, is filled by
		/// ConfigReadStep, and FindObject can also add the default keystore to it on demand.
		/// </summary>
		private BrileRix.Framework.Util.IJMap Keystores;
		/// <summary>
		/// Holds the configuration namespace that was current when the most recent keystore was
		/// created successfully. Each new keystore overwrites it, so the last one wins.
		/// </summary>
		private String CurrentConfigNS;
		/// <summary>
		/// Clears all fields and then keeps the owning module, so the keystore map stays null here.
		/// </summary>
		internal KeystoreModuleConfigurator(KeystoreModule ks)
		{
			_AP_Init();
{
					this.KsModule = ks;
				}
		}
		public virtual void StartConfigSteps(BrileRix.AgentNS.AgentConfig newConf)
		{
			Logger.Log(BrileRix.Logging.Level.FINE, BrileRix.AgentSec.Keystore.KeystoreModuleConfigurator.Errors.GetText("configuring-keystore-module", ("startConfigSteps")));
			// A fresh map for each run, so keystores from an earlier configuration never carry
			// over and the duplicate check starts empty.
			this.Keystores = new BrileRix.Framework.Util.JHashMap();
		}
		public virtual void EndConfigSteps(BrileRix.AgentNS.AgentConfig newConf)
		{
			Logger.Log(BrileRix.Logging.Level.FINE, BrileRix.AgentSec.Keystore.KeystoreModuleConfigurator.Errors.GetText("configuring-keystore-module", ("endConfigSteps")));
		}
		/// <summary>
		/// For each keystores section, every keystore element in the AMF namespace has its name
		/// checked, turned into a definition QName and checked for duplicates, and is then built
		/// and stored. Each error is reported on the digester and the loop goes on, so one bad
		/// keystore does not block the rest.
		/// </summary>
		public virtual void ConfigReadStep(BrileRix.AgentNS.AgentConfig newConf, System.Xml.XmlNode configDoc, BrileRix.AgentNS.ConfigStep step)
		{
			Logger.Log(BrileRix.Logging.Level.FINE, BrileRix.AgentSec.Keystore.KeystoreModuleConfigurator.Errors.GetText("configuring-keystore-module", ("configReadStep")));
			// keystoreSectionCount numbers the sections, while keystoreCount numbers keystores
			// across all sections. Example: the first keystore of the second section, after two in
			// the first, is logged as element 1st of section 2nd, but its name errors call it the
			// 3rd keystore.
			int keystoreSectionCount = 0;
			int keystoreCount = 0;
			String errText = null;
			// One encryptor is shared by every keystore creation and every key-access password
			// handler in this step.
			BrileRix.Util.Security.Encryptor simpleEncryptor = BrileRix.Util.Security.EncryptorFactory.GetDefaultEncryptor();
			BrileRix.DOM.NodeIterator ni = newConf.GetNodeIterator(configDoc, KeystoreModuleConfigurator.KEYSTORES_XPATH);
			if (ni != null)
			{
				System.Xml.XmlNode node;
				while ((node = ni.NextNode()) != null)
				{
					if ((node is System.Xml.XmlElement))
					{
						System.Xml.XmlElement keystoresElem = (System.Xml.XmlElement) node;
						keystoreSectionCount++;
						errText = BrileRix.AgentSec.Keystore.KeystoreModuleConfigurator.Errors.GetText("configuring-nth-keystores-section", KeystoreModuleConfigurator.Nth(keystoreSectionCount));
						Logger.Log(BrileRix.Logging.Level.FINEST, errText);
						// GetElementsByTagName searches all descendants, so keystore elements
						// nested deeper inside a section are picked up too.
						System.Xml.XmlNodeList keystoreList = keystoresElem.GetElementsByTagName(KEYSTORE_TAG, "http://namespace.brilerix.com/amf");
						for (int index = 0; index < keystoreList.Count; index++)
						{
							System.Xml.XmlElement keystoreElem = (System.Xml.XmlElement) keystoreList.Item(index);
							keystoreCount++;
							errText = BrileRix.AgentSec.Keystore.KeystoreModuleConfigurator.Errors.GetText("configuring-nth-keystore-element", KeystoreModuleConfigurator.Nth(index + 1), KeystoreModuleConfigurator.Nth(keystoreSectionCount));
							Logger.Log(BrileRix.Logging.Level.FINEST, errText);
							System.String str = BrileRix.Xmlaccess.Xml.DOM.GetAttr(keystoreElem, null, NAME_ATTR);
							// A missing attribute and an empty one are both treated as having no
							// name, and no keystore is created.
							if (str == null || "".Equals(str))
							{
								errText = BrileRix.AgentSec.Keystore.KeystoreModuleConfigurator.Errors.GetText("keystore-needs-name", KeystoreModuleConfigurator.Nth(keystoreCount));
								((BrileRix.Xmlaccess.Digester.Digester) newConf).ReportError(BrileRix.AgentNS.AgentConfig_Constants.ERROR, keystoreElem, null, errText, null);
							}
							else
							{
								// The duplicate check and the map key both use this QName, so two
								// keystores clash only when their built QNames are equal, not
								// merely their bare names.
								BrileRix.Xmlaccess.Xml.QName keyname = newConf.BuildDefinitionQName(str);
								if (this.Keystores.ContainsKey(keyname))
								{
									errText = BrileRix.AgentSec.Keystore.KeystoreModuleConfigurator.Errors.GetText("dup-keystore-name", KeystoreModuleConfigurator.Nth(keystoreCount), (BrileRix.Xmlaccess.Xml.QName) keyname);
									((BrileRix.Xmlaccess.Digester.Digester) newConf).ReportError(BrileRix.AgentNS.AgentConfig_Constants.ERROR, keystoreElem, null, errText, null);
								}
								else
								{
									BrileRix.Security.Util.Keystore ks = null;
									try
									{
										// The order matters here. CurrentConfigNS changes only
										// after creation succeeds, and the keystore is stored
										// before its key map is read. If OptionalKeyAccessMap
										// throws, the keystore stays in the map and the error is
										// still reported.
										ks = KeystoreBase.NewInstance(keyname, keystoreElem, simpleEncryptor);
										this.CurrentConfigNS = newConf.GetCurrentNS();
										this.Keystores.Put(keyname, ks);
										this.OptionalKeyAccessMap(newConf, keystoreElem, ks, simpleEncryptor);
									}
									catch (System.Exception e)
									{
										// Picks the most specific message and node. A
										// KeystoreConfigException supplies both. Otherwise the
										// keystore's own configuration node is used if creation
										// got that far. The fallback text names that node, or the
										// raw name attribute when no node is known.
										errText = null;
										System.Xml.XmlNode errNode = null;
										if ((e is BrileRix.Util.KeystoreConfigException))
										{
											BrileRix.Util.KeystoreConfigException kce = (BrileRix.Util.KeystoreConfigException) e;
											errText = kce.Message;
											errNode = kce.GetBadNode();
										}
										if (errNode == null && ks != null)
										{
											errNode = ks.GetConfigurationNode();
										}
										if (errText == null)
										{
											if (errNode != null)
											{
													errText = BrileRix.AgentSec.Keystore.KeystoreModuleConfigurator.Errors.GetText("bad-keystore", errNode.Name);
											}
											else
											{
													errText = BrileRix.AgentSec.Keystore.KeystoreModuleConfigurator.Errors.GetText("bad-keystore-nonode", str);
											}
										}
										System.Object[] tempObj = null;
										((BrileRix.Xmlaccess.Digester.Digester) newConf).ReportError(BrileRix.AgentNS.AgentConfig_Constants.ERROR, errNode, null, errText, tempObj);
									}
								}
							}
						}
					}
				}
			}
			// Having no keystores is not an error; it is only logged at the finest level.
			if (keystoreCount == 0)
			{
				Logger.Log(BrileRix.Logging.Level.FINEST, BrileRix.AgentSec.Keystore.KeystoreModuleConfigurator.Errors.GetText("no-keystore"));
			}
		}

		/// <summary>
		/// Registers per-key settings. If a keyAccessMap exists, each keyAccess in the first one
		/// supplies a name and a password. Only when there is no keyAccessMap is the first
		/// keyAliasMap used instead, where each keyAliasDef supplies a name and a keyIdentifier.
		/// Both searches cover all descendants of the keystore element, and a map with no entries
		/// returns without registering anything.
		/// </summary>
		private void OptionalKeyAccessMap(BrileRix.AgentNS.AgentConfig newConf, XmlElement ksElem, BrileRix.Security.Util.Keystore ks, BrileRix.Util.Security.Encryptor simpleEncryptor)
		{
			string errText = null;

			// ConfigureKeyAccessMap
			XmlNodeList keyAccessMapList = ksElem.GetElementsByTagName(KEY_ACCESS_MAP_TAG, "http://namespace.brilerix.com/amf");
			if (keyAccessMapList != null && keyAccessMapList.Count > 0)
			{
				XmlElement keyAccessMapElem = (XmlElement)keyAccessMapList.Item(0);
				keyAccessMapList = keyAccessMapElem.GetElementsByTagName(KEY_ACCESS_TAG, "http://namespace.brilerix.com/amf");
				if (keyAccessMapList == null || keyAccessMapList.Count == 0)
				{
					return;
				}
				int count = keyAccessMapList.Count;
				for (int index = 0; index < count; ++index)
				{
					XmlElement keyAccessElem = (XmlElement)keyAccessMapList.Item(index);
					String name = keyAccessElem.GetAttribute(NAME_ATTR);
					// GetAttribute returns an empty string for a missing attribute. The error is
					// reported, but the loop goes on and the entry is still registered under that
					// empty name.
					if (name == null || "".Equals(name))
					{
						errText = Errors.GetText("keyaccess-missing-attr", NAME_ATTR);
						((BrileRix.Xmlaccess.Digester.Digester)newConf).ReportError(BrileRix.AgentNS.AgentConfig_Constants.ERROR, keyAccessElem, null, errText, null);
					}

					// The handler reads the password from the keyAccess element using the shared
					// encryptor.
					ACFPasswordHandler passwordHandler = new ACFPasswordHandler(keyAccessElem, simpleEncryptor);
					String keyPwd = passwordHandler.GetPassword();

                    if (Logger.IsLoggable(Level.FINE))
                    {
                        // Only a fixed mask is passed to the log text, never the password itself.
                        errText = Errors.GetText("registering-key-password", ks.GetQName(), name, "********");
                        Logger.Fine(errText);
                    }
					ks.RegisterKeyPassword(name, keyPwd);
				}
			}
            else
            {
                // ConfigureKeyAliasMap
                keyAccessMapList = ksElem.GetElementsByTagName(KEY_ALIAS_MAP_TAG, "http://namespace.brilerix.com/amf");
                if (keyAccessMapList != null && keyAccessMapList.Count > 0)
                {
                    XmlElement keyAccessMapElem = (XmlElement)keyAccessMapList.Item(0);
                    keyAccessMapList = keyAccessMapElem.GetElementsByTagName(KEY_ALIAS_DEF_TAG, "http://namespace.brilerix.com/amf");
                    if (keyAccessMapList == null || keyAccessMapList.Count == 0)
                    {
                        return;
                    }
                    int count = keyAccessMapList.Count;
                    for (int index = 0; index < count; ++index)
                    {
                        XmlElement keyAccessElem = (XmlElement)keyAccessMapList.Item(index);
                        String name = keyAccessElem.GetAttribute(NAME_ATTR);
                        if (name == null || "".Equals(name))
                        {
                            errText = Errors.GetText("keyaccess-missing-attr", NAME_ATTR);
                            ((BrileRix.Xmlaccess.Digester.Digester)newConf).ReportError(BrileRix.AgentNS.AgentConfig_Constants.ERROR, keyAccessElem, null, errText, null);
                        }

                        // keyIdentifier becomes the binding text of the KeyConfig. Like the name,
                        // it is reported when empty but still registered.
                        String bindings = keyAccessElem.GetAttribute(KEY_IDENTIFIER_ATTR);
                        if (bindings == null || "".Equals(bindings))
                        {
                            errText = Errors.GetText("keyaccess-missing-attr", KEY_IDENTIFIER_ATTR);
                            ((BrileRix.Xmlaccess.Digester.Digester)newConf).ReportError(BrileRix.AgentNS.AgentConfig_Constants.ERROR, keyAccessElem, null, errText, null);
                        }
                       if (Logger.IsLoggable(Level.FINE))
                        {
                            errText = Errors.GetText("registering-qname-password", ks.GetQName(), name, bindings);
                            Logger.Fine(errText);
                         }
                        ks.RegisterKeyConfiguration(name, new KeyConfig(name, bindings));
                    }
                }
            }
		}

		/// <summary>
		/// Validates every keystore read in this run, and a failure is reported while the loop goes
		/// on. The error node comes from a KeystoreConfigException, or else from a JavaKeystore's
		/// configuration node. The message comes from the exception, or else from a bad-keystore
		/// text naming that node.
		/// </summary>
		public virtual void ConfigProcessStep(BrileRix.AgentNS.AgentConfig newConf, BrileRix.AgentNS.ConfigStep step)
		{
			Logger.Log(BrileRix.Logging.Level.FINE, BrileRix.AgentSec.Keystore.KeystoreModuleConfigurator.Errors.GetText("configuring-keystore-module", ("configProcessStep")));
			BrileRix.Framework.Util.IJIterator keystoreIterator = this.Keystores.Values().Iterator();
			while (keystoreIterator.HasNext())
			{
				BrileRix.Security.Util.Keystore ks = (BrileRix.Security.Util.Keystore) keystoreIterator.Next();
				try
				{
					ks.Validate();
				}
				catch (System.Exception ce)
				{
					String errorMessage = null;
					System.Xml.XmlNode errorNode = null;
					if ((ce is BrileRix.Util.KeystoreConfigException))
					{
						BrileRix.Util.KeystoreConfigException kce = (BrileRix.Util.KeystoreConfigException) ce;
						errorMessage = kce.Message;
						errorNode = kce.GetBadNode();
					}
					else
					{
						errorMessage = ce.Message;
					}
					if (errorNode == null)
					{
						if ((ks is JavaKeystore))
						{
							errorNode = ((JavaKeystore) ks).GetConfigurationNode();
						}
					}
					if (errorMessage == null)
					{
						errorMessage = BrileRix.AgentSec.Keystore.KeystoreModuleConfigurator.Errors.GetText("bad-keystore", errorNode.Name);
					}
					System.Object[] tempObj = null;
					((BrileRix.Xmlaccess.Digester.Digester) newConf).ReportError(BrileRix.AgentNS.AgentConfig_Constants.ERROR, errorNode, null, errorMessage, tempObj);
				}
			}
		}
		
		/// <summary>
		/// This configurator is handed to the module only here. ConfigurationAbort just logs, so an
		/// aborted run never hands it over.
		/// </summary>
		public virtual void ConfigurationComplete(BrileRix.AgentNS.AgentConfig newConf)
		{
			System.String completeText = BrileRix.AgentSec.Keystore.KeystoreModuleConfigurator.Errors.GetText("configuring-keystore-module", ("configurationComplete"));
			Logger.Log(BrileRix.Logging.Level.FINE, completeText);
			((KeystoreModule) this.KsModule).SetCurrentConfigurator(this);
		}
		
		public virtual void ConfigurationAbort(BrileRix.AgentNS.AgentConfig newConf)
		{
			Logger.Log(BrileRix.Logging.Level.FINE, BrileRix.AgentSec.Keystore.KeystoreModuleConfigurator.Errors.GetText("configuring-keystore-module", ("configurationAbort")));
		}
		
		public virtual BrileRix.AgentSec.Keystore.KeystoreModule GetKeystoreModule()
		{
			return this.KsModule;
		}
		
		public virtual System.String GetName()
		{
			return ((BrileRix.AgentNS.Extension) this.KsModule).GetName();
		}
		
		public virtual System.String GetVersion()
		{
			return ((BrileRix.AgentNS.Extension) this.KsModule).GetVersion();
		}
		
		/// <summary>
		/// Resolves a keystore reference, where a null QName means the default keystore. If the
		/// default is not in the map, a new one is created and stored under the QName it reports.
		/// Any other unknown QName returns null.
		/// </summary>
		public virtual System.Object FindObject(BrileRix.Xmlaccess.Xml.QName qname)
		{
			BrileRix.Security.Util.Keystore ks;
			if (qname == null)
			{
				qname = BrileRix.Security.Util.KeystoreRef.GetDefaultKeystoreQName();
			}
			ks = (BrileRix.Security.Util.Keystore) this.Keystores.Get(qname);
			if (ks == null && qname.Equals(BrileRix.Security.Util.KeystoreRef.GetDefaultKeystoreQName()))
			{
				ks = KeystoreBase.NewInstance();
				this.Keystores.Put(ks.GetQName(), ks);
			}
			return ks;
		}

		/// <summary>
		/// Builds an ordinal for log and error texts: 1 gives 1st, 2 gives 2nd and 3 gives 3rd.
		/// Every other value gets th, so 4 gives 4th.
		/// </summary>
		private static String Nth(int n)
		{
			String result = null;
			if (n == 1)
			{
				result = ("1st");
			}
			else if (n == 2)
			{
				result = ("2nd");
			}
			else if (n == 3)
			{
				result = ("3rd");
			}
			else
			{
				result = "" + n + "th";
			}
			return result;
		}

		/// <summary>
		/// Answers a keystoreQuery message in one of three ways. With a name attribute, the query
		/// goes to that single keystore. Without one, a query holding any of the three listing
		/// requests goes to the platform's keystore class, and any other query is sent to every
		/// configured keystore with the answers joined. Every path sets a response, which is
		/// generated and sent before the phase is stopped.
		/// </summary>
		public virtual BrileRix.AgentNS.Action.Result DispatchMessage(BrileRix.AgentNS.Context ctx)
		{
			System.Xml.XmlNode msgBody = ctx.GetMessageBody();
			if (Logger.IsLoggable(Level.FINEST))
			{
				Logger.Finest("Keystore operation input: " + ((new DocumentPrettyPrinter(msgBody)).ToString()));
			}
			MessagingHelper response = null;
			if (msgBody == null)
			{
				response = new NoMessageFault(this);
			}
			else
			{
				System.Xml.XmlNode keystoreNode = BrileRix.AgentNS.XMLUtil.GetChild(msgBody, "http://namespace.brilerix.com/amf", "keystoreQuery");
				if (keystoreNode != null)
				{
					StringBuilder outBuf = null;
					System.String keystoreName = BrileRix.AgentNS.XMLUtil.GetAttr((System.Xml.XmlElement) keystoreNode, null, NAME_ATTR);
					if (keystoreName != null)
					{
						// Bare names are resolved in the namespace of the last configured
						// keystore first, then among the keystores of every namespace.
						BrileRix.Xmlaccess.Xml.QName keystoreQName = new BrileRix.Xmlaccess.Xml.QName(this.CurrentConfigNS, keystoreName);
						BrileRix.AgentSec.Keystore.KeystoreBase keystore = (BrileRix.AgentSec.Keystore.KeystoreBase) this.Keystores.Get(keystoreQName);
						// Fallback scan by local name only, stopping at the first match. For
						// example, with keystores a:main and b:main and CurrentConfigNS matching
						// neither, whichever QName the key set yields first is used.
						for (BrileRix.Framework.Util.IJIterator names = this.Keystores.KeySet().Iterator(); keystore == null && names.HasNext(); )
						{
							BrileRix.Xmlaccess.Xml.QName name = (BrileRix.Xmlaccess.Xml.QName) names.Next();
							if (keystoreName.Equals(name.GetLocalname()))
							{
								keystore = (BrileRix.AgentSec.Keystore.KeystoreBase) this.Keystores.Get(name);
							}
						}
						if (keystore != null)
						{
							outBuf = new StringBuilder();
							System.String res = keystore.DispatchMessage(keystoreNode);
							if (res != null)
							{
								BrileRix.System_Mappings.StringBuilder.append(outBuf, res);
							}
						}
						else
						{
							// The fault reports the QName qualified with CurrentConfigNS, not just
							// the bare name that was sent.
							response = new UnknownKeystoreFault(this, keystoreQName);
						}
					}
					else
					{
						if (BrileRix.AgentNS.XMLUtil.GetChild(keystoreNode, "http://namespace.brilerix.com/amf", KeystoreBase.LIST_CERTIFICATE_NAMES) != null
							|| BrileRix.AgentNS.XMLUtil.GetChild(keystoreNode, "http://namespace.brilerix.com/amf", KeystoreBase.LIST_KEY_NAMES) != null
							|| BrileRix.AgentNS.XMLUtil.GetChild(keystoreNode, "http://namespace.brilerix.com/amf", KeystoreBase.LIST_NAMES) != null)
						{
							outBuf = new StringBuilder();
							System.String res = null;
							// Chooses which keystore class answers a listing that names no
							// keystore.
							if (BrileRix.Util.ObjectUtil.IsDotNet())
							{
								res = MSCertKeystore.ProcessMessageQuery(keystoreNode);
							}
							else
							{
								res = JavaKeystore.ProcessMessageQuery(keystoreNode);
							}
							if (res != null)
							{
								BrileRix.System_Mappings.StringBuilder.append(outBuf, res);
							}
						}
						else
						{
							outBuf = new StringBuilder();
							BrileRix.Framework.Util.IJIterator it = this.Keystores.Values().Iterator();
							while (it.HasNext())
							{
								BrileRix.AgentSec.Keystore.KeystoreBase keystore = (BrileRix.AgentSec.Keystore.KeystoreBase) it.Next();
								// A keystore that returns null adds nothing, so the joined answer
								// can be empty.
								String res = keystore.DispatchMessage(keystoreNode);
								if (res != null)
								{
									BrileRix.System_Mappings.StringBuilder.append(outBuf, res);
								}
							}
						}
					}
					// outBuf is null only when the named keystore was unknown, and in that case
					// the fault response is already set.
					if (outBuf != null)
					{
						System.String rs = outBuf.ToString();
						response = new KeystoreQueryResponse(this, rs);
					}
				}
				else
				{
					response = new UnknownMessageFault(this, msgBody);
				}
			}
			response.GenerateResponse();
			response.SendResponse(ctx);
			if (Logger.IsLoggable(Level.FINEST))
			{
				Logger.Finest("Keystore operation output: " + ((response).ToString()));
			}
			// Returned on every path, faults included.
			return BrileRix.AgentNS.Action.Result.STOP_PHASE;
		}
		private void _AP_Init()
		{
			this.KsModule = null;
			this.Keystores = null;
			this.CurrentConfigNS = null;
		}
		
		/// <summary>
		/// Fault sent when the context has no message body. GenerateResponse replaces the creator
		/// with a SOAP fault creator.
		/// </summary>
		internal class NoMessageFault : BrileRix.AgentNS.MessagingHelper
		{
			private KeystoreModuleConfigurator _AP_this;
			public override void GenerateResponse()
			{
				this.M_creator = BrileRix.Xmlaccess.Soap.SOAPCreator.CreateFault("Client.UnknownMessage", "WatchMsgAction passed unknown msg: <null>");
			}
			internal NoMessageFault(KeystoreModuleConfigurator _AP_this)
			{
				this._AP_this = _AP_this;
			}
		}
		/// <summary>
		/// Fault for a name that matches no configured keystore, quoting the qualified QName.
		/// </summary>
		internal class UnknownKeystoreFault : BrileRix.AgentNS.MessagingHelper
		{
			private BrileRix.Xmlaccess.Xml.QName qName;
			private KeystoreModuleConfigurator _AP_this;
			public override void GenerateResponse()
			{
				this.M_creator = BrileRix.Xmlaccess.Soap.SOAPCreator.CreateFault("Client.InvalidRequest", "The keystore instance name is unknown: " + (qName.ToString()));
			}

			internal UnknownKeystoreFault(KeystoreModuleConfigurator _AP_this, BrileRix.Xmlaccess.Xml.QName _AP_local_qName)
			{
				this._AP_this = _AP_this;
				qName = _AP_local_qName;
			}
		}
		/// <summary>
		/// Wraps the joined keystore answers in an ap:keystoreQueryResponse element between the
		/// SOAP header and trailer.
		/// </summary>
		internal class KeystoreQueryResponse : BrileRix.AgentNS.MessagingHelper
		{
			private System.String rs;
			private KeystoreModuleConfigurator _AP_this;
			public override void GenerateResponse()
			{
				this.SoapHeader();
				this.M_creator.BeginElement("ap" + ":" + "keystoreQuery" + "Response");
				this.M_creator.AddAttr("xmlns:" + "ap", "http://namespace.brilerix.com/amf");
				// The text is written raw without escaping, so rs has to be well-formed XML
				// content already.
				this.M_creator.WriteRaw(this.rs);
				this.M_creator.EndElement();
				this.SoapTrailer();
			}
			
			internal KeystoreQueryResponse(KeystoreModuleConfigurator _AP_this, System.String _AP_local_rs)
			{
				this._AP_this = _AP_this;
				this.rs = _AP_local_rs;
			}
		}		
		/// <summary>
		/// Fault for a message body with no keystoreQuery child, naming the body element.
		/// </summary>
		internal class UnknownMessageFault : BrileRix.AgentNS.MessagingHelper
		{
			private System.Xml.XmlNode msgBody;
			private KeystoreModuleConfigurator _AP_this;
			public override void GenerateResponse()
			{
				this.M_creator = BrileRix.Xmlaccess.Soap.SOAPCreator.CreateFault("Client.UnknownMessage", "Keystore handler was given an unknown msg: " + (msgBody.Name));
			}
			
			internal UnknownMessageFault(KeystoreModuleConfigurator _AP_this, System.Xml.XmlNode _AP_local_msgBody)
			{
				this._AP_this = _AP_this;
				this.msgBody = _AP_local_msgBody;
			}
		}
	}
}
