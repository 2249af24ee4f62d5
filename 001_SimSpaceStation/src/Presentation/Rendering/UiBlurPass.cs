/*
 * Blurs a copy of the camera colour for UI to sample, without changing the colour itself. Two
 * persistent RenderTextures wrapped in RTHandles are reallocated by EnsureTargets whenever the
 * scaled camera size changes, and both are imported into the render graph each frame.
 * RecordRenderGraph sets per-level material parameters and binds the target that will hold the
 * final image as a global texture. ExecutePass then downsamples into A and ping-pongs through the
 * remaining iterations. Materials and targets live until Dispose.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering.RenderGraphModule;
using System;

namespace Dorredor.SimSpaceStation.Presentation.Rendering
{
    // Captures the camera colour, runs it through a downsampled ping-pong blur, and publishes the
    // result as the global `_BlurTexture` for frosted UI panels to sample.
    //
    // Uses ImportTexture on persistently-held RTHandle-backed RenderTextures so the result can be
    // bound with SetGlobalTexture.
    public sealed class UiBlurPass : ScriptableRenderPass, IDisposable
    {
        /// <summary>
        /// Caps the iteration count and sets how many materials the constructor makes, so every
        /// allowed iteration has its own material.
        /// </summary>
        const int MaxIterations = 8;

        static readonly int BlurTexId   = Shader.PropertyToID("_BlurTexture");
        static readonly int OffsetId    = Shader.PropertyToID("_BlurOffset");
        static readonly int TexelSizeId = Shader.PropertyToID("_BlurTexelSize");

        readonly int _iterations;
        readonly float _scale;
        readonly Material[] _materials;

        RenderTexture _rtA;
        RenderTexture _rtB;
        RTHandle _handleA;
        RTHandle _handleB;

        public UiBlurPass(Shader shader, int iterations, float scale, RenderPassEvent evt)
        {
            renderPassEvent = evt;
            requiresIntermediateTexture = true;

            _iterations = Mathf.Clamp(iterations, 1, MaxIterations);
            // Scale sets the blur target size relative to the camera; values below 0.05 or above 1
            // are clamped.
            _scale      = Mathf.Clamp(scale, 0.05f, 1f);

            if (shader != null)
            {
                // No materials are created for a null shader, and RecordRenderGraph then skips the
                // pass.
                _materials = new Material[MaxIterations];
                for (int i = 0; i < MaxIterations; i++)
                    _materials[i] = CoreUtils.CreateEngineMaterial(shader);
            }
        }

        public void Dispose()
        {
            if (_materials != null)
                foreach (var m in _materials) CoreUtils.Destroy(m);
            ReleaseTargets();
        }

        /// <summary>
        /// Handles are released before their textures are destroyed, and all four fields are nulled
        /// so the next EnsureTargets call reallocates.
        /// </summary>
        void ReleaseTargets()
        {
            _handleA?.Release();
            _handleB?.Release();
            _handleA = null;
            _handleB = null;
            CoreUtils.Destroy(_rtA);
            CoreUtils.Destroy(_rtB);
            _rtA = null;
            _rtB = null;
        }

        void EnsureTargets(int width, int height)
        {
            // Only A is checked, since A and B are always created together at the same size; at
            // scale 0.5 a 1920x1080 camera keeps 960x540 targets until the camera size changes.
            if (_rtA != null && _rtA.width == width && _rtA.height == height) return;

            ReleaseTargets();
            _rtA = NewTarget(width, height, "_BlurTextureA");
            _rtB = NewTarget(width, height, "_BlurTextureB");
            _handleA = RTHandles.Alloc(_rtA, false);
            _handleB = RTHandles.Alloc(_rtB, false);
        }

        static RenderTexture NewTarget(int width, int height, string name)
        {
            var rt = new RenderTexture(width, height, 0, RenderTextureFormat.Default)
            {
                name = name,
                useMipMap = false
            };
            rt.filterMode = FilterMode.Bilinear;
            rt.wrapMode = TextureWrapMode.Clamp;
            // Create allocates the GPU texture up front, so it exists before it is wrapped and
            // imported.
            rt.Create();
            return rt;
        }

        public override void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData)
        {
            if (_materials == null) return;

            UniversalResourceData resourceData = frameData.Get<UniversalResourceData>();
            TextureHandle    source     = resourceData.activeColorTexture;
            TextureDesc      srcDesc    = source.GetDescriptor(renderGraph);

            int w = Mathf.Max(1, Mathf.RoundToInt(srcDesc.width  * _scale));
            int h = Mathf.Max(1, Mathf.RoundToInt(srcDesc.height * _scale));
            EnsureTargets(w, h);

            // Per-iteration params, one material per level.
            for (int i = 0; i < _iterations; i++)
            {
                // Later iterations sample further out, with offsets of 1.5, 2.5, 3.5 and so on.
                _materials[i].SetFloat(OffsetId, i + 1.5f);
                // Iteration 0 reads the full-size camera colour, so its texel size comes from the
                // source; later iterations read the w x h blur targets.
                _materials[i].SetVector(TexelSizeId, i == 0
                    ? new Vector4(1.0f / srcDesc.width, 1.0f / srcDesc.height, 0f, 0f)
                    : new Vector4(1.0f / w, 1.0f / h, 0f, 0f));
            }

            // Importing rather than creating keeps these textures outside render-graph pooling, so
            // they persist past this frame and can be bound globally.
            TextureHandle handleA = renderGraph.ImportTexture(_handleA);
            TextureHandle handleB = renderGraph.ImportTexture(_handleB);

            using (var builder = renderGraph.AddUnsafePass<PassData>("UI Blur", out var passData))
            {
                passData.Source = source;
                passData.Materials = _materials;
                passData.HandleA = handleA;
                passData.HandleB = handleB;
                passData.Iterations = _iterations;

                // The camera colour is only read, so the scene image is left unchanged.
                builder.UseTexture(source, AccessFlags.Read);
                builder.UseTexture(handleA, AccessFlags.ReadWrite);
                builder.UseTexture(handleB, AccessFlags.ReadWrite);

                builder.SetRenderFunc((PassData data, UnsafeGraphContext context) => ExecutePass(data, context));

                // Iteration 0 renders into A and every further iteration swaps targets, so the last
                // write lands in A when N is odd and in B when N is even.
                RenderTexture result = (_iterations % 2 == 1) ? _rtA : _rtB;

                // The binding is made while recording, but it names a persistent texture that the
                // pass fills when the graph executes.
                Shader.SetGlobalTexture(BlurTexId, result);
            }
        }

        class PassData
        {
            public TextureHandle Source;
            public Material[] Materials;
            public TextureHandle HandleA;
            public TextureHandle HandleB;
            public int Iterations;
        }

        static void ExecutePass(PassData data, UnsafeGraphContext context)
        {
            CommandBuffer cmd = CommandBufferHelpers.GetNativeCommandBuffer(context.cmd);

            // Downsample camera frame into the blur tower.
            Blitter.BlitCameraTexture(
                cmd,
                data.Source,
                data.HandleA,
                RenderBufferLoadAction.DontCare,
                RenderBufferStoreAction.Store,
                data.Materials[0],
                0);

            TextureHandle a = data.HandleA;
            TextureHandle b = data.HandleB;

            // Blur iterations, ping-ponging between A and B.
            for (int i = 1; i < data.Iterations; i++)
            {
                // Every blit uses shader pass 0; only the material, and with it the offset and
                // texel size, changes per iteration.
                Blitter.BlitCameraTexture(
                    cmd,
                    a,
                    b,
                    RenderBufferLoadAction.DontCare,
                    RenderBufferStoreAction.Store,
                    data.Materials[i],
                    0);
                // swap
                var tmp = b;
                // After the swap, a always names the most recent output, which is what the next
                // iteration reads.
                b = a;
                a = tmp;
            }
        }
    }
}
