/*
 * Loads meshes and frame hierarchies from a file on disk or, if no such file exists, from a
 * resource stream, and then draws, poses and recolors them. Loading a hierarchy binds each skinned
 * container to its bone frames by name once the whole tree exists. Before drawing, each frame
 * needs UpdateCombinedMatrix with a world matrix, because both draw paths read CombinedMatrix. The
 * frame walkers recurse over first child and sibling, and the container walkers follow
 * NextContainer, so every mesh in the tree is reached. The walkers cast to ModelFrame and
 * ModelContainer, so the tree must be built from those types.
 */
namespace Melretro.MdxLayer.Extend
{
    using System;
    using DIRECT3D = Microsoft.DirectX.Direct3D;
    using Resources = System.Resources;
    using System.Drawing;
    using System.IO;

    public static class MdxGraphEx
    {
        /// <summary>
        /// Visits the tree depth first. A frame's combined matrix is its local transform times the
        /// matrix it received. Children receive that combined result, and siblings receive the same
        /// matrix as this frame. For root local R and child local C under world W, the child ends
        /// with C * R * W.
        /// </summary>
        public static void UpdateCombinedMatrix(this ModelFrame frame, Microsoft.DirectX.Matrix world)
        {
            frame.CombinedMatrix = frame.TransformationMatrix * world;
            if (frame.FrameFirstChild != null)
            {
                UpdateCombinedMatrix((ModelFrame)frame.FrameFirstChild, frame.CombinedMatrix);
            }
            if (frame.FrameSibling != null)
            {
                UpdateCombinedMatrix((ModelFrame)frame.FrameSibling, world);
            }
        }

        /// <summary>
        /// Draws a loaded hierarchy using the combined matrices as they stand, so
        /// UpdateCombinedMatrix must run first.
        /// </summary>
        public static void DrawArf(DIRECT3D.AnimationRootFrame arf)
        {
            drawF(arf.FrameHierarchy);
        }

        public static void DrawArf(this ModelFrame rootFrame)
        {
            drawF(rootFrame);
        }

        /// <summary>
        /// Draws an unskinned container at the given world matrix, using its drawing materials
        /// (which SetMaterialAlphaBlend may have replaced) and its textures.
        /// </summary>
        public static void DrawContainer(ModelContainer container, Microsoft.DirectX.Matrix world)
        {
            MdxGraph.DrawMesh(container.Device, container.MeshData.Mesh, container.GetUseMaterials(), container.GetTextures(), world);
        }

        public static DIRECT3D.AnimationRootFrame LoadArf(DIRECT3D.Device device, System.String filePath, Resources.ResourceManager manager)
        {
            DIRECT3D.AnimationRootFrame arf = new DIRECT3D.AnimationRootFrame();
            ModelHierarchy mh = new ModelHierarchy(device);
            mh.ResourceManager = manager;
            // A path that exists on disk wins; otherwise the same string is looked up through the
            // resource manager, which ModelHierarchy also uses for textures.
            if(System.IO.File.Exists(filePath))
            {
                arf = DIRECT3D.Mesh.LoadHierarchyFromFile(filePath, DIRECT3D.MeshFlags.Managed, device, mh, null);
            }
            else
            {
                arf = DIRECT3D.Mesh.LoadHierarchy(CommonUtilities.GetStreamFromManager(filePath, manager), DIRECT3D.MeshFlags.Managed, device, mh, null);
            }
            // Bone frames are bound only after loading, because bone names are searched from the
            // root and every frame must already exist.
            setBoneFrameF(arf.FrameHierarchy, arf.FrameHierarchy);
            return arf;
        }

