/*
 * Declares a single Validate step, inherited by Keystore, KeyHolder and TrustModel.
 */
namespace BrileRix.Security.Util {
    public interface Validatable {
        void            Validate            ();
    }
}
