/*
 * Draws a 3D sword model as the game's mouse cursor by rendering it into a small offscreen target
 * and then drawing that image as a sprite at an eased screen position. Update moves a world
 * position toward the board's mouse target and a screen position toward CursorPos, and folds three
 * decaying spin, revolve and rotate animations into worldMatrix. FirstPass must run before Draw in
 * a frame: it fills sceneRenderTarget using a private depth buffer and sets passed, and Draw shows
 * that image only while no overlay is visible, then clears the flag. PostInit must run after the
 * other services are registered, because Update and Draw dereference them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
namespace Pwned
{
    class CursorComponent : DrawableGameComponent, IPwnedCursor
    {
        #region Fields
        /// <summary>
        /// Side length in pixels of every offscreen surface; the sprite scales of 0.5, 0.75 and 1.0
        /// in ApplyPostprocess give an on-screen cursor of 128, 192 or 256 pixels.
        /// </summary>
        private const int CursorSize = 256;
        SpriteBatch spriteBatch;
        IPwnedCamera cameraManager;
        /// <summary>
        /// World-space position of the model, eased toward board.TargetMouse each Update and used
        /// as the look-at point of the cursor's own camera.
        /// </summary>
        Vector3 thisWorld = Vector3.Zero;
        Vector3 rotation = Vector3.Zero;
        /// <summary>
        /// curPos is the requested screen position; currentCurPos is the eased position the sprite
        /// is actually drawn at.
        /// </summary>
        Vector2 curPos;
        Vector2 currentCurPos = Vector2.Zero;
        Model cursorModel;
        Effect effect;
        Matrix worldMatrix;
        IPwnedPiece piece;
        IPwnedBoard board;
        IPwnedSkybox skybox;

        /// <summary>
        /// For each animation, the amount is the remaining angle in radians, counted toward zero at
        /// the velocity in radians per second.
        /// </summary>
        bool spining = false;
        float spinVelocity = 0f;
        float spinAmount = 0f;

        bool revolving = false;
        float revolveVelocity = 0f;
        float revolveAmount = 0f;

        bool rotating = false;
        float rotateVelocity = 0f;
        float rotateAmount = 0f;

        IPwnedRender render;
        RenderTarget2D normalDepthRenderTarget;
        RenderTarget2D sceneRenderTarget;
        Effect postprocessEffect;
        /// <summary>
        /// Set by FirstPass and cleared by Draw, so the sprite is only drawn on frames whose scene
        /// target was refreshed.
        /// </summary>
        bool passed;
        /// <summary>
        /// Holds the device's own depth buffer while FirstPass swaps in dsBuffer, so it can be put
        /// back afterwards.
        /// </summary>
        DepthStencilBuffer oldDS;
        DepthStencilBuffer dsBuffer;
        /// <summary>
        /// Eye offset of 3.5 units straight above the model, used by both draw methods to build a
        /// private view.
        /// </summary>
        Vector3 camPos;
        IPwnedLight lightManager;

        IPwnedMessageBox messagebox;
        IPwnedHelp help;
        IPwnedStats stats;
        IPwnedNetworkBusy busy;
        IPwnedHistory history;
        Texture2D feedbackTexture;
        IPwnedError error;
        RenderTarget2D feedbackTarget;
        IPwnedCredits credits;
        #endregion

        /// <summary>
        /// The cursor starts hidden and disabled until Activate is called, and registers itself as
        /// the IPwnedCursor service; DrawOrder 999 places its Draw after components with a lower
        /// order.
        /// </summary>
        public CursorComponent(Game game)
            : base(game)
        {
            camPos = new Vector3(0, 3.5f, 0); 
            this.Visible = false;
            this.Enabled = false;

            game.Services.AddService(typeof(IPwnedCursor), this);
            this.DrawOrder = 999;
        }

        /// <summary>
        /// Resolves every service that Update and Draw use; GetService returns null for a service
        /// not yet added, so this must run once all of them are registered.
        /// </summary>
        public void PostInit()
        {
            cameraManager = (IPwnedCamera)Game.Services.GetService(typeof(IPwnedCamera));
            piece = (IPwnedPiece)Game.Services.GetService(typeof(IPwnedPiece));
            board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
            skybox = (IPwnedSkybox)Game.Services.GetService(typeof(IPwnedSkybox));
            render = (IPwnedRender)Game.Services.GetService(typeof(IPwnedRender));
            lightManager = (IPwnedLight)Game.Services.GetService(typeof(IPwnedLight));
            messagebox = (IPwnedMessageBox)Game.Services.GetService(typeof(IPwnedMessageBox));
            help = (IPwnedHelp)Game.Services.GetService(typeof(IPwnedHelp));
            stats = (IPwnedStats)Game.Services.GetService(typeof(IPwnedStats));
            history = (IPwnedHistory)Game.Services.GetService(typeof(IPwnedHistory));
            busy = (IPwnedNetworkBusy)Game.Services.GetService(typeof(IPwnedNetworkBusy));
            error = (IPwnedError)Game.Services.GetService(typeof(IPwnedError));
            credits = (IPwnedCredits)Game.Services.GetService(typeof(IPwnedCredits));

            // Starts the requested position off the top-left of the screen; because currentCurPos
            // starts at zero, the first frames ease from (0,0) toward it.
            curPos = new Vector2(-100);
        }

        #region Getters/Setters
        public Vector2 CursorPos
        {
            get { return curPos; }
            set { curPos = value; }
        }

        /// <summary>
        /// Writes both positions, so the cursor jumps to the new place with no easing.
        /// </summary>
        public Vector2 ForceCursorPos
        {
            set { curPos = value; currentCurPos = value; }
        }
        #endregion

        #region Methods
        public void Activate()
        {
            Enabled = true;
            Visible = true;
                                            
        }

        public void Deactivate()
        {
            Enabled = false;
            Visible = false;
        }

        /// <summary>
        /// Adds to the current values rather than resetting them, so calls stack: two quick calls
        /// leave about 4π to spin off, at about 24 rad/s.
        /// </summary>
        public void Spin()
        {
            spining = true;
            spinAmount += MathHelper.TwoPi;
            spinVelocity += 12f;
        }

        /// <summary>
        /// Resets the revolution to one full positive turn, discarding any revolution still in
        /// progress.
        /// </summary>
        public void Revolve()
        {
            revolving = true;
            revolveAmount = MathHelper.TwoPi;
            revolveVelocity = 12f;//Reset revolution velocity to 12
        }

        /// <summary>
        /// Negative amount and velocity select the second branch in Update, which counts the angle
        /// up from -2π toward zero.
        /// </summary>
        public void RevolveB()
        {
            revolving = true;
            revolveAmount = -MathHelper.TwoPi;
            revolveVelocity = -12f;//Reset revolution velocity to -12
        }

        public void RevolveStop()
        {
            revolving = false;
            revolveAmount = 0;
            revolveVelocity = 0; 
        }

        /// <summary>
        /// TwoPi / 0.5 is 4π, so this gives two full turns of roll.
        /// </summary>
        public void Rotate()
        {
            rotating = true;
            rotateAmount = (MathHelper.TwoPi / 0.5f);
            rotateVelocity = 12;//Reset rotation velocity to 12
        }
        #endregion

        protected override void LoadContent()
        {
            ContentManager content = Game.Content;

            effect = content.Load<Effect>(@"Shaders\cursor");


            spriteBatch = new SpriteBatch(GraphicsDevice);

            cursorModel = content.Load<Model>(@"Models\sword");

            postprocessEffect = Game.Content.Load<Effect>(@"Shaders\PostprocessEffect");

            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            // A depth buffer matching the 256×256 targets, using the device's depth format and
            // multisample settings, so FirstPass can pair it with sceneRenderTarget.
            dsBuffer = new DepthStencilBuffer(GraphicsDevice,
                CursorSize, CursorSize, GraphicsDevice.DepthStencilBuffer.Format,
                                             pp.MultiSampleType, pp.MultiSampleQuality);
            normalDepthRenderTarget = new RenderTarget2D(GraphicsDevice, CursorSize, CursorSize, 1, XNAUtil.DepthSurfaceFormat(), pp.MultiSampleType, pp.MultiSampleQuality);
            sceneRenderTarget = new RenderTarget2D(GraphicsDevice, CursorSize, CursorSize, 1, SurfaceFormat.Color, pp.MultiSampleType, pp.MultiSampleQuality);
            feedbackTarget = new RenderTarget2D(GraphicsDevice, CursorSize, CursorSize, 1, SurfaceFormat.Bgr32, pp.MultiSampleType, pp.MultiSampleQuality, RenderTargetUsage.PreserveContents);
	        feedbackTexture = new ResolveTexture2D(GraphicsDevice, CursorSize, CursorSize, 0, SurfaceFormat.Bgr32);
        }

        protected override void UnloadContent()
        {
            normalDepthRenderTarget.Dispose();
            sceneRenderTarget.Dispose();
            dsBuffer.Dispose();
            feedbackTarget.Dispose();
            feedbackTexture.Dispose();
            spriteBatch.Dispose();
        }

        public override void Update(GameTime gameTime)
        {
            // Each frame the step is elapsed milliseconds × remaining distance × 0.05 along the
            // direction; at a distance of 2 and 16 ms that is 1.6 units. Within 0.05 the position
            // snaps, which also keeps Normalize away from a zero vector.
            if (Vector3.Distance(thisWorld, board.TargetMouse) > 0.05f)
            {
                Vector3 move = board.TargetMouse - thisWorld;
                float length = move.Length();
                move.Normalize();
                thisWorld += move * (float)gameTime.ElapsedGameTime.Milliseconds * (length) * 0.05f;
            }
            else
            {
                thisWorld = board.TargetMouse;
            }

            #region Set Cursor Movement
            // Same easing in screen pixels with a 0.01 factor: 100 pixels away at 16 ms moves 16
            // pixels. Within 2 pixels it snaps to curPos.
            if (Vector2.Distance(curPos, currentCurPos) > 2.0f)
            {
                Vector2 move = curPos - currentCurPos;
                float length = move.Length();
                move.Normalize();
                currentCurPos += move * (float)gameTime.ElapsedGameTime.Milliseconds * (length) * 0.01f;
            }
            else
            {
                currentCurPos = curPos;
            }
            #endregion

            #region Set Cursor Movement
            // The base orientation follows the camera's rotation: pitch by 90° plus a roll of
            // -135° offset by the camera angle.
            float rotOffset = cameraManager.Rot + MathHelper.PiOver2;
            Quaternion Rotation = Quaternion.CreateFromYawPitchRoll(0, MathHelper.PiOver2, (-3.0f * MathHelper.PiOver4) + rotOffset);

            if (spining)
            {
                // Velocity drops by 1 rad/s each second but is held at 0.1 or more, so the
                // remaining angle always reaches zero. A single Spin of 2π at 12 rad/s ends in
                // roughly half a second.
                spinAmount -= spinVelocity * (float)(gameTime.ElapsedGameTime.TotalSeconds);

                spinVelocity -= 1.0f * (float)(gameTime.ElapsedGameTime.TotalSeconds);
                if (spinVelocity < 0.1f)
                    spinVelocity = 0.1f;


                if (spinAmount < 0)
                {
                    spining = false;
                    spinAmount = 0;
                    spinVelocity = 0;
                }
            }
            else
            {
                spinAmount = 0;
            }

            if (revolving)
            {
                revolveAmount -= revolveVelocity * (float)(gameTime.ElapsedGameTime.TotalSeconds);
                // The sign of the velocity picks the direction. Positive counts the amount down to
                // zero; negative, from RevolveB, counts it up, with the velocity held at -0.1 or
                // less.
                if (revolveVelocity > 0)
                {
                    revolveVelocity -= 1.0f * (float)(gameTime.ElapsedGameTime.TotalSeconds);
                    if (revolveVelocity < 0.1f)
                        revolveVelocity = 0.1f;

                    if (revolveAmount < 0)
                    {
                        revolving = false;
                        revolveAmount = 0;
                        revolveVelocity = 0;
                    }
                }
                else
                {
                    revolveVelocity += 1.0f * (float)(gameTime.ElapsedGameTime.TotalSeconds);
                    if (revolveVelocity > -0.1f)
                        revolveVelocity = -0.1f;

                    if (revolveAmount > 0)
                    {
                        revolving = false;
                        revolveAmount = 0;
                        revolveVelocity = 0;
                    }
                }
            }
            else
            {
                revolveAmount = 0;
            }

            if (rotating)
            {
                rotateAmount -= rotateVelocity * (float)(gameTime.ElapsedGameTime.TotalSeconds);

                rotateVelocity -= 1.0f * (float)(gameTime.ElapsedGameTime.TotalSeconds);
                if (rotateVelocity < 0.1f)
                    rotateVelocity = 0.1f;


                if (rotateAmount < 0)
                {
                    rotating = false;
                    rotateAmount = 0;
                    rotateVelocity = 0;
                }
            }
            else
            {
                rotateAmount = 0;
            }

            // Revolve becomes yaw, spin becomes pitch and rotate becomes roll; each is zero when
            // idle, so the effect is then the identity.
            Quaternion RotationEffect = Quaternion.CreateFromYawPitchRoll(revolveAmount, spinAmount, rotateAmount);


            // The animation rotation is applied within the camera-based base rotation, and then
            // the model is translated to its eased world position.
            worldMatrix = Matrix.Identity * Matrix.CreateFromQuaternion(Rotation * RotationEffect) * Matrix.CreateTranslation(thisWorld);
            #endregion
        }

        /// <summary>
        /// Draws the model with the NormalDepth technique into whatever target is currently set. It
        /// uses the same private camera as DrawModel but without the camera-angle rotation, and a
        /// far plane of 8.
        /// </summary>
        public void DrawNormalDepthMap(GameTime gameTime)
        {            
            effect.CurrentTechnique = effect.Techniques["NormalDepth"];
            effect.Parameters["World"].SetValue(worldMatrix);            
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), 1.0f, 1f, 8f);

            // The eye looks straight down -Y, so an up vector along Y would be parallel to the
            // view direction; the Z component keeps CreateLookAt well defined.
            Vector3 CameraUp = new Vector3(0, 1, 1);
            CameraUp.Normalize();
            Matrix view = Matrix.CreateLookAt(thisWorld + camPos, thisWorld, CameraUp);
            effect.Parameters["View"].SetValue(view);
            effect.Parameters["Projection"].SetValue(projection);

            foreach (ModelMesh mesh in cursorModel.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    meshPart.Effect = effect;
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Draws the rendered cursor image centred on currentCurPos, since the origin is half the
        /// texture size. It scales by resolution: 0.5 for Low, 0.75 for Med and full size
        /// otherwise.
        /// </summary>
        public void ApplyPostprocess()
        {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

            Texture2D outlineTex = sceneRenderTarget.GetTexture();
            if (XNAUtil.Resolution == ResolutionEnum.Low)
            {
                spriteBatch.Draw(outlineTex, currentCurPos, null, Color.White, 0.0f, new Vector2(outlineTex.Width, outlineTex.Height) / 2.0f, 0.5f, SpriteEffects.None, 0);
            }
            else if (XNAUtil.Resolution == ResolutionEnum.Med)
            {
                spriteBatch.Draw(outlineTex, currentCurPos, null, Color.White, 0.0f, new Vector2(outlineTex.Width, outlineTex.Height) / 2.0f, 0.75f, SpriteEffects.None, 0);
            }
            else
            {
                spriteBatch.Draw(outlineTex, currentCurPos, null, Color.White, 0.0f, new Vector2(outlineTex.Width, outlineTex.Height) / 2.0f, 1.0f, SpriteEffects.None, 0);
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Binds the private depth buffer before the 256×256 target, then unbinds the target and
        /// restores the original buffer so later screen drawing uses the device's depth buffer
        /// again.
        /// </summary>
        public void FirstPass(GameTime gameTime)
        {
            oldDS = Game.GraphicsDevice.DepthStencilBuffer;
            Game.GraphicsDevice.DepthStencilBuffer = dsBuffer;
            passed = true;

            Game.GraphicsDevice.SetRenderTarget(0, sceneRenderTarget);

            // Transparent black leaves zero alpha around the model, so the AlphaBlend sprite shows
            // only the sword.
            Game.GraphicsDevice.Clear(Color.TransparentBlack);
            DrawModel(gameTime);

            Game.GraphicsDevice.SetRenderTarget(0, null);
            Game.GraphicsDevice.DepthStencilBuffer = oldDS;
        }

        /// <summary>
        /// While any overlay is visible the sprite is skipped and passed stays set, so the cursor
        /// is hidden under message boxes, help, stats and similar screens.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (!messagebox.Visible && !help.Visible && !error.Visible && !stats.Visible && !history.Visible && !busy.Visible && !credits.Visible && passed)
            {
                ApplyPostprocess();
                passed = false;
            }
        }

        /// <summary>
        /// Renders the textured, shadowed model from a private camera above it. The view is rotated
        /// about Z by the camera angle and the projection's far plane is 10. Depth is turned on and
        /// blending off for this opaque pass.
        /// </summary>
        public void DrawModel(GameTime gameTime)
        {
            effect.CurrentTechnique = effect.Techniques["Textured"];
            Game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            Game.GraphicsDevice.RenderState.DepthBufferEnable = true;

            Game.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            Game.GraphicsDevice.RenderState.AlphaTestEnable = false;

            effect.Parameters["ShadowMap"].SetValue(render.ShadowMap);
            
            effect.Parameters["xCameraPos"].SetValue(thisWorld + camPos);
            effect.Parameters["xSpecularPower"].SetValue(16f);

            int width = sceneRenderTarget.Width;
            int height = sceneRenderTarget.Height;
            // Passes the target size, which is 256×256 here, to the shader.
            effect.Parameters["g_vRTDimensions"].SetValue(new Vector2(width, height));

            Vector3 CameraUp = new Vector3(0, 1, 1);
            CameraUp.Normalize();
            Matrix view = Matrix.CreateLookAt(thisWorld + camPos, thisWorld, CameraUp);
            float rotOffset = cameraManager.Rot + MathHelper.PiOver2;
            view *= Matrix.CreateRotationZ(rotOffset);
            

            Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), 1.0f, 1f, 10.0f);
            
            effect.Parameters["World"].SetValue(worldMatrix);
            effect.Parameters["View"].SetValue(view);
            effect.Parameters["Projection"].SetValue(projection);
            // targetOn is true only when the target light's direction has a negative Y component.
            if (lightManager.Direction[(int)LightComponent.LightName.target].Y < 0)
            {
                effect.Parameters["targetOn"].SetValue(true);
            }
            else
            {
                effect.Parameters["targetOn"].SetValue(false);
            }
            effect.Parameters["xLightPosition"].SetValue(lightManager.Position);

            
            
            // Replaces the model's loaded effects with this shared effect before drawing each
            // mesh, so the technique and parameters set above are the ones used.
            foreach (ModelMesh mesh in cursorModel.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    meshPart.Effect = effect;                    
                }
                mesh.Draw();
            }
        }
    }
}
