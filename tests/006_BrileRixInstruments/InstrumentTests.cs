/*
 * Tests the counter, average and computed instruments in two ways: through their direct methods,
 * and through methods found by name on their instrument type and invoked with XPath arguments.
 * Further tests cover state changes, alarm limits, value-change and threshold-crossing listeners,
 * and the live XML element that shows an instrument to XPath. Indexed instruments, which keep one
 * value per index, are tested as well. The tests share the Call helper and the Recorder listener.
 */
using System;
using System.Xml;
using BrileRix.Framework.Lang;
using BrileRix.Instruments;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Xml;
using Xunit;
using Assert = Xunit.Assert;

namespace BrileRix.Tests.Instruments
{
    public class InstrumentTests
    {
        private const string AMF = "http://namespace.brilerix.com/amf";

        /// <summary>
        /// Looks up the method by name on the instrument's type and invokes it on the instrument
        /// with the given arguments. The names used must exist, since FindMethod returns null for
        /// an unknown name, as a test below shows.
        /// </summary>
        private static void Call(Instrument inst, string method, params XPathObject[] args)
        {
            inst.GetInstrumentType().FindMethod(method).Invoke(inst, args);
        }

        /// <summary>
        /// Records each notification as its change type and crossed threshold joined by a colon,
        /// for example "thresholdCrossing:busy". It always reports itself active.
        /// </summary>
        private class Recorder : ChangeListener
        {
            public readonly System.Collections.Generic.List<string> Seen = new System.Collections.Generic.List<string>();

            public void InstrumentChanged(ChangeNotification note)
            {
                Seen.Add(note.GetChangeType() + ":" + note.GetCrossingThreshold());
            }

            public bool IsActive()
            {
                return true;
            }
        }

        [Fact]
        public void CounterCountsThroughItsTypeMethods()
        {
            Counter counter = new Counter("ap:hits", "Hits");
            // Traced: Increment gives 1, IncrementBy(4) gives 5, incrementBy 2 by name gives 7,
            // and decrement gives 6. The maximum stays at 7, and the count callback reports "6".
            counter.Increment();
            counter.IncrementBy(4);
            // The XPath number 2.0 reaches the counter as an amount of 2.
            Call(counter, "incrementBy", XPathObjectFactory.Create(2.0));
            Call(counter, "decrement");
            Assert.Equal(6, counter.GetCount());
            Assert.Equal(7, counter.GetMaximum());
            Assert.Equal("6", counter.GetCallback("count").ReturnText());
        }

        [Fact]
        public void AverageGivesMeanAndDeviationOfTheProcessedAmounts()
        {
            Average average = new Average("ap:responseTime", "Response time");
            // Amounts 2 and 4 give a mean of 3 and a deviation of 1, the square root of ((2-3)^2 +
            // (4-3)^2) / 2.
            average.ProcessAmount(2);
            Call(average, "process", XPathObjectFactory.Create(4.0));
            Assert.Equal(3.0, average.GetAverage());
            Assert.Equal(1.0, average.GetDeviation());
        }

        /// <summary>
        /// A function whose value the test changes between reads, which shows whether Computed
        /// reads it each time.
        /// </summary>
        private class Constant : ComputedFunction
        {
            public double Value;

            public double ComputeValue()
            {
                return Value;
            }
        }

        [Fact]
        public void ComputedAsksItsFunctionOnEveryRead()
        {
            Constant function = new Constant { Value = 2.5 };
            Computed computed = new Computed("ap:SineWave", "Sine wave", Instrument.STATE_NORMAL, null, function);
            Assert.Equal(2.5, computed.GetResult());
            function.Value = -1;
            // The second read sees -1, because GetResult asks the function every time instead of
            // keeping the earlier value.
            Assert.Equal(-1.0, computed.GetResult());
        }

        [Fact]
        public void ComputedWithoutAFunctionKeepsTheSetResult()
        {
            Computed computed = new Computed("ap:level", "Level");
            computed.SetResult(3.5);
            Assert.Equal(3.5, computed.GetResult());
            // The set method, called by name, replaces the stored result, and the callback formats
            // 5.0 as "5".
            Call(computed, "set", XPathObjectFactory.Create(5.0));
            Assert.Equal("5", computed.GetCallback("result").ReturnText());
        }

