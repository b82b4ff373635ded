using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pwned
{
    /// <summary>
    /// Wakes the idle player of a network game whose turn it is: a pulsing "It's your turn"
    /// banner just below the check banner and, when that player's NotifyOnJoin setting is Yes, a
    /// double shake of their pad every few seconds. NotifyOnJoinComponent activates it and calls
    /// Deactivate every frame otherwise.
    /// </summary>
    public class AlertComponent : DrawableGameComponent, IPwnedAlert
    {
        const double shakeSeconds = 5;
        SpriteBatch spriteBatch;
        SpriteFont font;
        Texture2D gradientTexture;
        IPwnedInput input;
        PlayerIndex player;
        double nextShake;

        public AlertComponent(Game game)
            : base(game)
        {
            Enabled = false;
            Visible = false;
            // Just above the check banner (840) and below the message display (850).
            DrawOrder = 845;
            game.Services.AddService(typeof(IPwnedAlert), this);
        }

        public void PostInit()
        {
            input = (IPwnedInput)Game.Services.GetService(typeof(IPwnedInput));
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = Theme.FontMessage;
            gradientTexture = Game.Content.Load<Texture2D>(@"Textures\gradient");
        }

        /// <summary>
        /// The first shake comes on the next Update.
        /// </summary>
        public void Activate(PlayerIndex player)
        {
            this.player = player;
            nextShake = 0;
            Enabled = true;
            Visible = true;
        }

        public void Deactivate()
        {
            if (!Enabled && !Visible) return;
            Enabled = false;
            Visible = false;
        }

        public override void Update(GameTime gameTime)
        {
            double now = gameTime.TotalGameTime.TotalSeconds;
            if (now >= nextShake)
            {
                nextShake = now + shakeSeconds;
                if (Pwned.SettingsFor(player).NotifyOnJoin == Settings.NotifyOnJoinEnum.Yes)
                {
                    input.DoubleShake((int)player, 0.5f, 0.5f);
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            Rectangle titleSafeArea = GraphicsDevice.Viewport.TitleSafeArea;
            string message = Strings.ItsYourTurn;
            Vector2 size = font.MeasureString(message);
            Rectangle box = new Rectangle(0, titleSafeArea.Top + font.LineSpacing, GraphicsDevice.Viewport.Width, font.LineSpacing);
            float alpha = 0.65f + 0.35f * (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 5);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
            spriteBatch.Draw(gradientTexture, box, Theme.GradientLine);
            spriteBatch.DrawString(font, message, new Vector2(titleSafeArea.Center.X, box.Center.Y),
                new Color(Color.White, alpha), 0, size / 2, 1, SpriteEffects.None, 0);
            spriteBatch.End();
        }
    }
}
