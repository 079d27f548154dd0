using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.System_Mappings;
using String = BrileRix.System_Mappings.String;

namespace BrileRix.Util
{



	/// Represents a handy decomposition of a filename, containing the three
	/// pieces of information available as methods.
	///
	///@since beta
	public class Filename
	{

		public Filename(JFile f)
		{

			// The parent is concatenated with a separator; a file with no parent gets an
			// empty dirname.
			Dirname = f.GetParent() == null ? "" : "" + f.GetParent() + PATH_SEPARATOR;
			Basename = f.GetName();
			int idot = Basename.LastIndexOf('.');
			// A leading dot (hidden file) or a trailing dot is not treated as an extension;
			// "a.txt" gives "a" and ".txt", ".profile" and "a." keep the whole name.
			if (idot > 0 && idot < Basename.Length - 1)
			{
				// The extension keeps its dot, so ToString can rebuild the name by plain
				// concatenation.
				Extension = String.substring(Basename, idot);
				Basename = Basename.Substring(0, idot);
			}
			else
			{
				Extension = EMPTY_EXTENSION;
			}
		}

		public Filename(string filename) : this(new JFile(filename))
		{
		}

		public override string ToString()
		{
			return "" + Dirname + Basename + Extension;
		}

		/// Returns the file named by the parent, basename and extension.
		/// @return  the file.
		public virtual JFile ToFile()
		{
			return new JFile(this.ToString());
		}

		/// Returns the parent portion of the filename.
		///@return  the parent.
		public virtual string GetParent()
		{
			return Dirname;
		}

		/// Returns the original basename portion of the filename.
		///@return  the original basename.
		public virtual string GetBasename()
		{
			return Basename;
		}

		/// Returns the extension including the dot, or an empty string
		/// if there was no extension.
		/// @return  the extension.
		public virtual string GetExtension()
		{
			return Extension;
		}

		private const string EMPTY_EXTENSION = "";
		private static readonly string PATH_SEPARATOR;
		protected internal string Dirname;
		protected internal string Basename;
		protected internal string Extension;

		static Filename()
		{
			// Read once at type initialisation; later changes to the property are not seen.
			PATH_SEPARATOR = JSystem.GetProperty("file.separator");
		}
	}
}
