/*
 * Chess piece model that tracks its square, destination square, colour and type, along with a
 * pickup flag that only accepts changes in 3D mode. Explode prepares a capture effect. It samples
 * every fourth vertex of the piece model into a particle array and a matching smoke array, sets
 * per-particle velocities according to the chosen capture animation, and uploads the particles to
 * a dynamic point vertex buffer. It then sets explode and resets explodeTime.
 */
using System;
using Pwned.Chess;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pwned
{
    /// <summary>
    /// GamePiece is the base class for all three dimensional chess pieces
    /// </summary>
    public class GamePiece : GameObject
    {
        private PlayerColor color;
        private int square;
        private int destSquare;

        //Explode stuff
        public bool explode = false;
        public float explodeTime;
        /// <summary>
        /// Default effect length; Explode resets length to this value, and the spiral animations
        /// then raise it to 2500.
        /// </summary>
        public static float explodeDuration = 2000;
        public float length = 2000;
        public ParticleVertex[] particles;
        public ParticleVertex[] sparticles;
        public DynamicVertexBuffer vertexBuffer;
        public bool initialized;
        public Settings.CaptureAnimationEnum animation;
        public VertexBuffer particleVertexBuffer, smokeVertexBuffer;
        private bool pickup = false;

        public PieceType PieceType { get; set; }
        /// <summary>
        /// Assignments are ignored unless the player's settings use three dimensions, so in 2D the
        /// flag keeps its current value.
        /// </summary>
        public bool Pickup
        {
            get
            {
                return pickup;
            }
            set
            {
                if (Pwned.Settings().Dimensions == Settings.DimensionsEnum.Three)
                    pickup = value;
            }
        }
        public double PickupTime { get; set; }

        public void Explode(GraphicsDevice gd, GameTime gameTime, PlayerIndex player)
        {
            Settings.CaptureAnimationEnum animation = Pwned.SettingsFor(player).CaptureAnimation;
            Random random;
            if (animation == Settings.CaptureAnimationEnum.Random)
            {
                random = new Random();
                // Next(1, 4) excludes the upper bound, so one of the enum values 1, 2 or 3 is
                // chosen.
                animation =(Settings.CaptureAnimationEnum)random.Next(1, 4);
            }
            this.animation = animation;
            this.length = GamePiece.explodeDuration;
            int particleCount = 0;
            foreach (ModelMesh mesh in model.Meshes)
            {
                 foreach (ModelMeshPart part in mesh.MeshParts)
                 {
                     particleCount += part.NumVertices;
                 }
            }
            // Integer division plus one always leaves room for the sampled vertices. With 10
            // vertices there are 10/4 + 1 = 3 slots, and sampling takes vertices 0, 4 and 8. With
            // 8 vertices there are 3 slots but only 2 are filled, and the last stays default.
            particleCount /= 4;
            particleCount += 1;

            // The smoke and particle vertex buffers are only allocated in this method; the
            // particles themselves go into vertexBuffer further down.
            smokeVertexBuffer = new VertexBuffer(gd, particleCount * ParticleVertex.SizeInBytes, BufferUsage.WriteOnly);
            particleVertexBuffer = new VertexBuffer(gd, particleCount * ParticleVertex.SizeInBytes, BufferUsage.WriteOnly);
            particles = new ParticleVertex[particleCount];
            sparticles = new ParticleVertex[particleCount];
            int i2 = 0, j = 0;
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    int stride = part.VertexStride;
                    int vertexCount = part.NumVertices;
                    // The part's raw vertex bytes are copied out so that positions can be read
                    // regardless of the vertex type.
                    byte[] data = new byte[stride * vertexCount];
                    // The part's vertices start at its own offset in the mesh's shared buffer.
                    mesh.VertexBuffer.GetData(part.StreamOffset + part.BaseVertex * stride, data, 0, data.Length, 1);
                    for (int i = 0; i < data.Length; i += stride)
                    {
                        // j cycles 0, 1, 2, 3, and only 0 takes a vertex, so every fourth vertex
                        // becomes a particle. Because j is not reset between parts, the sampling
                        // rhythm carries on from one part into the next.
                        if (j == 0)
                        {
                            j = 1;
                            // The first three floats of each vertex are read as its position,
                            // which assumes position is at offset 0 in the vertex layout.
                            float x = BitConverter.ToSingle(data, i);
                            float y = BitConverter.ToSingle(data, i + 4);
                            float z = BitConverter.ToSingle(data, i + 8);
                            // The model-space vertex is scaled and offset by the piece's Position;
                            // the piece's rotation is not applied.
                            particles[i2].Position = Position + new Vector3(x, y, z) * Scale;
                            sparticles[i2].Position = particles[i2].Position;
                            // Smoke particles always move straight out from the piece's centre at
                            // speed 0.4, whatever the animation.
                            sparticles[i2].Velocity = Vector3.Normalize(sparticles[i2].Position - Position) * .4f;
                            sparticles[i2].Time = 0;
                            particles[i2].Time = 0;
                            if (animation == Settings.CaptureAnimationEnum.Gravity)
                            {
                                // Gravity: particles move outward slowly, and their vertical part
                                // is made non-positive and ten times smaller, so they drift
                                // downward.
                                particles[i2].Velocity = Vector3.Normalize(particles[i2].Position - Position) / 100;
                                particles[i2].Velocity.Y = -Math.Abs(particles[i2].Velocity.Y / 10);
                            }
                            else if (animation == Settings.CaptureAnimationEnum.SpiralOut || animation == Settings.CaptureAnimationEnum.SpiralIn)
                            {
                                // Spiral animations start with no velocity and run 2500 instead of
                                // the default length.
                                particles[i2].Velocity = Vector3.Zero;
                                this.length = 2500;
                            }
                            else
                            {
                                // All other animations send particles outward at one eighth unit
                                // speed.
                                particles[i2].Velocity = Vector3.Normalize(particles[i2].Position - Position) / 8;
                            }
                            i2++;
                        }
                        else if (j == 3){
                            j = 0;
                        }
                        else
                        {
                            j++;
                        }
                    }
                }
            }
            int size = ParticleVertex.SizeInBytes * particles.Length;
            this.vertexBuffer = new DynamicVertexBuffer(gd, size, BufferUsage.WriteOnly | BufferUsage.Points);
            this.vertexBuffer.SetData<ParticleVertex>(0, particles, 0, particles.Length, ParticleVertex.SizeInBytes, SetDataOptions.NoOverwrite);
            // Setting explode and zeroing explodeTime marks the start of the effect.
            explode = true;
            explodeTime = 0;
        }

        public int DestSquare
        {
            get
            {
                return destSquare;
            }
            set
            {
                destSquare = value;
            }
        }

        public int Square
        {
            get
            {
                return square;
            }
            set
            {
                square = value;
            }
        }

        public PlayerColor Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }
    }
}
