using BrileRix.Xmlaccess;
using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;

using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;
using BrileRix.Awpx.Framework.Controller;
using BrileRix.Awpx.Framework.Config;
using BrileRix.Awpx.Framework.Common;


using BrileRix.Xmlaccess.Xml;

using System;
using System.Xml;
using System.Text;
using System.Reflection;

namespace BrileRix.Awpx.Framework.View {
    /// <summary>
    /// Handles the rendering of <see cref="PageDescriptor"/> and package local <see cref="TaglibDescriptor"/>
    /// objects.
    /// <p>
    /// <see cref="TaglibDescriptor"/> and <see cref="TaglibDescriptor"/> objects contain meta information
    /// about a tag and tag libary respectively.  This object renders these structures.
    /// </p>
    /// </summary>
    /// <exclude />
    public class TagEngine {
        /// <summary>
        /// Request attribute key under which the writer of the root page is kept, so embedded pages
        /// rendered later in the same request can find and wrap it.
        /// </summary>
        public const string CURRENT_PAGE_WRITER = "~AWPX~TagEngine~CurrentPageWriter";
        /// <summary>
        /// Request attribute key for the page context being rendered; it is swapped to the nested
        /// context during an embedded render and put back afterwards.
        /// </summary>
        public const string CURRENT_PAGE_CONTEXT = "~AWPX~TagEngine~CurrentPageContext";

        /// <summary>
        /// Cache of loaded page descriptors, keyed by the file name actually found (for instance
        /// the localized name), not by the requested name; access goes through a lock on this map.
        /// </summary>
        internal JHashMap PageDescriptorHashByName;

        /// <summary>
        /// Replaced as a whole by ReloadTaglibs rather than edited in place, and read under a lock
        /// on this engine.
        /// </summary>
        internal JHashMap TaglibHash;
        internal ApplicationBase AppObj;
        internal PageHandlerFactory PageHandlerFactory;
        internal NamespaceMap Nsm;
        internal JFile AppRootDir;
        internal JFile UiRootDir;

        /// <summary>
        /// Closing tags for the usual open containers, then a new document head, so an error page
        /// written part way through a render still starts at top level in the browser.
        /// </summary>
        private static string BROWSER_RESET = "</div></ul></ol></dl></td></tr></table></td></tr></table></td></tr></table><html><head/><body>\n";

        /**
         * Tag library and tag definition namespaces
         */
        public static readonly string AWP_NAMESPACE       = "http://namespace.vendor.example" + "/awp/";
        /// <summary>
        /// Namespace of the tag definition files; the engine maps it to the "ap" prefix for its own
        /// lookups.
        /// </summary>
        public static readonly string AWPTDF_NAMESPACE    = "http://namespace.vendor.example" + "/awptdf/";
        public static readonly string AWPUNCHECKED_NAMESPACE = "http://namespace.vendor.example" + "/awpunc/";

        protected internal bool InTestMode;

        /// <summary>
        /// Constructor.  It also initializes the page rendering engine.
        /// </summary>
        /// <param name="_appObj">Applicaton object.</param>
        /// <param name="rdc">Root context for the current thread.</param>
        public TagEngine(ApplicationBase _appObj, AwpxRequestDriverContext rdc, PageHandlerFactory _pageHandlerFactory) {
            this.AppObj = _appObj;
            this.PageHandlerFactory = _pageHandlerFactory;
            this.PageDescriptorHashByName = new JHashMap();
            this.TaglibHash = new JHashMap();
            this.InitTagEngine(rdc);
        }

        /// <summary>
        /// Returns the associated <see cref="ApplicationBase"/> object.
        /// </summary>
        public virtual ApplicationBase GetApplicationObject() {
            return AppObj;
        }

        private BrileRix.Logging.Logger GetLogger(AwpxRequestContext rc) {
            return AwpxLoggerUtil.GetRequestLogger(rc.GetApplicationId());
        }

