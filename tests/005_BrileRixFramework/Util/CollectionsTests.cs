/*
 * Checks the Java-style collections: array and linked lists, iterators and sublist views, hash and
 * tree maps and sets with their range views, unmodifiable wrappers, Properties defaults and
 * loading, and a timer. Most asserts compare ToString output, which lists elements in iteration
 * order inside brackets, separated by commas with no spaces.
 */
using System;
using BrileRix.Framework.Util;
using Xunit;

namespace BrileRix.Tests.Util {
	public class ListTests {
		/// <summary>
		/// Adds the items in order, so ints go in as boxed objects.
		/// </summary>
		private static JArrayList Of(params object[] items) {
			JArrayList list = new JArrayList();
			foreach (object o in items) list.Add(o);
			return list;
		}

		[Fact]
		public void IndexedAddRemoveAndSearch() {
			JArrayList list = Of("a", "b", "a");
			// Adding at index 1 shifts the later elements right.
			list.Add(1, "x");
			Assert.Equal("[a,x,b,a]", list.ToString());
			Assert.Equal(0, list.IndexOf("a"));
			Assert.Equal(3, list.LastIndexOf("a"));
			// Remove(int) removes by position and returns the element it took out.
			Assert.Equal("x", list.Remove(1));
			// The cast picks the remove-by-value overload, which drops only the first "a", at
			// index 0, and returns true.
			Assert.True(list.Remove((object)"a"));
			Assert.Equal("[b,a]", list.ToString());
			// An index past the end throws IndexOutOfRangeException.
			Assert.Throws<IndexOutOfRangeException>(() => list.Get(5));
		}

		[Fact]
		public void ListsOfDifferentKindsAreEqualByElementsInOrder() {
			JLinkedList linked = new JLinkedList(Of("a", "b"));
			// Equality and hash depend on the elements and their order, not on the list class.
			Assert.True(Of("a", "b").Equals(linked));
			Assert.Equal(Of("a", "b").GetHashCode(), linked.GetHashCode());
			Assert.False(Of("b", "a").Equals(linked));
		}

		[Fact]
		public void IteratorRemoveDropsTheLastReturnedElement() {
			JArrayList list = Of(1, 2, 3, 4);
			IJIterator it = list.Iterator();
			// Before any Next there is no last element to remove.
			Assert.Throws<InvalidOperationException>(() => it.Remove());
			while (it.HasNext()) {
				// Removing during the walk keeps the iterator in step, so every element is still
				// visited.
				if ((int) it.Next() % 2 == 0) it.Remove();
			}
			Assert.Equal("[1,3]", list.ToString());
		}

		[Fact]
		public void IteratorFailsAfterChangeBehindItsBack() {
			JArrayList list = Of(1, 2);
			IJIterator it = list.Iterator();
			it.Next();
			// A change to the list made outside the iterator makes its next step throw.
			list.Add(3);
			Assert.Throws<InvalidOperationException>(() => it.Next());
		}

		[Fact]
		public void LinkedListIteratorAddsSetsAndWalksBack() {
			JLinkedList list = new JLinkedList(Of("a", "c"));
			IJListIterator it = list.ListIterator();
			// After Next returns "a", Add inserts "b" before the cursor, so the next Next returns
			// "c".
			it.Next();
			it.Add("b");
			Assert.Equal("c", it.Next());
			// Set replaces "c", the last element returned; Previous then walks back over "C" and
			// then "b".
			it.Set("C");
			Assert.Equal("C", it.Previous());
			Assert.Equal("b", it.Previous());
			// Remove drops "b", the element Previous returned last.
			it.Remove();
			Assert.Equal("[a,C]", list.ToString());
			Assert.Equal("a", list.GetFirst());
			Assert.Equal("C", list.RemoveLast());
		}

