using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pwned
{
    /// <summary>
    /// A quad covering the whole screen, for full-screen shader passes such as the shadow term.
    /// Each vertex carries its clip-space position and the index 0..3 of its corner, in the order
    /// of the far frustum corners RenderComponent passes as g_vFrustumCornersVS: top-left,
    /// top-right, bottom-right, bottom-left.
    /// </summary>
    public class FullScreenQuad
    {
        struct QuadVertex
        {
            public Vector3 Position;
            public float Corner;

            /// <summary>
            /// A 12-byte Vector3 at offset 0 and the corner index as a float at offset 12.
            /// </summary>
            public const int SizeInBytes = 16;
            public static readonly VertexElement[] VertexElements = new VertexElement[]
            {
                new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
                new VertexElement(0, 12, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
            };

            public QuadVertex(float x, float y, int corner)
            {
                Position = new Vector3(x, y, 1);
                Corner = corner;
            }
        }

        VertexBuffer vertexBuffer;
        VertexDeclaration vertexDeclaration;

        public FullScreenQuad(GraphicsDevice graphicsDevice)
        {
            QuadVertex topLeft = new QuadVertex(-1, 1, 0);
            QuadVertex topRight = new QuadVertex(1, 1, 1);
            QuadVertex bottomRight = new QuadVertex(1, -1, 2);
            QuadVertex bottomLeft = new QuadVertex(-1, -1, 3);
            // Two clockwise triangles, the winding XNA draws front-facing.
            QuadVertex[] vertices = new QuadVertex[] { topLeft, topRight, bottomRight, topLeft, bottomRight, bottomLeft };
            vertexBuffer = new VertexBuffer(graphicsDevice, vertices.Length * QuadVertex.SizeInBytes, BufferUsage.WriteOnly);
            vertexBuffer.SetData(vertices);
            vertexDeclaration = new VertexDeclaration(graphicsDevice, QuadVertex.VertexElements);
        }

        /// <summary>
        /// Draws the quad with whatever effect pass the caller has begun.
        /// </summary>
        public void Draw(GraphicsDevice graphicsDevice)
        {
            graphicsDevice.VertexDeclaration = vertexDeclaration;
            graphicsDevice.Vertices[0].SetSource(vertexBuffer, 0, QuadVertex.SizeInBytes);
            graphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, 2);
        }
    }
}
