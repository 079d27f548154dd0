/*
 * Builds the container's model from an XML file instead of discovering it through an agent.
 * SetModelFile stores the path in a static field that DoDiscover passes to LoadModel, so it must
 * be set before discovery. LoadModel reads the Container element's name as the container id. It
 * then walks the Deployment, WebService and Operation elements, creating a model object for each
 * and adding every child to its parent.
 */
using System;
using System.Xml;
using BrileRix.Xmlaccess;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;

namespace BrileRix.Products.Deved.Model.Impl.Simple
{
    /// <summary>
    /// Container whose model is read from an xml file, so that the PA/Agent aspect can be
    /// bypassed.
    /// </summary>
    [System.Serializable]
    public class SimpleContainer : KomContainerBase
    {
        private const string CONTAINER_NAME = "SimpleContainer";

        /// <summary>
        /// Static, so every SimpleContainer instance loads the same file.
        /// </summary>
        private static string ModelFile;

        public static bool DEBUG_USE_SIMPLE_CONTAINER = false;

        public SimpleContainer() : base(CONTAINER_NAME)
        {
        }

        public SimpleContainer(KomContainerInfo unused)
            : base(CONTAINER_NAME)
        {
        }

        protected internal override bool DoDiscover()
        {
            try
            {
                LoadModel(ModelFile);
            }
            catch (System.Exception ex1)
            {
                // A failure while loading, including a document without a Container element,
                // surfaces as a KomDiscoveryException whose message holds this container's
                // description and the original exception text.
                Exception ex2 = new KomDiscoveryException("Discovery failure for "
                                                          + this.ToString() + " -- " + ex1.ToString());

                throw ex2;
            }

            return true;
        }

        protected internal override string GetResourceDir()
        {
            throw new SystemException("Method not implemented for the SimpleContainer");
        }

        public override bool IsDiscoverable()
        {
            return true;
        }

        public override string ToString()
        {
            return CONTAINER_NAME + " {name=[" + GetFullName() + "]}";
        }

        public static void SetModelFile(string setTo)
        {
            ModelFile = setTo;
        }

        /**
        *  Open and read model xml file
        *  Populates model hierarchy
        */
        public virtual void LoadModel(string modelLocation)
        {
            ResetDeployments();

            JInputStream inputStream = new JFileInputStream(modelLocation);

            DocumentInstance di = DocumentInstanceFactory.Create(inputStream, false);
            NamespaceMap namespaces = new NamespaceMap();

            XPathExpression xpe = XPathExpressionFactory.Create("/Container", namespaces);
            var xop = di.Evaluate(xpe);
            var node = (XmlElement)xop.AsNodeSet().NextNode();
            SetId(node.GetAttribute("name"));
            // XmlElement.GetAttribute returns an empty string for an absent attribute, so a
            // Container without an agent attribute gives every deployment below it a SimpleAgent.
            string agentString = node.GetAttribute("agent");

            xpe = XPathExpressionFactory.Create("/Container/Deployment", namespaces);
            xop = di.Evaluate(xpe);
            var iter = xop.AsNodeSet();
            for (;;)
            {
                XmlElement deploy = (XmlElement)iter.NextNode();
                if (deploy == null)
                    break;	// no more deployments

                // Pipe the attributes out.
                string name = deploy.GetAttribute("name");
                string url = deploy.GetAttribute("url");
                string path = deploy.GetAttribute("path");
                bool isActive = (new JBoolean(deploy.GetAttribute("active"))).BooleanValue();
                // The deployment is created active, and the file's active value is then applied
                // through SetActiveState.
                var dep = new SimpleDeployment(name, url, path, true);
                if (agentString == null || agentString.Equals(""))
                    dep.SetAgent(new SimpleAgent("ignored"));
                else
                    dep.SetAgent(new KomAgentImpl(dep, url));
                dep.SetActiveState(isActive);
                AddDeployment(dep);

                // Service
                xpe = XPathExpressionFactory.Create("./WebService", namespaces);
                // Evaluated relative to the current deployment element, so only that deployment's
                // own WebService children are read.
                xop = di.Evaluate(xpe, deploy);
                var iter2 = xop.AsNodeSet();
                for (; ; )
                {
                    var svc = (XmlElement)iter2.NextNode();
                    if (svc == null)
                        break;	// no more services
                    name = svc.GetAttribute("name");
                    string wsdl = svc.GetAttribute("wsdl");
                    // The four-argument KomWebServiceImpl constructor stores this flag directly
                    // and names the port after the service with a "Port" suffix.
                    bool managed = new JBoolean(svc.GetAttribute("managed")).BooleanValue();
                    var srvc = new KomWebServiceImpl(dep, name, wsdl, managed);
                    dep.AddWebService(srvc);

                    // Operations
                    xpe = XPathExpressionFactory.Create("./Operation", namespaces);
                    xop = di.Evaluate(xpe, svc);
                    var iter3 = xop.AsNodeSet();
                    for (;;)
                    {
                        var op = (XmlElement)iter3.NextNode();
                        if (op == null)
                            break;	// no more operations
                        name = op.GetAttribute("name");
                        // Operations from the file carry no WSDL extension and no input or output
                        // parts, get an empty fault part map, and count as schema-valid.
                        var operation = new KomOperationImpl(srvc, name, null,
                                                              null, null, new JHashMap(), false);
                        // AddOperation lower-cases the name when the container factory reports an
                        // IIS container.
                        srvc.AddOperation(operation);
                    }
                }
            }
        }
    }
}
