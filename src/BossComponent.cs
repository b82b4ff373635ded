/*
 * Renders a star model into a small square off-screen render target with its own depth buffer,
 * then draws that texture as a sprite in a corner of the title-safe area. Update eases the star's
 * position toward the board's TargetMouse, decays three optional rotation angles, and builds
 * worldMatrix for the next render. FirstPass renders the star and sets the passed flag; Draw
 * composites only when that flag is set and then clears it, so FirstPass must run before Draw in
 * the same frame. PostInit resolves the camera, light, check, status bar and board services and
 * only then enables and shows the component.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using Microsoft.Xna.Framework.Net;
using Pwned.Chess;
using Game = Microsoft.Xna.Framework.Game;

namespace Pwned
{
    class BossComponent : DrawableGameComponent, IPwnedBoss
    {
        /// <summary>
        /// Width and height of both the off-screen render target and its depth buffer; the two must
        /// stay equal in size for the target to be usable.
        /// </summary>
        private const int starSize = 96;
        SpriteBatch spriteBatch;
        Model star;
        Effect effect;
        /// <summary>
        /// oldDS keeps the device's own depth buffer while FirstPass renders with dsBuffer, so it
        /// can be put back afterwards.
        /// </summary>
        DepthStencilBuffer oldDS, dsBuffer;
        RenderTarget2D sceneRenderTarget;
        /// <summary>
        /// Set by FirstPass when the star was rendered this frame and cleared by Draw, so a texture
        /// is composited only on frames that actually produced one.
        /// </summary>
        bool passed;
        /// <summary>
        /// Current world position of the star, eased toward board.TargetMouse in Update and used
        /// both for the translation and as the camera target.
        /// </summary>
        Vector3 thisWorld;
        /// <summary>
        /// Offset of the star's private camera from the star: straight above it by 1.25 units.
        /// </summary>
        Vector3 camPos;
        IPwnedCamera cameraManager;
        Matrix worldMatrix;
        IPwnedLight lightManager;
        IPwnedBoard board;
        Texture2D specMap;
        IPwnedStatusBar status;
        IPwnedCheck check;
        bool spining;
        float spinVelocity;
        float spinAmount;
        bool revolving;
        float revolveVelocity;
        float revolveAmount;
        bool rotating;
        float rotateVelocity;
        float rotateAmount;

        /// <summary>
        /// Starts disabled and invisible until PostInit runs; the high DrawOrder makes it draw
        /// after components with lower values.
        /// </summary>
        public BossComponent(Game game)
            : base(game)
        {
            Enabled = false;
            Visible = false;
            camPos = new Vector3(0,1.25f,0);
            game.Services.AddService(typeof(IPwnedBoss), this);
            DrawOrder = 999;
        }

        /// <summary>
        /// Must be called after every service it looks up has been registered, since each is
        /// fetched once and cached here.
        /// </summary>
        public void PostInit()
        {
            cameraManager = (IPwnedCamera)Game.Services.GetService(typeof(IPwnedCamera));
            lightManager = (IPwnedLight)Game.Services.GetService(typeof(IPwnedLight));
            check = (IPwnedCheck)Game.Services.GetService(typeof(IPwnedCheck));
            status = (IPwnedStatusBar)Game.Services.GetService(typeof(IPwnedStatusBar));
            board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));

            Enabled = true;
            Visible = true;
        }

        protected override void LoadContent()
        {
            ContentManager content = Game.Content;
            effect = content.Load<Effect>("Shaders\\star");
            spriteBatch = new SpriteBatch(GraphicsDevice);
            star = content.Load<Model>("Models\\star");
            specMap = content.Load<Texture2D>("flare2");

            // The depth buffer copies the back buffer's depth format and multisampling so it can
            // be paired with the render target below.
            PresentationParameters pp =
                GraphicsDevice.PresentationParameters;

            // Create a depth buffer for the off-screen target.
            dsBuffer =
                new DepthStencilBuffer(
                    GraphicsDevice,
                    starSize,
                    starSize,
                    GraphicsDevice.DepthStencilBuffer.Format,
                    pp.MultiSampleType,
                    pp.MultiSampleQuality);

            // Create the off-screen RenderTarget. Important to match
            // dimensions and multisampling parameters of the depth buffer.
            sceneRenderTarget = new RenderTarget2D(GraphicsDevice, starSize,
                starSize, 1, SurfaceFormat.Color,
                pp.MultiSampleType, pp.MultiSampleQuality);
        }

        protected override void UnloadContent()
        {
            // Only the objects created here are disposed; the loaded effect, model and texture
            // belong to the ContentManager.
            sceneRenderTarget.Dispose();
            dsBuffer.Dispose();
            spriteBatch.Dispose();
        }

        /// <summary>
        /// Runs only when this player is the boss or a boss battle is on. It swaps in the private
        /// depth buffer, renders the star into the off-screen target, then sets render target 0
        /// back to the back buffer and restores the saved depth buffer, in that order.
        /// </summary>
        public void FirstPass(GameTime gameTime)
        {
            if (Pwned.IsBoss || board.BossBattle)
            {
                oldDS = Game.GraphicsDevice.DepthStencilBuffer;
                Game.GraphicsDevice.DepthStencilBuffer = dsBuffer;
                passed = true;
                Game.GraphicsDevice.SetRenderTarget(0, sceneRenderTarget);
                // Clearing to transparent black leaves everything outside the star fully
                // transparent, so the alpha-blended sprite in ApplyPostprocess shows only the
                // star.
                Game.GraphicsDevice.Clear(Color.TransparentBlack);
                DrawModel(gameTime);
                Game.GraphicsDevice.SetRenderTarget(0, null);
                Game.GraphicsDevice.DepthStencilBuffer = oldDS;
            }
        }

        public override void Update(GameTime gameTime)
        {
            {
                // The step grows with both elapsed milliseconds and remaining distance: at
                // distance 1 and 16 ms the star moves 1 × 16 × 1 × 0.05 = 0.8 units toward the
                // target. Within 0.05 units it snaps exactly onto the target.
                if (Vector3.Distance(thisWorld, board.TargetMouse) > .05f){
                    Vector3 diff = board.TargetMouse - thisWorld;
                    float len = diff.Length();
                    diff.Normalize();
                    thisWorld += diff * (float)gameTime.ElapsedGameTime.Milliseconds * len * .05f;
                }else{
                    thisWorld = board.TargetMouse;
                }
                // The base yaw follows the camera's Rot offset by a quarter turn, so the star
                // keeps the same orientation relative to the view.
                float rot = cameraManager.Rot + MathHelper.PiOver2;
                Quaternion baseq = Quaternion.CreateFromYawPitchRoll(-rot, 0, 0);
                // While spinning, the angle counts down by velocity × seconds, and velocity loses
                // 1 per second but never drops below 0.1. That floor keeps the angle moving until
                // it passes zero, at which point all three spin values reset.
                if (spining){
                    spinAmount -= spinVelocity * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    spinVelocity -= 1.0f * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (spinVelocity < .1f){
                        spinVelocity = .1f;
                    }
                    if (spinAmount < 0){
                        spining = false;
                        spinAmount = 0f;
                        spinVelocity = 0f;
                    }
                }else{
                    spinAmount = 0;
                }
                // Revolving works in both directions. A positive velocity counts the angle down
                // until it goes below zero, while a negative velocity counts it up until it goes
                // above zero. In either case the velocity's size shrinks by 1 per second toward a
                // floor of 0.1.
                if (revolving){
                    revolveAmount -= revolveVelocity * (float)gameTime.ElapsedGameTime.TotalSeconds;

                    if (revolveVelocity > 0){
                        revolveVelocity -= 1.0f * (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if (revolveVelocity < .1f){
                            revolveVelocity = .1f;
                        }
                        if (revolveAmount < 0){
                            revolving = false;
                            revolveAmount = 0f;
                            revolveVelocity = 0f;
                        }
                    }else{
                        revolveVelocity += 1.0f * (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if (revolveVelocity > -.1f){
                            revolveVelocity = -.1f;
                        }
                        if (revolveAmount > 0){
                            revolving = false;
                            revolveAmount = 0f;
                            revolveVelocity = 0f;
                        }
                    }
                }else{
                    // Inactive motions hold their angle at zero so they add no rotation to the
                    // world matrix.
                    revolveAmount = 0;
                }
                if (rotating){
                    rotateAmount -= rotateVelocity * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    rotateVelocity -= 1.0f * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (rotateVelocity < .1f){
                        rotateVelocity = .1f;
                    }
                    if (rotateAmount < 0){
                        rotating = false;
                        rotateAmount = 0f;
                        rotateVelocity = 0f;
                    }
                }else{
                    rotateAmount = 0;
                }

                // The angles map as yaw = revolve, pitch = spin and roll = rotate.
                Quaternion q = Quaternion.CreateFromYawPitchRoll(revolveAmount, spinAmount, rotateAmount);
                // The extra rotation q is composed with the camera-based yaw before translating to
                // thisWorld.
                worldMatrix = Matrix.Identity * Matrix.CreateFromQuaternion(baseq * q) * Matrix.CreateTranslation(thisWorld);
            }
        }

        /// <summary>
        /// Draws the star into whatever render target is current, which is the off-screen target
        /// when called from FirstPass. Its camera sits at thisWorld + camPos looking down at the
        /// star, and the view is rolled about Z by the same camera-based angle that Update uses.
        /// </summary>
        public void DrawModel(GameTime gameTime)
        {
            effect.CurrentTechnique = effect.Techniques["Textured"];

            // Depth testing and writing are on and blending is off, so the model draws opaque with
            // correct self-occlusion.
            Game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            Game.GraphicsDevice.RenderState.DepthBufferEnable = true;
            Game.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            Game.GraphicsDevice.RenderState.AlphaTestEnable = false;
            effect.Parameters["xCameraPos"].SetValue(thisWorld + camPos);
            effect.Parameters["xSpecularPower"].SetValue(1.1f);
            effect.Parameters["xSpecularMap"].SetValue(specMap);
            // sin(t)/π swings between about -0.318 and 0.318 with a period of 2π seconds, which
            // moves the specular highlight back and forth over time.
            float mov = (float)(Math.Sin(gameTime.TotalGameTime.TotalSeconds) / Math.PI);
            effect.Parameters["xSpecularOffset"].SetValue(mov);

            int width = sceneRenderTarget.Width;
            int height = sceneRenderTarget.Height;
            effect.Parameters["g_vRTDimensions"].SetValue(new Vector2(width,height));

            // The up vector cannot be pure Y because the camera looks straight down the Y axis,
            // and CreateLookAt needs an up vector that is not parallel to the view direction.
            Vector3 upDir = new Vector3(0, 1, 1);
            upDir.Normalize();
            Matrix view =
                Matrix.CreateLookAt(
                    thisWorld + camPos,
                    thisWorld,
                    upDir);
            float rot = cameraManager.Rot + MathHelper.PiOver2;
            view *= Matrix.CreateRotationZ(rot);
            // An aspect ratio of 1 matches the square target, and the near and far planes at 1 and
            // 10 bracket the camera's distance of 1.25 from the star.
            Matrix projection =
                Matrix.CreatePerspectiveFieldOfView(
                    MathHelper.ToRadians(45.0f), 1.0f, 1f, 10f);
            effect.Parameters["World"].SetValue(worldMatrix);
            effect.Parameters["View"].SetValue(view);
            effect.Parameters["Projection"].SetValue(projection);
            // The shader's target light is switched on only while the target light's direction
            // points downward (negative Y).
            if (lightManager.Direction[(int)LightComponent.LightName.target].Y < 0)
            {
                effect.Parameters["targetOn"].SetValue(true);
            }
            else
            {
                effect.Parameters["targetOn"].SetValue(false);
            }
            effect.Parameters["xLightPosition"].SetValue(lightManager.Position);
            // Every mesh part is given this effect before each draw, replacing the model's own
            // effects.
            foreach (ModelMesh mesh in star.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    meshPart.Effect = effect;
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Composites the star only on frames where FirstPass rendered it, then clears the flag.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            {
                    if (passed)
                    {
                        ApplyPostprocess();
                        passed = false;
                    }
            }
        }

        public void ApplyPostprocess()
        {
            // Sprite positions are centres, because the origin passed to Draw is the texture
            // centre. At scale 0.5 with a 96-pixel texture, the top-left sprite is centred 24
            // pixels in from the safe area's left and top edges.
            Rectangle safeArea = GraphicsDevice.Viewport.TitleSafeArea;
            Texture2D sourceTexture = sceneRenderTarget.GetTexture();

            float scale = 1.0f;
            // Low resolution draws at half size and Med at three quarters; any other setting keeps
            // full size.
            if (XNAUtil.Resolution == ResolutionEnum.Low)
            {
                scale = 0.5f;
            }else if (XNAUtil.Resolution == ResolutionEnum.Med)
            {
                scale = 0.75f;
            }
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            // The two cases are independent, so the star can appear at both the top-left and
            // bottom-right corners in the same frame.
            if (Pwned.IsBoss)
            {
                Vector2 pos = new Vector2(safeArea.Left + sourceTexture.Width * scale / 2, safeArea.Top + sourceTexture.Height * scale / 2);
                if (check.Visible)
                {
                    // Moves the sprite down by the status box height while the check display is
                    // visible.
                    pos.Y += status.Box.Height;
                }
                spriteBatch.Draw(sourceTexture, pos, null, Color.White, 0f, new Vector2(sourceTexture.Width, sourceTexture.Height) / 2, scale, SpriteEffects.None, 0f);
            }
            if (board.BossBattle)
            {
                Vector2 pos = new Vector2(safeArea.Right - sourceTexture.Width * scale / 2, safeArea.Bottom - sourceTexture.Height * scale / 2);
                if(status.Visible){
                    // Lifts the sprite above the status bar while it is visible.
                    pos.Y -= status.Box.Height;
                }
                spriteBatch.Draw(sourceTexture, pos, null, Color.White, 0f, new Vector2(sourceTexture.Width, sourceTexture.Height) / 2, scale, SpriteEffects.None, 0f);
            }
            spriteBatch.End();

        }
    }
}
