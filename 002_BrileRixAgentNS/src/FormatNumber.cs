/*
 * Format number split into major and minor integer parts.
 */
namespace BrileRix.AgentNS {
	public interface FormatNumber {
    int GetMajorFormatNumber();
    int GetMinorFormatNumber();
	}
}
