using System;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Instruments;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Monitoring {
	
	using System.Xml;
	using BrileRix.AgentNS;
	using BrileRix.Framework.Lang;
	using BrileRix.Logging;
	using BrileRix.Util.Text;
	using BrileRix.Xmlaccess.Digester;
	using BrileRix.Xmlaccess.Utils;
	
	public class SnapshotBufferConfig {
		private const System.String CLASS_LOCAL = "SnapshotBufferConfig";
		/// <summary> Maintain the name of the class to locate the resource bundle.
		/// 
		/// </summary>
		private static readonly System.String CLASS_NAME = "com.brilerix.agent.monitoring" + "." + CLASS_LOCAL;
		
		/// <summary> Defines the level of logging.
		/// 
		/// </summary>
		private static Logger M_logger = BrileRix.Logging.Logger.GetLogger(CLASS_NAME);
		
		/// <summary> Maintain the textmanager object for error messages.
		/// </summary>
		private static TextManager Errors = Package.Errors;
		
		/// <summary> Expiration period associated with the buffer. This type
		/// is used to represent time in milliseconds between 0
		/// and the maximum long value.
		/// </summary>
		private long M_Buffer_Expiration_Period;
		
		/// <summary> Indicates the minimum number of records per buffer.
		/// </summary>
		private int M_minimumRecords = 0;
		
		/// <summary> Name of the snapshot buffer.
		/// </summary>
		private QName M_Buffer_Name;
		
		private SnapshotBufferHandler M_buffer;
		
		public SnapshotBufferConfig(AgentConfig conf, XmlElement root) {
			Configure(conf, root);
		}
		/// <summary> Configure the Message Buffer
		/// </summary>
		/// <param name="conf">
		/// The configuration associated with the agent.
		/// </param>
		/// <param name="root">
		/// The DOM element through which the buffer is obtained.
		/// </param>

		public virtual void Configure(AgentConfig conf, XmlElement root) {
			System.String name = conf.GetRequiredAttr(root, null, "name", "snapshot buffer name");
			if (name == null) {
				name = "-unknown-";
			}
			M_Buffer_Name = conf.BuildDefinitionQName(name);


			XmlNodeList expirationElems = root.GetElementsByTagName("expirationPeriod", "http://namespace.brilerix.com/amf");      
			if(expirationElems.Count > 0) {
				System.String expire = XMLUtils.GetNodeString(expirationElems.Item(0));

				JStringTokenizer periodTokens = new JStringTokenizer(expire, ":");
				// The period must have exactly four colon-separated fields,
				// days:hours:minutes:seconds; e.g. "1:2:0:30" gives 93630000 ms.
				if(periodTokens.CountTokens() == 4) {
					long days = 0, hours = 0, min = 0, sec = 0;
					for (int i = 1; periodTokens.HasMoreTokens(); i++) {
						System.String token = periodTokens.NextToken();
						switch(i) {
							// first token indicates days
							case 1:
								days = new JLong(token).LongValue();
								break;
							// second token indicates hours
							case 2: 
								hours = new JLong(token).LongValue();
								break;
							// third token indicates minutes
							case 3: 
								min = new JLong(token).LongValue();
								break;
							// fourth token indicates seconds
							case 4: 
								sec = new JLong(token).LongValue();
								break;			
						}
					}

					// all of these are in milliseconds so multiplied by 1000.
					M_Buffer_Expiration_Period = ((days * 24 * 3600 * 1000) + (hours * 3600 * 1000) + (min * 60 * 1000) + (sec * 1000));
					// A zero period is rejected; configuration stops here and no buffer is
					// created.
					if(M_Buffer_Expiration_Period == 0) {
						conf.ReportError(AgentConfig_Constants.ERROR, expirationElems.Item(0), null, 
							Errors, "invalid-exp", new Object[] {expire, M_Buffer_Name});
						return;
					}
				} else {
					conf.ReportError(AgentConfig_Constants.ERROR, expirationElems.Item(0), null, 
						Errors, "invalid-exp", new Object[] {expire, M_Buffer_Name});
					return;
				}

				XmlElement rec = (XmlElement) expirationElems.Item(0);
				System.String minRecords = rec.GetAttribute("minimumRecords");
				// An absent or empty minimumRecords keeps the default of 0; unparsable or negative
				// text is reported as an error.
				if(minRecords != null && !minRecords.Equals("")) {
					try {
						M_minimumRecords = JInteger.ParseInt(minRecords);
					}
					catch(Exception) {
						// A parse failure is mapped to -1 so that the negative check below reports
						// it.
						M_minimumRecords = -1;
					}
					if(M_minimumRecords < 0) {
						conf.ReportError(AgentConfig_Constants.ERROR, expirationElems.Item(0), null, Errors, "invalid-minRecords", new Object[] {minRecords, M_Buffer_Name});
						return;
					}
				}
			} else {
				conf.ReportError(AgentConfig_Constants.ERROR, root, null, 
								 Errors, "no-exp", new Object[] {M_Buffer_Name});
				return;
			}

			bool newBufferCreated = false;
			AgentConfig previousConfig = conf.GetActiveConfiguration();
			// On reconfiguration the buffer of the same name from the active configuration is
			// reused, so the records already held are kept.
			if(previousConfig != null) {
				MonitoringConfigurer previousConfigurer = (MonitoringConfigurer) previousConfig.GetFacilityConfig("com.brilerix.monitoring");
				if(previousConfigurer != null) {
					JHashMap previousBufferMap = previousConfigurer.GetSnapshotBuffers();
					if(!previousBufferMap.IsEmpty()) {
						SnapshotBufferHandler bufferOnFile = (SnapshotBufferHandler) previousBufferMap.Get(M_Buffer_Name);
						if(bufferOnFile != null) {
							M_buffer = bufferOnFile;
							newBufferCreated = true;
						}
					}
				}
			}

			// A new buffer is created only when no earlier buffer with this name exists.
			if(newBufferCreated == false) {
				M_buffer = new SnapshotBufferHandler(M_Buffer_Name, M_Buffer_Expiration_Period);
			}
		}
		/// <summary> 
		/// </summary>
		/// <returns> The snapshot buffer handler.
		/// </returns>
		public virtual SnapshotBufferHandler GetSnapshotBuffer() {
			return M_buffer;
		}
		/// <summary>
		/// Applies this configuration's period and minimum record count to the buffer, which
		/// matters when that buffer was reused from an earlier configuration.
		/// </summary>
		public virtual void SetExpiractionPeriod() {
			M_buffer.SetExpirationPeriod(M_Buffer_Expiration_Period);
			M_buffer.SetBufferSize(M_minimumRecords);
		}
		public virtual QName GetBufferName() {
			return M_Buffer_Name;
		}
	}
}
