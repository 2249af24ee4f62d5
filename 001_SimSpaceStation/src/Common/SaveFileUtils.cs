/*
 * Builds save-file paths under the player's persistent data folder, caching the saves directory on
 * first use. A name gets a .station extension, so "initial" becomes saves/initial.station inside
 * that folder.
 */
using System.IO;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Common
{
    public static class SaveFileUtils
    {
        private static string _saveDirectory;

        public static string SaveDirectory => _saveDirectory ??=
            $"{Application.persistentDataPath}{Path.DirectorySeparatorChar}saves";

        public static string GetSavePath(string name) =>
            $"{SaveDirectory}{Path.DirectorySeparatorChar}{name}.station";

        public static void EnsureSaveDirectoryExists()
        {
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(SaveDirectory);
        }
    }
}
