/*
 * Static string helpers for building and reading request URLs and for packing page handler
 * references into field names. Query strings are built from maps and parsed back into maps, and
 * URL parameters and fragments are added or removed by plain text search. URLs are made absolute
 * against the application path or against a handler's view folder. Action and binding names join a
 * handler path, with its dots turned into '~', to a suffix using the '~~' separator, and the
 * decode methods split on that separator to get both parts back.
 */
using System;
using System.Text;
using BrileRix.Awpx.Page;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Framework.Net;
using BrileRix.System_Mappings;
using String = System.String;
using StringBuilder = System.Text.StringBuilder;
using Object = System.Object;

namespace BrileRix.Awpx.Utils {
public class AwpxHtmlUtils {

    /// <summary>
    /// Placed between the encoded handler path and the action or binding. Bindings also start with
    /// it, which is how IsBinding tells a binding from an action.
    /// </summary>
    public const String ENCODED_SEPARATOR = "~~";

    // static AwpxHtmlUtils utility functions
    public static String BuildQueryString(IJMap parameters) {
       
        // Keys are written as given and only values are URL-encoded. Pairs follow the map's entry
        // order with '&' only between them, so an empty map gives an empty string.
        StringBuilder buf = new StringBuilder();
        IJIterator iter = parameters.EntrySet().Iterator();
        while (iter.HasNext()) {
            IJMap_Entry entry = (IJMap_Entry)iter.Next();
            String key = (String)entry.GetKey();
            String value = (String)entry.GetValue();
            buf.Append(key).Append('=').Append(UrlEncode(value));
            if (iter.HasNext()) {
                buf.Append('&');
            }
        }
        return buf.ToString();
    }

    public static String AppendQueryString(String url, String queryString) {
           
        if ((queryString == null) || (queryString.Length == 0)) {
            return url;
        } else {
            // Uses '&' when the URL already has a query: '/a' plus 'x=1' gives '/a?x=1', while
            // '/a?b=2' gives '/a?b=2&x=1'.
            char separator = url.IndexOf('?') == -1 ? '?' : '&';
            return Support.ToString(url) + separator + Support.ToString(queryString);
        }
    }

    public static String AppendQueryString(String url, IJMap parameters) {
       
        return AppendQueryString(url, BuildQueryString(parameters));
    }

    public static String AddUrlParameter(String url, String paramName, String value) {
       
        // A null value still adds the parameter, with nothing after the '='.
        String param = Support.ToString(paramName) + '=' + Support.ToString((value == null) ? "" : UrlEncode(value));
        return AppendQueryString(url, param);
    }

    public static String RemoveUrlParameter(String url, String paramName) {
       
        // Repeats until no occurrence is left, so a parameter that appears more than once is
        // removed everywhere. For '/p?x=1&y=2' and 'x', the '?x=' part is cut up to and including
        // the next '&' and the '?' is kept, giving '/p?y=2'. For 'y', the match is '&y=' with no
        // later '&', so the URL is cut there, giving '/p?x=1'.
        for ( ; ; ) {
            bool qMark = false;
            int index = url.IndexOf("?" + Support.ToString(paramName) + "=");
            if (index != -1) {
                qMark = true;
            } else {
                index = url.IndexOf("&" + Support.ToString(paramName) + "=");
            }
            if (index < 1) {
                return url;
            }
            int eindex = url.IndexOf("&", index + 1);
            if (eindex == -1) {
                return StringSupport.Substring(url, 0, index);
            }
            if (qMark) {
                url = Support.ToString(StringSupport.Substring(url, 0, index)) + "?" + Support.ToString(BrileRix.System_Mappings.String.substring(url, eindex + 1));
            } else {
                url = Support.ToString(StringSupport.Substring(url, 0, index)) + Support.ToString(BrileRix.System_Mappings.String.substring(url, eindex));
            }
        }
    }

    public static String SetUrlRef(String url, String @ref) {
       
        // Drops any fragment after the last '#' and then appends the new one, so a null ref simply
        // removes the fragment.
        int i = url.LastIndexOf("#");
        if (i != -1) {
            url = StringSupport.Substring(url, 0, i);
        }
        if (@ref != null) {
            url = Support.ToString(url) + "#" + Support.ToString(@ref);
        }
        return url;
    }

