/*
 * Holds the errors collected for one request in insertion order. When tracing is on, each newly
 * added error is also copied into the request trace. Lookups and removals go through the AwpxError
 * match helpers, so a source may be given either as a page handler or as its handler path.
 */
using System;
using System.Text;
using BrileRix.Awpx.Page;
using BrileRix.Framework.Util;
using BrileRix.System_Mappings;
using String = System.String;
using StringBuilder = System.Text.StringBuilder;
using Object = System.Object;

namespace BrileRix.Awpx.Utils {

public class AwpxErrors {
    private AwpxRequestContext Context = null;
    private IJList Errors = null;


    public AwpxErrors(AwpxRequestContext context) {
       _AP_Init();
        Context = context;
    }

    /// <summary>
    /// Chains to the one-argument constructor first so the list exists before the given errors are
    /// copied in. Errors copied this way are not sent to the trace.
    /// </summary>
    public AwpxErrors(AwpxRequestContext context, IJList errors)
        : this(context) {
        Errors.AddAll(errors);
    }

    public virtual void Add(AwpxError error) {
        Errors.Add(error);
        if (Context.IsTrace()) {
            Context.GetTrace().Add(error);
        }
    }

    public virtual int GetSize() { return Errors.Size(); }

    public virtual bool IsEmpty() { return GetSize() == 0; }

    public virtual void ClearAll() { Errors.Clear(); }

    public virtual AwpxError[] GetErrors() { return (AwpxError[])Errors.ToArray(new AwpxError[0]); }

    /// <summary>
    /// Builds and returns a new list of the matches and leaves the held list unchanged.
    /// </summary>
    public virtual IJList GetErrors(Object source) {
        IJList tmp = new JLinkedList();
        IJIterator iter = Errors.Iterator();
        while (iter.HasNext()) {
            AwpxError error = (AwpxError)iter.Next();
            if (error.EqualsBySource(source)) {
                tmp.Add(error);
            }
        }
        return tmp;
    }

    public virtual IJList GetErrors(Object source, String id) {
        IJList tmp = new JLinkedList();
        IJIterator iter = Errors.Iterator();
        while (iter.HasNext()) {
            AwpxError error = (AwpxError)iter.Next();
            if (error.EqualsBySourceAndId(source, id)) {
                tmp.Add(error);
            }
        }
        return tmp;
    }

    /// <summary>
    /// Removes through the iterator so entries can be dropped while the list is being walked. Every
    /// matching error is removed, not just the first one.
    /// </summary>
    public virtual void Clear(Object source, String id) {
        IJIterator iter = Errors.Iterator();
        while (iter.HasNext()) {
            AwpxError error = (AwpxError)iter.Next();
            if (error.EqualsBySourceAndId(source, id)) {
                iter.Remove();
            }
        }
    }

    public virtual void Clear(Object source) {
        IJIterator iter = Errors.Iterator();
        while (iter.HasNext()) {
            AwpxError error = (AwpxError)iter.Next();
            if (error.EqualsBySource(source)) {
                iter.Remove();
            }
        }
    }

    /// <summary>
    /// Prints the count, then one indented line for each error in list order.
    /// </summary>
    public override String ToString() {
        StringBuilder buf = new StringBuilder(128);
        buf.Append("AwpxErrors: Size=[").Append(GetSize()).Append(']');
        IJIterator iter = Errors.Iterator();
        while (iter.HasNext()) {
            buf.Append("\n  +++  ").Append(iter.Next().ToString());
        }
        return buf.ToString();
    }
    /// <summary>
    /// Creates the empty list that every other member depends on.
    /// </summary>
    private void _AP_Init()
    {
        Context = null;
        Errors = new JLinkedList();
    }
}

}
