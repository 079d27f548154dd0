/*
 * Opens a file as text and passes it to the base through SetReader. The file is opened for shared
 * reading and wrapped in a StreamReader with its default encoding, UTF-8 unless a byte order mark
 * says otherwise. The base's parameterless constructor does no setup, so CreateReader does all of
 * it.
 */
using System;
using System.IO;
using System.Security;

namespace BrileRix.Framework.IO
{
public class JFileReader : JInputStreamReader
{
    private StreamReader fileReader;

    public JFileReader(String filename)
    {
        CreateReader(filename);
    }

    public JFileReader(JFile file)
    {
        CreateReader(file.GetAbsolutePath());
    }


    private void CreateReader(string filename)
    {
        try
        {
            var fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            fileReader = new StreamReader(fileStream);
            SetReader(fileReader);
        }
        catch (DirectoryNotFoundException e)
        {
            throw new FileNotFoundException(e.Message, e.InnerException);
        }
        catch (UnauthorizedAccessException e)
        {
            throw new SecurityException(e.Message, e.InnerException);
        }
    }
}
}