        /// <summary>
        /// Runs from the constructor, so the caches must already exist before this is called; the
        /// taglibs are loaded eagerly here rather than on first use.
        /// </summary>
        private void InitTagEngine(AwpxRequestDriverContext rdc) {
            string shortName = GetType().FullName;
            // Keeps only the text after the last dot of the full type name for the log line; a
            // name without a dot gives an index of zero and keeps the whole name.
            shortName = BrileRix.System_Mappings.String.substring(shortName, shortName.LastIndexOf('.') + 1);
            AwpxLoggerUtil.GetLifecycleLogger().Fine(Support.ToString(shortName) + " Initializing");
            this.Nsm = new NamespaceMap();
            this.Nsm.Add("ap", TagEngine.AWPTDF_NAMESPACE);

            // Determine actual root directory, given the working directory is unknow
            string rootPath = rdc.GetRealPath("/");
            // Physical path of the web application's root, taken from the hosting context because
            // the process working directory cannot be relied on.
            AppRootDir = new JFile(rootPath);

            // Set the directory where UI files can be retreived.  The UI files are retrieved
            // from the same directory as the application code.
            UiRootDir = AppRootDir;
            AwpxLoggerUtil.GetLifecycleLogger().Fine("Application Root Directory=" + Support.ToString(AppRootDir.GetAbsolutePath()));

            // initialize Taglibraries for the handlerPackage
            this.ReloadTaglibs();
        }

        /// <summary>
        /// This routine processes the page given by fullUrl. It loads the page if necessary, queues the tasks
        /// for execution, and executes the tasks to allow the top level tags to generate HTML code.
        /// </summary>
        /// <param name="rc">see <see cref="AwpxRequestContext"/> class.</param>
        /// <param name="fullUrl"><p>representation of the url.</p></param>
        public virtual void ProcessPage(AwpxRequestContext rc, string fullUrl) {
            // Defaults to UTF-8 HTML with no extra headers.
            ProcessPage(rc, fullUrl, "text/html; charset=utf-8", null);
        }

        /// <summary>
        /// This routine processes the page given by fullUrl. It loads the page if necessary, queues the tasks
        /// for execution, and executes the tasks to allow the top level tags to generate HTML code.
        /// </summary>
        /// <param name="rc">see <see cref="AwpxRequestContext"/> class.</param>
        /// <param name="fullUrl"><p>representation of the url.</p></param>
        public virtual void ProcessPage(AwpxRequestContext rc, string fullUrl, string contentType, IJMap headers) {
            //Append debugging info to the trace buffer if we are in trace mode.
            if (rc.IsTrace()) {
                rc.GetTrace().Add("tags", "Processing root page: " + Support.ToString(fullUrl));
            }

            // Initialize
            AwpxResponse response = rc.GetResponse();
            // The content type is set before the writer is obtained and before anything is
            // written, as headers cannot change once output has begun.
            response.SetContentType(contentType);

            //Copy any pass-through headers to the response.
            if (headers != null) {
                // Each pass-through entry is added as its own header; keys and values must be
                // strings or the casts will throw.
                IJIterator it = headers.EntrySet().Iterator();
                while (it.HasNext()) {
                    IJMap_Entry kvp = (IJMap_Entry)it.Next();
                    response.AddHeader((string)kvp.GetKey(), (string)kvp.GetValue());
                }
            }

            AwpxResponseWriter writer = response.GetWriter();
            PageWriter pageWriter = new RootPageWriter(writer);
            // Published before processing so embedded pages reached during this render wrap this
            // same writer.
            rc.SetRequestAttribute(TagEngine.CURRENT_PAGE_WRITER, pageWriter);

            // Call cache processor ...
            this.Process(rc, fullUrl, pageWriter);

            // Don't forget to flush the OutputStream
            writer.Flush();
        }

