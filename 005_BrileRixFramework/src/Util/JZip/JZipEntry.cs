/*
 * Zip entry whose name is always a fixed text and which never reports being a directory.
 */
namespace BrileRix.Framework.Util.JZip
{
	public class JZipEntry
	{
		public JZipEntry()
		{
        }
        public string GetName()
        {
            return "not implemented";
        }
        public bool IsDirectory()
        {
            return false;
        }
	}
}
