/*
 * Shows a modal error dialog. It starts hidden and disabled, registers itself as the IPwnedError
 * service, and appears when Activate is given an exception whose message it displays. PostInit
 * must run once the IPwnedInput service exists, because Update compares the current keyboard and
 * gamepad state with that service's previous state to catch fresh presses. A new press of A or B
 * on the stored player's pad, or of Enter or Escape, calls Deactivate, which hides the dialog and
 * raises OnCancel. Draw centres a gradient box on the message inside the title-safe area, with a
 * close hint below it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System;


namespace Pwned
{
    partial class ErrorComponent : DrawableGameComponent, IPwnedError
    {
		/// <summary>
		/// Padding in pixels. The dialog height adds three vPad plus the hint height, which leaves
		/// room for the hint line under the message.
		/// </summary>
		const int hPad = 32, vPad = 16;
		SpriteBatch spriteBatch;
		SpriteFont font;
		string message;
		Texture2D gradientTexture;
        IPwnedInput pwnedInput;
        public event EventHandler<EventArgs> OnCancel;
	    private PlayerIndex playerIndex;
		SpriteFont buttonfont;
		TextElement textelement;

		public ErrorComponent(Game game):base(game)
		{
			Enabled = false;
			Visible = false;
			// The component draws after any components with a lower DrawOrder, so the dialog sits
			// on top of them.
			DrawOrder = 1400;
			game.Services.AddService(typeof(IPwnedError), this);
		}

		public void PostInit()
		{
			pwnedInput = (IPwnedInput)Game.Services.GetService(typeof(IPwnedInput));
		}

		public void Deactivate()
		{
			Visible = false;
			Enabled = false;
			if (OnCancel != null)
				OnCancel(this, new EventArgs());
		}
		public void Activate(PlayerIndex playerIndex, Exception exception, EventHandler<EventArgs> e)
		{
			this.playerIndex = playerIndex;
            // Assigning rather than adding replaces every handler attached to OnCancel before this
            // call.
            OnCancel = e;
			Activate(playerIndex, exception);
		}
		/// <summary>
		/// This overload leaves OnCancel untouched, so a handler set by an earlier Activate still
		/// fires on close. A null exception throws here on reading Message.
		/// </summary>
		public void Activate(PlayerIndex playerIndex, Exception exception)
		{
			this.playerIndex = playerIndex;
			message = exception.Message;
			Visible = true;
			Enabled = true;
		}
        /// <summary>
        /// Returns true only on the frame the key goes from up to down. Needs PostInit to have set
        /// pwnedInput first.
        /// </summary>
        bool IsNewKeyPress(Keys key)
        {
            KeyboardState keyboardState = Keyboard.GetState();

            if (keyboardState.IsKeyDown(key))
                return pwnedInput.PreviousKeyboardState.IsKeyUp(key);
            return false;
        }

		/// <summary>
		/// Load our font and texture.
		/// </summary>
		protected override void LoadContent()
		{
			ContentManager content = Game.Content;

			font = content.Load<SpriteFont>("Fonts\\" + XNAUtil.Resolution + "\\Warning");
			buttonfont = content.Load<SpriteFont>("Fonts\\" + XNAUtil.Resolution + "\\xboxControllerSpriteFont");
			spriteBatch = new SpriteBatch(GraphicsDevice);
			gradientTexture = content.Load<Texture2D>("Textures\\gradient");
			textelement = new TextElement(font, buttonfont, "[A] or [B]   Close", Theme.TextTitle);
		}

        /// <summary>
        /// The previous-state array is indexed by the player index cast to int, 0 to 3.
        /// </summary>
        bool IsNewButtonPress(Buttons button, PlayerIndex playerIndex)
        {
            return (GamePad.GetState(playerIndex).IsButtonDown(button) &&
                    pwnedInput.PreviousGamePadState[(int)playerIndex].IsButtonUp(button));
        }

        public override void Update(GameTime gameTime)
        {
            // The framework only calls Update while Enabled is set, which Activate does.
            if (IsNewButtonPress(Buttons.B, playerIndex) ||
                IsNewButtonPress(Buttons.A, playerIndex) ||
                IsNewKeyPress(Keys.Enter) ||
                IsNewKeyPress(Keys.Escape))
            {
				Deactivate();
            }
        }
        public override void Draw(GameTime gameTime)
		{
            Rectangle titleSafeArea = GraphicsDevice.Viewport.TitleSafeArea;

			// Measure our message text.
			Vector2 errorSize = font.MeasureString(message);

			Vector2 buttonSize = textelement.GetTextSize();

			// Calculate the message dialog dimensions.
			Rectangle dialogBounds = new Rectangle(
				titleSafeArea.Center.X - (int)errorSize.X / 2 - hPad,
				titleSafeArea.Center.Y - (int)errorSize.Y / 2 - vPad,
				(int)errorSize.X + hPad * 2,
				(int)errorSize.Y + (vPad * 3) + (int)buttonSize.Y);

            // Center the error text in the message box.
			Vector2 errorTextPosition = new Vector2(dialogBounds.Center.X,
				dialogBounds.Center.Y) - errorSize / 2;

			// Draw the background rectangle.
			spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
			spriteBatch.Draw(gradientTexture, dialogBounds, Theme.GradientDialog);

			// Draw the message box text.
			spriteBatch.DrawString(font, message, errorTextPosition, Color.White);

			// The hint shares the message's left edge and is placed at the box bottom minus vPad.
			textelement.Position = new Vector2(errorTextPosition.X, dialogBounds.Bottom - vPad);
			textelement.Draw(spriteBatch);

			spriteBatch.End();

		}
    }
}
