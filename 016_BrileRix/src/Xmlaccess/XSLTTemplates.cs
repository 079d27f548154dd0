/*
 * Declares a source of XSLTTransformer instances via NewTransformer.
 */
namespace BrileRix.Xmlaccess {
    public interface XSLTTemplates
    {
        XSLTTransformer NewTransformer();
    }
}
