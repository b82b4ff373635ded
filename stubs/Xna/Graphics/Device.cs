// Stand-in for XNA 3.1's graphics device: no pixels. The adapter's display mode is 1280x720,
// the viewport follows the back buffer (or the render target set), TitleSafeArea is the centred
// 80% as on the Xbox, and Project/Unproject use XNA's formulas (dividing by w). Clears, draws
// and render states do nothing.
using System;
using Microsoft.Xna.Framework;
using N = System.Numerics;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Keeps only the sizes the game reads back: the viewport comes from the presentation
    /// parameters at construction and from each render target set on index 0, and all other device
    /// state is stored but never acted on.
    /// </summary>
    public enum DeviceType { Hardware = 1 }
    public enum DepthFormat { Depth24Stencil8 = 48 }
    public enum MultiSampleType { None = 0, FourSamples = 4 }
    public enum SurfaceFormat { Color = 1, Bgr32 = 2, Vector2 = 13 }
    public enum TextureUsage { None = 0 }
    public enum QueryUsages { None = 0 }
    public enum ResourceType { RenderTarget = 8 }
    [Flags] public enum ClearOptions { Target = 1, DepthBuffer = 2 }
    public enum CullMode { CullClockwiseFace = 2, CullCounterClockwiseFace = 3 }
    public enum Blend { Zero = 1, One = 2, SourceAlpha = 5, InverseSourceAlpha = 6 }
    public enum CompareFunction { Greater = 5 }
    public enum PrimitiveType { PointList = 1, TriangleList = 4 }

    public struct DisplayMode
    {
        internal DisplayMode(int width, int height) { Width = width; Height = height; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public SurfaceFormat Format { get { return SurfaceFormat.Bgr32; } }
    }

    public sealed class GraphicsAdapter
    {
        static readonly GraphicsAdapter adapter = new GraphicsAdapter();
        GraphicsAdapter() { }
        public static GraphicsAdapter DefaultAdapter { get { return adapter; } }
        /// <summary>
        /// Always 1280x720, whatever the screen; XNA reports the adapter's actual current desktop
        /// mode.
        /// </summary>
        public DisplayMode CurrentDisplayMode { get { return new DisplayMode(1280, 720); } }

        public bool CheckDeviceFormat(DeviceType deviceType, SurfaceFormat adapterFormat, TextureUsage usage,
            QueryUsages queryUsages, ResourceType resourceType, SurfaceFormat checkFormat)
        {
            // Reports every format combination as supported; XNA asks the driver and can answer
            // false.
            return true;
        }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
    }

    public sealed class RenderState
    {
        internal RenderState() { }
        public bool DepthBufferWriteEnable { get; set; }
        public bool DepthBufferEnable { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public bool AlphaTestEnable { get; set; }
        public bool PointSpriteEnable { get; set; }
        public float PointSizeMax { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public CompareFunction AlphaFunction { get; set; }
        public int ReferenceAlpha { get; set; }
        public CullMode CullMode { get; set; }
    }

    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public float AspectRatio { get { return Height == 0 ? 0 : (float)Width / Height; } }

        public Rectangle TitleSafeArea
        {
            get { return new Rectangle(X + Width / 10, Y + Height / 10, Width * 8 / 10, Height * 8 / 10); }
        }

        public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            N.Vector4 v = N.Vector4.Transform(source.V, (world * view * projection).m);
            if (Math.Abs(v.W - 1) > float.Epsilon) v /= v.W;
            return new Vector3((v.X + 1) * 0.5f * Width + X, (-v.Y + 1) * 0.5f * Height + Y, v.Z);
        }

        public Vector3 Unproject(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            N.Matrix4x4 inv;
            N.Matrix4x4.Invert((world * view * projection).m, out inv);
            N.Vector3 s = new N.Vector3((source.X - X) / Width * 2 - 1, -((source.Y - Y) / Height * 2 - 1), source.Z);
            N.Vector4 v = N.Vector4.Transform(s, inv);
            if (Math.Abs(v.W - 1) > float.Epsilon) v /= v.W;
            return new Vector3(v.X, v.Y, v.Z);
        }
    }

    public class DepthStencilBuffer : IDisposable
    {
        /// <summary>
        /// The width, height and multisample settings are dropped and only the format is kept;
        /// XNA's buffer also reports its Width and Height.
        /// </summary>
        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format,
            MultiSampleType multiSampleType, int multiSampleQuality)
        {
            Format = format;
        }

        public DepthFormat Format { get; private set; }
        public void Dispose() { }
    }

    public sealed class VertexStream
    {
        internal VertexStream() { }
        public void SetSource(VertexBuffer vb, int offsetInBytes, int vertexStride) { }
    }

    public sealed class VertexStreamCollection
    {
        readonly VertexStream stream = new VertexStream();
        internal VertexStreamCollection() { }
        /// <summary>
        /// Any index, even one out of range, returns the one shared stream; XNA keeps a separate
        /// stream for each index.
        /// </summary>
        public VertexStream this[int index] { get { return stream; } }
    }

    public class GraphicsDevice
    {
        readonly PresentationParameters pp;

        internal GraphicsDevice(PresentationParameters pp)
        {
            this.pp = pp;
            Viewport = BackBuffer();
            RenderState = new RenderState();
            Vertices = new VertexStreamCollection();
            DepthStencilBuffer = new DepthStencilBuffer(this, pp.BackBufferWidth, pp.BackBufferHeight,
                DepthFormat.Depth24Stencil8, pp.MultiSampleType, pp.MultiSampleQuality);
        }

        Viewport BackBuffer() { return new Viewport { Width = pp.BackBufferWidth, Height = pp.BackBufferHeight }; }

        public PresentationParameters PresentationParameters { get { return pp; } }
        public Viewport Viewport { get; set; }
        public DepthStencilBuffer DepthStencilBuffer { get; set; }
        public RenderState RenderState { get; private set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public VertexStreamCollection Vertices { get; private set; }

        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            if (renderTargetIndex == 0)
                Viewport = renderTarget == null ? BackBuffer() : new Viewport { Width = renderTarget.Width, Height = renderTarget.Height };
        }

        public void Clear(Color color) { }
        public void Clear(ClearOptions options, Vector4 color, float depth, int stencil) { }
        public void Clear(ClearOptions options, Color color, float depth, int stencil) { }
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { }
    }
}
