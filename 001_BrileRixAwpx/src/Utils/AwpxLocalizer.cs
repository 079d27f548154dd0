/*
 * Looks up localized text for one request's locale from a text manager chosen by package name and
 * domain. When tracing is on, each lookup is recorded in the request trace. The three lookup
 * methods differ in what a failed lookup returns: GetText gives the process-wide not-found text,
 * GetTextOrNull gives null, and GetTextOrKey leaves it to the text manager.
 */
using System;
using System.Text;
using BrileRix.Awpx.Page;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Util.Text;
using BrileRix.System_Mappings;
using String = System.String;
using StringBuilder = System.Text.StringBuilder;

namespace BrileRix.Awpx.Utils {

public class AwpxLocalizer {
    private AwpxRequestContext Context = null;
    private TextManager TextManager = null;
    /// <summary>
    /// Static, so SetResourceNotFound changes the not-found text for every localizer in the
    /// process.
    /// </summary>
    private static String NotFoundErrorMessage = null;

    public AwpxLocalizer(AwpxRequestContext context, String packageName, String domain) {
       _AP_Init();
        Context = context;
        TextManager = TextManager.GetTextManager(
                packageName,
                domain,
                context.GetLocale(),
                null, typeof(JPackage));
    }

    public static void SetResourceNotFound(String errorMessage) {
        NotFoundErrorMessage = errorMessage;
    }

    /// <summary>
    /// With no message set, a missing key gives an empty string. Otherwise, message 'Missing' and
    /// key 'k' give 'Missing -- [k]'.
    /// </summary>
    public static String GetNotFoundKey(String key) {
        if (NotFoundErrorMessage == null) {
            return "";
        } else
            return GetNotFoundKeyError(key);
    }

    public static String GetNotFoundKeyError(String key) {
        return Support.ToString(NotFoundErrorMessage) + " -- [" + Support.ToString(key) + "]";
    }

    public virtual String GetText(String key) {
        String result = null;
        // Any exception from the lookup counts as a missing key. In that case the trace receives
        // the exception instead of a looked-up value.
        try{
           result = TextManager.GetString(key);
            if (Context.IsTrace()){
                Context.GetTrace().AddLocalizer(this, key, result);
            }
        } catch (Exception ex) {
            result = GetNotFoundKey(key);
            if (Context.IsTrace()){
                Context.GetTrace().AddLocalizerError(this, key, ex);
            }
        }
        return result;
    }

    public virtual String GetTextOrKey(String key) {
       
        String result = TextManager.GetText(key);
        if (Context.IsTrace()) {
            Context.GetTrace().AddLocalizer(this, key, result);
        }
        return result;
    }

    public virtual String GetTextOrNull(String key) {
       
        // A failed lookup is still traced here, with a null result.
        String result = null;
        try {
            result = TextManager.GetString(key);
        } catch (Exception) {
            result = null;
        }
        if (Context.IsTrace()) {
            Context.GetTrace().AddLocalizer(this, key, result);
        }
        return result;
    }

    public override String ToString() {
        StringBuilder buf = new StringBuilder();
        // The context's locale is read here and in the constructor, so a localizer needs a
        // non-null context.
        StringBufferSupport.Append(buf.Append("localizer {").Append("locale=["), Context.GetLocale()).Append("]");
        if (TextManager != null) {
            buf.Append(" -- textManager=[").Append(TextManager.GetName()).Append("]");
        }
        buf.Append("}");
        return buf.ToString();
    }
    private void _AP_Init()
    {
        Context = null;
    }
}

}
