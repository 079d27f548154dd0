/*
 * Builds an in-memory table of 50 generated sample messages and answers message queries from it.
 * Static initialisation fills the shared Messages map once, when the class is first used, with a
 * time stamp, response type, operation name, response time and three text fields drawn from the
 * fixed arrays by a clock-seeded random generator. GetMessage looks one message up by id.
 * GetWebServiceMessages returns the whole table, and GetOperationMessages filters it by operation
 * name. The data differs from run to run because the seed is the current time in milliseconds.
 */
using System;
using BrileRix.Framework.Util;
using BrileRix.System_Mappings;
namespace BrileRix.Products.Deved.Ui.Model
{
	public class KomMessage
	{
		/// <summary>
		/// Key of the message in the shared Messages map: the decimal text of its loop index, "0"
		/// to "49".
		/// </summary>
		private string Id;
		private JDate TimeStamp;
		private string ResponseTime;
		private string ResponseType;
		private string OperationName;
		/// <summary>
		/// Holds three strings in order, a purchaser, a destination and a number text; ToString
		/// casts each element to string.
		/// </summary>
		private JArrayList Fields;

		public KomMessage(string id)
		{
			Id = id;
		}
		
		public virtual string GetId()
		{
			return (Id);
		}
		public virtual JDate GetTimeStamp()
		{
			return (TimeStamp);
		}
		public virtual string GetResponseTime()
		{
			return (ResponseTime);
		}
		public virtual string GetResponseType()
		{
			return (ResponseType);
		}
		public virtual JArrayList GetFields()
		{
			return (Fields);
		}

		public virtual string GetOperationName()
		{
			return (OperationName);
		}

		/// <summary>
		/// Appends each field after the header as " [value]", in list order; Fields must be set, as
		/// it is for every message MakeMessages creates.
		/// </summary>
		public override string ToString()
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(BrileRix.Framework.Lang.StringBufferSupport.Append(StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(builder, "Message {"), "id=["), Id), "] timeStamp=["), TimeStamp), "] responseTime=["), ResponseTime), "] responseType=["), ResponseType), "]");
			IJIterator iterator = Fields.Iterator();
			while (iterator.HasNext())
			{
				string field = (string) iterator.Next();
				StringBuilder.append(StringBuilder.append(StringBuilder.append(builder, " ["), field), "]");
			}
			return builder.ToString();
		}
		
		public static KomMessage GetMessage(string id)
		{
			return (KomMessage) Messages.Get(id);
		}

		/// <summary>
		/// The webServiceId argument is not used; the result is the live value view of the shared
		/// map, covering all 50 messages.
		/// </summary>
		public static IJCollection GetWebServiceMessages(string webServiceId)
		{
			return (Messages.Values());
		}
		
		/// <summary>
		/// The incoming operationName is replaced by a name picked at random from OPERATIONS before
		/// filtering, so the result holds the messages of one random operation.
		/// </summary>
		public static IJCollection GetOperationMessages(string webServiceId, string operationName)
		{
			JDate date = new JDate();
			long ms = date.GetTime();
			JRandom random = new JRandom (ms);
			operationName = OPERATIONS [random.NextInt (OPERATIONS.Length)];
			
			JArrayList list = new JArrayList();
			
			IJIterator iterator = Messages.Values().Iterator();
			while (iterator.HasNext())
			{
				KomMessage message = (KomMessage) iterator.Next();
				if (operationName.Equals(message.GetOperationName()))
				{
					list.Add(message);
				}
			}
			return list;
		}

		/// <summary>
		/// Five of the eight entries are "OK", so each draw yields "OK" with probability 5/8.
		/// </summary>
		private static readonly string[] RESPONSE_TYPES = {"fault (421)", "OK", "OK", "OK", "OK", "OK", "fault (server)", "fault (unexpected)"};

		private static readonly string[] PURCHASERS = {"J. Doe", "M. Roe", "K. Smith", "L. Jones"};

		private static readonly string[] DESTINATIONS = {"El Pueblo de Nuestra Señora la Reina de los Angeles de Porciúncula", "Paris, Texas", "Baghdad Cafe", "Sea of Tranquility"};

		private static readonly string[] OPERATIONS = {"DummyOperation-1", "DummyOperation-2", "DummyOperation-3", "DummyOperation-4"};

		/// <summary>
		/// C# runs static field initialisers in textual order, so this must stay below the arrays
		/// MakeMessages reads; placed above them, those arrays would still be null.
		/// </summary>
		private static JHashMap Messages = MakeMessages();

		private static JHashMap MakeMessages() 
		{
			JHashMap map = new JHashMap();
			
			JDate date = new JDate();
			long ms = date.GetTime();
			JRandom random = new JRandom (ms);

			const int SZ = 50;

			for (int ii = 0; ii < SZ; ii++) 
			{
				KomMessage message = new KomMessage("" + ii);
				
				// Spaces messages 1,000,000 ms apart, starting 100,000,000 ms before now: message
				// 0 at now−100,000,000 and message 49 at now−51,000,000.
				message.TimeStamp = new JDate (ms - 100000000L + ii*1000000);
				
				message.ResponseType = RESPONSE_TYPES [random.NextInt (RESPONSE_TYPES.Length)];
				
				message.OperationName = OPERATIONS [random.NextInt (OPERATIONS.Length)];
				
				// Response time is the text of a whole number from 0 to 999.
				message.ResponseTime = "" + random.NextInt(1000);
				
				message.Fields = new JArrayList();
				
				message.Fields.Add (PURCHASERS [random.NextInt (PURCHASERS.Length)]);
				message.Fields.Add (DESTINATIONS [random.NextInt (DESTINATIONS.Length)]);
				// Number text of the form "integer.fraction", with 0–999 before the dot and 0–99
				// after it, for example "412.7".
				message.Fields.Add ("" + BrileRix.Framework.Support.ToString (random.NextInt (1000) + "." + random.NextInt (100)));

				map.Put (message.GetId(), message);
				map.Put (message.GetId(), message);
			}

			return map;
		}

		public static void Main(string[] args) 
		{
			GetOperationMessages ("webService1", "1234");
		}
	}
}
