/*
 * Shared base for tags that print an element title as a clipped span. Subclasses fill Id and
 * ShortDisplayName and then call PrintTitle, which formats both with a KomObjectIdFormatter
 * against the request context. The formatted id becomes the hover title, and the formatted short
 * name becomes the visible text.
 */
using System.Text;

using BrileRix.Awpx.Framework.View;
using BrileRix.Awpx.Tags;
using BrileRix.Awpx.Utils;
using BrileRix.Products.Deved.Ui.Util;

namespace BrileRix.Products.Deved.Ui.Tags
{
    /**
     * Base handling for display element titles
     */
    public abstract class TitleTagBase : AwpxBaseTag
    {
        //<!-- ************************ Protected Member Variables *********************** -->
        protected internal string Width;
        protected internal string Id;
        protected internal string ShortDisplayName;
        protected internal KomObjectIdFormatter Formatter = new KomObjectIdFormatter();

        public virtual string GetWidth() {
            return Width;
        }
        
        public virtual void SetWidth(string width) {
            this.Width = width;
        }

        public virtual string GetId() {
            return Id;
        }

        public virtual void SetId(string id) {
            this.Id = id;
        }

        /// <summary>
        /// Width, when set, is copied verbatim into an inline style, so it needs its unit, as in
        /// "200px". An AwpxException raised inside the try block is rethrown as TagEngineException.
        /// </summary>
        protected internal virtual void PrintTitle() {
            try {
                StringBuilder buffer = new StringBuilder();
                buffer.Append("<span class=\"clip\" ");
                if(null != Width) {
                    buffer.Append(" style=\"width: ").Append(Width).Append("\"");
                }
                buffer.Append(" title=\"")
                        .Append(Formatter.Format(PageContext.GetRequestContext(), Id))
                        .Append("\"").Append(">")
                        .Append(Formatter.Format(PageContext.GetRequestContext(), ShortDisplayName)).Append("</span>");
                this.Out.Write(buffer.ToString());
            }
            catch (AwpxException e) {
                throw new TagEngineException(e);
            }
        }
    }
}
