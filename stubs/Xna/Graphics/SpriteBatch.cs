// Stand-in for XNA 3.1's 2D drawing. The screen is text: SpriteBatch.DrawString records each
// string drawn in the frame (StandIn prints and keeps the list); sprites draw nothing. A
// SpriteFont has fixed metrics: every character is CharWidth wide, every line LineSpacing high.
using System;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Colours and fonts hold real values so layout code gets numbers, while batches only pass text
    /// on. "ab\ncde" measures 48 by 64: its longest line is 3 characters of 16, and it has 2 lines
    /// of 32.
    /// </summary>
    public enum SpriteBlendMode { AlphaBlend = 1 }
    public enum SpriteSortMode { Deferred, Immediate, Texture }
    public enum SpriteEffects { None }

    public struct Color
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public byte A { get; set; }

        public Color(byte r, byte g, byte b) : this(r, g, b, 255) { }
        public Color(byte r, byte g, byte b, byte a) { R = r; G = g; B = b; A = a; }
        public Color(float r, float g, float b, float a) : this(Byte(r), Byte(g), Byte(b), Byte(a)) { }
        public Color(Vector3 vector) : this(vector.X, vector.Y, vector.Z, 1f) { }
        public Color(Color rgb, float a) : this(rgb.R, rgb.G, rgb.B, Byte(a)) { }

        static byte Byte(float f) { return (byte)Math.Round(Math.Clamp(f, 0f, 1f) * 255); }

        public static Color TransparentBlack { get { return new Color(0, 0, 0, 0); } }
        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color Yellow { get { return new Color(255, 255, 0); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color Cyan { get { return new Color(0, 255, 255); } }
        public static Color CornflowerBlue { get { return new Color(100, 149, 237); } }
        public static Color DarkGreen { get { return new Color(0, 100, 0); } }
        public static Color DarkGray { get { return new Color(169, 169, 169); } }
        public static Color Gray { get { return new Color(128, 128, 128); } }
        public static Color LightGray { get { return new Color(211, 211, 211); } }
        public static Color AntiqueWhite { get { return new Color(250, 235, 215); } }
        public static Color DarkSlateBlue { get { return new Color(72, 61, 139); } }
    }

    public sealed class SpriteFont
    {
        const int CharWidth = 16;
        internal SpriteFont() { LineSpacing = 32; }

        public int LineSpacing { get; set; }

        public Vector2 MeasureString(string text)
        {
            // Any character is accepted; XNA throws ArgumentException for one the font lacks when
            // it has no default character.
            string[] lines = text.Replace("\r", "").Split('\n');
            int widest = 0;
            foreach (string l in lines) widest = Math.Max(widest, l.Length);
            return new Vector2(widest * CharWidth, lines.Length * LineSpacing);
        }
    }

    public class SpriteBatch : GraphicsResource
    {
        public SpriteBatch(GraphicsDevice graphicsDevice) { }

        public void Begin() { }
        public void Begin(SpriteBlendMode blendMode) { }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
        public void End() { }

        public void Draw(Texture2D texture, Vector2 position, Color color) { }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) { }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color) { }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, SpriteEffects effects, float layerDepth) { }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) { }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            // The text is recorded even outside Begin/End, where XNA throws
            // InvalidOperationException.
            StandIn.Record(text);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color,
            float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            StandIn.Record(text);
        }
    }
}
