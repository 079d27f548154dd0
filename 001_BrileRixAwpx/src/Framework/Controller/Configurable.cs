/*
 * Base for components built from a config object. It stores that config, offers empty Init and
 * Destroy hooks, and logs lifecycle entry and exit under the runtime type's full name. Instance
 * creates the object by type. When a config is given, it first sets up the loggers from that
 * config, then runs InitFromConfig between entry and exit log calls, and translates any exception.
 */
using System;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Logging;
using BrileRix.Awpx.Framework.Common;
using BrileRix.Awpx.Framework.Config;
using BrileRix.Awpx.Utils;

namespace BrileRix.Awpx.Framework.Controller {

/// <note>
/// Not localized; uses fixed locale.
/// </note>
public abstract class Configurable {

	private ConfigBase Config;

	protected internal Configurable() { }

	internal virtual void InitFromConfig(ConfigBase config) {
		this.Config = config;
	}

	public virtual ConfigBase GetConfig() {
		return Config;
	}

	public virtual void Init() {}

	public virtual void Destroy() {}

	protected internal virtual Logger GetLifecycleLogger() {
		return AwpxLoggerUtil.GetLifecycleLogger();
	}

	protected internal virtual void LogEntry(String method, String msg) {
		if (msg != null) {
			GetLifecycleLogger().Entering(GetType().FullName, method, msg);
		} else {
			GetLifecycleLogger().Entering(GetType().FullName, method);
		}
	}

	protected internal virtual void LogExit(String method) {
		GetLifecycleLogger().Exiting(GetType().FullName, method);
	}

	internal static Configurable Instance(System.Type cls, ConfigBase config) {
		try {
			// The cast throws if cls is not a Configurable, and that error goes through the
			// translation below.
			Configurable c = (Configurable) JClassLoader.NewInstance(cls);
			if (config != null) {
				// Loggers are set up before the first log call for this instance, so the entry log
				// already uses them.
				c.InitLogging(config);
				c.LogEntry("initFromConfig()", "Id=" + config.GetId()); 
			} else {
				c.LogEntry("initFromConfig()", null);
			}
			c.InitFromConfig(config);
			c.LogExit("initFromConfig()");

			return c;
		} catch (System.Exception e) {
			System.Exception ex = AwpxFrameworkUtils.TranslateException(e);
			// When translation returns the same exception, a bare throw keeps its stack trace;
			// otherwise the translated exception is thrown.
			if (ex == e) {
				throw;
			}
			throw ex;
		}
	}

	internal virtual void InitLogging(ConfigBase config) {
		LogConfig[] lcs = config.GetLogConfigs();
		for (int i = 0; i < lcs.Length; ++i) {
			LogConfig lc = lcs[i];
			// Each log config sets up one logger by its id with its level, file and console flag.
			AwpxLoggerUtil.InitLogger(lc.GetId(), lc.GetLevelString(), lc.GetLogFile(), lc.IsLogToConsole());
		}
	}
}
}
