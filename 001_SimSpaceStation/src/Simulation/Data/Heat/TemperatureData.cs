/*
 * Efficiency is 1 at temperatures up to 0.75 and falls linearly to 0 at 1. For example, a Value of
 * 0.875 gives (0.125 / 0.25) = 0.5.
 */
using System;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Heat
{
    public struct TemperatureData : IComponentData
    {
        private const float WarningValue = 0.75f;

        public float Value;

        public float Efficiency => Math.Clamp((1f - Value) / (1f - WarningValue), 0f, 1f);
    }
}
