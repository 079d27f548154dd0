/*
 * Walks a DataHolder tree depth-first, calling a handler for each holder and for each property, in
 * the order the holder's class lists them. A DataHolder value is followed as a reference. A list
 * value is treated as a list of DataHolders, each visited in turn. Any other value is reported as
 * a plain property. ProcessClass reports only holders, while Process also reports properties,
 * references and arrays, and passes a StringBuilder and a context object through the calls.
 */
using System.Text;
using BrileRix.Framework.Util;
using BrileRix.Util.Text;

namespace BrileRix.DataStore.Data {
	public class DataHolderReader {
		public interface ReaderClassEvents {
			StringBuilder StartClass(DataHolder dh);
			void          EndClass(StringBuilder sb, DataHolder dh);
		}
		public interface ReaderEvents : ReaderClassEvents {
			void          ReadProperty(StringBuilder sb, DataHolder dh, DataHolderProperty dhp, object context);
			object        StartReference(StringBuilder sb, DataHolder dh, DataHolderProperty dhp);
			void          EndReference(StringBuilder sb, DataHolder dh, DataHolderProperty dhp);
			object        StartArray(StringBuilder sb, DataHolder dh, DataHolderProperty dhp);
			void          EndArray(StringBuilder sb, DataHolder dh, DataHolderProperty dhp);
		}
		
		public static void ProcessClass(DataHolder dh, ReaderClassEvents reader) {
			reader.StartClass(dh);
			DataHolderClass dhc = dh.GetDataHolderClass();
			IJList props = dhc.GetProperties();
			for (int i = 0; i < props.Size(); i++) {
				DataHolderProperty dhp = (DataHolderProperty) props.Get(i);
				object o = dh.Get(dhp.GetName());
				// Scalar and null values are skipped here; only nested holders are visited.
				if (o is DataHolder ) {
					ProcessClass((DataHolder)o, reader);
				} else if (o is IJList) {
					IJList l = (IJList) o;
					for (int k = 0; k < l.Size(); k++) {
						// Each list element must be a DataHolder, or this cast throws
						// InvalidCastException.
						DataHolder child = (DataHolder) l.Get(k);
						ProcessClass(child, reader);
					}
				}
			}
			// EndClass gets null here because the builder StartClass returned is not kept.
			reader.EndClass(null, dh);
		}
		public static void Process(DataHolder dh, ReaderEvents reader) {
			Process(dh, reader, null);
		}
		public static void Process(DataHolder dh, ReaderEvents reader, object context) {
			StringBuilder sb = reader.StartClass(dh);
			// A null builder skips this holder's properties, its nested holders and its EndClass
			// call.
			if (sb == null) return;

			DataHolderClass dhc = dh.GetDataHolderClass();
			IJList props = dhc.GetProperties();
			for (int i = 0; i < props.Size(); i++) {
				DataHolderProperty dhp = (DataHolderProperty) props.Get(i);
				object o = dh.Get(dhp.GetName());
				if (o is DataHolder ) {
					object ctx = reader.StartReference(sb, dh, dhp);
					// The nested holder gets the context StartReference returned; this holder's
					// own context reaches only ReadProperty.
					Process((DataHolder)o, reader, ctx);
					reader.EndReference(sb, dh, dhp);
				} else if (o is IJList) {
					IJList l = (IJList) o;
					object ctx = reader.StartArray(sb, dh, dhp);
					for (int k = 0; k < l.Size(); k++) {
						DataHolder child = (DataHolder) l.Get(k);
						Process(child, reader, ctx);
					}
					reader.EndArray(sb, dh, dhp);
				} else {
					// Null values arrive here too, since null passes neither type test above.
					reader.ReadProperty(sb, dh, dhp, context);
				}
			}
			reader.EndClass(sb, dh);
		}
	}
}
