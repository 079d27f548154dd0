/*
 * Base for query operands that can render themselves as SQL and as XML.
 */
namespace BrileRix.DataStore.Broker.Query {
	using BrileRix.Xmlaccess.Xml;

	public abstract class BaseData : ObjectQuery {
		public abstract string ToSQL();

		public abstract void ToXML(XMLCreator xc);
	}
}
