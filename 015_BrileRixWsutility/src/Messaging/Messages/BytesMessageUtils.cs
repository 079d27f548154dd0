/*
 * Helpers that read bytes from a JInputStream and store byte arrays as message content.
 */
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Util;

namespace BrileRix.Wsutility.Messaging.Messages
{
	public class BytesMessageUtils : MessageUtils
	{
		public static byte[] ReadBytes(JInputStream @in, int len)
		{
			byte[] b;
			// A negative length means unknown size: the stream is read in 4096-byte chunks until
			// Read returns a negative count.
			if (len < 0)
			{
				// indeterminate size
				JByteArrayOutputStream bytes =  new JByteArrayOutputStream();
				byte[] buf =  new byte[4096];
				int count;
				while ((count = @in.Read(buf))>= 0)
				{
					bytes.Write(buf, 0, count);
				}
				b = bytes.ToByteArray();
			}
			else
			{
				b =  new byte[len];
				// If the stream ends early, the array keeps length len with zeros after the data;
				// for example, with len 10, reads of 6 and then -1 give 6 bytes and 4 zeros.
				int num = @in.Read(b);
				// have to loop, because the input stream does not
				// guarantee that a single read will read more than 1 byte
				for (int totalNum = 0; num >= 0; )
				{
					totalNum += num;
					if (totalNum >= len)
						break;
					num = @in.Read(b, totalNum, len - totalNum);
				}
			}
			return b;
		}

		public static void  SetByteContentCopy(MessageContent target, byte[] input, int start, int len)
		{
				// Copies the slice so later changes to the input array do not affect the stored
				// content.
				byte[] tmp =  new byte[len];
				JSystem.Arraycopy(input, start, tmp, 0, len);
				target.SetBytesContent(tmp);
		}

		public static void  SetByteContentCopy(MessageContent target, JInputStream input, int len)
		{
				byte[] tmp = ReadBytes(input, len);
				target.SetBytesContent(tmp);
		}
	}
}
