using BrileRix.Framework.Util;
using BrileRix.Metadata;
using BrileRix.Protocol;
namespace BrileRix.Products.Deved.Model
{
	/// <summary>Interface for maintaining references to BrileRix.Products.Deved.Model.KomWebService</summary>
	public interface KomDeployment : OmObject, System.IComparable
	{
		/// <returns>
		///   a Collection of KomWebServices maintained by this KomContainer.        
		/// </returns>
		/// <seealso cref="GetWebServices(bool)"></seealso>
		IJCollection GetWebServices();
		/// <returns>
		///   a Collection of KomWebServices, either managed or not, maintained by this KomContainer.
		///        
		/// </returns>
		/// <seealso cref="GetWebServices()"></seealso>
		IJCollection GetWebServices(bool managed);
		/// <summary>
		/// With true, counts only managed services; the stop tool relies on this for the zero and
		/// one checks.
		/// </summary>
		int GetNbWebServices();
		int GetNbWebServices(bool managed);
		/// <param name="name">
		///   - the name of the KomWebServices to get. 
		/// </param>
		/// <returns>
		///   the BrileRix.Products.Deved.Model.KomWebService with the specified name, or null if no such
		///            KomWebServices exists.
		/// </returns>
		/// <seealso cref="BrileRix.Metadata.OmWebService.GetName()"></seealso>
		KomWebService GetWebService(string name);
		/// <summary>
		/// Inactive deployments route unmanaged services to the setup tool rather than the start
		/// tool.
		/// </summary>
		bool IsActive();
		void SetActive(bool active);
		/// <summary>
		///   Determine what undiscoverable WebServices we have, if any. (Undiscoverable
		///   objects are those whose runtime attribute has been changed).
		/// </summary>
		/// <returns>
		///   an unsorted collection of the undiscoverable WebServices
		///   in the repository
		/// </returns>
		IJCollection GetUndiscoverableWebServices();
	}
}
