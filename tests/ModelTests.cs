/*
 * Loads the sample.x and butterfly.x model files through MdxGraphEx on a real MdxEngine and checks
 * the resulting frame tree, skinning data, matrix propagation, material alpha and animation
 * tracks. The constructor points the working directory at the test binaries so that the relative
 * file names resolve. Each test creates and disposes its own engine, so no device state carries
 * over between tests. The expected names, counts and colours are those stored in the two model
 * files.
 */
using System;
using System.Drawing;
using Melretro.MdxLayer.Extend;
using Melretro.MdxLayer.GameEngine;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace Melretro.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test.
        /// </summary>
        public ModelTests() { Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory; }

        [Fact]
        public void LoadArfBuildsModelTreeWithSkinBones()
        {
            using (MdxEngine engine = new MdxEngine())
            {
                // sample.x holds one frame named Pyramid, and both the frame and its mesh
                // container come back as the custom ModelFrame and ModelContainer types.
                ModelFrame sample = (ModelFrame)MdxGraphEx.LoadArf(engine.Graph, "sample.x", null).FrameHierarchy;
                Assert.Equal("Pyramid", sample.Name);
                Assert.IsType<ModelContainer>(sample.MeshContainer);

                ArfWrapper butterfly = new ArfWrapper(MdxGraphEx.LoadArf(engine.Graph, "butterfly.x", null));
                ModelContainer skinned = (ModelContainer)butterfly.FrameHierarchy.MeshContainer;
                Assert.NotNull(skinned.SkinInformation);
                // The skin's bones resolve to frames listed as LeftWing then RightWing, and the
                // next check shows the first one is the hierarchy's own child frame object, not a
                // copy.
                Assert.Equal(new[] { "LeftWing", "RightWing" }, Array.ConvertAll(skinned.GetFrames(), f => f.Name));
                Assert.Same(butterfly.FrameHierarchy.FrameFirstChild, skinned.GetFrames()[0]);
                // With two bones, the per-vertex influence count and the matrix palette length
                // both come out as 2.
                Assert.Equal(2, skinned.Influence);
                Assert.Equal(2, skinned.MatrixPaletteLength);
                // Drawing is only required not to throw; nothing is asserted about its output.
                MdxGraphEx.DrawArf(butterfly.FrameHierarchy);
            }
        }

        [Fact]
        public void UpdateCombinedMatrixChainsChildrenAndSiblings()
        {
            using (MdxEngine engine = new MdxEngine())
            {
                ModelFrame body = (ModelFrame)MdxGraphEx.LoadArf(engine.Graph, "butterfly.x", null).FrameHierarchy;
                ModelFrame left = (ModelFrame)body.FrameFirstChild;
                ModelFrame right = (ModelFrame)left.FrameSibling;
                // The body moves +1 in x, the left child +2 in y, the right sibling scales by 2,
                // and the parent matrix passed in adds +3 in z.
                body.TransformationMatrix = Matrix.Translation(new Vector3(1, 0, 0));
                left.TransformationMatrix = Matrix.Translation(new Vector3(0, 2, 0));
                right.TransformationMatrix = Matrix.Scaling(new Vector3(2, 2, 2));
                body.UpdateCombinedMatrix(Matrix.Translation(new Vector3(0, 0, 3)));
                // The left child combines its own translation with the body's and the parent's,
                // ending at (1,2,3).
                Assert.Equal(new[] { 1f, 2f, 3f }, new[] { left.CombinedMatrix.M41, left.CombinedMatrix.M42, left.CombinedMatrix.M43 });
                // The sibling takes the same parent chain as the first child, not the first
                // child's transform: the scale gives M11 = 2, and because it is applied first, the
                // inherited translation (1,0,3) is left unscaled.
                Assert.Equal(new[] { 2f, 1f, 0f, 3f }, new[] { right.CombinedMatrix.M11, right.CombinedMatrix.M41, right.CombinedMatrix.M42, right.CombinedMatrix.M43 });
            }
        }

        [Fact]
        public void SetMaterialAlphaBlendScalesAndClampsWorkingMaterials()
        {
            using (MdxEngine engine = new MdxEngine())
            {
                ModelFrame root = (ModelFrame)MdxGraphEx.LoadArf(engine.Graph, "sample.x", null).FrameHierarchy;
                ModelContainer container = (ModelContainer)root.MeshContainer;
                // The sample material's diffuse alpha is 204, so a rate of 0.5 gives 102 in the
                // working copy.
                MdxGraphEx.SetMaterialAlphaBlend(root, 0.5f);
                Assert.Equal(102, container.GetUseMaterials()[0].Diffuse.A);
                // A rate of 2 would give 408, which is clamped to 255, while the loaded material
                // keeps 204, so each call scales from the original alpha rather than from the
                // previous result.
                MdxGraphEx.SetMaterialAlphaBlend(root, 2f);
                Assert.Equal(255, container.GetUseMaterials()[0].Diffuse.A);
                Assert.Equal(204, container.GetMaterials()[0].Material3D.Diffuse.A);
            }
        }

        [Fact]
        public void ChangeAnimationPutsNewSetOnTrackZero()
        {
            using (MdxEngine engine = new MdxEngine())
            {
                AnimationController controller = MdxGraphEx.LoadArf(engine.Graph, "butterfly.x", null).AnimationController;
                AnimationSet old = controller.GetTrackAnimationSet(0);
                AnimationCrossFader fader = new AnimationCrossFader();
                // Only the track assignment is checked here; the numbers after the set index 3
                // play no part in the assertions.
                fader.ChangeAnimation(controller, 3, 60, 10);
                // The new set goes onto track 0, and the set that was on track 0 moves to track 1.
                Assert.Same(controller.GetAnimationSet(3), controller.GetTrackAnimationSet(0));
                Assert.Same(old, controller.GetTrackAnimationSet(1));
                // Animation set 3 in butterfly.x is the one named Close.
                Assert.Equal("Close", controller.GetAnimationSet(3).Name);
            }
        }

        [Fact]
        public void LoadContainerReadsMeshAndMaterials()
        {
            using (MdxEngine engine = new MdxEngine())
            {
                ModelContainer container = MdxGraphEx.LoadContainer(engine.Graph, "sample.x", null);
                // The sample mesh has 6 faces, and its vertex format includes normals.
                Assert.Equal(6, container.MeshData.Mesh.NumberFaces);
                Assert.NotEqual(0, (int)(container.MeshData.Mesh.VertexFormat & VertexFormats.Normal));
                ExtendedMaterial[] materials = container.GetMaterials();
                Assert.Single(materials);
                // The single material's diffuse is 204 in all four channels, and the working
                // materials start out equal to it.
                Assert.Equal(Color.FromArgb(204, 204, 204, 204).ToArgb(), materials[0].Material3D.Diffuse.ToArgb());
                Assert.Equal(materials[0].Material3D.Diffuse, container.GetUseMaterials()[0].Diffuse);
            }
        }
    }
}
