/*
 * Extends a mesh container with the device, skinning results, bone frames, textures and a separate
 * set of materials used for drawing. Every getter and setter clones the array, so callers cannot
 * swap entries in the stored array, though the textures and frames inside remain shared objects.
 * Disposing a container frees its textures, meshes and skin information, then the rest of the
 * chain.
 */
namespace Melretro.MdxLayer.Extend
{
    using System;
    using DIRECT3D = Microsoft.DirectX.Direct3D;

    public class ModelContainer : DIRECT3D.MeshContainer, System.IDisposable
    {
        public void Dispose()
        {
            for (int i = 0; i < this.textures.Length; ++i)
            {
                if (this.textures[i] != null)
                {
                    this.textures[i].Dispose();
                }
            }
            if (this.MeshData.Mesh != null)
            {
                this.MeshData.Mesh.Dispose();
            }
            if (this.MeshData.ProgressiveMesh != null)
            {
                this.MeshData.ProgressiveMesh.Dispose();
            }
            if (this.SkinInformation != null)
            {
                this.SkinInformation.Dispose();
            }
            if (this.NextContainer != null)
            {
                ((ModelContainer)this.NextContainer).Dispose();
            }
        }
        public Microsoft.DirectX.Direct3D.Device Device { get; set; }
        /// <summary>
        /// Influence and MatrixPaletteLength come from converting a skinned mesh; drawC reads them
        /// to set vertex blending and to decide how many palette slots to fill per subset.
        /// </summary>
        public int Influence { get; set; }
        public int MatrixPaletteLength { get; set; }

        public DIRECT3D.BoneCombination[] GetBoneCombinations()
        {
            return (DIRECT3D.BoneCombination[])this.bones.Clone();
        }
        public ModelFrame[] GetFrames()
        {
            return (ModelFrame[])this.frames.Clone();
        }
        public DIRECT3D.Material[] GetUseMaterials()
        {
            return (DIRECT3D.Material[])this.materials.Clone();
        }
        public DIRECT3D.Texture[] GetTextures()
        {
            return (DIRECT3D.Texture[])this.textures.Clone();
        }

        public void SetBoneCombinations(DIRECT3D.BoneCombination[] bones)
        {
            this.bones = (DIRECT3D.BoneCombination[])bones.Clone();
        }
        public void SetFrames(ModelFrame[] frames)
        {
            this.frames = (ModelFrame[])frames.Clone();
        }
        public void SetUseMaterials(DIRECT3D.Material[] materials)
        {
            this.materials = (DIRECT3D.Material[])materials.Clone();
        }
        public void SetTextures(DIRECT3D.Texture[] textures)
        {
            this.textures = (DIRECT3D.Texture[])textures.Clone();
        }

        public ModelContainer()
            : base()
        {
        }

        /// <summary>
        /// Resets the drawing materials to the plain materials held in the base class's extended
        /// materials, discarding any alpha scaling applied earlier.
        /// </summary>
        public void InitUseMaterialsByExMaterials()
        {
            var exMaterials = this.GetMaterials();
            this.materials = new DIRECT3D.Material[exMaterials.Length];
            for (int i = 0; i < exMaterials.Length; ++i)
            {
                this.materials[i] = exMaterials[i].Material3D;
            }
        }

        DIRECT3D.BoneCombination[] bones;
        ModelFrame[] frames;
        DIRECT3D.Texture[] textures;
        DIRECT3D.Material[] materials;
    }
}
