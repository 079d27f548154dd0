/*
 * Keeps body parts in a list in the order added. GetPart casts the stored part, so a part that is
 * not MIME throws InvalidCastException.
 */
using System.Collections;

namespace BrileRix.Framework.Mail.Internet
{
	public class JMimeMultipart : JMultipart
	{
        private ArrayList _theParts = new ArrayList();

		public JMimeMultipart() {
		}

		public override void AddBodyPart(JBodyPart part) {
            _theParts.Add(part);
		}

		public override int GetCount() {
            return _theParts.Count;
		}

        public JMimeBodyPart GetPart(int index) {
            return (JMimeBodyPart) _theParts[index];
        }
    }
}
