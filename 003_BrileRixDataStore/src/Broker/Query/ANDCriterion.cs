namespace BrileRix.DataStore.Broker.Query
{
	/// <summary>
	/// Joins two conditions that must both hold; it adds only the fixed third argument passed to
	/// Criterion.
	/// </summary>
	public class ANDCriterion : Criterion
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="left">Left <code>Criterion</code></param>
        /// <param name="right">Right <code>Criterion</code></param>
        /// <see cref="Criterion"></see>
        public ANDCriterion(Criterion left, Criterion right)
            : base(left, right, Criterion.AND)
        {
        }
    }
}
