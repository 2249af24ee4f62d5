// Stand-in for Unity's colliders and UnityEngine.Physics queries, computed on the colliders' current world shapes.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum SimulationMode
    {
        FixedUpdate = 0,
        Script = 2,
    }

    public class Collider : Component
    {
        [SerializeField] private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public Bounds bounds => Shape.Of(this, transform.position, transform.rotation).Bounds;

        internal virtual Shape LocalShape => default;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Shape LocalShape => Shape.Box(center, size * 0.5f);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Shape LocalShape => Shape.Capsule(center, center, radius);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override Shape LocalShape
        {
            get
            {
                var axis = direction == 0 ? Vector3.right : direction == 1 ? Vector3.up : Vector3.forward;
                var half = axis * Math.Max(0f, height / 2f - radius);
                return Shape.Capsule(center + half, center - half, radius);
            }
        }
    }

    /// <summary>Stand-in: the mesh is represented by its local bounds (center, size).</summary>
    public class MeshCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Shape LocalShape => Shape.Box(center, size * 0.5f);
    }

    public class Physics
    {
        public static SimulationMode simulationMode { get; set; } = SimulationMode.FixedUpdate;
        public static int SimulateCount { get; private set; }

        /// <summary>
        /// Unlike Unity, Simulate moves no body and ignores step. It only counts calls in
        /// SimulateCount.
        /// </summary>
        public static void Simulate(float step) => SimulateCount++;

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
            => Overlap(Shape.Box(Vector3.zero, halfExtents).Moved(center, orientation), layerMask);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
            => Overlap(Shape.Capsule(position, position, radius), layerMask);

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask)
            => Overlap(Shape.Capsule(point0, point1, radius), layerMask);

        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA, Collider colliderB,
            Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            var a = Shape.Of(colliderA, positionA, rotationA);
            var b = Shape.Of(colliderB, positionB, rotationB);
            distance = Shape.Penetration(a, b, out direction);
            if (distance > 1E-05f)
            {
                return true;
            }
            direction = Vector3.zero;
            distance = 0f;
            return false;
        }

        private static Collider[] Overlap(Shape query, int layerMask)
        {
            var hits = new List<Collider>();
            foreach (var go in Registry.Objects)
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
                {
                    continue;
                }
                foreach (var c in go.Components)
                {
                    if (c is Collider collider && collider.enabled && !c._destroyed
                        && Shape.Penetration(query, Shape.Of(collider, go.transform.position, go.transform.rotation), out _) > 1E-05f)
                    {
                        hits.Add(collider);
                    }
                }
            }
            return hits.ToArray();
        }
    }
}
