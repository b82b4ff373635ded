/*
 * Keeps five spotlights as parallel arrays indexed by LightName, and the renderer reads those
 * arrays through the array properties. The constructor registers the component as the IPwnedLight
 * service and sets default values. PostInit must run after that to fetch the camera, render and
 * board services, because Update reads board. SetCameraPosition places three accent lights around
 * the camera, while AnimateTargetTo and Update move the aim of the target light at a speed set by
 * the spotlight setting. View, Projection and ViewProjection build matrices from the frontYellow
 * light, and every change through SetTarget or SetPosition recomputes that light's direction.
 */
using Microsoft.Xna.Framework;

namespace Pwned
{
    internal class LightComponent : GameComponent, IPwnedLight
    {

        //Number of lights
        //For shader - so not global when game saves into beta file
        //lights must be hard coded
        public enum LightName
        {
            /// <summary>
            /// The order of these names is the array index used everywhere, and every array below
            /// holds exactly five slots, so adding a name means growing each array too.
            /// </summary>
            main, backBlue, backOrange, frontYellow, target
        }
        
        /// <summary>
        /// Each array slot belongs to the light whose LightName, cast to int, equals that index.
        /// </summary>
        private float[]     coneDecay   = new float[5];
        private float[]     coneAngle   = new float[5];
        private float[]     strength    = new float[5];
        private Vector3[]   position    = new Vector3[5];
        private Vector3[]   target      = new Vector3[5];
        private Vector3[]   direction   = new Vector3[5];
        private Vector3[]   color       = new Vector3[5];
        /// <summary>
        /// These are starting positions. SetCameraPosition later overwrites the backBlue,
        /// backOrange and frontYellow fields with values computed from the camera.
        /// </summary>
        private Vector3 mainLightPosition = new Vector3(0, 40, 0);
        private Vector3 targetLightPosition = new Vector3(0, 10, 0);
        private Vector3 backBluePosition = new Vector3(-5, 10, 20);
        private Vector3 backOrangePosition = new Vector3(5, 10, 20);
        private Vector3 frontYellowPosition = new Vector3(0, 10, -20);
        /// <summary>
        /// Every light starts aimed at this point.
        /// </summary>
        private Vector3 boardCenter = new Vector3(.1f, .1f, .1f);
        /// <summary>
        /// While true, each Update moves the target light's aim toward eventualTarget.
        /// eventualDistance is the gap measured when the move began, and it sets the speed for the
        /// whole trip.
        /// </summary>
        private bool animating = false;
        private Vector3 eventualTarget;
        private float eventualDistance;
        private Settings.SpotlightEnum spotType;
        private IPwnedRender render;
        private IPwnedBoard board;
        private IPwnedCamera camera;

        public void PostInit()
        {
            camera = (IPwnedCamera)Game.Services.GetService(typeof(IPwnedCamera));
            render = (IPwnedRender)Game.Services.GetService(typeof(IPwnedRender));
            board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
        }

        public void SetSpotlight(Settings.SpotlightEnum value)
        {
            spotType = value;
        }

        public LightComponent(Game game) : base(game) {
            // Update does nothing until the component is enabled from outside.
            Enabled = false; // Will enable when our game enables
            game.Services.AddService(typeof(IPwnedLight), this);

            //Default lighting params
            position[(int)LightName.main] = mainLightPosition;
            // SetTarget reads position[id], so the position has to be set first. For main, the
            // direction is Normalize((.1,.1,.1) - (0,40,0)), which points almost straight down.
            SetTarget((int)LightName.main, boardCenter);
            coneAngle[(int)LightName.main] = MathHelper.ToRadians(40);
            coneDecay[(int)LightName.main] = 80;

            strength[(int)LightName.main] = 1;
            color[(int)LightName.main] = new Vector3(1.0f, 1.0f, 1.0f);
            
            position[(int)LightName.backBlue] = backBluePosition;
            SetTarget((int)LightName.backBlue, boardCenter);
            coneAngle[(int)LightName.backBlue] = MathHelper.ToRadians(40);
            coneDecay[(int)LightName.backBlue] = 10;
            color[(int)LightName.backBlue] = new Vector3(0, 0.20f, 0.70f);
            strength[(int)LightName.backBlue] = 1;

            position[(int)LightName.backOrange] = backOrangePosition;
            SetTarget((int)LightName.backOrange, boardCenter);
            coneAngle[(int)LightName.backOrange] = MathHelper.ToRadians(40);
            coneDecay[(int)LightName.backOrange] = 10;
            color[(int)LightName.backOrange] = new Vector3(1, 0.70f, 0.0f);
            strength[(int)LightName.backOrange] = 1;
  
            position[(int)LightName.frontYellow] = frontYellowPosition;
            SetTarget((int)LightName.frontYellow, boardCenter);
            coneAngle[(int)LightName.frontYellow] = MathHelper.ToRadians(40);
            coneDecay[(int)LightName.frontYellow] = 10;
            color[(int)LightName.frontYellow] = new Vector3(1, 1, 0.8f);
            strength[(int)LightName.frontYellow] = 1;

            position[(int)LightName.target] = targetLightPosition;
            SetTarget((int)LightName.target, boardCenter);
            coneAngle[(int)LightName.target] = MathHelper.ToRadians(55);
            coneDecay[(int)LightName.target] = 809;
            color[(int)LightName.target] = new Vector3(0.70f, 0.60f, 0.20f);
            strength[(int)LightName.target] = .25f;
        }

