using System;
using System.Diagnostics;
using System.IO;

namespace Common.Util
{
    /// <summary>
    /// The program's data folder and the test file of the first-start demo.
    /// </summary>
    public static class FileIOHelper
    {
        /// <summary>
        /// The program's folder in the user's local application data. Tests point it elsewhere.
        /// </summary>
        public static string AppDataFolder =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SecureEraseDropAgent");

        /// <summary>
        /// Writes a small text file for the user to drag onto the window and opens Explorer with it
        /// selected.
        /// </summary>
        public static void CreateAndShowTestFile(out string path)
        {
            Directory.CreateDirectory(AppDataFolder);
            path = Path.Combine(AppDataFolder, "Drag me to the corner.txt");
            File.WriteAllText(path, "A test file: drag it onto the drop window to erase it.");
            Process.Start("explorer.exe", "/select,\"" + path + "\"");
        }
    }
}