        /// <summary>
        /// This routine processes the page given by fullUrl. It loads the page if necessary, queues the tasks
        /// for execution, and executes the tasks to allow the top level tags to generate HTML code.
        /// </summary>
        /// <param name="rc">see <see cref="AwpxRequestContext"/> class.</param>
        /// <param name="fullUrl"><p>representation of the url.</p></param>
        public virtual void ProcessEmbedded(AwpxRequestContext rc, string fullUrl) {
            //Append debugging info to the trace buffer if we are in trace mode.
            if (rc.IsTrace()) {
                rc.GetTrace().Add("tags",
                "Processing embedded page: " + Support.ToString(fullUrl));
            }

            // Embedded pages need a root writer already published by ProcessPage in the same
            // request; without one this throws instead of writing.
            PageWriter pageWriter = (PageWriter)rc.GetRequestAttribute(TagEngine.CURRENT_PAGE_WRITER);
            if (pageWriter == null) {
                throw new TagEngineException(fullUrl, rc.GetTextOrKey("writer-not-found", new object[] { fullUrl }));
            }

            // Call cache processor ...
            this.Process(rc, fullUrl, new EmbeddedPageWriter(pageWriter));
        }

        /// <summary>
        /// Common path for root and embedded pages: resolves the page name, renders it inside a
        /// nested page context, and outside production mode turns any failure into an HTML error
        /// page written to the same writer.
        /// </summary>
        private void Process(AwpxRequestContext rc, string fullUrl, PageWriter writer) {
            // Squash off the servlet context path and application module lead-in.
            string moduleName = null, pageName = null;

            moduleName = rc.GetModuleId();
            pageName = fullUrl;
            // For example, with application path "/app" and module "admin", "/app/admin/x.htm"
            // becomes "/admin/x.htm" and then, once the slash goes, "admin/x.htm"; only the
            // application path is removed, so the module stays part of the page name.
            string contextAppPath = Support.ToString(rc.GetApplicationPath()) + "/" + Support.ToString(moduleName);
            if (pageName.StartsWith(contextAppPath)) {
                pageName = BrileRix.System_Mappings.String.substring(pageName, rc.GetApplicationPath().Length);
            }
            if (pageName.StartsWith("/")) {
                pageName = BrileRix.System_Mappings.String.substring(pageName, 1);
            }

            GetLogger(rc).Finest("TagEngine: moduleName=" + Support.ToString(moduleName) + " pageName=" + Support.ToString(pageName));

            // Append debugging info to the trace buffer if we are in trace mode.
            if (rc.IsTrace()) {
                rc.GetTrace()
                .Add("tags", "Process page " + Support.ToString(pageName) + " in module " + Support.ToString(moduleName) + " -- Full URL = " + Support.ToString(fullUrl));
            }

            // Lookup the requested page descriptor
            PageContext pageContext = null;
            try {

                PageDescriptor pageDescriptor = this.GetPageDescriptor(rc, moduleName, pageName);
                if (pageDescriptor != null) {

                    // Initialize a page context/system object.
                    PageContext currentPageContext = (PageContext)rc.GetRequestAttribute(TagEngine.CURRENT_PAGE_CONTEXT);
                    // The new context keeps the outer one as its parent, so nested renders form a
                    // chain.
                    pageContext = new PageContext(this, currentPageContext, pageDescriptor, rc, writer);
                    // The nested page must see its own context while it renders; the outer one is
                    // restored after Begin. If Begin throws, the restore is skipped and the
                    // attribute keeps the nested context.
                    rc.SetRequestAttribute(TagEngine.CURRENT_PAGE_CONTEXT, pageContext);

                    // Execute tag set
                    pageContext.Begin();

                    // Set page context
                    rc.SetRequestAttribute(TagEngine.CURRENT_PAGE_CONTEXT, currentPageContext);
                }
            } catch (TagEngineException te) {
                // In production the error goes to the caller wrapped as an AwpxException, and no
                // diagnostic HTML is written.
                if (AwpxFrameworkUtils.IsProductionMode()) {
                    AwpxException wrapped = new AwpxException(te);
                    // Rethrows the original only in the case where wrapping yields the same
                    // object.
                    if (wrapped == te) {
                        throw;
                    } else {
                        throw wrapped;
                    }
                }

                writer.Write(TagEngine.BROWSER_RESET);
                writer.Write("<h1>");
                writer.Write(rc.GetTextOrKey("tag-engine-error"));
                writer.Write("</h1><br/><pre><font color='red' face='Courier'>");

                // Determine the root cause of failure and display the results to the caller.
                Exception th = te.GetRootCause();
                string failingPageName = te.GetPageName();

                // Unwraps reflection wrappers around failures raised inside tag handlers; when the
                // inner error is itself a TagEngineException, its page name wins, because it names
                // the page that really failed.
                while (th != null) {
                    if (th is TargetInvocationException) {
                        th = ((TargetInvocationException)th).InnerException;
                        if (th is TagEngineException) {
                            te = (TagEngineException)th;
                            failingPageName = te.GetPageName();
                            if (te.GetRootCause() != null) {
                                th = te.GetRootCause();
                            }
                        }
                    } else {
                        break;
                    }
                }
                if (th != null) {
                    int line = 0, col = 0;
                    // Only XML parse errors carry a position; any other cause leaves line and
                    // column at zero and falls through to a stack trace.
                    if (th is XmlException) {
                        line = DocumentInstanceFactory.GetLineNumber((XmlException)th);
                        col = DocumentInstanceFactory.GetColumnNumber((XmlException)th);
                    }
                    if (failingPageName == null) {
                        failingPageName = pageName;
                    }
                    // Needs both line and column to be positive; a parse error whose position
                    // cannot be found gets the stack trace form.
                    if (line > 0 && col > 0) {
                        writer.Write(EncodeText(rc.GetTextOrKey("parsing-error", new object[] { failingPageName, new JInteger(line), new JInteger(col) })));
                        writer.Write('\n');
                        StringBuilder buf = new StringBuilder();
                        // The parser message is escaped as XML text before it is written into the
                        // page.
                        XMLCreator.AppendText(buf, th.Message);
                        writer.Write(buf.ToString());
                        writer.Write('\n');
                    }
                    else {
                        writer.Write(EncodeText(rc.GetTextOrKey("processing-error", new object[] { failingPageName })));
                        writer.Write('\n');
                        JByteArrayOutputStream osStackTrace = new JByteArrayOutputStream();
                        ThrowableSupport.printStackTraceToStream(th, new JPrintStream(osStackTrace));
                        writer.Write(EncodeText(osStackTrace.ToString()));
                    }
                }
                else {
                    writer.Write(EncodeText(rc.GetTextOrKey("processing-error", new object[] { failingPageName })));
                    writer.Write(EncodeText(te.Message));
                }
                // The page context is only set once a descriptor was found, so a page that fails
                // to load gets no "occurred in page" line.
                if (pageContext != null) {
                    writer.Write("\nError occurred in page: " + EncodeText(Support.ToString(failingPageName)));
                }
                writer.Write("</font></pre><br/>");
                // The request dump is written as given, without escaping.
                writer.Write(rc.HtmlDump());
                writer.Write("</body></html>");
            } catch (Exception th) {
                // Same production rule as above: rethrow wrapped and write no details.
                if (AwpxFrameworkUtils.IsProductionMode()) {
                    AwpxException wrapped = new AwpxException(th);
                    if (wrapped == th) {
                        throw;
                    } else {
                        throw wrapped;
                    }
                }
                // The stack trace is captured before any HTML is written.
                JByteArrayOutputStream osStackTrace = new JByteArrayOutputStream();
                ThrowableSupport.printStackTraceToStream(th, new JPrintStream(osStackTrace));

                writer.Write(TagEngine.BROWSER_RESET);
                writer.Write("<h1>");
                writer.Write(rc.GetTextOrKey("tag-engine-exception"));
                writer.Write("</h1><br/><pre><font color='red' face='Courier'>");
                writer.Write(EncodeText(rc.GetTextOrKey("processing-exception", new object[] { pageName })));
                writer.Write('\n');
                writer.Write(EncodeText(osStackTrace.ToString()));
                writer.Write("</font></pre><br/>");
                writer.Write(rc.HtmlDump());
                writer.Write("</body></html>");
            }

            // make sure HTTPResponse is flushed.
            writer.Flush();
        }

