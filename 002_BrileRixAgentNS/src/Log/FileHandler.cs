/*
 * Writes log records to a file or to standard output ("-"), set up from an XML configuration
 * element. Configure parses the element into a ConfigContext and normalizes its path and charset.
 * It then either reuses a FileInstance that the log facility already holds under that filename, so
 * several handlers share one open stream, or opens a new one and registers it. ResolveFile handles
 * a shared file whose content type differs from the requested one. A FileInstance writes a byte
 * order mark and a header only when the file is new, then appends each encoded record followed by
 * the line separator.
 */
using System;
using System.IO;
using System.Xml;
using BrileRix.Framework.IO;
using BrileRix.Framework.Text;
using BrileRix.Framework.Lang;
using BrileRix.Util;
using BrileRix.Framework;
using BrileRix.AgentNS;
using BrileRix.AgentNS.BackplaneNS.Intrinsics;
using BrileRix.AgentNS.BackplaneNS;
using BrileRix.Protocol.Mime;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
namespace BrileRix.AgentNS.Log {
	public class FileHandler : LogHandler, AgentConfigurable {
		/// <summary>
		/// Big-endian byte order marks, written by WriteBOM only at the start of a new or empty
		/// file.
		/// </summary>
		private static readonly byte [] UTF16_BOM = {(byte)(0xfe), (byte)(0xff)};
		private static readonly byte [] UTF32_BOM = {(byte)(0), (byte)(0), (byte)(0xfe), (byte)(0xff)};
		/// <summary>
		/// The opening root tag is left without its closing "&gt;" so that AddXmlLang can still
		/// append an xml:lang attribute before WriteDecl closes it.
		/// </summary>
		private static readonly String LOG_TAG_OPEN_PARTIAL = ("<" + "ap" + ":logEntries xmlns:" + "ap" + "=\"" + "http://namespace.brilerix.com/amf") + "\"";
		private static readonly String LOG_TAG_CLOSE = "</" + "ap" + ":logEntries>";
		private const String DEFAULT_CONTENT_TYPE = "text/xml; charset=utf-8";
		private const String XHTML_PUBLIC_ID = "-//W3C//DTD XHTML 1.0 Transitional//EN";
		private const String XHTML_SYSTEM_ID = "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd";
		private const String XHTML_NS = "http://www.w3.org/1999/xhtml";
		private const String HTML_PUBLIC_ID = "-//W3C//DTD HTML 4.01 Transitional//EN";
		private const String HTML_SYSTEM_ID = "http://www.w3.org/TR/html4/loose.dtd";
		/// <summary>
		/// Taken from the system property once; each FileInstance encodes it into its own charset
		/// as Sep.
		/// </summary>
		private static readonly String LINE_SEP = JSystem.GetProperty("line.separator");
		/// <summary>
		/// Shared with every other handler configured on the same normalized filename, through the
		/// log facility's registry.
		/// </summary>
		private FileInstance File;

