/*
 * Body part holding plain text; SetText stores the string as given and GetText returns it, null
 * until set.
 */
namespace BrileRix.Framework.Mail.Internet
{
	public class JMimeBodyPart : JBodyPart
	{
        private string _theText;

		public JMimeBodyPart() : base() {
		}

		public override void SetText(string s) {
            _theText = s;
		}

        public virtual string GetText() {
            return _theText;
        }
    }
}