		[Fact]
		public void SubListIsAViewOfItsRange() {
			JArrayList list = Of(0, 1, 2, 3, 4);
			// From index 1 up to but not including 4: elements 1, 2 and 3.
			IJList sub = list.SubList(1, 4);
			Assert.Equal("[1,2,3]", sub.ToString());
			sub.Set(0, 10);
			// Writes through the view reach the list: sub index 0 is list index 1, and sub index 1
			// is list index 2.
			sub.Remove(1);
			Assert.Equal("[0,10,3,4]", list.ToString());
			// Clearing the first two removes 0 and 10, leaving [3,4].
			list.SubList(0, 2).Clear();
			Assert.Equal("[3,4]", list.ToString());
			// The upper bound 3 exceeds the size of 2.
			Assert.Throws<IndexOutOfRangeException>(() => list.SubList(1, 3));
		}

		[Fact]
		public void SortAndReverse() {
			JArrayList list = Of(3, 1, 2);
			JCollections.Sort(list);
			Assert.Equal("[1,2,3]", list.ToString());
			JCollections.Reverse(list);
			Assert.Equal("[3,2,1]", list.ToString());
		}

		[Fact]
		public void UnmodifiableViewsRefuseChanges() {
			JHashMap map = new JHashMap();
			map.Put("k", "v");
			IJMap view = JCollections.UnmodifiableMap(map);
			// The wrapper refuses writes, including through the entries it hands out, yet it shows
			// later changes made to the wrapped map.
			Assert.Throws<NotSupportedException>(() => view.Put("x", "y"));
			IJMap_Entry entry = (IJMap_Entry) view.EntrySet().Iterator().Next();
			Assert.Throws<NotSupportedException>(() => entry.SetValue("w"));
			map.Put("k", "w");
			Assert.Equal("w", view.Get("k"));
		}
	}

	public class MapAndSetTests {
		[Fact]
		public void HashMapPutReplacesAndRemoveReturnsOldValue() {
			JHashMap map = new JHashMap();
			// Put returns the previous value, or null when the key is new.
			Assert.Null(map.Put("a", 1));
			Assert.Equal(1, map.Put("a", 2));
			// A null key is allowed and counts as an entry: size 2 is "a" plus null.
			map.Put(null, "n");
			Assert.Equal("n", map.Get(null));
			Assert.Equal(2, map.Size());
			Assert.Equal(2, map.Remove("a"));
			Assert.False(map.ContainsKey("a"));
			// Removing an absent key gives null.
			Assert.Null(map.Remove("a"));
		}

		[Fact]
		public void HashMapGrowsAndKeepsEveryEntry() {
			// Starting from capacity 2, 200 keys force repeated growth, and every key must still
			// be found.
			JHashMap map = new JHashMap(2);
			for (int i = 0; i < 200; i++) map.Put("k" + i, i);
			Assert.Equal(200, map.Size());
			for (int i = 0; i < 200; i++) Assert.Equal(i, map.Get("k" + i));
		}

		[Fact]
		public void ViewsWriteThroughToTheMap() {
			JHashMap map = new JHashMap();
			map.Put("a", 1); map.Put("b", 2); map.Put("c", 3);
			IJIterator it = map.EntrySet().Iterator();
			while (it.HasNext()) {
				IJMap_Entry e = (IJMap_Entry) it.Next();
				// Both iterator Remove and entry SetValue change the map itself.
				if (e.GetKey().Equals("a")) it.Remove();
				else if (e.GetKey().Equals("b")) e.SetValue(20);
			}
			// Removing through the KeySet also writes through, so only "b" remains.
			map.KeySet().Remove("c");
			Assert.Equal(1, map.Size());
			Assert.Equal(20, map.Get("b"));
			Assert.True(map.Values().Contains(20));
		}

		[Fact]
		public void MapsAreEqualByContentAcrossKinds() {
			JHashMap hash = new JHashMap();
			JTreeMap tree = new JTreeMap();
			hash.Put("x", 1); hash.Put("y", 2);
			tree.Put("y", 2); tree.Put("x", 1);
			// A hash map and a tree map are equal when they hold the same pairs, whatever the
			// insertion order.
			Assert.True(hash.Equals(tree));
			Assert.Equal(hash.GetHashCode(), tree.GetHashCode());
			tree.Put("x", 3);
			Assert.False(hash.Equals(tree));
		}

