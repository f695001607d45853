/*
 * Frame type of loaded hierarchies; it carries the combined world matrix set by
 * UpdateCombinedMatrix, and disposing it frees its container chain, children and siblings, so
 * disposing the root frees the whole tree.
 */
namespace Melretro.MdxLayer.Extend
{
    using System;
    using DIRECT3D = Microsoft.DirectX.Direct3D;

    public class ModelFrame : DIRECT3D.Frame, System.IDisposable
    {
        public void Dispose()
        {
            if (this.MeshContainer != null)
            {
                ((ModelContainer)this.MeshContainer).Dispose();
            }
            if (this.FrameFirstChild != null)
            {
                ((ModelFrame)this.FrameFirstChild).Dispose();
            }
            if (this.FrameSibling != null)
            {
                ((ModelFrame)this.FrameSibling).Dispose();
            }
        }

        public Microsoft.DirectX.Matrix CombinedMatrix { get; set; }
        public ModelFrame()
            : base()
        {
        }
    }
}