    public static String UrlEncode(String str) {
       
        str = JURLEncoder.Encode(str);
        // When ObjectUtil.IsDotNet reports true, the two characters after each '%' are uppercased,
        // so '%2f' becomes '%2F'.
        if (BrileRix.Util.ObjectUtil.IsDotNet()) {
            StringBuilder buf = new StringBuilder(str.Length);
            for (int i = 0, n = str.Length; i < n; i++) {
                char c = str[i];
                buf.Append(c);
                if (c == '%') {
                    if (i + 2 < n) {
                        char lower = str[i + 1];
                        char upper = str[i + 2];
                        i += 2;
                        buf.Append(Char.ToUpper(lower));
                        buf.Append(Char.ToUpper(upper));
                    }
                }
            }
            str = buf.ToString();
        }
        return str;
    }

    public static String UrlDecode(String str) {
       
        return JURLDecoder.Decode(str);
    }

    public static JHashMap ParseQueryString(String s) {
       
        // A key seen once maps to a String. Each repeat turns the value into a String array in
        // arrival order, so 'a=1&a=2&a=3' gives a mapped to {'1','2','3'}. Tokens without '=' are
        // skipped, and keys and values are URL-decoded before they are stored.
        JHashMap ht = new JHashMap();
        if (s != null) {
            JStringTokenizer st = new JStringTokenizer(s, "&");
            while (st.HasMoreTokens()) {
                String pair = st.NextToken();
                int pos = pair.IndexOf('=');
                if (pos >= 0) {
                    String key = StringSupport.Substring(pair, 0, pos);
                    String val = BrileRix.System_Mappings.String.substring(pair, pos + 1);
                    key = UrlDecode(key);
                    val = UrlDecode(val);
                    Object oldVal = ht.Get(key);
                    if (oldVal == null) {
                        ht.Put(key, val);
                    } else if (oldVal is String) {
                        String[] newVal = new String[2];
                        newVal[0] = (String)oldVal;
                        newVal[1] = val;
                        ht.Put(key, newVal);
                    } else if (oldVal is String[]) {
                        String[] oldValArray = (String[])oldVal;
                        String[] newVal = new String[oldValArray.Length + 1];
                        JSystem.Arraycopy(oldValArray, 0, newVal, 0, oldValArray.Length);
                        newVal[oldValArray.Length] = val;
                        ht.Put(key, newVal);
                    }
                }
            }
        }
        return ht;
    }

    public static String EncodePath(String pageHandlerPath) {
     
        return pageHandlerPath.Replace('.', '~');
    }

    public static String DecodePath(String pageHandlerPath) {
       
        return pageHandlerPath.Replace('~', '.');
    }

    public static String EncodeAction(AwpxPageHandler pageHandler, String action) {
       
        return EncodeAction(pageHandler.GetHandlerPath(), action);
    }

    /// <summary>
    /// Path 'a.b' with action 'save' gives 'a~b~~save'. DecodeHandlerPathFromAction and
    /// DecodeAction split that at the first '~~' into 'a.b' and 'save'.
    /// </summary>
    public static String EncodeAction(String pageHandlerPath, String action) {
       
        return Support.ToString(EncodePath(pageHandlerPath)) + Support.ToString(ENCODED_SEPARATOR) + Support.ToString(action);
    }

    public static String DecodeHandlerPathFromAction(String encodedAction) {
       
        int si = encodedAction.IndexOf(ENCODED_SEPARATOR);
        return DecodePath(StringSupport.Substring(encodedAction, 0, si));
    }

    public static String DecodeAction(String encodedAction) {
       
        int si = encodedAction.IndexOf(ENCODED_SEPARATOR);
        return BrileRix.System_Mappings.String.substring(encodedAction, si + ENCODED_SEPARATOR.Length);
    }

    public static String EncodeBinding(AwpxPageHandler pageHandler, String binding) {
       
        return EncodeBinding(pageHandler.GetHandlerPath(), binding);
    }

    /// <summary>
    /// The 'this.' prefix is required and is removed. Path 'a.b' with binding 'this.x.y' gives
    /// '~~a~b~~x~y', and the leading separator marks it as a binding.
    /// </summary>
    public static String EncodeBinding(String pageHandlerPath, String binding) {
       
        if (!binding.StartsWith("this.")) {
            throw new ArgumentException("Binding expression '" + Support.ToString(binding) + "' must begin with 'this.'");
        }
        String ppath = EncodePath(pageHandlerPath);
        String ebind = EncodePath(BrileRix.System_Mappings.String.substring(binding, 5));
        return Support.ToString(ENCODED_SEPARATOR) + Support.ToString(ppath) + Support.ToString(ENCODED_SEPARATOR) + Support.ToString(ebind);
    }

