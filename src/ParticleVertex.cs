/*
 * Vertex layout for capture particles, carrying position, velocity, a colour and a time value per
 * point.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pwned
{
    /// <summary>
    /// Vertex layout used for the capture particle effects.
    /// </summary>
    public struct ParticleVertex
    {
        /// <summary>
        /// 32 bytes = 12 (Position) + 12 (Velocity) + 4 (Color) + 4 (Time), matching the element
        /// offsets below.
        /// </summary>
        public const int SizeInBytes = 32;
        public Vector3 Position;
        public Vector3 Velocity;
        public Color Random;
        public float Time;

        /// <summary>
        /// Velocity is exposed to the shader through the Normal usage and Time through
        /// TextureCoordinate 0. The offsets 0, 12, 24 and 28 follow the field order.
        /// </summary>
        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 24, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 28, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };
    }
}
