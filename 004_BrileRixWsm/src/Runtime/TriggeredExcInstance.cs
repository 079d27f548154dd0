namespace BrileRix.Wsm.Runtime
{
	using System;
	using BrileRix.Framework;
	using BrileRix.Framework.Lang;
	using BrileRix.Framework.Util;
	using System.Xml;

	/// <summary>An instance of an exception rule.
	/// When a rule expression evaluates to "true", it generates an ExceptionInstance which is then published in the UI.</summary>
	public class TriggeredExcInstance : ExceptionInstance
	{
		/// <summary>next serial number</summary>
		private static long SSerial;
		
		/// <summary>lock for serial number</summary>
		private static object SSerialLock;
		/// <summary>The names of the Contexts and their properties and their property values are stored in this context snapshot list. Any contexts or properties that are null shall not be added.</summary>
		internal BrileRix.Framework.Util.IJList MCxtSnapShot;

		/// <summary>Value set by calling setConfirmed. When isConfirmed returns true, the Configmed state will be true else false.</summary>
		private bool MIsConfirmed;

		/// <summary>Name,Value pair table for caching property get ops </summary>
		private JHashMap PropertyHash;

		/// <summary>The trigger delay (msec), 0 for none.</summary>
		private long MTriggerDelay;

		/// <summary>true after a rule has been 'implicitly' viewed</summary>
		private bool MViewed;

		/// <summary>Default Constructor for the creation of the ExceptionInstance.
		/// </summary>
		public TriggeredExcInstance() : base( null )
		{
			_AP_Init();
			SetID( AllocID() );
		}

		/// <summary>Construct an exception instance that takes into account a trigger delay (a trigger rule)</summary>
		/// <param name="delay">trigger delay (msec), 0 for none</param>
		/// <param name="ruleName">name of rule causing the exception instance</param>
		public TriggeredExcInstance( long delay, String ruleName ) : base( ruleName )
		{
			_AP_Init();
			MTriggerDelay = delay;
			SetID( AllocID() );
		}

		/// <summary>Allocate a serial number from a static member with
		/// sync.
		/// </summary>
		/// <returns>the debugging serial number.
		/// </returns>
		private long AllocID()
		{
			// IDs are unique across all instances in the process and increase from 0. For example,
			// the first two instances get 0 and 1.
			lock ( SSerialLock )
				return SSerial++;
		}

		/// <summary>@return the trigger delay of the exception, 0 for detection exceptions.
		/// </summary>
		public virtual long GetTriggerDelay()
		{
			return MTriggerDelay;
		}

		/// <summary>Gets if the exception instance has been confirmed.
		/// </summary>
		/// <returns>true if confirmed else false.</returns>
		public virtual bool IsConfirmed()
		{
			return MIsConfirmed;
		}

		/// <summary>Sets if the exception has been confirmed.
		/// </summary>
		/// <param name="confirmed">the value confirmed (true or false) to set this ExceptionInstance state to.</param>
		public virtual void SetConfirmed( bool confirmed )
		{
			MIsConfirmed = confirmed;
		}

		/// <summary>Get value of Viewed property.
		/// This returns <code>true</code> if the rule that created this exception
		/// has been viewed.
		/// </summary>
		/// <returns>viewed</returns>
		public virtual bool GetViewed()
		{
			return MViewed;
		}

		/// <summary>Set value of viewed property.
		/// </summary>
		/// <param name="value">the value to set.
		/// </param>
		public virtual void SetViewed( bool value )
		{
			MViewed = value;
		}

		/// <summary>Get the context snapshot list</summary>
		/// <returns>snapshot list</returns>
		public virtual IJList GetCxtSnapShot()
		{
			return MCxtSnapShot;
		}

		/// <summary>Set the context snapshot list</summary>
		/// <param name="cxtSnapShot">- list that contains all contexts and their specific information.</param>
		public virtual void SetCxtSnapShot( IJList cxtSnapShot )
		{
			MCxtSnapShot = cxtSnapShot;
			// Setting a new snapshot clears the cached table, so the next lookup rebuilds it from
			// the new list.
			PropertyHash = null;
		}

		/// <summary>Allows GetProperty to be called before the MCxtSnapShot variable is
		/// built allowing modification of the property value in the MCxtSnapshot
		/// variable between GetProperty calls.  Once GetProperty has been called,
		/// all subsequent GetProperty calls are resolved from the PropertyHash.
		/// </summary>
		/// <param name="qname">qualified name of the property</param>
		/// <returns>value of the property</returns>
		public virtual string GetPropertyValue( string qname )
		{
			if ( PropertyHash == null )
			{
				BuildPropertyHash();
			}
			// The result is null for names that are not in the snapshot.
			return ( string )PropertyHash.Get( qname );
		}

		/// <summary>Build Name,Value pair table</summary>
		private void BuildPropertyHash()
		{
			PropertyHash = new JHashMap();
			Lgr.Finest( "Building property hash for ExceptionInstance: " + GetID() );
			// This requires the snapshot to be set; with no snapshot, the lookup fails.
			IJIterator iter = GetCxtSnapShot().Iterator();
			while ( iter.HasNext() )
			{
				XmlElement ctx = ( XmlElement )iter.Next();
				String service = ctx.GetAttribute( "service" );
				String operation = ctx.GetAttribute( "operation" );
				String mesg = ctx.GetAttribute( "mesg" );

				XmlNode node = ctx.FirstChild;
				while ( node != null )
				{
					// Is property
					if ( node.Name.Equals( "exm:property" ) )
					{
						XmlNode value = node.FirstChild;
						// Only leaf value children of a property are stored. If several leaves
						// share a name, the last one wins.
						while ( value != null && !value.HasChildNodes )
						{

							String key = ( ( XmlElement )node ).GetAttribute( "name" );
							String val = value.Value;
							String fullName;
							// Names inside a service are qualified with the service, operation and
							// message. For example, "S.Op.M.count" versus plain "count".
							if ( service != null && !service.Equals( "" ) )
							{
								fullName = Support.ToString( service ) + "." + Support.ToString( operation ) + "." + Support.ToString( mesg ) + "." + Support.ToString( key );
							}
							else
								fullName = key;
							PropertyHash.Put( fullName, val );
							Lgr.Finest( "Put: " + Support.ToString( fullName ) + " = " + Support.ToString( val ) );
							value = value.NextSibling;
						}
					}
					node = node.NextSibling;
				}
			}
		}

		static TriggeredExcInstance()
		{
			SSerial = 0L;
			SSerialLock = new object();
		}

		private void _AP_Init()
		{
			MCxtSnapShot = null;
			MIsConfirmed = false;
			PropertyHash = null;
			MTriggerDelay = 0L;
			MViewed = false;
		}
	}
}
