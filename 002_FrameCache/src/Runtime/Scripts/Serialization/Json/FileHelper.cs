/*
 * Saves a JsonDictionary as JSON text plus a last line holding a salted SHA-256 hex digest of that
 * text, and loads such files back, reporting whether the digest still matches; the file work and
 * the callbacks both run inside MainThreadJobExecutor.RunOnWorker jobs.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Dorredor.Components;

namespace Dorredor.Serialization.Json
{
    public static class FileHelper
    {
        private const string Salt = "com.telsadex.common/FileHelper";

        public static void LoadAsync(string path, Action<JsonDictionary, bool> callback)
        {
            MainThreadJobExecutor.RunOnWorker(() =>
            {
                var text = File.ReadAllText(path);
                var split = text.LastIndexOf('\n');
                // A last line of 64 characters, the length of a hex digest, is split off as the
                // mark; otherwise the whole text is parsed and the check reports false.
                var mark = split < 0 ? "" : text.Substring(split + 1).Trim();
                var payload = mark.Length == 64 ? text.Substring(0, split) : text;
                callback(JsonDictionary.Parse(payload), mark == Mark(payload));
            });
        }

        public static void SaveAsync(JsonDictionary payload, string path, Action onSaved)
        {
            // The dictionary is serialized before the job starts, so later edits to it don't reach
            // the file.
            var text = payload.ToJson();
            MainThreadJobExecutor.RunOnWorker(() =>
            {
                File.WriteAllText(path, text + "\n" + Mark(text));
                onSaved();
            });
        }

        private static string Mark(string payload) =>
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(payload + Salt))).ToLowerInvariant();
    }
}
