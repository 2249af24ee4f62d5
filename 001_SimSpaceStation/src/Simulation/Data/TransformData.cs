/*
 * Position and rotation, stored with UnityEngine's Vector3 and Quaternion types rather than
 * Unity.Mathematics types.
 */
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Simulation.Data
{
    public struct TransformData : IComponentData
    {
        public Vector3 Position;
        public Quaternion Rotation;

        public TransformData(Vector3 position, Quaternion rotation)
        {
            Position = position;
            Rotation = rotation;
        }
    }
}
