using BrileRix.Framework.IO;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.DataStore.Store.XML
{
    /// <summary> Configuration of the Physical Store.</summary>
    
    public class XMLConfig:StoreConfig, XMLChannelConfig, StoreChannelConfig
    {
        /// <summary> Gets the channel config.</summary>
        
        public override StoreChannelConfig GetChannelConfig()
        {
            // The XML store has no separate channel config; this config serves as its own.
            return this;
        }
        /// <summary> Constructs a default XML PS config.</summary>
        
        public XMLConfig()
        {
            // Each constructor sets only one of the input stream, output stream or XML creator;
            // the other two stay null.
            _AP_Init();
        }
        /// <summary> Constructs an XML PS config that reads its data from an input stream.</summary>
        
        public XMLConfig(JInputStream @in)
        {
            _AP_Init();
            _in = @in;
        }
        /// <summary> Constructs an XML PS config that writes its data to an output stream.</summary>
        
        public XMLConfig(JOutputStream @out)
        {
            _AP_Init();
            _out = @out;
        }
        /// <summary> Constructs an XML PS config that uses an existing XML creator.</summary>
        
        public XMLConfig(XMLCreator xc)
        {
            _AP_Init();
            _xc = xc;
        }
        /// <summary> Gets the XML creator.</summary>
        
        public virtual XMLCreator GetXMLCreator()
        {
            return _xc;
        }
        //output stream to use for the Store
        private JOutputStream _out;
        //XMLfile to use for the Store
        private XMLCreator _xc;
        //input stream to use for the Store
        private JInputStream _in;
        /// <summary> Gets the output stream.</summary>
        
        public virtual JOutputStream GetOutputStream()
        {
            return _out;
        }
        /// <summary> Gets the input stream.</summary>
        
        public virtual JInputStream GetInputStream()
        {
            return _in;
        }
        /// <summary>
        /// All three sources start null, so a getter returns null for any source the chosen
        /// constructor did not set.
        /// </summary>
        private void _AP_Init()
        {
            _out = null;
            _xc = null;
            _in = null;
        }
    }
}
