// What the screen shows, as text: the active canvases with their widgets, then the station's modules (with their look when it is not their own material) and the camera.
using System.Globalization;
using System.Linq;
using System.Text;
using Dorredor.Components.UI;
using Dorredor.DOTS.Presentation.Components.Rendering;
using Dorredor.SimSpaceStation.Presentation;
using TMPro;
using Unity.Entities;
using Unity.VectorGraphics;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace SimSpaceStation.Player
{
    public static class Screen
    {
        public static string Text()
        {
            var text = new StringBuilder();
            foreach (var canvas in Engine.AllObjects().Select(o => o.GetComponent<Canvas>()).Where(Shown))
            {
                if (canvas.transform.parent == null || canvas.transform.parent.GetComponentInParent<Canvas>() == null)
                {
                    text.AppendLine($"== {canvas.name}{StatusIcon(canvas)}");
                    Widgets(canvas.transform, 1, text);
                }
            }
            var modules = Object.FindObjectsByType<StationModulePresentation>()
                .Where(m => m.Entity != Entity.Null || m.gameObject.hideFlags == HideFlags.None).OrderBy(m => m.Entity.Index).ToList();
            if (modules.Count > 0)
            {
                text.AppendLine($"== Modules ({modules.Count})");
                modules.ForEach(m => text.AppendLine("  " + Module(m)));
            }
            if (Camera.main is { } camera)
            {
                var (p, f) = (camera.transform.position, camera.transform.forward);
                text.AppendLine(FormattableString($"== Camera at ({p.x:0.##}, {p.y:0.##}, {p.z:0.##}) facing ({f.x:0.##}, {f.y:0.##}, {f.z:0.##})"));
            }
            return text.ToString();
        }

        /// <summary>A module status icon's state where it shows: its progress wedge image's fill, its warning icon's colour.</summary>
        private static string StatusIcon(Canvas canvas)
        {
            var fill = canvas.gameObject.GetComponentInChildren<WedgeProgressBar>()?.gameObject.GetComponentInChildren<Image>();
            var warning = canvas.GetComponentsInChildren<SVGImage>().FirstOrDefault(i => i.name == "Warning Icon");
            var colour = warning == null ? "" : " colour " + (new[] { ("green", Color.green), ("cyan", Color.cyan), ("yellow", Color.yellow), ("red", Color.red), ("magenta", Color.magenta) }
                .FirstOrDefault(c => c.Item2.Equals(warning.color)).Item1 ?? warning.color.ToString());
            return (fill != null ? FormattableString($" progress {fill.fillAmount:0.##}") : "") + colour;
        }

        private static bool Shown(Canvas canvas) => canvas != null && canvas.enabled && canvas.gameObject.activeInHierarchy;

        private static void Widgets(Transform parent, int depth, StringBuilder text)
        {
            foreach (Transform child in parent)
            {
                var go = child.gameObject;
                if (!go.activeSelf || go.GetComponent<Canvas>() is { } canvas && !canvas.enabled)
                {
                    continue;
                }
                var line = Widget(go);
                if (line != null)
                {
                    text.Append(' ', depth * 2).AppendLine(line);
                }
                Widgets(child, line != null || go.GetComponent<Canvas>() != null ? depth + 1 : depth, text);
            }
        }

        private static string Widget(GameObject go)
        {
            var off = go.GetComponent<Selectable>() is { } selectable && !selectable.interactable ? " (not interactable)" : "";
            if (go.GetComponent<Canvas>() != null)
            {
                return $"[{go.name}]";
            }
            if (go.GetComponent<Button>() != null)
            {
                return $"button {go.name}{off}";
            }
            if (go.GetComponent<Toggle>() is { } toggle)
            {
                return $"toggle {go.name} [{(toggle.isOn ? "x" : " ")}]{off}";
            }
            if (go.GetComponent<Slider>() is { } slider)
            {
                return $"slider {go.name} = {slider.value.ToString(CultureInfo.InvariantCulture)}{off}";
            }
            if (go.GetComponent<TMP_InputField>() is { } input)
            {
                return $"field {go.name} = \"{input.text}\"{off}";
            }
            var label = go.GetComponent<TMP_Text>();
            return label != null && !string.IsNullOrEmpty(label.text) ? $"{go.name}: {label.text.Replace("\n", " / ")}" : null;
        }

        private static string Module(StationModulePresentation m)
        {
            var p = m.transform.position;
            var line = new StringBuilder(FormattableString($"{m.name} [{m.Status}] at ({R(p.x)}, {R(p.y)}, {R(p.z)})"));
            var gizmos = m.Connections.Where(c => c.gameObject.activeInHierarchy).Select(c => c.name).ToList();
            line.Append(gizmos.Count > 0 ? " gizmos " + string.Join(",", gizmos) : "");
            if (m.Entity != Entity.Null)
            {
                line.Append(m.Enabled ? "" : " disabled").Append(m.Sealed ? " sealed" : "").Append(FormattableString($" heat {m.ContainedHeat:0.###}/{m.HeatCapacity:0.#}"));
                var air = m.ContainedAtmosphere;
                if (air.TotalAbs > 0f)
                {
                    line.Append(FormattableString($" air O2 {air.O2:0.##} N2 {air.N2:0.##} CO2 {air.CO2:0.##} H2O {air.WaterVapor:0.##}"));
                }
                foreach (var r in m.ResourceReceptacles)
                {
                    line.Append(FormattableString($" {r.Resource} {r.Amount:0.###}/{r.Capacity:0.#}"));
                }
            }
            var look = m.Exterior != null ? m.Exterior.GetComponentInChildren<MeshRenderer>() : null;
            if (look != null && (look.sharedMaterials.Length != 1 || look.GetComponent<DefaultMaterialTracker>()?.Material != look.sharedMaterial))
            {
                line.Append(" look ").Append(string.Join(" + ", look.sharedMaterials.Select(x => x.name)));
            }
            return line.ToString();
        }

        private static double R(float v) => System.Math.Round(v, 2) + 0d;

        private static string FormattableString(System.FormattableString s) => s.ToString(CultureInfo.InvariantCulture);
    }
}