        [Fact]
        public void ResetDisableEnableAndFreezeMoveTheState()
        {
            Average average = new Average("ap:responseTime", "Response time");
            average.ProcessAmount(3);
            Assert.Equal("normal", average.GetState());

            // Reset moves the state to reset, and until a new amount arrives the average callback
            // reports the state instead of a number.
            Call(average, "reset");
            Assert.Equal("reset", average.GetState());
            Assert.Equal("reset", average.GetCallback("average").ReturnText());
            // The first amount after reset sets the state back to normal. The average is 5 because
            // the earlier amount 3 was dropped.
            average.ProcessAmount(5);
            Assert.Equal("normal", average.GetState());
            Assert.Equal(5.0, average.GetAverage());

            Call(average, "disable");
            Assert.Equal("disabled", average.GetState());
            // Enable does not restore normal; it leaves the instrument in reset.
            Call(average, "enable");
            Assert.Equal("reset", average.GetState());

            Counter counter = new Counter("ap:hits", "Hits");
            counter.IncrementBy(3);
            counter.Reset();
            Assert.Equal(0, counter.GetCount());
            // Freezing with "42" fixes the count at 42, so the Increment that follows changes
            // nothing.
            Call(counter, "freeze", XPathObjectFactory.Create("42"));
            Assert.Equal("frozen", counter.GetState());
            counter.Increment();
            Assert.Equal(42, counter.GetCount());
        }

        [Fact]
        public void IllegalStateChangesAndUnknownNamesAreRefused()
        {
            Counter counter = new Counter("ap:hits", "Hits");
            counter.Disable();
            // A disabled counter refuses to be set invalid, and a threshold set refuses a name
            // that its constructor did not declare.
            Assert.Throws<SystemException>(() => counter.SetInvalid());
            Assert.Throws<SystemException>(() => new InstrumentThresholds(new string[] { "high" }).SetThresholdValue("low", new JDouble(1)));
            // Calling an unknown method by name throws, with the method name in the message, while
            // FindMethod for that name only returns null.
            MethodCallException missing = Assert.Throws<MethodCallException>(() => counter.CallMethod("explode", new XPathObject[0]));
            Assert.Equal("No method explode", missing.Message);
            Assert.Null(counter.GetInstrumentType().FindMethod("explode"));
        }

        [Fact]
        public void LimitsRaiseAlarmStates()
        {
            Counter counter = new Counter("ap:hits", "Hits");
            counter.SetMaxLimit(2);
            // Count 3 is above the maximum of 2. Decrementing by 10 then leaves -7, which is below
            // the minimum of 0 set afterward.
            counter.IncrementBy(3);
            Assert.Equal("aboveMaximum", counter.CheckAllAlarms());
            counter.DecrementBy(10);
            counter.SetMinLimit(0);
            Assert.Equal("belowMinimum", counter.CheckAllAlarms());
        }

        [Fact]
        public void ListenersHearValueChangesAndThresholdCrossings()
        {
            Counter counter = new Counter("ap:hits", "Hits");
            QName setName = new QName(AMF, "load");
            InstrumentThresholds thresholds = new InstrumentThresholds(new string[] { "busy" });
            thresholds.SetThresholdValue("busy", new JDouble(3));
            // The threshold set is registered under a qualified name, and crossing listeners
            // subscribe by that same name.
            counter.SetThreshold(setName, thresholds);

            Recorder values = new Recorder();
            Recorder crossings = new Recorder();
            counter.AddValueChangeListener(values);
            counter.AddThresholdCrossingListener(setName, crossings);

            counter.Increment();
            counter.Increment();
            Assert.Empty(crossings.Seen);
            // The third increment brings the count to 3, the busy value, and the crossing listener
            // hears it once.
            counter.Increment();
            Assert.Equal(new[] { "thresholdCrossing:busy" }, crossings.Seen);
            // A value crosses a threshold when it reaches it, not when it leaves it.
            counter.DecrementBy(3);
            Assert.Single(crossings.Seen);
            // The count goes from 0 to 5, which passes 3 upward and counts as a crossing. It then
            // drops to 3, which reaches the threshold again, making three crossings in all.
            counter.IncrementBy(5);
            counter.DecrementBy(2);
            Assert.Equal(3, crossings.Seen.Count);
            // The value listener hears each of the six changes once: three increments, one
            // IncrementBy and two DecrementBy calls.
            Assert.Equal(6, values.Seen.FindAll(s => s.StartsWith("valueChange")).Count);
        }