        /// <summary>
        /// Escapes text for XML output; null passes through as null.
        /// </summary>
        private static string EncodeText(string text) {
            if (text == null) {
                return text;
            }
            StringBuilder buf = new StringBuilder();
            XMLCreator.AppendText(buf, text);
            return buf.ToString();
        }

        /// <summary>
        /// This routine renders the Page Descriptor given by the descriptor given as a parameter; writing it to the
        /// given page context.
        /// </summary>
        /// <param name="rc">see <see cref="AwpxRequestContext"/> class.</param>
        /// <param name="moduleName">page given as the 'module' URL parameter.</param>
        /// <param name="rawPageName">page given as the 'page' URL parameter to the Webapp.</param>
        public virtual PageDescriptor GetPageDescriptor(AwpxRequestContext rc, string moduleName, string rawPageName) {
            // At most five names are tried: alias, language_country_variant, language_country,
            // language, and the bare name.
            string[] pages = new string[5];
            PageDescriptor pageDescriptor = null;

            /*
             * We attempt to acquire the locale and construct a localized version of the file.
             * For instance, consider the processing sequence for UI/manage.htm in the
             * en_US_VARIANT locale ...
             *
             *  UI/manage_<alias>.htm (when a locale alias is configured for the page)
             *  UI/manage_en_US_VARIANT.htm
             *  UI/manage_en_US.htm
             *  UI/manage_en.htm
             *  UI/manage.htm
             */
            // Handle language mapping ...
            int langMask = 0;
            string pageName;
            // Callers may give the name with or without a leading slash; pageName never has it and
            // rawPageName always does, which is the form the page configuration lookup expects. An
            // empty name throws on the index.
            if (rawPageName[0] == '/') {
                pageName = BrileRix.System_Mappings.String.substring(rawPageName, 1);
            } else {
                pageName = rawPageName;
                rawPageName = "/" + Support.ToString(rawPageName);
            }
            JLocale l = rc.GetLocale();
            string language = "";
            string country = "";
            string variant = "";
            language = l.GetLanguage();
            country = l.GetCountry();
            variant = l.GetVariant();
            // For "UI/manage.htm" var is "UI/manage" and suffix ".htm". A name without a dot gives
            // -1 here, which the substrings below depend on.
            int dot = pageName.LastIndexOf('.');
            string var = StringSupport.Substring(pageName, 0, dot);
            string suffix = BrileRix.System_Mappings.String.substring(pageName, dot);

            // a locale alias is only looked up when an application configuration is present
            ApplicationConfig applicationConfig = (ApplicationConfig)this.AppObj.GetConfig();
            // Any configuration error while finding the alias is swallowed, so the locale
            // fallbacks still get tried.
            if (applicationConfig != null) {
                try {
                    PageConfig pageConfig = applicationConfig.GetPageConfig(moduleName, rawPageName);
                    if (pageConfig != null) {
                        string localeAlias = pageConfig.GetLocaleAlias(language, country, variant);
                        if (localeAlias != null) {
                            pages[langMask] = var + "_" + Support.ToString(localeAlias) + suffix;
                            // Every name tried is recorded at its slot and langMask is moved on,
                            // so the not-found message can list them all.
                            pageDescriptor = this.GetPageDescriptor(rc, moduleName, rawPageName, pages[langMask++]);
                        }
                    }
                } catch (AwpxException) {
                    // allow execution to continue ...
                }
            }

            // Localize: looking for Locale in precedence order ...
            if (pageDescriptor == null) {
                if (language.Length > 0) {
                    if (country.Length > 0) {
                        // The variant form is only tried when a country is present, and the
                        // country form only when a language is present, so an empty locale goes
                        // straight to the bare name.
                        if (variant.Length > 0) {
                            pages[langMask] = var + "_" + language + "_" + country + "_" + variant + suffix;
                            pageDescriptor = this.GetPageDescriptor(rc, moduleName, rawPageName, pages[langMask++]);
                        }
                        if (pageDescriptor == null) {
                            pages[langMask] = var + "_" + language + "_" + country + suffix;
                            pageDescriptor = this.GetPageDescriptor(rc, moduleName, rawPageName, pages[langMask++]);
                        }
                    }
                    if (pageDescriptor == null) {
                        pages[langMask] = var + "_" + language + suffix;
                        pageDescriptor = this.GetPageDescriptor(rc, moduleName, rawPageName, pages[langMask++]);
                    }
                }
            }
            if (pageDescriptor == null) {
                pages[langMask] = pageName;
                pageDescriptor = this.GetPageDescriptor(rc, moduleName, rawPageName, pages[langMask++]);
            }
            // If we made it to this point ...
            if (pageDescriptor == null) {
                // Only the bare name was tried (no alias and no language), so the single-page
                // message is used; otherwise every name tried is listed, one to a line with
                // two-space indent.
                if (langMask == 1) {
                    throw new TagEngineException(pageName, rc.GetTextOrKey("page-not-found", new object[] { pages[0] }));
                } else {
                    StringBuilder buf = new StringBuilder();
                    for (int i = 0; i < langMask; i++) {
                        BrileRix.System_Mappings.StringBuilder.append(buf, '\n');
                        BrileRix.System_Mappings.StringBuilder.append(buf, ' ');
                        BrileRix.System_Mappings.StringBuilder.append(buf, ' ');
                        buf.Append(pages[i]);
                    }
                    throw new TagEngineException(pageName, rc.GetTextOrKey("pages-not-found", new object[] { buf.ToString() }));
                }
            }
            return pageDescriptor;
        }