    public static String DecodeHandlerPathFromBinding(String encodedBinding) {
       
        if (!IsBinding(encodedBinding)) {
            throw new ArgumentException("Encoded bindings must start with " + Support.ToString(ENCODED_SEPARATOR));
        }
        // Starts the search past the leading separator, so it finds the second one, which ends the
        // handler path.
        int si = encodedBinding.IndexOf(ENCODED_SEPARATOR, ENCODED_SEPARATOR.Length);
        return DecodePath(StringSupport.Substring(encodedBinding, ENCODED_SEPARATOR.Length, si));
    }

    public static AwpxPageHandler DecodeHandlerFromBinding(AwpxPageHandler pageHandler, String encodedBinding) {
       
        String ppath = DecodeHandlerPathFromBinding(encodedBinding);
        // Looks up the handler for the decoded path through the given handler's
        // GetPageHandlerFromPath.
        return pageHandler.GetPageHandlerFromPath(ppath);
    }

    public static String DecodeBinding(String encodedBinding) {
       
        if (!IsBinding(encodedBinding)) {
            throw new ArgumentException("Encoded bindings must start with " + Support.ToString(ENCODED_SEPARATOR));
        }
        int si = encodedBinding.IndexOf(ENCODED_SEPARATOR, ENCODED_SEPARATOR.Length);
        // Everything after the second separator is the binding. Its dots are restored and 'this.'
        // is put back, so '~~a~b~~x~y' gives 'this.x.y'.
        return "this." + Support.ToString(DecodePath(BrileRix.System_Mappings.String.substring(encodedBinding, si + ENCODED_SEPARATOR.Length)));
    }

    public static bool IsBinding(String binding) {
       
        return binding.StartsWith(ENCODED_SEPARATOR);
    }

    public static String MakeAbsoluteUrl(AwpxRequestContext context, String module, String url) {
       
        // http and https URLs are recognized without regard to case and returned untouched. A URL
        // not starting with '/' is first placed under the module folder, and then the application
        // path is prepended, so module 'm' and 'p.aspx' give the application path followed by
        // '/m/p.aspx'.
        String urlUpperCase = url.ToUpper();
        if (urlUpperCase.StartsWith("HTTP://") || urlUpperCase.StartsWith("HTTPS://")) {
            return url;
        }
        if (!url.StartsWith("/")) {
            url = "/" + Support.ToString(module) + "/" + Support.ToString(url);
        }
        url = Support.ToString(context.GetApplicationPath()) + Support.ToString(url);
        return url;
    }

    public static String GetAbsoluteUrl(AwpxPageHandler handler, String url) {
       
        String result = null;
        // A URL starting with '/' is returned as is. Otherwise it is resolved against the folder
        // of the handler's view: view '/m/page' and 'img.png' give '/m/img.png', and a view whose
        // only '/' is at the start gives '/img.png'. A handler with no view throws.
        if (url.StartsWith("/")) {
            result = url;
        } else {
            String handlerView = handler.GetPageHandlerDefinition().GetPageConfig().GetView();
            if (handlerView != null) {
                int pos = handlerView.LastIndexOf('/');
                if (pos > 0) {
                    result = Support.ToString(StringSupport.Substring(handlerView, 0, pos)) + "/" + Support.ToString(url);
                } else {
                    result = "/" + Support.ToString(url);
                }
            } else {
                throw new InvalidOperationException("Page handler has no view");
            }
        }
        return result;
    }

    public static String GetUniqueId(Object @object) {
       
        // Adds the current millisecond clock modulo 10000 to a hash of the object, or of its
        // handler path for page handlers, and returns the absolute value in decimal. A null object
        // adds zero.
        long c = JSystem.CurrentTimeMillis();
        long hash = 0;
        if (@object is AwpxPageHandler) {
            hash = ((AwpxPageHandler)@object).GetHandlerPath().GetHashCode();
        } else if (@object != null) {
            hash = @object.GetHashCode();
        }
        long id = System.Math.Abs((c % 10000) + hash);
        return JLong.ToString(id);
    }

}

}