        [Fact]
        public void AThresholdSetAgainIsCrossedOnlyAtItsNewValue()
        {
            Counter counter = new Counter("ap:hits", "Hits");
            QName setName = new QName(AMF, "load");
            InstrumentThresholds thresholds = new InstrumentThresholds(new string[] { "busy" });
            thresholds.SetThresholdValue("busy", new JDouble(3));
            counter.SetThreshold(setName, thresholds);
            // The set is changed through the instrument after registration, and crossings then
            // follow the new value 5 instead of the first value 3.
            counter.GetThreshold(setName).SetThresholdValue("busy", new JDouble(5));
            Recorder crossings = new Recorder();
            counter.AddThresholdCrossingListener(setName, crossings);
            // A count of 4 would have crossed the old value 3, but it stays below the new value 5.
            counter.IncrementBy(4);
            Assert.Empty(crossings.Seen);
            counter.Increment();
            Assert.Equal(new[] { "thresholdCrossing:busy" }, crossings.Seen);
        }

        [Fact]
        public void InstrumentElementShowsLiveValuesToXPath()
        {
            DocumentInstance doc = DocumentInstanceFactory.Create("<instruments/>", false);
            Counter counter = new Counter("ap:hits", "Hits");
            // The element is added under the document root and reads the counter when queried, so
            // later changes show without rebuilding the element.
            InstrumentElement.CreateInstrumentElement(counter, AMF, doc);

            XmlNamespaceManager ns = new XmlNamespaceManager(doc.GetDOM().NameTable);
            ns.AddNamespace("ap", AMF);
            XmlNode root = doc.GetDOM().DocumentElement;
            Assert.Equal("0", root.SelectSingleNode("ap:hits/count", ns).InnerText);
            counter.IncrementBy(5);
            // After the increment the same node reports 5, both through SelectSingleNode and
            // through an XPath string expression.
            Assert.Equal("5", root.SelectSingleNode("ap:hits/count", ns).InnerText);
            Assert.Equal("5", root.CreateNavigator().Evaluate("string(ap:hits/count)", ns));
            Assert.Equal("counter", root.SelectSingleNode("ap:hits/@ap:type", ns).Value);
            counter.Disable();
            // The state appears as an attribute in the instrument's namespace and also in the
            // serialized XML.
            Assert.Equal("disabled", root.SelectSingleNode("ap:hits/@ap:state", ns).Value);
            Assert.Contains("ap:state=\"disabled\"", root.OuterXml);
        }

        [Fact]
        public void IndexedInstrumentKeepsOneMemberPerIndexValue()
        {
            // The third argument names the index, and each distinct service value keeps its own
            // count.
            Counter counter = new Counter("ap:byService", "Per service", new string[] { "service" });
            InstrumentIndices a = new InstrumentIndices(new string[] { "service" });
            a.SetIndexValue("service", "a");
            InstrumentIndices b = new InstrumentIndices(new string[] { "service" });
            b.SetIndexValue("service", "b");
            counter.Increment(a);
            counter.Increment(a);
            counter.Increment(b);
            // a was incremented twice and b once, so they hold 2 and 1 separately.
            Assert.Equal(2, counter.GetCount(a));
            Assert.Equal(1, counter.GetCount(b));
            // An index name that was not declared for these indices is refused.
            Assert.Throws<SystemException>(() => a.SetIndexValue("host", "x"));
        }
    }
}
