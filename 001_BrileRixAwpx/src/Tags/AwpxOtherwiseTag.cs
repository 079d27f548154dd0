namespace BrileRix.Awpx.Tags {
    using BrileRix.Awpx.Framework.View;

    public class AwpxOtherwiseTag : AwpxBaseTag {
        public override void Execute() {
            System.Xml.XmlNode switchNode =
                this.GetCurrentNode().ParentNode;
            // State 0 means no switch is active on the parent, 1 means a branch has already
            // matched, and -1 means no branch has matched yet.
            switch (PageContext.GetSwitchState(switchNode)) {
                case 0:
                    throw new TagEngineException(
                        "&lt;otherwise&gt; tags must be inside &lt;switch&gt; tags");
                case 1:
                    break;
                case -1:
                    // Marks the switch as matched before processing, so later siblings are
                    // skipped.
                    PageContext.SetSwitchState(
                        switchNode,
                        1);
                    PageContext.ProcessContent();
                    break;
            }
        }
    }
}
