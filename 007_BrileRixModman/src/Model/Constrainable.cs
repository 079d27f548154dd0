/*
 * Declares applying constraints to a Graph under a Selection, returning an int.
 */
namespace BrileRix.Modman.Model
{
	public interface Constrainable
	{
        
		int ApplyConstraints( Graph g,  BrileRix.Modman.Selection sel);
	}
}
