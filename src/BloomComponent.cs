using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Pwned
{
    /// <summary>
    /// The board glow shown when a piece is selected: a soft, slowly pulsing light laid on the
    /// selected piece's square. It draws nothing by itself; RenderComponent calls DrawModel in the
    /// 3D pass after the board and before the pieces when Settings.Bloom is On, so the glow lies on
    /// the board under the piece.
    /// </summary>
    public class BloomComponent : DrawableGameComponent, IPwnedBloom
    {
        SpriteBatch spriteBatch;
        Texture2D glowTexture;
        IPwnedBoard board;
        IPwnedCamera cameraManager;
        IPwnedPiece pieceManager;

        public BloomComponent(Game game)
            : base(game)
        {
            Enabled = false;
            Visible = false;
            game.Services.AddService(typeof(IPwnedBloom), this);
        }

        /// <summary>
        /// Gets no PostInit, so the services are looked up here; board, camera and pieces are all
        /// registered before this component is added.
        /// </summary>
        protected override void LoadContent()
        {
            ContentManager content = Game.Content;
            spriteBatch = new SpriteBatch(GraphicsDevice);
            glowTexture = content.Load<Texture2D>(@"Textures\bloom");
            board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
            cameraManager = (IPwnedCamera)Game.Services.GetService(typeof(IPwnedCamera));
            pieceManager = (IPwnedPiece)Game.Services.GetService(typeof(IPwnedPiece));
        }

        public void DrawModel(GameTime gameTime)
        {
            if (board.SourceSquare < 0) return;
            GamePiece piece = pieceManager.PieceAt(board.SourceSquare);
            if (piece == null) return;

            // The piece's origin is its base on the board; squares are one unit wide, so the points
            // half a unit along X and Z give the square's size on screen.
            Viewport viewport = GraphicsDevice.Viewport;
            Matrix view = cameraManager.ActiveCamera.View;
            Matrix projection = cameraManager.ActiveCamera.Projection;
            Vector3 centre = viewport.Project(Vector3.Zero, projection, view, piece.World);
            if (!(centre.Z >= 0 && centre.Z <= 1)) return;
            Vector3 alongX = viewport.Project(new Vector3(0.5f, 0, 0), projection, view, piece.World);
            Vector3 alongZ = viewport.Project(new Vector3(0, 0, 0.5f), projection, view, piece.World);
            float radius = Math.Max((alongX - centre).Length(), (alongZ - centre).Length());

            float pulse = 0.45f + 0.15f * (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 4);
            Vector2 origin = new Vector2(glowTexture.Width, glowTexture.Height) / 2;
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            spriteBatch.Draw(glowTexture, new Vector2(centre.X, centre.Y), null, new Color(Color.White, pulse), 0,
                origin, radius * 3 / glowTexture.Width, SpriteEffects.None, 0);
            spriteBatch.End();
            // The sprite batch turns culling off; the pieces drawn next expect it back on.
            GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        }
    }
}
