/*
 * A PRPException subtype that passes a cause, a reason code or a message straight to its base and
 * adds nothing else.
 */
using System;

namespace BrileRix.Security.PRP
{
	[Serializable]
	public class PRPStubException : PRPException
	{
		public PRPStubException(Exception t) : base(t) {
		}

		public PRPStubException(Exception t, int r) : base(t, r) {
		}

		public PRPStubException(int r) : base(r) {
		}

		public PRPStubException(String s) : base(s) {
		}
	}
}
