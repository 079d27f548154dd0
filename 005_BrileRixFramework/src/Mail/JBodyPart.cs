/*
 * Abstract body part; each subclass decides where SetText keeps its text.
 */
namespace BrileRix.Framework.Mail
{
	public abstract class JBodyPart
	{
		public abstract void SetText(string s);

		protected JBodyPart()
		{
		}
	}
}
