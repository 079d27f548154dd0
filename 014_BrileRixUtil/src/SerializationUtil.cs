using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace BrileRix.Util
{
	/// <summary>
	/// Utility to help serialize objects to byte arrays and deserialize
	/// back into objects.
	/// </summary>
	public class SerializationUtil
	{
		/// <summary>
		/// Serializes an object into a byte array.
		/// </summary>
		/// <param name="obj">Object to be serialized.</param>
		/// <returns>Object representation in a byte array.</returns>
		public static byte[]  Serialize(Object obj)
		{     
			MemoryStream serialStream = new MemoryStream();

			BinaryFormatter bf = new BinaryFormatter();
			// Every object in the graph must be serializable, otherwise BinaryFormatter throws
			// SerializationException.
			bf.Serialize(serialStream, obj);
        
			serialStream.Close();
			
			// MemoryStream.ToArray still returns the written bytes after Close.
			return serialStream.ToArray();
		}

		/// <summary>
		/// Deserializes a byte array into an object.
		/// </summary>
		/// <param name="bytes">Byte array to be deserialized.</param>
		/// <returns>Object representation of the byte array.</returns>
		public static object  Deserialize(byte[] bytes)
		{               
			// A null array makes the MemoryStream constructor throw ArgumentNullException.
			MemoryStream serialStream = new MemoryStream(bytes);

			BinaryFormatter bf = new BinaryFormatter();
			
			Object obj = bf.Deserialize(serialStream);
			
			serialStream.Close();           

			return obj;
		}
	}
}
