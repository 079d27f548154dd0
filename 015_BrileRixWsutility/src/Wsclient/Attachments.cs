using System; 
using System.Xml;
using System.IO;
using Microsoft.Web.Services;
using Dime = Microsoft.Web.Services.Dime;
using Microsoft.Web.Services.Dime;
using BrileRix.Framework.Mail.Internet;
using BrileRix.Framework.IO;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Util;
using BrileRix.Wsutility.Messaging.Basic;
using BrileRix.Wsutility.Messaging.Messages;

namespace BrileRix
{
    namespace Wsutility.Wsclient
    {
        /// <summary>
        /// The attachments class provides convenience methods for creating
        /// and manipulating SOAP messages with attachments.
        /// Messages are serialized by DIME (Direct Internet Message Encapsulation)
        /// for encoding multipart messages.
        /// <pre>
        /// DIME version 100, defined under option bits are:
        ///
        ///    3 2 1 0 9 8 7 6 5 4 3 2 1 0 9 8 7 6 5 4 3 2 1 0 9 8 7 6 5 4 3 2 1 0
        ///   |VER  |MB|ME|CF|Type Ft|R|  Reserved   |               "ID LENGTH"               |
        ///   |           Options length              |                Type Length              |
        ///   |           ID (variable length)         |               Type (variable length)           |
        ///   |                        ... Data ...     ||     ... Data ...      |
        ///
        /// where:
        ///     - VER is the version, if any.
        ///     - MB and ME indicate the first and last attachments.
        ///     - IL is Identifier Length specified in NETWORK order and only valid if
        ///       Options Present is 1, otherwise that length and the Options
        ///       Field both default to 0
        ///     - CF indicates Continuation Follows
        ///     - Type FT is one of:
        ///             - Unknown = 0x00,
        ///             - MediaType = 0x01,
        ///             - AbsoluteUri = 0x02,
        ///             - UnchangedMediaType = 0x03
        ///
        ///     - Reserved is 0
        ///     - TL is Type Length specified in NETWORK order
        ///     - Payload: should adhere to above.
        /// </pre>
        /// http://www.ietf.org/internet-drafts/draft-nielsen-dime-02.txt
        /// </summary>
        public class Attachments
        {
            private const string ENVELOPE_URI                = "http://schemas.xmlsoap.org/soap/envelope/";
            private const string DEFAULT_MEDIA_TYPE          = "application/octet-stream";
            private const string DIME_MEDIA_TYPE             = "application/dime";
            private const string SOAP_MEDIA_TYPE             = "text/xml";

            private DimeAttachmentCollection _theCollection  = null;
            private string rootEncoding                       = null;
            private string NAME_TAG                          = "name";
            private string ATTACHMENTS_LOCAL                 = "attachments";
            private string HEADER_TAG                        = "ap:header";
            private string ATTACHMENT_TAG                    = "ap:attachment";

            private System.Collections.Hashtable _attachmentCache = new System.Collections.Hashtable();

            /// <summary>
            /// Constructor created by <code>WSResponse.getAttachments()</code>
            /// </summary>
            /// <param name="hdrs"></param>
            /// <param name="bytes"></param>
            public Attachments (JInternetHeaders hdrs, byte[] bytes)
            {
                System.IO.Stream str     = ((JInputStream) new JByteArrayInputStream(bytes)).NativeStream;
                DimeReader       reader  = new DimeReader(str);
                _theCollection           = new DimeAttachmentCollection(reader);
            }

            /// <summary>
            /// Constructor created by <code>WSResponse.getAttachments()</code>
            /// </summary>
            /// <param name="hdrs"></param>
            /// <param name="theStream"></param>
            public Attachments (JInternetHeaders hdrs, System.IO.Stream theStream)
            {
                DimeReader reader   = new DimeReader(theStream);
                _theCollection      = new DimeAttachmentCollection(reader);
            }

            /// <summary>
            /// Constructor using a byte array.  The bytes are wrapped in an attachment.
            /// </summary>
            /// <param name="bytes"></param>
            public Attachments (byte[] bytes)
            {
                _theCollection      = new DimeAttachmentCollection();
                System.IO.Stream st = new System.IO.MemoryStream(bytes);
                DimeAttachment da   = new DimeAttachment(ENVELOPE_URI, TypeFormatEnum.AbsoluteUri, st);
                _theCollection.Add (da);

             }

            /// <summary>
            /// Constructor with a single filename argument.  Opens the file.
            /// </summary>
            /// <param name="fn"></param>
            public Attachments (string fn)
            {
                FileStream   fs     = new FileStream (fn, FileMode.Open, FileAccess.Read, FileShare.Read);
                DimeReader   reader = new DimeReader  (fs);
                _theCollection      = new DimeAttachmentCollection(reader);

            }