        /// <summary>
        /// Loads a single mesh with no hierarchy or skinning; its drawing materials start as copies
        /// of the loaded materials.
        /// </summary>
        public static ModelContainer LoadContainer(DIRECT3D.Device device, System.String filePath, Resources.ResourceManager manager)
        {
            DIRECT3D.ExtendedMaterial[] exMaterials = null;
            DIRECT3D.Texture[] textures = null;
            DIRECT3D.MeshData md = new DIRECT3D.MeshData();
            md.Mesh = MdxGraph.LoadMesh(device, filePath, manager, out exMaterials, out textures);
            ModelContainer container = new ModelContainer() { Device = device, MeshData = md };
            container.SetMaterials(exMaterials);
            container.SetTextures(textures);
            container.InitUseMaterialsByExMaterials();
            return container;
        }

        /// <summary>
        /// Rebuilds each container's drawing materials from its loaded materials, so calls do not
        /// compound: rate 0.5 applied twice still leaves half the alpha, not a quarter.
        /// </summary>
        public static void SetMaterialAlphaBlend(ModelFrame rootFrame, float alphaRate)
        {
            setMaterialAlphaBlendF(rootFrame, alphaRate);
        }

        private static void drawF(DIRECT3D.Frame frame)
        {
            ModelContainer container = frame.MeshContainer as ModelContainer;
            if (container != null)
            {
                drawC(container, (ModelFrame)frame);
            }
            if (frame.FrameFirstChild != null)
            {
                drawF(frame.FrameFirstChild);
            }
            if (frame.FrameSibling != null)
            {
                drawF(frame.FrameSibling);
            }
        }

        /// <summary>
        /// Draws this container and every container chained after it, all under the same parent
        /// frame.
        /// </summary>
        private static void drawC(ModelContainer container, ModelFrame parent)
        {
            DIRECT3D.Device device = container.Device;
            // The skinned path runs only for a mesh converted to an indexed blended mesh with a
            // positive influence count; other meshes draw with their frame's combined matrix.
            if (container.SkinInformation != null && 0 < container.Influence)
            {
                device.RenderState.IndexedVertexBlendEnable = true;
                // One influence maps to the value 256; more map to influence minus one, so an
                // influence of 4 gives 3.
                device.RenderState.VertexBlend = (DIRECT3D.VertexBlend)(container.Influence == 1 ? 256 : container.Influence - 1);
                DIRECT3D.BoneCombination[] boneCombinations = container.GetBoneCombinations();
                int numBones = container.MatrixPaletteLength;
                ModelFrame[] boneFrames = container.GetFrames();
                DIRECT3D.Material[] materials = container.GetUseMaterials();
                DIRECT3D.Texture[] textures = container.GetTextures();
                // Each bone combination is one subset of the converted mesh, so subset i draws
                // with the palette loaded for combination i.
                for (int i = 0; i < boneCombinations.Length; ++i)
                {
                    for (int j = 0; j < numBones; ++j)
                    {
                        // A bone id of -1 marks an unused palette slot, which keeps whatever
                        // matrix it held before.
                        if (-1 != boneCombinations[i].BoneId[j])
                        {
                            int index = boneCombinations[i].BoneId[j];
                            // Palette slot j gets the bone's offset matrix times that bone frame's
                            // current combined matrix.
                            device.Transform.SetWorldMatrixByIndex(
                                j,
                                container.SkinInformation.GetBoneOffsetMatrix(index) * boneFrames[index].CombinedMatrix
                            );
                        }
                    }
                    // Material and texture are chosen by the subset's attribute id, not by i.
                    device.Material = materials[boneCombinations[i].AttributeId];
                    device.SetTexture(0, textures[boneCombinations[i].AttributeId]);
                    container.MeshData.Mesh.DrawSubset(i);
                }
                // Blending is switched off again so that later unskinned draws are not blended.
                device.RenderState.VertexBlend = 0;
                device.RenderState.IndexedVertexBlendEnable = false;
            }
            else
            {
                DrawContainer(container, parent.CombinedMatrix);
            }
            if (container.NextContainer != null)
            {
                drawC((ModelContainer)container.NextContainer, parent);
            }
        }

