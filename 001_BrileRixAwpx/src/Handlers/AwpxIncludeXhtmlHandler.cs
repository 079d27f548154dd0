/*
 * Includes an XHTML file, resolving its location to an absolute URL relative to an explicitly set
 * reference page handler or, when none is set, the parent handler.
 */
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;

namespace BrileRix.Awpx.Handlers
{
    public class AwpxIncludeXhtmlHandler : AwpxPageHandler
    {
        private AwpxPageHandler _reference;
        private string _xhtmlFileUri;

        public AwpxIncludeXhtmlHandler()
        {
            _reference = null;
            _xhtmlFileUri = null;
        }

        public override void Init()
        {
            base.Init();
        }

        public virtual void SetReferencePageHandler(AwpxPageHandler reference)
        {
            _reference = reference;
        }

        public virtual AwpxPageHandler GetReferencePageHandler()
        {
            return _reference;
        }

        public virtual void SetXhtmlFile(string xhtmlFileUri)
        {
            _xhtmlFileUri = xhtmlFileUri;
        }

        public virtual string GetXhtmlFile()
        {
            return _xhtmlFileUri;
        }

        public virtual string GetPageLocation()
        {
            AwpxPageHandler reference;

            reference = GetReferencePageHandler();

            // Without an explicit reference, the parent handler serves as the base for resolving
            // the file location.
            if (reference == null) { reference = GetParent(); }

            return AwpxHtmlUtils.GetAbsoluteUrl(reference, GetXhtmlFile());
        }
    }
}