            /// <summary>
            /// Creates an instance for a message; the message is not read.
            /// </summary>
            /// <param name="msg"></param>
            public Attachments (Message msg)
            {

            }

            /// <summary>
            /// Returns the number of attachments in the collection less the SOAP envelope.
            /// </summary>
            /// <returns>Returns the number of attachments in the collection less the SOAP envelope.</returns>
            public int GetAttachmentCount()
            {
                // Index 0 always holds the SOAP envelope, so it is not counted; an empty
                // collection yields -1.
                return _theCollection.Count - 1;
            }

            /// <summary>
            /// Returns an input stream over the root message attachment (the SOAP Envelope)
            /// </summary>
            /// <returns>An input stream over the root message attachment (the SOAP Envelope)</returns>
            public JInputStream GetMainInputStream()
            {
                // Part 0 is the root envelope; the stream is served from the byte cache once it
                // has been read.
                Stream retval = getAttachmentStream (0);
                return new NativeInputStream (retval);
            }

            /// <summary>
            /// Returns the content type for the root message attachment
            /// </summary>
            /// <returns>The content type for the root message attachment</returns>
            public string GetMainContentType()
            {
                // Throws if the collection is empty, since there is no root part to inspect.
                DimeAttachment da = _theCollection[0];
                return GetMediaType (da);
            }

            /// <summary>
            /// Returns a stream that can be used to read out the bytes for the part number given by the index,
            /// or a byte array if the message stream has already been created.
            /// </summary>
            /// <param name="partNum">index of the result</param>
            private Stream getAttachmentStream (int partNum)
            {
                MemoryStream retval = null;
                byte[]       buffer = null;
                // DIME attachment streams can be read only once, so each part is buffered the
                // first time and later calls read the cached bytes.
                if (_attachmentCache.Contains (partNum))
                {
                    buffer  = (byte[]) _attachmentCache [partNum];
                    // The MemoryStream is read-only so callers cannot alter the cached bytes.
                    retval  = new MemoryStream(buffer, false);
                }
                else
                {
                    DimeAttachment    da = _theCollection[partNum];
                    Stream          stre = da.Stream;
                    // Assumes the attachment stream reports its Length; reads repeat until the
                    // buffer is filled, and the cast limits a part to int range.
                    buffer               = new byte     [stre.Length];

                    int total = 0, n;
                    while (total < buffer.Length && (n = stre.Read(buffer, total, buffer.Length - total)) > 0)
                        total += n;
                    retval               = new MemoryStream (buffer, false);
                    // The cache key is the part index, so any change to the collection order must
                    // clear the cache, as SetRootPart does.
                    _attachmentCache.Add(partNum, buffer);
                }

                return retval;

            }

            /// <summary>
            /// Returns the bytes that comprise the root document part
            /// </summary>
            /// <returns></returns>
            public byte[] GetRootPartBytes()
            {
                return FileUtil.CopyToBytes (GetMainInputStream());
            }

            /// <summary>
            /// The DIME attachment has no encoding for the root part.  This method returns null.
            /// </summary>
            /// <returns>null</returns>
            public string GetRootPartEncoding()
            {
                return null;
            }

            /// <summary>
            /// The DIME content type
            /// </summary>
            /// <returns></returns>
            public string GetContentType()
            {
                return DIME_MEDIA_TYPE;
            }

            /// <summary>
            /// This method tells us if the message is multipart
            /// </summary>
            /// <param name="id"></param>
            /// <returns></returns>
            public static bool IsMultipart (string id)
            {
                // Throws on a null id; a prefix match also accepts values carrying parameters,
                // such as "application/dime; ...".
                if (id.StartsWith (DIME_MEDIA_TYPE)) 
                    return true;
                return false;
            }

            /// <summary>
            /// Sets the root part of the message.  Will destroy the instance.
            /// </summary>
            /// <param name="o"></param>
            public void SetRootPart (DocumentInstance o)
            {
                SetRootPart (o.GetSource(), o.GetEncoding());
            }

