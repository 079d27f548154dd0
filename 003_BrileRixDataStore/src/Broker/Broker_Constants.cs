/*
 * Option bits for BaseBroker.Initialize, combined with OR and tested bit by bit with HasOption.
 */
namespace BrileRix.DataStore.Broker
{
    public abstract class Broker_Constants
    {
        public const int OPTION_NONE = 0;

        public const int OPTION_EMPTY_DATASTORE = 1;

        public const int OPTION_TEST_UID = 2;

        public const int OPTION_ARCHIVE = 4;

        public const int OPTION_PRESERVE_SQL_NULL_STRINGS = 8;
    }
}
