/*
 * Draws each frame either in 3D with shadows or as a flat 2D view, chosen by Dimensions. In 3D
 * with shadows on, it builds and caches a shadow occlusion texture in three passes. The first pass
 * writes camera-space linear depth for the board, pieces and scene into depthTexture. The second
 * renders the pieces' depth from the frontYellow light into shadowMap. The third is a full-screen
 * pass that combines the two into shadowOcclusion, exposed as ShadowMap. The resolved flag keeps
 * that texture until Unresolve or SetShadows clears it. PostInit must run after the other services
 * are registered, and LoadContent must create the targets before the first Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Pwned
{
    /// <summary>
    /// Per-frame renderer. The constructor registers it as the IPwnedRender service. It starts
    /// disabled and hidden, so nothing is drawn until its Enabled and Visible properties turn
    /// it on.
    /// </summary>
    public class RenderComponent : DrawableGameComponent, IPwnedRender
    {
        IPwnedCamera cameraManager;
        IPwnedPiece pieceManager;
        IPwnedScene scene;
        IPwnedBoard board;
        IPwnedLight light;
        IPwnedLight lightManager;
        /// <summary>
        /// Gives the light positions and directions for the shadow view and receives spotlight
        /// changes.
        /// </summary>
        IPwnedBloom bloom;
        IPwnedSkybox skybox;
        IPwnedCursor cursor;
        SpriteBatch spriteBatch;

        /// <summary>
        /// Side in pixels of the square light-space map and its depth buffer; the same value goes
        /// to the shader as g_vShadowMapSize.
        /// </summary>
        public const int ShadowMapSize = 2048;

        /// <summary>
        /// oldDS holds the device's own depth buffer while a pass swaps in dsBuffer (ShadowMapSize
        /// square) or dsBuffer2 (back-buffer size), so each render target is paired with a depth
        /// buffer of its size; each pass puts oldDS back when it ends.
        /// </summary>
        DepthStencilBuffer oldDS;
        DepthStencilBuffer dsBuffer;
        DepthStencilBuffer dsBuffer2;

        /// <summary>
        /// depthTexture holds linear camera depth, shadowMap holds depth seen from the light,
        /// shadowOcclusion holds the per-pixel shadow term, and disabledShadowOcclusion is a 1x1
        /// target cleared to white when shadows are not wanted.
        /// </summary>
        RenderTarget2D depthTexture;
        RenderTarget2D shadowMap;
        RenderTarget2D shadowOcclusion;
        RenderTarget2D disabledShadowOcclusion;

        /// <summary>
        /// Returns the occlusion result (shadowOcclusion or the white 1x1), not the light-space
        /// shadowMap; it is null until the first 3D Draw with the board visible.
        /// </summary>
        public Texture2D ShadowMap { get { return bigMapResolved; } }

        Texture2D bigMapResolved;

        /// <summary>
        /// True once shadowOcclusion has been built; while true, Draw skips all three shadow passes
        /// and reuses the last texture, even if the camera or pieces have changed.
        /// </summary>
        bool resolved = false;

        Effect depthEffect;
        Effect shadowMapEffect;

        FullScreenQuad fullScreenQuad;

        Settings.DimensionsEnum dimensions;

        /// <summary>
        /// Camera matrices captured at the moment of the last resolve.
        /// </summary>
        Matrix activeCameraProjection;
        Matrix activeCameraView;

        Texture2D t;

        public RenderComponent(Game game): base(game) {
            this.Enabled = false;
            this.Visible = false;
            // XNA draws drawable components in ascending DrawOrder, so this value sets where the
            // renderer falls among them.
            DrawOrder = 1;
            game.Services.AddService(typeof(IPwnedRender), this);
        }

        /// <summary>
        /// Makes the next 3D Draw with shadows on and the board visible rebuild the occlusion
        /// texture.
        /// </summary>
        public void Unresolve(){
            resolved = false;
        }

        /// <summary>
        /// Bloom is read from settings on every Draw, so nothing needs storing here.
        /// </summary>
        public void SetBloom(Settings.BloomEnum value){ }
        public void SetSpotlight(Settings.SpotlightEnum value){ lightManager.SetSpotlight(value); }
        /// <summary>
        /// Draw reads the Shadows setting directly; clearing resolved makes switching shadows back
        /// on rebuild the texture instead of reusing an old one.
        /// </summary>
        public void SetShadows(Settings.ShadowsEnum value) { resolved = false; }

        /// <summary>
        /// Only Three takes the 3D path in Draw; any other value takes the 2D path.
        /// </summary>
        public Settings.DimensionsEnum Dimensions { 
            get {
                return dimensions;
            }
            set {
                dimensions = value;
            }
        }

        /// <summary>
        /// GetService yields null for a service that is not registered, so every service must exist
        /// before this runs, and this must run before the first Draw, or Draw dereferences null.
        /// </summary>
        public void PostInit()
        {
            cameraManager = (IPwnedCamera)Game.Services.GetService(typeof(IPwnedCamera));
            pieceManager = (IPwnedPiece)Game.Services.GetService(typeof(IPwnedPiece));
            board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
            scene = (IPwnedScene)Game.Services.GetService(typeof(IPwnedScene));
            light = (IPwnedLight)Game.Services.GetService(typeof(IPwnedLight));
            skybox = (IPwnedSkybox)Game.Services.GetService(typeof(IPwnedSkybox));
            lightManager = (IPwnedLight)Game.Services.GetService(typeof(IPwnedLight));
            bloom = (IPwnedBloom)Game.Services.GetService(typeof(IPwnedBloom));
            cursor = (IPwnedCursor)Game.Services.GetService(typeof(IPwnedCursor));
            boss = (IPwnedBoss)Game.Services.GetService(typeof(IPwnedBoss));
        }

        Vector2[] sampleOffsetsH = new Vector2[15];
        float[] sampleWeightsH = new float[15];

        Vector2[] sampleOffsetsV = new Vector2[15];
        float[] sampleWeightsV = new float[15];

        /// <summary>
        /// Reused buffers for frustum corners, so the resolve pass does not allocate; GetCorners
        /// fills eight corners, near plane first (0-3), then far plane (4-7).
        /// </summary>
        private Vector3[] frustumCornersVS = new Vector3[8];
        private Vector3[] frustumCornersWS = new Vector3[8];
        private Vector3[] frustumCornersLS = new Vector3[8];
        private Vector3[] farFrustumCornersVS = new Vector3[4];

        /// <summary>
        /// Releases the targets, buffers and sprite batch created in LoadContent; the effects
        /// belong to the content manager and are not disposed here.
        /// </summary>
        protected override void UnloadContent() {
            depthTexture.Dispose();
            dsBuffer.Dispose();
            shadowMap.Dispose();
            shadowOcclusion.Dispose();
            dsBuffer2.Dispose();
            disabledShadowOcclusion.Dispose();
            spriteBatch.Dispose();
        }

        protected override void LoadContent()
        {
            depthEffect = Game.Content.Load<Effect>("Shaders\\Depth");
            shadowMapEffect = Game.Content.Load<Effect>(@"Shaders\ShadowMap");
            spriteBatch = new SpriteBatch(GraphicsDevice);

            int backBufferWidth = GraphicsDevice.PresentationParameters.BackBufferWidth;
            int backBufferHeight = GraphicsDevice.PresentationParameters.BackBufferHeight;

            // depthTexture and shadowOcclusion take the back-buffer size read at load time, while
            // shadowMap is ShadowMapSize square.
            depthTexture = new RenderTarget2D(GraphicsDevice, backBufferWidth, backBufferHeight, 1, XNAUtil.DepthSurfaceFormat(), MultiSampleType.None, 0, RenderTargetUsage.DiscardContents);

            dsBuffer = new DepthStencilBuffer(GraphicsDevice, ShadowMapSize, ShadowMapSize, GraphicsDevice.DepthStencilBuffer.Format, MultiSampleType.None, 0);
            dsBuffer2 = new DepthStencilBuffer(GraphicsDevice, backBufferWidth, backBufferHeight, GraphicsDevice.DepthStencilBuffer.Format, MultiSampleType.None, 0);

            shadowMap = new RenderTarget2D(GraphicsDevice, ShadowMapSize, ShadowMapSize, 1, XNAUtil.DepthSurfaceFormat(), MultiSampleType.None, 0, RenderTargetUsage.DiscardContents);
            shadowOcclusion = new RenderTarget2D(GraphicsDevice, backBufferWidth, backBufferHeight, 1, SurfaceFormat.Color, MultiSampleType.None, 0, RenderTargetUsage.DiscardContents);

            disabledShadowOcclusion = new RenderTarget2D(GraphicsDevice, 1, 1, 1, SurfaceFormat.Color, MultiSampleType.None, 0, RenderTargetUsage.DiscardContents);

            fullScreenQuad = new FullScreenQuad(GraphicsDevice);
        }

        /// <summary>
        /// Frame entry point; the 3D path may run the shadow passes and then draws the models, and
        /// the 2D path only draws flat models.
        /// </summary>
        public override void Draw(GameTime gameTime) {

            if(dimensions == Settings.DimensionsEnum.Three){
                // The previous frame ends with alpha blend and test turned on for the pieces, so
                // opaque drawing state is restored first.
                Game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
                Game.GraphicsDevice.RenderState.DepthBufferEnable = true;
                Game.GraphicsDevice.RenderState.AlphaBlendEnable = false;
                Game.GraphicsDevice.RenderState.AlphaTestEnable = false;

                cursor.FirstPass(gameTime);
                boss.FirstPass(gameTime);
                GraphicsDevice.Clear(Color.Black);
                if(board.Visible){
                    // The shadow passes run only when the cache is stale and shadows are on;
                    // otherwise the last occlusion texture is reused.
                    if(!resolved && Pwned.Settings().Shadows == Settings.ShadowsEnum.On){
                        activeCameraProjection = cameraManager.ActiveCamera.Projection;
                        activeCameraView = cameraManager.ActiveCamera.View;

                        Game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
                        Game.GraphicsDevice.RenderState.DepthBufferEnable = true;
                        Game.GraphicsDevice.RenderState.AlphaBlendEnable = false;
                        Game.GraphicsDevice.RenderState.AlphaTestEnable = false;

                        oldDS = Game.GraphicsDevice.DepthStencilBuffer;
                        // dsBuffer2 matches depthTexture's back-buffer size.
                        Game.GraphicsDevice.DepthStencilBuffer = dsBuffer2;

                        GraphicsDevice.SetRenderTarget(0, depthTexture);
                        // Clearing colour to 1 gives pixels that no geometry covers the largest
                        // depth value.
                        GraphicsDevice.Clear(ClearOptions.Target, new Vector4(1.0f), 1.0f, 0);
                        GraphicsDevice.Clear(ClearOptions.DepthBuffer, new Vector4(1.0f), 1.0f, 0);

                        depthEffect.CurrentTechnique = depthEffect.Techniques[@"LinearDepth"];
                        depthEffect.Parameters[@"g_matView"].SetValue(activeCameraView);
                        depthEffect.Parameters[@"g_matProj"].SetValue(activeCameraProjection);
                        depthEffect.Parameters[@"g_fFarClip"].SetValue(24);
                        GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;
                        board.DrawDepthMap(depthEffect);
                        pieceManager.DrawDepthMap(depthEffect);
                        scene.DrawDepthMap(depthEffect);

                        // The light pass uses dsBuffer, the depth buffer sized for the 2048 square
                        // map.
                        Game.GraphicsDevice.SetRenderTarget(0, shadowMap);
                        Game.GraphicsDevice.DepthStencilBuffer = dsBuffer;
                        Game.GraphicsDevice.Clear(ClearOptions.Target, Color.White, 1.0f, 0);
                        Game.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1.0f, 0); 

                        Game.GraphicsDevice.SetRenderTarget(0, shadowMap);
                        Game.GraphicsDevice.Clear(ClearOptions.Target, new Vector4(1.0f), 1.0f, 0);
                        Game.GraphicsDevice.Clear(ClearOptions.DepthBuffer, new Vector4(1.0f), 1.0f, 0);

                        // The light looks from its position along its direction, so lookAt is
                        // position plus direction.
                        Vector3 lookAt = lightManager.Position[(int)LightComponent.LightName.frontYellow] + lightManager.Direction[(int)LightComponent.LightName.frontYellow];

                        float size = 22;
                        Matrix shadowMatrix = Matrix.CreateLookAt(lightManager.Position[(int)LightComponent.LightName.frontYellow], lookAt, Vector3.Up);
                        // An orthographic box 22 units wide and tall, spanning depth from 22
                        // behind the light to 22 in front of it.
                        Matrix shadowSpace = Matrix.CreateOrthographic(size, size, -size, size);
                        GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

                        shadowMapEffect.CurrentTechnique = shadowMapEffect.Techniques[@"GenerateShadowMap"];
                        shadowMapEffect.Parameters[@"g_matViewProj"].SetValue(shadowMatrix * shadowSpace);
                        shadowMapEffect.Parameters[@"g_fFarClip"].SetValue(24);
                        // Only the pieces are drawn into the light's map, so only pieces cast
                        // shadows.
                        pieceManager.DrawDepthMap(shadowMapEffect);

                        // The occlusion pass draws at back-buffer size, so dsBuffer2 is swapped
                        // back in below.
                        Game.GraphicsDevice.SetRenderTarget(0, shadowOcclusion);
                        shadowMapEffect.CurrentTechnique = shadowMapEffect.Techniques[@"CreateShadowTerm3x3PCF"];
                        shadowMapEffect.Parameters[@"g_matInvView"].SetValue(Matrix.Invert(activeCameraView));
                        // The same light view-projection used to build shadowMap is passed in, so
                        // lookups line up with what was written.
                        shadowMapEffect.Parameters[@"g_matLightViewProj"].SetValue(shadowMatrix * shadowSpace);
                        Game.GraphicsDevice.DepthStencilBuffer = dsBuffer2;

                        // Corners 4-7 are the far plane; after the view transform they give the
                        // shader the four view-space far corners of TinyFrustum.
                        cameraManager.ActiveCamera.TinyFrustum.GetCorners(frustumCornersWS);

                        Matrix view = cameraManager.ActiveCamera.View;
                        Vector3.Transform(frustumCornersWS, ref view, frustumCornersVS);
                        for (int i = 0; i < 4; ++i)
                            farFrustumCornersVS[i] = frustumCornersVS[i + 4];
                        shadowMapEffect.Parameters[@"g_vFrustumCornersVS"].SetValue(farFrustumCornersVS);

                        shadowMapEffect.Parameters[@"ShadowMap"].SetValue(shadowMap.GetTexture());
                        shadowMapEffect.Parameters[@"DepthTexture"].SetValue(depthTexture.GetTexture());
                        shadowMapEffect.Parameters[@"g_vOcclusionTextureSize"].SetValue(new Vector2(shadowOcclusion.Width, shadowOcclusion.Height));
                        shadowMapEffect.Parameters[@"g_vShadowMapSize"].SetValue(new Vector2(ShadowMapSize, ShadowMapSize));

                        shadowMapEffect.Begin(SaveStateMode.None);
                        shadowMapEffect.CurrentTechnique.Passes[0].Begin();

                        // A single full-screen quad runs the 3x3 PCF technique once per screen
                        // pixel.
                        fullScreenQuad.Draw(GraphicsDevice);

                        shadowMapEffect.CurrentTechnique.Passes[0].End();
                        shadowMapEffect.End();

                        // Unsetting the target returns drawing to the back buffer, and the
                        // occlusion texture is taken from shadowOcclusion after this.
                        Game.GraphicsDevice.SetRenderTarget(0, null);

                        bigMapResolved = shadowOcclusion.GetTexture(); 

                        GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

                        Game.GraphicsDevice.DepthStencilBuffer = oldDS;

                        // Later frames reuse bigMapResolved until Unresolve or SetShadows clears
                        // this flag.
                        resolved = true;
                    }
                    // With shadows off or rank and file shown, ShadowMap is replaced by a uniform
                    // white 1x1 texture; this runs on every such frame and leaves resolved
                    // unchanged.
                    if(Pwned.Settings().Shadows == Settings.ShadowsEnum.Off || board.ShowingRankAndFile){
                        oldDS = Game.GraphicsDevice.DepthStencilBuffer;
                        // dsBuffer stands in while the tiny target is cleared.
                        Game.GraphicsDevice.DepthStencilBuffer = dsBuffer;
                        GraphicsDevice.SetRenderTarget(0, disabledShadowOcclusion);
                        GraphicsDevice.Clear(ClearOptions.Target, Color.White, 1.0f, 0);
                        GraphicsDevice.SetRenderTarget(0, null);
                        bigMapResolved = disabledShadowOcclusion.GetTexture();
                        Game.GraphicsDevice.DepthStencilBuffer = oldDS;
                    }
                    Game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
                    Game.GraphicsDevice.RenderState.DepthBufferEnable = true;
                    Game.GraphicsDevice.RenderState.AlphaBlendEnable = false;
                    Game.GraphicsDevice.RenderState.AlphaTestEnable = false;
                    skybox.DrawModel();
                    if(Pwned.Settings().Scene != Settings.Scenes.Off){
                        // The scene is skipped entirely when its setting is Off; the board is
                        // always drawn.
                        scene.DrawModel(@"DrawWithShadowMap");
                    }
                    board.DrawModel(@"DrawWithShadowMap");
                    if(Pwned.Settings().Bloom == Settings.BloomEnum.On){
                        bloom.DrawModel(gameTime);
                    }
                    // Pieces are drawn last with alpha blend and test on, after all opaque
                    // geometry; the next Draw turns these off again.
                    Game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
                    Game.GraphicsDevice.RenderState.DepthBufferEnable = true;
                    Game.GraphicsDevice.RenderState.AlphaBlendEnable = true;
                    Game.GraphicsDevice.RenderState.AlphaTestEnable = true;
                    pieceManager.DrawModel(gameTime);
                }
                if(t != null){
                    spriteBatch.Begin();
                    spriteBatch.Draw(t, Vector2.Zero, Color.White);
                    spriteBatch.End();
                }
            }else{
                // The 2D path runs the same state reset and FirstPass calls but does no shadow
                // work.
                Game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
                Game.GraphicsDevice.RenderState.DepthBufferEnable = true;
                Game.GraphicsDevice.RenderState.AlphaBlendEnable = false;
                Game.GraphicsDevice.RenderState.AlphaTestEnable = false;

                cursor.FirstPass(gameTime);
                boss.FirstPass(gameTime);
                GraphicsDevice.Clear(Color.Black);
                if(board.Visible){
                    scene.Draw2DModel();
                    board.Draw2DModel();
                    pieceManager.Draw2DModel(gameTime);
                }
            }
            base.Draw(gameTime);
        }

        /// <summary>
        /// Set in PostInit; FirstPass is called on it every frame in both paths.
        /// </summary>
        private IPwnedBoss boss;
    }
}
