using System;
using BrileRix.Framework;
using BrileRix.Util.Text;
namespace BrileRix.Timerutil
{
	/// <summary>
	/// The exception class for the timer utility.
	/// </summary>
	[Serializable]
	public class AgentTimerException : System.SystemException
	{
		private string MMessId;
		private object[] MParams;
		private static TextManager SErrors;

	

		/// <summary>
		/// When an inner exception is given, its message is appended directly after mess with no
		/// separator.
		/// </summary>
		public AgentTimerException(string mess, Exception t):base((t == null)?(mess):(Support.ToString(mess) + Support.ToString(t.Message)))
		{
			_AP_Init();
		}

		/// <summary>
		/// A null message id is rejected, and null params become an empty array, so
		/// GetMessageParams never returns null for this form.
		/// </summary>
		public AgentTimerException(string messId, object[] @params)
		{
			_AP_Init();
			if (messId == null)
				throw new System.ArgumentException("null argument in AgentTimerException constructor");
			if (@params == null)
				@params = new object[0];
			MMessId = messId;
			MParams = @params;
		}

		public virtual string GetMessageId()
		{
			return MMessId;
		}

		public virtual object[] GetMessageParams()
		{
			return MParams;
		}

		/// <summary>
		/// When a message id is set, the text is looked up by it on each read, so it follows the
		/// current error resources rather than the text passed to the base constructor; without an
		/// id, that text is returned.
		/// </summary>
		public override string Message
		{
			get 
			{
				if (MMessId == null)
				{
					return base.Message;
				}
				return SErrors.GetFormatted(MMessId, MParams);
			
			} 
		}

		private void _AP_Init()
		{
			MMessId = null;
			MParams = null;
		}
		/// <summary>
		/// Binds the shared error text manager once, before any instance can format its message.
		/// </summary>
		static AgentTimerException()
		{
			SErrors = Package.Errors;
		}
	}
}
