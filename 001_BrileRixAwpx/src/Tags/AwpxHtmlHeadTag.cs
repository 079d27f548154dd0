using System;
using BrileRix.Framework.Util;
using BrileRix.Awpx.Framework.View;

namespace BrileRix.Awpx.Tags {
	/// <summary>Represents a &amp;lt;head&amp;gt; HTML tag.</summary>
	public class AwpxHtmlHeadTag : AwpxBaseTag {

		/// <summary>
		/// The AWPX HTML root directory.
		/// </summary>
		public const String AWPX_HTML_ROOT = "/awpx/html";

		/// <summary>
		/// Path to external directory.
		/// </summary>
		public static readonly String EXTERNAL_ROOT = BrileRix.Awpx.Tags.AwpxHtmlHeadTag.AWPX_HTML_ROOT +  "/external";

		/// <summary>
		/// Path to AWPX javascript libraries.
		/// </summary>
		public static readonly String AWPX_JS_ROOT = BrileRix.Awpx.Tags.AwpxHtmlHeadTag.AWPX_HTML_ROOT + "/js";
		/// <summary>
		/// Names of the AWPX javascript files.
		/// </summary>
		public static readonly String[] AWPX_JS_FILES = new String[] {
			"awpxProperties.js",
			"awpxCommon.js",
			"awpxDynamicHtml.js",
			"awpxChoosable.js",
			"awpxDocumentBuilder.js",
			"awpxPopup.js",
			"awpxSelect.js",
			"awpxText.js",
			"awpxHelp.js",
			"RoboHelp_CSH.js",
			"awpxValidate.js"
		};

		/// <summary>
		/// External AWPX javascript files
		/// </summary>
		public static readonly String[] EXTERNAL_JS_FILES = new String[] {
			"jscalendar/calendar.js"
		};

		/// <summary>
		/// Name of the style sheet skin.
		/// </summary>
		public const String AWPX_CSS_SKIN = "default";

		/// <summary>
		/// Path to AWPX style sheet resources.
		/// </summary>
		public static readonly String AWPX_CSS_ROOT = BrileRix.Awpx.Tags.AwpxHtmlHeadTag.AWPX_HTML_ROOT + "/css";

		/// <summary>
		/// Files within AWPX style sheet resources.
		/// </summary>
		public static readonly String[] AWPX_CSS_FILES = new String[] {
			"AwpxLookAndFeel.css",
			"AwpxHandlerLibrary.css"
		};

		/// <summary>
		/// External AWPX style sheet resoueces
		/// </summary>
		public static readonly String[] EXTERNAL_CSS_FILES = new String[] {
			"jscalendar/calendar-awpx.css"
		};

		/// <summary>
		/// The cache is static and shared by all requests, keyed by locale and then by reference.
		/// Misses are cached as null too. Access is synchronized on the maps themselves.
		/// </summary>
		private static readonly IJMap LOCALIZED_CACHE = new JHashMap();

		/// <inheritdoc/>
		public override void Execute() {
			Out.Write("<head");
			EmitUndefinedAttributes();
			Out.Write(">");

			Out.Write("\n<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />");

			int i;
			
			for (i = 0; i < AWPX_CSS_FILES.Length; i++) {
				String src = AWPX_CSS_ROOT + "/" + AWPX_CSS_SKIN + "/" + AWPX_CSS_FILES[i];
				AddStyleSheet(PageContext.MakeAppRelativeStaticReference(src));
			}

			for (i = 0; i < EXTERNAL_CSS_FILES.Length; i++) {
				String src = EXTERNAL_ROOT + "/" + EXTERNAL_CSS_FILES[i];
				AddStyleSheet(PageContext.MakeAppRelativeStaticReference(src));
   			}

			for (i = 0; i < AWPX_JS_FILES.Length; i++) {
				String src = AWPX_JS_ROOT + "/" + AWPX_JS_FILES[i];
				AddJSFile(PageContext.MakeAppRelativeStaticReference(src));
			}

			for (i = 0; i < EXTERNAL_JS_FILES.Length; i++) {
				String src = EXTERNAL_ROOT + "/" + EXTERNAL_JS_FILES[i];
				AddJSFile(PageContext.MakeAppRelativeStaticReference(src));
			}
			 
			PageContext.ProcessContent();

			Out.Write("</head>");
		}

