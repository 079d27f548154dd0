/*
 * Base exception for the UI model's lookup failures.
 */
using System;

namespace BrileRix.Products.Deved.Ui.Model
{
	[Serializable]
	public class KuiException : Exception
	{
		public KuiException(string message) : base(message)
		{
		}

		protected internal KuiException()
		{
		}
	}
}
