/*
 * Combines two criteria into one Criterion node tagged with Criterion.OR.
 */
using BrileRix.DataStore.Data;

namespace BrileRix.DataStore.Broker.Query {
	
	public class ORCriterion : Criterion {
		
		public ORCriterion( Criterion left, Criterion right ) : base( left, right, Criterion.OR ) { } 
		
	}
	
}
