using BrileRix.Util.Text;

namespace BrileRix.AgentSec.MsgSec.XMLEnc.DotNet {
	/// <summary>
	/// Holds utility classes and constants used in XML Encryption processing
	/// </summary>
	public 	class Package {
		public static readonly TextManager Errors;
		public const string NAME = "com.brilerix.agent.msgsec.xmlenc.dotnet";

		public Package(){}

		//initialize Resource bundle..
		static Package(){
			// Errors is initialised once, before the first use of Package.
			Errors = TextManager.GetTextManager(Package.NAME, "Error", BrileRix.AgentSec.MsgSec.XMLEnc.Package.Errors, typeof(BrileRix.AgentSec.MsgSec.XMLEnc.DotNet.Package));
		}
	}
}
