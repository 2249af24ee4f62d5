/*
 * Keeps a preview of the assigned producer's prefab under this object in both the editor and play
 * mode. When the producer changes, the old preview is destroyed, a new one is spawned, and the
 * object is renamed to match.
 */
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation;
using UnityEngine;

namespace Dorredor.SimSpaceStation.CannedScenes {
    [ExecuteInEditMode]
    public class CannedStationModule : MonoBehaviour {
        [SerializeField]
        private StationModuleArchetypeProducer _archetypeProducer;
        public StationModuleArchetypeProducer ArchetypeProducer => _archetypeProducer;

        /// <summary>
        /// Holds the last producer seen; Update checks against it every frame.
        /// </summary>
        private StationModuleArchetypeProducer _oldArchetypeProducer;
        private StationModulePresentation _spawnedPrefab;

        private void Awake() {
            OnChange();
        }

        private void Update() {
            if (_archetypeProducer != _oldArchetypeProducer) {
                OnChange();
            }
        }

        private void OnChange() {
            _oldArchetypeProducer = _archetypeProducer;
            
            if (_spawnedPrefab != null) {
                // DestroyImmediate is used because Destroy cannot be called in edit mode.
                DestroyImmediate(_spawnedPrefab.gameObject);
                // This name stays only if no replacement prefab is spawned below.
                name = "Canned Station Module (Missing)";
            }

            if (_archetypeProducer != null && _archetypeProducer.Prefab != null && _archetypeProducer.Prefab is StationModulePresentation) {
                _spawnedPrefab = Instantiate(_archetypeProducer.Prefab, transform).GetComponent<StationModulePresentation>();
                // Hides the preview and keeps it out of the saved scene.
                _spawnedPrefab.gameObject.hideFlags = HideFlags.HideAndDontSave;
                _spawnedPrefab.name = name = "Canned " + _archetypeProducer.Prefab.name;
            }
        }
    }
}
