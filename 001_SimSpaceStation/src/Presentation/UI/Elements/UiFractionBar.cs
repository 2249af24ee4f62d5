/*
 * Splits this object's rectangle horizontally into colored bars whose widths are proportional to
 * each SegmentInfo.Value, with an optional text label on each bar. Edits made through
 * SegmentInfos, AddSegment, InsertSegment, RemoveSegmentAt or the inspector only set a dirty flag.
 * Start or the next LateUpdate then runs OnChanged, which creates, updates or destroys runtime
 * objects to match the list. The generated objects are flagged not to be saved, so they are
 * rebuilt from the serialized segment list.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorredor.SimSpaceStation.Presentation.UI.Elements
{
    public class UiFractionBar : MonoBehaviour
    {
        private class Segment
        {
            public Image Bar;
            public TMP_Text Label;
        }

        [SerializeField]
        private TMP_Text _textPrefab;
        [InspectorName("Segments")]
        [SerializeField]
        private List<SegmentInfo> _segmentInfos;

        /// <summary>
        /// Runtime bars and labels, kept in the same order as _segmentInfos and reused by index.
        /// </summary>
        private readonly List<Segment> _segments;

        private bool _dirty;

        public List<SegmentInfo> SegmentInfos
        {
            // Returns a copy, so changes to the returned list have no effect until it is assigned
            // back.
            get => new List<SegmentInfo>(_segmentInfos);
            set
            {
                // The existing list is cleared before the new elements are copied in; assigning
                // null throws from AddRange after the clear.
                _segmentInfos.Clear();
                _segmentInfos.AddRange(value);
                _dirty = true;
            }
        }

        public UiFractionBar()
        {
            // The defaults are a white labelled half and a transparent unlabelled half, which
            // shows a bar filled halfway.
            _segmentInfos = new List<SegmentInfo>
            {
                new SegmentInfo{ BarColor = Color.white, LabelColor = Color.black, LabelText = "Label", Value = 0.5f },
                new SegmentInfo{ BarColor = Color.clear, LabelColor = Color.clear, LabelText = "", Value = 0.5f },
            };

            _segments = new List<Segment>();
            _dirty = true;
        }

        private void Start()
        {
            OnChanged();
        }

        private void LateUpdate()
        {
            if (_dirty)
            {
                OnChanged();
            }
        }

        private void OnValidate()
        {
            _dirty = true;
        }

        private void OnChanged()
        {
            _dirty = false;

            // Negative values count as zero. Example: values 3, -1 and 1 total 4, so the bars span
            // 0 to 0.75, 0.75 to 0.75 and 0.75 to 1.
            float totalValue = _segmentInfos.Sum(segmentInfo => Mathf.Max(0.0f, segmentInfo.Value));
            float consumed = 0.0f;

            for (int i = 0; i < _segmentInfos.Count; ++i)
            {
                Segment segment;
                // New bars are created only for indexes past the current count; the list grows one
                // step per iteration, so _segments[i] exists below.
                if (i >= _segments.Count)
                {
                    segment = new Segment();
                    _segments.Add(segment);

                    GameObject barObj = new GameObject($"Bar-{i}");
                    barObj.hideFlags = HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontSaveInBuild;
                    barObj.transform.SetParent(transform);
                    barObj.transform.localScale = Vector3.one;

                    segment.Bar = barObj.AddComponent<Image>();
                }

                SegmentInfo segmentInfo = _segmentInfos[i];
                // Clamps only the local copy; the stored SegmentInfo keeps its negative value.
                segmentInfo.Value = segmentInfo.Value < 0.0f ? 0.0f : segmentInfo.Value;
                segment = _segments[i];

                segment.Bar.color = segmentInfo.BarColor;
                RectTransform barRTrans = (RectTransform)segment.Bar.transform;
                barRTrans.localPosition = Vector3.zero;
                barRTrans.localRotation = Quaternion.identity;
                // With a total of zero, every bar collapses to zero width at the left edge.
                barRTrans.anchorMin = new Vector2(totalValue > 0.0f ? consumed / totalValue : 0.0f, 0.0f);
                barRTrans.anchorMax = new Vector2(totalValue > 0.0f ? (consumed + segmentInfo.Value) / totalValue : 0.0f, 1.0f);
                barRTrans.offsetMin = Vector2.zero;
                barRTrans.offsetMax = Vector2.zero;

                // A label is created only when a prefab is set and the bar has none yet; it
                // inherits the bar's hide flags, so it isn't saved either.
                if (!segment.Label && _textPrefab)
                {
                    segment.Label = Instantiate(_textPrefab, segment.Bar.transform);
                    segment.Label.name = "Label";
                    segment.Label.gameObject.hideFlags = segment.Bar.hideFlags;
                    RectTransform labelRTrans = (RectTransform)segment.Label.transform;
                    labelRTrans.localScale = Vector3.one;
                    labelRTrans.localPosition = Vector3.zero;
                    labelRTrans.localRotation = Quaternion.identity;
                    labelRTrans.anchorMin = new Vector2(0.05f, 0.05f);
                    labelRTrans.anchorMax = new Vector2(0.95f, 0.95f);
                    labelRTrans.offsetMin = Vector2.zero;
                    labelRTrans.offsetMax = Vector2.zero;
                }

                if (segment.Label)
                {
                    if (_textPrefab)
                    {
                        segment.Label.color = segmentInfo.LabelColor;
                        segment.Label.text = segmentInfo.LabelText;
                    }
                    else
                    {
                        // When the prefab has been removed, existing labels are destroyed rather
                        // than left with stale text.
                        Destroy(segment.Label.gameObject);
                        segment.Label = null;
                    }
                }

                consumed += segmentInfo.Value;
            }

            // Bars beyond the new count are destroyed first and then dropped from the list, so the
            // indexes keep matching _segmentInfos.
            for (int i = _segmentInfos.Count; i < _segments.Count; ++i)
            {
                Segment segment = _segments[i];
                Destroy(segment.Bar.gameObject);
                if (segment.Label)
                {
                    Destroy(segment.Label.gameObject);
                }
            }

            if (_segments.Count > _segmentInfos.Count)
            {
                _segments.RemoveRange(_segmentInfos.Count, _segments.Count - _segmentInfos.Count);
            }
        }

        public void AddSegment(SegmentInfo segmentInfo)
        {
            _segmentInfos.Add(segmentInfo);
            _dirty = true;
        }

        public void InsertSegment(int index, SegmentInfo segmentInfo)
        {
            _segmentInfos.Insert(index, segmentInfo);
            _dirty = true;
        }

        public void RemoveSegmentAt(int index)
        {
            _segmentInfos.RemoveAt(index);
            _dirty = true;
        }

        [System.Serializable]
        public struct SegmentInfo
        {
            public Color32 BarColor;
            public Color32 LabelColor;
            public string LabelText;

            public float Value;
        }
    }
}
