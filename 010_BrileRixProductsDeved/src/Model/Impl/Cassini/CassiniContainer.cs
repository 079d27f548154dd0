/*
 * Builds the container's deployment list from static state: an XML model file named through
 * SetModelFile, or one deployment descriptor set by SetDeployment or by the model loader. Because
 * _modelFile and _deploymentDesc are static, every CassiniContainer instance reads and replaces
 * the same descriptor. Discovery clears the deployment table, reloads the model when a file is
 * set, and then turns the descriptor into at most one CassiniDeployment. SetDeploymentActive swaps
 * in a descriptor with the new active flag, and the next discovery uses it.
 */
using System;

using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Intrinsics;
using System.Xml;
using BrileRix.Metadata;
using BrileRix.Logging;
using BrileRix.XmlSchema;
using IO = BrileRix.Framework.IO;
using BrileRix.Protocol;
using BrileRix.Metadata.Impl;
namespace BrileRix.Products.Deved.Model.Impl.Cassini
{
	/// <summary>
	/// This class is used to create a Container for the model-based KOM. At this
	/// point, the only model being read is Cassini.
	/// </summary>
	[Serializable()]
	public class CassiniContainer : KomContainerBase
	{
		#region Constants
		private const String CONTAINER_NAME = "CassiniContainer";
		#endregion

        #region Instance Variables
        /// <summary>
        /// Shared by all instances; while null, discovery skips the model file and uses only
        /// _deploymentDesc.
        /// </summary>
        private static String _modelFile = null;
        /// <summary>
        /// LoadModel, SetDeployment and SetDeploymentActive each replace this with a new descriptor
        /// rather than changing the current one.
        /// </summary>
        private static CassiniDeploymentDescriptor _deploymentDesc = null;
        public static bool DEBUG_USE_SIMPLE_CONTAINER = false;
		#endregion 

		#region Constructors
        public CassiniContainer()
            : base(CONTAINER_NAME)
        {
		}

        public CassiniContainer(KomContainerInfo containerInfo)
			: base(CONTAINER_NAME, containerInfo)
		{
		}
		#endregion

		#region Methods implemented from KomContainerBase
	
		protected internal override bool DoDiscover()
		{
			// Any exception while loading or adding ends up here and is rethrown as a
			// KomDiscoveryException carrying ToString() and the original exception text.
			try
			{
				//reset
				this.ResetDeployments();
                // The model file is parsed again on every discovery, so a file with a Deployment
                // element overrides a descriptor set earlier by SetDeployment or
                // SetDeploymentActive.
                if (null != _modelFile) LoadModel(_modelFile);
                if (null != _deploymentDesc)
                {
                    AddDeployment(new CassiniDeployment(_deploymentDesc.GetName(),
                            _deploymentDesc.GetUrl(),
                            _deploymentDesc.GetPath(),
                            null,   // Not active yet
                            null,   // Not configured yet
                            // The attribute value in the XML input, or the state the last
                            // activation recorded
                     		_deploymentDesc.GetActive()
                     		)); 
                }
						
			}
			catch(Exception e)
			{
				KomDiscoveryException dex = new KomDiscoveryException("Discovery failure for " +
						this.ToString() + " -- " + 
						e.ToString());
				if(dex == e)
				{
					throw;
				}
				else
				{
					throw dex;
				}
			}
			// Returning true lets the base class go on to check the configuration of each active
			// deployment.
			return true;
			
		}

		protected internal override string GetResourceDir()
		{
			// The trailing slash matters because the base class appends the config file name
			// directly to this string.
			return @"/resources/";
		}

		
		public override bool IsDiscoverable()
		{
			return true;
		}

		#endregion Methods implemented from KomContainerBase

        #region java.lang.Object methods

        public override string ToString()
        {
            // Example: after loading a model whose Container name is "Web1", this gives
            // "CassiniContainer {name=[Web1]}".
            return CONTAINER_NAME + " {name=[" + GetFullName() + "]}";
        }
        #endregion 

        #region ABL
        public static void SetModelFile(String setTo)
        {
            _modelFile = setTo;
        }

        public virtual void LoadModel(String modelLocation)
        {
            // Only the descriptor is updated below; the deployment itself is added later by
            // DoDiscover.
            ResetDeployments();
            String name;
            String url;
            String path;
            bool active;
            IO.JInputStream mdlFileHandle = new IO.JFileInputStream(modelLocation);
            DocumentInstance document = 
                DocumentInstanceFactory.Create(mdlFileHandle, false);
            NamespaceMap mapper = new NamespaceMap();
            XPathExpression xpe = 
                XPathExpressionFactory.Create("/Container", mapper);
            BrileRix.Xmlaccess.Intrinsics.XPathObject xpo = document.Evaluate(xpe);
            // Takes the first match for the root; if the root element is not Container, the result
            // is null and the next line throws.
            XmlElement container = (XmlElement)xpo.AsNodeSet().NextNode();
            SetId(container.GetAttribute("name"));
            String serverName = container.GetAttribute("agent");
            xpe = XPathExpressionFactory.Create(
                "/Container/Deployment",
                mapper);
            xpo = document.Evaluate(xpe);
            BrileRix.DOM.NodeIterator nodecol = xpo.AsNodeSet();
            XmlElement xmlnode;
            // Each Deployment element replaces the descriptor, so only the last one survives; with
            // none, the previous descriptor is kept.
            while ((xmlnode = (XmlElement)nodecol.NextNode()) != null)
            {
                name = xmlnode.GetAttribute("name");
                url = xmlnode.GetAttribute("url");
                path = xmlnode.GetAttribute("path");
                active = new JBoolean(xmlnode.GetAttribute("active")).BooleanValue();
                xpe = XPathExpressionFactory.Create("./WebService", mapper);
                xpo = document.Evaluate(xpe, xmlnode);
                _deploymentDesc = new CassiniDeploymentDescriptor(name, url, path, active);
            }
        }

        public override void SetDeployment(String name, String url, String path)
        {
            // A deployment set this way always starts inactive.
            _deploymentDesc = new CassiniDeploymentDescriptor(name, url, path, false);
            KomLogger.GetLogger().Info("Setting Deployment name=[" + name + "], url=[" + url + "], path=[" + path + "]");
        }

        /// <summary>Records a deployment's new active state, so the next discovery keeps it.</summary>
        internal static void SetDeploymentActive(String name, bool active)
        {
            // Only a descriptor with the same name is updated, and calls for any other name are
            // ignored; == on two String values compares their text.
            if (null != _deploymentDesc && _deploymentDesc.GetName() == name)
            {
                _deploymentDesc = new CassiniDeploymentDescriptor(name, _deploymentDesc.GetUrl(), _deploymentDesc.GetPath(), active);
            }
        }
        #endregion ABL
    }
}
