/*
 * Serializes string-to-string maps in two forms. The binary form is a count int followed by UTF
 * key/value pairs, with -1 marking a null map, and ReadProperties reverses it. The XML form adds
 * each pair as an attribute on the creator.
 */
using XMLCreator = BrileRix.Xmlaccess.Xml.XMLCreator;
using IJMap = BrileRix.Framework.Util.IJMap;
using JIterator = BrileRix.Framework.Util.IJIterator;
using JMap_Entry = BrileRix.Framework.Util.IJMap_Entry;
using JHashMap = BrileRix.Framework.Util.JHashMap;
using IJDataOutput = BrileRix.Framework.IO.IJDataOutput;
using IJDataInput = BrileRix.Framework.IO.IJDataInput;

namespace BrileRix.Util.Logging {
using BrileRix.Framework; using BrileRix.Xmlaccess.Xml; using BrileRix.Framework.Lang; using BrileRix.Framework.Util;

// no state or instances, since everything is static
public class Utilities {
	
	private Utilities() {}
	
	public static void WriteProperties(IJDataOutput stream, IJMap props) {
		if (props == null) {
			// -1 marks a null map, while an empty map writes 0; ReadProperties returns null or an
			// empty map to match.
			stream.WriteInt(-1);
			return;
		}
		stream.WriteInt(props.Size());
		for (JIterator it = ((IJCollection)props.EntrySet()).Iterator(); it.HasNext();) {
		  JMap_Entry entry = (JMap_Entry)it.Next();    
			// Keys and values are cast to string, so a map holding other types fails here.
			stream.WriteUTF((string)entry.GetKey());
			stream.WriteUTF((string)entry.GetValue());
		}
	}
	
	public static IJMap ReadProperties(IJDataInput stream) {
		int size = stream.ReadInt();
		if (size < 0)
			return null;
		// size is the capacity hint, and the loop reads exactly size pairs.
		IJMap props = new JHashMap(size);
		for (int i = 0; i < size; ++i) {
			string key = stream.ReadUTF();
			string value = stream.ReadUTF();
			props.Put(key, value);
		}
		return props;
	}
	
	public static void WriteProperties(XMLCreator creator, IJMap properties) {
		if (properties == null)
			return;
		for (JIterator it = ((IJCollection)properties.EntrySet()).Iterator(); it.HasNext();) {
		  JMap_Entry entry = (JMap_Entry)it.Next();
			creator.AddAttr((string)entry.GetKey(), (string)entry.GetValue());
		}
	}

} // public class Utilities

} // namespace
