/*
 * A scrollable panel that lists the moves of the current chess game two per line, numbered by full
 * move. It opens in two ways. One is a direct Activate(PlayerIndex) call, which then shows a close
 * hint. The other is while the board is playing: the active player holds the right shoulder
 * button, and the panel closes again when that button is released. The toggled and toggleDown
 * flags carry this hold state from one frame to the next.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;

namespace Pwned
{
    class HistoryComponent : ScrollComponent, IPwnedHistory
    {
        /// <summary>
        /// True from the frame the shoulder button is first seen down until it is released. It lets
        /// Activate run only once per press and not on every frame the button is held.
        /// </summary>
        private bool toggleDown = false;

        public HistoryComponent(Game game)
            : base(game)
        {
            title = Strings.History;
            game.Services.AddService(typeof(IPwnedHistory), this);
        }       


        /// <summary>
        /// Hides the panel and clears both toggle flags. The next shoulder press then opens it
        /// fresh.
        /// </summary>
        public override void Deactivate()
        {
            Visible = false;
            toggled = false;
            toggleDown = false;
        }

        /// <summary>
        /// The press is read from the board's active player. The release is read from this
        /// component's player, which can differ. A panel opened by the active player closes when
        /// the player who owns the panel lets go.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (board != null && board.BoardState == BoardStates.Playing &&
                board.Enabled && board.Visible)
            {
                // check for the toggle button being pressed down on the active player
                if (board.ActivePlayerIndex > -1)
                {
                    GamePadState gamestate = GamePad.GetState((PlayerIndex)board.ActivePlayerIndex);
                    if (gamestate.IsButtonDown(Buttons.RightShoulder))
                    {
                        if (!toggleDown)
                        {
                            toggled = true;
                            Activate((PlayerIndex)board.ActivePlayerIndex);
                        }
                        toggleDown = true;
                    }
                }

                // 2nd check for controller of component, as it could be a sub player
                if (player > (PlayerIndex)(-1))
                {
                    GamePadState gamestate = GamePad.GetState(player);
                    if (gamestate.IsButtonUp(Buttons.RightShoulder))
                    {
                        if (toggleDown)
                            Deactivate();
                        toggleDown = false;
                    }
                }
            }


            // The base update, which includes scrolling, runs only while the panel is visible.
            if (Visible)
                base.Update(gameTime);
        }

        /// <summary>
        /// Chooses the help line from two flags. Toggled and scrollable shows the scroll hint.
        /// Toggled and not scrollable shows a blank. Not toggled and not scrollable shows the close
        /// hint. Not toggled and scrollable keeps whatever was set before.
        /// </summary>
        public void SetButtons()
        {
            if (mText.CanScroll)
            {
                if (toggled)
                {
                    buttonHelp = new TextElement(tinyfont, buttonfont, "[LTHUMB] Scroll", Color.White);
                }
            }
            else
            {
                if (toggled)
                {
                    buttonHelp = new TextElement(tinyfont, buttonfont, " ", Color.White);
                }
                else
                {
                    buttonHelp = new TextElement(tinyfont, buttonfont, "[A] or [B] Close", Color.White);
                }
            }
        }

        public void Activate(PlayerIndex player)
        {
            // The title is measured before base.Activate runs.
            titlesize = titlefont.MeasureString(title);

            base.Activate(player);

            if (toggled)
            {
                buttonHelp = new TextElement(tinyfont, buttonfont, "[LTHUMB] Scroll", Color.White);
            }

            string history = "";

            // An even index opens a numbered line with the first mover's move, and an odd index
            // finishes it. For example, moves e4, e5, Nf3 give "1. e4 - e5\n2. Nf3 - ". An empty
            // history shows the no-moves string instead.
            int i = 0;
            if (GameLibrary.ChessGame.MoveHistory.Count == 0)
                history = Strings.NoMovesHaveBeenMade;
            foreach (Chess.Move move in GameLibrary.ChessGame.MoveHistory)
            {
                if ((i % 2) == 0)
                    history += ((i / 2) + 1) + ". " + move.Notation + " - ";
                else
                    history += move.Notation + "\n";
                i++;
            }

            mText = new TextBlock(textbox, font, buttonfont, history);
            // Called after mText is replaced, because the help choice depends on whether the new
            // text can scroll.
            SetButtons();
        }
    }
}
