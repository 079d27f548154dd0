/*
 * Declares a parsed path destination: its mode, optional target document name, child-step presence
 * and implementing object.
 */
namespace BrileRix.Xmlaccess {

	using BrileRix.Xmlaccess.Xml;

	public interface XPathDestination
	{
		int GetMode();
		QName GetDocument();
		bool HasDocument();
		bool HasChildSteps();
		XPathDestination GetDestinationImplementation();
	}
}
