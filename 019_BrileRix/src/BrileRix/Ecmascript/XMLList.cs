using System;
using System.Text;
using Org.Mozilla.Javascript;

namespace BrileRix.Ecmascript{

	using AJArrayList = BrileRix.Framework.Util.JArrayList;

	/// <summary>
	/// An ordered list of XML values, as XML selections return them. Scripts index it (list[0]), read
	/// its length, and read a name across all items: list.name gives the matches of every item in
	/// order.
	/// </summary>
	[Serializable]
	public class XMLList : ScriptableObject
	{
		internal AJArrayList Kids = new AJArrayList();
		public override String GetClassName()
		{
			return "XMLList";
		}
		public virtual void Add(XML x)
		{
			this.Kids.Add(x);
		}
		public virtual int GetLength()
		{
			return this.Kids.Size();
		}
		public override Object Get(int index, Scriptable start)
		{
			if(index >= 0 && index < this.Kids.Size())
			{
				return this.Kids.Get(index);
			}
			return base.Get(index, start);
		}
		public override Object Get(String name, Scriptable start)
		{
			if(name.Equals("length"))
			{
				return this.GetLength();
			}
			XMLList matches = new XMLList();
			for(int i = 0, n = this.Kids.Size(); i < n; i++)
			{
				XML x = (XML)this.Kids.Get(i);
				XMLList found = x.Get(name, x) as XMLList;
				if(found != null)
				{
					matches.Kids.AddAll(found.Kids);
				}
			}
			if(matches.GetLength() > 0)
			{
				return matches;
			}
			return base.Get(name, start);
		}
		/// <summary>
		/// The items' string forms, one per line.
		/// </summary>
		public override String ToString()
		{
			StringBuilder sb = new StringBuilder();
			for(int i = 0, n = this.Kids.Size(); i < n; i++)
			{
				if(i > 0)
				{
					sb.Append('\n');
				}
				sb.Append(this.Kids.Get(i).ToString());
			}
			return sb.ToString();
		}
		public override Object GetDefaultValue(Type hint)
		{
			return this.ToString();
		}
	}
}
