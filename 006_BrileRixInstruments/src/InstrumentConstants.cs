namespace BrileRix.Instruments {

    using BrileRix.Xmlaccess.Xml;

    /// <summary>
    /// This serves as a double for an enum type hack to provide instrument
    /// related constants.
    /// </summary>
    public abstract class InstrumentConstants {
        
        public InstrumentConstants () {}
        
        
        // The Instrument Document containg all the instruments
        public static readonly QName INSTRUMENT_DOC_NAME = 
            new QName (null, "instruments");

        
        /// Constant string stating if an instrument is an indexed instrument.
        public const string IS_AN_INDEXED_INSTRUMENT_ATTRIBUTE = "ap:IsAnIndexedInstrument";

        /// Constant local string stating if an instrument is an indexed instrument.
        public const string IS_AN_INDEXED_INSTRUMENT_ATTRIBUTE_LOCAL_NAME = "IsAnIndexedInstrument";
    }
}
