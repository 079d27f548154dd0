using System;
using System.Net;

using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Net;
using BrileRix.Framework.Util;

namespace BrileRix.Util
{
  /// <summary>
  /// A convenience class to convert URI strings into a canonical form.
  /// It does the following:
  /// 
  /// 1) makes the scheme all lower case, since schemes are case insensitive.
  /// 2) maps the host name into its numeric IP address.
  /// 3) appends the default port.
  /// 
  /// Each of these steps is chosen by the lcScheme, useHostIp and incPort
  ///     arguments of Canonicalize.
  /// </summary>

  public class UriCanonicalizer
  {
    #region IpCacheEntry

    internal class IpCacheEntry
    {
      /// <summary>
      /// Cache lifetime in milliseconds: 600000 ms is ten minutes.
      /// </summary>
      static long FRESHNESS_PERIOD = 600000;
	  
      internal string  Host;
      internal string  IpAddr;
      internal long    FreshUntil;

      internal IpCacheEntry( string host, string ipAddr )
      {
        Host           = host;
        IpAddr         = ipAddr;
        FreshUntil     = JSystem.CurrentTimeMillis() + FRESHNESS_PERIOD;
      }

      internal virtual bool IsStale()
      {
        return FreshUntil < JSystem.CurrentTimeMillis();
      }
    }
	  
    #endregion //IpCacheEntry

    /// <summary>
    /// Shared by all callers; every access locks on this map itself.
    /// </summary>
    private static IJMap      HostToIpEntry = new JHashMap();

    private UriCanonicalizer()
    {}

    public static string Canonicalize( string uriStr, bool lcScheme, bool useHostIp, bool incPort )
    {
      // Parsing fails with an exception here for a string UriBuilder cannot read.
      UriBuilder  ub = new UriBuilder( uriStr );
      
      return Canonicalize( ub, lcScheme, useHostIp, incPort ).ToString();
    }
    
    public static UriBuilder Canonicalize( UriBuilder ub, bool lcScheme, bool useHostIp, bool incPort )
    {
      //#[RES] Do the normal Uri parsing algorithm

      string  scheme = ub.Scheme;
      string  host   = ub.Host;
      // The scheme is read before lower-casing, so the default port lookup sees the original case;
      // DefaultPortForScheme ignores case anyway.
      int     port   = ub.Port;

      //#[RES] Apply the canonicalization rules

      if( lcScheme && scheme != null )
	ub.Scheme = scheme.ToLower();

      if( useHostIp && host != null ) {
	ub.Host	  = HostToIp( host );
      }
      
      // Only fills a port that is -1, meaning none; an explicit port is left as it is.
      if( incPort && port == -1 ) {
	ub.Port   = DefaultPortForScheme( scheme ); 
      }

      return ub;
    }
    
    public static string HostToIp( string host )
    {
      //#[RES] I force host == null into here to avoid coding
      //#[RES] so many null checks everywhere else.

      if( host != null ) {
	
	if( IsHostIpPattern( host ) ) {
	  if( "127.0.0.1".Equals( host ) ) {
	    host   = "localhost";
	  }
	}

	// Every non-null host, name or numeric, goes through the cache and lookup.
	host = MapHostToIp( host );
      }
        
      return host;  
    }

    public static int DefaultPortForScheme( string scheme )
    {
      // Only http (80) and https (443) are known; anything else, or null, gives -1.
      if( scheme == null )
	return -1;
      else if( StringSupport.EqualsIgnoreCase( "http", scheme ) )
	return 80;
      else if( StringSupport.EqualsIgnoreCase( "https", scheme ) )
	return 443;
      else
	return -1;
    }

    

    /* Minor Assumptions:
     *
     * 1) People don't mix domain names with numbers.
     * 2) People always use numbers correctly (between 0 - 255).
     *
     * It is important however to handle that use cases correctly
     * without throwing exceptions or misbehaving.
     *
     * Some examples that this zanys:
     *
     * xx.-1.33.444.5
     * www.22.333.444
     * xx.33.44
     * 122.23333.344.555.22
     * 22.33.22
     */

    public static void FlushIpAddrCache()
    {
      lock( HostToIpEntry )
      {
        HostToIpEntry.Clear();
      }
    }

    private static bool IsHostIpPattern( string host )
    {
      // Leading or trailing dots are rejected before splitting, since the tokenizer would drop the
      // empty parts.
      if( host == null || host.StartsWith(".") || host.EndsWith( "." ) )
          return false;

      int                     cnt     = 0;
      JStringTokenizer  tokens  = new JStringTokenizer( host, "." );
      try
      {
        while( tokens.HasMoreTokens() )
        {
          // A non-numeric part throws FormatException and stops counting; an out-of-range part
          // stops it by break.
          int n = JInteger.ParseInt( tokens.NextToken() );
          if ( ( n < 0 ) || ( n > 255 ) )
            break;

          cnt++;
        }
      }
      catch( FormatException ) 
      {}     /* Not numeric */

      return cnt == 4;
    }
	
    private static string MapHostToIp( string host )
    {
      string	   ipAddr	 = null;

      //#[RES] Try use an existing entry from the cache
      IpCacheEntry ipCacheEntry   = null;
      lock( HostToIpEntry ) {
        ipCacheEntry  = (IpCacheEntry) HostToIpEntry.Get( host );
        if( ipCacheEntry != null ) {
          // A stale entry is dropped and the host resolved again below.
          if( ipCacheEntry.IsStale() ) {
            HostToIpEntry.Remove( host );
          } else {
            ipAddr        = ipCacheEntry.IpAddr;
          }
        }
      }

      if( ipAddr == null ) {
	string hostToMap = host;

	// The lookup runs outside the lock, so two threads may resolve the same host at once; the
	// later Put wins.
	try {
	  //#[RES] Special handling for localhost will increase perf:
	  if( StringSupport.EqualsIgnoreCase( "localhost", host ) ) {
	    //#[RES] Get the system "real" domain name
	    hostToMap    = Dns.GetHostName();
	  }
          
	  JInetAddress inetAddr = JInetAddress.GetByName( hostToMap );
	  ipAddr	 = inetAddr.GetHostAddress();
	} catch( System.IO.IOException ) {
	  // On a lookup failure the host itself is cached as its address, so it is not retried until
	  // the entry goes stale.
	  ipAddr	 = host;
	}

	//#[RES] Place the entry into the cache
	lock( HostToIpEntry ) {
	  // The key is the original host, so localhost is cached under localhost, not the machine
	  // name.
	  ipCacheEntry = new IpCacheEntry( host, ipAddr );
	  HostToIpEntry.Put( host, ipCacheEntry );
	}
      }

      return ipAddr;
    }
  }
}