            /// <summary>
            /// Sets the root part of the message.  Will destroy the instance.
            /// </summary>
            /// <param name="content"></param>
            public void SetRootPart (byte[] content, string encodingIgnored)
            {
                // Cached buffers are keyed by index and would no longer match once the root part
                // is replaced.
                _attachmentCache.Clear();
                DimeAttachment da  = new DimeAttachment(ENVELOPE_URI, TypeFormatEnum.AbsoluteUri, ((JInputStream)new JByteArrayInputStream(content)).NativeStream);
                DimeAttachmentCollection _newCollection     = new DimeAttachmentCollection();
                _newCollection.Add(da);
                // Drops the old root at index 0 and copies the rest after the new root, so the
                // envelope always stays first. Throws if the collection is empty.
                _theCollection.RemoveAt(0);
                System.Collections.IEnumerator theEnm   = _theCollection.GetEnumerator();
                while (theEnm.MoveNext())
                {
                    _newCollection.Add ((DimeAttachment) theEnm.Current);
                }
                _theCollection  = _newCollection;
           }

            /// <summary>
            /// Directly serializes the message into the output stream using Microsoft's DimeWriter.
            /// </summary>
            /// <param name="outStream"></param>
            public void WriteTo(JOutputStream outStream)
            {
                int iter                              = 0;
                DimeWriter  writer                    = new DimeWriter(outStream.NativeStream);
                System.Collections.IEnumerator enm    = _theCollection.GetEnumerator();
                while (enm.MoveNext())
                {
                    DimeAttachment current      = (DimeAttachment) enm.Current;
                    DimeRecord    record;
                    // Uses the cache-aware stream because the attachment's own stream may already
                    // have been consumed.
                    JInputStream  instre        = new NativeInputStream(getAttachmentStream(iter++));
                    JOutputStream        outstr;
                    // iter has already been incremented, so this is true for every part except the
                    // last; the last part must be written with LastRecord to set the DIME
                    // message-end flag.
                    if (iter < _theCollection.Count)
                        record  = writer.NewRecord (current.Id, current.Type, current.TypeFormat, -1);
                    else
                        record  = writer.LastRecord(current.Id, current.Type, current.TypeFormat, -1);
                    outstr  = new NativeOutputStream ((Stream) record.BodyStream);
                    ByteOutputStream.CopyToStream(instre, outstr);
                    record.Close();
                    instre.Close();
                }
                writer.Close();
            }

            /// <summary>
            /// A method to print a manifest of the attachment instances.   Used when the
            /// attachments are being mimed into an HTTP message.
            /// </summary>
            /// <returns></returns>
            public DocumentInstance BuildManifest()
            {
                XmlDocument  doc    = DocumentInstanceFactory.NewDocument();
                // The manifest root lives in the "ap" namespace; child elements use the same URI
                // with prefixed names.
                XmlElement   elem   = BrileRix.Xmlaccess.Xml.DOM.CreateElementWithNamespaceDecl (doc, "http://namespace.brilerix.com/amf", "ap", ATTACHMENTS_LOCAL);
                doc.AppendChild(elem);
                try
                {
                    // Starts at 1 so that the SOAP envelope at index 0 is left out of the
                    // manifest.
                    for (int i = 1; i < _theCollection.Count; i++)
                    {
                        DimeAttachment da = _theCollection[i];
                        XmlElement attach = doc.CreateElement (ATTACHMENT_TAG, "http://namespace.brilerix.com/amf");
                        elem.AppendChild (attach);
                        XmlElement header = doc.CreateElement (HEADER_TAG, "http://namespace.brilerix.com/amf");
                        header.SetAttribute (NAME_TAG, "Content-Type");
                        header.AppendChild (doc.CreateTextNode(da.Type));
                        attach.AppendChild (header);

                        header = doc.CreateElement (HEADER_TAG, "http://namespace.brilerix.com/amf");
                        header.SetAttribute (NAME_TAG, "Content-ID");
                        header.AppendChild (doc.CreateTextNode(da.Id));
                        attach.AppendChild (header);

                        header = doc.CreateElement (HEADER_TAG, "http://namespace.brilerix.com/amf");
                        header.SetAttribute (NAME_TAG, "Content-Length");
                        header.AppendChild (doc.CreateTextNode(getAttachmentStream(i).Length.ToString()));
                        attach.AppendChild (header);


                    }
                }
                catch (Exception e)
                {
                    // A failure is recorded as text inside the manifest instead of being thrown,
                    // so callers always receive a document, which may be partial.
                    elem.AppendChild (doc.CreateTextNode ("Exception creating manifest:" + e));
                }
                return DocumentInstanceFactory.Create (doc, false);
            }

            /// <summary>
            /// Get the DocumentInstance of the first MIME part
            /// </summary>
            /// <returns></returns>
            public DocumentInstance GetRootPartDocument()
            {
                DocumentInstance retval = DocumentInstanceFactory.Create (new NativeInputStream(getAttachmentStream(0)), false);
                return retval;
            }

