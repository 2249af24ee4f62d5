/*
 * Geometry and link helpers shared by the construction and move states. ConnectModules snaps a
 * module so that one of its connections sits on an existing connection facing it. It then links
 * every connection that lands on a matching non-pending one, and DisconnectPendingConnection
 * undoes this through the partner's module. CheckIfModuleFits tests the module's own colliders
 * against its layer. AngleBetween derives an angle from two connection rotations, and
 * GetNeighborsAndIndices turns links into entity references for the ECS buffers.
 */
using System;
using System.Linq;
using Dorredor.SimSpaceStation.Common;
using Unity.Entities;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation.BuildStates
{
    internal static class ModuleUtils
    {
        /// <summary>
        /// Does nothing without an origin or when the origin has no partner. Otherwise it clears
        /// every connection of the module on the other side, not just this one link.
        /// </summary>
        internal static void DisconnectPendingConnection(StationModuleConnection selectedOriginConnection)
        {
            if (!selectedOriginConnection)
            {
                return;
            }

            if (selectedOriginConnection.OtherConnection)
            {
                selectedOriginConnection.OtherConnection.Module.DisconnectAllConnections();
            }
        }

        /// <summary>
        /// Moves newConnection's module so that newConnection coincides with existingConnection,
        /// faces opposite it and is rolled by angle degrees about the joint axis. It then links any
        /// connections that overlap.
        /// </summary>
        internal static void ConnectModules(
            StationModuleConnection existingConnection,
            StationModuleConnection newConnection,
            float angle)
        {
            Transform existingConnectionTransform = existingConnection.transform;
            Transform newConnectionTransform = newConnection.transform;
            Transform newModuleTransform = newConnection.Module.transform;

            // Resetting to origin and identity makes newConnection's world rotation and position
            // equal its pose relative to the module, which the steps below rely on.
            newModuleTransform.position = Vector3.zero;
            newModuleTransform.rotation = Quaternion.identity;

            Quaternion newConnectionRotation = newConnectionTransform.rotation;
            // Rotates the module so that the new connection's forward points along the reverse of
            // the existing connection's forward.
            Quaternion newFacingConnectionRotation =
                Quaternion.LookRotation(-existingConnectionTransform.forward) *
                Quaternion.Inverse(newConnectionRotation) *
                Quaternion.identity;
            newModuleTransform.rotation = newFacingConnectionRotation;
            // Roll is applied about the new connection's forward, which after the line above is
            // the joint axis, so the facing is kept.
            newModuleTransform.RotateAround(newModuleTransform.position, newConnectionTransform.forward, angle);

            Vector3 newConnectionPosition = newConnectionTransform.position;
            // The module pivot is still at the origin, so the connection's world position is its
            // offset; subtracting it lands the connection exactly on the existing one.
            newModuleTransform.position = existingConnectionTransform.position - newConnectionPosition;

            // Steps physics by a negligible time so the queries below see colliders at the
            // module's new pose.
            Physics.Simulate(float.Epsilon);
            foreach (StationModuleConnection potentialConnection in newConnection.Module.Connections)
            {
                var potentialConnectionTransform = potentialConnection.transform;
                var potentialConnectionPosition = potentialConnectionTransform.position;
                var potentialConnectionRotation = potentialConnectionTransform.rotation;
                // Zero-radius probe at each connection point, limited to the existing connection's
                // layer.
                Collider[] hits = Physics.OverlapSphere(
                    position: potentialConnectionPosition,
                    radius: 0,
                    1 << existingConnection.gameObject.layer);
                foreach (var hit in hits)
                {
                    if (!hit.TryGetComponent(out StationModuleConnection hitModuleConnection))
                    {
                        continue;
                    }

                    if (hitModuleConnection.Module.Status == StationModuleStatus.Pending)
                    {
                        continue;
                    }

                    // Accepts only partners within 0.01 units whose rotation is opposite within
                    // one degree. An angle of 179.5 gives |179.5 − 180| = 0.5 and passes; 90 gives
                    // 90 and is skipped.
                    if (Vector3.Distance(
                            potentialConnectionPosition,
                            hitModuleConnection.transform.position) > 0.01f)
                    {
                        continue;
                    }

                    if (Mathf.Abs(
                            Mathf.Abs(
                                Quaternion.Angle(
                                    potentialConnectionRotation,
                                    hitModuleConnection.transform.rotation)) - 180f) > 1f)
                    {
                        continue;
                    }

                    // Links are written on both sides; a connection that already has a partner
                    // keeps it.
                    if (!potentialConnection.OtherConnection)
                    {
                        potentialConnection.OtherConnection = hitModuleConnection;
                        hitModuleConnection.OtherConnection = potentialConnection;

                        hitModuleConnection.Module.UpdateConnectionsGizmos();
                    }
                    else
                    {
                        Debug.LogWarning(
                            "Multiple overlapping connections detected! This shouldn't happen!");
                    }
                }
            }

            newConnection.Module.UpdateConnectionsGizmos();
        }

        /// <summary>
        /// Returns whole degrees computed as 2·acos(dot), with dot clamped to [-1, 1] against
        /// rounding. A dot of 1 gives 0, a dot of 0 gives 180, and a dot of −1 gives 360, which %
        /// 360 turns into 0.
        /// </summary>
        internal static float AngleBetween(
            StationModuleConnection existingConnection,
            StationModuleConnection newConnection)
        {
            Quaternion existingConnectionRotation = existingConnection.transform.rotation;
            Quaternion inverseNewConnectionRotation = Quaternion.Inverse(
                newConnection.transform.rotation);
            float dot = Quaternion.Dot(existingConnectionRotation, inverseNewConnectionRotation);
            float clampedDot = dot > 1f ? 1f : (dot < -1f ? -1f : dot);
            const float angleToDegrees = 180f / Mathf.PI;
            return Mathf.Round(Mathf.Acos(clampedDot) * 2f * angleToDegrees) % 360f;
        }

        /// <summary>
        /// Returns false as soon as any collider on the module's root GameObject overlaps a
        /// collider of another module on the same layer, or when an unsupported collider type is
        /// found. A module with no root colliders always fits. Colliders on children are not
        /// tested.
        /// </summary>
        internal static bool CheckIfModuleFits(StationModulePresentation newModule)
        {
            Transform newModuleTransform = newModule.transform;

            foreach (Collider newModuleCollider in newModule.GetComponents<Collider>())
            {
                Collider[] colliders;
                switch (newModuleCollider)
                {
                    // Each shape is rebuilt in world space from the module's position and
                    // rotation: the box centre is rotated into place and half its size is passed
                    // as extents.
                    case BoxCollider box:
                        Quaternion rotation = newModuleTransform.rotation;
                        colliders = Physics.OverlapBox(
                            newModuleTransform.position + rotation * box.center,
                            box.size / 2f,
                            rotation,
                            1 << newModule.gameObject.layer);
                        break;
                    case SphereCollider sphere:
                        colliders = Physics.OverlapSphere(
                            newModuleTransform.position + newModuleTransform.rotation * sphere.center,
                            sphere.radius,
                            1 << newModule.gameObject.layer);
                        break;
                    case CapsuleCollider capsule:
                        // Capsule end-sphere centres lie height/2 − radius from the centre along
                        // the capsule axis, so height 4 and radius 1 put them 1 unit either side.
                        float distanceOffset = capsule.height / 2f - capsule.radius;
                        Quaternion capsuleRotation = newModuleTransform.rotation;
                        var center = newModuleTransform.position + capsuleRotation * capsule.center;
                        // Direction values 0, 1 and 2 select the local X, Y and Z axis.
                        Vector3 direction = capsule.direction switch
                        {
                            0 => Vector3.right,
                            1 => Vector3.up,
                            _ => Vector3.forward,
                        };
                        colliders = Physics.OverlapCapsule(
                            center + capsuleRotation * (distanceOffset * direction),
                            center + capsuleRotation * (-distanceOffset * direction),
                            capsule.radius,
                            1 << newModule.gameObject.layer);
                        break;
                    // Mesh colliders use their world bounds as a coarse box query, then keep only
                    // the colliders that ComputePenetration reports as actually overlapping.
                    case MeshCollider meshCollider:
                        Quaternion objectRotation = newModuleTransform.rotation;
                        Bounds bounds = meshCollider.bounds;
                        colliders = Physics.OverlapBox(
                            bounds.center,
                            bounds.extents,
                            objectRotation,
                            1 << newModule.gameObject.layer
                        );
                        colliders = colliders.Where(otherCollider =>
                        {
                            Transform colliderTransform = otherCollider.transform;
                            return Physics.ComputePenetration(
                                colliderA: meshCollider,
                                newModuleTransform.position, objectRotation,
                                colliderB: otherCollider,
                                colliderTransform.position, colliderTransform.rotation,
                                out Vector3 _, out float _);
                        }).ToArray();
                        break;
                    default:
                        Debug.LogError("Unknown collider type on pending module!");
                        return false;
                }

                foreach (Collider spacePartitionCollider in colliders)
                {
                    // Hits on the module's own colliders are ignored; a hit on any other module
                    // means the space is taken.
                    if (spacePartitionCollider.TryGetComponent(out StationModulePresentation module)
                        && module.gameObject
                        && newModule != module)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Produces one entry per connection of the module, in connection order. Each entry holds
        /// the partner's module entity and the index of the partner connection that points back. An
        /// unlinked connection, or one whose partner is not found pointing back, gives
        /// (Entity.Null, -1). A partner that is the second connection of its module gives index 1.
        /// </summary>
        internal static Tuple<Entity, int>[] GetNeighborsAndIndices(StationModulePresentation module)
        {
            return module.Connections
                .Select(connection =>
                {
                    if (connection.OtherConnection != null)
                    {
                        var neighbor = connection.OtherConnection.Module;
                        var neighborIndex = 0;
                        foreach (var neighborConnection in neighbor.Connections)
                        {
                            if (neighborConnection.OtherConnection == connection)
                            {
                                return new Tuple<Entity, int>(neighbor.Entity, neighborIndex);
                            }

                            neighborIndex++;
                        }
                    }

                    return new Tuple<Entity, int>(Entity.Null, -1);
                })
                .ToArray();
        }
    }
}
