using System;
using BrileRix.AgentNS;

using BrileRix.Framework.Lang;
using BrileRix.Logging;
using BrileRix.Security.PRP.Util;
using BrileRix.Security.Realm;
using BrileRix.Util.Security;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;

    namespace BrileRix.Security.PIP.AP4Test
    {
        /// <summary>Configurator class for the BrileRix User Information Test Module.
        ///
        /// @version   2.7
        ///
        /// </summary>
        public class UserInfoTestModuleConfigurator:ExtensionConfig, UserIdentityProvider, UserRoleProvider, UserProfileProvider, UserInfoProvider
        {

            // Static initializer
            private static readonly string CLASS_NAME = Package.NAME + ".UserInfoTestModuleConfigurator";
            /// <summary>
            /// Errors resolve through this package's text manager, so keys such as "missing-realm"
            /// are looked up there first.
            /// </summary>
            private static Logger Logger = Logger.GetLogger(CLASS_NAME);
            private static TextManager Errors = Package.Errors;
            static UserInfoTestModuleConfigurator()
            {
            }

            // Static field declarations
            private const string USERINFO_CONFIG_TAG = "userInfoTestModuleConfiguration";
            private const string IS_ENABLED_ATTR = "enabled";

            // Tag for the test credential element in the message
            private const string AP_TEST_CRED_TAG = "testCredential";

            // Attribute declarations for the test credential element in the message
            private const string TEST_USR_ATTR = "username";
            private const string TEST_PWD_ATTR = "password";


            // Instance fields

            // definition of the curren configurator and param
            private UserInfoTestModule UiMod;

            // parameters
            private bool IsEnabled;
            /// <summary>
            /// Stays null unless the configuration enables the module and a realm is built.
            /// AttachUserIdentity and IsUserInRole call it without a null check.
            /// </summary>
            private APRealm Realm;

            public UserInfoTestModuleConfigurator(UserInfoTestModule uim)
            {
                _AP_Init();
                UiMod = uim;
            }

            public virtual void StartConfigSteps(AgentConfig newConf)
            {
            }

            public virtual void ConfigReadStep(AgentConfig newConf, System.Xml.XmlNode configDoc, ConfigStep step)
            {
                // Only a configuration element in the amf namespace is read. Without it the
                // previous settings stay as they are.
                var uicNode = PRP.Util.Common.SearchChild(configDoc, USERINFO_CONFIG_TAG, "http://namespace.brilerix.com/amf");

                if (uicNode != null && uicNode is System.Xml.XmlElement)
                {
                    ParseConfig(newConf, (System.Xml.XmlElement)uicNode);
                }
            }

            public virtual void ConfigProcessStep(AgentConfig newConf, ConfigStep step)
            {
            }

            public virtual void ConfigurationComplete(AgentConfig newConf)
            {
                // Only a configurator whose configuration completed becomes current. An aborted
                // pass leaves the module's earlier configurator in place.
                UiMod.SetCurrentConfigurator(this);
            }

            public virtual void ConfigurationAbort(AgentConfig newConf)
            {
            }

            public virtual void EndConfigSteps(AgentConfig newConf)
            {
            }

            /// <summary>Return the version of this (configurator) extension. </summary>
            public virtual string GetVersion()
            {
                return UiMod.GetVersion();
            }

            /// <summary>Parse the configiration element for the User Information Test Module.</summary>
            private void ParseConfig(AgentConfig newConf, System.Xml.XmlElement root)
            {
                string errstr = null;
                var encryptor = EncryptorFactory.GetDefaultEncryptor();

                // null out a realm to signal no config
                IsEnabled = false;
                // Both fields are cleared first, so a missing or false "enabled" attribute leaves
                // the module disabled with no realm.
                Realm = null;

                JBoolean enabled = Xmlaccess.Xml.DOM.GetBooleanAttr(root, null, IS_ENABLED_ATTR);
                if (enabled != null && enabled.BooleanValue())
                {
                    IsEnabled = true;

                    Realm = APRealmFactory.NewRealm(newConf, root, encryptor);

                    // The module stays enabled even when no realm could be built. The problem is
                    // reported only through the config error list.
                    if (Realm == null)
                    {
                        errstr = Errors.GetText("missing-realm");
                        newConf.ReportError(ErrorList.ERROR, root, null, errstr, null);
                    }
                }
            }

            /// <summary>Get the security real for the Authenticator test module. </summary>
            public virtual APRealm GetRealm()
            {
                return Realm;
            }

            /// <summary>Get the name of the extension (configurator) instance </summary>
            public virtual string GetName()
            {
                return UiMod.GetName();
            }


            // ***************************************************
            //
            // UserIdentityProvider methods
            //
            // ***************************************************

            public virtual bool IsIdentityProviderEnabled()
            {
                return IsEnabled;
            }

            // ***************************************************
            //
            // UserRoleProvider methods
            //
            // ***************************************************

            public virtual bool IsRoleProviderEnabled()
            {
                return IsEnabled;
            }

            // ***************************************************
            //
            // UserProfileProvider methods
            //
            // ***************************************************

            public virtual bool IsProfileProviderEnabled()
            {
                return IsEnabled;
            }

            // ***************************************************
            //
            // UserInfoProvider methods
            //
            // ***************************************************

            /// <summary>Method to attach the userIdentity.</summary>
            public virtual void AttachUserIdentity(Context ctx, System.Xml.XmlElement parent)
            {
                var errbuf = new System.Text.StringBuilder();

                // Extract the userId and password from an admin-configured header
                var userid = "";
                var password = "";
                var messHeader = ctx.GetMessageHeader();
                // With no header or no testCredential element, the user id and password stay empty
                // and are still checked against the realm.
                if (messHeader != null && messHeader is System.Xml.XmlElement)
                {
                    System.Xml.XmlElement messHeaderElt = (System.Xml.XmlElement)messHeader;
                    messHeaderElt = Xmlaccess.Xml.DOM.GetChildElement(messHeaderElt, "http://namespace.brilerix.com/amf", AP_TEST_CRED_TAG);
                    if (messHeaderElt != null)
                    {
                        userid = messHeaderElt.GetAttribute(TEST_USR_ATTR);
                        password = messHeaderElt.GetAttribute(TEST_PWD_ATTR);
                    }
                }

                // Authenticate the user against our realm
                var ret = Realm.CheckPwd(userid, password, errbuf);
                if (!ret)
                {
                    var errstr = Errors.GetText("failed-authentication" , errbuf);
                    ctx.SetProcessingFault("Client.AuthenticationFailure", errstr);
                    // The fault is set on the context before throwing, so the caller sees the
                    // authentication failure code along with the exception.
                    throw new System.SystemException("Authentication failure");
                }

                // Authentication was successful; add the user identity to 
                // the User Information document.
                var infoDoc = parent.OwnerDocument;
                
                // The user id is stored as text directly under the element the caller passed in.
                var textElem = infoDoc.CreateTextNode(userid);
                System_Mappings.Xml_Mappings.XmlNode.appendChild(parent, textElem);

                // Purge any cached information
                var uid = ctx.Get("userInformation");
                // Any cached userInformation entry is invalidated, so it is built again with the
                // new identity.
                if (uid != null)
                {
                    uid.Invalidate();
                }
            }

            /// <summary>Method to attach the userProfile. This particular
            /// Provider attaches no profile information; the method
            /// returns without taking any action.
            /// </summary>
            public virtual void AttachUserProfile(Context ctx, System.Xml.XmlElement parent)
            {
                return;
            }

            /// <summary>Method to determine whether or not a user included in a userInformation document
            /// has been assigned to a particular role.</summary>
            public virtual bool IsUserInRole(Context ctx, string role)
            {
                // The userInformation document has been built by calling the
                // AttachUser methods of each enabled UserInformationProvider.
                var userinfo = ctx.GetDocument(UserInfoTestModule.USER_INFO_DOC_NAME);

                // Reads back the identity that AttachUserIdentity wrote. The userInformation
                // document must already exist in the context.
                var idElt = Xmlaccess.Xml.DOM.GetChildElement(userinfo.DocumentElement, "http://namespace.brilerix.com/amf", UserInfoTestModule.USER_IDENTITY_TAG);
                var userid = Xmlaccess.Xml.DOM.GetTrimmedText(idElt);

                return Realm.IsUserInRole(userid, role);
            }


            private void _AP_Init()
            {
                UiMod = null;
                IsEnabled = false;
                Realm = null;
            }
        }
    }
