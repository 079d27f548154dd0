/*
 * Reports an operation id that could not be found and carries that id for callers to read back.
 */
namespace BrileRix.Products.Deved.Ui.Model
{	
	using System;

	using BrileRix.Products.Deved.Ui.Common;

	[Serializable]
	public class KuiOperationNotFoundException : KuiException
	{
		private string OperationId;
		
		/// <summary>
		/// Uses KuiException's parameterless constructor, so the exception message is the default
		/// one and the id is available only through GetOperationId.
		/// </summary>
		protected internal KuiOperationNotFoundException(string operationId)
		{
			OperationId = operationId;
		}
		public virtual string GetOperationId()
		{
			return (OperationId);
		}
	}
}
