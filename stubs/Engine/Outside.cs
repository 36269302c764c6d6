// Stand-ins of the outside plugins src/ calls: lzip (zip extraction), SFB's StandaloneFileBrowser
// (folder dialog), a borderless-window plugin (Window) and OpenInFileBrowser.
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using UnityEngine;

/// <summary>The zip plugin, over System.IO.Compression.</summary>
#pragma warning disable CS8981 // the plugin's lower-case class name
public static class lzip
{
    /// <summary>The number of file entries (folders not counted); -1 when the zip can't be read.</summary>
    public static int getTotalFiles(string zipArchive, byte[] FileBuffer = null)
    {
        try
        {
            using ZipArchive archive = ZipFile.OpenRead(zipArchive);
            int count = 0;
            foreach (ZipArchiveEntry entry in archive.Entries)
                if (!IsFolder(entry)) count++;
            return count;
        }
        catch (Exception)
        {
            return -1;
        }
    }

    /// <summary>Extracts every entry under outPath, keeping the files' Unix permission bits, and
    /// counts each file in progress[0]. Returns 1 on success, -1 when the zip can't be read, -2
    /// when writing fails.</summary>
    public static int decompress_File(string zipArchive, string outPath, int[] progress, byte[] FileBuffer = null)
    {
        ZipArchive archive;
        try { archive = ZipFile.OpenRead(zipArchive); }
        catch (Exception) { return -1; }
        using (archive)
        {
            try
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string target = Path.Combine(outPath, entry.FullName.Replace('\\', '/'));
                    if (IsFolder(entry))
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                    int mode = (entry.ExternalAttributes >> 16) & 0x1FF;
                    if (mode != 0 && !OperatingSystem.IsWindows()) File.SetUnixFileMode(target, (UnixFileMode)mode);
                    if (progress != null) Interlocked.Increment(ref progress[0]);
                }
                return 1;
            }
            catch (Exception)
            {
                return -2;
            }
        }
    }

    static bool IsFolder(ZipArchiveEntry entry) => entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\");
}
#pragma warning restore CS8981

namespace SFB
{
    /// <summary>The native folder dialog: prints a prompt and takes one typed line.</summary>
    public static class StandaloneFileBrowser
    {
        /// <summary>Where the typed line comes from; the start points it at its own input queue.</summary>
        public static Func<string> ReadLine = Console.ReadLine;

        /// <summary>An empty line or the end of input cancels (empty array); otherwise the typed folder.</summary>
        public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            EngineLoop.Print("[Folder picker] " + title + " (starting at " + directory + "): type a folder, empty to cancel");
            string line = ReadLine?.Invoke();
            if (string.IsNullOrWhiteSpace(line)) return new string[0];
            return new[] { line.Trim() };
        }
    }
}

/// <summary>The borderless-window plugin: keeps the window's rect and state, printing each change.</summary>
public static class Window
{
    static readonly Rect defaultRect = new Rect(100, 100, 1280, 720);
    static Rect rect = defaultRect, restored = defaultRect;
    static bool maximized, minimized;

    /// <summary>The rect a maximized window fills: a 1920x1080 screen.</summary>
    public static Rect Maximized { get; private set; } = new Rect(0, 0, 1920, 1080);
    /// <summary>True while the title bar is being dragged.</summary>
    public static bool MoveWindow { get; private set; }
    /// <summary>True while the bottom-right grip is being dragged.</summary>
    public static bool ResizeWindow { get; private set; }

    public static Rect GetRect() => rect;
    public static bool IsMaximized() => maximized;
    public static bool IsMinimized() => minimized;

    public static void Exit()
    {
        EngineLoop.Print("[Window] exit");
        Application.Quit();
    }

    public static void Maximize()
    {
        if (!maximized) restored = rect;
        maximized = true;
        minimized = false;
        rect = Maximized;
        EngineLoop.Print("[Window] maximized");
    }

    public static void UnMaximize()
    {
        if (maximized) rect = restored;
        maximized = false;
        minimized = false;
        EngineLoop.Print("[Window] restored to " + rect);
    }

    public static void Minimize()
    {
        minimized = true;
        EngineLoop.Print("[Window] minimized");
    }

    public static void GrabStart()
    {
        MoveWindow = true;
        EngineLoop.Print("[Window] drag started");
    }

    /// <summary>Prints only when a drag was going on (src calls it on every release).</summary>
    public static void GrabEnd()
    {
        if (!MoveWindow) return;
        MoveWindow = false;
        EngineLoop.Print("[Window] drag ended");
    }

    public static void ResizeDownRightStart()
    {
        ResizeWindow = true;
        EngineLoop.Print("[Window] resize started");
    }

    /// <summary>Prints only when a resize was going on (src calls it on every release).</summary>
    public static void ResizeDownRightEnd()
    {
        if (!ResizeWindow) return;
        ResizeWindow = false;
        EngineLoop.Print("[Window] resize ended");
    }

    public static void SetMinWidth(int width)
    {
        if (rect.width < width) rect.width = width;
        EngineLoop.Print("[Window] min width " + width);
    }

    public static void SetMinHeight(int height)
    {
        if (rect.height < height) rect.height = height;
        EngineLoop.Print("[Window] min height " + height);
    }

    /// <summary>Stand-in helper: back to the first state, for a new start in the same process.</summary>
    public static void Reset()
    {
        rect = restored = defaultRect;
        maximized = minimized = MoveWindow = ResizeWindow = false;
    }
}

/// <summary>Opens a folder in the system's file browser; here the path is printed.</summary>
public static class OpenInFileBrowser
{
    public static void Open(string path) => EngineLoop.Print("[File browser] Open " + path);
}
