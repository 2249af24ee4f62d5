/*
 * Shows a build-menu entry for one station module, with a live, spinning 3D preview of the
 * module's exterior and a tooltip describing its price, build time and resource flows. Update runs
 * in the editor as well as in play mode, and it rebuilds the preview whenever the assigned
 * producer changes. It rescales the preview whenever the button's rect changes. Clicks pass the
 * assigned producer to a single callback that the owning menu sets through OnClickEvent. Pointer
 * enter and exit open and close the shared ToolTip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dorredor.EngineExtensions;
using Dorredor.SimSpaceStation.Common;
using Dorredor.SimSpaceStation.Presentation.UI.Elements;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Dorredor.SimSpaceStation.Presentation.UI
{
    /// <summary>
    /// A GUI element that contains capture data for a station module to be created.
    /// </summary>
    [ExecuteAlways]
    public class BuildModuleButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// The producer to preview and report; it may be swapped at runtime, and the next Update
        /// rebuilds the preview to match.
        /// </summary>
        public StationModuleArchetypeProducer ArchetypeProducer;
        [SerializeField] private Vector3 _offset = new Vector3(0f, 0f, -150f);
        [SerializeField] private float _spinSpeed = -15f;
        [SerializeField] private float _tilt = 225f;

        /// <summary>
        /// The producer the current preview was built from; Update compares it with
        /// ArchetypeProducer to detect a change.
        /// </summary>
        private StationModuleArchetypeProducer _oldModule;
        private Transform _previewRoot;
        private RectTransform _rectTransform;
        /// <summary>
        /// The rect from the last scale update, so the preview is only rescaled when the button's
        /// size actually changes.
        /// </summary>
        private Rect _previousRect;
        private Action<StationModuleArchetypeProducer> _onClick;

        public Action<StationModuleArchetypeProducer> OnClickEvent
        {
            set => _onClick = value;
        }

        /// <summary>
        /// Fetches the RectTransform lazily because this also runs in edit mode, where Awake-time
        /// setup is not relied on.
        /// </summary>
        void Update()
        {
            if (!_rectTransform)
            {
                _rectTransform = transform as RectTransform;
            }

            if (ArchetypeProducer != _oldModule)
            {
                _oldModule = ArchetypeProducer;
                if (_previewRoot)
                {
                    // DestroyImmediate is used because Destroy cannot be used outside play mode,
                    // and this component also runs in the editor.
                    DestroyImmediate(_previewRoot.gameObject);
                }

                if (ArchetypeProducer)
                {
                    _previewRoot =
                        Instantiate(ArchetypeProducer.ModulePrefab.Exterior, transform).transform;
                    // DontSave keeps the generated preview out of saved scenes, since every Update
                    // regenerates it from the producer anyway.
                    _previewRoot.gameObject.hideFlags = HideFlags.DontSave;
                    _previewRoot.localPosition = _offset;
                    _previewRoot.localRotation = Quaternion.identity;
                    // Scale follows the button height, for example a factor of 0.5 on a
                    // 120-unit-tall rect gives a uniform scale of 60.
                    _previewRoot.localScale = Vector3.one *
                                              (ArchetypeProducer.PreviewScaleFactor * _rectTransform.rect.height);

                    // Every descendant gets the button's layer, so cameras and culling masks treat
                    // the preview like the rest of this UI.
                    _previewRoot.GetComponentsInChildren<Transform>().ForEach(t => t.gameObject.layer =
                        gameObject.layer);
                }
            }

            if (_previewRoot)
            {
                Rect rect = _rectTransform.rect;
                if (_previousRect!=rect)
                {
                    _previewRoot.localScale = Vector3.one *
                                              (ArchetypeProducer.PreviewScaleFactor * _rectTransform.rect.height);
                    _previousRect = rect;
                }

                // Unscaled time keeps the preview spinning while game time is paused. At 30 s, -15
                // × 30 % 360 gives -90° about Z, with the fixed tilt about X.
                _previewRoot.localRotation = Quaternion.Euler(_tilt, 0f, _spinSpeed * Time.unscaledTime % 360f);
            }
        }

        public void OnClick()
        {
            // Does nothing if no callback has been assigned.
            _onClick?.Invoke(ArchetypeProducer);
        }

        /// <summary>
        /// A single builder is shared by all buttons; it is cleared after each tooltip is shown so
        /// the next hover starts empty.
        /// </summary>
        private static readonly StringBuilder TooltipBuilder = new StringBuilder();

        /// <inheritdoc />
        public void OnPointerEnter(PointerEventData eventData)
        {
            TooltipBuilder.Append($"<b>{ArchetypeProducer.DisplayName}</b>");
            TooltipBuilder.Append($"\nPrice: ¤{ArchetypeProducer.Price}");
            TooltipBuilder.Append($"\nBuild Time: {ArchetypeProducer.ConstructionDuration:F1}s");
            if (ArchetypeProducer.Recipe!=null)
            {
                // Materialised once so the input and output filters below do not enumerate the
                // recipe's rates twice.
                var allAdvertisedRates = ArchetypeProducer.Recipe.GetAdvertisedRates().ToList();
                var allPorts = ArchetypeProducer.Recipe.Ports;
                var inputs = allAdvertisedRates.Where(r => r.Direction == Simulation.Data.Resources.ResourceDirection.In)
                    .ToList();
                if (inputs.Count > 0)
                {
                    TooltipBuilder.Append("\nInputs:");
                    foreach (var input in inputs)
                    {
                        TooltipBuilder.Append($"\n    {input.Resource}: {input.RatePerSecond:F1}/s");
                    }
                }
                
                // Ports not marked Out count as input buffers, so a port whose direction is
                // neither In nor Out is listed under both buffer headings.
                var inputBuffers = allPorts.Where(p => p.Direction != Simulation.Data.Resources.ResourceDirection.Out)
                    .ToList();
                if (inputBuffers.Count > 0)
                {
                    TooltipBuilder.Append("\nInput Buffers:");
                    foreach (var inputBuffer in inputBuffers)
                    {
                        TooltipBuilder.Append($"\n    {inputBuffer.Resource}: {inputBuffer.Capacity:F1}");
                    }
                }
                
                var outputs = allAdvertisedRates.Where(r => r.Direction == Simulation.Data.Resources.ResourceDirection.Out)
                    .ToList();
                if (outputs.Count > 0)
                {
                    TooltipBuilder.Append("\nOutputs:");
                    foreach (var output in outputs)
                    {
                        TooltipBuilder.Append($"\n    {output.Resource}: {output.RatePerSecond:F1}/s");
                        // Energy outputs get an extra indented note under their rate line.
                        if (output.Resource == Resource.Energy)
                        {
                            TooltipBuilder.Append("\n        Unused energy becomes heat.");
                        }
                    }
                }
                
                var outputBuffers = allPorts.Where(p => p.Direction != Simulation.Data.Resources.ResourceDirection.In)
                    .ToList();
                if (outputBuffers.Count > 0)
                {
                    TooltipBuilder.Append("\nOutput Buffers:");
                    foreach (var outputBuffer in outputBuffers)
                    {
                        TooltipBuilder.Append($"\n    {outputBuffer.Resource}: {outputBuffer.Capacity:F1}");
                    }
                }
            }

            // The text is passed to the tooltip before the builder is cleared.
            ToolTip.Begin(TooltipBuilder.ToString());
            TooltipBuilder.Clear();
        }

        /// <inheritdoc />
        public void OnPointerExit(PointerEventData eventData)
        {
            // fullyExited is false when the pointer only moves onto a child of this button, so the
            // tooltip stays open until the pointer leaves the whole element.
            if (!eventData.fullyExited)
            {
                return;
            }

            ToolTip.End();
        }
    }
}
