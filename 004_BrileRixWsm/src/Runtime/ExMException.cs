/*
 * An exception whose message comes from one of two sources. Built from a text and another
 * exception, it joins both texts into the ordinary base message. Built from a message ID and
 * parameters, it formats the text through the shared error text manager each time Message is read.
 */
namespace BrileRix.Wsm.Runtime
{
    using System;
    using BrileRix.Framework;
    using BrileRix.Util.Text;


    [Serializable]
    public class ExMException : System.SystemException
    {
        private static TextManager SErrors;

        private string MMessId;
        private object[] MParams;

        /// <summary>
        /// When t is non-null, the two texts are joined with no separator, so "Load failed: " plus
        /// "timeout" gives "Load failed: timeout".
        /// </summary>
        protected internal ExMException( string mess, System.Exception t ) : base( ( t == null ? mess : Support.ToString( mess ) + Support.ToString( t.Message ) ) )
        {
            _AP_Init();
        }

        public ExMException( string messId, object[] @params )
        {
            _AP_Init();
            // Both arguments are required, so a message without parameters must pass an empty
            // array.
            if ( ( messId == null ) || ( @params == null ) ) throw new ArgumentException( "null argument in AppMgrException constructor" );
            MMessId = messId;
            MParams = @params;
        }

        public override string Message
        {
            get
            {
                // The first constructor leaves MMessId null, so its joined text is returned here.
                if ( MMessId == null ) return base.Message;
                return SErrors.GetFormatted( MMessId, MParams );
            }
        }
        /// <summary>@return the error message ID.
        /// </summary>
        public virtual string GetMessageId()
        {
            return MMessId;
        }

        /// <summary>@return an array of the error message parameters.
        /// </summary>
        public virtual object[] GetMessageParams()
        {
            return MParams;
        }

        static ExMException()
        {
            SErrors = Package.Errors;
        }

        private void _AP_Init()
        {
            MMessId = null;
            MParams = null;
        }
    }
}