		public FileHandler() {}
		public FileHandler(AgentConfig conf, XmlNode root) {
			this.Configure(conf, root);
		}
		public override String GetHandlerName() {
			return "file://" + Support.ToString(this.File.GetFilename());
		}
		public override void  Log(Context ctx, Action action, LogRecord rec) {
			this.File.Log(ctx, action, rec);
		}
		public virtual String GetEncoding() {
			// After Open this is the normalized, upper-cased charset name, such as "UTF-16", not
			// the big-endian encoding name used for writing.
			return this.File.ContentType.GetParam("charset");
		}
		/// <summary>
		/// Two forms are accepted: an element holding only the filename as text, with an optional
		/// encoding attribute, or one with amf-namespace children filename, contentType,
		/// contentLanguage and generateDecls. A repeated child is reported as a duplicate and only
		/// the first is kept.
		/// </summary>
		public virtual void  Configure(AgentConfig conf, XmlNode root) {
			this.BaseConfigure(conf, root);
			FileHandler.ConfigContext ctx = new FileHandler.ConfigContext(conf, root);
			XmlElement child = BrileRix.Xmlaccess.Xml.DOM.GetFirstChildElement(root, null);

			// In this form the charset comes from the encoding attribute on top of the default
			// text/xml type, and declarations are always generated.
			if (child == null) { // uninterpreted text; treat as filename
				ctx.Filename = conf.GetRequiredText(root, "filename");
				ctx.FileNode = root;
				String encoding = BrileRix.Xmlaccess.Xml.DOM.GetAttr(((XmlElement) root), null, "encoding");

				if (encoding != null) {
					try {
						ctx.ContentType = new MimeType(FileHandler.DEFAULT_CONTENT_TYPE);
					} catch (BrileRix.Protocol.Mime.MimeTypeFormatException e) {
						System.Exception t = e, u;
						if (t != (u = new InvalidOperationException("Failed to recognized default content type: " + Support.ToString(e.Message)))) throw u; else throw;
					}
					ctx.ContentType.SetParam("charset", encoding);
					// The attribute node is kept so that later content type errors and warnings
					// point at it.
					ctx.EncodingNode = ((XmlElement) root).GetAttributeNode("encoding");
				}
				ctx.GenerateDecls = JBoolean.TRUE;
			} else {
// ctx fields start null, so a non-null field marks a child already seen.
for (; child != null; child = BrileRix.Xmlaccess.Xml.DOM.GetNextElement(child, null)) {
				if (BrileRix.Xmlaccess.Xml.DOM.IsNodeNamed(child, "http://namespace.brilerix.com/amf", "filename")) {
					if (ctx.Filename != null) {
						conf.ReportDuplicateChild(child);
					} else {
						ctx.Filename = conf.GetRequiredText(child, "filename");
						ctx.FileNode = child;
					}
				} else if (BrileRix.Xmlaccess.Xml.DOM.IsNodeNamed(child, "http://namespace.brilerix.com/amf", "contentType")) {
					if (ctx.ContentType != null) {
						conf.ReportDuplicateChild(child);
					} else {
						String ct = conf.GetRequiredText(child, "content type");
						ctx.EncodingNode = child;
						try {
							ctx.ContentType = new MimeType(ct);
						} catch (BrileRix.Protocol.Mime.MimeTypeFormatException e) {
							// On a bad content type the field stays null, and the default text/xml
							// type is filled in below.
							ctx.Error(child, "Unable to set content type: {0}", new Object [] {e.Message});
						}
					}
				} else if (BrileRix.Xmlaccess.Xml.DOM.IsNodeNamed(child, "http://namespace.brilerix.com/amf", "contentLanguage")) {
					if (ctx.ContentLanguage != null) {
						conf.ReportDuplicateChild(child);
					} else {
						ctx.ContentLanguage = conf.GetRequiredText(child, "content language");
					}
				} else if (BrileRix.Xmlaccess.Xml.DOM.IsNodeNamed(child, "http://namespace.brilerix.com/amf", "generateDecls")) {
					if (ctx.GenerateDecls != null) {
						conf.ReportDuplicateChild(child);
					} else {
						// If this child is absent GenerateDecls stays null, and FileInstance.Open
						// treats null as true.
						ctx.GenerateDecls = conf.GetRequiredTextAsBoolean(child, "generate declarations flag");
					}
				} else {
					conf.ReportInvalidChild(child);
				}
			}
			}
			// Normalize and ResolveFile both need a content type, so the default must be in place
			// before them.
			if (ctx.ContentType == null) {
				try {
					ctx.ContentType = new MimeType(FileHandler.DEFAULT_CONTENT_TYPE);
				} catch (BrileRix.Protocol.Mime.MimeTypeFormatException e) {
					System.Exception t = e, u;
					if (t != (u = new InvalidOperationException("Failed to recognized default content type: " + Support.ToString(e.Message)))) throw u; else throw;
				}
			}
			if (ctx.Filename != null) {
				// Normalizing first makes the registry lookup key the resolved path with an
				// upper-case charset, so equivalent spellings of one file find the same instance.
				ctx.Normalize();
				this.File = ctx.GetLogFacility().GetFile(ctx.Filename);
				// ResolveFile returns null when the existing instance cannot be reused, which
				// leads into opening a new one below.
				if (this.File != null) this.File = this.ResolveFile(ctx, this.File);
			}
			// No file is opened once configuration errors have been reported.
			if (this.File == null && !conf.HasErrors()) {
				this.File = new FileInstance(ctx.Filename);
				this.File.Open(ctx);
				// A failed Open leaves the instance closed, and it is then not registered, so a
				// later handler naming the same file tries again.
				if (this.File.IsOpen())
					ctx.GetLogFacility().PutFile(this.File);
			}
		}
		/// <summary>
		/// Returns the existing instance when its content type equals the requested one. Otherwise
		/// it returns null, so the caller opens a new instance, or it reports an error and returns
		/// the conflicting instance unchanged.
		/// </summary>
		private FileInstance ResolveFile(FileHandler.ConfigContext ctx, FileInstance fi) {
			// Equal serial numbers mean the existing file was opened during this same
			// configuration pass, so two handlers in one configuration disagree, which is an error
			// rather than a rename.
			long ss = ctx.Conf.GetSerialNumber();
			long fs = fi.SerialNumber;
			JFile fil = new JFile(fi.Filename);
			if (!fi.ContentType.Equals(ctx.ContentType)) {
				if (fs == ss) ctx.Error(ctx.EncodingNode, "The file {0} is already configured with content type {1}; cannot reopen it with content type {2}.  Either use a different filename or ensure that the content types match.", new Object [] {fi.Filename, fi.ContentType.ToString(), ctx.ContentType.ToString()});
				// Standard output is no file to corrupt: a new instance on it takes the new content type.
				else if (ctx.Filename.Equals("-")) fi = null;
				else {
					// The new name is parent, basename, "-", counter and extension joined by the
					// pattern below.
					Filename filename = new Filename(fil);
					String[] vals = new String[]{filename.GetParent(), filename.GetBasename(), null, filename.GetExtension()};
					JMessageFormat fform = new JMessageFormat("{0}{1}-{2}{3}");
					System.Text.StringBuilder fbuf = new System.Text.StringBuilder(ctx.Filename);
					String fname = null;
					// fname starts null so the body runs at least once. Each pass tries the next
					// counter, 1, then 2, and so on, and the loop stops at the first candidate
					// that does not exist on disk.
					for (int i = 0; fname == null || fil.Exists(); fil = new JFile(fname)) {
						vals[2] = JInteger.ToString(++i);
						StringBufferSupport.SetLength(fbuf, 0);
						fform.Format(vals, fbuf, null);
						fname = fbuf.ToString();
					}
					while (ctx.FileNode.HasChildNodes) ctx.FileNode.RemoveChild(ctx.FileNode.FirstChild);
					XmlDocument doc = ctx.FileNode.OwnerDocument;
					ctx.FileNode.AppendChild(doc.CreateTextNode(fname));
					ctx.Filename = fname;
					ctx.Warning(ctx.EncodingNode, "The file {0} was previously open with content type {1}.  Rather than corrupt the existing file, a new file {2} has been created for the new content type {3}.", new Object [] {fi.Filename, fi.ContentType.ToString(), ctx.Filename, ctx.ContentType.ToString()});
					fi = null;
				}
			}
			return fi;
		}

