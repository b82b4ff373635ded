/*
 * Static helpers shared by the game. Initialize records the back-buffer width, a resolution class
 * and an aspect class, and must run before those fields are read. Debug forwards messages to the
 * debugger given by SetDebugger. Other helpers count connected pads, choose a surface format for
 * depth targets, strip characters a font may lack, wrap text to a pixel width and set a signed-in
 * gamer's presence.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace Pwned
{
    internal static class XNAUtil
    {
        /// <summary>
        /// Both are set only by Initialize.
        /// </summary>
        public static ResolutionEnum Resolution;
        public static AspectRatioEnum AspectRatio;
        /// <summary>
        /// Back-buffer width in pixels, set by Initialize.
        /// </summary>
        public static int ResolutionX;
        static GraphicsDevice graphicsDevice;
        static IPwnedDebug debug;
        /// <summary>
        /// For 1280x720: 1280/720 is about 1.778, not 4:3, so Wide; height 720 is not below 1080 or
        /// 720, so Med. For 640x480: Standard and Low. For 1920x1080: Wide and High.
        /// </summary>
        public static void Initialize(GraphicsDevice g) {
            graphicsDevice = g;
            int backBufferHeight = graphicsDevice.PresentationParameters.BackBufferHeight;
            int backBufferWidth = graphicsDevice.PresentationParameters.BackBufferWidth;
            ResolutionX = backBufferWidth;
            Resolution = ResolutionEnum.High;
            AspectRatio = AspectRatioEnum.Wide;
            // A small tolerance allows for float rounding when comparing with 4/3.
            if(Math.Abs( (float)backBufferWidth/(float)backBufferHeight - (float)4/(float)3) < 0.0002f) {
                AspectRatio = AspectRatioEnum.Standard;
            }
            if(backBufferHeight < 1080) {
                Resolution = ResolutionEnum.Med;
            }
            // The checks run from loose to strict, so a later match overrides an earlier one.
            if(backBufferHeight < 720) {
                Resolution = ResolutionEnum.Low;
            }
        }
        public static void SetDebugger(IPwnedDebug d){
            debug = d;
        }
        /// <summary>
        /// SetDebugger must have been called first, or debug is null.
        /// </summary>
        public static void Debug(string index, string message){
            debug[index] = message;
        }
        public static int NumConnectedControllers { 
            get {
                int i = 0;
                // Checks the four player slots, One to Four.
                for(int k = 0; k < 4; k++) {
                    if(GamePad.GetState((PlayerIndex)k).IsConnected) { i++; }
                }
                return i;
            }
        }
        public static SurfaceFormat DepthSurfaceFormat()
        {
            // Vector2 is chosen when the adapter can use it as a render target for the current
            // display format; otherwise it falls back to Color.
            if (GraphicsAdapter.DefaultAdapter.CheckDeviceFormat(DeviceType.Hardware,
                GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Format,
                TextureUsage.None,
                QueryUsages.None,
                ResourceType.RenderTarget,
                SurfaceFormat.Vector2)) { return SurfaceFormat.Vector2; }
            else { return SurfaceFormat.Color; }
        }
        /// <summary>
        /// Null becomes an empty string, and any character not in the list is dropped; for example
        /// "Café!" becomes "Caf".
        /// </summary>
        public static string MakeFontSafe(this string gotname)
        {
            if (gotname == null) { gotname = ""; }
            string fontsafe = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789/-_.(): \n";
            string name = "";
            foreach (char c in gotname)
            {
                if (fontsafe.Contains(c.ToString()))
                {
                    name = name + c;
                }
            }
            return name;
        }
        /// <summary>
        /// Breaks text into lines at spaces so that no line is wider than width less the margin
        /// (pixels kept free at the right); existing line breaks are kept, and a single word wider
        /// than that stays whole on its own line.
        /// </summary>
        public static string WordWrap(string text, SpriteFont font, int width, int margin)
        {
            // Reduces the width by the margin and measures with the font's MeasureString.
            return WordWrap(text, delegate(string s) { return font.MeasureString(s).X; }, width - margin);
        }
        /// <summary>
        /// The one wrap routine; measure gives the drawn width of a piece of text (TextElement
        /// passes one that counts button glyphs and the inline tag).
        /// </summary>
        public static string WordWrap(string text, Func<string, float> measure, float width)
        {
            if (text == null) { return ""; }
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            // Carriage returns are removed, and each newline-separated paragraph is wrapped on its
            // own, then rejoined with newlines.
            string[] paragraphs = text.Replace("\r", "").Split('\n');
            for (int p = 0; p < paragraphs.Length; p++)
            {
                if (p > 0) { result.Append('\n'); }
                string[] words = paragraphs[p].Split(' ');
                string line = words[0];
                for (int w = 1; w < words.Length; w++)
                {
                    // Breaks only when the line has visible text, the word is not empty and the
                    // joined text is too wide; empty words from doubled spaces are always
                    // appended, so those spaces stay. At 10 px per character and width 40, "one
                    // two" measures 70, so "one" is emitted and "two" starts the next line.
                    if (line.Trim().Length > 0 && words[w].Length > 0 && measure(line + " " + words[w]) > width)
                    {
                        result.Append(line).Append('\n');
                        line = words[w];
                    }
                    else
                    {
                        line = line + " " + words[w];
                    }
                }
                result.Append(line);
            }
            return result.ToString();
        }
        public static void SetPresenceFor(PlayerIndex playerIndex, GamerPresenceMode mode) {
            // Does nothing when no gamer is signed in at that index.
            if(Gamer.SignedInGamers[playerIndex] != null) {
                Gamer.SignedInGamers[playerIndex].Presence.PresenceMode = mode; 
            }
        }
    }
}
