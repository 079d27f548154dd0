using System;
using System.IO;

using System.DirectoryServices;

using BrileRix.Framework.Util;
using BrileRix.Products.Deved.Model;
using BrileRix.Products.Deved.Model.Impl;


using BrileRix.Wsutility.Wsclient.Http;

namespace BrileRix.Products.Deved.Model.Impl.Iis {
    [Serializable]
    public class IISContainer : KomContainerBase {
        private const string CONTAINER_NAME = "IISContainer";
        public const string METABASE_ROOT = "IIS://localhost/W3SVC/1/Root";
        private String m_RootPath = null;
        private String m_RootPathLC = null;

        public IISContainer(KomContainerInfo containerInfo) : base(CONTAINER_NAME,  containerInfo ) {

			// AP#73594
			BrileRix.Wsutility.Wsclient.Http.WebRequestSender.KeepAlive = false;
			
			DirectoryEntry rootEntry = null; 
			try {
				rootEntry = new DirectoryEntry( METABASE_ROOT );
				// The root's physical Path is needed later by GetStorageDirectoryRoot; if it
				// cannot be read, the container is not constructed at all.
				m_RootPath = (String)rootEntry.Properties[ "Path" ].Value;
				m_RootPathLC = m_RootPath.ToLower();
                KomLogger.GetLogger().Finer( "Starting discovery from root = " + rootEntry + ", path = " + m_RootPath );
			} catch( Exception ex ) {
				throw new KomDiscoveryException( 
					"Cannot get 'Path' property " +
					" -- Make sure that the Directory Security for the application specifies "  +
					"'No Anonymous Access', 'Basic Authentication' and " +
					"'Integrated Windows Authentication'" +
					" -- Exception = " + ex.Message );
			}
        }

        public override bool IsDiscoverable() {
            return true;
        }
        
	/**
	 * Get the brilerix directory under the virtual root
	 */
	protected internal String GetStorageDirectoryRoot() {
	    // Drops the last segment of the root's physical path and appends "brilerix"; for example
	    // "C:\Inetpub\wwwroot" becomes "c:\inetpub\brilerix".
	    String vroot = m_RootPathLC.Replace( "/", "\\" );
	    vroot = vroot.Substring( 0, vroot.LastIndexOf( "\\" ) + 1 );
	    vroot += "brilerix";
	    return vroot;
	}
	

        /// <summary>
        /// Discovery Method. This is the main discovery method. In this method, all
        /// the deployments are discovered and added to the discovery container.
        /// </summary>
        protected internal override bool DoDiscover() {
            // Discovery starts from an empty set each time, so entries found on an earlier run do
            // not linger.
            ResetDeployments();

            FindDeployments( new DirectoryEntry( METABASE_ROOT ) );

	    // Removal happens only after the whole walk, once child relationships between deployments
	    // are known.
	    for(IJIterator dep = GetDeployments().Iterator(); dep.HasNext(); ) {
                IISDeployment iisdep = (IISDeployment) dep.Next();
                // Only applications that contain other discovered applications are demoted; each
                // one is removed and re-recorded as undiscovered under its own id with a message
                // naming it.
                if ( iisdep.HasChildDeployments() ) {
                    RemoveDeployment( iisdep );
                    var comp = new KomUndiscoveredDeploymentImpl( iisdep.GetId() );
                    comp.AddMessage( "Deployments containing nested deployments are not supported: " + iisdep.GetFullName() );
                    AddUndiscoveredDeployment( comp );
                }
            }
            KomLogger.GetLogger().Finer( "Discovery completed" );
            return true;
        }

        protected internal static bool ShouldTraverse( String name ) {
            String lcName = name.ToLower();
            
            // Comparison is done in lower case, so names match in any casing. Names beginning
            // "_vti_" or "iis", and the listed fixed names, are never searched.
            return ! ( lcName.StartsWith( "_vti_" ) || 
                        lcName.StartsWith( "iis" ) || 
                        lcName.Equals( "bin" ) || 
                        lcName.Equals( "printers" ) ||
                        lcName.Equals( "_private" ) ||
                        lcName.Equals( "aspnet_client" ) ||
                        lcName.Equals( "webpub" ) );
        }
 
        /** Recursively find deployments
	 * 
	 * @param entry the directory entry for the parent
	 * 
	 */
        protected internal void FindDeployments( DirectoryEntry entry ) {
                try {
                    // An excluded name stops the walk for the whole subtree, not just this entry,
                    // because the return skips the child loop below.
                    if (! ShouldTraverse( entry.Name ) ) {
	    	    	    return;
	    	    	}
                    
                    KomLogger.GetLogger().Finer( "Find WebServices in directory entry [" + entry.Name + "]" );
                    // A false result (unmapped, missing directory, not an application, missing or
                    // read-only Web.config) prunes the subtree; an exception only logs and the
                    // children are still walked.
                    if ( !ParseEntry( entry ) ) {
				        return;
				    }
	    	  } catch ( Exception ex ) {
                    KomLogger.GetLogger().Severe( "Error finding deployments -- " + ex.Message );
                }
                
	    	    foreach( DirectoryEntry childEntry in entry.Children ) {
		            FindDeployments( childEntry );
		        }
        }
	
