/*
 * Wraps one path string and answers file-system questions about it: existence, kind, attributes,
 * size, listing, creating, renaming and deleting. The path is set once in the constructor. Forward
 * slashes become the platform separator through convert, and a child is joined to its parent with
 * Path.Combine. Nearly every query goes through getInfo, which probes the path first as a file and
 * then as a directory and returns null when neither exists. So a missing path reads as false, 0 or
 * null instead of throwing. Equality, hashing and ordering compare only the stored string, never
 * the file it names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using BrileRix.Framework.Lang;

namespace BrileRix.Framework.IO
{
    public class JFile : IComparable
{
    /// <summary>
    /// The path exactly as built by a constructor; it is not resolved against the current
    /// directory, so a relative path stays relative here.
    /// </summary>
    private String theName;

		// The difference is that there are no separator/encoding issues, so all we do is
		// get a string
    public JFile(String pathname)
    {
        // A null pathname throws NullReferenceException inside convert.
        theName = convert(pathname);
    }
 
		// The difference is that there are no separator/encoding issues, so all we do is
		// call the other version
    public JFile(JFile parent, String child):
        this(parent.theName, child) { }
		

    /// <summary>
    /// A null child makes Path.Combine throw, so the catch below builds parent plus separator, e.g.
    /// "data" gives "data\" on Windows.
    /// </summary>
    public JFile(String parent, String child)
    {
			// Child is defined as relative to the parent so we need to remove the leading / if it exsists
        if (child != null && child.Length > 0 && child[0] == '/')
        {
            // Without this, Path.Combine would return the rooted child unchanged and drop the
            // parent, e.g. "data" and "/logs" would give "/logs" instead of "data" plus separator
            // plus "logs".
            child = child.Substring(1);
        }
				
        try
        {
            theName = Path.Combine(parent, child);
        }
        catch (Exception ) 
        {
            // Path.Combine throws on characters it rejects; this falls back to plain concatenation
            // with the directory separator and '/' mapped to the platform's separator.
            theName = convert(parent + Separator + child);
        }
			
    }
		
    /// <summary>
    /// Only checks that the path exists as a file or directory; permissions are not consulted.
    /// </summary>
    public virtual bool CanRead()
    {
        bool isDir;
        FileSystemInfo fileInfo = getInfo(out isDir);
        return (fileInfo != null);
    }

    /// <summary>
    /// Writable means the path exists and lacks the ReadOnly attribute; a directory is judged by
    /// its own attribute.
    /// </summary>
    public virtual bool CanWrite()
    {
        bool isDir;
        FileSystemInfo fileInfo = getInfo(out isDir);
        return (fileInfo != null) && (fileInfo.Attributes & System.IO.FileAttributes.ReadOnly) == 0;
    }
		
			/// <summary>
			/// Analogous to do a compare for two strings
			/// </summary>
			
    public virtual int CompareTo(JFile other)
    {
        // We'll just compare the strings
        return theName.CompareTo(other.theName);
    }

    public virtual int CompareTo(object other)
    {
        // The argument must be a JFile or the cast throws InvalidCastException.
        return CompareTo((JFile)other);
    }
		
		/// <summary>
		/// Create the file, but only if it does not exist
		/// </summary>
    public virtual bool CreateNewFile()
    {
        try
        {
            FileInfo fInfo = new FileInfo(theName);
				
            if (fInfo.Exists) 
                return false;

            FileStream stream = fInfo.Create();
            // Closing at once releases the handle, so the new empty file is not held open.
            stream.Close();
            return true;
        }
        catch (System.IO.IOException)
        {
            throw;
        }
        catch (Exception e)
        {
            // Other failures, such as UnauthorizedAccessException or ArgumentException for a bad
            // path, are wrapped so callers need to catch only IOException.
            throw new System.IO.IOException(e.Message, e);
        }
    }


		/// <summary>
		/// Creates an Temporary file
		/// </summary>
    public static JFile CreateTempFile(String prefix, String suffix)
    {
        try
        {
            // Path.GetTempFileName creates a uniquely named empty file in the temp folder and
            // returns its full path.
            String fileName = Path.GetTempFileName();
            return new JFile(fileName);
        }
        catch (System.IO.IOException)
        {
            throw;
        }
        catch (Exception e)
        {
            throw new System.IO.IOException(e.Message, e);
        }
    }
		
    public virtual bool Delete()
    {
        try
        {
			bool isDir;
            FileSystemInfo fileInfo = getInfo(out isDir);

            if (fileInfo == null)
                return false;

            if (isDir)
            {
                // UnSetReadOnly clears the ReadOnly attribute before the directory is removed.
                // Delete(false) removes only an empty directory; a non-empty one throws and ends
                // up as false.
                UnSetReadOnly();
                DirectoryInfo dirInfo = (DirectoryInfo) fileInfo;
                dirInfo.Delete(false);
            }
            else
            {
                fileInfo.Delete();
            }
            return true;
        }
        catch (Exception ) 
        {
            // Any exception, such as a file in use or denied access, is reported as false.
            return false;
        }
    }

    public override bool Equals(object obj)
    {
        if (!(obj is JFile)) 
            return false;
        // Ordinal, case-sensitive string equality, so "a.txt" and "A.TXT" differ even where the
        // file system treats them as one; GetHashCode hashes the same string, keeping the two
        // consistent.
        return theName.Equals(((JFile) obj).theName);
    }
		
    public virtual bool Exists()
    {
        bool isDir;
        return (getInfo(out isDir) != null);
    }
		
		/// <summary>
		/// Returns the absolute path including the file name
		/// </summary>
    public virtual JFile GetAbsoluteFile()
    {
        return new JFile(GetAbsolutePath());
    }

    public virtual String GetAbsolutePath()
    {
        try
        {
            FileInfo fo = new FileInfo(theName);
            // FullName resolves a relative path against the current working directory and
            // normalizes "." and ".." segments. An invalid path makes the constructor throw, and
            // then the stored path is returned.
            return fo.FullName;
        }
        catch (Exception )
        {
            return theName;
        }
    }

    public virtual String GetCanonicalPath()
    {
        // Gives the same result as GetAbsolutePath; symbolic links are not resolved.
        return GetAbsolutePath();
    }

    public virtual JFile GetCanonicalFile()
    {
        return GetAbsoluteFile();
    }

    public virtual String GetName()
    {
        try
        {
            FileInfo fo = new FileInfo(theName);
            // The last segment, e.g. "docs\report.txt" gives "report.txt". The file need not
            // exist.
            return fo.Name;
        }
        catch (Exception )
        {
            return theName;
        }
    }
		
    public virtual String GetParent()
    {
        // Splits at the last separator. With "\" as separator, "dir\sub\a.txt" gives "dir\sub",
        // "a.txt" gives null and "\a.txt" gives an empty string. Only SeparatorChar is searched,
        // so this relies on convert having mapped '/' on entry.
        int i = theName.LastIndexOf(Separator);
        if (i < 0) 
            return null;
        return theName.Substring(0, i);
    }

    public virtual JFile GetParentFile()
    {
        // When GetParent returns null there is no parent file and null is returned.
        String parent = GetParent();
        if (parent == null)
            return null;
        return new JFile(parent);
    }

    public virtual String GetPath()
    {
        return theName;
    }

    public override int GetHashCode()
    {
        return theName.GetHashCode();
    }

    public virtual bool IsAbsolute()
    {
        // On Windows a path that starts with a single separator counts as rooted even without a
        // drive letter.
        return Path.IsPathRooted(theName);
    }

    public virtual bool IsDirectory()
    {			
        bool isDir;
        FileSystemInfo fileInfo = getInfo(out isDir);
        return (fileInfo == null) ? false : isDir;
    }

    public virtual bool IsFile()
    {
        bool isDir;
        FileSystemInfo fileInfo = getInfo(out isDir);
        return ((fileInfo != null) && !isDir);
    }

    public virtual bool IsHidden()
    {
        bool isDir;
        FileSystemInfo fileInfo = getInfo(out isDir);
        return ((fileInfo != null) && 
                ((fileInfo.Attributes & System.IO.FileAttributes.Hidden)) != 0);
    }

    public long LastModified()
    {
        bool isDir;
        FileSystemInfo fileInfo = getInfo(out isDir);
        if (fileInfo != null)
        {
            // The local LastWriteTime is converted to UTC before JSystem.UtcTimeSinceEpoch turns
            // it into a count since the epoch.
            return JSystem.UtcTimeSinceEpoch(fileInfo.LastWriteTime.ToUniversalTime());
        }
        // There does not seem to be a standard for NOT having a data stamp.
        return 0;
    }

    public virtual long Length()
    {
        bool isDir;
        FileSystemInfo fileInfo = getInfo(out isDir);
        if ((fileInfo == null) || isDir)
            return 0;

        // getInfo returns a FileInfo whenever isDir is false, so this cast holds.
        return ((FileInfo)fileInfo).Length;
    }
		
    public virtual String[] List()
    {
        return List(null);
    }

    public virtual String[] List(JFilenameFilter filter)
    {
        bool isDir;
        FileSystemInfo fileInfo = getInfo(out isDir);
        // Null means the path is missing or is a file, while an empty directory gives an empty
        // array. Files are added before subdirectories, and the filter receives this directory and
        // the bare entry name.
        if ((fileInfo == null) || (!isDir))
            return null;
        ArrayList list = new ArrayList();
        DirectoryInfo dirInfo = (DirectoryInfo)fileInfo;
				
        foreach (FileInfo fInfo in dirInfo.GetFiles())
        {
            String name = fInfo.Name;
            if (filter == null || filter.Accept(this, name))
                list.Add(name);
        }

        foreach (DirectoryInfo dInfo in dirInfo.GetDirectories())
        {
            String name = dInfo.Name;
            if (filter == null || filter.Accept(this, name))
                list.Add(name);
        }

        return (String[])list.ToArray(typeof(String));
    }
		
    public virtual JFile[] ListFiles()
    {
        String[] names = List();
        if (names == null)
            return null;
        JFile[] files = new JFile[names.Length];
        // Each child path is this path, a separator and the entry name, e.g. "docs" and "a.txt"
        // give "docs\a.txt" on Windows.
        for (int i = 0; i < names.Length; i++)
						files[i] = new JFile(theName + Separator + names[i]);
        return files;
    }


    public virtual JFile[] ListFiles(JFilenameFilter filter)
    {
        String[] names = List(filter);
        if (names == null)
            return null;
        JFile[] files = new JFile[names.Length];
        for (int i = 0; i < names.Length; i++)
            files[i] = new JFile(theName + Separator + names[i]);
        return files;
    }

    public virtual JFile[] ListFiles(JFileFilter filter)
    {
        // All children are built first and then filtered; this filter sees full JFile objects, so
        // it can test IsDirectory and similar.
        JFile[] names = ListFiles();
        if (names == null)
            return null;
        ArrayList list = new ArrayList(names.Length);
        for (int i = 0; i < names.Length; i++)
        {
            if (filter.Accept(names[i]))
                list.Add(names[i]);
        }
        return (JFile[])list.ToArray(typeof(JFile));
    }
		
    static JFile()
    {
			// Runs before any instance exists, so convert and the constructors can rely on
			// SeparatorChar. PathSeparator separates entries in a path list (';' on Windows, ':'
			// elsewhere) and is not the directory separator.
			PathSeparatorChar = Path.PathSeparator;
			PathSeparator = new String(new char[]{PathSeparatorChar});
			SeparatorChar = Path.DirectorySeparatorChar;
			Separator = new String(new char[]{SeparatorChar});
    }

    public static JFile[] ListRoots()
    {
        String[] roots = Environment.GetLogicalDrives();
        JFile[] files = new JFile[roots.Length];

        for (int i = 0; i < roots.Length; i++)
        {
            files[i] = new JFile(roots[i]);
        }

        return files;
    }

    public static readonly String PathSeparator;
    public static readonly char PathSeparatorChar;
    public static readonly String Separator;
    public static readonly char SeparatorChar;
		
    public virtual bool Mkdir()
    {
        try
        {
            // Gives false if the directory already exists or creation throws. DirectoryInfo.Create
            // also creates missing parent directories, so Mkdirs behaves the same when it
            // delegates here.
            DirectoryInfo fo = new DirectoryInfo(theName);
            if (fo.Exists)
                return false;
            fo.Create();
            return true;
        }
        catch (Exception ) { }
        return false;
    }

    public virtual bool Mkdirs()
    {
        return Mkdir();
    }

    public virtual bool RenameTo(String newName)
    {
        try
        {
            FileInfo fo = new FileInfo(theName);
            // A missing source or an existing target makes MoveTo throw, which is reported as
            // false.
            fo.MoveTo(newName);
            return true;
        }
        catch (Exception ) { }
        return false;
    }

    public virtual bool RenameTo(JFile newFile)
    {
        try
        {
            FileInfo fo = new FileInfo(theName);
            fo.MoveTo(newFile.GetPath());
            return true;
        }
        catch (Exception ) { }

        return false;
    }

    public virtual bool SetLastModified(long newTime)
    {
        bool isDir;
        FileSystemInfo fileInfo = getInfo(out isDir);
        if (fileInfo == null)
        {
            return false;
        }
        try
        {
            // LastWriteTime is in local time, so newTime is converted with
            // JSystem.LocalDateSinceEpoch, the counterpart of the UTC conversion in LastModified.
            fileInfo.LastWriteTime = JSystem.LocalDateSinceEpoch(newTime);
            return true;
        }
        catch (Exception ) {}
        return false;
    }

    public virtual bool SetReadOnly()
    {
        bool isDir;
        FileSystemInfo fileInfo = getInfo(out isDir);
        if (fileInfo == null)
        {
            return false;
        }
        try
        {
            fileInfo.Attributes |= System.IO.FileAttributes.ReadOnly;
            return true;
        }
        catch (Exception ) {}
        return false;
    }

    private bool UnSetReadOnly()
    {
        bool isDir;
        FileSystemInfo fileInfo = getInfo(out isDir);
        if (fileInfo == null)
        {
            return false;
        }
        try
        {
            // Clears only the ReadOnly bit and keeps the other attributes.
            fileInfo.Attributes &= ~System.IO.FileAttributes.ReadOnly;
            return true;
        }
        catch (Exception ) { }
        return false;
    }

    public override String ToString()
    {
        return theName;
    }
		

    /// <summary>
    /// isDir is true only when the directory probe matched. An invalid path makes the constructors
    /// throw; that is swallowed, so such a path reads as missing.
    /// </summary>
    private FileSystemInfo getInfo(out bool isDir)
    {
        isDir = false;

        try
        {
            FileSystemInfo fileInfo = new FileInfo(theName);
            if (fileInfo.Exists)
                return fileInfo;
            fileInfo = new DirectoryInfo(theName);
            if (fileInfo.Exists)
            {
                isDir = true;
                return fileInfo;
            }
        }
        catch (Exception )
        {
            
        }
        return null;
    }

    private String convert(String name)
    {
        // Forward slashes become the platform's separator so paths written Java-style work on Windows.
        return name.Replace('/', SeparatorChar);
    }
}
}
