/*
 * Drives station loading and saving. On Start it picks a file, reads it asynchronously, and on the
 * main thread hands the payload to the unpacking system, warning when the integrity check fails.
 * The file is the save named by a GameStartInformation object if one exists; otherwise the bundled
 * default station is copied to a temporary file. SaveGame packages the station, writes it to the
 * fixed "initial" slot and hides the save canvas once the write completes. LoadGame records that
 * slot name and switches to the EmptyScene scene.
 */
using System;
using System.IO;
using Dorredor.Components;
using Dorredor.Serialization.Json;
using Dorredor.SimSpaceStation.Presentation.Systems.Serialization;
using Dorredor.SimSpaceStation.Presentation.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dorredor.SimSpaceStation.Common
{
    public sealed class SaveGameController : MonoBehaviour
    {
        [SerializeField] private MainUiController _mainUiController;

        [SerializeField] private string _defaultStationToLoad = "L1";

        [SerializeField] private Canvas _saveCanvas;

        private void Start()
        {
            GameStartInformation gameStartInfo = FindAnyObjectByType<GameStartInformation>();

            string pathToLoadFrom;

            if (gameStartInfo && !string.IsNullOrEmpty(gameStartInfo.FileToLoad))
            {
                pathToLoadFrom = SaveFileUtils.GetSavePath(gameStartInfo.FileToLoad);
                // The assert only logs; the load below goes ahead even when the file is missing.
                Debug.Assert(File.Exists(pathToLoadFrom), $"No save named '{gameStartInfo.FileToLoad}'.");
                // With this object destroyed, a later Start that finds no GameStartInformation
                // falls back to the default station.
                Destroy(gameStartInfo.gameObject);
            }
            else
            {
                pathToLoadFrom =
                    $"{Application.temporaryCachePath}{Path.DirectorySeparatorChar}tempSave.station";
                Debug.Log($"Writing save to temporary station file: {pathToLoadFrom}");

                // The asset is looked up by name under a Saves resources folder, so "L1" loads
                // Saves/L1.
                TextAsset defaultStation = Resources.Load<TextAsset>($"Saves/{_defaultStationToLoad}");

                // FileHelper.LoadAsync takes a path, so the bundled station is first written to
                // disk. The temporary file is overwritten on each start.
                File.WriteAllBytes(pathToLoadFrom, defaultStation.bytes);
            }

            FileHelper.LoadAsync(pathToLoadFrom, (payload, integrityPassed) =>
            {
                // The warning and the unpacking run through the main-thread executor; this path
                // uses the across-scenes variant, while saving uses ExecuteOnMainThread.
                MainThreadJobExecutor.ExecuteOnMainThreadAcrossScenes(() =>
                {
                    Debug.LogFormat("Completed reading from disk. Trusted: {0}", integrityPassed);

                    if (!integrityPassed)
                    {
                        // The load still proceeds after a failed integrity check; only this
                        // warning is added.
                        _mainUiController.AddWarning("Save was modified outside the game. Achievements disabled.");
                    }

                    // An exception from scheduling the unpacking is logged and does not propagate
                    // out of the callback.
                    try
                    {
                        StationUnpackingSystem.ScheduleUnpacking(payload);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                });
            });
        }

        public void SaveGame(Action callback)
        {
            // The save canvas stays visible from here until the write-complete callback hides it.
            _saveCanvas.gameObject.SetActive(true);

            SaveFileUtils.EnsureSaveDirectoryExists();

            // Every save overwrites the same "initial" slot, the one LoadGame asks for.
            string pathToWriteTo = SaveFileUtils.GetSavePath("initial");

            // Packaging is scheduled, and the file write starts only once the packaged payload
            // arrives in this callback.
            StationPackagingSystem.SchedulePackaging((JsonDictionary payload) =>
            {
                Debug.Log($"Saving file: {pathToWriteTo}");

                FileHelper.SaveAsync(payload, pathToWriteTo, () =>
                {
                    // Take it to the main thread.
                    MainThreadJobExecutor.ExecuteOnMainThread(() =>
                    {
                        // Callback on the main thread.
                        callback?.Invoke();

                        _saveCanvas.gameObject.SetActive(false);
                    });
                });
            });
        }

        public void LoadGame()
        {
            GameStartInformation.Create("initial");

            // The "initial" request stored in GameStartInformation is what a Start after this
            // scene change would look for.
            SceneManager.LoadScene("EmptyScene");
        }
    }
}
