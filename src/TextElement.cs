using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pwned
{
    /// <summary>
    /// A block of text whose controller-button tokens, such as "[A]" or "[LTHUMB]", are drawn as
    /// glyphs of the button font, and whose "[MSTAG]" token marks where the MSTag picture goes.
    /// Position is the top-left corner. When Size is set the text wraps to Size.X; Size.Y is not
    /// used.
    /// </summary>
    public class TextElement
    {
        /// <summary>
        /// The token that marks the place of the MSTag picture.
        /// </summary>
        public const string MSTagToken = "[MSTAG]";

        /// <summary>
        /// Each token is drawn as one character of the button font (xboxControllerSpriteFont),
        /// mostly the letter on the button: A B X Y, L/R for the triggers, l/r for the shoulder
        /// buttons, S Start, K Back, T/t the left/right stick, D the d-pad, G the guide button.
        /// Bracketed words not listed here are drawn as plain text.
        /// </summary>
        static readonly Dictionary<string, char> buttonGlyphs = new Dictionary<string, char>
        {
            { "[A]", 'A' }, { "[B]", 'B' }, { "[X]", 'X' }, { "[Y]", 'Y' },
            { "[LT]", 'L' }, { "[RT]", 'R' }, { "[LB]", 'l' }, { "[RB]", 'r' },
            { "[START]", 'S' }, { "[BACK]", 'K' }, { "[LTHUMB]", 'T' }, { "[RTHUMB]", 't' },
            { "[DPAD]", 'D' }, { "[GUIDE]", 'G' },
        };
        static readonly Regex tokens = new Regex(@"(\[(?:A|B|X|Y|LT|RT|LB|RB|START|BACK|LTHUMB|RTHUMB|DPAD|GUIDE|MSTAG)\])");

        SpriteFont textFont;
        SpriteFont buttonFont;
        Color color;
        string text;
        Vector2 size;
        Texture2D msTag;
        /// <summary>
        /// The laid-out lines and their total size; rebuilt when Text, Size or MSTag change.
        /// </summary>
        string[] lines;
        Vector2 textSize;

        public TextElement(SpriteFont textFont, SpriteFont buttonFont, string text, Color color)
        {
            this.textFont = textFont;
            this.buttonFont = buttonFont;
            this.color = color;
            Text = text;
        }

        public string Text
        {
            get { return text; }
            set { text = value ?? ""; lines = null; }
        }

        public Vector2 Position { get; set; }

        public Vector2 Size
        {
            get { return size; }
            set { size = value; lines = null; }
        }

        public Texture2D MSTag
        {
            get { return msTag; }
            set { msTag = value; lines = null; }
        }

        /// <summary>
        /// Width of the widest laid-out line and the height of all lines.
        /// </summary>
        public Vector2 GetTextSize()
        {
            Layout();
            return textSize;
        }

        /// <summary>
        /// One DrawString per run of plain text between tokens, each button glyph through the
        /// button font (untinted), the picture at its token. Runs and glyphs are centred on the
        /// height of their line.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            Layout();
            float y = Position.Y;
            foreach (string line in lines)
            {
                float lineHeight = MeasureLine(line).Y;
                float x = Position.X;
                foreach (string part in tokens.Split(line))
                {
                    Vector2 partSize = MeasurePart(part);
                    Vector2 at = new Vector2(x, y + (lineHeight - partSize.Y) / 2);
                    if (part == MSTagToken)
                    {
                        if (msTag != null)
                            spriteBatch.Draw(msTag, at, Color.White);
                    }
                    else if (buttonGlyphs.ContainsKey(part))
                    {
                        spriteBatch.DrawString(buttonFont, buttonGlyphs[part].ToString(), at, Color.White);
                    }
                    else if (part.Trim().Length > 0)
                    {
                        spriteBatch.DrawString(textFont, part, at, color);
                    }
                    x += partSize.X;
                }
                y += lineHeight;
            }
        }

        private void Layout()
        {
            if (lines != null)
                return;
            string laidOut = text;
            if (size.X > 0)
                laidOut = XNAUtil.WordWrap(text, delegate(string s) { return MeasureLine(s).X; }, size.X);
            lines = laidOut.Replace("\r", "").Split('\n');
            textSize = Vector2.Zero;
            foreach (string line in lines)
            {
                Vector2 lineSize = MeasureLine(line);
                textSize.X = Math.Max(textSize.X, lineSize.X);
                textSize.Y += lineSize.Y;
            }
        }

        /// <summary>
        /// A line is at least one text line high, taller if a glyph or the picture is.
        /// </summary>
        private Vector2 MeasureLine(string line)
        {
            Vector2 lineSize = new Vector2(0, textFont.LineSpacing);
            foreach (string part in tokens.Split(line))
            {
                Vector2 partSize = MeasurePart(part);
                lineSize.X += partSize.X;
                lineSize.Y = Math.Max(lineSize.Y, partSize.Y);
            }
            return lineSize;
        }

        private Vector2 MeasurePart(string part)
        {
            if (part == MSTagToken)
                return msTag == null ? Vector2.Zero : new Vector2(msTag.Width, msTag.Height);
            if (buttonGlyphs.ContainsKey(part))
                return buttonFont.MeasureString(buttonGlyphs[part].ToString());
            if (part.Length == 0)
                return Vector2.Zero;
            return textFont.MeasureString(part);
        }
    }
}