    	/**
	     * The schema class of the actual virtual directory
	     * may be 'IIsWebDirectory', ie, not webvirtualdir.  
	     * Do not parse WebDirectories.  
	     *
	     * Move up the parent chain, returning the parent if it is a WebVirtualDir,
	     * else null.
	     *
	     * @param entry The DirectoryEntry from which the parent chain is taken.
	     */
	    protected internal static DirectoryEntry GetWebVirtualDirAncestor( DirectoryEntry entry ) {
            DirectoryEntry ancestor = entry.Parent;
	        while ( ancestor != null ) {
		            if( "IIsWebVirtualDir".Equals( ancestor.SchemaClassName ) ) {
			            return ancestor;
		            }
		            ancestor = ancestor.Parent;
	        }
		return null;
	    }
	
	    /**
	     * If the current entry has an associated 'Path', but it maps
	     * to  its parent 'Path', then it does not have an associated path
	     * (this means that the structure is enhanced, and resolution
	     * will have to look for another parent).
	     * 
	     * @param entry The DirectoryEntry for which to indicate
	     * a reference to the actual schema file
	     */
	    protected internal static bool HasPath( DirectoryEntry entry ) {
	        if( "IIsWebVirtualDir".Equals( entry.SchemaClassName ) ) {
		        String path = (String)entry.Properties[ "Path" ].Value;
		        if ( path != null ) {
                    // The metabase root has no virtual-directory ancestor to compare against, so
                    // any non-null Path counts there.
                    if ( METABASE_ROOT.ToLower().Equals( entry.Path.ToLower() ) ) return true;
		            DirectoryEntry wvdParent = GetWebVirtualDirAncestor( entry );
		            String ppath = (String)wvdParent.Properties[ "Path" ].Value;
		            // A virtual directory whose Path equals that of its nearest virtual-directory
		            // ancestor is treated as having no path of its own, so resolution keeps
		            // climbing.
		            if ( path.Equals( ppath ) ) {
		                return false;
		            }
		            return true;
		        }
	        }
	        return false;
	    }
	
	    /**
	     * Get the physical path to a deployment
	     * 
	     * @param entry The directory entry to probe
	     */
	    protected internal static String GetPhysicalPath( DirectoryEntry entry ) {
	    	if ( HasPath( entry ) ) {
	    	    return (String)entry.Properties[ "Path" ].Value;
	    	}
	    
	    	// Move through chain of parents.
	        DirectoryEntry tmpEntry = entry.Parent;
	        // The climb stops at the first ancestor with its own Path; the remaining metabase path
	        // below it is then appended to that physical path with backslashes.
	        while ( ! HasPath( tmpEntry ) ) {
	        	{
	        		tmpEntry = tmpEntry.Parent;
	        		}
	        }

	        String path = (String)tmpEntry.Properties[ "Path" ].Value;
	        path += GetRelativePath( tmpEntry, entry ).Replace( '/', '\\' );
	        return path;
	    }
	
	    /** 
         * The relative path is the path relative to the 'BrileRix' root. 
	     * Primarilly, we use relative paths as IDs for deployments, since they 
	     * are IIS independent and are unique.
	     * 
	     * (formerly defined as the virtual path, but that got confusing when
	     * different physical directories mapped to the same virtual path,
	     * since virtual paths are server scoped and not application scoped)
	     */
	    protected internal static String GetRelativePath( DirectoryEntry entry ) {
	        return GetRelativePath( new DirectoryEntry( METABASE_ROOT ), entry );
	    }
		
	    /** 
         * The relative path is the path relative to the 'BrileRix' 
	     * Primarilly, we use relative paths as IDs for deployments, since they 
	     * are IIS independent and are unique.
	     * 
	     * (formerly defined as the virtual path, but that got confusing when
	     * different physical directories mapped to the same virtual path,
	     * since virtual paths are server scoped and not application scoped)
	     */
	    protected internal static String GetRelativePath( DirectoryEntry rootEntry, DirectoryEntry entry ) {
	    	return entry.Path.Remove( 0, rootEntry.Path.Length ). Replace( '\\', '/' );
	    }
	    
	    /**
	     * Parse the directory entry
	     */
	    protected internal bool ParseEntry( DirectoryEntry entry ) {
		        String path = GetPhysicalPath( entry );
		        String scm = entry.SchemaClassName;
		
		        // unmapped virtual directory and no sub-entries, skip it...
		        if (path == null ) {
		    	    return false;
		        }
		
		        // Could be an obsolete directory not deleted from metabase, which
		        // indicates an IIS bug => skip it
		        DirectoryInfo dirInfo = new DirectoryInfo( path );
		        if ( !dirInfo.Exists ) {
                    KomLogger.GetLogger().Finest( "Skipping obsolete directory entry [" + path + "], file: " + dirInfo.FullName );
		            return false;
		        }

		        return QualifyDeployment( entry );
	    }
	
