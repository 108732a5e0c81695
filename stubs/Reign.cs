// Stand-in for the Reign plug-in: a message box is printed; there is no file dialog or camera here,
// so each picker reads a picture file's path from standard input.
using System;
using System.IO;

namespace Reign
{
    public enum CameraQuality { Med }
    public enum FolderLocations { Pictures }

    public static class MessageBoxManager
    {
        public static void Show(string title, string message) => Console.WriteLine("[box] " + title + ": " + message);
    }

    public static class StreamManager
    {
        public static void LoadFileDialog(FolderLocations folder, int maxWidth, int maxHeight, string[] fileTypes, Action<Stream, bool> callback) => pick(callback);
        public static void LoadCameraPicker(CameraQuality quality, int maxWidth, int maxHeight, Action<Stream, bool> callback) => pick(callback);

        // An empty line or a path with no file behind it is a cancelled dialog.
        static void pick(Action<Stream, bool> callback)
        {
            Console.WriteLine("[picture] path of a picture file:");
            string path = Console.ReadLine();
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) callback(null, false);
            else callback(File.OpenRead(path), true);
        }
    }
}
