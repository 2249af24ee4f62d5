/*
 * Turns each CannedStationModule in the scene into a station module entity through the station
 * controller, enables it, and then credits StartingFunds once. Awake falls back to a
 * StationController on the same object, so Execute relies on Awake having run first.
 */
using System.Collections.Generic;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.CannedScenes {
    [DisallowMultipleComponent]
    public class CannedSceneStarter : MonoBehaviour {
        [SerializeField]
        private StationController _stationController;

        /// <summary>
        /// Execute adds this again each time it is called.
        /// </summary>
        public ulong StartingFunds = 1000;

        private void Awake() {
            if (!_stationController) {
                _stationController = GetComponent<StationController>();
            }
        }

        public void Execute() {
            FindObjectsByType<CannedStationModule>().ForEach(module => {
                // Modules without a producer are skipped instead of being created.
                if (module.ArchetypeProducer == null) {
                    return;
                }
                
                Transform transform = module.transform;
                (Entity moduleEntity, EntityCommandBuffer commandBuffer) = _stationController.CreateModule(module.ArchetypeProducer, transform.position, transform.rotation, null, null);
                commandBuffer.SetComponent(moduleEntity, new EnabledData(true));
                if (module.ArchetypeProducer.AtmosphereCapacity > 0) {
                    // For example, a capacity of 100 gives 30 O2 and 70 N2, which fills the module
                    // exactly.
                    commandBuffer.SetComponent(moduleEntity, new ContainedAtmosphereData(new AtmosphereData {
                        O2 = 0.3f * module.ArchetypeProducer.AtmosphereCapacity,
                        N2 = 0.7f * module.ArchetypeProducer.AtmosphereCapacity
                    }));
                }
            });
            _stationController.AddFunds(StartingFunds);
        }
    }
}
