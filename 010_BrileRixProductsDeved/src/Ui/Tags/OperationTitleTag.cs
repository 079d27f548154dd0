/*
 * Prints the formatted title of an operation, either one handed in directly or one looked up in
 * KuiModel by the inherited Id. After resolving it, Execute copies the operation's id and short
 * display name into the base class fields that PrintTitle reads.
 */
using BrileRix.Awpx.Framework.View;
using BrileRix.Products.Deved.Ui.Model;

namespace BrileRix.Products.Deved.Ui.Tags
{
    /**
     * Renders the "formatted" title for an operation object
     */
    public class OperationTitleTag : TitleTagBase
    {
        private object Operation = null; // KuiOperation

        public virtual object GetOperation() {
            return Operation;
        }

        public virtual void SetOperation(object operation) {
            this.Operation = operation;
        }

        /**
         * Execute the tag
         */
        public override void Execute() {
            if (null == Operation) {
                if (null == Id) {
                    throw new TagEngineException("Please specify a either an id or a KuiOperation object");
                }
                // Lookup failures of type KuiException are rethrown wrapped in TagEngineException.
                try {
                    Operation = KuiModel.GetOperation(Id);
                }
                catch (KuiException e) {
                    throw new TagEngineException(e);
                }
            }
            if (null == Operation) {
                throw new TagEngineException("Non-existent Operation");
            }
            // Overwrites any Id set on the tag with the resolved operation's own id.
            Id = ((KuiOperation)Operation).GetId();
            ShortDisplayName = ((KuiOperation)Operation).GetShortDisplayName();
            PrintTitle();
        }
    }
}
