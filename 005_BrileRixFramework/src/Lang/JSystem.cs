using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;

namespace BrileRix.Framework.Lang
{
    /// <summary>
    /// Standard streams, time, array copying and system properties. The properties describe
    /// this .NET runtime: "os.arch" is ".NET", and "line.separator", "file.separator",
    /// "os.name", "java.io.tmpdir", "user.dir" and "java.home" (the runtime directory) come from
    /// the environment. A name not among them is looked up as AppDomain data
    /// "BrileRix.SystemProperties.&lt;name&gt;" and then as an environment variable.
    /// </summary>
    public sealed class JSystem
    {
        private JSystem() { }

        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static readonly Properties SystemProperties = CreateProperties();

        public static readonly JPrintStream Out = new JPrintStream(Console.OpenStandardOutput());
        public static readonly JPrintStream Err = new JPrintStream(Console.OpenStandardError());
        public static readonly JInputStream In = new NativeInputStream(Console.OpenStandardInput());

        private static Properties CreateProperties()
        {
            Properties p = new Properties();
            p.SetProperty("os.arch", ".NET");
            p.SetProperty("os.name", Path.DirectorySeparatorChar == '\\' ? "Windows" : Environment.OSVersion.Platform.ToString());
            p.SetProperty("line.separator", Environment.NewLine);
            p.SetProperty("file.separator", Path.DirectorySeparatorChar.ToString());
            p.SetProperty("java.io.tmpdir", Path.GetTempPath());
            p.SetProperty("user.dir", Environment.CurrentDirectory);
            p.SetProperty("java.home", RuntimeEnvironment.GetRuntimeDirectory());
            return p;
        }

        public static String GetProperty(String key)
        {
            return SystemProperties.GetProperty(key);
        }

        public static String GetProperty(String key, String def)
        {
            return SystemProperties.GetProperty(key, def);
        }

        /// <summary>
        /// The line separator that println methods write.
        /// </summary>
        public static String NewLine
        {
            get { return GetProperty("line.separator"); }
        }

        public static long CurrentTimeMillis()
        {
            return UtcTimeSinceEpoch(DateTime.UtcNow);
        }

        /// <summary>
        /// Milliseconds from 1970-01-01 00:00 UTC to the UTC time utc.
        /// </summary>
        public static long UtcTimeSinceEpoch(DateTime utc)
        {
            return (utc.Ticks - Epoch.Ticks) / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// The UTC time that is millis milliseconds from 1970-01-01 00:00 UTC.
        /// </summary>
        public static DateTime UtcDateSinceEpoch(long millis)
        {
            return Epoch.AddTicks(millis * TimeSpan.TicksPerMillisecond);
        }

        public static DateTime LocalDateSinceEpoch(long millis)
        {
            return UtcDateSinceEpoch(millis).ToLocalTime();
        }

        public static String StringLocalDateSinceEpoch(long millis)
        {
            return LocalDateSinceEpoch(millis).ToString();
        }

        /// <summary>
        /// Copies length elements; the ranges may overlap, as in one array.
        /// </summary>
        public static void Arraycopy(Array src, int srcPos, Array dest, int destPos, int length)
        {
            Array.Copy(src, srcPos, dest, destPos, length);
        }

        /// <summary>
        /// The hash code of the object itself, whatever its GetHashCode does; 0 for null.
        /// </summary>
        public static int IdentityHashCode(object o)
        {
            return RuntimeHelpers.GetHashCode(o);
        }

        public static void Gc()
        {
            GC.Collect();
        }
    }
}
