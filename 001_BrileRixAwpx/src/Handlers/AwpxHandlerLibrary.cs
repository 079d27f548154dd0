/*
 * Registers this module under the id awpx and defines its page handlers. All of them sit in the
 * html/pages directory except the choosable expression handler, which sits in a subdirectory, and
 * the test container is defined with an extra true flag.
 */
using BrileRix.Awpx.Page;

namespace BrileRix.Awpx.Handlers
{
    public class AwpxHandlerLibrary : AwpxModule
    {
        public const string PAGE_ROOT_DIR = "html/pages";

        public const string MODULE_ID = "awpx";

        public AwpxHandlerLibrary()
        {
        }

        public override void Init()
        {
            base.Init();

            // The id is assigned after base initialization and before any page is defined.
            SetId(MODULE_ID);

            // Components
            DefinePage(PAGE_ROOT_DIR, typeof(AwpxTabsHandler));
            DefinePage(PAGE_ROOT_DIR, typeof(AwpxSelectableListHandler));
            DefinePage(PAGE_ROOT_DIR, typeof(AwpxDocumentBuilderHandler));
            DefinePage(PAGE_ROOT_DIR, typeof(AwpxDocumentDisplayHandler));
            DefinePage(PAGE_ROOT_DIR, typeof(AwpxMessageBuilderHandler));
            DefinePage(PAGE_ROOT_DIR, typeof(AwpxIncludeXhtmlHandler));

            // The directory here resolves to html/pages/choosable.
            DefinePage(PAGE_ROOT_DIR + "/choosable",
                typeof(BrileRix.Awpx.Handlers.Choosable.AwpxChoosableExpressionHandler));

            // Test container
            DefinePage(PAGE_ROOT_DIR, typeof(AwpxTestContainerHandler), true);
        }
    }
}
