/*
 * Abstract part container that is also a JMimeMessage, built through that class's protected
 * constructor.
 */
namespace BrileRix.Framework.Mail
{
	public abstract class JMultipart	: BrileRix.Framework.Mail.Internet.JMimeMessage
	{
		public abstract void AddBodyPart(JBodyPart part);

		public abstract int GetCount();

		protected JMultipart()
		{
		}
	}
}
