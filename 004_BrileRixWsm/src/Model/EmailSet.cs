/*
 * Holds one e-mail delivery entry of a notification: detail text, a recipient list, a style and a
 * format. Recipients can also be set and read as one string: ParseRecipients splits it with
 * JStringTokenizer's default delimiters, and GetRecipientsAsString joins the entries with single
 * spaces.
 */
using System;
using System.Text;
using BrileRix.Framework.Util;

namespace BrileRix.Wsm.Model
{
    [Serializable]
	public class EmailSet
	{
		public virtual string GetStyle()
		{
			return MStyle;
		}
		public virtual void SetStyle(string value)
		{
			MStyle = value;
		}
		public virtual string GetFormat()
		{
			return MFormat;
		}
		public virtual void SetFormat(string value)
		{
			MFormat = value;
		}
		public virtual string GetDetailText()
		{
			return MDetailText;
		}
		public virtual void SetDetailText(string value)
		{
			MDetailText = value;
		}
		public virtual JArrayList GetRecipients()
		{
			return MRecipients;
		}
		public virtual string GetRecipientsAsString()
		{
			StringBuilder recips = new StringBuilder();
			// A space goes before every entry but the first, so two recipients a and b give "a b".
			for (int i = 0, n = MRecipients.Size(); i < n; i++)
			{
				if (i > 0)
				{
					BrileRix.System_Mappings.StringBuilder.append(recips, ' ');
				}
				BrileRix.System_Mappings.StringBuilder.append(recips, (string) MRecipients.Get(i));
			}
			return recips.ToString();
		}
		public virtual void SetRecipientsAsString(string recipients)
		{
			MRecipients = ParseRecipients(recipients);
		}
		public static JArrayList ParseRecipients(string recipients)
		{
			JArrayList list = new JArrayList();
			JStringTokenizer tok = new JStringTokenizer(recipients);
			while (tok.HasMoreTokens())
			{
				list.Add(tok.NextToken());
			}
			return list;
		}
		public EmailSet(string detailText, JArrayList recipients, string style, string format)
		{
			MDetailText = detailText;
			// A null detail text is stored as empty, so GetDetailText returns a string unless
			// SetDetailText later stores null.
			if (MDetailText == null)
			{
				MDetailText = "";
			}
			MRecipients = recipients;
			MStyle = style;
			MFormat = format;
		}
		
		private string MDetailText;
		private JArrayList MRecipients;
		private string MStyle;
		private string MFormat;
	}
}
