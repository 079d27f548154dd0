namespace BrileRix.Util
{
	using System;
	/// <summary>
	/// Utility class for dealing with exceptions.
	/// </summary>
	public class ExceptionUtil
	{
		// as there is no state for this utility class, the constructor has been
		// made private to stop anyone from creating an instance of this class.
		private ExceptionUtil()
		{
			//nothing
		}

		/// <summary>
		/// Grabs the exception's message.  System exceptions are described
		/// in full, others by their message only.
		/// </summary>
		/// <param name="t"> throwable to interrogate </param>
		/// <returns> the resulting message </returns>
		public static string GetMessage(System.Exception t)
		{
			// SystemException gets its full ToString, including type and stack trace; any other
			// exception yields only its message.
			if (t is System.SystemException)
			{
				return t.ToString();
			}
			else if (t is System.SystemException)
			{
				return t.ToString();
			}
			else
			{
				return t.Message;
			}
		}
	}
}
