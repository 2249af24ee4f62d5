/*
 * Asset that describes a pressurization recipe: an energy threshold, a maximum rate, and steps
 * that each produce one gas from a list of inputs. BakeRecipeParams copies this onto a recipe
 * entity as a params component plus two flat buffers. The input buffer holds the inputs of all
 * steps, concatenated. Each step element points into it with a start index and a count.
 * GetAdvertisedRates reports the same numbers as per-second rates. SetRecipeDefaults gives a
 * module a target pressure of 1.0 and an O2-only gas mix.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Unity.Entities;
using Dorredor.SimSpaceStation.Simulation.Data.Atmosphere;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes;
using Dorredor.SimSpaceStation.Simulation.Data.Recipes.Data;
using Dorredor.SimSpaceStation.Simulation.Data.Resources;

namespace Dorredor.SimSpaceStation.Common {
    [CreateAssetMenu(menuName = "Recipes/Atmospheric Pressurization", fileName = "AtmosphericPressurizationRecipe")]
    public sealed class AtmosphericPressurizationRecipeDefinition : RecipeDefinition {
        /// <summary>
        /// One resource a step consumes; the inspector keeps the amount non-negative.
        /// </summary>
        [Serializable]
        public struct PressurizationInput {
            public Resource Resource;

            [Min(0f)]
            public float Amount;
        }

        /// <summary>
        /// One produced gas and the inputs consumed to make it.
        /// </summary>
        [Serializable]
        public struct PressurizationStep {
            public Resource GasType;

            [Min(0f)]
            public float GasAmount;

            public List<PressurizationInput> Inputs;
        }

        /// <summary>
        /// Also advertised unchanged as the energy input rate in GetAdvertisedRates.
        /// </summary>
        [Min(0f)]
        [Tooltip("The module can only pressurize if its incoming energy buffer contains at least this amount times dt.")]
        [SerializeField]
        private float _minimumEnergyNeededToOperatePerSecond;

        [Min(0f)]
        [SerializeField]
        private float _maximumPressurizationRatePerSecond;

        [Tooltip("One entry per produced atmosphere gas, with the liquid inputs consumed to produce it.")]
        [SerializeField]
        private List<PressurizationStep> _steps = new List<PressurizationStep>();

        /// <summary>
        /// SetRecipeDefaults writes the first two of these components, so they must be present on
        /// the module.
        /// </summary>
        public override IEnumerable<ComponentType> ModuleComponentTypes => new ComponentType[] {
            typeof(AtmosphereDesiredPressureData),
            typeof(AtmosphereDesiredGasMixData),
            typeof(AtmosphereIslandData)
        };

        public override void BakeRecipeParams(EntityManager entityManager, Entity recipeEntity) {
            entityManager.AddComponentData(recipeEntity, new AtmosphericPressurizationRecipeParams {
                MinimumEnergyNeededToOperatePerSecond = _minimumEnergyNeededToOperatePerSecond,
                MaximumPressurizationRatePerSecond = _maximumPressurizationRatePerSecond
            });
            // Both buffers are added before either is fetched, because adding the second buffer is
            // a structural change that would invalidate a handle to the first.
            _ = entityManager.AddBuffer<PressurizationRecipeStepElement>(recipeEntity);
            _ = entityManager.AddBuffer<PressurizationRecipeInputElement>(recipeEntity);
            DynamicBuffer<PressurizationRecipeStepElement> stepBuffer =
                    entityManager.GetBuffer<PressurizationRecipeStepElement>(recipeEntity);
            DynamicBuffer<PressurizationRecipeInputElement> inputBuffer =
                    entityManager.GetBuffer<PressurizationRecipeInputElement>(recipeEntity);

            foreach (PressurizationStep step in _steps)
            {
                // Example: step A with 2 inputs and step B with 1 give the input buffer [a1, a2,
                // b1]. A gets start 0 and count 2, and B gets start 2 and count 1.
                int inputStart = inputBuffer.Length;
                // A step whose input list is null is still baked, with InputCount 0.
                if (step.Inputs != null)
                {
                    foreach (PressurizationInput input in step.Inputs)
                    {
                        inputBuffer.Add(new PressurizationRecipeInputElement {
                            InputResource = input.Resource,
                            InputAmount = input.Amount
                        });
                    }
                }

                stepBuffer.Add(new PressurizationRecipeStepElement {
                    GasType = step.GasType,
                    GasAmount = step.GasAmount,
                    InputStartIndex = inputStart,
                    InputCount = inputBuffer.Length - inputStart
                });
            }
        }

        /// <summary>
        /// Example: one step making gas G amount 2 from resource R amount 3 yields Energy In at the
        /// minimum energy rate, then G Out 2, then R In 3.
        /// </summary>
        public override IEnumerable<RecipeAdvertisedRateElement> GetAdvertisedRates() {
            List<RecipeAdvertisedRateElement> list = new List<RecipeAdvertisedRateElement>();

            list.Add(new RecipeAdvertisedRateElement {
                Resource = Resource.Energy,
                Direction = ResourceDirection.In,
                RatePerSecond = _minimumEnergyNeededToOperatePerSecond
            });

            foreach (PressurizationStep step in _steps)
            {
                list.Add(new RecipeAdvertisedRateElement {
                    Resource = step.GasType,
                    Direction = ResourceDirection.Out,
                    RatePerSecond = step.GasAmount
                });
                // A step without an input list still advertises its gas output.
                if (step.Inputs == null)
                {
                    continue;
                }

                foreach (PressurizationInput input in step.Inputs)
                {
                    list.Add(new RecipeAdvertisedRateElement {
                        Resource = input.Resource,
                        Direction = ResourceDirection.In,
                        RatePerSecond = input.Amount
                    });
                }
            }

            return list;
        }

        public override bool SetRecipeDefaults(Entity e, EntityCommandBuffer ecb) {
            // Sets the target pressure to 1.0 and a gas mix with only O2 set, to 1.0.
            ecb.SetComponent(e, new AtmosphereDesiredPressureData(1.0f));
            ecb.SetComponent(e, new AtmosphereDesiredGasMixData {
                Value = new AtmosphereData {
                    O2 = 1.0f
                }
            });
            return false;
        }
    }
}
