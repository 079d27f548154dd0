/*
 * Tag whose Execute does nothing: it writes no output and does not process its body.
 */
namespace BrileRix.Awpx.Tags {
    public class AwpxNopTag : AwpxBaseTag {
        public override void Execute() {
            // do nothing
        }
    }
}
