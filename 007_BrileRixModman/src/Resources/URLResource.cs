/*
 * Exposes a JUrl as a Resource named by its string form; each GetContent call opens a new stream
 * from the URL, and Close does nothing.
 */
using BrileRix.Framework.IO;
using BrileRix.Framework.Net;
namespace BrileRix.Modman.Resources
{
	public class URLResource : Resource
	{
        
         	internal JUrl M_url;
        
        
		public  URLResource(  JUrl url)
		{
			M_url = url;
		}
        
        
		public virtual string GetName()
		{
			return M_url.ToString();
		}
        
        
		public virtual JInputStream GetContent()
		{
			return M_url.OpenStream();
		}
        
		public virtual void Close()
		{}
        
        
	}
}
