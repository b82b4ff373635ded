/*
 * Shows short text notices stacked at the top-right of the viewport's TitleSafeArea, each fading
 * in, staying and then fading out. ShowMessage formats the text, switches the component on and
 * appends a NotificationMessage. Update ages each notice, eases it toward its row and removes it
 * after four seconds, switching the component off when none remain. ShowMessage, Update and Draw
 * all take the same lock on the shared list.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Pwned {
    /// <summary>
    /// Manages notification messages which appear on the top-right corner of the screen such as "player has connected"
    /// </summary>
    class MessageDisplayComponent : DrawableGameComponent, IMessageDisplay {
        /// <summary>
        /// Lifetime of a message: a 0.15 s fade-in inside the 3 s shown phase, then a 1 s fade-out,
        /// so it is removed at age 4 s.
        /// </summary>
        static readonly TimeSpan fadeInTime = TimeSpan.FromSeconds(0.15);
        static readonly TimeSpan showTime = TimeSpan.FromSeconds(3);
        static readonly TimeSpan fadeOutTime = TimeSpan.FromSeconds(1);
              
        SpriteBatch spriteBatch;
        SpriteFont font;
        List<NotificationMessage> messages = new List<NotificationMessage>();
        private Object syncObject = new Object();
        public MessageDisplayComponent(Game game) : base(game) {
            // Starts off; ShowMessage is what turns it on.
            Enabled = false;
            Visible = false;
            DrawOrder = 850;
            game.Services.AddService(typeof(IMessageDisplay), this);
        }
        protected override void LoadContent() {            
            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = Game.Content.Load<SpriteFont>("Fonts\\" + XNAUtil.Resolution.ToString() + "\\Message");
        }
        /// <summary>
        /// Animation for each notification message
        /// </summary>
        public override void Update(GameTime gameTime) {
            lock (syncObject) {
                int i = 0;
                // targetPosition counts only messages still in their shown phase, so a fading
                // message gives up its row and the ones after it slide up over it.
                float targetPosition = 0;
                while (i < messages.Count) {
                    NotificationMessage message = messages[i];
                    float distance = targetPosition - message.Position;

                    // Each frame covers min(2 × elapsed seconds, 1) of the remaining distance, an
                    // ease-out; at 60 frames per second that is about 3.3 percent per frame.
                    float speed = (float)gameTime.ElapsedGameTime.TotalSeconds * 2;
                    message.Position += distance * Math.Min(speed, 1);

                    message.Age += gameTime.ElapsedGameTime;
                    if (message.Age < showTime + fadeOutTime) {
                        i++;
                        if (message.Age < showTime) {
                            targetPosition++;
                        }
                    }
                    else {
                        // i is not incremented after a removal, because the next message has
                        // shifted into slot i.
                        messages.RemoveAt(i);
                    }
                }
                if (messages.Count == 0) {
                    Enabled = false;
                    Visible = false;
                }
            }
        }
        /// <summary>
        /// Renders the message
        /// </summary>
        public override void Draw(GameTime gameTime) {
            lock (syncObject) {
                if (messages.Count == 0) {
                    return;
                }
                Rectangle titleSafeArea = GraphicsDevice.Viewport.TitleSafeArea;
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
                foreach (NotificationMessage message in messages) {
                    byte opacity = 255;
                    if (message.Age < fadeInTime) {
                        // Example: at age 0.075 s, 255 × 0.075 / 0.15 gives 127.
                        opacity = (byte)((float)((255.0f * message.Age.TotalSeconds) / fadeInTime.TotalSeconds));
                    }
                    else if (message.Age > showTime) {
                        // Example: at age 3.5 s, 0.5 s of the fade-out remain, giving 255 × 0.5 /
                        // 1 = 127.
                        TimeSpan dif = showTime + fadeOutTime - message.Age;
                        opacity = (byte)((float)((255.0f * dif.TotalSeconds) / fadeOutTime.TotalSeconds));
                    }
                    Vector2 length = font.MeasureString(message.Text);
                    // Right-aligned to the safe area; Position is a fractional row, multiplied by
                    // line spacing to give the eased y offset.
                    Vector2 position = new Vector2(titleSafeArea.Right - length.X, titleSafeArea.Top + message.Position * font.LineSpacing);
                    spriteBatch.DrawString(font, message.Text, position + Vector2.One, new Color((byte)0, (byte)0, (byte)0, opacity), 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                    spriteBatch.DrawString(font, message.Text, position, new Color((byte)255, (byte)255, (byte)255, opacity), 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                }
                spriteBatch.End();
            }
        }
        /// <summary>
        /// Instantiate a new message
        /// </summary>
        public void ShowMessage(string message, params object[] parameters) {
            string text = string.Format(message, parameters);
            lock (syncObject) {
                // Turns the component back on in case Update disabled it after the last message
                // ended; inside the lock, so Update cannot disable it again before the add.
                Enabled = true;
                Visible = true;
                // A new message starts at row messages.Count, below the existing ones, and Update
                // eases it toward its target row.
                messages.Add(new NotificationMessage(text, messages.Count));
            }
        }

        /// <summary>
        /// Contains information about each message
        /// </summary>
        class NotificationMessage {
            public string Text;
            public float Position;
            public TimeSpan Age;
            public NotificationMessage(string text, float position) {
                this.Text = text;
                this.Position = position;
                this.Age = TimeSpan.Zero;
            }
        }
    }
}