            /// <summary>
            /// Writes out the message using the internet message standard.
            /// </summary>
            /// <param name="os"></param>
            public void WriteWithHeaders(JOutputStream os)
            {
                DimeAttachment currentDA;
                int              iter        = 0;
                StreamWriter     writer      = new StreamWriter (os.NativeStream);
                System.Collections.IEnumerator enm = _theCollection.GetEnumerator();
                while (enm.MoveNext())
                {
                    currentDA   = (DimeAttachment) enm.Current;
                    // Each part is written as its Id, Type and TypeFormat on separate lines
                    // followed by its body decoded as text.
                    StreamReader reader  = new StreamReader(getAttachmentStream(iter++));
                    writer.WriteLine (currentDA.Id);
                    writer.WriteLine (currentDA.Type);
                    writer.WriteLine (currentDA.TypeFormat);
                    writer.WriteLine (reader.ReadToEnd());
                    reader.Close();
                }

                writer.Close();
            }

            /// <summary>
            /// Returns a string representation of the Attachment part at the index given.
            /// </summary>
            /// <param name="index">an index from 0 - getAttachmentCount()</param>
            /// <returns></returns>
            public string GetBodyString (int index)
            {
                // Public indexes skip the envelope: index 0 here is collection entry 1. The lookup
                // also throws early when the index is out of range.
                DimeAttachment da       = _theCollection[index+1];
                StreamReader   reader   = new StreamReader (getAttachmentStream(index+1));
                string retval           = reader.ReadToEnd();
                reader.Close();
                return retval;
            }

            /// <summary>
            /// Returns a string representation of the Attachment part with the ID given.
            /// </summary>
            /// <param name="id">the ID (Content-ID) part of the attachment.</param>
            /// <returns>A string body from the attachment referenced by the ID part of the attachment</returns>
            public string GetBodyString (string id)
            {
                if (!_theCollection.Contains (id))
                    throw new ArgumentException ("Attachment not in message");
                // Subtracts 1 to turn a collection position into the public index, which
                // GetBodyString(int) then adds back.
                return GetBodyString (_theCollection.IndexOf (id) - 1);
            }

            /// <summary>
            /// Returns a string representation of the Attachment part at the index given.
            /// </summary>
            /// <param name="index">an index from 0 - getAttachmentCount() </param>
            /// <returns>A string body from the attachment referenced by the ID part of the attachment</returns>
            public string GetContentString (int index)
            {
                return GetBodyString(index);
            }

            /// <summary>
            /// Returns a string representation of the Attachment part with the ID given.
            /// </summary>
            /// <param name="id">the ID (Content-ID) part of the attachment.</param>
            /// <returns>A string body from the attachment referenced by the ID part of the attachment</returns>
            public string GetContentString(string id)
            {
                return GetBodyString(id);
            }


		
            /// <remarks>
            /// These convenience method turn the DimeAttachment types to recognizable
            /// MIME types.
            /// </remarks>

            private string GetMediaType(DimeAttachment attach) 
            {
                string type        =  attach.Type;
                string mediaType   =  null;
                switch (attach.TypeFormat) 
                {
                    case TypeFormatEnum.AbsoluteUri:
                    {
                        // Only the SOAP envelope URI maps to text/xml; any other absolute URI type
                        // falls back to octet-stream.
                        if (type.Equals (ENVELOPE_URI))
                            mediaType = SOAP_MEDIA_TYPE;
                        else
                            mediaType = DEFAULT_MEDIA_TYPE;
                        break;
                    }
                    case TypeFormatEnum.MediaType:
                    {
                        mediaType = type;
                        break;
                    }
                    case TypeFormatEnum.Unknown:
                    case TypeFormatEnum.None:
                    {
                        mediaType =  DEFAULT_MEDIA_TYPE;
                        break;
                    }
                    // An "unchanged" format takes its type from a previous chunk, and no type is
                    // available here, so the format is rejected.
                    case TypeFormatEnum.Unchanged:
                        default:
                        throw new System.InvalidOperationException();
                }
                return mediaType;
            }
    
            /// <summary>
            /// Returns null; no part list is built from the attachments.
            /// </summary>

            public MessagePartList GetPartList ()
            {
                return null;

            }

            /// <summary>
            /// Returns a byte array of the attachment.  Useful when chunking, streaming or staging
            /// is not possible.
            /// </summary>
            /// <returns>A byte array binary representation of this attachment, useful when chunking or streaming is not available.</returns>
            public byte[] GetBytes()
            {
                JByteArrayOutputStream bo   = new JByteArrayOutputStream();
                // Uses the line-oriented WriteWithHeaders format, not DIME, so these bytes cannot
                // be parsed back with DimeReader.
                WriteWithHeaders(bo);
                return bo.ToByteArray();
            }



        }
    }
}
