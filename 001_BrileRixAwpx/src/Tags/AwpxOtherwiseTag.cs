/*
 * Acts as the default branch of a switch. It reads the state the enclosing switch keeps on the
 * parent node and renders its body only when no earlier case matched; outside a switch it throws.
 */
namespace BrileRix.Awpx.Tags {
    using BrileRix.Awpx.Framework.View;

    public class AwpxOtherwiseTag : AwpxBaseTag {
        public override void Execute() {
            System.Xml.XmlNode switchNode =
                this.GetCurrentNode().ParentNode;
            switch (PageContext.GetSwitchState(switchNode)) {
                case PageContext.NO_PENDING_SWITCH:
                    throw new TagEngineException(
                        "&lt;otherwise&gt; tags must be inside &lt;switch&gt; tags");
                case PageContext.PREVIOUS_CASE_MATCHED:
                    break;
                case PageContext.NO_CASE_MATCHED:
                    // Marking the switch as matched means later branches that check this state
                    // skip their content.
                    PageContext.SetSwitchState(
                        switchNode,
                        PageContext.PREVIOUS_CASE_MATCHED);
                    PageContext.ProcessContent();
                    break;
            }
        }
    }
}
