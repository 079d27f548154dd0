/*
 * Abstract output stream that passes every write, flush and close straight to the stream it wraps,
 * and carries the request context and response it belongs to; subclasses supply Clear and
 * ClearBuffer.
 */
using BrileRix.Awpx.Framework.Controller;
using BrileRix.Framework.IO;

namespace BrileRix.Awpx.Page {

public abstract class AwpxResponseOutputStream : JOutputStream {
    private AwpxRequestContext Context;
    private AwpxResponse Response;
    /// <summary>
    /// Private and set only by the constructor, so subclasses cannot swap the target stream.
    /// </summary>
    private JOutputStream Out;

    public abstract void Clear();
    
    public abstract void ClearBuffer();

    public AwpxResponseOutputStream(AwpxRequestContext context, AwpxResponse response, JOutputStream @out) {
    Out = @out;
        Context = context;
        Response = response;
    }

    protected internal virtual AwpxRequestContext GetRequestContext() {
    return Context;
    }

    protected internal virtual AwpxResponse GetResponse() {
    return Response;
    }
    
    public override void Write(int b) {
    Out.Write(b);
    }

    public override void Write(byte[] b) {
    Out.Write(b);
    }

    public override void Write(byte[] b, int off, int len) {
    Out.Write(b, off, len);
    }

    public override void Flush() {
    Out.Flush();
    }

    public override void Close() {
    Out.Close();
    }

}
}