        /// <summary>
        /// The camera position is flattened onto the XZ plane and turned into a signed angle from
        /// Vector3.Forward, which is (0,0,-1). The three accent lights are then placed from that
        /// angle.
        /// </summary>
        public void SetCameraPosition(Vector3 p)
        {
            // p is the position of the camera. Find out the spotlight direction.
            Vector3 dir = p;

            // dir keeps the full camera position, and p becomes the horizontal unit direction
            // only.
            p.Y = 0;
            p.Normalize();
            // Acos gives only 0..π, so flipping the sign when X < 0 spreads the angle over -π..π.
            // For a camera at (10,5,0), p is (1,0,0), the dot product is 0, and the angle is π/2.
            float angle = (float)System.Math.Acos(Vector3.Dot(Vector3.Forward, p));
            if (p.X < 0)
                angle *= -1;

            // The front light sits exactly at the camera.
            frontYellowPosition = dir;

            // Blue is placed 75° to one side of the camera's heading and orange 75° to the other.
            // Both sit 8 units from the vertical axis at the camera's height.
            Quaternion rot = Quaternion.CreateFromAxisAngle(Vector3.Up, -angle + MathHelper.ToRadians(75));
            backBluePosition = Vector3.Transform(Vector3.Forward, rot) * 8;
			backBluePosition.Y = frontYellowPosition.Y;
            
            Quaternion rot2 = Quaternion.CreateFromAxisAngle(Vector3.Up, -angle + MathHelper.ToRadians(-75));
            backOrangePosition = Vector3.Transform(Vector3.Forward, rot2) * 8;
	        backOrangePosition.Y = frontYellowPosition.Y;

            // SetPosition keeps each light's current target, so each light keeps facing its aim
            // point from its new spot.
            SetPosition((int)LightName.frontYellow, frontYellowPosition);
            SetPosition((int)LightName.backBlue, backBluePosition);
            SetPosition((int)LightName.backOrange, backOrangePosition);
        }

        /// <summary>
        /// Work happens only after AnimateTargetTo has set animating. During play the active
        /// player's spotlight setting decides how the light moves, and at other times the global
        /// setting decides.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (animating)
            {
                Settings.SpotlightEnum type;
                if (board.BoardState == BoardStates.Playing)
                {
                    type = Pwned.SettingsFor((PlayerIndex)board.ActivePlayerIndex).Spotlight;
                }
                else
                {
                    type = Pwned.Settings().Spotlight;
                }

                switch (type)
                {
                    case Settings.SpotlightEnum.Off:
                        
                        animating = false;
                        // With the spotlight Off, the light is aimed at (0,100,0) and then lifted
                        // to height 10 above the requested point.
                        SetTarget((int)LightName.target, new Vector3(0,100,0));
                        position[(int)LightName.target] = eventualTarget;
                        position[(int)LightName.target].Y = 10;
                        break;
                    case Settings.SpotlightEnum.Slow:
                        
                        // Once the aim is within 0.01 of the goal, it snaps there exactly and the
                        // animation ends.
                        if (Vector3.Distance(eventualTarget, target[(int)LightName.target]) < 0.01f)
                        {
                            
                            animating = false;
                            SetTarget((int)LightName.target, eventualTarget);
                            position[(int)LightName.target] = eventualTarget;
                            position[(int)LightName.target].Y = 10;
                        }
                        else
                        {
                            
                            Vector3 dir = eventualTarget - target[(int)LightName.target];
                            float remaining = dir.Length();
                            dir.Normalize();
                            // The step is a fraction of the starting gap scaled by frame time, so
                            // any trip takes about 800 ms. For example, a gap of 4 with a 16 ms
                            // frame gives a step of 0.08. Capping the step at remaining keeps the
                            // aim from passing the goal.
                            float step = MathHelper.Min(eventualDistance * (float)gameTime.ElapsedGameTime.Milliseconds / 800f, remaining);
                            SetTarget((int)LightName.target,
                                target[(int)LightName.target] +
                                   dir * step);
                            // The light hangs 10 units above its current aim point while it
                            // follows the aim.
                            position[(int)LightName.target] = target[(int)LightName.target];
                            position[(int)LightName.target].Y = 10;
                        }
                        break;
                    case Settings.SpotlightEnum.Fast:
                        
                        animating = false;
                        // Fast sets the position before SetTarget, so the direction is computed
                        // from the new position.
                        position[(int)LightName.target] = eventualTarget;
                        position[(int)LightName.target].Y = 10;
                        SetTarget((int)LightName.target, eventualTarget);
                        break;
                }
            }
        }