        /// <summary>
        /// Loads one exact file name relative to the UI root and caches it by that name; returns
        /// null rather than throwing when the file is missing or cannot be read.
        /// </summary>
        private PageDescriptor GetPageDescriptor(AwpxRequestContext rc, string moduleName, string rawPageName, string pageName) {
            PageDescriptor pageDescriptor = null;
            JFile file = new JFile(UiRootDir, pageName);
            //Because threads might be modifying the HashMap, we need to synchronize on it
            lock(this.PageDescriptorHashByName) {
                pageDescriptor = (PageDescriptor)PageDescriptorHashByName.Get(pageName);
                if (pageDescriptor != null) {
                    long lastModified = file.LastModified();
                    // A file whose time differs from the cached copy's (older, newer, or deleted)
                    // is dropped and read again.
                    if (lastModified != pageDescriptor.GetLastModified()) {
                        // remove the obsolete page ...
                        GetLogger(rc).Fine("Discarding obsolete page " + Support.ToString(pageName));
                        this.PageDescriptorHashByName.Remove(pageName);
                        pageDescriptor = null;
                    }
                }
                if (pageDescriptor == null) {
                    //Fail silently if DNE to avoid giving our configuration away.
                    if (file.Exists() && file.CanRead()) {
                        //Cache every page that is loaded from disk
                        GetLogger(rc).Fine("Loading page " + Support.ToString(pageName));
                        pageDescriptor = PageDescriptor.LoadPage(moduleName, rawPageName, pageName, file);
                        // Only pages that were found are cached; a missing name is looked up on
                        // disk again on every request.
                        this.PageDescriptorHashByName.Put(pageName, pageDescriptor);
                    } else {
                        GetLogger(rc).Finer("Can't read page " + Support.ToString(file.GetAbsolutePath()));
                    }
                } else {
                    GetLogger(rc).Finer("Reusing page " + Support.ToString(pageName));
                }
            }
            return pageDescriptor;
        }

