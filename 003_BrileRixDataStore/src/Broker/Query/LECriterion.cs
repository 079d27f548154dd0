/*
 * Builds a SingleCriterion for Criterion.LE, reducing each overload to a BaseData name and value
 * before calling the base constructor.
 */
using BrileRix.DataStore.Data;

namespace BrileRix.DataStore.Broker.Query {
	
	public class LECriterion : SingleCriterion {
		
		public LECriterion( BaseData name, BaseData value ) : base( name, value, Criterion.LE ) { }
		/// <summary>
		/// Only the value is wrapped here; the name stays whatever BaseData the caller supplies.
		/// </summary>
		public LECriterion( BaseData name, string value ) : this( name, new DataValue( value ) ) { }
		public LECriterion( string name, string value ) : this( new DataProperty( name ), new DataValue( value ) ) { }
        /// <summary>
        /// A JDate value becomes a DataValue just like strings and ints.
        /// </summary>
        public LECriterion( string name, BrileRix.Framework.Util.JDate value ) : this( new DataProperty( name ), new DataValue( value ) ) { }
		public LECriterion( string name, int value ) : this( new DataProperty( name ), new DataValue( value ) ) { }
        
	}
	
}
