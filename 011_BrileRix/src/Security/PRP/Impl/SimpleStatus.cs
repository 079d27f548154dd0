/*
 * Carries the outcome of an operation as a numeric status with optional error text, plus a
 * separate SOAP fault code, reason and detail.
 */
using BrileRix.Xmlaccess.Xml;
using BrileRix.Security;
using BrileRix.Security.PRP;
using BrileRix.Framework;
using BrileRix.Framework.Util;
namespace BrileRix.Security.PRP.Impl
{
	public class SimpleStatus:PRPStatus
	{
		private const int STATUS_OK = 1;
		private int Status;
		private string ErrorInfo;
		private QName FaultCode;
		private string FaultReason;
		private string FaultDetail;
		
		/// <summary>
		/// Defaults to STATUS_OK (1); ToString prints "ok" only for that value and "error:"
		/// followed by the info otherwise.
		/// </summary>
		public SimpleStatus() : base()
		{
			Status = STATUS_OK;
		}

		public SimpleStatus(int status)
		{
			Status = status;
		}
		
		public SimpleStatus(int status, string errorInfo)
		{
			Status = status;
			ErrorInfo = errorInfo;
		}
		
		public virtual int GetStatus()
		{
			return Status;
		}
		
		public virtual string GetErrorInfo()
		{
			return ErrorInfo;
		}
		
		public virtual void SetErrorInfo(string errorInfo)
		{
			ErrorInfo = errorInfo;
		}
		
		public override string ToString()
		{
			if (Status == STATUS_OK)
				return "ok";
			else
				return "error:\n" + Support.ToString(ErrorInfo);
		}
		
		public virtual void SetFaultCode(QName s)
		{
			FaultCode = s;
		}
		
		public virtual void SetFaultReason(string s)
		{
			FaultReason = s;
		}
		
		public virtual void SetFaultDetail(string s)
		{
			FaultDetail = s;
		}
		
		public virtual QName GetFaultCode()
		{
			return FaultCode;
		}
		
		public virtual string GetFaultReason()
		{
			return FaultReason;
		}
		
		public virtual string GetFaultDetail()
		{
			return FaultDetail;
		}
		
		//note: use this method to avoid casting
		public virtual bool IsSOAPFault()
		{
			// Depends only on the fault code, not on Status, so a status of STATUS_OK can still
			// report a fault.
			return FaultCode != null;
		}
	}
}
