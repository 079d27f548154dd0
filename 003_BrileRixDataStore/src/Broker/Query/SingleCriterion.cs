/*
 * Comparison node that limits both operands to BaseData and passes the operator code through to
 * Criterion.
 */
namespace BrileRix.DataStore.Broker.Query {

	public class SingleCriterion : Criterion {
		public SingleCriterion(BaseData name, BaseData value, int operation) 
				: base(name, value, operation) {
		}
	}
}
