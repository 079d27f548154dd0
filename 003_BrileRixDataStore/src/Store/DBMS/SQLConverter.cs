using System;

namespace BrileRix.DataStore.Store.DBMS
{
	/// <summary>
	/// Defines the API to use to convert an ObjectQuery XML expression to a
	/// valid SQL expression
	/// </summary>
	public interface SQLConverter
	{
		/// <summary>Converts a sql expression in canonical form to the required form</summary>
		/// <param name="expression">sql expression in non vendor specific form</param>
		/// <returns>sql expression transformed</returns>
		String Convert(String expression);

		/// <summary>Provides the type of dbms that this converter can understand</summary>
		String DatabaseType();
	}

}