		/// <summary>
		/// Carries the parsed settings between Configure, ResolveFile and FileInstance.Open,
		/// together with the XML nodes that error and warning messages are attached to.
		/// </summary>
		public class ConfigContext {
			public AgentConfig Conf;
			public XmlNode Root;
			public XmlNode FileNode;
			public XmlNode EncodingNode;
			public JBoolean GenerateDecls;
			/// <summary>
			/// Set by GetStream when the target file is missing or empty, and read by Open to
			/// decide whether a byte order mark and header are written.
			/// </summary>
			public bool NewFile;
			public String Filename;
			public MimeType ContentType;
			public String ContentLanguage;
			public ConfigContext(AgentConfig conf, XmlNode root) {
				this.NewFile = false;
				this.Conf = conf;
				this.Root = root;
			}
			public virtual LogFacility GetLogFacility() {
				return (LogFacility) this.GetBackplane().GetFacility("com.brilerix.log");
			}
			public virtual StandardBackplane GetBackplane() {
				return (StandardBackplane) this.Conf.GetBackplane();
			}
			/// <summary>
			/// Makes Filename an absolute path. Standard output is left as is.
			/// </summary>
			public virtual void Normalize() {
				if (this.Filename.Equals("-")) return;
				JFile fil = new JFile(this.Filename);
				if (!fil.IsAbsolute()) {
					String os = JSystem.GetProperty("os.name").ToLower();
					// On Windows or OS/2 a path starting with a slash has no drive. It gets the
					// first two characters of the working directory: "\logs\a.xml" with user.dir
					// "C:\agent" becomes "C:\logs\a.xml".
					bool os2 = os.IndexOf("windows") >= 0 || os.IndexOf("os/2") >= 0;
					char ch = fil.GetPath()[0];
					if (os2 && (ch == '/' || ch == '\\')) {
						String driveLetter = JSystem.GetProperty("user.dir");
						fil = new JFile(Support.ToString((Object) StringSupport.Substring(driveLetter, 0, 2)) + Support.ToString((Object) fil.GetPath()));

					} else {
						// Any other relative path is resolved against the container's log
						// directory.
						StandardBackplane sa = this.GetBackplane();
						String fd = sa.GetContainer().GetLogDirectory();
						fil = new JFile(fd, this.Filename);
					}
				}
				this.Filename = fil.GetPath();
				String charset = this.ContentType.GetParam("charset");
				// A missing charset becomes UTF-8, the one the file is then written in, and the
				// charset is upper-cased, so content types from different handlers compare equal in
				// ResolveFile despite differences in letter case or an omitted default.
				this.ContentType.SetParam("charset", charset == null ? "UTF-8" : charset.ToUpper());
			}
			public virtual void Error(String msg, Object [] args) {
				// Reported against the handler's root element when no more specific node is given.
				this.Conf.ReportError(ErrorList.ERROR, this.Root, null, msg, args);
			}
			public virtual void Error(XmlNode node, String msg, Object [] args) {
				this.Conf.ReportError(ErrorList.ERROR, node, null, msg, args);
			}
			public virtual void Warning(XmlNode node, String msg, Object [] args) {
				this.Conf.ReportError(ErrorList.WARNING, node, null, msg, args);
			}
		}

