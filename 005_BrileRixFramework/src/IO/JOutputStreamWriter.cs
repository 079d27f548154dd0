/*
 * Encodes text onto a JOutputStream by wrapping its NativeStream in a StreamWriter and registering
 * that writer with the JWriter base. With no charset name, StreamWriter writes UTF-8 without a
 * byte order mark. A named charset is resolved by StringSupport.GetEncoding.
 */
using System;
using System.IO;
using System.Text;

namespace BrileRix.Framework.IO
{
public class JOutputStreamWriter : JWriter
{
    private StreamWriter theStreamWriter;

    //This is only here for the next subclass inheritance.
    internal JOutputStreamWriter() { }

    public JOutputStreamWriter(JOutputStream stream, String charsetName)
    {
        CreateStream(stream, charsetName);
    }

    public JOutputStreamWriter(JOutputStream stream) 
    {
        CreateStream(stream, null);
    }

    private void CreateStream(JOutputStream stream, string charsetName)
    {
        if (charsetName != null)
        {
            // An unknown charset name throws JUnsupportedEncodingException.
            var enc = BrileRix.Framework.Lang.StringSupport.GetEncoding(charsetName);
            theStreamWriter = new StreamWriter(stream.NativeStream, enc);
        }
        else
        {
            theStreamWriter = new StreamWriter(stream.NativeStream);
        }

        this.SetWriter(theStreamWriter);
    }

    public virtual String GetEncoding()
    {
        // The writer's encoding is fixed at construction; WebName gives its standard name, such as
        // "utf-8".
        return theStreamWriter.Encoding.WebName;
    }
}
}
