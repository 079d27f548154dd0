using BrileRix.Framework.Util;
using BrileRix.Products.Deved.Model.Log;
using BrileRix.Logging;
using BrileRix.Metadata;
using BrileRix.Protocol;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Products.Deved.Model;
namespace BrileRix.Products.Deved.Model
{
	/// <summary>
	///   Interface for maintaining Deved WebService references.  Supports the
	///   methods in BrileRix.Metadata.OmWebService, plus
	///   getDeployment(), getLog(), setManaged(), and getMetrics().
	/// </summary>
	public interface KomWebService : OmWebService, OmObject, System.IComparable
	{
		KomDeployment GetDeployment();
		BrileRix.Products.Deved.Model.Log.KomLog GetLog();
		/// <summary>
		///   Sets the managed attribute.
		/// </summary>
		/// <param name="status">
		///   status of whether this managed attribute is set
		/// </param>
		void SetManaged(bool status);
		/// <summary>
		/// bufferId comes from the export page's parsed request parameter; the page passes it
		/// through unchanged.
		/// </summary>
		KomMetrics GetMetrics(int bufferId);
		/// <returns>
		///   Map of namespace&lt;Wsdl.Schema&gt; before import 
		/// </returns>
		IJMap GetSchemas();
		/// <summary>
		///   Indicates whether this web service has valid schemas.
		/// </summary>
		/// <returns>
		///   whether the web service has valid schemas
		/// </returns>
		bool IsSchemaValid();
		/// <summary>
		/// False routes the main page to the setup or start tool, depending on whether the
		/// deployment is active.
		/// </summary>
		bool IsManaged();
		/// <summary>
		///   Retrieves the WSDL service port.
		/// </summary>
		/// <returns>
		///   a WSDL port, or null if the port could not be determined
		///   (e.g. no ports present)
		/// </returns>
		Port GetWsdlPort();
	}
}
