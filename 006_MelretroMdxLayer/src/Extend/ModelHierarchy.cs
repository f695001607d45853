/*
 * Builds frames and mesh containers while a hierarchy loads, producing the ModelFrame and
 * ModelContainer types that the drawing code casts to. For a skinned mesh, it converts the mesh to
 * an indexed blended mesh sized to the device's blend capacity and stores the results on the
 * container. Textures load through ResourceManager, so it must be set before loading starts.
 */
namespace Melretro.MdxLayer.Extend
{
    using System;
    using Resources = System.Resources;
    using DIRECT3D = Microsoft.DirectX.Direct3D;

    public sealed class ModelHierarchy : DIRECT3D.AllocateHierarchy
    {
        public ModelHierarchy(Microsoft.DirectX.Direct3D.Device device)
            : base()
        {
            this.Device = device;
        }

        public override Microsoft.DirectX.Direct3D.Frame CreateFrame(string name)
        {
            return new ModelFrame() { Name = name };
        }
        public override Microsoft.DirectX.Direct3D.MeshContainer CreateMeshContainer(string name,
            Microsoft.DirectX.Direct3D.MeshData meshData, 
            Microsoft.DirectX.Direct3D.ExtendedMaterial[] materials,
            Microsoft.DirectX.Direct3D.EffectInstance[] effectInstances,
            Microsoft.DirectX.GraphicsStream adjacency,
            Microsoft.DirectX.Direct3D.SkinInformation skinInfo)
        {
            ModelContainer container = new ModelContainer();
            meshData.Mesh = MdxGraph.FixMesh(this.Device, meshData.Mesh);
            if (skinInfo != null)
            {
                int influence = 0, matrixPaletteLength = 0;
                Microsoft.DirectX.Direct3D.BoneCombination[] bones = null;
                Microsoft.DirectX.Direct3D.MeshFlags flags = Microsoft.DirectX.Direct3D.MeshFlags.OptimizeVertexCache;
                Microsoft.DirectX.Direct3D.Caps deviceCaps = meshData.Mesh.Device.DeviceCaps;
                // Uses the device palette when the most influences on any face, capped at 12, fit
                // in it. With MaxVertexBlendMatrixIndex 255 the palette has 256 slots, so a mesh
                // needing 4 fits and gets min(128, bones) slots in a managed mesh. Otherwise the
                // palette holds up to 256 bones and the mesh stays in system memory.
                if (Math.Min(skinInfo.GetMaxFaceInfluences(meshData.Mesh.IndexBuffer, meshData.Mesh.NumberFaces), 12) <= deviceCaps.MaxVertexBlendMatrixIndex + 1)
                {
                    matrixPaletteLength = Math.Min((deviceCaps.MaxVertexBlendMatrixIndex + 1) / 2, skinInfo.NumberBones);
                    flags |= Microsoft.DirectX.Direct3D.MeshFlags.Managed;
                }
                else
                {
                    matrixPaletteLength = Math.Min(256, skinInfo.NumberBones);
                    flags |= Microsoft.DirectX.Direct3D.MeshFlags.SystemMemory;
                }
                // Replaces the mesh with an indexed blended one, releasing the one it came from;
                // influence and bones drive the per-subset draw in drawC.
                Microsoft.DirectX.Direct3D.Mesh unblendedMesh = meshData.Mesh;
                meshData.Mesh = skinInfo.ConvertToIndexedBlendedMesh(unblendedMesh, flags, adjacency, matrixPaletteLength, out influence, out bones);
                unblendedMesh.Dispose();
                container.Influence = influence;
                container.MatrixPaletteLength = matrixPaletteLength;
                container.SetBoneCombinations(bones);
                container.SkinInformation = skinInfo;
            }
            container.Device = this.Device;
            container.Name = name;
            container.MeshData = meshData;
            container.SetAdjacency(adjacency);
            container.SetEffectInstances(effectInstances);
            // Materials are stored as given and then copied into the drawing materials, so
            // SetMaterials must come before InitUseMaterialsByExMaterials.
            container.SetMaterials(materials);
            container.SetTextures(MdxGraph.LoadTexturesFromMaterials(meshData.Mesh.Device, this.ResourceManager, materials));
            container.InitUseMaterialsByExMaterials();
            return container;
        }

        public Resources.ResourceManager ResourceManager { get; set; }
        public Microsoft.DirectX.Direct3D.Device Device { get; private set; }
    }
}
