using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Pwned
{
    /// <summary>
    /// Draws the sun's glow and a row of flare sprites over the 3D scene while the sky's light
    /// source is on screen. LightDirection is the way the light travels, so the sun lies opposite
    /// it (the skybox gives (0,-1,0) for a light pointing straight down). Pwned.Settings().LensFlare
    /// sets how much is drawn: None nothing, Low the glow only, Medium the glow and the first three
    /// flares, High all six.
    /// </summary>
    public class LensFlareComponent : DrawableGameComponent, IPwnedLensFlare
    {
        /// <summary>
        /// One entry per flare: its place on the line from the sun (0) through the screen centre
        /// (1), its size as a fraction of GlowSize, its tint and which flare texture it uses.
        /// </summary>
        static readonly float[] flarePosition = { 0.4f, 1.3f, -0.4f, 0.8f, 1.6f, 2.0f };
        static readonly float[] flareScale = { 0.10f, 0.25f, 0.08f, 0.15f, 0.35f, 0.12f };
        static readonly Color[] flareColor = { new Color(120, 200, 255), new Color(255, 160, 90), new Color(200, 255, 160),
            new Color(255, 220, 140), new Color(90, 120, 255), new Color(255, 120, 200) };
        static readonly int[] flareTexture = { 0, 1, 2, 0, 1, 2 };

        SpriteBatch spriteBatch;
        Texture2D glowTexture;
        Texture2D[] flareTextures = new Texture2D[3];
        IPwnedBoard board;
        Matrix view;
        Matrix projection;
        bool haveCamera = false;
        Vector3 lightDirection = new Vector3(0, -1, 0);
        float glowSize = 400;

        public LensFlareComponent(Game game)
            : base(game)
        {
            Enabled = false;
            Visible = false;
            // Above the 3D render (1) and below the menus and overlays.
            DrawOrder = 2;
            game.Services.AddService(typeof(IPwnedLensFlare), this);
        }

        protected override void LoadContent()
        {
            ContentManager content = Game.Content;
            spriteBatch = new SpriteBatch(GraphicsDevice);
            glowTexture = content.Load<Texture2D>("glow");
            flareTextures[0] = content.Load<Texture2D>("flare1");
            flareTextures[1] = content.Load<Texture2D>("flare2");
            flareTextures[2] = content.Load<Texture2D>("flare3");
        }

        public Matrix View
        {
            set { view = value; }
        }

        public Matrix Projection
        {
            set { projection = value; haveCamera = true; }
        }

        public Vector3 LightDirection
        {
            set { lightDirection = value; }
        }

        public float GlowSize
        {
            get { return glowSize; }
            set { glowSize = value; }
        }

        /// <summary>
        /// The camera sets View then Projection, so nothing is drawn before both have come.
        /// Drawn only in 3D while the board (and so the sky) is shown. The board is looked up here
        /// because it registers after this component is added.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            Settings.LensFlareEnum level = Pwned.Settings().LensFlare;
            if (level == Settings.LensFlareEnum.None || !haveCamera) return;
            if (Pwned.Settings().Dimensions != Settings.DimensionsEnum.Three) return;
            if (board == null)
                board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
            if (board == null || !board.Visible) return;

            // The sun is a point at infinity, so only the view's rotation applies: the difference
            // of two transformed points drops the camera's translation. View space looks down -Z.
            Vector3 toSun = Vector3.Transform(-lightDirection, view) - Vector3.Transform(Vector3.Zero, view);
            if (toSun.Z >= 0) return;
            Viewport viewport = GraphicsDevice.Viewport;
            Vector3 projected = viewport.Project(toSun, projection, Matrix.Identity, Matrix.Identity);
            Vector2 sun = new Vector2(projected.X - viewport.X, projected.Y - viewport.Y);
            if (!(sun.X >= 0 && sun.Y >= 0 && sun.X <= viewport.Width && sun.Y <= viewport.Height)) return;

            // Fades from full strength at the screen centre to nothing at a corner.
            Vector2 centre = new Vector2(viewport.Width, viewport.Height) / 2;
            Vector2 toCentre = centre - sun;
            float strength = 1 - toCentre.Length() / centre.Length();

            int flares = 0;
            if (level == Settings.LensFlareEnum.Medium) flares = 3;
            if (level == Settings.LensFlareEnum.High) flares = flarePosition.Length;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            DrawSprite(glowTexture, sun, glowSize, new Color(Color.White, 0.5f * strength));
            for (int i = 0; i < flares; i++)
            {
                DrawSprite(flareTextures[flareTexture[i]], sun + toCentre * flarePosition[i], glowSize * flareScale[i],
                    new Color(flareColor[i], 0.4f * strength));
            }
            spriteBatch.End();
        }

        /// <summary>
        /// Draws a texture centred on a point, scaled to the given width in pixels.
        /// </summary>
        private void DrawSprite(Texture2D texture, Vector2 at, float width, Color color)
        {
            Vector2 origin = new Vector2(texture.Width, texture.Height) / 2;
            spriteBatch.Draw(texture, at, null, color, 0, origin, width / texture.Width, SpriteEffects.None, 0);
        }
    }
}
