namespace BrileRix.Products.Deved.Model.Log
{
	/// <summary>
	///   Interface for querying Deved logs
	/// </summary>
	public interface KomQuery
	{
		/// <summary>
		///   Add another criterion, conjoined with it.
		///   <p />
		///   This may be called either before or after calling setCriterion.
		/// </summary>
		/// <param name="criterion">the new criterion</param>
		void AddConjunct(KomQueryCriterion criterion);
		/// <summary>
		///   Set the new criterion.
		///   <p />
		///   This may be called multiple times.
		/// </summary>
		/// <param name="criterion">the new criterion</param>
		void SetCriterion(KomQueryCriterion criterion);
		/// <summary>Get the current criterion</summary>
		/// <returns>current criterion</returns>
		KomQueryCriterion GetCriterion();
		/// <summary>
		///   Set the maximum number of entries that may be returned.
		///   <p />
		///   This may be called multiple times.
		///   <p />
		///   This is optional and described in {@link BrileRix.Products.Deved.Model.Log.KomQueryParam}.
		/// </summary>
		/// <param name="max">the new maximum</param>
		void SetMaximumReturned(int max);
		/// <summary>Get the current maximum number return</summary>
		/// <returns>current maximum return</returns>
		int GetMaximumReturned();
		/// <summary>
		///   Set the maximum number of entires that may be searched in order to find
		///   the returned entries.
		///   <p />
		///   This may be called multiple times.
		///   <p />
		///   This is optional and described in {@link BrileRix.Products.Deved.Model.Log.KomQueryParam}.
		/// </summary>
		/// <param name="max">the new maximum</param>
		void SetMaximumSearched(int max);
		/// <summary>Get the current maximum number searched</summary>
		/// <returns>current maximum return</returns>
		int GetMaximumSearched();
		/// <summary>
		///   Set the start time.
		///   <p />
		///   This may be called multiple times, subsequently overriding.
		///   <p />
		///   This is mandatory, and forms a bound on the time-based search.
		/// </summary>
		/// <param name="t">start time, in absolute milliseconds</param>
		void SetStartTime(long t);
		/// <summary>
		///   Get the start time.
		/// </summary>
		/// <returns>start time, in absolute milliseconds</returns>
		long GetStartTime();
		/// <summary>
		///   Set the end time.
		///   <p />
		///   This may be called multiple times, subsequently overriding.
		///   <p />
		///   This is mandatory, and forms a bound on the time-based search.
		/// </summary>
		/// <param name="t">start time, in absolute milliseconds</param>
		void SetEndTime(long t);
		/// <summary>
		///   Get the end time.
		/// </summary>
		/// <returns>end time, in absolute milliseconds</returns>
		long GetEndTime();
		/// <summary>
		///   Set the start id.
		///   <p />
		///   This is optional.
		///   <p />
		///   This is used with BrileRix.Metadata.OmConstants.SEARCH_NEWER, and is described in {@link BrileRix.Metadata.OmQueryParam}
		///   and {@link setStartInclusive}.
		/// </summary>
		/// <param name="id">start id</param>
		void SetStartId(string id);
		/// <summary>
		///   Get the start id
		/// </summary>
		/// <returns>start id</returns>
		string GetStartId();
		/// <summary>
		///   Set the end id.
		///   <p />
		///   This is optional.
		///   <p />
		///   This is used with BrileRix.Metadata.OmConstants.SEARCH_NEWER, and is described in {@link BrileRix.Metadata.OmQueryParam}
		///   and {@link setEndInclusive}.
		/// </summary>
		/// <param name="id">end id</param>
		void SetEndId(string id);
		/// <summary>
		///   Get the end id
		/// </summary>
		/// <returns>end id</returns>
		string GetEndId();
		/// <summary>
		///   Set whether the start is inclusive.
		///   <p />
		///   Inclusive means the entry with the starting value should be included.
		/// </summary>
		/// <param name="inclusive">
		///   true for inclusive, false for exclusive
		/// </param>
		void SetStartInclusive(bool inclusive);
		/// <summary>Get whether the start is inclusive</summary>
		/// <returns>true for inclusive, false for false</returns>
		bool IsStartInclusive();
		/// <summary>
		///   Set whether the end is inclusive.
		///   <p />
		///   Inclusive means the entry with the ending value should be included.
		/// </summary>
		/// <param name="inclusive">
		///   true for inclusive, false for exclusive
		/// </param>
		void SetEndInclusive(bool inclusive);
		/// <summary>Get whether the end is inclusive</summary>
		/// <returns>true for inclusive, false for exclusive</returns>
		bool IsEndInclusive();
		/// <summary>
		///   Set the search direction.
		///   <p />
		///   This is used with startId and endId, and is described in {@link BrileRix.Metadata.OmQueryParam}.
		/// </summary>
		/// <param name="direction">
		///   BrileRix.Metadata.OmConstants.SEARCH_OLDER or BrileRix.Metadata.OmConstants.SEARCH_NEWER
		/// </param>
		void SetSearchDirection(int direction);
		/// <summary>Get the search direction.</summary>
		/// <returns>
		///   BrileRix.Metadata.OmConstants.SEARCH_OLDER or BrileRix.Metadata.OmConstants.SEARCH_NEWER
		/// </returns>
		int GetSearchDirection();
		/// <returns>
		///   The string representation of the XML that defines the query. Corresponds
		///   to the DTD brilerix.omquery
		/// </returns>
		string ToXML();
		/// <summary>
		///   Executes the query.
		/// </summary>
		/// <returns>
		///   the query results
		/// </returns>
		KomQueryResult Execute();
	}
}
