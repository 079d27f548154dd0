/*
 * Stands in for a metrics agent without contacting one: the managed query returns true, the
 * managed and active setters echo their argument, the log level is always none, and the
 * configuration calls do nothing. Each metrics method writes the XML declaration and an opening
 * sample element, then FillValues appends one value element per sample and the closing tag, so the
 * header and FillValues must stay paired. Values come from a random generator seeded with the end
 * time, so the same end time yields the same samples.
 */
using System.Text;

using BrileRix.Util;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Metadata;
using BrileRix.Products.Deved.Ui.Util;

namespace BrileRix.Products.Deved.Model.Impl.Simple
{
    [System.Serializable]
    public class SimpleAgent : KomAgentImpl
    {
        private const string XMLTag = "<?xml version='1.0'?>\n";

        public SimpleAgent(string ignored)
            : base(ignored)
        {
        }

        /// <summary>
        /// Every service is reported as managed, whatever its name.
        /// </summary>
        public override bool GetManaged(string serviceName)
        {
            return true;
        }

        /// <summary>
        /// The requested state comes back as the result, so KomWebServiceImpl.SetManaged stores
        /// exactly what it asked for.
        /// </summary>
        public override bool SetManaged(string serviceName, bool managed)
        {
            return managed;
        }

        public virtual bool SetActive(bool active)
        {
            return active;
        }

        /// <summary>
        /// Get the metrics for the web service at the given bucket as a set of samples.
        /// </summary>
        public override string GetWebServiceMetrics(string serviceName, int bufferId, long lastRequested)
        {
            StringBuilder samples = new StringBuilder();

            BrileRix.System_Mappings.StringBuilder.append(samples, XMLTag);

            BrileRix.System_Mappings.StringBuilder.append(samples, "<sample service=\"" + serviceName + "\" bucket=\"" +
                                 KomUtils.GetBufferName(bufferId) + "\">\n");

            FillValues(bufferId, lastRequested, samples);

            return samples.ToString();
        }

        /// <summary>
        /// Get the metrics for the operation at the given bucket as a set of samples.
        /// </summary>
        public override string GetOperationMetrics(string serviceName, string operationName, int bufferId, long lastRequested)
        {
            StringBuilder samples = new StringBuilder();

            BrileRix.System_Mappings.StringBuilder.append(samples, XMLTag);

            BrileRix.System_Mappings.StringBuilder.append(samples, "<sample service=\"" + serviceName + "\" operation=\"" +
                                 operationName + "\" bucket=\"" + KomUtils.GetBufferName(bufferId) + "\">\n");
            FillValues(bufferId, lastRequested, samples);

            return samples.ToString();
        }

        /// <summary>
        /// Gets the LogLevel for the given web service.
        /// </summary>
        public override int GetLogLevel(string wsName)
        {
            return BrileRix.Products.Deved.Model.Log.KomLog_Constants.LOG_LEVEL_NONE;
        }

        public override void SendServiceConfiguration(string wsName, int logLevel)
        {
        }

        private void FillValues(int bucket, long lastRequested, StringBuilder samples)
        {
            int allFaults = 0;
            int allMatched = 0;
            int allRespTime = 0;
            int steps = 1;

            // A nonzero lastRequested produces one sample ending there; zero marks a first fetch,
            // which produces 60 samples ending at the current time.
            long end = lastRequested;
            if (end == 0)
            {	// first fetch for bucket
                steps = 60;	// go back an hour
                end = JSystem.CurrentTimeMillis();
            }

            int inc = 0;	// delta change per sample
            // A bucket id other than the three listed leaves inc at 0, so every sample gets the
            // same timestamp.
            switch (bucket)
            {
                case KomMetrics_Constants.SECONDS_BUFFER:
                    inc = 5000;	// 5 sec
                    break;
                case KomMetrics_Constants.MINUTES_BUFFER:
                    inc = 60000;	// 1 min
                    break;
                case KomMetrics_Constants.HOURS_BUFFER:
                    inc = 3600000;	// 1 hour
                    break;
            }

            // For the minute bucket on a first fetch, this is now minus 60 × 60000 = 3,600,000 ms,
            // and the loop stamps samples from one hour ago up to one minute ago; for the hour
            // bucket, 60 × 3,600,000 = 216,000,000 still fits in an int.
            long sampleTime = end - steps * inc;

            JRandom rndm = new JRandom(end);
            // The bounds grow with the bucket: a minute sample allows up to 60 faults and 600
            // messages, a five-second sample 5 and 50.
            int max_faults = inc / 1000;
            int max_count = inc / 100;
            int max_resp = 1000;

            for (int i = 0; i < steps; i++)
            {
                // get random faults, responses per second
                int faults = rndm.NextInt(max_faults);
                int max = rndm.NextInt(max_resp);
                int resp;
                // A maximum response time of 0 gives an average of 0 without another draw.
                if (max > 0)
                {
                    resp = rndm.NextInt(max);
                }
                else
                {
                    resp = 0;
                }
                int count = rndm.NextInt(max_count);

                samples.Append("<value faults=\""+faults+"\" avgResp=\""+resp+"\" maxResp=\"" + max +
                               "\" count=\""+count+"\" timestamp=\"" + sampleTime + "\" />\n");

                allFaults += faults;
                allMatched += count;
                allRespTime += resp * count;

                sampleTime = sampleTime + inc;
            }

            // end of aggregate data samples
            BrileRix.System_Mappings.StringBuilder.append(samples, "</sample>\n");
        }

        public override bool AgentInUse()
        {
            return false;
        }

        public override void SendDefinitionConfiguration()
        {
        }
    }
}
