using System;

namespace BrileRix.Logging
{
	/// <summary>
	/// A named logging level with an integer value. A logger or handler passes a record when the
	/// record's level value is at least its own; OFF passes nothing and ALL passes everything.
	/// </summary>
	public class Level
	{
		public static readonly Level OFF = new Level("OFF", Int32.MaxValue);
		public static readonly Level SEVERE = new Level("SEVERE", 1000);
		public static readonly Level WARNING = new Level("WARNING", 900);
		public static readonly Level INFO = new Level("INFO", 800);
		public static readonly Level CONFIG = new Level("CONFIG", 700);
		public static readonly Level FINE = new Level("FINE", 500);
		public static readonly Level FINER = new Level("FINER", 400);
		public static readonly Level FINEST = new Level("FINEST", 300);
		public static readonly Level ALL = new Level("ALL", Int32.MinValue);

		private static readonly Level[] Known = { OFF, SEVERE, WARNING, INFO, CONFIG, FINE, FINER, FINEST, ALL };

		private readonly string Name;
		private readonly int Value;

		protected Level(string name, int value)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			Name = name;
			Value = value;
		}

		public virtual string GetName()
		{
			return Name;
		}

		public int IntValue()
		{
			return Value;
		}

		/// <summary>
		/// Accepts a level name (in any case) or an integer value. An integer that matches no
		/// known level gives a new level named after the number. Anything else throws
		/// ArgumentException.
		/// </summary>
		public static Level Parse(string name)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			string trimmed = name.Trim();
			foreach (Level level in Known)
			{
				if (String.Compare(level.Name, trimmed, StringComparison.OrdinalIgnoreCase) == 0)
					return level;
			}
			int value;
			if (Int32.TryParse(trimmed, out value))
			{
				foreach (Level level in Known)
				{
					if (level.Value == value)
						return level;
				}
				return new Level(trimmed, value);
			}
			throw new ArgumentException("Bad level \"" + name + "\"");
		}

		public override bool Equals(object other)
		{
			Level level = other as Level;
			return level != null && level.Value == Value;
		}

		public override int GetHashCode()
		{
			return Value;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
