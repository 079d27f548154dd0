/*
 * Exposes a JFile as a Resource named by its string form; each GetContent call opens a new
 * JFileInputStream, and Close does nothing.
 */
using BrileRix.Framework.IO;
namespace BrileRix.Modman.Resources
{
	public class FileResource : Resource
	{
        
         	internal JFile M_file;
        
        
		public  FileResource(  JFile file)
		{
			M_file = file;
		}
        
        
		public virtual string GetName()
		{
			return M_file.ToString();
		}
        
        
		public virtual JInputStream GetContent()
		{
			return new JFileInputStream(M_file);
		}
        
		public virtual void Close()
		{}
        
        
	}
}
