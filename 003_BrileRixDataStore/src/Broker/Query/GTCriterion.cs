/*
 * Builds a SingleCriterion pairing a property with a value under Criterion.GT; every overload ends
 * in the BaseData constructor, which passes that operator to the base.
 */
using BrileRix.DataStore.Data;

namespace BrileRix.DataStore.Broker.Query {
	
	public class GTCriterion : SingleCriterion {
		
		public GTCriterion( BaseData name, BaseData value ) : base( name, value, Criterion.GT ) { }
		public GTCriterion( BaseData name, string value ) : this( name, new DataValue( value ) ) { }
		/// <summary>
		/// String names are wrapped as DataProperty and string, JDate or int values as DataValue
		/// before chaining.
		/// </summary>
		public GTCriterion( string name, string value ) : this( new DataProperty( name ), new DataValue( value ) ) { }
        public GTCriterion( string name, BrileRix.Framework.Util.JDate value ) : this( new DataProperty( name ), new DataValue( value ) ) { }
		public GTCriterion( string name, int value ) : this( new DataProperty( name ), new DataValue( value ) ) { }
        
	}
	
}
