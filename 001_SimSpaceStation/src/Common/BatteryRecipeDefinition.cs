/*
 * Turns a designer-authored battery recipe asset into ECS data on the recipe entity.
 * BakeRecipeParams first adds a BatteryRecipeParams component holding the stored resource, charge
 * efficiency and inefficiency heat coefficient. It then adds a buffer holding the auto-discharge
 * curve resampled into a fixed number of half-precision points. ModuleComponentTypes names the one
 * segment component the host module prefab needs.
 */
using System.Collections.Generic;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Common
{
    [CreateAssetMenu(menuName = "Recipes/Battery", fileName = "BatteryRecipe")]
    public sealed class BatteryRecipeDefinition : RecipeDefinition
    {
        public override IEnumerable<ComponentType> ModuleComponentTypes => new ComponentType[] { typeof(BatteryRecipeData) };

        /// <summary>Number of samples in the resampled auto-discharge curve. The authored curve is
        /// resampled at bake time into this many evenly spaced points over t in [0, 1].</summary>
        public const int AutoDischargeCurveSampleCount = 9;

        [Tooltip("Informational: the resource this module stores. Author a matching Bidirectional port above.")]
        [SerializeField] private Resource _storedResource;

        [Tooltip("Fraction of energy piped into the battery each tick that is actually stored; the rest is converted to heat.")]
        [Range(0f, 1f)]
        [SerializeField] private float _chargeEfficiency = 0.9f;

        [Tooltip("Heat generated per unit of energy lost to charge inefficiency.")]
        [Min(0f)]
        [SerializeField] private float _chargeInefficiencyHeatCoefficient = 1f;

        /// <summary>
        /// The default constant curve is zero over [0, 1], so an unedited asset bakes nine
        /// zero-rate samples.
        /// </summary>
        [Tooltip("X axis: charge fraction (0-1). Y axis: auto-discharge rate in energy/second.")]
        [SerializeField] private AnimationCurve _autoDischargeCurve = AnimationCurve.Constant(0f, 1f, 0f);

        public override void BakeRecipeParams(EntityManager entityManager, Entity recipeEntity)
        {
            entityManager.AddComponentData(
                recipeEntity,
                new BatteryRecipeParams
                {
                    StoredResource = _storedResource,
                    ChargeEfficiency = _chargeEfficiency,
                    ChargeInefficiencyHeatCoefficient = _chargeInefficiencyHeatCoefficient,
                });

            // AddBuffer creates the buffer on the entity; each sample below is appended in order
            // of increasing charge fraction.
            DynamicBuffer<AutoDischargeCurveSampleElement> curveBuffer =
                entityManager.AddBuffer<AutoDischargeCurveSampleElement>(recipeEntity);

            for (int i = 0; i < AutoDischargeCurveSampleCount; i++)
            {
                // The float cast keeps the division from truncating to zero. With 9 samples the
                // divisor is 8, so i = 0 gives t = 0, i = 4 gives t = 0.5 and i = 8 gives t = 1, a
                // spacing of 0.125.
                float t = i / (float)(AutoDischargeCurveSampleCount - 1);
                // Narrowing to half keeps about three significant digits and a largest finite
                // value of 65504, so finer or larger authored rates lose precision.
                curveBuffer.Add(new AutoDischargeCurveSampleElement { Rate = (half)_autoDischargeCurve.Evaluate(t) });
            }
        }
    }
}
