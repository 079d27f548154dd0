/*
 * Holds output settings shared by concrete transformers and turns transformed output into bytes.
 * The property map starts with defaults, and callers can change single entries or merge a whole
 * set. Writers built through createWriter use the current settings, so settings must be changed
 * before the writer is created.
 */
using System.IO;
using System.Xml.Xsl;

using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Xmlaccess {
  internal abstract class BaseXSLTTransformer : AbstractXSLTTransformer {

    private Properties m_props;

    /// <summary>
    /// Defaults: XML declaration written, UTF-8 encoding, no indenting.
    /// </summary>
    internal BaseXSLTTransformer(){
      m_props = new Properties();
      m_props.SetProperty("omit-xml-declaration","no");
      m_props.SetProperty("encoding","UTF-8");
      m_props.SetProperty("indent","off");
    }

    /// <summary>
    /// Merges entries through SetOutputProperty, so keys not in oformat keep their current values.
    /// </summary>
    public override void SetOutputProperties(Properties oformat) {
      IJEnumerator x = oformat.PropertyNames();
      while (x.HasMoreElements()) {
        string key = (string) x.NextElement();
        SetOutputProperty(key, oformat.GetProperty(key));
      }
    }

    /// <summary>
    /// A clone is returned, so changes the caller makes do not reach this transformer's settings.
    /// </summary>
    public override Properties GetOutputProperties() {
      return (Properties)m_props.Clone();
    }

    public override void SetOutputProperty(string name, string value) {
      m_props.SetProperty(name, value);
    }

    public override string GetOutputProperty(string name)
    {
      return m_props.GetProperty(name);
    }

    public override void SetSynchronized(bool sync){}

    protected XMLWriter createWriter(Stream ostrm) {
      return XMLWriter.create(ostrm, m_props);
    }

    protected XMLWriter createWriter(TextWriter writer) {
      return XMLWriter.create(writer, m_props);
    }

    /// <summary>
    /// Removes a leading UTF-8 byte order mark. Example: a stream holding EF BB BF 3C gives a
    /// one-byte array {3C}.
    /// </summary>
    protected static byte[] getBytes(MemoryStream strm) {
      strm.Seek(0,SeekOrigin.Begin);
      long len = strm.Length;
      if (len >= 3) {
        byte q = (byte)strm.ReadByte();
        byte r = (byte)strm.ReadByte();
        byte s = (byte)strm.ReadByte();
        if(q==0xEF && r==0xBB && s==0xBF) {
          byte[] bytes = new byte[len-3];
          // After the three reads the position is 3, so this reads the len-3 bytes that follow the
          // mark.
          strm.Read(bytes,0,bytes.Length);
          return bytes;
        }
      }
      // With fewer than three bytes or no mark, ToArray returns the whole buffer whatever the
      // current position is.
      return strm.ToArray();
    }
  }
}
