/*
 * Wraps an already open JInputStream under a name, using the label "stream source" when the name
 * is null. GetContent returns that same stream on every call, and Close does nothing.
 */
using BrileRix.Framework.IO;
namespace BrileRix.Modman.Resources
{
	public class StreamResource : Resource
	{
        
         	internal string M_name;
         	internal JInputStream M_stream;
        
        
		public  StreamResource(  string name,   JInputStream stream)
		{
			if (name == null)
				name = "stream source";
			M_name = name;
			M_stream = stream;
		}
        
        
		public virtual string GetName()
		{
			return M_name;
		}
        
        
		public virtual JInputStream GetContent()
		{
			return M_stream;
		}
        
		public virtual void Close()
		{}
        
        
	}
}
