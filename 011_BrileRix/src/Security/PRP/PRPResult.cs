/*
 * Holds the policies or targets that a PRP call returns as list elements, together with a status
 * code, error text and SOAP fault fields. Results are written and read through the transport
 * converters.
 */
using System;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.Security.PRP.Transport;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Framework;

namespace BrileRix.Security.PRP
{
	[Serializable]
	public class PRPResult : JArrayList,PRPStatus
	{
		private int Status;

		private String ErrorInfo;

		private QName FaultCode;

		private String FaultReason;

		private String FaultDetail;

		public PRPResult() {
			// A new result counts as OK until SetStatus changes it.
			Status = PRPStatus_Constants.OK;
		}

		public PRPResult(Policy p) : this() {
			if (p != null) {
				Add(p);
			}
		}

		/// <summary>
		/// Unlike the other constructors, this one takes the status as given rather than defaulting
		/// it to OK.
		/// </summary>
		public PRPResult(int status) {
			Status = status;
		}

		public virtual void SetStatus(int status) {
			Status = status;
		}

		public virtual int GetStatus() {
			return Status;
		}

		public virtual String GetErrorInfo() {
			// Falls back to the fault reason, so a fault set only through SetFaultReason still
			// shows up as error info.
			return ErrorInfo != null ? ErrorInfo : FaultReason;
		}

		public virtual void SetErrorInfo(String errorInfo) {
			ErrorInfo = errorInfo;
		}

		public virtual Policy GetPolicy(int index) {
			// The cast throws InvalidCastException if the element at index is a Target rather than
			// a Policy.
			return (Policy) Get(index);
		}

		public virtual Policy GetPolicy() {
			return GetPolicy(0);
		}

		public virtual Target GetTarget(int index) {
			return (Target) Get(index);
		}

		public virtual Target GetTarget() {
			return GetTarget(0);

		}
		public virtual void ExportPolicy(JOutputStream @out) {
			// The type check applies only when more than one element is held; the export itself is
			// handed to StandardConverter.
			if (Size() > 1 && !(Get(0) is Policy)) {
				throw new System.NotSupportedException("cannot export: " + Support.ToString(Get(0).GetType().FullName) + 
					"- only a Policy result can be exported");
			}
			new BrileRix.Security.PRP.Transport.StandardConverter().ExportPolicy(@out, this);
		}

		public static PRPResult ImportPolicy(JInputStream @in) {
			PRPResult result = new PRPResult();
			PolicyConverter.ImportPolicy(@in, result);
			return result;
		}

		public virtual void SetFaultCode(QName s) {
			FaultCode = s;
		}

		public virtual void SetFaultReason(String s) {
			FaultReason = s;
		}

		public virtual void SetFaultDetail(String s) {
			FaultDetail = s;
		}

		public virtual QName GetFaultCode() {
			return FaultCode;
		}

		public virtual String GetFaultReason() {
			return FaultReason;
		}

		public virtual String GetFaultDetail() {
			return FaultDetail;
		}

		public virtual bool IsSOAPFault(){
			// Tests the fault code, not Status, so setting only a fault reason does not mark the
			// result as a fault.
			return FaultCode != null;
		}
	}
}
