/*
 * Turns an inspector-edited map from problem type to a float minimum presentation time into a
 * ProblemPresentationConfig component on the ProblemPresentationSystem's entity. SetConfig builds
 * a fresh config, adds one entry per dictionary pair with the key converted by
 * ProblemTypesUtils.ToNumber, and then attaches the component.
 */
using System;
using Dorredor.SimSpaceStation.Common;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation.Systems
{
    [CreateAssetMenu(menuName = "Systems/ProblemPresentationSystem", fileName = "ProblemPresentationSystem")]
    public sealed class ProblemPresentationSystemReference : Dorredor.DOTS.MonoBehaviours.ISystemTypeReference<ProblemPresentationSystem>
    {
        [Serializable]
        internal class ProblemTypesToFloatDictionary : UnitySerializedDictionary<ProblemTypes, float> { }

        [SerializeField]
        private ProblemTypesToFloatDictionary _minimumProblemPresentationTimes = new ProblemTypesToFloatDictionary();

        public override void SetConfig(EntityManager entityManager, SystemHandle systemHandle)
        {
            var problemPresentationConfig = new ProblemPresentationConfig();
            // Each pair becomes exactly one entry; with an empty dictionary the loop adds nothing,
            // but the component is still added on the line after the loop.
            foreach (var (problemType, minimumTime) in _minimumProblemPresentationTimes)
            {
                problemPresentationConfig.MinimumTimes.Add(new ProblemPresentationTimeEntry
                {
                    ProblemType = ProblemTypesUtils.ToNumber(problemType),
                    MinimumTime = minimumTime
                });
            }

            entityManager.AddComponentData(systemHandle, problemPresentationConfig);
        }
    }
}