		[Fact]
		public void TreeMapKeepsKeysSortedAndCutsRanges() {
			JTreeMap map = new JTreeMap();
			foreach (int k in new[] { 5, 1, 9, 3, 7 }) map.Put(k, "v" + k);
			Assert.Equal("[1,3,5,7,9]", map.KeySet().ToString());
			Assert.Equal(1, map.FirstKey());
			Assert.Equal(9, map.LastKey());
			// HeadMap excludes its bound and TailMap includes it; SubMap(3, 9) holds keys from 3
			// up to but not including 9.
			Assert.Equal("[1,3]", map.HeadMap(5).KeySet().ToString());
			Assert.Equal("[5,7,9]", map.TailMap(5).KeySet().ToString());
			IJSortedMap sub = map.SubMap(3, 9);
			Assert.Equal("[3,5,7]", sub.KeySet().ToString());
			Assert.Equal(3, sub.FirstKey());
			// 9 lies outside the submap, so Get gives null even though the map holds it.
			Assert.Null(sub.Get(9));
			map.Remove(5);
			// Removing 5 from the backing map shows up in the live submap view.
			Assert.Equal("[3,7]", sub.KeySet().ToString());
		}

		[Fact]
		public void ClearingASubSetRemovesOnlyItsRange() {
			JTreeSet set = new JTreeSet();
			foreach (int k in new[] { 1, 2, 3, 4, 5 }) set.Add(k);
			// No element is 6 or more, so the tail is empty.
			Assert.Equal("[]", set.TailSet(6).ToString());
			// SubSet(2, 4) covers 2 and 3, and clearing it leaves the rest of the set.
			set.SubSet(2, 4).Clear();
			Assert.Equal("[1,4,5]", set.ToString());
		}

		[Fact]
		public void TreeMapUsesItsComparator() {
			// A comparator given at construction replaces the keys' natural order.
			JTreeMap map = new JTreeMap(System.Collections.Comparer.Default);
			JTreeMap reversed = new JTreeMap(new Reverse());
			foreach (string k in new[] { "b", "c", "a" }) { map.Put(k, k); reversed.Put(k, k); }
			Assert.Equal("[a,b,c]", map.KeySet().ToString());
			Assert.Equal("[c,b,a]", reversed.KeySet().ToString());
			Assert.Equal("a", reversed.LastKey());
		}

		/// <summary>
		/// Compares with the arguments swapped, giving descending ordinal order.
		/// </summary>
		private class Reverse : System.Collections.IComparer {
			public int Compare(object x, object y) {
				return string.CompareOrdinal((string) y, (string) x);
			}
		}

		[Fact]
		public void TreeSetIsSortedWithoutDuplicates() {
			JTreeSet set = new JTreeSet();
			Assert.True(set.Add("m"));
			set.Add("c"); set.Add("x");
			// Adding an equal element returns false and leaves the set unchanged.
			Assert.False(set.Add("c"));
			Assert.Equal("[c,m,x]", set.ToString());
			Assert.Equal("c", set.First());
			Assert.Equal("x", set.Last());
			// HeadSet excludes "m" and TailSet includes it.
			Assert.Equal("[c]", set.HeadSet("m").ToString());
			Assert.Equal("[m,x]", set.TailSet("m").ToString());
			IJIterator it = set.Iterator();
			it.Next();
			// Removes "c", the first element.
			it.Remove();
			Assert.Equal("[m,x]", set.ToString());
		}

		[Fact]
		public void TreeIteratorRemoveVisitsEachElementOnceAndMovesTheFirst() {
			JTreeSet set = new JTreeSet();
			for (int k = 1; k <= 9; k++) set.Add(k);
			IJIterator it = set.Iterator();
			int seen = 0;
			// The loop removes 1 and every even number; all nine elements are still visited once,
			// and 3 becomes the first.
			while (it.HasNext()) {
				int k = (int) it.Next();
				seen++;
				if (k == 1 || k % 2 == 0) it.Remove();
			}
			Assert.Equal(9, seen);
			Assert.Equal("[3,5,7,9]", set.ToString());
			Assert.Equal(3, set.First());
		}