        /// <summary>
        /// Prior to interpeting tag elements, lookup a taglib; this routine does the trick, returning a taglibe for a
        /// given namespace.
        /// </summary>
        public virtual TaglibDescriptor GetTaglib(string @namespace) {
            // Locked on the engine to match ReloadTaglibs, so a reader sees either the old map or
            // the new one, never a half-built one.
            lock(this) {
                return (TaglibDescriptor)TaglibHash.Get(@namespace);
            }
        }

        /// <summary>
        /// Scans each top-level folder under the UI root except WEB-INF for a "tags" folder and
        /// loads every .tdf file in it. It builds the map fresh and swaps it in, so taglibs that
        /// are gone disappear too.
        /// </summary>
        private void ReloadTaglibs() {
            lock(this) {
                JHashMap newTaglibs = new JHashMap();
                if (UiRootDir.IsDirectory()) {
                    string[] paths = UiRootDir.List();
                    for ( int i = 0; i < paths.Length; i++){
                        JFile f = new JFile(UiRootDir, paths[i]);
                        if (f.IsDirectory()) {
                            if ( ! paths[i].Equals( "WEB-INF")) {
                                JFile tagsDir = new JFile(f, "tags");
                                AwpxLoggerUtil.GetLifecycleLogger().Fine("Search Taglib directory " + Support.ToString(tagsDir.GetAbsolutePath()));
                                if (tagsDir.Exists() && tagsDir.IsDirectory()) {
                                    string[] tags = tagsDir.List();
                                    for ( int j = 0; j < tags.Length; j++) {
                                        // The suffix match is case-sensitive.
                                        if (tags[j].EndsWith(".tdf")) {
                                            JFile tdf = new JFile(tagsDir, tags[j]);
                                            AwpxLoggerUtil.GetLifecycleLogger().Fine("Process Tag Definition File " + Support.ToString(tdf.GetAbsolutePath()));
                                            TaglibDescriptor taglib = TaglibDescriptor.LoadTaglib(this, tdf);
                                            if (taglib != null) {
                                                // A namespace declared in two files keeps whichever
                                                // was loaded last, which depends on the order of the
                                                // directory listing.
                                                newTaglibs.Put(taglib.GetNamespace(), taglib);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                this.TaglibHash = newTaglibs;
            }
        }

        /// <summary>
        /// This method returns true if the Rendering Engine is rendering a page in preflight mode; false otherwise.
        /// </summary>
        public virtual bool InPreflightMode() {
            return false;
        }

        /// <summary>
        /// This method logs the exception, dumping the called StackTrace to the logger.
        /// </summary>
        public virtual void LogException(BrileRix.Logging.Logger lgr, string msg, Exception ex) {
            if (msg != null) {
                lgr.Severe(msg);
            }
            if (ex != null) {
                JByteArrayOutputStream os = new JByteArrayOutputStream();
                ThrowableSupport.printStackTraceToStream(ex, new JPrintStream(os));
                lgr.Severe(os.ToString());
            }
        }

        /// <summary>
        /// This routine reuses the text buffer; however, this routine may disappear as buffer is being granted
        /// via expression language.
        /// </summary>
        public virtual void Reset(StringBuilder @out) {
            // Empties the buffer in place so the caller can reuse the same instance.
            StringBufferSupport.Delete(@out, 0, @out.Length);
        }

    }

    [Serializable]
    public class TagEngineException : AwpxException {
        private string PageName;

        public TagEngineException(string message)
            :   this((string)null, message)
        {}

        public TagEngineException(Exception _throwable)
            :   this((string)null, _throwable)
        {}

        public TagEngineException(string pageName, string message)
            : base(message)
        {_AP_Init(); this.PageName = pageName;}

        public TagEngineException(string pageName, Exception _throwable)
            : base(_throwable)
        {_AP_Init(); this.PageName = pageName;}

        public virtual string GetPageName() {
            return PageName;
        }

        private void _AP_Init() {
            PageName = null;
        }
    }

}
