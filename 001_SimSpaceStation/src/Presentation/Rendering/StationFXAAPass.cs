/*
 * Applies FXAA to the camera colour in one render-graph pass that round-trips through a temporary
 * texture with the camera colour's size and format.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

namespace Dorredor.SimSpaceStation.Presentation.Rendering
{
    // Two-pass FXAA on the camera colour: pass 0 packs luma into a temporary target, pass 1 applies
    // FXAA back onto the colour target.
    public sealed class StationFXAAPass : ScriptableRenderPass, System.IDisposable
    {
        const int PassLumaPack = 0;
        const int PassFxaa = 1;

        readonly Material _material;

        public StationFXAAPass(Shader shader, RenderPassEvent evt)
        {
            renderPassEvent = evt;
            requiresIntermediateTexture = true;
            // A null shader leaves the material null, and RecordRenderGraph then adds nothing.
            if (shader != null) _material = CoreUtils.CreateEngineMaterial(shader);
        }

        public void Dispose() => CoreUtils.Destroy(_material);

        public override void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData)
        {
            if (_material == null) return;

            UniversalResourceData resourceData = frameData.Get<UniversalResourceData>();
            TextureHandle source = resourceData.activeColorTexture;
            TextureDesc desc = source.GetDescriptor(renderGraph);
            desc.name = "_StationFXAATemp";
            // The temporary copies the camera descriptor but drops depth and MSAA, since it only
            // holds the luma-packed image for the second blit.
            desc.depthBufferBits = DepthBits.None;
            desc.msaaSamples = MSAASamples.None;
            desc.clearBuffer = false;
            desc.filterMode = FilterMode.Bilinear;
            desc.wrapMode = TextureWrapMode.Clamp;
            TextureHandle temp = renderGraph.CreateTexture(desc);

            using (var builder = renderGraph.AddUnsafePass<PassData>("Station FXAA", out var passData))
            {
                passData.Source = source;
                passData.Temp = temp;
                passData.Material = _material;

                // Both textures are read and written inside the pass, so both are declared
                // ReadWrite.
                builder.UseTexture(source, AccessFlags.ReadWrite);
                builder.UseTexture(temp, AccessFlags.ReadWrite);

                builder.SetRenderFunc((PassData data, UnsafeGraphContext context) =>
                {
                    CommandBuffer cmd = CommandBufferHelpers.GetNativeCommandBuffer(context.cmd);
                    // Order matters here: the FXAA blit reads the temporary, so the luma pack must
                    // be written to it first. The second blit then overwrites the camera colour in
                    // full, which is why its load action can be DontCare.
                    Blitter.BlitCameraTexture(cmd, data.Source, data.Temp, RenderBufferLoadAction.DontCare, RenderBufferStoreAction.Store, data.Material, PassLumaPack);
                    Blitter.BlitCameraTexture(cmd, data.Temp, data.Source, RenderBufferLoadAction.DontCare, RenderBufferStoreAction.Store, data.Material, PassFxaa);
                });
            }
        }

        /// <summary>
        /// Carries the handles and material from recording into the render function.
        /// </summary>
        class PassData
        {
            public TextureHandle Source;
            public TextureHandle Temp;
            public Material Material;
        }
    }
}