		/// <summary>
		/// Writes a link to a style sheet, preferring a localized version.
		/// </summary>
		/// <param name="src">The style sheet reference.</param>
		private void AddStyleSheet(String src) {
			String localized = FindLocalized(src);
			if (localized == null) {
				localized = src;
			}
			Out.Write("\n<link rel=\"stylesheet\" type=\"text/css\" href=\"" + localized + "\"/>");
		}

		private void AddJSFile(String src) {
			String localized = FindLocalized(src);
			if (localized == null) {
				localized = src;
			}
			Out.Write("\n<script src=\"" + localized + "\"></script>");
		}

		/// <summary>
		/// Finds the localized version of a style sheet or javascript file.
		/// </summary>
		/// <param name="src">The file reference.</param>
		/// <returns>The reference of the file found, otherwise null.</returns>
		private String FindLocalized(String src) {
			JLocale locale = PageContext.GetRequestContext().GetLocale();
			IJMap locmap;
			lock (LOCALIZED_CACHE) {
				locmap = (IJMap)LOCALIZED_CACHE.Get(locale);
				if (locmap == null) {
					locmap = new JHashMap();
					LOCALIZED_CACHE.Put(locale, locmap);
				}
			}

			// ContainsKey is used rather than a null check, so a cached "not found" result skips
			// the file probes.
			lock (locmap) {
				if (locmap.ContainsKey(src))
					return (String)locmap.Get(src);
			}

			String ret = null;
			String language = locale.GetLanguage();
			String country = locale.GetCountry();
			String variant = locale.GetVariant();
			// src must contain a dot, or Substring receives -1 and throws.
			int extidx = src.LastIndexOf('.');
			String hdr = src.Substring(0, extidx);
			String ext = src.Substring(extidx);
			IJCollection attempts = new JArrayList(4);

			// Lookups go from most to least specific. For locale fr_CA_x and "a.css", the order is
			// a_fr_CA_x.css, a_fr_CA.css, a_fr.css, then a.css.
			if (language.Length > 0) {
				if (country.Length > 0) {
					if (variant.Length > 0) {
						ret = hdr + "_" + language + "_" + country + "_" + variant + ext;
						if (!FileExists(ret)) {
							attempts.Add(ret);
							ret = null;
						}
					}
					if (ret == null) {
						ret = hdr + "_" + language + "_" + country + ext;
						if (!FileExists(ret)) {
							attempts.Add(ret);
							ret = null;
						}
					}
				}
				if (ret == null) {
					ret = hdr + "_" + language + ext;
					if (!FileExists(ret)) {
						attempts.Add(ret);
						ret = null;
					}
				}    
			}
			// The unlocalized file is also checked for existence. If nothing exists, the callers
			// fall back to the raw reference anyway.
			if (ret == null) {
				ret = hdr + ext;
				if (!FileExists(ret)) {
					attempts.Add(ret);
					ret = null;
				}
			}
			if (ret == null) {
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.Append("Could not load file.  Perhaps files are mapped to a different location.  Attempts = ");
				IJIterator iter = attempts.Iterator();
				while (iter.HasNext()) {
					sb.Append(iter.Next()); 
					if (iter.HasNext()) {
						sb.Append(", ");
					}
				}
				Lgr.Fine(sb.ToString());
			}
			
			lock (locmap) {
				locmap.Put(src, ret);
			}
			
			return ret;
		}

		/// <summary>
		/// Determines if a file exits.
		/// </summary>
		/// <param name="absSrc">Absolute path to the file.</param>
		/// <returns>True if file exists, otherwise false.</returns>
		private bool FileExists(String absSrc) {
			String appPath = PageContext.GetRequestContext().GetApplicationPath();
			// absSrc must begin with the application path, because the prefix is cut off by its
			// length alone before the path is mapped to disk.
			String relSrc = absSrc.Substring(appPath.Length);
      	    
			String realPath = PageContext.GetRequestContext().GetDriverContext().GetRealPath(relSrc);
			BrileRix.Framework.IO.JFile ioFile = new BrileRix.Framework.IO.JFile(realPath);
			
			return ioFile.Exists();
		}
	}
}
