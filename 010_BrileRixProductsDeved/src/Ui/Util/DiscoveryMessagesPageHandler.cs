/*
 * Collects the undiscoverable deployments and web services of a container and returns them as
 * sorted lists for a page. The container is fetched in Init, so the list methods depend on Init
 * having run first. Web services are gathered from every deployment into one list and ordered by
 * id through the nested comparator.
 */
using System;
using System.Collections;
using BrileRix.Framework.Util;
using BrileRix.Metadata;
using BrileRix.Products.Deved.Model;
using BrileRix.Products.Deved.Ui.Common;
namespace BrileRix.Products.Deved.Ui.Util
{
	public class DiscoveryMessagesPageHandler : DevedPageHandler
	{
		private KomContainer _container;

		public DiscoveryMessagesPageHandler() : base()
		{
			_AP_Init();
		}

		public override void Init()
		{
			base.Init();
			// Until Init runs, the field stays null from _AP_Init, so GetContainer returns null.
			_container = KomContainerFactory.GetContainer();
		}

		public virtual KomContainer GetContainer()
		{
			return _container;
		}

		public virtual IJList GetUndiscoverableDeployments()
		{
			IJList list = new JArrayList(GetContainer().GetUndiscoverableDeployments());
			// Sorted by the elements' own natural ordering, not by the id comparator below.
			JCollections.Sort(list);
			return list;
		}

		public virtual IJList GetUndiscoverableWebServices()
		{
			IJList undiscoverableWebServices = new JArrayList();
			IJIterator deploymentIter = GetContainer().GetDeployments().Iterator();
			while (deploymentIter.HasNext())
			{
				KomDeployment deployment = (KomDeployment)deploymentIter.Next();
				IJIterator webServiceIter = deployment.GetUndiscoverableWebServices().Iterator();
				while (webServiceIter.HasNext())
				{
					undiscoverableWebServices.Add(webServiceIter.Next());
				}
			}
			JCollections.Sort(undiscoverableWebServices, new KomObjectIdComparator());
			return undiscoverableWebServices;
		}

		public class KomObjectIdComparator : IComparer
		{
			public static readonly char ID_SEPARATOR;

			public KomObjectIdComparator() : base()
			{
			}

			public virtual int Compare(Object obj1, Object obj2)
			{
				OmObject om1 = (OmObject)obj1;
				OmObject om2 = (OmObject)obj2;
				// Both ids get the same replacement, so the order is a plain string comparison of
				// the slash-separated form.
				String id1 = om1.GetId().Replace(ID_SEPARATOR, '/');
				String id2 = om2.GetId().Replace(ID_SEPARATOR, '/');
				return (id1.CompareTo(id2));
			}

			public override bool Equals(Object o)
			{
				// Any two instances count as equal, since the comparator keeps no instance state.
				return o is KomObjectIdComparator;
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			static KomObjectIdComparator()
			{
				{
					// Only the first character of KomUtils.ID_SEPARATOR is used.
					ID_SEPARATOR = KomUtils.ID_SEPARATOR[0];
				}
			}
		}

		private void _AP_Init()
		{
			_container = null;
		}
	}
}
