/*
 * Holds the fonts and colours shared by the interface as static fields. LoadResources fills the
 * fonts from a folder chosen by XNAUtil.Resolution, so it must run before anything reads a font,
 * since each font is null until then.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Pwned
{
    public static class Theme
    {
        public static SpriteFont FontSubTitle;
        public static SpriteFont FontTitle;
        public static SpriteFont FontMessage;
        public static SpriteFont FontTinyMessage;
        public static SpriteFont FontMenu;
        public static SpriteFont FontMenuSelected;
        public static SpriteFont FontButtons;

        /// <summary>
        /// Each call reassigns all seven fonts from the given ContentManager.
        /// </summary>
        public static void LoadResources(ContentManager cm)
        {
            FontTitle = cm.Load<SpriteFont>("Fonts\\" + XNAUtil.Resolution.ToString() + "\\Title");
            FontSubTitle = cm.Load<SpriteFont>("Fonts\\" + XNAUtil.Resolution.ToString() + "\\SubTitle");
            FontMessage = cm.Load<SpriteFont>("Fonts\\" + XNAUtil.Resolution.ToString() + "\\Message");
            FontTinyMessage = cm.Load<SpriteFont>("Fonts\\" + XNAUtil.Resolution.ToString() + "\\TinyMessage");
            FontMenu = cm.Load<SpriteFont>("Fonts\\" + XNAUtil.Resolution.ToString() + "\\Menu");
            FontButtons = cm.Load<SpriteFont>("Fonts\\" + XNAUtil.Resolution.ToString() + "\\xboxControllerSpriteFont");
            FontMenuSelected = cm.Load<SpriteFont>("Fonts\\" + XNAUtil.Resolution.ToString() + "\\SelectedMenu");
        }

        /// <summary>
        /// The colours are public mutable fields. Color is a struct, so a reader that copies one
        /// into a local and changes its alpha, as the wait box does, leaves the shared value
        /// unchanged, while assigning to a field changes it for every later reader.
        /// </summary>
        public static Microsoft.Xna.Framework.Graphics.Color TextDefault = Microsoft.Xna.Framework.Graphics.Color.LightGray;
        public static Microsoft.Xna.Framework.Graphics.Color TextHighlight = Microsoft.Xna.Framework.Graphics.Color.White;
        public static Microsoft.Xna.Framework.Graphics.Color TextTitle = Microsoft.Xna.Framework.Graphics.Color.AntiqueWhite;
        public static Microsoft.Xna.Framework.Graphics.Color TextDropShadow = Microsoft.Xna.Framework.Graphics.Color.LightGray;
        public static Microsoft.Xna.Framework.Graphics.Color BackgroundDefault = new Microsoft.Xna.Framework.Graphics.Color(9,6,6);
        public static Microsoft.Xna.Framework.Graphics.Color BackgroundGame = new Microsoft.Xna.Framework.Graphics.Color(50,50,50);
        /// <summary>
        /// These three pair DarkSlateBlue with alpha 0.7, 0.8 and 0.95 for the line, dialog and
        /// window backgrounds.
        /// </summary>
        public static Microsoft.Xna.Framework.Graphics.Color GradientLine = new Microsoft.Xna.Framework.Graphics.Color(Microsoft.Xna.Framework.Graphics.Color.DarkSlateBlue,0.7f);
        public static Microsoft.Xna.Framework.Graphics.Color GradientDialog = new Microsoft.Xna.Framework.Graphics.Color(Microsoft.Xna.Framework.Graphics.Color.DarkSlateBlue, 0.8f);
        public static Microsoft.Xna.Framework.Graphics.Color GradientWindow = new Microsoft.Xna.Framework.Graphics.Color(Microsoft.Xna.Framework.Graphics.Color.DarkSlateBlue, 0.95f);
    }
}
