using System;
using System.Text;
using BrileRix.Framework.Util;

namespace BrileRix.Awpx.Framework.Controller {

/// <summary>
/// The modules of an application by id, in the order they were added.
/// </summary>
public class ModulePool {

	private IJList Modules = new JLinkedList();

	/// <summary>
	/// A module with the id of one already pooled replaces it.
	/// </summary>
	public virtual void Put(ModuleBase module) {
		lock (Modules) {
			ModuleBase old = Get(module.GetId());
			if (old != null) {
				Modules.Remove(old);
			}
			Modules.Add(module);
		}
	}

	public virtual ModuleBase Get(String id) {
		lock (Modules) {
			for (IJIterator it = Modules.Iterator(); it.HasNext();) {
				ModuleBase module = (ModuleBase) it.Next();
				if (module.GetId().Equals(id)) {
					return module;
				}
			}
			return null;
		}
	}

	public virtual ModuleBase[] GetModules() {
		lock (Modules) {
			return (ModuleBase[]) Modules.ToArray(new ModuleBase[0]);
		}
	}

	public virtual String[] GetIds() {
		ModuleBase[] modules = GetModules();
		String[] ids = new String[modules.Length];
		for (int i = 0; i < modules.Length; i++) {
			ids[i] = modules[i].GetId();
		}
		return ids;
	}

	public virtual String GetIdsAsString() {
		return String.Join(", ", GetIds());
	}
}
}
