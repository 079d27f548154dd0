/*
 * An abstract Extension subtype that only passes its name, description and version on to the
 * Extension constructor.
 */
namespace BrileRix.AgentNS{
    using System;
    using BrileRix.Framework;
    using BrileRix.Wsutility.Wsdl;

    /**
     *  A basic Extension
     */
    public abstract class Facility : Extension{

        public Facility( String name, String desc, String version ) : base( name, desc, version ){}
 
    }
}
