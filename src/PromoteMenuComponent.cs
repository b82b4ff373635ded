/*
 * A menu for choosing the piece a promoted pawn becomes. The board activates it with itself as the
 * target. Each entry calls FinishPromotion on the board with the matching piece type. After that a
 * shared step hides the menu, hands control back to the board, resets the camera and refreshes the
 * highlighter. Cancel does nothing, so a piece has to be chosen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Pwned.Chess;
using Microsoft.Xna.Framework.Storage;
using Game = Microsoft.Xna.Framework.Game;


namespace Pwned
{
    class PromoteMenuComponent : MenuComponent, IPwnedPromoteMenu
    {
        protected int selectedEntry = 0;
        protected int scrolledEntry = 0;

        /// <summary>
        /// Found in PostInit, then replaced by whatever board Activate receives. FinishPromotion
        /// always goes to the most recent one.
        /// </summary>
        IPwnedBoard board;

        // constructor

        public PromoteMenuComponent(Game game)
            : base(game)
        {
            game.Services.AddService(typeof(IPwnedPromoteMenu), this);
            Enabled = false;
            Visible = false;
            menuTitle = Strings.ChoosePiece;

        }

        public override void PostInit()
        {
            board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
            base.PostInit();
        }

        /// <summary>
        /// The entries are added once when content loads, not on each activation. Their order
        /// (Queen, Rook, Knight, Bishop) is what the menu shows.
        /// </summary>
        protected override void LoadContent()
        {
            MenuEntry menuEntry1 = new MenuEntry(Strings.Queen);
            menuEntry1.Selected += new EventHandler<EventArgs>(Queen);
            MenuEntries.Add(menuEntry1);

            MenuEntry menuEntry2 = new MenuEntry(Strings.Rook);
            menuEntry2.Selected += new EventHandler<EventArgs>(Rook);
            MenuEntries.Add(menuEntry2);

            MenuEntry menuEntry3 = new MenuEntry(Strings.Knight);
            menuEntry3.Selected += new EventHandler<EventArgs>(Knight);
            MenuEntries.Add(menuEntry3);

            MenuEntry menuEntry4 = new MenuEntry(Strings.Bishop);
            menuEntry4.Selected += new EventHandler<EventArgs>(Bishop);
            MenuEntries.Add(menuEntry4);

            base.LoadContent();
        }

        public void Activate(IPwnedBoard b)
        {
            board = b;
            Activate();
        }

        /// <summary>
        /// The menu is hidden before the board is reactivated, so only the board takes input
        /// afterwards. The camera and highlighter are refreshed after the promoted piece is in
        /// place.
        /// </summary>
        private void Done()
        {
            Deactivate();
            board.Activate();
            board.ChooseCamera();
            Highlighter.Update();

        }

        private void Queen(object sender, EventArgs e)
        {
            board.FinishPromotion(PieceType.Queen);
            Done();
        }

        private void Knight(object sender, EventArgs e)
        {
            board.FinishPromotion(PieceType.Knight);
            Done();
        }

        private void Rook(object sender, EventArgs e)
        {
            board.FinishPromotion(PieceType.Rook);
            Done();
        }

        private void Bishop(object sender, EventArgs e)
        {
            board.FinishPromotion(PieceType.Bishop);
            Done();
        }

        /// <summary>
        /// Left empty on purpose, so B or Escape cannot leave the menu without a promotion.
        /// </summary>
        protected override void OnCancel()
        {
        }
        
    }
}