        private static void setBoneFrameF(DIRECT3D.Frame frame, DIRECT3D.Frame root)
        {
            // Writes each visited frame name to the console.
            System.Console.WriteLine(frame.Name);
            ModelContainer container = frame.MeshContainer as ModelContainer;
            if (container != null)
            {
                setBoneFrameC(container, root);
            }
            if (frame.FrameFirstChild != null)
            {
                setBoneFrameF(frame.FrameFirstChild, root);
            }
            if (frame.FrameSibling != null)
            {
                setBoneFrameF(frame.FrameSibling, root);
            }
        }

        /// <summary>
        /// For a skinned container, looks up each bone's frame by name from the root; slot i of the
        /// array matches bone index i as drawC reads it.
        /// </summary>
        private static void setBoneFrameC(ModelContainer container, DIRECT3D.Frame root)
        {
            if (container.SkinInformation != null)
            {
                int numBones = container.SkinInformation.NumberBones;
                ModelFrame[] boneFrames = new ModelFrame[numBones];
                for (int i = 0; i < numBones; ++i)
                {
                    boneFrames[i] = (ModelFrame)DIRECT3D.Frame.Find(root, container.SkinInformation.GetBoneName(i));
                }
                container.SetFrames(boneFrames);
            }
            if (container.NextContainer != null)
            {
                setBoneFrameC((ModelContainer)container.NextContainer, root);
            }
        }

        private static void setMaterialAlphaBlendF(DIRECT3D.Frame frame, float alphaRate)
        {
            ModelContainer container = frame.MeshContainer as ModelContainer;
            if (container != null)
            {
                setMaterialAlphaBlendC(container, alphaRate);
            }
            if (frame.FrameFirstChild != null)
            {
                setMaterialAlphaBlendF(frame.FrameFirstChild, alphaRate);
            }
            if (frame.FrameSibling != null)
            {
                setMaterialAlphaBlendF(frame.FrameSibling, alphaRate);
            }
        }

        private static void setMaterialAlphaBlendC(ModelContainer container, float alphaRate)
        {
            var exMaterials = container.GetMaterials();
            var materials = new DIRECT3D.Material[exMaterials.Length];
            for (int i = 0; i < materials.Length; ++i)
            {
                // Each alpha is scaled and clamped to 0..255, while the color channels are kept:
                // 200 times 0.5 gives 100, and 200 times 1.5 gives 300, which clamps to 255.
                int alpha = (int)(exMaterials[i].Material3D.Diffuse.A * alphaRate);
                alpha = alpha < 0 ? 0 : (alpha < 255 ? alpha : 255);
                materials[i].Diffuse = Color.FromArgb(alpha, exMaterials[i].Material3D.Diffuse);
                alpha = (int)(exMaterials[i].Material3D.Ambient.A * alphaRate);
                alpha = alpha < 0 ? 0 : (alpha < 255 ? alpha : 255);
                materials[i].Ambient = Color.FromArgb(alpha, exMaterials[i].Material3D.Ambient);
                alpha = (int)(exMaterials[i].Material3D.Emissive.A * alphaRate);
                alpha = alpha < 0 ? 0 : (alpha < 255 ? alpha : 255);
                materials[i].Emissive = Color.FromArgb(alpha, exMaterials[i].Material3D.Emissive);
                alpha = (int)(exMaterials[i].Material3D.Specular.A * alphaRate);
                alpha = alpha < 0 ? 0 : (alpha < 255 ? alpha : 255);
                materials[i].Specular = Color.FromArgb(alpha, exMaterials[i].Material3D.Specular);
                materials[i].SpecularSharpness = exMaterials[i].Material3D.SpecularSharpness;
            }
            // Only the drawing materials change; GetMaterials keeps the loaded values that serve
            // as the base for the next call.
            container.SetUseMaterials(materials);
            if (container.NextContainer != null)
            {
                setMaterialAlphaBlendC((ModelContainer)container.NextContainer, alphaRate);
            }
        }
    }
}
