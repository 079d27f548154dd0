using System;
using static BrileRix.Framework.Support;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;

using ErrorList = BrileRix.Xmlaccess.Utils.ErrorList;
using NodeIterator = BrileRix.DOM.NodeIterator;

namespace BrileRix.AgentSec.MsgSec.XMLDSig
{
	/// <summary>
	/// 
	/// Provides a mapping between SigHolders and their respective SignedData elements
	/// and between SigHolders and all nodes which are covered by said SigHolder.
	/// </summary>
	public class SigNodeMapper
	{
		private static readonly String CLASS_NAME=(String.Intern("com.brilerix.agent.msgsec.xmldsig."+"SigNodeMapper"));

		private static Logger        Logger=Logger.GetLogger(CLASS_NAME);
		private static TextManager   Errors=Package.Errors;
		private static String        NL=JSystem.GetProperty("line.separator");

		/// <summary>
		/// A map of SigHolder to its respective covered set of NodeHolders.
		/// </summary>
		private IJMap NodesBySig;
		/// <summary>
		/// A map of NodeHolder to its respective set of covering SigHolders.
		/// </summary>
		private IJMap SigsByNode;
		private IJMap AttachmentsBySig;
		private IJMap SigsByAttachment;

		public SigNodeMapper()
		{
			NodesBySig= new JHashMap();
			SigsByNode= new JHashMap();
			AttachmentsBySig= new JHashMap();
			SigsByAttachment= new JHashMap();
		}

		public virtual void Add (SigHolder sh)
		{	
			IJIterator iter = null;
	
			// cover nodes
			if (!NodesBySig.ContainsKey (sh)) 
			{
				IJSet covered_nodes = new JHashSet();
				NodesBySig.Put (sh,covered_nodes);
				iter = NodeHolderIterator ();
				while (iter.HasNext ())
				{
					NodeHolder node = (NodeHolder) iter.Next ();
					if (sh.Covers (node)) 
					{
						covered_nodes.Add (node);
						// Every known NodeHolder is a key of SigsByNode, so this lookup returns
						// its set.
						IJSet covering_sigs = (IJSet) SigsByNode.Get (node);
						covering_sigs.Add (sh);
					}
				}
			}

			// cover attachments
			if (!AttachmentsBySig.ContainsKey (sh)) 
			{
				IJSet covered_attachments=new JHashSet();
				AttachmentsBySig.Put (sh,covered_attachments);
				iter = AttachmentHolderIterator();
				while (iter.HasNext ())
				{
					AttachmentHolder attachment = (AttachmentHolder) iter.Next ();
					if (sh.Covers (attachment)) 
					{
						covered_attachments.Add (attachment);
						// The key set of SigsByAttachment is being iterated, so this Get always
						// finds a set.
						IJSet covering_sigs = (IJSet) SigsByAttachment.Get (attachment);
						covering_sigs.Add (sh);
					}
				}
			}
		}

		public virtual void Add(SignedData sd, BrileRix.AgentNS.Context ctx, System.Xml.XmlDocument doc)
		{
			// cover nodes
			IJSet nodes = sd.GetNodes (ctx, doc);
			// Counts are taken from the returned sets before adding, so duplicates already in the
			// mapper are still counted.
			int numNodes = nodes.Size ();
			IJIterator it = nodes.Iterator ();
			while (it.HasNext ())
			{
				// Each node is wrapped in a new NodeHolder; re-adding the same node is skipped
				// only if NodeHolder equality treats the holders as equal.
				Add (new NodeHolder ((System.Xml.XmlNode) it.Next ()));
			}

			// cover attachments
			IJSet attachments = sd.GetAttachments (ctx, doc);
			int numAttachments = attachments.Size ();
			it = attachments.Iterator ();
			while (it.HasNext ())
			{
				Add (new AttachmentHolder (it.Next ()));
			}

			if (Logger.IsLoggable (Level.FINE)) {
				String info = Errors.GetText ("num-matching-items",
					new String[] { "" + numNodes, "" + numAttachments});
				Logger.Fine (info);
			}
		}

