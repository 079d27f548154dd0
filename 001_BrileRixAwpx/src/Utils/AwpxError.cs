/*
 * Records one error raised while handling a request: where it came from, an id, a message key with
 * optional arguments, an optional exception and the time it was created. A page handler given as
 * the source is replaced by its handler path, both when the error is built and when it is matched.
 * Errors from a handler are therefore compared by path, not by object. The match helpers are what
 * an error collection uses to find or drop errors for a given source and id.
 */
using System;
using System.Text;
using BrileRix.Awpx.Page;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.System_Mappings;
using String = System.String;
using StringBuilder = System.Text.StringBuilder;
using Object = System.Object;

namespace BrileRix.Awpx.Utils {

public class AwpxError {
    private Object Source = null;
    private String Id = null;
    private String Key = null;
    private Object[] Args = null;
    private JDate TimeStamp = null;
    private Exception Ex = null;

    public AwpxError(Object source, String id, String key) : this(source, id, key, null) { }

    public AwpxError(Object source, String id, String key, Object[] args) : this(source, id, key, args, null) { }

    /// <summary>
    /// Every shorter constructor ends up here. The timestamp is set again to the moment of
    /// construction, after the reset has already set it once.
    /// </summary>
    public AwpxError(Object source, String id, String key, Object[] args, Exception ex) {
       _AP_Init();
        if (source is AwpxPageHandler) {
            Source = ((AwpxPageHandler)source).GetHandlerPath();
        } else {
            Source = source;
        }
        Id = id;
        Key = key;
        Args = args;
        Ex = ex;
        TimeStamp = new JDate();
    }

    // AwpxError getters and setters
    public virtual Object GetSource() { return Source; }

    public virtual String GetId() { return Id; }

    public virtual void SetKey(String key) { Key = key; }

    public virtual String GetKey() { return Key; }

    public virtual void SetArguments(Object[] args) { Args = args; }

    public virtual Object[] GetArguments() { return Args; }

    public virtual void SetTimeStamp(JDate timeStamp) { TimeStamp = timeStamp; }

    public virtual JDate GetTimeStamp() { return TimeStamp; }

    public virtual void SetException(Exception ex) { Ex = ex; }

    public virtual Exception GetException() { return Ex; }

    // Match helpers
    public virtual bool EqualsBySourceAndId(Object oSource, String oId) {
        // The argument is turned into a handler path the same way the constructor did for the
        // stored source, so passing the handler or its path gives the same answer. The source must
        // match before the id is compared.
        if (oSource is AwpxPageHandler) {
            oSource = ((AwpxPageHandler)oSource).GetHandlerPath();
        }
        if (!GetSource().Equals(oSource)) {
            return false;
        }
        return GetId().Equals(oId);
    }

    public virtual bool EqualsBySource(Object oSource) {
        if (oSource is AwpxPageHandler) {
            oSource = ((AwpxPageHandler)oSource).GetHandlerPath();
        }
        return GetSource().Equals(oSource);
    }

    /// <summary>
    /// Builds one line such as source=[x]-- id=[y]-- timeStamp=[t]-- key=[z], followed by the
    /// comma-joined arguments and the exception message, each only when present.
    /// </summary>
    public override String ToString() {
        StringBuilder buf = new StringBuilder(128);
        StringBufferSupport.Append(buf.Append("source=["), GetSource()).Append(']');
        buf.Append("-- id=[").Append(GetId()).Append(']');
        buf.Append("-- timeStamp=[").Append(GetTimeStamp().ToString()).Append(']');
        buf.Append("-- key=[").Append(GetKey()).Append(']');
        if (Args != null) {
            buf.Append(" -- arguments=[");
            for (int i = 0; i < Args.Length; i++) {
                if (i != 0) {
                    buf.Append(',');
                }
                StringBufferSupport.Append(buf, Args[i]);
            }
            buf.Append(']');
        }
        if (Ex != null) {
            buf.Append(" -- ex=[").Append(Ex.Message).Append(']');
        }
       return buf.ToString();
    }
    /// <summary>
    /// Resets every field to its default. The constructor calls it first and then overwrites all of
    /// them.
    /// </summary>
    private void _AP_Init()
    {
        Source = null;
        Id = null;
        Key = null;
        Args = null;
        TimeStamp = new JDate();
        Ex = null;
    }
}

}
