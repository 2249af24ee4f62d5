/*
 * Adds a bloom effect to the camera colour in a single render-graph pass. Each frame,
 * RecordRenderGraph turns StationBloomSettings into shader vectors and sizes a pyramid of down and
 * up textures from the camera size and Diffusion. It then hands all of this to ExecutePass through
 * PassData. ExecutePass thresholds into the first level, halves through the rest, walks back up
 * combining each level with its down texture, and finally composites the result onto the source.
 * The main material holds the prefilter, downsample and composite state, and one extra material
 * per pyramid level holds that level's combine texture.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

namespace Dorredor.SimSpaceStation.Presentation.Rendering
{
    // Mirrors URP's bloom, minus lens dirt and Screen-blend support: prefilter -> downsample pyramid
    // -> additive upsample -> composite.
    [Serializable]
    public sealed class StationBloomSettings
    {
        [Min(0f)] public float Intensity;
        [Min(0f)] public float Threshold = 1f;
        [Range(0f, 1f)] public float SoftKnee = 0.5f;
        [Range(1f, 10f)] public float Diffusion = 7f;
        [Range(-1f, 1f)] public float AnamorphicRatio;
        [Min(0f)] public float Clamp = 65472f;

        [ColorUsage(false, true)]
        public Color Color = Color.white;

        /// <summary>
        /// Zero intensity switches the whole pass off, because RecordRenderGraph checks this before
        /// doing any setup.
        /// </summary>
        public bool IsActive => Intensity > 0f;
    }

    public sealed class StationBloomPass : ScriptableRenderPass, System.IDisposable
    {
        /// <summary>
        /// Upper bound on pyramid levels and on the number of upsample materials created; the
        /// iteration count is clamped to it.
        /// </summary>
        const int MaxPyramid = 16;
        /// <summary>
        /// Shader pass indices, in the order ExecutePass runs them.
        /// </summary>
        const int PassPrefilter = 0;
        const int PassDownsample = 1;
        const int PassUpsample = 2;
        const int PassComposite = 3;

        static readonly int ThresholdId = Shader.PropertyToID("_BloomThreshold");
        static readonly int ParamsId = Shader.PropertyToID("_BloomParams");
        static readonly int ColorId = Shader.PropertyToID("_BloomColor");
        static readonly int CombineTexId = Shader.PropertyToID("_BloomCombineTex");

        readonly string _name;
        readonly StationBloomSettings _settings;
        readonly Material _material;
        readonly Material[] _upsampleMaterials;

        public StationBloomPass(string name, StationBloomSettings settings, Shader shader, RenderPassEvent evt)
        {
            _name = name;
            _settings = settings;
            renderPassEvent = evt;
            requiresIntermediateTexture = true;
            // Without a shader both material fields stay null, and RecordRenderGraph then adds no
            // pass.
            if (shader == null) return;
            _material = CoreUtils.CreateEngineMaterial(shader);
            // One material per upsample level: the per-level combine texture is set while the pass
            // executes, so every level owns its material instance instead of sharing one.
            _upsampleMaterials = new Material[MaxPyramid];
            for (int i = 0; i < MaxPyramid; i++)
                _upsampleMaterials[i] = CoreUtils.CreateEngineMaterial(shader);
        }

        public void Dispose()
        {
            CoreUtils.Destroy(_material);
            // The array exists only when a shader was given, hence the check.
            if (_upsampleMaterials != null)
                foreach (var m in _upsampleMaterials) CoreUtils.Destroy(m);
        }

        static void ExecutePass(PassData data, UnsafeGraphContext context)
        {
            CommandBuffer cmd = CommandBufferHelpers.GetNativeCommandBuffer(context.cmd);

            int iterations = data.Iterations;
            TextureHandle lastDown = data.Source;

            // Downsample - first level thresholds, later levels just downsample
            for (int i = 0; i < iterations; i++)
            {
                int pass = i == 0 ? PassPrefilter : PassDownsample;
                Blitter.BlitCameraTexture(cmd, lastDown, data.MipDown[i], RenderBufferLoadAction.DontCare, RenderBufferStoreAction.Store, data.Material, pass);
                lastDown = data.MipDown[i];
            }

            // The upward walk starts from the smallest level, which has no coarser level below it
            // to combine with.
            TextureHandle lastUp = data.MipDown[iterations - 1];

            // Upsample - additive, one material per level
            for (int i = iterations - 2; i >= 0; i--)
            {
                // Level i blends the coarser result lastUp with the matching down level MipDown[i]
                // into MipUp[i]; with 6 iterations this runs for i = 4 down to 0.
                Material upsample = data.UpsampleMaterials[i];
                upsample.SetTexture(CombineTexId, data.MipDown[i]);
                Blitter.BlitCameraTexture(cmd, lastUp, data.MipUp[i], RenderBufferLoadAction.DontCare, RenderBufferStoreAction.Store, upsample, PassUpsample);
                lastUp = data.MipUp[i];
            }

            // With one iteration the upsample loop never runs and MipUp[0] is never written, so
            // the single down level is the result.
            TextureHandle bloomResult =
                iterations == 1 ? data.MipDown[0] : data.MipUp[0];

            // Composite: source + glow
            Blitter.BlitCameraTexture(cmd, bloomResult, data.Source, RenderBufferLoadAction.Load, RenderBufferStoreAction.Store, data.Material, PassComposite);
        }

        public override void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData)
        {
            // Returning here adds no pass, so the camera colour is left unchanged for this frame.
            if (_material == null || !_settings.IsActive) return;

            UniversalResourceData resourceData = frameData.Get<UniversalResourceData>();
            TextureHandle source = resourceData.activeColorTexture;
            TextureDesc srcDesc = source.GetDescriptor(renderGraph);

            // ---------------------------------------------
            // Setup
            var ratio = Mathf.Clamp(_settings.AnamorphicRatio, -1, 1);
            // A negative ratio widens the pyramid and a positive one makes it taller: ratio -1
            // gives rw = 1, so the first level keeps full width while the height still halves.
            var rw = ratio < 0 ? -ratio : 0f;
            var rh = ratio > 0 ? ratio : 0f;

            // Size of the first pyramid level
            int tw = Mathf.FloorToInt(srcDesc.width / (2f - rw));
            int th = Mathf.FloorToInt(srcDesc.height / (2f - rh));
            // For a 1920x1080 camera with ratio 0 the first level is 960x540; the Max calls keep a
            // tiny camera from producing a zero-sized level.
            tw = Mathf.Max(tw, 1);
            th = Mathf.Max(th, 1);
            float maxSize = Mathf.Max(tw, th);

            // User controlled iterations
            var diffusion = Mathf.Min(_settings.Diffusion, 10);
            // Continuing 960x540 with Diffusion 7: log2(960) is about 9.907, so logish is about
            // 6.907, giving 6 iterations and a sampleScale of about 1.407; lower diffusion removes
            // levels, down to the floor of 1.
            var logish = Mathf.Log(maxSize, 2f) + diffusion - 10;
            int logishInt = Mathf.FloorToInt(logish);
            int iterations = Mathf.Clamp(logishInt, 1, MaxPyramid);
            float sampleScale = 0.5f + logish - logishInt;

            float threshold = Mathf.GammaToLinearSpace(_settings.Threshold);
            // The small constant keeps knee above zero so 0.25 / knee stays finite when SoftKnee
            // or Threshold is 0; with Threshold 1 and SoftKnee 0.5 the vector is about (1, 0.5, 1,
            // 0.5).
            float knee = threshold * _settings.SoftKnee + 1e-5f;
            var bloomThreshold = new Vector4(threshold, threshold - knee, knee * 2f, 0.25f / knee);

            float clampMax = Mathf.GammaToLinearSpace(_settings.Clamp);
            // Intensity maps exponentially: 10 gives 1 and 20 gives 3.
            float intensity = Mathf.Pow(2f, _settings.Intensity / 10f) - 1f;
            var bloomParams = new Vector4(clampMax, sampleScale, intensity, 0f);

            Color linearColor = _settings.Color.linear;
            _material.SetVector(ThresholdId, bloomThreshold);
            _material.SetVector(ParamsId, bloomParams);
            _material.SetColor(ColorId, linearColor);

            // Only the levels used this frame get the shared parameters; each level's combine
            // texture is bound later, during execution.
            for (int i = 0; i < iterations; i++)
                _upsampleMaterials[i].SetVector(ParamsId, bloomParams);

            // ---------------------------------------------
            // Pyramid mip textures
            TextureHandle[] downTextures = new TextureHandle[iterations];
            TextureHandle[] upTextures = new TextureHandle[iterations];
            int w = tw;
            int h = th;
            for (int i = 0; i < iterations; i++)
            {
                // Each level copies the camera format but drops depth and MSAA, and bilinear
                // clamped sampling lets the blits filter between sizes.
                TextureDesc desc = srcDesc;
                desc.width = w;
                desc.height = h;
                desc.depthBufferBits = DepthBits.None;
                desc.msaaSamples = MSAASamples.None;
                desc.clearBuffer = false;
                desc.filterMode = FilterMode.Bilinear;
                desc.wrapMode = TextureWrapMode.Clamp;
                desc.name = $"_StationBloomMipDown{i}";
                downTextures[i] = renderGraph.CreateTexture(desc);
                desc.name = $"_StationBloomMipUp{i}";
                upTextures[i] = renderGraph.CreateTexture(desc);
                // Sizes halve with integer division and never drop below 1, so 960x540 continues
                // as 480x270, 240x135 and 120x67.
                w = Mathf.Max(w / 2, 1);
                h = Mathf.Max(h / 2, 1);
            }

            // ---------------------------------------------
            // Render passes
            using (var builder = renderGraph.AddUnsafePass<PassData>($"Station Bloom - {_name}", out var passData))
            {
                passData.Source = source;
                passData.Material = _material;
                passData.UpsampleMaterials = _upsampleMaterials;
                passData.MipDown = downTextures;
                passData.MipUp = upTextures;
                passData.Iterations = iterations;

                // Declaring every texture lets the render graph keep them allocated and order this
                // unsafe pass against other passes that use the camera colour.
                builder.UseTexture(source, AccessFlags.ReadWrite);
                for (int i = 0; i < iterations; i++)
                {
                    builder.UseTexture(downTextures[i], AccessFlags.ReadWrite);
                    builder.UseTexture(upTextures[i], AccessFlags.ReadWrite);
                }

                builder.SetRenderFunc((PassData data, UnsafeGraphContext context) => ExecutePass(data, context));
            }
        }

        /// <summary>
        /// Per-frame data handed from recording to ExecutePass; the render function reads only
        /// these fields.
        /// </summary>
        class PassData
        {
            public TextureHandle Source;
            public Material Material;
            public Material[] UpsampleMaterials;
            public TextureHandle[] MipDown;
            public TextureHandle[] MipUp;
            public int Iterations;
        }
    }
}
