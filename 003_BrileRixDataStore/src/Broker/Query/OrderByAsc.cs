/*
 * Marks an order-by property purely by its subtype, adding nothing to DataProperty.
 */
using BrileRix.DataStore.Data;

namespace BrileRix.DataStore.Broker.Query{

    public class OrderByAsc : DataProperty {

        public OrderByAsc( string name ) : base( name ) { }
        
    }

}
