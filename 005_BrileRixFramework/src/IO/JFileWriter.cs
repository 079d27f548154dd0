/*
 * Opens a file for writing as a FileStream, either emptying it or appending to it, wraps it in a
 * StreamWriter handed to the base writer, and turns two .NET open failures into the exception
 * types this writer's callers expect.
 */
using System;
using System.IO;

namespace BrileRix.Framework.IO
{
    public class JFileWriter : JOutputStreamWriter
    {
        public JFileWriter(string fileName) : this(fileName, false) { }
        public JFileWriter(string fileName, bool append)
        {
            CreateWriter(fileName, append);
        }

        public JFileWriter(JFile file) : this(file, false) { }
        public JFileWriter(JFile file, bool append)
        {
            CreateWriter(file.GetAbsolutePath(), append);
        }

        private void CreateWriter(string fileName, bool append)
        {
            FileMode fileMode;
            // Create makes a new file or empties an existing one.
            if (append) fileMode = FileMode.Append;
            else        fileMode = FileMode.Create;

            try
            {
                // FileShare.ReadWrite lets other handles read and write the file while this one
                // holds it open.
                FileStream stream = new FileStream(fileName, fileMode, 
                    FileAccess.Write, FileShare.ReadWrite);
                SetWriter(new StreamWriter(stream));
            }
            catch (DirectoryNotFoundException e) //terrible inconsistency b/w .Net and Java!
            {
                throw new FileNotFoundException(e.Message, e.InnerException);
            }
            catch (UnauthorizedAccessException e) //more .Net wierdness
            {
                throw new System.Security.SecurityException(e.Message, e.InnerException);
            }
        }
    }
}