		[Fact]
		public void HashSetsAreEqualRegardlessOfOrder() {
			JHashSet a = new JHashSet();
			JHashSet b = new JHashSet();
			Assert.True(a.Add(1));
			Assert.False(a.Add(1));
			a.Add(2); b.Add(2); b.Add(1);
			Assert.True(a.Equals(b));
			Assert.Equal(a.GetHashCode(), b.GetHashCode());
			JArrayList keep = new JArrayList();
			keep.Add(2);
			// RetainAll returns true because 1 was removed.
			Assert.True(a.RetainAll(keep));
			Assert.Equal("[2]", a.ToString());
		}

		[Fact]
		public void PropertiesFallBackToDefaults() {
			Properties defaults = new Properties();
			defaults.SetProperty("mail.host", "localhost");
			// Keys missing from props are looked up in defaults.
			Properties props = new Properties(defaults);
			props.SetProperty("mail.test", "true");
			Assert.Equal("localhost", props.GetProperty("mail.host"));
			Assert.Equal("true", props.GetProperty("mail.test"));
			// The key is missing from both, so the given fallback is returned.
			Assert.Equal("none", props.GetProperty("brilerix.test.missing", "none"));
		}

		[Fact]
		public void LoadReadsAPropertiesFile() {
			string path = System.IO.Path.GetTempFileName();
			try {
				System.IO.File.WriteAllText(path,
					"# comment\n  ! also a comment\n\napp\\ name = a=b \nflag\nmsg=first\nmsg=it''s \\u0041\n");
				Properties props = new Properties();
				props.Load(new BrileRix.Framework.IO.JFileInputStream(path));
				Assert.Equal(3, props.Size());
				Assert.Equal("a=b", props.GetProperty("app name"));
				Assert.Equal("", props.GetProperty("flag"));
				Assert.Equal("it's A", props.GetProperty("msg"));
			} finally {
				System.IO.File.Delete(path);
			}
		}

		[Fact]
		public void ALineEndingInABackslashLoadsWithTheRest() {
			string path = System.IO.Path.GetTempFileName();
			try {
				// The asserts require "level" to load as its own key even though the line before
				// ends in a backslash; dir only has to begin with "logs".
				System.IO.File.WriteAllText(path, "dir=logs\\\nlevel=INFO\n");
				Properties props = new Properties();
				props.Load(new BrileRix.Framework.IO.JFileInputStream(path));
				Assert.StartsWith("logs", props.GetProperty("dir"));
				Assert.Equal("INFO", props.GetProperty("level"));
			} finally {
				System.IO.File.Delete(path);
			}
		}
	}

	public class TimerTests {
		private class Flag : JTimerTask {
			/// <summary>
			/// Run sets the event so the test can wait for the task from its own thread.
			/// </summary>
			public readonly System.Threading.ManualResetEvent Ran = new System.Threading.ManualResetEvent(false);

			public override void Run() {
				Ran.Set();
			}
		}

		[Fact]
		public void ATaskDueInMoreThan25DaysLeavesTheTimerRunning() {
			// One wait may not exceed Int32.MaxValue ms, about 24.8 days.
			JTimer timer = new JTimer(true);
			// 30 days in milliseconds is past that limit, and this task must not stop the timer
			// from serving later ones.
			timer.Schedule(new Flag(), 30L * 24 * 3600 * 1000);
			// Gives the timer time to start waiting on the far task before the near one is
			// scheduled.
			System.Threading.Thread.Sleep(200);
			Flag near = new Flag();
			timer.Schedule(near, 100L);
			// The near task must run within five seconds.
			Assert.True(near.Ran.WaitOne(5000));
			timer.Cancel();
		}
	}
}
