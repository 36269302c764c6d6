using System.IO;
using UnityEngine;

/// <summary>
/// Text files kept in the launcher's data folder; cache files go in its Cache folder.
/// </summary>
public static class FileHelper
{
    static string GetPath(string fileName, bool cache)
    {
        string folder = cache ? Path.Combine(Application.persistentDataPath, "Cache") : Application.persistentDataPath;
        return Path.Combine(folder, fileName);
    }

    /// <summary>
    /// Returns null when the file does not exist.
    /// </summary>
    public static string LoadDataFile(string fileName, bool cache = false)
    {
        string path = GetPath(fileName, cache);
        return File.Exists(path) ? File.ReadAllText(path) : null;
    }

    public static void SaveDataFile(string data, string fileName, bool cache = false)
    {
        string path = GetPath(fileName, cache);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, data ?? "");
    }
}
