using BrileRix.Framework.Util;
using BrileRix.Metadata;
using BrileRix.Products.Deved.Model;
namespace BrileRix.Products.Deved.Model
{
	/// <summary>
	///   An interface for maintaining references to tortured KomWebServices.
	///   A KomWebService is defined as one that has been discovered before, but
	///   whose definition has been changed to the point where it is no 
	///   discoverable.  In particular, we have found this to occur when
	///   the target namespace portion of a runtime is changed.
	///   
	///   Corresponds to BrileRix.Products.Deved.Model.KomWebService.
	/// </summary>
	public interface KomUndiscoveredWebService : KomUndiscoveredObject, OmObject, System.IComparable
	{
		/// <summary>
		/// Deployment still holding this undiscoverable service.
		/// </summary>
		KomDeployment GetDeployment();
		/// <summary>
		/// WSDL location recorded for the service.
		/// </summary>
		string GetWsdlUrl();
	}
}
