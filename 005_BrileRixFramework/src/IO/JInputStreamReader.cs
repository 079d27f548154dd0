/*
 * Decodes a JInputStream as text by wrapping its NativeStream in a StreamReader and registering
 * that reader with the JReader base. A null charset name keeps StreamReader's default UTF-8
 * decoding. Otherwise Encoding.GetEncoding resolves the name and throws ArgumentException for an
 * unknown one.
 */
using System;
using System.IO;
using System.Text;

namespace BrileRix.Framework.IO
{
public class JInputStreamReader : JReader
{
    private StreamReader theStreamReader;

    /// <summary>
    /// this is only common to the next subclass.
    /// </summary>
    internal JInputStreamReader() {}
	
    public JInputStreamReader(JInputStream stream) 
    {
        CreateStream(stream, null);
    }

    public JInputStreamReader(JInputStream stream, string charsetName)
    {
        CreateStream(stream, charsetName);
    }


    private void CreateStream(JInputStream stream, String charsetName)
    {
        if (charsetName != null)
        {
            var enc = Encoding.GetEncoding(charsetName);
            theStreamReader = new StreamReader(stream.NativeStream, enc);
        }
        else
        {
            theStreamReader = new StreamReader(stream.NativeStream);
        }

        this.SetReader(theStreamReader);
    }

    public virtual String GetEncoding()
    {
        // CurrentEncoding can change on the first read when a byte order mark is detected, so the
        // result may differ before and after reading.
        return theStreamReader.CurrentEncoding.WebName;
    }
}
}
