/*
 * Base for 3D objects, with a lazily built world matrix. The Scale, Rotation and Position setters
 * mark the matrix stale, and reading World rebuilds it from rotation, position and yrot whenever
 * it is marked stale.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pwned
{
    /// <summary>
    /// GameObject is the base class for all three dimensional objects in the chess application.
    /// </summary>
    public class GameObject
    {
        public Model model;
        public bool alive = true;
        protected Vector3 position = Vector3.Zero;
        protected Vector3 rotation = Vector3.Zero;
        protected float scale = 1;
        /// <summary>
        /// Dirty flag checked by World; starts true so the first read always builds the matrix.
        /// </summary>
        protected bool needUpdateWorld = true;
        protected Matrix worldMatrix;
        private float yrot = 0;

        public float Scale
        {
            get { return scale; }
            set
            {
                scale = value;
                needUpdateWorld = true;
            }
        }

        public Vector3 Rotation
        {
            get { return rotation; }
            set
            {
                rotation = value;
                needUpdateWorld = true;
            }
        }

        public Vector3 Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
                needUpdateWorld = true;
            }
        }

        public Matrix World
        {
            get
            {
                if (needUpdateWorld)
                {
                    UpdateWorld();
                }

                return worldMatrix;
            }      
        }

        public float Yrot
        {
            get
            {
                return yrot;
            }
            set
            {
                yrot = value;
            }
        }

        private void UpdateWorld()
        {
            // The position is rotated about the Y axis by yrot before translation, so yrot swings
            // the object around the world origin rather than turning it in place. Scale is not
            // applied to the matrix here.
            Vector3 newpos = Vector3.Transform(position, Matrix.CreateRotationY(yrot));
            worldMatrix = Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z) * Matrix.CreateTranslation(newpos);
        }
    }
}
