/*
 * Carries the name of a file to load across scene changes. Create builds a GameObject holding the
 * name and keeps it alive across loads, Find locates it later, and Destroy removes it.
 */
using UnityEngine;

namespace Dorredor.SimSpaceStation.Common {
    [DisallowMultipleComponent]
    public class GameStartInformation : MonoBehaviour {
        private string _fileToLoad = "";

        public string FileToLoad => _fileToLoad;

        public static GameStartInformation Create(string fileToLoad)
        {
            GameObject go = new GameObject(nameof(GameStartInformation));
            GameStartInformation gameStartInfo = go.AddComponent<GameStartInformation>();
            gameStartInfo._fileToLoad = fileToLoad;
            DontDestroyOnLoad(go);
            return gameStartInfo;
        }

        public static GameStartInformation Find()
        {
            return FindAnyObjectByType<GameStartInformation>();
        }

        public static void Destroy(GameStartInformation gameStartInformation)
        {
            // A GameObject argument does not match this method's parameter type, so the call
            // resolves to Unity's Object.Destroy rather than recursing.
            Destroy(gameStartInformation.gameObject);
        }
    }
}
