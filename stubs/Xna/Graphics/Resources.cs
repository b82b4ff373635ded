// Stand-in for XNA 3.1's graphics resources: inert objects that keep their sizes and never hand
// out null where the game dereferences them. Textures hold no pixels, buffers no data; an Effect
// hands out a parameter or technique for any name and accepts any value; a Model has no meshes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Device-owned objects keep only what the game reads back, such as texture and render-target
    /// sizes. Effects keep one parameter or technique object per name, so repeated lookups return
    /// the same instance, and every technique has exactly one pass.
    /// </summary>
    public enum SaveStateMode { None }
    public enum RenderTargetUsage { DiscardContents, PreserveContents }
    [Flags] public enum BufferUsage { WriteOnly = 8, Points = 64 }
    public enum SetDataOptions { NoOverwrite = 2 }
    public enum VertexElementFormat { Single = 0, Vector3 = 2, Color = 4 }
    public enum VertexElementMethod { Default = 0 }
    public enum VertexElementUsage { Position = 0, Normal = 3, TextureCoordinate = 5, Color = 10 }

    public abstract class GraphicsResource : IDisposable
    {
        /// <summary>
        /// Frees nothing; XNA's resources release their device memory here.
        /// </summary>
        public void Dispose() { }
    }

    public abstract class Texture : GraphicsResource { }

    public class Texture2D : Texture
    {
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height) { Width = width; Height = height; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public void SetData<T>(T[] data) where T : struct { }
    }

    public class TextureCube : Texture
    {
        internal TextureCube() { }
    }

    public sealed class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(graphicsDevice, width, height) { }
    }

    public abstract class RenderTarget : GraphicsResource
    {
        public int Width { get; protected set; }
        public int Height { get; protected set; }
    }

    public class RenderTarget2D : RenderTarget
    {
        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format,
            MultiSampleType multiSampleType, int multiSampleQuality)
        {
            Width = width;
            Height = height;
        }

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format,
            MultiSampleType multiSampleType, int multiSampleQuality, RenderTargetUsage usage)
            : this(graphicsDevice, width, height, numberLevels, format, multiSampleType, multiSampleQuality) { }

        public Texture2D GetTexture() { return new Texture2D(null, Width, Height); }
    }

    public sealed class EffectParameter
    {
        internal EffectParameter() { }
        public void SetValue(bool value) { }
        public void SetValue(int value) { }
        public void SetValue(float value) { }
        public void SetValue(Vector2 value) { }
        public void SetValue(Vector3 value) { }
        public void SetValue(Vector3[] value) { }
        public void SetValue(Vector4 value) { }
        public void SetValue(Matrix value) { }
        public void SetValue(Texture value) { }
    }

    public sealed class EffectParameterCollection
    {
        readonly ConcurrentDictionary<string, EffectParameter> all = new ConcurrentDictionary<string, EffectParameter>();
        internal EffectParameterCollection() { }
        /// <summary>
        /// An unknown name is added instead of failing; XNA returns null for a parameter the effect
        /// does not define.
        /// </summary>
        public EffectParameter this[string name] { get { return all.GetOrAdd(name, n => new EffectParameter()); } }
    }

    public sealed class EffectPass
    {
        internal EffectPass() { }
        public void Begin() { }
        public void End() { }
    }

    public sealed class EffectPassCollection : IEnumerable<EffectPass>
    {
        /// <summary>
        /// There is exactly one pass, so a loop over Passes runs its body once; XNA takes the count
        /// from the compiled technique.
        /// </summary>
        readonly EffectPass[] passes = { new EffectPass() };
        internal EffectPassCollection() { }
        public EffectPass this[int index] { get { return passes[index]; } }
        public IEnumerator<EffectPass> GetEnumerator() { return ((IEnumerable<EffectPass>)passes).GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return passes.GetEnumerator(); }
    }

    public sealed class EffectTechnique
    {
        internal EffectTechnique() { Passes = new EffectPassCollection(); }
        public EffectPassCollection Passes { get; private set; }
    }

    public sealed class EffectTechniqueCollection
    {
        readonly ConcurrentDictionary<string, EffectTechnique> all = new ConcurrentDictionary<string, EffectTechnique>();
        internal EffectTechniqueCollection() { }
        public EffectTechnique this[string name] { get { return all.GetOrAdd(name, n => new EffectTechnique()); } }
    }

    public class Effect : GraphicsResource
    {
        internal Effect()
        {
            Parameters = new EffectParameterCollection();
            Techniques = new EffectTechniqueCollection();
            CurrentTechnique = new EffectTechnique();
        }

        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechniqueCollection Techniques { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }
        public void Begin() { }
        public void Begin(SaveStateMode saveStateMode) { }
        public void End() { }
        /// <summary>
        /// The copy starts with fresh parameter and technique objects, since nothing set on the
        /// original was stored.
        /// </summary>
        public virtual Effect Clone(GraphicsDevice device) { return new Effect(); }
    }

    public class VertexBuffer : GraphicsResource
    {
        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage) { }
        public void GetData<T>(T[] data) where T : struct { }
        public void GetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride) where T : struct { }
        public void SetData<T>(T[] data) where T : struct { }
        public void SetData<T>(T[] data, int startIndex, int elementCount) where T : struct { }
    }

    public class DynamicVertexBuffer : VertexBuffer
    {
        public DynamicVertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage)
            : base(graphicsDevice, sizeInBytes, usage) { }

        public void SetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride,
            SetDataOptions options) where T : struct { }
    }

    public struct VertexElement
    {
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat,
            VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex) { }
    }

    public class VertexDeclaration : GraphicsResource
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements) { }
    }

    public sealed class ModelMeshPart
    {
        internal ModelMeshPart() { }
        public Effect Effect { get; set; }
        public int NumVertices { get { return 0; } }
        public int VertexStride { get { return 0; } }
        public int StreamOffset { get { return 0; } }
        public int BaseVertex { get { return 0; } }
    }

    public sealed class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection() : base(new ModelMeshPart[0]) { }
    }

    public sealed class ModelMesh
    {
        internal ModelMesh() { }
        public string Name { get { return ""; } }
        public BoundingSphere BoundingSphere { get { return new BoundingSphere(); } }
        /// <summary>
        /// Each read builds a new empty collection, so two reads never give the same object.
        /// </summary>
        public ModelMeshPartCollection MeshParts { get { return new ModelMeshPartCollection(); } }
        public VertexBuffer VertexBuffer { get { return new VertexBuffer(null, 0, 0); } }
        public void Draw() { }
    }

    public sealed class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection() : base(new ModelMesh[0]) { }
    }

    public sealed class Model
    {
        internal Model() { Meshes = new ModelMeshCollection(); }
        public ModelMeshCollection Meshes { get; private set; }
    }
}
