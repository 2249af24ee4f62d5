/*
 * Composites a separately rendered UI texture, read from UiMsaaTarget.Target, onto the camera
 * colour with one procedural draw.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;
using System;

namespace Dorredor.SimSpaceStation.Presentation.Rendering
{
    // Draws the dedicated UI render target onto the camera colour target with a full-screen triangle.
    public sealed class UiCompositePass : ScriptableRenderPass, IDisposable
    {
        static readonly int BlitTexId = Shader.PropertyToID("_BlitTexture");

        readonly Material _material;

        public UiCompositePass(Shader shader, RenderPassEvent evt)
        {
            renderPassEvent = evt;
            requiresIntermediateTexture = true;
            if (shader != null)
                _material = CoreUtils.CreateEngineMaterial(shader);
        }

        public void Dispose() => CoreUtils.Destroy(_material);

        public override void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData)
        {
            // With no shader or no UI target, the camera colour is left as it is for this frame.
            if (_material == null || UiMsaaTarget.Target == null) return;

            UniversalResourceData resourceData = frameData.Get<UniversalResourceData>();
            // The texture is bound on the material at record time, so the draw uses whichever
            // target was current when the graph was recorded.
            _material.SetTexture(BlitTexId, UiMsaaTarget.Target);

            // Raster pass so it can be merged with the surrounding raster passes.
            using var builder = renderGraph.AddRasterRenderPass<PassData>("UI Composite", out var passData);
            passData.Material = _material;
            // ReadWrite keeps the existing camera colour in the attachment rather than discarding
            // it before the draw.
            builder.SetRenderAttachment(resourceData.activeColorTexture, 0, AccessFlags.ReadWrite);
            builder.SetRenderFunc((PassData data, RasterGraphContext context) =>
            {
                // Three vertices and one instance with no mesh, so the shader has to produce the
                // triangle's positions itself.
                context.cmd.DrawProcedural(Matrix4x4.identity, data.Material, 0, MeshTopology.Triangles, 3, 1);
            });
        }

        class PassData
        {
            public Material Material;
        }
    }
}
