/*
 * Declares the members Digester inherits: push, pop and top of namespace URIs, rule registration
 * by parent and tag names, and tag and parent map lookups.
 */
using BrileRix.Framework.Util;

namespace BrileRix.Xmlaccess.Digester
{
	public interface RuleKeeper 
	{
		string PopNamespaceURI();
		void PushNamespaceURI(string uri);
		string TopNamespaceURI();
		
		void AddRule(string parent, string tag, string className);
		void AddRule(string parent, string tag, ObjectFactory factory);
		void AddRule(string parentURI, string parent, string tagURI, string tag, ObjectFactory factory);
		void AddRules(RuleKeeper set);
		
		IJMap GetTagMap();
		IJMap GetParentMap();
		Tag FindTag(string uri, string name);
	}
}