		public virtual void Add (NodeHolder nh)
		{
			// cover nodes
			if (!SigsByNode.ContainsKey (nh)) 
			{
				IJSet covering_sigs = new JHashSet ();
				SigsByNode.Put (nh, covering_sigs);
				var iter = SigHolderIterator ();
				while (iter.HasNext ())
				{
					SigHolder sh = (SigHolder) iter.Next ();
					if (sh.Covers (nh)) 
					{
						covering_sigs.Add (sh);
						// Every SigHolder key in NodesBySig has a set, so this cannot be null.
						IJSet covered_nodes=(IJSet) NodesBySig.Get (sh);
						covered_nodes.Add (nh);
					}
				}
			}
		}

		public virtual void Add (AttachmentHolder ah)
		{
			// cover attachments
			if (!SigsByAttachment.ContainsKey (ah)) 
			{
				IJSet covering_sigs=new JHashSet();
				SigsByAttachment.Put (ah,covering_sigs);
				var iter = SigHolderIterator();
				while (iter.HasNext ())
				{
					SigHolder sh = (SigHolder)iter.Next ();
					if (sh.Covers (ah)) 
					{
						covering_sigs.Add (sh);
						IJSet covered_attachments =(IJSet) AttachmentsBySig.Get (sh);
						covered_attachments.Add (ah);
					}
				}
			}
		}

		/// <summary>
		/// Iterator for all SigHolders.
		/// </summary>
		/// <returns> Java iter </returns>
		private IJIterator SigHolderIterator ()
		{
			// NodesBySig and AttachmentsBySig always receive the same SigHolder keys, so either
			// key set lists all signatures.
			return NodesBySig.KeySet ().Iterator ();
		}

		/// <summary>
		/// Iterator for all NodeHolders.
		/// </summary>
		/// <returns> Java iter </returns>
		private IJIterator NodeHolderIterator ()
		{
			return SigsByNode.KeySet ().Iterator ();
		}

		/// <summary>
		/// Iterator for all AttachmentHolders.
		/// </summary>
		/// <returns> Java iter </returns>
		private IJIterator AttachmentHolderIterator ()
		{
			return SigsByAttachment.KeySet ().Iterator ();
		}

		/// <summary>
		/// Get all NodeHolders which are not covered by a SigHolder.
		/// </summary>
		/// <returns> a set of uncovered NodeHolders </returns>
		public virtual IJSet GetUncoveredNodes ()
		{
			IJSet uncovered_nodes = new JHashSet ();
			IJIterator iter = SigsByNode.EntrySet ().Iterator ();
			while (iter.HasNext ())
			{
				IJMap_Entry entry = (IJMap_Entry) iter.Next ();
				IJSet covering_sigs = (IJSet) entry.GetValue ();
				if (covering_sigs.IsEmpty ())
					uncovered_nodes.Add (entry.GetKey ());
			}
			return uncovered_nodes;
		}

		/// <summary>
		/// Get all AttachmentHolders which are not covered by a SigHolder.
		/// </summary>
		/// <returns> a set of uncovered AttachmentHolders </returns>
		public virtual IJSet GetUncoveredAttachments ()
		{
			IJSet uncovered_attachments = new JHashSet ();
			IJIterator iter = SigsByAttachment.EntrySet ().Iterator ();
			while (iter.HasNext ())
			{
				IJMap_Entry entry = (IJMap_Entry) iter.Next ();
				IJSet covering_sigs = (IJSet) entry.GetValue ();
				if (covering_sigs.IsEmpty ())
					uncovered_attachments.Add (entry.GetKey ());
			}
			return uncovered_attachments;
		}

		/// <summary>
		/// A signature counts if it covers at least one node or at least one attachment.
		/// </summary>
		public virtual IJSet GetSigsWhichCoverSomething () 
		{
			IJSet covering_sigs = new JHashSet();
			IJIterator iter = NodesBySig.EntrySet().Iterator ();

			while (iter.HasNext ()) 
			{
				IJMap_Entry entry = (IJMap_Entry) iter.Next ();
				SigHolder sh = (SigHolder) entry.GetKey ();
				IJSet covered_nodes = (IJSet)entry.GetValue ();
				IJSet covered_attachments;

				if (!covered_nodes.IsEmpty ())
				{
					covering_sigs.Add (sh);
					continue;
				} 
				
				// Safe to dereference because Add(SigHolder) always puts a set for each signature
				// into both maps.
				covered_attachments = (IJSet) AttachmentsBySig.Get (sh);

				if (!covered_attachments.IsEmpty ())
				{
					covering_sigs.Add (sh);
					continue;
				}
			}

			return covering_sigs;
		}
	}
}
