/*
 * Makes a connection point on a station module respond to the mouse. Hovering swaps the renderer's
 * shared material to the highlight material and back, and a click reports this connection to its
 * owning module. Its end caps can be shown or hidden together. Module and OtherConnection are
 * runtime links that are not serialized, and Module must be assigned before the first click.
 */
using System;
using Dorredor.Components;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation {
    using Serialization = UnityEngine.Serialization;
    [RequireComponent(typeof(MeshRenderer))]
    public class StationModuleConnection : MouseOverBehaviour {

        [Serialization.FormerlySerializedAs("Material")] [SerializeField] private Material _material;
        [Serialization.FormerlySerializedAs("OverMaterial")] [SerializeField] private Material _overMaterial;

        [Serialization.FormerlySerializedAs("MeshRenderer")] [SerializeField] private MeshRenderer _meshRenderer;

        [NonSerialized] public StationModulePresentation Module;
        [NonSerialized] public StationModuleConnection OtherConnection;

        [Serialization.FormerlySerializedAs("EndCaps")] [SerializeField] private GameObject[] _endCaps;

        /// <summary>
        /// In the editor this draws a sphere, cyan when paired and magenta when not, plus short
        /// lines along the forward, right and up axes. It also refetches the renderer and, outside
        /// play mode, restores the base material.
        /// </summary>
        private void OnDrawGizmosSelected() {
            Gizmos.color = OtherConnection ? Color.cyan : Color.magenta;
            Gizmos.DrawSphere(transform.position, 0.1f);

            Gizmos.color = Color.blue;
            var thisTransform = transform;
            var position = thisTransform.position;
            Gizmos.DrawLine(position, position + 0.5f * thisTransform.forward);

            Gizmos.color = Color.red;
            Gizmos.DrawLine(position, position + 0.5f * thisTransform.right);

            Gizmos.color = Color.green;
            Gizmos.DrawLine(position, position + 0.5f * thisTransform.up);

            _meshRenderer = GetComponent<MeshRenderer>();
            if (!Application.isPlaying) {
                _meshRenderer.sharedMaterial = _material;
            }
        }

        protected override void OnMouseDownWithoutUi() {
            Module.OnConnectionClicked(this);
        }

        protected override void OnMouseEnterWithoutUi() {
            // sharedMaterial swaps the material reference without creating a per-renderer copy.
            _meshRenderer.sharedMaterial = _overMaterial;
        }

        protected override void OnMouseExitWithoutUi() {
            _meshRenderer.sharedMaterial = _material;
        }

        public void SetEndCapsActive(bool newEnabled) {
            if (_endCaps == null) {
                return;
            }

            foreach (var go in _endCaps) {
                go.SetActive(newEnabled);
            }
        }

    }

}