		/// <summary>
		/// One open log target, possibly shared by several handlers. Open must run before Log,
		/// because Open sets the stream, encoding and separator.
		/// </summary>
		public class FileInstance {
			protected internal String Filename;
			protected internal JOutputStream Os;
			protected internal MimeType ContentType;
			protected internal String ContentLanguage;
			protected internal String Encoding;
			internal byte [] Sep;
			/// <summary>
			/// The configuration serial number at open time, which ResolveFile compares with the
			/// current pass.
			/// </summary>
			internal long SerialNumber;
			internal FileInstance(String filename) {
				this.Filename = filename;
			}
			public virtual String GetFilename() {
				return this.Filename;
			}
			public virtual void  Log(Context ctx, Action action, LogRecord rec) {
				// Locking on the instance keeps records from handlers sharing this file from
				// interleaving their bytes and separators.
				lock (this) {
					try {
						byte [] bytes = rec.GetMessageBytes(this.Encoding);
						this.Os.Write(bytes);
						this.Os.Write(this.Sep);
						// Flushing after every record puts it on disk at once despite the buffered
						// stream.
						this.Os.Flush();
					} catch (System.IO.IOException e) {
						// Without a context the write failure is dropped.
						if (ctx != null) ctx.SetErrorStatus(action, "Server.IOException", e, "Failed to write to log file " + Support.ToString(this.Filename), null);
					}
				}
			}
			public virtual void  Close() {
				lock (this) {
					// Os is cleared so IsOpen reports false afterwards.
					this.Os.Close();
					this.Os = null;
				}
			}
			public virtual bool IsOpen() {
				return this.Os != null;
			}
			public virtual void  Open(FileHandler.ConfigContext ctx) {
				try {
					// The order matters: SetEncoding supplies Encoding and Sep, GetStream sets
					// ctx.NewFile, and only then can the BOM and header be written.
					this.SerialNumber = ctx.Conf.GetSerialNumber();
					this.SetEncoding(ctx);
					JOutputStream st = this.GetStream(ctx);
					// A null stream leaves Os null, so IsOpen is false and Configure does not
					// register the instance.
					if (st == null) return;
					this.Os = new JBufferedOutputStream(st);
					if (ctx.NewFile) {
						this.WriteBOM();
						if (ctx.GenerateDecls == null || ctx.GenerateDecls.BooleanValue()) this.WriteDecl();
					}
					this.Os.Flush();
				} catch (System.IO.IOException e) {
					// On any I/O failure the error is reported against the handler element and the
					// stream is closed and cleared, so the instance counts as not open.
					ctx.Error(ctx.Root, "Couldn''t create or write new log file {0}: {1}", new Object [] {ctx.Filename, e.Message});
					try {
						if (this.Os != null) this.Os.Close();
					} catch (System.IO.IOException) {}
					this.Os = null;
				}
			}
			/// <summary>
			/// Picks the byte encoding. A configured charset is upper-cased and tried, and if it is
			/// unsupported, a warning is given and UTF-8 is used. With no charset, i starts at 1 so
			/// only UTF-8 is tried, and a UTF-8 failure throws.
			/// </summary>
			private void  SetEncoding(FileHandler.ConfigContext ctx) {
				int i = 0;
				String chr = ctx.ContentType.GetParam("charset");
				if (chr == null) {
					chr = "UTF-8";
					i++;
				} else {
					chr = chr.ToUpper();
				}
			while (++i < 3) {
				byte [] bytes;
				try {
					bytes = StringSupport.GetBytes("test", chr);
				} catch (BrileRix.Framework.IO.JUnsupportedEncodingException e) {
					System.Exception t = e, u;
					if (i >= 2) {
						if (t != (u = new InvalidOperationException("System did not recognize UTF-8 character enc: " + Support.ToString(e.Message)))) throw u; else throw;
					}
					ctx.Warning(ctx.EncodingNode, "unsupported encoding {0}, falling back on UTF-8: {1}", new Object [] {chr, e.Message});
					chr = "UTF-8";
				}
			}
				if (chr == null) throw new InvalidOperationException("getEncoding failed to select a character encoding");
				// The chosen name is written back so the content type, the XML declaration and
				// GetEncoding all report the charset actually used.
				ctx.ContentType.SetParam("charset", chr);
				// Writing uses the explicit big-endian variant, matching the big-endian mark that
				// WriteBOM writes once at the start of the file, while the content type keeps the
				// plain name.
				if (chr.Equals("UTF-16")) chr = "UTF-16BE"; else if (chr.Equals("UTF-32")) chr = "UTF-32BE";
				this.ContentType = ctx.ContentType;
				this.ContentLanguage = ctx.ContentLanguage;
				this.Encoding = chr;
				// The separator is encoded once here, in the file's own encoding, rather than on
				// every Log call.
				this.Sep = GetBytes(FileHandler.LINE_SEP);
			}
			private JOutputStream GetStream(FileHandler.ConfigContext ctx) {
				// Standard output never sets NewFile, so no byte order mark or header is written
				// to it.
				if (this.Filename.Equals("-")) return JSystem.Out;
				JFile fil = new JFile(this.Filename);
				JFile parent = fil.GetParentFile();
			if (!parent.Exists()) {
				ctx.Warning(ctx.FileNode, "creating log directory {0} for log file {1}", new Object [] {parent.GetAbsolutePath(), fil.GetName()});
				// A missing parent directory is created with a warning. If that fails, the error
				// is reported and the IOException is caught by Open.
				if (!parent.Mkdirs()) {
					String msg = JMessageFormat.Format("Couldn''t create the directory {0} for log file {1}", new Object [] {parent.GetAbsolutePath(), fil.GetName()});
					ctx.Error(ctx.FileNode, msg, null);
					throw new System.IO.IOException(msg);
				}
			}
			// An existing but empty file counts as new, so it still gets its byte order mark and
			// header.
			if (fil != null && (!fil.Exists() || fil.Length() == 0L))
				ctx.NewFile = true;
				// The stream is opened in append mode, so earlier content is kept across restarts.
				return new JFileOutputStream(this.Filename, true);
			}
			private byte [] GetBytes(String str) {
				try {
					return StringSupport.GetBytes(str, this.Encoding);
				} catch (BrileRix.Framework.IO.JUnsupportedEncodingException e) {
					System.Exception t = e, u = new InvalidOperationException("System doesn\'t recognize an already verified character encoding " + Support.ToString(this.Encoding) + ": " + Support.ToString(e.Message));
					if (t == u) throw;
					else throw u;
				}
			}
			private void  WriteBOM() {
				// This reads the content type's charset, such as "UTF-16", not the big-endian
				// Encoding, so only those two names produce a mark.
				String chars = this.ContentType.GetParam("charset");
				if (chars.Equals("UTF-16")) {
					this.Os.Write(FileHandler.UTF16_BOM, 0, FileHandler.UTF16_BOM.Length);
				} else if (chars.Equals("UTF-32")) {
					this.Os.Write(FileHandler.UTF32_BOM, 0, FileHandler.UTF32_BOM.Length);
				}
			}
			/// <summary>
			/// Writes only opening markup: for application/xml or text/xml, an XML declaration plus
			/// the logEntries root tag; for xml-external-parsed-entity, the declaration alone; for
			/// text/xhtml+xml, text/xhtml or text/html, a doctype and the html, head and body
			/// openings. Any other type gets nothing. For example, "text/xml; charset=utf-8"
			/// normalizes to UTF-8 and yields &lt;?xml version="1.0" encoding="UTF-8"?&gt; followed
			/// by the namespaced root tag.
			/// </summary>
			private void  WriteDecl() {
				String type = this.ContentType.GetMimeType();
				String sub = this.ContentType.GetSubType();
				if (type == null || sub == null) return;
				System.Text.StringBuilder buf = new System.Text.StringBuilder();
				if (type.Equals("application") || type.Equals("text")) {
					if (sub.Equals("xml")) {
						this.AddXmlDecl(buf);
						BrileRix.System_Mappings.StringBuilder.append(buf, FileHandler.LOG_TAG_OPEN_PARTIAL);
						this.AddXmlLang(buf);
						BrileRix.System_Mappings.StringBuilder.append(buf, ">");
						BrileRix.System_Mappings.StringBuilder.append(buf, FileHandler.LINE_SEP);
					} else if (sub.Equals("xml-external-parsed-entity")) {
						this.AddXmlDecl(buf);
					} else if (type.Equals("text")) {
						if (sub.Equals("xhtml+xml") || sub.Equals("xhtml")) {
							this.AddXhtmlOpen(buf);
						} else if (sub.Equals("html")) {
							this.AddHtmlOpen(buf);
						}
					}
				}
				try {
					// An empty buffer, meaning an unrecognized type, writes nothing.
					if (buf.Length > 0) this.Os.Write(StringSupport.GetBytes(buf.ToString(), this.Encoding));
				} catch (BrileRix.Framework.IO.JUnsupportedEncodingException e) {
					System.Exception t = e, u = new InvalidOperationException("Previously valid encoding " + Support.ToString(this.Encoding) + " is unrecognized: " + Support.ToString(e.Message));
					if (t == u) throw;
					else throw u;
				}
			}
			private void  AddXmlDecl(System.Text.StringBuilder buf) {
				BrileRix.System_Mappings.StringBuilder.append(buf, "<?xml version=\"1.0\" encoding=\"");
				// Uses the normalized charset name that SetEncoding wrote back.
				BrileRix.System_Mappings.StringBuilder.append(buf, this.ContentType.GetParam("charset"));
				BrileRix.System_Mappings.StringBuilder.append(buf, "\"?>");
				BrileRix.System_Mappings.StringBuilder.append(buf, FileHandler.LINE_SEP);
			}
			private void  AddXmlLang(System.Text.StringBuilder buf) {
				if (this.ContentLanguage != null) {
					BrileRix.System_Mappings.StringBuilder.append(buf, " xml:lang=\"");
					BrileRix.System_Mappings.StringBuilder.append(buf, this.ContentLanguage);
					BrileRix.System_Mappings.StringBuilder.append(buf, "\"");
				}
			}
			private void  AddHtmlLang(System.Text.StringBuilder buf) {
				if (this.ContentLanguage != null) {
					BrileRix.System_Mappings.StringBuilder.append(buf, " lang=\"");
					BrileRix.System_Mappings.StringBuilder.append(buf, this.ContentLanguage);
					BrileRix.System_Mappings.StringBuilder.append(buf, "\"");
				}
			}
			/// <summary>
			/// With no public id, a system id gives a SYSTEM identifier and neither gives a bare
			/// doctype. With a public id, it is written as PUBLIC, followed by the system id if
			/// there is one.
			/// </summary>
			private void  AddDocType(System.Text.StringBuilder buf, String type, String publicId, String systemId) {
				BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(buf, "<!DOCTYPE "), type);
				if (publicId == null) {
					if (systemId != null) BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(buf, " SYSTEM \""), systemId), "\"");
				} else {
					BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(buf, " PUBLIC \""), publicId), "\"");
					if (systemId != null) BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(buf, " \""), systemId), "\"");
				}
				BrileRix.System_Mappings.StringBuilder.append(buf, ">");
				BrileRix.System_Mappings.StringBuilder.append(buf, FileHandler.LINE_SEP);
			}
			private void  AddXhtmlOpen(System.Text.StringBuilder buf) {
				this.AddDocType(buf, "html", FileHandler.XHTML_PUBLIC_ID, FileHandler.XHTML_SYSTEM_ID);
				BrileRix.System_Mappings.StringBuilder.append(buf, "<html xmlns=\"");
				BrileRix.System_Mappings.StringBuilder.append(buf, FileHandler.XHTML_NS);
				BrileRix.System_Mappings.StringBuilder.append(buf, "\"");
				// XHTML gets both xml:lang and lang so the language is visible whether the file is
				// read as XML or as HTML.
				if (this.ContentLanguage != null) {
					this.AddXmlLang(buf);
					this.AddHtmlLang(buf);
				}
				BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(buf, ">"), FileHandler.LINE_SEP), "<head>"), FileHandler.LINE_SEP);
				BrileRix.System_Mappings.StringBuilder.append(buf, "  <meta http-equiv=\"Content-Type\" content=\"");
				// The meta tag carries the full content type including its charset parameter, for
				// example "text/html; charset=UTF-8".
				BrileRix.System_Mappings.StringBuilder.append(buf, this.ContentType.ToString());
				BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(buf, "\" />"), FileHandler.LINE_SEP);
				if (this.ContentLanguage != null) {
					BrileRix.System_Mappings.StringBuilder.append(buf, "  <meta http-equiv=\"Content-Language\" content=\"");
					BrileRix.System_Mappings.StringBuilder.append(buf, this.ContentLanguage);
					BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(buf, "\" />"), FileHandler.LINE_SEP);
				}
				BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(buf, "</head>"), FileHandler.LINE_SEP);
				BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(buf, "<body>"), FileHandler.LINE_SEP);
			}
			private void  AddHtmlOpen(System.Text.StringBuilder buf) {
				// HTML 4.01 takes no namespace or xml:lang, so the language appears only in the
				// Content-Language meta tag.
				this.AddDocType(buf, "HTML", FileHandler.HTML_PUBLIC_ID, FileHandler.HTML_SYSTEM_ID);
				BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(buf, "<html>"), FileHandler.LINE_SEP);
				BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(buf, "<head>"), FileHandler.LINE_SEP);
				BrileRix.System_Mappings.StringBuilder.append(buf, "  <meta http-equiv=\"Content-Type\" content=\"");
				BrileRix.System_Mappings.StringBuilder.append(buf, this.ContentType.ToString());
				BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(buf, "\" />"), FileHandler.LINE_SEP);
				if (this.ContentLanguage != null) {
					BrileRix.System_Mappings.StringBuilder.append(buf, "  <meta http-equiv=\"Content-Language\" content=\"");
					BrileRix.System_Mappings.StringBuilder.append(buf, this.ContentLanguage);
					BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(buf, "\" />"), FileHandler.LINE_SEP);
				}
				BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(buf, "</head>"), FileHandler.LINE_SEP);
				BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(buf, "<body>"), FileHandler.LINE_SEP);
			}
		}
	}
}
