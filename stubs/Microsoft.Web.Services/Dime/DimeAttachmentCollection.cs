// Stand-in for WSE's Microsoft.Web.Services.Dime.DimeAttachmentCollection (WSE is served by
// no registry). The parts of a DIME message in order, looked up by index or by id.
using System.Collections;

namespace Microsoft.Web.Services.Dime
{
    public class DimeAttachmentCollection : CollectionBase
    {
        public DimeAttachmentCollection()
        {
        }

        /// <summary>
        /// Reads every record of the message into an attachment.
        /// </summary>
        public DimeAttachmentCollection(DimeReader reader)
        {
            for (DimeRecord rec = reader.ReadRecord(); rec != null; rec = reader.ReadRecord())
                Add(new DimeAttachment(rec.Id, rec.Type, rec.TypeFormat, rec.BodyStream));
        }

        public DimeAttachment this[int index]
        {
            get { return (DimeAttachment) List[index]; }
        }

        public int Add(DimeAttachment attachment)
        {
            return List.Add(attachment);
        }

        public bool Contains(string id)
        {
            return IndexOf(id) >= 0;
        }

        public int IndexOf(string id)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Id == id)
                    return i;
            }
            return -1;
        }
    }
}
