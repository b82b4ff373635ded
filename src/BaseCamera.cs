/*
 * Keeps a perspective camera whose matrices are rebuilt lazily: setters raise dirty flags and the
 * View, Projection and Frustum getters rebuild whatever is stale. Setting Position works
 * differently, because it calls SetTarget at once, which derives a target and a tilted up vector
 * from the position and builds the view matrix directly. Projection parameters are set only by
 * SetPerspectiveFoc, which must run before Projection or Frustum is read.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pwned
{
    public class BaseCamera
    {
        #region Fields
        private float fovy; // degrees
        private float aspectRatio;
        private float nearPlane;
        private float farPlane;

        // view params
        private Vector3 position;
        private Vector3 target;
        private Vector3 upVector;


        // view params
        private Vector3 defaultTarget;

        /// <summary>
        /// Dirty flags; the frustum flag is raised whenever view or projection is rebuilt, since
        /// the frustum is the product of both.
        /// </summary>
        protected bool needUpdateProjection;
        protected bool needUpdateFrustum;
        protected bool needUpdateView;

        // frustum
        protected Matrix projectionMatrix;
        protected Matrix viewMatrix;
        protected BoundingFrustum frustum;
        #endregion

        #region Properties

        IPwnedLight lightManager;
        public IPwnedInput pwnedInput;

        /// <summary>
        /// The input and light services must already be registered, otherwise GetService yields
        /// null for them.
        /// </summary>
        public BaseCamera(GameComponent game)
        {
            upVector = Vector3.Up;
            target = Vector3.Zero;
            defaultTarget = Vector3.Zero;

            this.lightManager = (IPwnedLight)game.Game.Services.GetService(typeof(IPwnedLight));
            this.pwnedInput = (IPwnedInput)game.Game.Services.GetService(typeof(IPwnedInput));
        }

        public Matrix Projection
        {
            get
            {
                if (needUpdateProjection)
                    UpdateProjection();
                
                return projectionMatrix;
            }
        }

        public void SetTarget()
        {
            // Positive when Z is above zero, or when Z is zero and X is negative; that makes
            // sign_angle -1 and flips the sign of the target's Z.
            float camera_angle_x = (float)Math.Atan2(position.Z, position.X);

            float dist_to_center = Vector3.Distance(position, Vector3.Zero);
            // Both factors fall from 1 as the camera moves out: delta_z is 1 at distance 7.2 and 0
            // at 15, and delta_y is 1 at height 1.2 and 0 at 16.2. For position (0, 6, 8),
            // distance 10 gives delta_z about 0.64, delta_y 0.68, sign_angle -1 and a target of
            // about (0, 2, 1.27).
            float delta_z = 1 - ((dist_to_center - 7.2f) / (15.0f - 7.2f));
            float delta_y = 1 - ((position.Y - 1.2f) / 15.0f);

            float camera_angle_z = (float)Math.Atan2(Position.Z, Position.X) + MathHelper.PiOver2;
            float sign_angle = 1;
            if (camera_angle_x > 0)
                sign_angle = -1;

            this.Target = new Vector3(position.X * delta_y * 0.45f,
                                      2f,
                                      sign_angle * position.Y * delta_z * -0.2f - 0.5f*sign_angle);
            
            //calculate up vector
            float angle = MathHelper.PiOver4;
            {
                // angulo entre o eixo-Y e a posição de observação
                float middle = (float)Math.Sqrt(Math.Pow(Position.X, 2) + Math.Pow(Position.Y, 2) + Math.Pow(Position.Z, 2));
                    
                    float alfa = (float)Math.Acos(Position.Y / middle);

                    // The tilt is π/4 with the camera straight overhead (alfa 0), 0 at the horizon
                    // (alfa π/2) and negative below it.
                    angle = (MathHelper.PiOver2 - alfa) / MathHelper.PiOver2 * MathHelper.PiOver4;
            }

            // Up is tilted about X, then turned about Y by the negated camera_angle_z; this
            // vector, not the UpVector field, goes into the view matrix.
            Vector3 up = Vector3.Transform(new Vector3(0.0f, 1.0f, 0.0f), Quaternion.CreateFromAxisAngle(Vector3.Right, angle));
            up.Normalize();
            Vector3 resultup = Vector3.Transform(up, Quaternion.CreateFromAxisAngle(Vector3.Up, -camera_angle_z));

            if (Pwned.Animating)
            {
                target = new Vector3(0.001f, 2.5f, 0.001f);
            }

            viewMatrix = Matrix.CreateLookAt(position, target, resultup);
            
            // Clearing the flag keeps View from calling UpdateView, which would swap in upVector,
            // until UpVector is set again.
            needUpdateView = false;
            needUpdateFrustum = true;
        }

        public Matrix View
        {
            get 
            {
                if (needUpdateView)
                    UpdateView();
                return viewMatrix;
            }
        }


        public BoundingFrustum Frustum
        {
            get
            {
                // The frustum multiplies both matrices, so each is brought up to date before
                // UpdateFrustum runs.
                if (needUpdateProjection)
                    UpdateProjection();
                if (needUpdateView)
                    UpdateView();
                if (needUpdateFrustum)
                    UpdateFrustum();
                return frustum;
            }
        }

        public BoundingFrustum TinyFrustum
        {
            get
            {
                // Built on every read from viewMatrix as it stands, without checking
                // needUpdateView, using near 1 and far 23.95 instead of the configured planes.
                return new BoundingFrustum(viewMatrix *
                                           Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(fovy),
                                                                               aspectRatio, 
                                                                               1.0f,
                                            23.95f)
                                            );
            }
        }


        protected virtual void UpdateFrustum()
        {
            frustum = new BoundingFrustum(viewMatrix * projectionMatrix);
            needUpdateFrustum = false;
        }

        public Vector3 Position
        {
            get { return position; }
            set
            {
                position = value;
                needUpdateFrustum = true;
                needUpdateView = true;
                SetTarget();
            }
        }

        /// <summary> O default Ž o eixo-y, mas pode ter orientaÁ„o diferente, se
        /// necess·rio.
        /// </summary>
        /// <value>The up vector.</value>
        public Vector3 UpVector
        {
            get { return upVector; }
            set
            {
                upVector = value;
                needUpdateFrustum = true;
                needUpdateView = true;
            }
        }


        public Vector3 RealUpVector
        {
            get
            {
                Vector3 dir = target - position;
                dir.Normalize();

                // Rotating the direction 90 degrees about Y and dropping its height gives a
                // horizontal side vector; the result is not normalised.
                Vector3 cross = Vector3.Transform(dir, Matrix.CreateRotationY(MathHelper.PiOver2));
                cross.Y = 0;

                // When the view direction is straight up or down, the side vector is zero, and so
                // is the result.
                return Vector3.Cross(dir, cross);
            }
        }

        public Vector3 Target
        {
            get { return target; }
            private set
            {
                target = value;
                needUpdateFrustum = true;
                needUpdateView = true;
            }
        }

        private Vector3 DefaultTarget
        {
            get { return defaultTarget; }
            set
            {
                defaultTarget = value;
            }
        }

        protected virtual void UpdateView()
        {
            viewMatrix = Matrix.CreateLookAt(position, target, upVector);

            needUpdateView = false;
            needUpdateFrustum = true;
        }
        #endregion

        #region Projection
        /// <summary>
        /// fovy is in degrees and is converted in UpdateProjection; this method only raises the
        /// projection flag.
        /// </summary>
        public void SetPerspectiveFoc(float fovy, float aspectRatio, float nearPlane, float farPlane)
        {
            this.fovy = fovy;
            this.aspectRatio = aspectRatio;
            this.nearPlane = nearPlane;
            this.farPlane = farPlane;
            needUpdateProjection = true;
        }

        protected virtual void UpdateProjection()
        {
            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(fovy), aspectRatio, nearPlane, farPlane);
            needUpdateProjection = false;
            needUpdateFrustum = true; // viewMatrix also..
        }
        #endregion
    }
}
