/*
 * Describes a vertex that holds only a position: one Vector3, declared by a single element at
 * stream 0, offset 0, with usage Position and usage index 0. SizeInBytes is 12, three 4-byte
 * floats, and must match that element layout.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Pwned
{
    public struct VertexPosition
    {
        public Vector3 Position;
        public static readonly VertexElement[] VertexElements =
            new VertexElement[] 
            { 
                new VertexElement(	0, 
					                0, 
					                VertexElementFormat.Vector3, 
					                VertexElementMethod.Default, 
					                VertexElementUsage.Position, 
					                0
					                // byte usageIndex
                                ),
            };

        public static readonly int SizeInBytes = sizeof(float) * 3;

        public VertexPosition(Vector3 position)
        {
            this.Position = position;
        }
    }
}
