/*
 * Marks an order-by property through its subtype alone; the constructor just forwards the name.
 */
using BrileRix.DataStore.Data;

namespace BrileRix.DataStore.Broker.Query{

    public class OrderByDesc : DataProperty {

        public OrderByDesc( string name ) : base( name ) { }
        
    }

}
