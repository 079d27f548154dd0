namespace BrileRix.Modman
{
    using System;
    using IJList = BrileRix.Framework.Util.IJList;
    using IJIterator = BrileRix.Framework.Util.IJIterator;
    using IJCollection = BrileRix.Framework.Util.IJCollection;
    using JArrayList = BrileRix.Framework.Util.JArrayList;
    using JCollections = BrileRix.Framework.Util.JCollections;
    using Support = BrileRix.Framework.Support;
    using JPrintStream = BrileRix.Framework.IO.JPrintStream;

	/// <summary>
	/// Records one conflict: its kind, a description, and a copy of the environments or features
	/// involved.
	/// </summary>
	public class Conflict
	{
		/** 
     * Indicates that the conflict involves an environment.
     */
		public const int ENVIRONMENT_CONFLICT = 1;

		/**
     * Indicates that the conflict involves a feature.
     */
		public const int FEATURE_CONFLICT = 2;

		/**
     * The type of the conflict.  See the ^_CONFLICT constants.
     */
		private int Type;

		/**
     * The description of the conflict.
     */
		private string Description;

		/**
     * The environments or features that are in conflict.
     */
		private JArrayList Conflicting;

		/**
     * Initializes the conflict.
     *
     * @param type the type of the conflict.  See the ^_CONFLICT constants.
     * @param desc the description of the conflict.
     */
		public Conflict(int type, String desc, IJCollection c)
		{
			this.Type = type;
			this.Description = desc;
            // Copies the given collection so later changes by the caller do not alter this
            // conflict.
            this.Conflicting = new JArrayList(c);
		}

		/**
     * Returns the type of the conflict.
     *
     * @return the type of the conflict.
     */
		public virtual int getType()
		{
			return Type;
		}

		/**
     * Returns the description of the conflict.
     *
     * @return the description of the conflict.
     */
		public virtual string GetDescription()
		{
			return Description;
		}

		/**
     * Returns the conflicting objects.
     *
     * @return the conflicting objects.
     */
		public virtual IJCollection GetConflicting()
		{
			// Returns the internal list itself, so callers see and can change the live contents.
			return Conflicting;
		}

		/**
     * Dumps the conflict.
     *
     * @param out the stream for the dump.
     */
		public virtual void Dump(String indent, JPrintStream @out)
		{
			@out.Println(indent + "conflict: " + Description);
			// Conflicting entries print two spaces deeper than the header line.
			indent += "  ";
			// Sorts the stored list in place, so the order seen through GetConflicting changes
			// after a dump; elements must be mutually comparable.
			JCollections.Sort(Conflicting);
			IJIterator i = Conflicting.Iterator();
			while(i.HasNext())
			{
				object o = i.Next();

				@out.Println(indent + o.ToString());
			}
		}
	}
}