        //Render class gets lights from here
        public float[] ConeDecay
        {
            get { return coneDecay; }
        }

        public float[] ConeAngle
        {
            get { return coneAngle; }
        }

        public float[] Strength
        {
            get { return strength; }
        }

        public Vector3[] Direction
        {
            get { return direction; }
        }

        public Vector3[] Position
        {
            get { return position; }
        }

        public Vector3[] Color
        {
            get { return color; }
        }

        //Move a light if on directional spotlight
        public void AnimateTargetTo(Vector3 newTarget)
        {
            animating = true;
            eventualTarget = newTarget;
            eventualDistance = (target[(int)LightName.target] - eventualTarget).Length();
        }

        /// <summary>
        /// Position and target must differ, since a zero-length difference cannot be normalized
        /// into a direction.
        /// </summary>
        public void SetTarget(int id, Vector3 t)
        {
            target[id] = t;
            direction[id] = Vector3.Normalize(target[id] - position[id]);
        }

        public void SetPosition(int id, Vector3 t)
        {
           position[id] = t;
           direction[id] = Vector3.Normalize(target[id] - position[id]);
        }

        public Vector3 Glightpos
        {
            // The frontYellow light, which sits at the camera, is the source for View, Projection
            // and ViewProjection.
            get { return position[(int) LightName.frontYellow]; }
        }

        public Matrix View
        {
            get
            {
                Vector3 gLightPos = Glightpos;
                Matrix lightView = Matrix.CreateLookAt(gLightPos, gLightPos + direction[(int)LightName.frontYellow],
                                                       Vector3.Up);
                return lightView;
            }
        }

        /// <summary>
        /// A perspective frustum of 45°, aspect 1 and depth 2 to 23 is built from the light's
        /// viewpoint. Its eight corners are moved into a look-at frame placed at the origin and
        /// facing opposite the light. The extent of a box around those corners gives the
        /// orthographic width, height and ±depth. Only the box's size is used, not its centre, so
        /// the volume is centred on the view axis.
        /// </summary>
        public Matrix Projection
        {
            get
            {
                Matrix fromCenter = Matrix.CreateLookAt(Vector3.Zero, -direction[(int)LightName.frontYellow], Vector3.Up);
                Vector3 gLightPos= Glightpos;
                Matrix view = Matrix.CreateLookAt(gLightPos,gLightPos + direction[(int)LightName.frontYellow], Vector3.Up);
                BoundingFrustum bf =
                    new BoundingFrustum(view*Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), 1, 2, 23));
                Vector3[] pts = bf.GetCorners();

                // Transform the position to the light's view space
                for (int i = 0; i < pts.Length; i++)
                {
                    pts[i] = Vector3.Transform(pts[i], fromCenter);
                }

                // Build a bounding box from the extremes of the 
                // transformed frustum.
                BoundingBox bb = BoundingBox.CreateFromPoints(pts);
                float width = bb.Max.X - bb.Min.X;
                float height = bb.Max.Y - bb.Min.Y;
                float deepness = bb.Max.Z - bb.Min.Z;

                Matrix light_projection = Matrix.CreateOrthographic(width, height, -deepness, deepness);
                return light_projection;
            }
        }

        /// <summary>
        /// Repeats Projection's steps and then multiplies by the view. XNA uses row vectors, so the
        /// view is applied first. Any change to one of these two properties needs the same change
        /// in the other.
        /// </summary>
        public Matrix ViewProjection
        {
            get
            {
                Matrix fromCenter = Matrix.CreateLookAt(Vector3.Zero, -direction[(int)LightName.frontYellow], Vector3.Up);
                Vector3 gLightPos = Glightpos;
                Matrix view = Matrix.CreateLookAt(gLightPos, gLightPos + direction[(int)LightName.frontYellow], Vector3.Up);
                BoundingFrustum bf =
                    new BoundingFrustum(view * Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), 1, 2, 23));
                Vector3[] pts = bf.GetCorners();

                // Transform the position to the light's view space
                for (int i = 0; i < pts.Length; i++)
                {
                    pts[i] = Vector3.Transform(pts[i], fromCenter);
                }

                // Build a bounding box from the extremes of the 
                // transformed frustum.
                BoundingBox bb = BoundingBox.CreateFromPoints(pts);
                float width = bb.Max.X - bb.Min.X;
                float height = bb.Max.Y - bb.Min.Y;
                float deepness = bb.Max.Z - bb.Min.Z;

                Matrix light_projection = Matrix.CreateOrthographic(width, height, -deepness, deepness);
                return view * light_projection;
            }
        }
    }
}
