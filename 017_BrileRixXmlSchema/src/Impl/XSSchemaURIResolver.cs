namespace BrileRix.XmlSchema.Impl
{
    using System;
    using Framework.IO;
    using Logging;

    using XmlSchema = System.Xml.Schema;
    using Xml = System.Xml;

    /// <summary>
    /// Provides an implementation of the XmlResolver class to
    /// dereference URIs.
    /// </summary>
    internal class XSSchemaURIResolver : Xml.XmlUrlResolver
    {
        #region Private Variables

        /// <summary>
        /// the logger -- <code>null</code> indicates logging is off.
        /// </summary>
        private static Logger Lgr;

        private XSUriFinder m_finder = null;                  // url finder strategy

        private Uri m_defaultBase = null;                     // default base URI

        #endregion

        static XSSchemaURIResolver()
        {
            Lgr = Logger.GetLogger( "com.brilerix.util.xmlschema.XSSchemaURIResolver" );
        }

        /// <summary>
        /// A null or unparsable base URI leaves the default base null.
        /// </summary>
        public XSSchemaURIResolver( XSUriFinder finder, String baseUri )
        {
            m_finder = finder;
            if ( baseUri != null )
            {
                try
                {
                    m_defaultBase = new Uri( baseUri );
                }
                catch ( Exception )
                {
                    m_defaultBase = null;
                }
            }
        }

        /// <summary>
        /// Override the default ResolveUri to skip public identifiers and
        /// to fall back to the default base URI when none is given.
        /// </summary>
        /// <param name="baseUri"></param>
        /// <param name="relativeUri"></param>
        /// <returns>the URI</returns>
        public override Uri ResolveUri( Uri baseUri, String relativeUri )
        {
            Lgr.Fine( "ResolveUri baseUri=" + baseUri + " relativeUri=" + relativeUri );
            // Public identifiers such as "-//..." are answered with null before any base is
            // applied.
            if ( ( relativeUri.StartsWith( "-//" ) || relativeUri.StartsWith( "+//" ) ) )
            {
                // public identifiers aren't actually URIs, so
                // just return null and don't attempt to resolve
                return null;
            }
            // Only a null base is replaced; a supplied base is never overridden by the default.
            if ( baseUri == null )
            {
                // at a minimum, need a non-null base URI or .NET throws
                // an exception, so set a default -- this can happen when
                // the ".xsd" schema entity is passed as the instance
                // to the XSSchema.Construct methods (by schemaLocation)
                baseUri = m_defaultBase;
                Lgr.Fine( "Set baseUri=" + baseUri );
            }
            Uri uri = base.ResolveUri( baseUri, relativeUri );
            Lgr.Fine( "ResolveUri returns " + uri );
            return uri;
        }

        /// <summary>
        /// Override of the unimplemented GetEntity.
        /// </summary>
        /// <param name="absoluteUri">the uri</param>
        /// <param name="role">unused</param>
        /// <param name="typeToReturn">unused</param>
        /// <returns></returns>
        public override Object GetEntity( Uri absoluteUri, String role, Type typeToReturn )
        {
            Lgr.Fine( "GetEntity absoluteUri=" + absoluteUri );

            // The "resource" scheme is served only from the built-in registry keyed by path, and
            // neither the finder nor the base class is consulted for it.
            if ( absoluteUri.Scheme.Equals( "resource" ) )
            {
                String key = absoluteUri.AbsolutePath;
                // The indexer's result is returned as is, so a missing key yields whatever the
                // registry's indexer gives.
                return XSSchemaImpl.LOOKUP_BY_LOCATION[key];
            }

            Object entity = null;
            // The finder is tried first for every other scheme and wins whenever it returns a
            // stream.
            if ( m_finder != null )
            {
                JInputStream stream = m_finder.GetInputStream( absoluteUri.ToString() );
                if ( stream != null )
                {
                    entity = stream.NativeStream;
                    Lgr.Fine( "GetEntity absoluteUri resolved by finder" );
                }
                else
                {
                    Lgr.Fine( "GetEntity absoluteUri could not be resolved by finder" );
                }
            }
            // Falls back to the standard URL resolver when there is no finder or it returned null,
            // so a failure there propagates to the caller.
            if ( entity == null )
            {
                // punt to the parent class which generally does the
                // absoluteUri.GetResponseStream( ) ...
                entity = base.GetEntity( absoluteUri, role, typeToReturn );
                Lgr.Fine( "GetEntity absoluteUri resolved by base class" );
            }
            return entity;
        }
    }
}
