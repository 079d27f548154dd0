/*
 * Builds logging objects through two static methods, and the private constructor keeps the class
 * from being instantiated. Create passes every setting unchanged to a new StandardLogBundle.
 * CreateReader passes the name and locations to a new StandardLogBundleReader. Each object is
 * opened before it is returned, so callers receive a ready bundle or reader, and any failure while
 * opening surfaces from the factory call.
 */
using System;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util.Logging;

namespace BrileRix.Util.Logging
{
	
public class LogBundleFactory
{
	private LogBundleFactory()
	{}
	public static LogBundle Create(String name, String baseLocation,
												String relativeLocation,
												LoggingLimits limits,
                                                int numTables,
                                                long maxSyncDelay,
												IJMap fixedProperties,
												FilePropertyPolicy varProperties,
                                                RotatePolicy rotate,
                                                ObsoletePolicy obsolete)
	{
		
		LogBundle newBundle = new StandardLogBundle(name,
													baseLocation,
													relativeLocation,
													limits,
                                                    numTables,
                                                    maxSyncDelay,
													fixedProperties,
													varProperties,
                                                    rotate,
                                                    obsolete);
		newBundle.Open();
		return newBundle;
	}

    public static LogBundleReader CreateReader(String name, String baseLocation,
                                               String relativeLocation)
    {
        LogBundleReader reader = new StandardLogBundleReader(name, baseLocation,
            relativeLocation);
        reader.Open();
        return reader;
    }
}
}
