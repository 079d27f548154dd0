/*
 * Wraps one container operation for the UI by its id and looks the live KomOperation up in the
 * container on every call. Message and fault counts come from KomMetricsCacheAccessor. Any
 * exception during a lookup or a count read yields 0, so an operation that has disappeared shows
 * empty counts. The bucket and percentage methods feed those counts into KuiCountNormalizer. The
 * short display name is copied once at construction, and the full name is fetched live.
 */
using System;
namespace BrileRix.Products.Deved.Ui.Model
{
	using BrileRix.Metadata;
	using BrileRix.System_Mappings;
	using BrileRix.Products.Deved.Ui.Operation;
	using BrileRix.Products.Deved.Model;

	public class KuiOperation : KuiObject
	{
		/// <summary>
		/// The link and link parameters are both built from the operation id by
		/// OperationMainPageHandler; the override state map is the value of GetLinkParameters.
		/// </summary>
		public KuiOperation(KomOperation operation) :
			base(operation.GetId(), OperationMainPageHandler.MakeLink(operation.GetId()),
			OperationMainPageHandler.GetLinkParameters(operation.GetId()))
		{
			ShortDisplayName = operation.GetDisplayName();
		}

		public override string GetDisplayName()
		{
			// Throws KuiOperationNotFoundException if the operation is no longer in the container.
			return GetOperation().GetDisplayName();
		}
		
		public virtual KomOperation GetOperation()
		{
			KomOperation operation = KuiModel.GetContainer().GetOperation(GetId());
			if (operation == null)
			{
				throw new KuiOperationNotFoundException(GetId());
			}
			return operation;
		}

		public virtual KuiWebService GetWebService()
		{
			return KuiModel.GetWebServiceFromOperation(GetId());
		}

		public virtual KomMetrics GetMetrics(int bufferId)
		{
			return GetOperation().GetMetrics(bufferId);
		}

		/// <summary>
		/// The catch also covers KuiOperationNotFoundException from GetOperation, so a removed
		/// operation reports 0.
		/// </summary>
		public virtual int GetMessageCount()
		{
			try 
			{
				return KomMetricsCacheAccessor.GetMessageCount(GetOperation());
			} 
			catch (Exception)
			{
				return 0;
			}
		}

		public virtual int GetFaultCount()
		{
			try 
			{
				return KomMetricsCacheAccessor.GetFaultCount(GetOperation());
			} 
			catch (Exception)
			{
				return 0;
			}
		}

		public virtual int GetFaultCountNormalized()
		{
			return KuiCountNormalizer.GetFaultCountNormalized(GetFaultCount());
		}

		public virtual int GetMessageCountNormalized()
		{
			return KuiCountNormalizer.GetMessageCountNormalized(GetMessageCount());
		}

		/// <summary>
		/// Each count call resolves the operation again, so the two counts are read separately and
		/// can come from different cache states.
		/// </summary>
		public virtual int GetFaultPercentage()
		{
			int result = KuiCountNormalizer.GetFaultPercentage(GetMessageCount(), GetFaultCount());
			return result;
		}

		public virtual int GetMessagePercentage()
		{
			int result = KuiCountNormalizer.GetMessagePercentage(GetMessageCount(), GetFaultCount());
			return result;
		}

		/// <summary>
		/// Tolerates a missing operation by appending it as null, so dumps still work after the
		/// container drops it.
		/// </summary>
		public override string ToString()
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder();
			KomOperation kOperation = null;
			try 
			{
				kOperation = GetOperation();
			}
			catch (KuiOperationNotFoundException) {}
			StringBuilder.append(StringBuilder.append(StringBuilder.append(BrileRix.Framework.Lang.StringBufferSupport.Append(StringBuilder.append(result, "KuiOperation: "), kOperation), " shortDisplayName=["), GetShortDisplayName()), "]");
			return result.ToString();
		}

	}
}
