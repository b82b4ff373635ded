/*
 * Draws a cube textured with a cube map around the active camera as the scene background, and
 * points the lens flare's light to match the chosen sky. The constructor registers the component
 * as the IPwnedSkybox service; PostInit then looks up the camera and lens-flare services,
 * LoadContent builds the 36-vertex cube and loads the effect, and SetSkybox loads the cube
 * texture. DrawModel needs all of these done first: the camera and flare fields stay null until
 * PostInit, and the texture until SetSkybox.
 */
namespace Pwned
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    #region Skybox

    /// <summary>
    /// A DrawableGameComponent that represents the background skybox.
    /// </summary>
    internal class SkyboxComponent : DrawableGameComponent, IPwnedSkybox
    {
        // Buffer containing the corners of the skybox
        private VertexBuffer skyboxVertexBuffer;

        // Skybox texture
        private TextureCube skyboxTexture;

        // Skybox effect
        private Effect skyboxEffect;
        /// <summary>
        /// Describes the position-only vertex layout, set on the device before each draw.
        /// </summary>
        private VertexDeclaration skyboxVertexDeclaration;

        private IPwnedCamera cameraManager;

        private IPwnedLensFlare flare;

        /// <summary>
        /// Starts disabled and hidden; the IPwnedSkybox members forward Enabled and Visible to the
        /// component so they can be switched on through the service.
        /// </summary>
        public SkyboxComponent(Game game)
            : base(game)
        {
            this.Enabled = false;
            this.Visible = false;

            game.Services.AddService(typeof(IPwnedSkybox), this);
        }

        /// <summary>
        /// Create the vertexbuffer for the skybox.
        /// </summary>
        private void CreateSkyboxVertexBuffer()
        {
            // Corners of a cube spanning -2 to 2 on each axis, centered on the origin so that
            // translating it to the camera puts the viewer inside.
            Vector3 p1 = new Vector3(-2, -2, -2);
            Vector3 p2 = new Vector3(2, -2, -2);
            Vector3 p3 = new Vector3(-2, 2, -2);
            Vector3 p4 = new Vector3(2, 2, -2);
            Vector3 p5 = new Vector3(-2, -2, 2);
            Vector3 p6 = new Vector3(2, -2, 2);
            Vector3 p7 = new Vector3(-2, 2, 2);
            Vector3 p8 = new Vector3(2, 2, 2);

            // Each face is two triangles of three vertices, 6 × 2 × 3 = 36 in all, listed as a
            // plain triangle list without indices.
            VertexPosition[] vertices = new VertexPosition[36];

            int i = 0;

            // front
            vertices[i++] = new VertexPosition(p1);
            vertices[i++] = new VertexPosition(p3);
            vertices[i++] = new VertexPosition(p4);
            vertices[i++] = new VertexPosition(p1);
            vertices[i++] = new VertexPosition(p4);
            vertices[i++] = new VertexPosition(p2);

            // right
            vertices[i++] = new VertexPosition(p2);
            vertices[i++] = new VertexPosition(p4);
            vertices[i++] = new VertexPosition(p8);
            vertices[i++] = new VertexPosition(p2);
            vertices[i++] = new VertexPosition(p8);
            vertices[i++] = new VertexPosition(p6);

            // back
            vertices[i++] = new VertexPosition(p5);
            vertices[i++] = new VertexPosition(p8);
            vertices[i++] = new VertexPosition(p7);
            vertices[i++] = new VertexPosition(p5);
            vertices[i++] = new VertexPosition(p6);
            vertices[i++] = new VertexPosition(p8);

            // left
            vertices[i++] = new VertexPosition(p5);
            vertices[i++] = new VertexPosition(p7);
            vertices[i++] = new VertexPosition(p3);
            vertices[i++] = new VertexPosition(p5);
            vertices[i++] = new VertexPosition(p3);
            vertices[i++] = new VertexPosition(p1);

            // top
            vertices[i++] = new VertexPosition(p3);
            vertices[i++] = new VertexPosition(p7);
            vertices[i++] = new VertexPosition(p8);
            vertices[i++] = new VertexPosition(p3);
            vertices[i++] = new VertexPosition(p8);
            vertices[i++] = new VertexPosition(p4);

            // bottom
            vertices[i++] = new VertexPosition(p1);
            vertices[i++] = new VertexPosition(p6);
            vertices[i++] = new VertexPosition(p5);
            vertices[i++] = new VertexPosition(p1);
            vertices[i++] = new VertexPosition(p2);
            // The last slot, index 35, is written without incrementing i.
            vertices[i] = new VertexPosition(p6);

            // The size in bytes is 36 × VertexPosition.SizeInBytes; WriteOnly suits a buffer
            // filled once here and only read by the device.
            skyboxVertexBuffer = new VertexBuffer(Game.GraphicsDevice, vertices.Length * VertexPosition.SizeInBytes, BufferUsage.WriteOnly);
            skyboxVertexBuffer.SetData(vertices);
        }

        public TextureCube SkyboxTexture
        {
            get { return skyboxTexture; }
        }

        public void PostInit()
        {
            cameraManager = (IPwnedCamera)Game.Services.GetService(typeof(IPwnedCamera));
            flare = (IPwnedLensFlare)Game.Services.GetService(typeof(IPwnedLensFlare));
        }

        /// <summary>
        /// Load graphics resources.
        /// </summary>
        protected override void LoadContent()
        {
            ContentManager loader = Game.Content;

            skyboxEffect = loader.Load<Effect>(@"Shaders\skybox");

            CreateSkyboxVertexBuffer();
            skyboxVertexDeclaration = new VertexDeclaration(Game.GraphicsDevice, VertexPosition.VertexElements);
        }

        /// <summary>
        /// Loads the skybox texture and sets the matching light direction.
        /// </summary>
        public void SetSkybox(Settings.SkyboxEnum skybox)
        {
            // The asset name is the enum value's name under the Skybox folder; flare must already
            // be set by PostInit.
            skyboxTexture = Game.Content.Load<TextureCube>(@"Skybox\" + skybox);
            if (skybox == Settings.SkyboxEnum.Sunset)
            {
                flare.LightDirection = new Vector3(4.057585f, -1.420687f, 7.029866f);   // Sunset
            }
            else if (skybox == Settings.SkyboxEnum.CloudySunrise)
            {
                flare.LightDirection = new Vector3(-2.107642f, -0.658144f, -6.986098f); // CloudySunrise
            }
            else if (skybox == Settings.SkyboxEnum.ColdSky)
            {
                flare.LightDirection = new Vector3(1.785203f, -2.489534f, 6.513659f);   // ColdSky
            }
            else if (skybox == Settings.SkyboxEnum.FluffyWhite)
            {
                flare.LightDirection = new Vector3(2.498571f, -3.031168f, 6.043966f);   // FluffyWhite
            }
            else if (skybox == Settings.SkyboxEnum.PartlyCloudy)
            {
                flare.LightDirection = new Vector3(-3.536438f, -1.389445f, -6.169246f); // PartlyCloudy
            }
            else if (skybox == Settings.SkyboxEnum.BrightNight)
            {
                flare.LightDirection = new Vector3(-2.21226f, -2.894907f, -6.214335f);  // BrightNight
            }
            else
            {
                // Any other skybox gets a light pointing straight down the negative Y axis.
                flare.LightDirection = new Vector3(0, -1, 0);
            }
        }

        /// <summary>
        /// Draws the skybox around the active camera.
        /// </summary>
        public void DrawModel()
        {
            // Clears color to black and depth to 1 before drawing, so the frame starts from the
            // sky.
            Game.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

            // Without depth writes the cube leaves the depth buffer at 1, so geometry drawn after
            // it is not hidden by the sky.
            Game.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;

            skyboxEffect.CurrentTechnique = skyboxEffect.Techniques["SkyBox"];
            // Translating the cube to the camera's position keeps it centered on the viewer, so
            // moving the camera shows no parallax against the sky.
            skyboxEffect.Parameters["xWorld"].SetValue(Matrix.CreateTranslation(cameraManager.ActiveCamera.Position));
            skyboxEffect.Parameters["xView"].SetValue(cameraManager.ActiveCamera.View);
            skyboxEffect.Parameters["xProjection"].SetValue(cameraManager.ActiveCamera.Projection);
            skyboxEffect.Parameters["xCubeTexture"].SetValue(skyboxTexture);

            skyboxEffect.Begin();
            foreach (EffectPass pass in skyboxEffect.CurrentTechnique.Passes)
            {
                pass.Begin();

                Game.GraphicsDevice.VertexDeclaration = skyboxVertexDeclaration;
                Game.GraphicsDevice.Vertices[0].SetSource(skyboxVertexBuffer, 0, VertexPosition.SizeInBytes);
                // Twelve primitives from vertex 0 consume all 36 vertices as triangles.
                Game.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, 12);

                pass.End();
            }
            skyboxEffect.End();

            // Depth writes are restored for the rest of the frame.
            Game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
        }

        /// <summary>
        /// Explicit implementation forwarding to the inherited Enabled property, as Visible below
        /// does.
        /// </summary>
        bool IPwnedSkybox.Enabled
        {
            get { return Enabled; }
            set { Enabled = value; }
        }

        bool IPwnedSkybox.Visible
        {
            get { return Visible; }
            set { Visible = value; }
        }
    }
    #endregion
}
