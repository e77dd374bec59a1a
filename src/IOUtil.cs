/*
 * File-system helpers that create, copy and delete files and folders, with methods that mostly log
 * and return false instead of throwing. Also provides modifier-key checks and a generator for
 * unused save-file names.
 */
using System.IO;
using FS = System.IO.Directory;
using UnityEngine;

public static class IOUtil
{
    /// <summary>
    /// Creates only the parent folder of the given file path, including any missing ancestors, so a
    /// following write or copy has somewhere to go.
    /// </summary>
    public static void CheckPathAndCreate(string filename)
    {
        var directory = Path.GetDirectoryName(filename);
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
    }

    /// <summary>
    /// Returns the caught exception instead of throwing, and null on success. File.Delete does not
    /// throw for a missing file, so that case also returns null.
    /// </summary>
    public static System.Exception DeleteFile(string filename)
    {
        try
        {
            File.Delete(filename);
        }
        catch (System.Exception e)
        {
            return e;
        }
        return null;
    }

	public static bool CopyFile(string source, string desctination)
	{
		try
		{
			if (!File.Exists(source))
				{
                Debug.LogWarning("File not found " + source);
                return false;
				}
			// Creates the destination folder first, because File.Copy does not create directories.
			// The true argument overwrites an existing target.
			CheckPathAndCreate(desctination);
			File.Copy(source, desctination, true);
		}
		catch (System.Exception e)
		{
			Debug.LogWarning("Could not copy file " + source + " to " + desctination + "\n" + e.Message);
			return false;
		}
		return true;
	}

	public static bool CopyDirectory(string source, string destination)
    {
		try
		{
			if (!Directory.Exists(source))
			{
				return false;
			}

	        var diSource = source;
	        var diTarget = destination;
	        // The whole folder tree is recreated first so each later File.Copy has an existing
	        // target directory.
	        string[] folders = FS.GetDirectories(diSource, "*", SearchOption.AllDirectories);
	        int numFolders = folders.Length;
	        for (int i = 0; i < numFolders; i++)
	        {
	        	// Maps each path by replacing every occurrence of the source string with the
	        	// destination. Example: source "A" and "A/sub" gives "B/sub".
	        	string dirPath = folders[i].Replace(diSource, diTarget);
	        	if (!Directory.Exists(dirPath)) 
                {
                    Directory.CreateDirectory(dirPath);
	        	}
            }
	        
	        if (!Directory.Exists(diTarget))
	        {
	            Directory.CreateDirectory(diTarget);
	        }
	        
	        folders = FS.GetFiles(diSource, "*.*",SearchOption.AllDirectories);
	        numFolders = folders.Length;
	        for (int i = 0; i < numFolders; i++)
	        {
	        	string filePath = folders[i];
	            // On any failure the copies already made stay in place, and the method returns
	            // false.
	            File.Copy(filePath, filePath.Replace(diSource, diTarget), true);
	        }
		}
		catch (System.Exception e)
		{
			Debug.LogWarning("Could not copy directory " + source + " to " + destination + "\n" + e.Message);
			return false;
		}
        return true;
	}
		
	/// <summary>
	/// Returns false both for a missing folder and for a failed delete. The delete is recursive.
	/// </summary>
	public static bool DeleteDirectory(string path)
	{
		try
		{
			if(!Directory.Exists(path))
			{
				return false;
			}
			Directory.Delete(path, true);
		}
		catch (System.Exception e)
		{
			Debug.LogWarning("Could not delete directory " + path + "\n" + e.Message);
			return false;
		}
		return true;
	}
	
	public static bool IsAltDown
	{
		get { return Input.GetKey("left alt") || Input.GetKey("right alt"); }
	}

	public static bool IsControlDown
	{
		get { return Input.GetKey("left ctrl") || Input.GetKey("right ctrl"); }
	}

	public static bool IsShiftDown
	{
		get { return Input.GetKey("left shift") || Input.GetKey("right shift"); }
	}
	
	/// <summary>
	/// Draws random names until one is not taken. No separator is added between savedGameFolder and
	/// startMode, so the folder value must supply its own.
	/// </summary>
	public static string GetUniqueRandomFileName()
	{
		string filename;
		do
		{
			filename = RuntimeVars.savedGameFolder + RuntimeVars.startMode + Path.DirectorySeparatorChar + Path.GetRandomFileName();
		} 
		while(File.Exists(filename));
		return filename;
	}
}
