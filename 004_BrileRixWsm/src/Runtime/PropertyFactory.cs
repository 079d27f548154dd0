/*
 * Builds the runtime property object for a property definition by testing the definition's runtime
 * type in a fixed order and constructing the matching property class. Computed definitions get an
 * extra gate: they are built only when the application's root reports all their correlation sets
 * present. The result is null when that gate fails or when no type matches, so callers must handle
 * a null property.
 */
namespace BrileRix.Wsm.Runtime
{
    using BrileRix.Framework;
    using BrileRix.Logging;
    using BrileRix.Wsm.Model;


    /// <summary>Factory for properties.</summary>
    public class PropertyFactory
    {
        private static Logger SLogger;

        /// <summary>Create a Property from the supplied ContextPropertyDef object.</summary>
        /// <param name="app">the IApplication that will use the property being created
        /// </param>
        /// <param name="cpDef">ContextPropertyDef object.
        /// </param>
        public static ContextProperty CreateProperty( Application app, ContextPropertyDef cpDef )
        {
            ContextProperty impl = null;
            // The order of these type tests decides which class is built when a definition matches
            // more than one of them.
            if ( cpDef is XPathContextPropertyDef )
            {
                impl = new XPathContextProperty( app, cpDef );
            }
            else if ( cpDef is ComputedContextPropertyDef )
            {
                // Computed properties are only created when all their correlation
                // sets are present; otherwise their dependencies are deferred.
                if ( app.GetRoot().AreAllCorrelationSetsPresent( ( ComputedContextPropertyDef )cpDef ) )
                {
                    // Inside the computed branch, trigger, detection and timer definitions each
                    // get their own class; any other computed definition falls back to the generic
                    // computed property.
                    if ( cpDef is TriggerRuleDef )
                    {
                        impl = new TriggerRuleProperty( app, cpDef );
                    }
                    else if ( cpDef is DetectionRuleDef )
                    {
                        impl = new DetectionRuleProperty( app, cpDef );
                    }
                    else if ( cpDef is TimerPropertyDef )
                    {
                        impl = new TimerProperty( app, cpDef );
                    }
                    else
                    {
                        impl = new ComputedContextProperty( app, cpDef );
                    }
                }
                else
                {
                    // No property is created here; impl stays null and only a fine-level message
                    // is logged.
                    SLogger.Fine( "  Some correlations missing for " + Support.ToString( cpDef.GetQualifiedName() ) + " so dependencies will be deferred" );
                }
            }
            else if ( cpDef is InternalContextPropertyDef )
            {
                impl = new InternalContextProperty( app, cpDef );
            }
            else if ( cpDef is RequestContextPropertyDef )
            {
                impl = new RequestContextProperty( app, cpDef );
            }
            else if ( cpDef is ResponseContextPropertyDef )
            {
                impl = new ResponseContextProperty( app, cpDef );
            }
            else if ( cpDef is FaultContextPropertyDef )
            {
                impl = new FaultContextProperty( app, cpDef );
            }
            else if ( impl == null )
            {
                // This branch is reached only when none of the type tests matched, so impl is
                // always null here and a warning names the unhandled definition type.
                SLogger.Warning( "  No Implementation for class " + Support.ToString( cpDef.GetType().FullName ) );
            }
            // The result is null in two cases: deferred computed definitions and unknown
            // definition types.
            return impl;
        }

        static PropertyFactory()
        {
            SLogger = BrileRix.Logging.Logger.GetLogger( "com.brilerix.wsm.runtime.PropertyFactory" );
        }
    }
}
