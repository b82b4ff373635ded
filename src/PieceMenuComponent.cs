/*
 * Lets the player put a chosen piece of a chosen color on one board square through a two-stage
 * menu. Activate(Square) records the square and shows the color choices. Picking White or Black
 * stores the color, switches to the type stage and rebuilds the entries. Picking a type counts
 * that color's pieces of that type on the game board, then either shows a limit message or hands
 * off to DoPiece, which edits the board and gives control back to the board component.
 */
using System;
using Microsoft.Xna.Framework;
using Pwned.Chess;
using Game = Microsoft.Xna.Framework.Game;

namespace Pwned
{
    class PieceMenuComponent: MenuComponent, IPwnedPieceMenu
    {
        /// <summary>
        /// Color is the stage Activate(Square) opens with; Type follows once White or Black is
        /// chosen, and BuildMenu reads the stage to pick which entries to show.
        /// </summary>
        public enum PieceSelectStage {Color,Type};

        protected int selectedEntry = 0;

        protected int scrolledEntry = 0;

        private IPwnedBoard board;
        private IMessageDisplay messageDisplay;
        private Square square;
        private PlayerColor color;
        private IPwnedPiece pieceManager;
        /// <summary>
        /// Reset to Color on every Activate(Square), so a reopened menu starts with the color
        /// choice even if it was cancelled in the Type stage.
        /// </summary>
        private PieceSelectStage selectStage;

        public PieceMenuComponent(Game game)
            : base(game)
        {
            // Registering in the constructor lets other components find this menu as
            // IPwnedPieceMenu; it stays disabled and hidden until Activate(Square) is called.
            game.Services.AddService(typeof(IPwnedPieceMenu), this);
            Enabled = false;
            Visible = false;
           base.menuTitle = Strings.ChoosePiece;
        }

        public override void PostInit()
        {
            // These lookups need the board, piece and message services to be registered by the
            // time PostInit runs.
            board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
            pieceManager = (IPwnedPiece)Game.Services.GetService(typeof(IPwnedPiece));
            messageDisplay = (IMessageDisplay)Game.Services.GetService(typeof(IMessageDisplay));
            base.PostInit();
        }

        private void BuildMenu()
        {
            // BuildMenu runs again when the stage changes, so without clearing, the type entries
            // would be appended after the color ones.
            MenuEntries.Clear();
            if (selectStage == PieceSelectStage.Type)
            {
                MenuEntry queenEntry = new MenuEntry(Strings.Queen);
                queenEntry.Selected += Queen;
                MenuEntries.Add(queenEntry);

                MenuEntry bishopEntry = new MenuEntry(Strings.Bishop);
                bishopEntry.Selected += Bishop;
                MenuEntries.Add(bishopEntry);

                MenuEntry rookEntry = new MenuEntry(Strings.Rook);
                rookEntry.Selected += Rook;
                MenuEntries.Add(rookEntry);

                MenuEntry knightEntry = new MenuEntry(Strings.Knight);
                knightEntry.Selected += Knight;
                MenuEntries.Add(knightEntry);

                MenuEntry pawnEntry = new MenuEntry(Strings.Pawn);
                pawnEntry.Selected += Pawn;
                MenuEntries.Add(pawnEntry);

            }
            else
            {
                MenuEntry whiteEntry = new MenuEntry(Strings.White);
                whiteEntry.Selected += White;
                MenuEntries.Add(whiteEntry);

                MenuEntry blackEntry = new MenuEntry(Strings.Black);
                blackEntry.Selected += Black;
                MenuEntries.Add(blackEntry);
            }

            // Choosing Cancel reaches OnCancel, as B does.
            MenuEntry cancelEntry = new MenuEntry(Strings.Cancel);
            cancelEntry.Selected += delegate { OnCancel(); };
            MenuEntries.Add(cancelEntry);
        }

        protected override void OnCancel()
        {
            // This is the same exit DoPiece takes after placing a piece: close the menu, then hand
            // input back to the board.
            Deactivate();
            board.Activate();
        }

        public void Activate(Square square)
        {
            this.square = square;
            selectStage = PieceSelectStage.Color;
            BuildMenu();
            Activate();
        }

