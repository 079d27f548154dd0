using BrileRix.Framework.Util;

namespace BrileRix.Xmlaccess.Digester
{
	/// <summary>
	/// Rules of the form "an element tag under an element parent is made by a factory". Names
	/// given without a URI take the namespace URI on top of the stack.
	/// </summary>
	public class RuleSet : RuleKeeper
	{
		/// <summary>Tag key to Tag.</summary>
		private IJMap M_tags = new JHashMap();
		/// <summary>Parent key to the IJList of Tags that have a rule under it.</summary>
		private IJMap M_parents = new JHashMap();
		private JStack M_namespaces = new JStack();

		public virtual string PopNamespaceURI()
		{
			return (string) M_namespaces.Pop();
		}

		public virtual void PushNamespaceURI(string uri)
		{
			M_namespaces.Push(uri);
		}

		/// <returns>the namespace URI on top of the stack, or null when it is empty</returns>
		public virtual string TopNamespaceURI()
		{
			return M_namespaces.Empty() ? null : (string) M_namespaces.Peek();
		}

		/// <summary>The class is created by name and configures itself (ByNameObjectFactory).</summary>
		public virtual void AddRule(string parent, string tag, string className)
		{
			AddRule(parent, tag, new ByNameObjectFactory(className));
		}

		public virtual void AddRule(string parent, string tag, ObjectFactory factory)
		{
			string uri = TopNamespaceURI();
			AddRule(uri, parent, uri, tag, factory);
		}

		public virtual void AddRule(string parentURI, string parent, string tagURI, string tag, ObjectFactory factory)
		{
			string key = Tag.MakeKey(tagURI, tag);
			Tag t = (Tag) M_tags.Get(key);
			if (t == null)
			{
				t = new Tag(tagURI, tag);
				M_tags.Put(key, t);
			}
			t.AddFactory(parentURI, parent, factory);
			string parentKey = Tag.MakeKey(parentURI, parent);
			IJList children = (IJList) M_parents.Get(parentKey);
			if (children == null)
			{
				children = new JArrayList();
				M_parents.Put(parentKey, children);
			}
			if (!children.Contains(t))
				children.Add(t);
		}

		public virtual void AddRules(RuleKeeper set)
		{
			IJIterator tags = set.GetTagMap().Values().Iterator();
			while (tags.HasNext())
			{
				Tag t = (Tag) tags.Next();
				IJIterator rules = t.GetFactories().EntrySet().Iterator();
				while (rules.HasNext())
				{
					IJMap_Entry rule = (IJMap_Entry) rules.Next();
					string parentKey = (string) rule.GetKey();
					string parentURI = null;
					string parent = parentKey;
					if (parentKey != null && parentKey.StartsWith("{"))
					{
						int end = parentKey.IndexOf('}');
						parentURI = parentKey.Substring(1, end - 1);
						parent = parentKey.Substring(end + 1);
					}
					AddRule(parentURI, parent, t.GetURI(), t.GetName(), (ObjectFactory) rule.GetValue());
				}
			}
		}

		public virtual IJMap GetTagMap()
		{
			return M_tags;
		}

		public virtual IJMap GetParentMap()
		{
			return M_parents;
		}

		/// <returns>the tag with rules for the name, or null</returns>
		public virtual Tag FindTag(string uri, string name)
		{
			return (Tag) M_tags.Get(Tag.MakeKey(uri, name));
		}
	}
}
