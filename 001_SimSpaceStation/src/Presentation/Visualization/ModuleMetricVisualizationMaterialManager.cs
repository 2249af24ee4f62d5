/*
 * A ScriptableObject asset that builds tinted copies of a base material for one module metric
 * visualization, and registers itself by that visualization in a static lookup when enabled.
 * GenerateMaterials clones the base into a no-data copy, an error copy and a row of copies
 * coloured along two hue gradients. GetMaterial then maps a value within a range onto that row.
 * Render modes fetch their manager in their field initialisers, so the matching asset must have
 * been enabled before a render mode is constructed.
 */
using System;
using System.Collections.Generic;
using Dorredor.SimSpaceStation.Common;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation.Visualization
{
	[CreateAssetMenu(fileName = "X Metric Materials", menuName = "Module Metric Visualization Material Manager")]
	public class ModuleMetricVisualizationMaterialManager : PreLoadableSerializedScriptableObject
	{
		/// <summary>
		/// One manager per visualization: a later-enabled asset with the same key replaces the
		/// earlier one.
		/// </summary>
		private static readonly Dictionary<ModuleMetricVisualizations, ModuleMetricVisualizationMaterialManager> MaterialManagers = new();

		/// <summary>
		/// Property IDs are looked up once and reused for every SetColor call below.
		/// </summary>
		private static readonly int ColorPropertyId = Shader.PropertyToID("_BaseColor");
		private static readonly int EmissionPropertyId = Shader.PropertyToID("_EmissionColor");

		[SerializeField] private ModuleMetricVisualizations _visualization;
		[SerializeField] private Material _baseMaterial;
		/// <summary>
		/// This is the length of the gradient row; the default of 4 samples fractions 0, 1/3, 2/3
		/// and 1. A count of 0 leaves the row empty, and GetMaterial then throws.
		/// </summary>
		[SerializeField] private byte _materialCount = 4;

		/// <summary>
		/// By default the hue runs from 0 at fraction 0 to 1/3 at fraction 1, moving in the plus
		/// direction.
		/// </summary>
		[SerializeField]
		private HueGradient _gradientColor = new()
		{
			Saturation = 1,
			Value = 1,
			HueKeys = new[]
			{
				new HueGradientKey { Hue = 0, Fraction = 0, Direction = HueGradientKey.HueDirection.Plus },
				new HueGradientKey { Hue = 1.0f / 3, Fraction = 1, Direction = HueGradientKey.HueDirection.Plus }
			}
		};

		[SerializeField]
		private HueGradient _gradientEmission = new()
		{
			Saturation = 1,
			Value = 1,
			HueKeys = new[]
			{
				new HueGradientKey { Hue = 0, Fraction = 0, Direction = HueGradientKey.HueDirection.Plus },
				new HueGradientKey { Hue = 1.0f / 3, Fraction = 1, Direction = HueGradientKey.HueDirection.Plus }
			}
		};

		[ColorUsage(false, false), SerializeField]
		private Color _noDataColor = new(0.502f, 0.502f, 0.502f, 0);

		[ColorUsage(false, true), SerializeField]
		private Color _noDataEmission = new(0.871f, 0.871f, 0.871f, 0);

		[ColorUsage(false, false), SerializeField]
		private Color _errorColor = new(1, 0, 1, 0);

		[ColorUsage(false, true), SerializeField]
		private Color _errorEmission = new(1, 0, 1, 0);

		[Header("Output")]
		private Material _noDataMaterial;
		private Material _errorMaterial;

		private Material[] _materials = Array.Empty<Material>();

		private bool VisualizationInvalid => _visualization == ModuleMetricVisualizations.Unknown;

		public Material NoDataMaterial => _noDataMaterial;

		public Material ErrorMaterial => _errorMaterial;

		/// <summary>
		/// Both Awake and OnEnable rebuild the set, and each rebuild destroys the copies from the
		/// one before.
		/// </summary>
		protected virtual void Awake()
		{
			GenerateMaterials();
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			GenerateMaterials();

			if (_visualization != ModuleMetricVisualizations.Unknown)
			{
				// Because registration happens here, GetMaterialManager finds only managers that
				// have been enabled.
				MaterialManagers[_visualization] = this;
			}
			else
			{
				Debug.LogErrorFormat("Cannot register metric visualization material manager '{0}' because visualization is unknown.", name);
			}
		}

		private void GenerateMaterials()
		{
			// The old copies are destroyed first, so repeated rebuilds, including the one in
			// ReverseColors, replace the copies instead of adding to them.
			Destroy(_noDataMaterial);
			Destroy(_errorMaterial);
			Array.ForEach(_materials, Destroy);

			// Without a base material the row is emptied, so later GetMaterial calls throw.
			if (_baseMaterial == null)
			{
				_noDataMaterial = null;
				_materials = Array.Empty<Material>();
				return;
			}

			_noDataMaterial = Instantiate(_baseMaterial);
			_noDataMaterial.name = name + " - no data";
			_noDataMaterial.SetColor(ColorPropertyId, _noDataColor);
			_noDataMaterial.SetColor(EmissionPropertyId, _noDataEmission);

			_errorMaterial = Instantiate(_baseMaterial);
			_errorMaterial.name = name + " - error";
			_errorMaterial.SetColor(ColorPropertyId, _errorColor);
			_errorMaterial.SetColor(EmissionPropertyId, _errorEmission);
			
			_materials = new Material[_materialCount];
			for (var i = 0; i < _materials.Length; i++)
			{
				// imperative to use a float here instead of _materialCount, or hue calculations get screwed up.
				float fraction = (float)i / (_materials.Length - 1);
				// For example, i = 2 of 4 gives fraction 2/3, so both colours are sampled two
				// thirds of the way along their gradients.
				var color = _gradientColor.Evaluate(fraction);
				var emission = _gradientEmission.Evaluate(fraction);

				var material = _materials[i] = Instantiate(_baseMaterial);
				// Names follow the pattern "asset - 3 of 4", numbering from 1.
				material.name = string.Format("{0} - {1} of {2}", name, (i + 1), _materials.Length);
				
				material.SetColor(ColorPropertyId, color);
				material.SetColor(EmissionPropertyId, emission);
			}
		}

		public Material GetMaterial(float value, float min, float max)
		{
			// An empty row comes from a missing base material or a zero count, and it is reported
			// as an exception rather than returning null.
			if (_materials == null || _materials.Length == 0)
			{
				throw new Exception($"Module metric visualization material manager not set up correctly: {name}");
			}

			// The value is normalised to 0..1, scaled by the last index and truncated. For value
			// 0.6 in 0..1 with four materials, 0.6 * 3 = 1.8 gives index 1. Out-of-range values
			// are clamped to the first or last material.
			float range = max - min;
			float normalized = (value - min) / range;
			int index = Math.Min(_materials.Length - 1, Math.Max(0, (int)(normalized * (_materials.Length - 1))));
			return _materials[index];
		}

		/// <summary>
		/// Mirrors every key fraction f to 1 - f in both gradients and rebuilds, so the row runs in
		/// the opposite order.
		/// </summary>
		private void ReverseColors()
		{
			for (int i = 0; i < _gradientColor.HueKeys.Length; i++)
			{
				float fraction = _gradientColor.HueKeys[i].Fraction;
				_gradientColor.HueKeys[i].Fraction = -1 * fraction + 1;
			}

			for (int i = 0; i < _gradientEmission.HueKeys.Length; i++)
			{
				float fraction = _gradientEmission.HueKeys[i].Fraction;
				_gradientEmission.HueKeys[i].Fraction = -1 * fraction + 1;
			}

			GenerateMaterials();
		}

		public static ModuleMetricVisualizationMaterialManager GetMaterialManager(ModuleMetricVisualizations viz)
		{
			// The dictionary indexer throws KeyNotFoundException if no manager for viz has been
			// enabled.
			return MaterialManagers[viz];
		}
	}
}