        private void Queen(object sender, EventArgs e)
        {
            // The scan covers all 64 squares of the live game board for pieces of the chosen
            // color, including whatever stands on the target square. A count above 8 blocks
            // placement: with eight queens present a ninth is allowed, with nine the message shows
            // and the menu stays open.
            int c = 0;
            for (int i = 0; i < 64; i++)
            {
                PieceType p = GameLibrary.ChessGame.GameBoard.GetPieceAt(Util.Square(i));
                PlayerColor clr = GameLibrary.ChessGame.GameBoard.GetColorAt(Util.Square(i));
                if (clr == color)
                {
                    if(p == PieceType.Queen)
                        c++;
                }
            }
            if (c > 8)
            {
                messageDisplay.ShowMessage("Maximum nine queens allowed");
                return;
            }
            DoPiece(PieceType.Queen);
        }

        private void Knight(object sender, EventArgs e)
        {
            int c = 0;
            for (int i = 0; i < 64; i++)
            {
                PieceType p = GameLibrary.ChessGame.GameBoard.GetPieceAt(Util.Square(i));
                PlayerColor clr = GameLibrary.ChessGame.GameBoard.GetColorAt(Util.Square(i));
                if (clr == color)
                {
                    if (p == PieceType.Knight)
                        c++;
                }
            }
            // Knights, rooks and bishops use the same scan with a bound of 9, so the check rejects
            // once ten are already on the board.
            if (c > 9)
            {
                messageDisplay.ShowMessage("Maximum ten knights allowed");
                return;
            }
            DoPiece(PieceType.Knight);
        }

        private void Rook(object sender, EventArgs e)
        {
            int c = 0;
            for (int i = 0; i < 64; i++)
            {
                PieceType p = GameLibrary.ChessGame.GameBoard.GetPieceAt(Util.Square(i));
                PlayerColor clr = GameLibrary.ChessGame.GameBoard.GetColorAt(Util.Square(i));
                if (clr == color)
                {
                    if (p == PieceType.Rook)
                        c++;
                }
            }
            if (c > 9)
            {
                messageDisplay.ShowMessage("Maximum ten rooks allowed");
                return;
            }
            DoPiece(PieceType.Rook);
        }

        private void Bishop(object sender, EventArgs e)
        {
            int c = 0;
            for (int i = 0; i < 64; i++)
            {
                PieceType p = GameLibrary.ChessGame.GameBoard.GetPieceAt(Util.Square(i));
                PlayerColor clr = GameLibrary.ChessGame.GameBoard.GetColorAt(Util.Square(i));
                if (clr == color)
                {
                    if (p == PieceType.Bishop)
                        c++;
                }
            }
            if (c > 9)
            {
                messageDisplay.ShowMessage("Maximum ten bishops allowed");
                return;
            }
            DoPiece(PieceType.Bishop);
        }

        private void Pawn(object sender, EventArgs e)
        {
            int c = 0;
            for (int i = 0; i < 64; i++)
            {
                PieceType p = GameLibrary.ChessGame.GameBoard.GetPieceAt(Util.Square(i));
                PlayerColor clr = GameLibrary.ChessGame.GameBoard.GetColorAt(Util.Square(i));
                if (clr == color)
                {
                    if (p == PieceType.Pawn)
                        c++;
                }
            }
            // A count above 7 refuses the pawn, so a color holds at most eight.
            if (c > 7)
            {
                messageDisplay.ShowMessage("Maximum eight pawns on a board");
                return;
            }
            bool f = false;
            // Rows 0 and 7 are the back ranks; Pawn.FindValidMoves gives no moves to a pawn there,
            // so such squares are refused and the menu stays open.
            if (square.SqNum / 8 == 7)
            { f = true; }
            if (square.SqNum / 8 == 0)
            { f = true; }
            if (f)
            {
                messageDisplay.ShowMessage("Can not place pawns on back ranks");
            }
            else
            {
                DoPiece(PieceType.Pawn);
            }
        }

        private void DoPiece(PieceType piece)
        {
            // ClearSquare runs before PlacePiece so the chosen piece goes onto an emptied square.
            GameLibrary.ChessGame.GameBoard.ClearSquare(square);
            GameLibrary.ChessGame.GameBoard.PlacePiece(piece, color, square);
            // The board's attack lists, which pawn move generation reads, must be regenerated
            // after the piece is placed; the piece service is then asked to set up its pieces
            // again.
            GameLibrary.ChessGame.GameBoard.GenerateAttackMoves();
            pieceManager.SetupPieces();
            Deactivate();
            board.Activate();
        }

        private void White(object sender, EventArgs e)
        {
            // The stored color is what the type handlers count against and what DoPiece places.
            color = PlayerColor.White;
            selectStage = PieceSelectStage.Type;
            BuildMenu();
        }

        private void Black(object sender, EventArgs e)
        {
            color = PlayerColor.Black;
            selectStage = PieceSelectStage.Type;
            BuildMenu();
        }
    }
}
