// Stand-in for D3DX's meshes, frame hierarchies, animation controllers and skin information
// (Microsoft.DirectX.Direct3D), written from the project's callers. Meshes are read from text .x
// files (XFile.cs) and kept; DrawSubset draws nothing, and frames are not animated.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.DirectX.Direct3D
{
    public struct ExtendedMaterial
    {
        public Material Material3D { get; set; }
        public string TextureFilename { get; set; }
    }

    public struct MeshData
    {
        public Mesh Mesh { get; set; }
        public ProgressiveMesh ProgressiveMesh { get; set; }
    }

    public struct EffectInstance
    {
    }

    public class LoadUserData
    {
    }

    public class ProgressiveMesh : IDisposable
    {
        public void Dispose() { }
    }

    /// <summary>The mesh's triangle list, three vertex indices a face.</summary>
    public class IndexBuffer
    {
        internal IndexBuffer(int[] indices) { Indices = indices; }

        internal int[] Indices { get; private set; }
    }

    public class Mesh : IDisposable
    {
        internal Mesh(Device device, VertexFormats format, Vector3[] positions, int[] indices, int[] attributes, int attributeCount)
        {
            Device = device;
            VertexFormat = format;
            Positions = positions;
            Normals = new Vector3[positions.Length];
            IndexBuffer = new IndexBuffer(indices);
            Attributes = attributes;
            AttributeCount = attributeCount;
        }

        internal Vector3[] Positions { get; private set; }
        internal Vector3[] Normals { get; private set; }
        internal int[] Attributes { get; private set; }
        internal int AttributeCount { get; private set; }

        public Device Device { get; private set; }
        public VertexFormats VertexFormat { get; private set; }
        public IndexBuffer IndexBuffer { get; private set; }
        public int NumberFaces { get { return IndexBuffer.Indices.Length / 3; } }

        public Mesh Clone(MeshFlags options, VertexFormats vertexFormat, Device device)
        {
            // options goes unused here, and the copy keeps positions, indices, attributes and
            // normals whatever vertexFormat asks for, while D3DX's Clone rebuilds the vertices in
            // the new format.
            Mesh mesh = new Mesh(device, vertexFormat, (Vector3[])Positions.Clone(), (int[])IndexBuffer.Indices.Clone(),
                (int[])Attributes.Clone(), AttributeCount);
            mesh.Normals = (Vector3[])Normals.Clone();
            return mesh;
        }

        /// <summary>Each vertex normal is the normalized sum of the normals of the faces around it.</summary>
        public void ComputeNormals()
        {
            int[] indices = IndexBuffer.Indices;
            Normals = new Vector3[Positions.Length];
            for (int f = 0; f + 2 < indices.Length; f += 3)
            {
                Vector3 a = Positions[indices[f]], b = Positions[indices[f + 1]], c = Positions[indices[f + 2]];
                Vector3 normal = Vector3.Cross(b - a, c - a);
                for (int k = 0; k < 3; k++) Normals[indices[f + k]] = Normals[indices[f + k]] + normal;
            }
            for (int i = 0; i < Normals.Length; i++) Normals[i].Normalize();
            // Here the Normal flag is added to the format. D3DX's ComputeNormals needs the mesh to
            // carry normals in its vertex format already.
            VertexFormat |= VertexFormats.Normal;
        }

        /// <summary>Taken; nothing 3D is drawn.</summary>
        public void DrawSubset(int attributeId) { }

        public void Dispose() { }

        public static Mesh Sphere(Device device, float radius, int slices, int stacks)
        {
            List<Vector3> positions = new List<Vector3>();
            List<int> indices = new List<int>();
            for (int i = 0; i <= stacks; i++)
            {
                // The poles lie on the Y axis here, whereas D3DX's sphere has its axis along Z.
                double phi = Math.PI * i / stacks;
                for (int j = 0; j < slices; j++)
                {
                    double theta = 2 * Math.PI * j / slices;
                    positions.Add(new Vector3((float)(radius * Math.Sin(phi) * Math.Cos(theta)),
                        (float)(radius * Math.Cos(phi)), (float)(radius * Math.Sin(phi) * Math.Sin(theta))));
                }
            }
            for (int i = 0; i < stacks; i++)
                for (int j = 0; j < slices; j++)
                {
                    int a = i * slices + j, b = i * slices + (j + 1) % slices;
                    indices.AddRange(new[] { a, b, a + slices, b, b + slices, a + slices });
                }
            Mesh mesh = new Mesh(device, VertexFormats.Position, positions.ToArray(), indices.ToArray(),
                new int[indices.Count / 3], 1);
            mesh.ComputeNormals();
            return mesh;
        }

        public static Mesh FromFile(string filename, MeshFlags options, Device device, out ExtendedMaterial[] materials)
        {
            using (FileStream stream = File.OpenRead(filename)) return FromStream(stream, options, device, out materials);
        }

        /// <summary>The first Mesh of a text .x file, with its materials.</summary>
        public static Mesh FromStream(Stream stream, MeshFlags options, Device device, out ExtendedMaterial[] materials)
        {
            // Only text .x files are read here, while D3DX also reads binary and compressed ones.
            // options goes unused.
            XFile file = XFile.Read(stream);
            XFile.XObject meshObject = file.FindFirst("Mesh");
            if (meshObject == null) throw new InvalidDataException("The .x file holds no Mesh.");
            SkinInformation skin;
            return file.ReadMesh(meshObject, device, out materials, out skin);
        }

        public static AnimationRootFrame LoadHierarchyFromFile(string filename, MeshFlags options, Device device,
            AllocateHierarchy allocHierarchy, LoadUserData userDataLoader)
        {
            using (FileStream stream = File.OpenRead(filename))
                return LoadHierarchy(stream, options, device, allocHierarchy, userDataLoader);
        }

        /// <summary>
        /// The frame tree of a text .x file, built through the hierarchy's CreateFrame and
        /// CreateMeshContainer, with its animation sets.
        /// </summary>
        public static AnimationRootFrame LoadHierarchy(Stream stream, MeshFlags options, Device device,
            AllocateHierarchy allocHierarchy, LoadUserData userDataLoader)
        {
            // options and userDataLoader go unused here, and no user data is loaded.
            XFile file = XFile.Read(stream);
            return new AnimationRootFrame
            {
                FrameHierarchy = file.BuildHierarchy(device, allocHierarchy),
                AnimationController = file.BuildAnimationController(),
            };
        }
    }

    public class Frame
    {
        public Frame() { TransformationMatrix = Matrix.Identity; }

        public string Name { get; set; }
        public Matrix TransformationMatrix { get; set; }
        public MeshContainer MeshContainer { get; set; }
        public Frame FrameFirstChild { get; set; }
        public Frame FrameSibling { get; set; }

        /// <summary>The first frame of that name in the tree below root, root and its siblings included.</summary>
        public static Frame Find(Frame root, string name)
        {
            for (Frame frame = root; frame != null; frame = frame.FrameSibling)
            {
                if (frame.Name == name) return frame;
                Frame found = Find(frame.FrameFirstChild, name);
                if (found != null) return found;
            }
            return null;
        }
    }

    public class MeshContainer
    {
        ExtendedMaterial[] materials;

        public string Name { get; set; }
        public MeshData MeshData { get; set; }
        public SkinInformation SkinInformation { get; set; }
        public MeshContainer NextContainer { get; set; }
        internal GraphicsStream Adjacency { get; private set; }
        internal EffectInstance[] EffectInstances { get; private set; }

        public void SetAdjacency(GraphicsStream adjacency) { Adjacency = adjacency; }
        public void SetEffectInstances(EffectInstance[] effects) { EffectInstances = (EffectInstance[])effects.Clone(); }
        public void SetMaterials(ExtendedMaterial[] materials) { this.materials = (ExtendedMaterial[])materials.Clone(); }
        public ExtendedMaterial[] GetMaterials() { return (ExtendedMaterial[])materials.Clone(); }
    }

    public abstract class AllocateHierarchy
    {
        public abstract Frame CreateFrame(string name);

        public abstract MeshContainer CreateMeshContainer(string name, MeshData meshData, ExtendedMaterial[] materials,
            EffectInstance[] effectInstances, GraphicsStream adjacency, SkinInformation skinInfo);
    }

    public class AnimationRootFrame
    {
        public Frame FrameHierarchy { get; set; }
        public AnimationController AnimationController { get; set; }
    }

    public class AnimationSet
    {
        internal AnimationSet(string name, double period) { Name = name; Period = period; }

        public string Name { get; private set; }
        /// <summary>Seconds: the largest key time over the file's ticks per second.</summary>
        public double Period { get; private set; }
    }

    public class AnimationController
    {
        class Track
        {
            public AnimationSet Set;
            public bool Enable;
            public float Weight = 1;
            public float Speed = 1;
            public double Position;
        }

        readonly AnimationSet[] sets;
        readonly Track[] tracks;

        internal AnimationController(AnimationSet[] sets, int outputs, int trackCount)
        {
            this.sets = sets;
            MaxNumberAnimationOutputs = outputs;
            tracks = new Track[Math.Max(2, trackCount)];
            for (int i = 0; i < tracks.Length; i++) tracks[i] = new Track();
            if (sets.Length > 0) { tracks[0].Set = sets[0]; tracks[0].Enable = true; }
        }

        public int MaxNumberAnimationOutputs { get; private set; }
        public int MaxNumberAnimationSets { get { return sets.Length; } }
        public int MaxNumberTracks { get { return tracks.Length; } }
        public int MaxNumberEvents { get { return 0; } }

        public AnimationSet GetAnimationSet(int index) { return sets[index]; }
        public AnimationSet GetTrackAnimationSet(int track) { return tracks[track].Set; }
        public void SetTrackAnimationSet(int track, AnimationSet animationSet) { tracks[track].Set = animationSet; }
        public void SetTrackEnable(int track, bool enable) { tracks[track].Enable = enable; }
        public void SetTrackWeight(int track, float weight) { tracks[track].Weight = weight; }
        public void SetTrackSpeed(int track, float speed) { tracks[track].Speed = speed; }
        public void SetTrackPosition(int track, double position) { tracks[track].Position = position; }

        /// <summary>Moves each enabled track's position by seconds times its speed.</summary>
        public void AdvanceTime(double timeDelta)
        {
            // Only track positions move: weights are kept but never blended, and no frame matrix
            // is written, whereas D3DX's AdvanceTime sets the animated frames' transforms.
            foreach (Track track in tracks)
                if (track.Enable) track.Position += timeDelta * track.Speed;
        }

        public AnimationController Clone(int maxNumberAnimationOutputs, int maxNumberAnimationSets, int maxNumberTracks, int maxNumberEvents)
        {
            // maxNumberAnimationSets and maxNumberEvents go unused, and the clone shares this
            // controller's sets.
            AnimationController clone = new AnimationController(sets, maxNumberAnimationOutputs, maxNumberTracks);
            for (int i = 0; i < Math.Min(tracks.Length, clone.tracks.Length); i++)
            {
                Track t = tracks[i];
                clone.tracks[i] = new Track { Set = t.Set, Enable = t.Enable, Weight = t.Weight, Speed = t.Speed, Position = t.Position };
            }
            return clone;
        }
    }

    public class BoneCombination
    {
        public int AttributeId { get; set; }
        public int[] BoneId { get; set; }
    }

    public class SkinInformation : IDisposable
    {
        internal class Bone
        {
            public string Name;
            public int[] Vertices;
            public float[] Weights;
            public Matrix Offset;
        }

        readonly Bone[] bones;
        /// <summary>The bones with a weight on each vertex.</summary>
        readonly Dictionary<int, HashSet<int>> vertexBones = new Dictionary<int, HashSet<int>>();

        internal SkinInformation(Bone[] bones)
        {
            this.bones = bones;
            for (int b = 0; b < bones.Length; b++)
                for (int i = 0; i < bones[b].Vertices.Length; i++)
                    if (bones[b].Weights[i] != 0) bonesOn(bones[b].Vertices[i]).Add(b);
        }

        public int NumberBones { get { return bones.Length; } }
        public string GetBoneName(int bone) { return bones[bone].Name; }
        public Matrix GetBoneOffsetMatrix(int bone) { return bones[bone].Offset; }

        HashSet<int> bonesOn(int vertex)
        {
            HashSet<int> result;
            if (!vertexBones.TryGetValue(vertex, out result)) vertexBones[vertex] = result = new HashSet<int>();
            return result;
        }

        /// <summary>The most bones that weigh on the vertices of one face.</summary>
        public int GetMaxFaceInfluences(IndexBuffer indexBuffer, int numberFaces)
        {
            int max = 0;
            for (int f = 0; f < numberFaces; f++)
            {
                HashSet<int> influences = new HashSet<int>();
                for (int k = 0; k < 3; k++) influences.UnionWith(bonesOn(indexBuffer.Indices[f * 3 + k]));
                max = Math.Max(max, influences.Count);
            }
            return max;
        }

        /// <summary>
        /// A copy of the mesh; influence is the most bones on one vertex, and each material gets a
        /// BoneCombination listing the bones on its faces (-1 after them).
        /// </summary>
        public Mesh ConvertToIndexedBlendedMesh(Mesh mesh, MeshFlags options, GraphicsStream adjacencyIn,
            int paletteSize, out int maxVertexInfluence, out BoneCombination[] boneCombinationTable)
        {
            maxVertexInfluence = 0;
            for (int v = 0; v < mesh.Positions.Length; v++) maxVertexInfluence = Math.Max(maxVertexInfluence, bonesOn(v).Count);
            boneCombinationTable = new BoneCombination[mesh.AttributeCount];
            int[] indices = mesh.IndexBuffer.Indices;
            for (int a = 0; a < mesh.AttributeCount; a++)
            {
                SortedSet<int> used = new SortedSet<int>();
                for (int f = 0; f < mesh.NumberFaces; f++)
                    if (mesh.Attributes[f] == a)
                        for (int k = 0; k < 3; k++) used.UnionWith(bonesOn(indices[f * 3 + k]));
                int[] boneId = new int[paletteSize];
                for (int i = 0; i < paletteSize; i++) boneId[i] = -1;
                int n = 0;
                foreach (int bone in used) if (n < paletteSize) boneId[n++] = bone;
                boneCombinationTable[a] = new BoneCombination { AttributeId = a, BoneId = boneId };
            }
            // Unlike D3DX, the faces of a material that uses more than paletteSize bones are not
            // split into more combinations: the extra bones are dropped, and the copy carries no
            // blend weights or indices.
            return mesh.Clone(options, mesh.VertexFormat, mesh.Device);
        }

        public void Dispose() { }
    }
}
