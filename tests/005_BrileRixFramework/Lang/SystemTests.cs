/*
 * Checks the Java-style system facade: property lookup with its fallbacks to runtime values and
 * AppDomain data, conversion between epoch milliseconds and DateTime, array copying, and
 * reflective creation through the class loader.
 */
using System;
using BrileRix.Framework.Lang;
using Xunit;

namespace BrileRix.Tests.Lang {
	public class SystemTests {
		[Fact]
		public void PropertiesDescribeTheDotNetRuntime() {
			Assert.Equal(".NET", JSystem.GetProperty("os.arch"));
			Assert.Equal(Environment.NewLine, JSystem.GetProperty("line.separator"));
			Assert.Equal(System.IO.Path.DirectorySeparatorChar.ToString(), JSystem.GetProperty("file.separator"));
			Assert.False(string.IsNullOrEmpty(JSystem.GetProperty("java.io.tmpdir")));
			// A name with no value gives null, or the supplied default.
			Assert.Null(JSystem.GetProperty("tests.lang.unset"));
			Assert.Equal("fallback", JSystem.GetProperty("tests.lang.unset", "fallback"));
		}

		[Fact]
		public void UnknownPropertiesComeFromAppDomainData() {
			// A name with no built-in value is looked up as AppDomain data under this key prefix,
			// so setting this entry makes the property visible.
			AppDomain.CurrentDomain.SetData("BrileRix.SystemProperties.tests.lang.flag", "True");
			Assert.Equal("True", JSystem.GetProperty("tests.lang.flag"));
			// GetBoolean reads the property and takes "True" as true; an unset name gives false.
			Assert.True(JBoolean.GetBoolean("tests.lang.flag"));
			Assert.False(JBoolean.GetBoolean("tests.lang.unset"));
		}

		[Fact]
		public void MillisecondsCountFromTheUnixEpoch() {
			// 1000 ms after the epoch is one second past midnight UTC, and 86,400,000 ms is one
			// day.
			Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 1, DateTimeKind.Utc), JSystem.UtcDateSinceEpoch(1000));
			Assert.Equal(86400000L, JSystem.UtcTimeSinceEpoch(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc)));
			long now = JSystem.CurrentTimeMillis();
			// The clock reading may not be later than DateTime.UtcNow read afterwards, and may lag
			// it by at most five seconds.
			Assert.InRange(JSystem.UtcTimeSinceEpoch(DateTime.UtcNow) - now, 0, 5000);

			int[] numbers = { 1, 2, 3, 4 };
			// The overlapping copy acts as if through a temporary: the source 1,2,3 lands at
			// indexes 1 to 3, giving 1,1,2,3 rather than 1,1,1,1.
			JSystem.Arraycopy(numbers, 0, numbers, 1, 3);
			Assert.Equal(new[] { 1, 1, 2, 3 }, numbers);
		}

		/// <summary>
		/// Fixtures that a no-argument call cannot create: an abstract type, one whose only
		/// constructor needs an argument, and one whose constructor throws.
		/// </summary>
		public abstract class AbstractThing { }
		public class NeedsArgument { public NeedsArgument(int x) { } }
		public class Failing { public Failing() { throw new InvalidOperationException("ctor"); } }

		[Fact]
		public void ClassLoaderCreatesOnlyInstantiableTypes() {
			Assert.IsType<System.Text.StringBuilder>(JClassLoader.NewInstance(typeof(System.Text.StringBuilder)));
			Assert.Throws<JInstantiationException>(() => JClassLoader.NewInstance(typeof(AbstractThing)));
			Assert.Throws<JInstantiationException>(() => JClassLoader.NewInstance(typeof(NeedsArgument)));
			// An exception thrown by the constructor itself comes out as is, not wrapped in
			// JInstantiationException.
			Assert.Throws<InvalidOperationException>(() => JClassLoader.NewInstance(typeof(Failing)));
			Assert.Throws<JNoSuchMethodException>(() => ReflectionSupport.GetMethod(typeof(string), "NoSuch",
				System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null,
				System.Reflection.CallingConventions.Any, null, null));
		}
	}
}
