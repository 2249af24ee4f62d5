/*
 * Computes, for each unsealed and finished station module, how its gas should change this step
 * through exchange with its connected neighbors, and stores one summed diff per module in a shared
 * parallel hash map keyed by entity. For each neighbor the change has two parts. The first is a
 * pressure-driven bulk flow that carries the source side's gas mix. The second is a diffusion step
 * that pulls this module's mix toward the pair's combined mix, capped by a limit that shrinks as
 * bulk flow grows. The job only reads components and writes only its own entity's key.
 */
using System.Collections.Generic;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Simulation.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using Unity.Burst;
using Unity.Collections;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

namespace Dorredor.SimSpaceStation.Simulation.Systems.Atmosphere
{
    [BurstCompile]
    [WithAll(typeof(AtmosphereCapacityData), typeof(ContainedAtmosphereData), typeof(StationModuleData))]
    [WithNone(typeof(StationModuleConstructionData))]
    public partial struct CreateEqualizeAtmosphereDiffsJob : IJobEntity
    {
        /// <summary>
        /// Turns a pressure difference into bulk flow per connection: flow = Dt * 0.5 * (neighbor
        /// pressure - own pressure).
        /// </summary>
        private const float AreaPerNeighborConnection = .5f;
        /// <summary>
        /// Numerator of the diffusion cap Dt * 10 / max(1, |bulk flow|).
        /// </summary>
        private const float GasDiffusionSpeed = 10f;
        

        public float Dt;

        /// <summary>
        /// Each module entity may be added only once per run, because TryAdd fails on an existing
        /// key.
        /// </summary>
        public NativeParallelHashMap<Entity, AtmosphereData>.ParallelWriter EqualizationDiffsWriter;
        
        [ReadOnly] public ComponentLookup<AtmosphereCapacityData> AtmosphereCapacityLookup;
        [ReadOnly] public ComponentLookup<ContainedAtmosphereData> AtmosphereContentsLookup;
        [ReadOnly] public ComponentLookup<StationModuleConstructionData> ConstructionLookup;
        [ReadOnly] public ComponentLookup<ModuleSealedData> SealedLookup;

        private void Execute(Entity e, in DynamicBuffer<StationModuleBufferElement> neighbors)
        {
            // A sealed module exchanges nothing and gets no entry in the map, not even an empty
            // diff.
            if (SealedLookup.HasComponent(e) && SealedLookup[e].Value) return;
            
            var myAtmosphereCapacity = AtmosphereCapacityLookup[e];
            var myAtmosphereContents = AtmosphereContentsLookup[e];

            var diff = default(AtmosphereData);
            
            var myVolume = myAtmosphereCapacity.Value;
            var myAtmosphere = myAtmosphereContents.Value;
            // Pressure is gas amount per unit of capacity, so 50 units in capacity 25 gives 2.
            var myPressure = myAtmosphere.Total / myVolume;

            for (int i = 0; i < neighbors.Length; i++)
            {
                Entity n = neighbors[i];
                
                if (n == Entity.Null) continue;
                // Neighbors that are under construction, sealed, or missing either atmosphere
                // component are ignored, so they neither give nor take gas.
                if (ConstructionLookup.HasComponent(n)) continue;
                if (SealedLookup.HasComponent(n) && SealedLookup[n].Value) continue;

                if (!AtmosphereCapacityLookup.HasComponent(n) || !AtmosphereContentsLookup.HasComponent(n)) continue;
                
                var neighborVolume = AtmosphereCapacityLookup[n].Value;
                var neighborAtmosphere = AtmosphereContentsLookup[n].Value;
                var neighborPressure = neighborAtmosphere.Total / neighborVolume;
  
                var pressureDiff = neighborPressure - myPressure;
                // A positive value means inflow. With Dt 0.1, own pressure 2 and neighbor pressure
                // 1, this gives -0.05, an outflow.
                var transferAmount = Dt * AreaPerNeighborConnection * pressureDiff;
                
                var absTransferAmount = math.abs(transferAmount);
                
                var specificDiff = default(AtmosphereData);
                if (pressureDiff < 0)
                {
                    // Outflow takes gas in this module's own mix. If it would exceed what the
                    // module holds, the bulk part for this neighbor is dropped and only a warning
                    // is logged.
                    if (absTransferAmount <= myAtmosphere.Total)
                    {
                        specificDiff += transferAmount * myAtmosphere.Normalized();
                    }
                    else
                    {
                        Debug.LogWarning($"Attempted to equalize more atmosphere than exists in the module." +
                                         $" Should this be addressed?\n" +
                                         $"thisContents: {myAtmosphere.Total} thisCapacity: {myVolume} thisPressure: {myPressure}\n" +
                                         $"neighborContents: {neighborAtmosphere.Total} neighborCapacity: {neighborVolume} neighborPressure: {neighborPressure}");
                    }
                }
                else if (pressureDiff > 0)
                {
                    // Inflow carries the neighbor's mix and is likewise skipped when it is larger
                    // than the neighbor's contents.
                    if (absTransferAmount <= neighborAtmosphere.Total)
                    {
                        specificDiff += transferAmount * neighborAtmosphere.Normalized();
                    }
                    else
                    {
                        Debug.LogWarning($"Attempted to equalize more atmosphere than exists in the module." +
                                         $" Should this be addressed?\n" +
                                         $"thisContents: {myAtmosphere.Total} thisCapacity: {myVolume} thisPressure: {myPressure}\n" +
                                         $"neighborContents: {neighborAtmosphere.Total} neighborCapacity: {neighborVolume} neighborPressure: {neighborPressure}");
                    }
                }

                var sum = myAtmosphere + neighborAtmosphere;
                var total = sum.Total;
                if (total > 0)
                {
                    // This is the change that gives this module the pair's combined mix while
                    // keeping its own total. Own 10 of gas A with a neighbor holding 10 of gas B
                    // yields -5 A and +5 B.
                    var balancedAmounts = myAtmosphere.Total / total * sum - myAtmosphere;
                    // The limit shrinks once bulk flow exceeds 1: Dt 0.1 with bulk flow 4 gives
                    // 0.1 * 10 / 4 = 0.25.
                    var maxTransferableAmount = Dt * GasDiffusionSpeed / math.max(1, absTransferAmount);
                    
                    // Corrections within the limit apply fully. Larger ones are replaced by the
                    // limit times their normalized direction.
                    if (balancedAmounts.TotalAbs <= maxTransferableAmount)
                    {
                        specificDiff += balancedAmounts;
                    }
                    else
                    {
                        specificDiff += maxTransferableAmount * balancedAmounts.Normalized();
                    }


                    // When the pair holds no gas, nothing from this neighbor is added, including
                    // the bulk part.
                    diff += specificDiff;
                }
            }

            if (!EqualizationDiffsWriter.TryAdd(e, diff))
            {
                UnityEngine.Debug.LogError("Tried to write an atmosphere diff twice!");
            }
        }
    }
}