	    /**
	     * Get the 'Web.config' File associated with the given DirectoryEntry.  
	     * 
	     * May return null if there are problems.
	     * 
	     * @param entry The DirectoryEntry for which to indicate
	     * a reference to the actual schema file
    	 */
	    protected internal static FileInfo GetWebConfigFile( DirectoryEntry entry ) {
	        String path = GetPhysicalPath( entry );
	        if ( path != null ) {
		        // The FileInfo is returned even when the file is absent; callers must check
		        // Exists.
		        return new FileInfo( path + @"\Web.config" );
	        }
    	    
	        return null;
	    }

        protected internal static object GetProperty( DirectoryEntry entry, string propName ) {
            string scm = entry.SchemaClassName;
            
            // Only web directories and virtual directories are read; every other schema class
            // yields null, which IsDeployment treats as "not an application".
            if ( "IIsWebVirtualDir".Equals( scm ) || "IIsWebDirectory".Equals( scm ) ) {
                try {
                    return entry.Properties[propName].Value;
                } catch ( Exception ) {
                    // A failed property read is logged and turned into null so one bad entry does
                    // not abort discovery.
                    KomLogger.GetLogger().Warning( "Could not find property '" + propName + "' in IIS metabase entry '" + entry.Path + "'" );
                    return null;
                }
            }
            return null;
        }
        
	    protected internal static bool IsDeployment( DirectoryEntry entry ) {
	        String appRoot = (String) GetProperty( entry, "AppRoot" );
	        if ( appRoot != null ) {
	            String appRootLC = appRoot.ToLower();
	            String pathLC = entry.Path.ToLower().Replace( "iis://localhost", "/lm" );
	            return appRootLC.Equals( pathLC );
	        }
	        return false;
	    }
        
        /**
         * Return true if the given deployment qualifies, ie, all required files are present
         * for the deployment, ie it can be activated.  
         *
         * Else return false.
         */
        private bool QualifyDeployment( DirectoryEntry entry ) {
            String relpath = null;

	    	{
	    	    try {
		            relpath = GetRelativePath( entry );

		            if ( !IsDeployment( entry ) ) {
                        KomLogger.GetLogger().Finer( "Entry not a deployment [" + relpath + "].  Skipping" );
    				    return false;
	    	        }
		            FileInfo webConfigFile = GetWebConfigFile( entry );
    		        if ( webConfigFile == null || !webConfigFile.Exists ) {
                        // The metabase root is walked like any other entry but is not reported as
                        // undiscovered when it has no Web.config; every other application without
                        // one is recorded with a reason.
                        if ( !METABASE_ROOT.ToLower().Equals( entry.Path.ToLower() ) ) {
                            KomLogger.GetLogger().Warning( "Web.config not found in deployment [" + relpath + "].  Skipping" );
                            var comp = new KomUndiscoveredDeploymentImpl( relpath );
                            comp.AddMessage( "Cannot activate a deployment with a missing Web.config file." );
                            AddUndiscoveredDeployment( comp );
                            return false;
                        }
                        return true;
                    }

                    // The read-only bit is masked out and compared with ReadOnly itself, so the
                    // result is zero only when that bit is set; other attributes do not affect the
                    // test.
                    if ( 0 == ( FileAttributes.ReadOnly.CompareTo( webConfigFile.Attributes & FileAttributes.ReadOnly ) ) ) {
                        KomLogger.GetLogger().Warning( "Web.config is read-only [" + relpath + "].  Skipping" );
                        var comp = new KomUndiscoveredDeploymentImpl( relpath );
                        comp.AddMessage( "Web.config is read-only.  Cannot activate read-only deployment" );
                        AddUndiscoveredDeployment( comp );
                        return false;
                    }
                    
                    IISDeployment iisdep = new IISDeployment( this, entry );
                    // If there are no web services, we don't count that as a deployment
                    if ( iisdep.GetNbWebServices() == 0 && iisdep.GetUndiscoverableWebServices().Size() == 0 ) {
                        KomLogger.GetLogger().Finest( "No web services found in deployment [" + relpath + "].  Skipping");
                        // Returning true here keeps the walk descending into child entries even
                        // though nothing is added, so services in nested applications can still be
                        // found.
                        return true;
                    }
                    
		            KomLogger.GetLogger().Finer( "Creating deployment [" + relpath + "], url = " + iisdep.GetUrl() + ", path = " + iisdep.GetPath() );
    			    AddDeployment( iisdep );
	    		} catch ( Exception ex ) {
		            var comp = new KomUndiscoveredDeploymentImpl( relpath );
		            comp.AddMessage( "Can not process deployment -- " + ex.Message + " (" + ex.GetType().FullName + ")" );
		            AddUndiscoveredDeployment( comp );
    			    // The entry is recorded as undiscovered before rethrowing, so the reason
    			    // survives even though FindDeployments catches the exception, logs it and
    			    // still walks the children.
    			    throw new KomDiscoveryException( "Error creating deployment [" + relpath + "] -- " + ex.Message );
		        }
	    	}
	        return true;
        }
        
        protected internal override String GetResourceDir() {
            return "/resources/";
        }
    }
}
