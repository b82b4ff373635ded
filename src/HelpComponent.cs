/*
 * Help window built on the scroll window. It registers itself as the IPwnedHelp service and loads
 * a texture chosen by display resolution. On activation it assembles the help text from the string
 * table and hands that text, with the texture, to a TextBlock sized to the inherited text box.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace Pwned
{
    internal class HelpComponent : ScrollComponent, IPwnedHelp
    {

        Texture2D mstag;

        public HelpComponent(Game game): base(game)
        {
            
            game.Services.AddService(typeof(IPwnedHelp), this);
        }

        protected override void LoadContent()
        {
            // The resolution name is part of the asset name, so each display resolution loads its
            // own texture.
            mstag = this.Game.Content.Load<Texture2D>("Textures\\barcode_" + XNAUtil.Resolution.ToString());
            base.LoadContent();
        }
        

        /// <summary>
        /// Displays the help window.
        /// </summary>
        public void Activate(PlayerIndex player)
        {

            title = Strings.Help;
            titlesize = titlefont.MeasureString(title);
       
            // base.Activate stores the player, recomputes titlesize and lays out box and textbox,
            // so it must run before the TextBlock below is built from textbox. This method hides
            // the base Activate rather than overriding it, so a call made through a
            // ScrollComponent reference only lays out the window and builds no help text.
            base.Activate(player);
            
            
            
            
            string msg = "";

            // Parts 1 and 3 appear only while the board is in setup; otherwise a newline takes the
            // place of part 3.
            if (board.BoardState == BoardStates.Setup)
                msg += Strings.HelpString1;

            msg += Strings.HelpString2;
 
            if (board.BoardState == BoardStates.Setup)
                msg += Strings.HelpString3;
            else
                msg += "\n";

            msg += Strings.HelpString4;
 
            

            mText = new TextBlock(  textbox, font, buttonfont, msg , mstag);
                
           
        }


       



    }
}
