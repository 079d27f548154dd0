/*
 * Base for domain repositories and a process-wide registry of them. Subclasses answer whether they
 * define a domain name, list the definitions matching a name, and list all their domains. The
 * static members keep registered instances in one shared list, find which of them define a name,
 * and render their domains as text.
 */
using System;
using System.Text;
using BrileRix.Framework.Util;
using BrileRix.System_Mappings;
using BrileRix.DataStore.Util;
using BrileRix.DataStore.Domains.Impl;
using String = System.String;

namespace BrileRix.DataStore.Domains {
	using Common = BrileRix.DataStore.Util.Common;
	public abstract class Repository {
		private static JArrayList _repositories = new JArrayList();

		public abstract bool    HasDefinitionFor(string domain);
		public abstract IJList  GetDefinitions(String domain);
		public abstract IJList  ListDomains();

		public static IJList GetRepositories() {
			return _repositories;
		}

		/// <summary>
		/// Duplicates are not filtered, so an instance added twice appears twice in lookups and
		/// dumps.
		/// </summary>
		public static void AddRepository(Repository instance) {
			_repositories.Add(instance);
		}

		/// <summary>
		/// Returns the repositories that know the name, not their definitions, in list order; a
		/// null list yields an empty result.
		/// </summary>
		public static IJList FindDefinitions(String name, IJList repositories) {
			JArrayList list = new JArrayList();
			if (repositories != null) {
				for (int i = 0; i < repositories.Size(); i++) {
					Repository repos = (Repository) repositories.Get(i);
					if (repos.HasDefinitionFor(name)) {
						list.Add(repos);
					}
				}
			}
			return list;
		}

		public static IJList FindDefinitions(String name) {
			return FindDefinitions(name, GetRepositories());
		}

		public static void Clear() {
			_repositories.Clear();
		}

		/// <summary>
		/// Each repository adds a line such as "Repository [r] domains: orders-&gt;Order(shop)  ".
		/// The group in parentheses appears only when Common.IsDefined accepts it, and every listed
		/// domain must be a DomainDefinition.
		/// </summary>
		public static String Dump(IJList repositories) {
			System.Text.StringBuilder txt = new System.Text.StringBuilder();
			for (int i = 0; i < repositories.Size(); i++) {
				Repository repos = (Repository) repositories.Get(i);
				IJList domains = repos.ListDomains();
				txt.Append("\nRepository [" + repos.ToString()).Append("] domains: ");
				for (int k = 0; k < domains.Size(); k++) {
					DomainDefinition dd = (DomainDefinition) domains.Get(k);
					txt.Append(dd.GetName()).Append("->").Append(dd.GetReference());
					String cl = dd.GetApplicationDomain();
					if (Common.IsDefined(cl)) {
						txt.Append("(").Append(cl).Append(")");
					}
					txt.Append("  ");
				}
			}
			return txt.ToString();
		}
	}
}
