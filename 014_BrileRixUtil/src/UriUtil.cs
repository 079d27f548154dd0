using System;

using BrileRix.Framework.IO;

namespace BrileRix.Util
{
  public class UriUtil
  {
    private UriUtil()
    {}

    //#[DOC] converts a file to a URI
    public static string FileToUri( JFile file )
    {
      return BuildUri( file );
    }


    //#[DOC] converts a file to an absolute, normalized URI
    public static string FileToCanonicalUri( JFile file )
    {
      // Resolves the path to its canonical form before building the URI.
      string path = file.GetCanonicalPath();

      // make sure step's file and uri are both canonical, otherwise
      // we have trouble in "permission match" lookups.
      return BuildUri( new JFile( path ) );
    }

    //#[DOC] converts a file to a URI
    public static string PathToUri( string path )
    {
      return BuildUri( new JFile( path ) );
    }


    //#[DOC] converts a file to an absolute, normalized URI
    public static string PathToCanonicalUri( string path )
    {
      return FileToCanonicalUri( new JFile( path ) );
    }

    // private Helpers

    private static string BuildUri( JFile file )
    {
      // replace separator chars with '/' chars

      string path = file.GetPath();

      // On platforms whose separator is not '/', e.g. '\', it is replaced so the result uses URI
      // slashes.
      if ( JFile.SeparatorChar != '/' )
      {
        path   = path.Replace( JFile.SeparatorChar, '/' );
      }

      // construct the URI!
      if ( file.IsAbsolute() ) {
	if( path.StartsWith( "/" ) ) {
	  path = "file://" + path;
	} else {
	  path = "file:///" + path;
	}
      }

      // be sure to append a '/' is this is a directory.
      if ( file.IsDirectory() && !path.EndsWith( "/" ) )
        path = path + "/";

      return path;
    }
  }
}
