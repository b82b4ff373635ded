/*
 * Raises an idle alert in network games when the local side does not act on its turn. Each frame
 * it checks that a session exists with more than one gamer and that a game is in progress. When
 * the turn passes to the local colour, it records the start time. If that side's controller
 * presses nothing for longer than idleTime seconds, it alerts that controller. A press or any of
 * the listed conditions failing hides the alert again.
 */
using static Pwned.GameLibrary;
using Pwned.Chess;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Game = Microsoft.Xna.Framework.Game;

namespace Pwned
{
    class NotifyOnJoinComponent : GameComponent, IPwnedNotifyOnJoin
    {
        /// <summary>
        /// The default wait in seconds before the alert shows; every button press restores idleTime
        /// to this value.
        /// </summary>
        const float normalIdle = 60;
        IPwnedInput input;
        IPwnedAlert alert;
        IPwnedBoard board;
        IPwnedNetwork network;
        float idleTime;
        double turnStartTime = 0;
        bool newTurn = false;
        /// <summary>
        /// All matches neither side, so the first local turn after startup or after a game ends
        /// always counts as new.
        /// </summary>
        PlayerColor lastTurn = PlayerColor.All;

        public NotifyOnJoinComponent(Game game)
            : base(game)
        {
            idleTime = normalIdle;
            this.Enabled = false;
            game.Services.AddService(typeof(IPwnedNotifyOnJoin), this);
        }

        public void SetIdleTime(float idleTime)
        {
            // The new wait lasts only until the local player's next button press, which sets
            // idleTime back to 60.
            this.idleTime = idleTime;
        }

        public void PostInit()
        {
            input = (IPwnedInput)Game.Services.GetService(typeof(IPwnedInput));
            alert = (IPwnedAlert)Game.Services.GetService(typeof(IPwnedAlert));
            network = (IPwnedNetwork)Game.Services.GetService(typeof(IPwnedNetwork));
            board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
        }

        public override void Update(GameTime gameTime)
        {
            if (network.Network != null)
            {
                if (network.Network.AllGamers.Count > 1)
                {
                    if (ChessGame.GameBoard.State.GameState == GameStatus.InProgress)
                    {
                        if (board.PlayerColor == ChessGame.GameBoard.State.WhosTurn)
                        {
                            // The time is recorded only on the frame the turn changes to the local
                            // colour, not on every frame of the turn.
                            if (lastTurn != board.PlayerColor)
                            {
                                turnStartTime = gameTime.TotalGameTime.TotalSeconds;
                                lastTurn = board.PlayerColor;
                                newTurn = true;
                            }
                            PlayerIndex playerIndex;
                            if (board.PlayerColor == PlayerColor.Black)
                            {
                                playerIndex = (PlayerIndex)board.BlackPlayerIndex;
                            }
                            else
                            {
                                playerIndex = (PlayerIndex)board.WhitePlayerIndex;
                            }
                            // Any button press from the controller assigned to the local colour
                            // counts as activity.
                            if (input.ButtonPressed(playerIndex))
                            {
                                newTurn = false;
                                idleTime = normalIdle;
                            }

                            if (newTurn == true)
                            {
                                // For example, a turn that starts at 100 s with the default wait
                                // shows the alert after 160 s without a press. The Visible check
                                // stops it from being activated again on every frame.
                                if ((gameTime.TotalGameTime.TotalSeconds - turnStartTime) > idleTime && alert.Visible == false)
                                {
                                    alert.Activate(playerIndex);
                                }
                            }
                            else
                            {
                                if (alert.Visible == true)
                                {
                                    alert.Deactivate();
                                }
                            }
                        }
                        else
                        {
                            // Recording the opponent's colour means that the next local turn
                            // differs from lastTurn and restarts the timer.
                            lastTurn = ChessGame.GameBoard.State.WhosTurn;
                        }
                    }
                    else
                    {
                        // A new game starts the local turn's timer afresh.
                        lastTurn = PlayerColor.All;
                        alert.Deactivate();
                    }
                }
                else
                {
                    alert.Deactivate();
                }
            }
            else
            {
                alert.Deactivate();
            }
        }
    }
}
