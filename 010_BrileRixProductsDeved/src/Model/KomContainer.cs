using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Metadata;
using BrileRix.Protocol;
using BrileRix.Products.Deved.Model;
namespace BrileRix.Products.Deved.Model
{
	/// <summary>
	///   Interface for maintaining references to BrileRix.Products.Deved.Model.KomDeployment
	/// </summary>
	public interface KomContainer : OmObject, System.IComparable
	{
		/// <summary>
		/// Info describing this container itself, separate from its deployments.
		/// </summary>
		KomContainerInfo GetContainerInfo();
		/// <returns>
		///   a Collection of KomDeployments maintained by this KomContainer.
		/// </returns>
		/// <seealso cref="GetDeployments(bool)">GetDeployments(bool)</seealso>
		IJCollection GetDeployments();
		/// <returns>
		///   a Collection of KomDeployments maintained by this KomContainer, depending on whether
		///            active is true or false.
		/// </returns>
		/// <seealso cref="GetDeployments()">GetDeployments()
		///    </seealso>
		IJCollection GetDeployments(bool active);
		/// <param name="name">- the name of the KomDeployment to get.
		///    
		/// </param>
		/// <returns>
		///   the BrileRix.Products.Deved.Model.KomDeployment with the specified name, or
		///            null if no such KomDeployment exists.
		/// </returns>
		/// <seealso cref="BrileRix.Metadata.OmObject.GetName()">BrileRix.Metadata.OmObject GetName()
		///    </seealso>
		KomDeployment GetDeployment(string name);
		/// <summary>
		///    Given the specified BrileRix.Products.Deved.Model.KomWebService WsId,
		///            search maintained deployment and it's web services for a matching web service id.
		/// </summary>
		/// <param name="id">
		///   the Web Service Id Name which is a string compromised of a deployment name saparated with a web service name
		/// </param>
		/// <returns>
		///   the BrileRix.Products.Deved.Model.KomWebService with the specified name, or
		///            null if no such KomWebService exists.
		/// </returns>
		KomWebService GetWebService(string id);
		/// <summary>
		///    Given the specified BrileRix.Products.Deved.Model.KomOperation WsId,
		///            This method expect a Tuple Id of the format deploymentname/webservicename/operationname.
		///            
		///            Currently this method is called only from Plugin and test cases, and this
		///            method may need more work because it takes a Web Service id instaed of Operation ID.or
		///            search maintained deployment and it's operations for a matching operation id.
		/// </summary>
		/// <param name="id">
		///   the Operation Id compromised of a deployment name and a web service name and a web service operation name saparated with a  "/"
		/// </param>
		/// <returns>
		///   the BrileRix.Products.Deved.Model.KomOperation with the specified name, or
		///            null if no such BrileRix.Products.Deved.Model.KomOperation exists.
		/// </returns>
		KomOperation GetOperation(string id);
		/// <summary>
		///   Discover deployments from the 
		///   repository. Clears any existing deployments.
		/// </summary>
		/// <returns>
		///   <code>true</code> if any deployments were discovered.
		///   In addition, If an InterruptedException is caught during a
		///   lengthy discover operation, then the discover operation will
		///   terminate and <code>false</code> will be returned.
		/// </returns>
		bool Discover();
		/// <summary>
		///   Given the information in the repository, determines 
		///   if a discovery operation can produce non-empty results. This method will
		///   not erase any existing undiscovered state.
		/// </summary>
		/// <returns>
		///   <code>true</code> if the repository configuration is satisfactory
		///   for discovery.
		/// </returns>
		/// <seealso cref="Discover()">Discover()</seealso>
		bool IsDiscoverable();
		/// <summary>
		///   Add a KomListener to the KomContainer. KomListeners will be notified upon changes
		///   in the Deved model (KomDeployments and KomWebServices).
		/// </summary>
		/// <param name="listener">- the KomListener to add.</param>
		void AddListener(KomListener listener);
		/// <summary>
		///   Returns a string representing the hierarchy of deployments,
		///   web services, and operations in the KomContainer.
		/// </summary>
		/// <returns>
		///   a string representation of the hierarchy.
		/// </returns>
		string Dump();
		/// <summary>
		///   Returns a string representing the hierarchy of deployments,
		///   web services, and operations in the KomContainer.
		/// </summary>
		/// <param name="what">
		///   determines the extent of the dump.  
		///            <ul>
		///              <li>0 = dump deployments only.
		///              </li>
		///              <li>1 = dump deployments and web services.
		///              </li>
		///              <li>3 = dump deployments, web services, and operations.
		///              </li>
		///            </ul>
		/// </param>
		/// <returns>
		///   a string representation of the hierarchy.
		/// </returns>
		string Dump(int what);
		/// <summary>
		///   Determine what undiscoverable deployments we have, if any. (Undiscoverable
		///   objects are those whose runtime attribute has been changed).
		/// </summary>
		/// <returns>
		///   an unsorted collection of the undiscoverable deployments
		///   in the repository
		/// </returns>
		IJCollection GetUndiscoverableDeployments();
		/// <summary>
		///   Change the runtime of a deployment, and cascade everything it
		///   contains. All web services it contains will be put into the
		///   undiscovered state.
		/// </summary>
		/// <param name="name">
		///   name of the deployment to change
		/// </param>
		/// <param name="url">
		///   deployment runtime (agent) URL; may be null, in
		///   which case unchanged
		/// </param>
		/// <param name="path">
		///   deployment base path; may be null in which case
		///   the base path is computed from the agent URL
		/// </param>
		void SetDeployment(string name, string url, string path);
	}
}
