/*
 * Shows a sorted list of named text entries in the top left of the title-safe area and registers
 * itself as the IPwnedDebug service, so other code can set entries by name or by position. Update
 * records update timing, and Draw records frame time and an fps average before drawing, so the
 * list also reports on itself. It starts disabled and hidden.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Pwned
{
    class DebugComponent : DrawableGameComponent, IPwnedDebug
    {
        private SpriteBatch spriteBatch;
        private SpriteFont font;
        private SortedList<string, string> messages;

        public DebugComponent(Game game)
            : base(game)
        {
            this.Enabled = true;
            this.Visible = true;
            // The high draw order puts the overlay after components with lower values; the last
            // Visible and Enabled lines leave it off until it is switched on.
            this.DrawOrder = 9000;
            this.Visible = false;
            this.Enabled = false;
            messages = new SortedList<string, string>();
            game.Services.AddService(typeof(IPwnedDebug), this);
        }

        protected override void LoadContent()
        {
            font = Game.Content.Load<SpriteFont>("Fonts\\" + XNAUtil.Resolution.ToString() + "\\TinyMessage");
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        int frames;
        double milliseconds;
        float fps;

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
            // Entries are written before the loop below, since changing the list while its keys
            // are enumerated would throw.
            this["frame time"] = gameTime.ElapsedGameTime.TotalMilliseconds.ToString();
            frames++;
            // After more than 2000 ms fps is frames per millisecond times 1000, e.g. 120 frames
            // over 2002 ms gives about 59.9.
            milliseconds += gameTime.ElapsedGameTime.TotalMilliseconds;
            if (milliseconds > 2000)
            {
                fps = (float)(frames / milliseconds * 1000);
                this["fps"] = fps.ToString();
                frames = 0;
                milliseconds = 0;
            }

            Rectangle tsa = this.GraphicsDevice.Viewport.TitleSafeArea;
            // Each entry takes one line, 25 pixels below the previous one, starting 10 pixels
            // inside the safe area.
            int i = tsa.Top+10;
            foreach (String key in messages.Keys)
            {
                spriteBatch.DrawString(font,FormatMessage(key),new Vector2(tsa.Left+10,i),Theme.TextHighlight);
                i+=25;
            }
            spriteBatch.End();
        }

        public override void Update(GameTime gameTime)
        {
            this["update time"] = gameTime.ElapsedGameTime.TotalMilliseconds.ToString();
            this["slow"] = gameTime.IsRunningSlowly.ToString();
        }

        public string this[int index]
        {
            get { return messages.Values[index]; }
            // The index follows the sorted key order; setting replaces the value of an existing
            // key and cannot add one.
            set { messages[messages.Keys[index]] = value; }
        }

        public string this[string id]
        {
            get { return messages[id]; }
            // Setting adds the key if it is absent; reading or formatting a missing key throws.
            set { messages[id] = value; }
        }

        public SortedList<string,string> Messages
        {
            get { return messages; }
        }

        public string FormatMessage(String key)
        {
            return key + ": " + messages[key];
        }
    }
}
