/*
 * Builds a SingleCriterion for Criterion.LT, converting each argument form to a BaseData pair
 * before it reaches the base constructor.
 */
using BrileRix.DataStore.Data;

namespace BrileRix.DataStore.Broker.Query {
	
	public class LTCriterion : SingleCriterion {
		
		public LTCriterion( BaseData name, BaseData value ) : base( name, value, Criterion.LT ) { }
		public LTCriterion( BaseData name, string value ) : this( name, new DataValue( value ) ) { }
		/// <summary>
		/// A string name always becomes a DataProperty, while the string value becomes a DataValue.
		/// </summary>
		public LTCriterion( string name, string value ) : this( new DataProperty( name ), new DataValue( value ) ) { }
        public LTCriterion( string name, BrileRix.Framework.Util.JDate value ) : this( new DataProperty( name ), new DataValue( value ) ) { }
		public LTCriterion( string name, int value ) : this( new DataProperty( name ), new DataValue( value ) ) { }
        
	}
	
}
