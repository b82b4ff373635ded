/*
 * Computer opponent that plays a random legal move. Activate shows a "Thinking..." banner with a
 * spinning pawn, and Update records the time on its first call. About one second later Update
 * calls ComputeMove once. ComputeMove picks a random square of the side to move that has any valid
 * move, then a random destination from that square, and makes the move through the board service.
 * It then deactivates the component. PostInit must run before the first Update because ComputeMove
 * uses the board service it caches.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using Pwned.Chess;
using Game = Microsoft.Xna.Framework.Game;

namespace Pwned
{
    public class SinglePlayerComponent : DrawableGameComponent, IPwnedSinglePlayer
    {
        IPwnedBoard board;
        IPwnedDebug debug;
        Texture2D wpawn, gradient;
        SpriteBatch spriteBatch;
        IPwnedPiece piece;
        /// <summary>
        /// Zero means no start time has been recorded yet; Activate resets it so each turn waits
        /// afresh.
        /// </summary>
        double startTime;
        bool started;
        SingleDifficultyLevel difficulty;

        public SinglePlayerComponent(Game game) : base(game){
            Enabled = false;
            Visible = false;
            DrawOrder = 1250;
            game.Services.AddService(typeof(IPwnedSinglePlayer), this);
        }

        public void SetDifficulty(SingleDifficultyLevel difficulty){
            this.difficulty = difficulty;
        }

        public void Activate()
        {
            started = false;
            Visible = true;
            Enabled = true;
            startTime = 0;
        }

        public void Deactivate()
        {
            Visible = false;
            Enabled = false;
        }

        public void PostInit()
        {
            board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
            debug = (IPwnedDebug)Game.Services.GetService(typeof(IPwnedDebug));
            piece = (IPwnedPiece)Game.Services.GetService(typeof(IPwnedPiece));
        }

        protected override void LoadContent()
        {
            ContentManager content = Game.Content;
            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            wpawn = content.Load<Texture2D>("Textures\\pieces\\wpawn");
            gradient = content.Load<Texture2D>("Textures\\gradient");
        }

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin();
            Rectangle area = GraphicsDevice.Viewport.TitleSafeArea;
            // The banner is sized to fit the pawn, 32 pixels of padding and the width of the text.
            Vector2 spriteMeasure = Theme.FontTinyMessage.MeasureString("Thinking...");
            Rectangle thinkArea = new Rectangle(
                area.Left,
                area.Top,
                wpawn.Width + 32  + (int)spriteMeasure.X,
                wpawn.Height + 16);
            spriteBatch.Draw(gradient, thinkArea, Theme.GradientDialog);

            // The rotation angle in radians equals total elapsed seconds, so the pawn turns once
            // about every 6.28 seconds.
            float rot = (float)gameTime.TotalGameTime.TotalSeconds;
            {
                spriteBatch.Draw(wpawn, new Vector2(thinkArea.Left + 8 + wpawn.Width / 2, thinkArea.Top + 8 + wpawn.Height / 2),
                    null, Color.White, rot,
                    new Vector2(wpawn.Width, wpawn.Height) / 2, 1.0f, SpriteEffects.None, 0);
            }

            spriteBatch.DrawString(Theme.FontTinyMessage, "Thinking...", new Vector2(thinkArea.Left + wpawn.Width + 16, thinkArea.Top), Theme.TextDefault);
            spriteBatch.End();
        }

        public override void Update(GameTime gameTime)
        {
            // If the first Update records 10.0 s, the move is computed on the first frame at or
            // after 11.0 s.
            if (startTime == 0)
            {
                startTime = gameTime.TotalGameTime.TotalSeconds;
            }
            else if (gameTime.TotalGameTime.TotalSeconds - startTime >= 1)
            {
                if (!started)
                {
                    // started guards against a second search on later frames. The search runs on
                    // the game loop thread, so the move never changes the board while it is drawn.
                    started = true;
                    ComputeMove();
                }
            }
        }

        /// <summary>
        /// Runs from Update, on the game loop thread.
        /// </summary>
        private void ComputeMove()
        {
            List<int> pieceSquares = new List<int>();
            Board gameBoard = GameLibrary.ChessGame.GameBoard;
            BitBoardList[] valid = gameBoard.Valid;
            int i;
            // The cache holds only what the board and the highlighter happened to fill, for either
            // side, so every square of the side to move is looked up here.
            for (i = 0; i < 64; i++)
            {
                // A nonzero bitboard means the square has at least one destination.
                if (gameBoard.GetColorAt(i) == gameBoard.State.WhosTurn && gameBoard.GetValidMovesBB(i) > 0)
                {
                    pieceSquares.Add(i);
                }
            }

            // A new Random is created on each call, seeded from the clock.
            System.Random random = new System.Random();
            // The game has ended when no square has a valid move, so the list is never empty here.
            int sourceSquareInt = pieceSquares[random.Next(0, pieceSquares.Count)];
            // The source square is set on the board before MakeMoveTo, which receives only the
            // destination.
            board.SourceSquare = sourceSquareInt;
            BitBoardList bitBoardList = valid[sourceSquareInt];

            // Each entry in the square's list is a move; one is chosen uniformly, and its
            // destination square number is taken from it.
            int randomBit = random.Next(0, bitBoardList.Count);
            ulong move = bitBoardList[randomBit];
            int square = Chess.Util.Square(move).SqNum;

            board.MakeMoveTo(square);

            // Stops Update and Draw until the next Activate.
            Deactivate();
        }
    }
}
