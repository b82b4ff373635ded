/*
 * Works out a tint color and an on/off flag for each of the 64 board squares. The colors come from
 * the current chess position, the selected source square, the board's highlight rules and the
 * player's color-assist setting. Update rebuilds every tint, stores the result in the old arrays
 * and then calls UpdateFast. UpdateFast restores that stored result and adds a dark gray hover
 * tint, so it can run between full updates without recomputing anything. Initialize must run
 * first, because both update methods read the board service it fetches.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pwned {
    public static class Highlighter {
        /// <summary>
        /// Tint for each square, indexed 0-63 to match the bit position in the 64-bit bitboards; a
        /// color only counts when the matching enabled flag is true.
        /// </summary>
        public static Vector4[] meshTintColor = new Vector4[64];
        public static bool[] meshTintEnabled = new bool[64];
        /// <summary>
        /// Result of the last full Update, without the hover tint; UpdateFast copies it back each
        /// call so hover tints never pile up.
        /// </summary>
        public static Vector4[] oldMeshTintColor = new Vector4[64];
        public static bool[] oldMeshTintEnabled = new bool[64];

        /// <summary>
        /// Normalized RGBA colors with components from 0 to 1, built once in the static
        /// constructor.
        /// </summary>
        private static Vector4 colorBlue;
        private static Vector4 colorCyan;
        private static Vector4 colorRed;
        private static Vector4 colorDarkGreen;
        private static Vector4 colorDarkGray;
        private static Vector4 colorbWhite;

        /// <summary>
        /// Board service set by Initialize; it stays null until then, so either update method would
        /// throw.
        /// </summary>
        private static IPwnedBoard board;

        /// <summary>
        /// Each byte color is divided by 255 to give 0-1 components; for example the custom red
        /// (179, 30, 30, 255) becomes about (0.70, 0.12, 0.12, 1).
        /// </summary>
        static Highlighter() {
            var tintBlue = Color.CornflowerBlue;
            var tintRed = new Color(179, 30, 30);

            var tintCyan = Color.Cyan;
            var tintDarkGreen = Color.DarkGreen;
            var tintDarkGray = Color.DarkGray;
            var tintbWhite = Color.White;

            colorBlue = new Vector4(tintBlue.R, tintBlue.G, tintBlue.B, tintBlue.A) / 255;
            colorCyan = new Vector4(tintCyan.R, tintCyan.G, tintCyan.B, tintCyan.A) / 255;
            colorRed = new Vector4(tintRed.R, tintRed.G, tintRed.B, tintRed.A) / 255;
            colorDarkGreen = new Vector4(tintDarkGreen.R, tintDarkGreen.G, tintDarkGreen.B, tintDarkGreen.A) / 255;
            colorDarkGray = new Vector4(tintDarkGray.R, tintDarkGray.G, tintDarkGray.B, tintDarkGray.A) / 255;
            colorbWhite = new Vector4(tintbWhite.R, tintbWhite.G, tintbWhite.B, tintbWhite.A) / 255;
        }

        static public void Initialize(Game game) {
            board = (IPwnedBoard)game.Services.GetService(typeof(IPwnedBoard));
        }


        /// <summary>
        /// Tints square i only when it holds a piece of the side to move. Later writes overwrite
        /// earlier ones, and cyan is not written over red, so red for a threatened piece beats
        /// cyan for a capture, which beats blue for a movable piece.
        /// </summary>
        static void Step1Select(int i) {
            UInt64 attacks = 0;
            // Bit mask for square i; for example i = 3 gives 2^3 = 8.
            UInt64 comp = (UInt64)Math.Pow(2, i);
            // The side not to move, whose attack bitboard marks the squares it threatens.
            var opponent = GameLibrary.ChessGame.GameBoard.State.WhosTurn == Chess.PlayerColor.Black ? Chess.PlayerColor.White : Chess.PlayerColor.Black;
            attacks = GameLibrary.ChessGame.GameBoard.GetAttacks(opponent);
            if (GameLibrary.ChessGame.GameBoard.GetColorAt(i) == GameLibrary.ChessGame.GameBoard.State.WhosTurn) {
                var validMoves = GameLibrary.ChessGame.GameBoard.GetValidMovesBB(new Chess.Square(i));
                // A nonzero bitboard means the piece has at least one legal move; blue is only
                // shown under the All color-assist setting.
                if (validMoves > 0) {
                    if (Pwned.SettingsFor(board.ThisPlayerIndex).ColorAssist == Settings.ColorAssistEnum.All) {
                        meshTintColor[i] = colorBlue;
                        meshTintEnabled[i] = true;
                    }
                }

                // Moves
                for (int index = 0; index < 64; index++) {
                    // Mask for a candidate target square; the loop tests every square against the
                    // selected piece's legal moves.
                    var comp2 = (UInt64)Math.Pow(2, index);

                    if ((validMoves & comp2) == comp2) {
                        if (board.HighlightRules == HighlightRulesEnum.All || board.HighlightRules == HighlightRulesEnum.Attacks) {
                            // Attack attempt
                            if (GameLibrary.ChessGame.GameBoard.GetColorAt(index) == opponent) {
                                if (Pwned.SettingsFor(board.ThisPlayerIndex).ColorAssist == Settings.ColorAssistEnum.All && !meshTintColor[i].Equals(colorRed)) {
                                    meshTintColor[i] = colorCyan;
                                    meshTintEnabled[i] = true;
                                }
                            }
                        }
                    }

                    // yourself under attack
                    if (board.HighlightRules == HighlightRulesEnum.All || board.HighlightRules == HighlightRulesEnum.Threats) {
                        // comp == comp2 holds only when index equals i, so this test fires once,
                        // on the pass where index reaches i. Red only needs color assist not to be
                        // Off, so threats show under more settings than blue or cyan.
                        if ((attacks & comp2) == comp2 && comp == comp2) {
                            if (Pwned.SettingsFor(board.ThisPlayerIndex).ColorAssist != Settings.ColorAssistEnum.Off) {
                                meshTintColor[i] = colorRed;
                                meshTintEnabled[i] = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cheap per-frame pass that needs a full Update to have run at least once, since it starts
        /// from the stored old arrays.
        /// </summary>
        static public void UpdateFast() {
            for (int i = 0; i < 64; i++) {
                meshTintColor[i] = oldMeshTintColor[i];
                meshTintEnabled[i] = oldMeshTintEnabled[i];
            }

            // -1 means no square is under the mouse. The gray is only added to an untinted square,
            // so hover never hides a real highlight.
            if (board.MouseOverSquare > -1) {
                if (meshTintEnabled[board.MouseOverSquare] == false) {
                    meshTintColor[board.MouseOverSquare] = colorDarkGray;
                    meshTintEnabled[board.MouseOverSquare] = true;
                }
            }
        }

        /// <summary>
        /// Full rebuild: every square is reset, highlights are layered in a fixed order, the source
        /// square is marked, the result is stored, and hover is added last.
        /// </summary>
        static public void Update() {
            UInt64 attacks = 0;
            UInt64 validMoves = 0;

            // -1 means nothing is selected; validMoves then stays 0, so no destination tints
            // appear.
            if (board.SourceSquare > -1) {
                validMoves = GameLibrary.ChessGame.GameBoard.GetValidMovesBB(new Chess.Square(board.SourceSquare));
            }

            var ownAttacks = GameLibrary.ChessGame.GameBoard.GetAttacks(GameLibrary.ChessGame.GameBoard.State.WhosTurn);
            var opponent = GameLibrary.ChessGame.GameBoard.State.WhosTurn == Chess.PlayerColor.Black ? Chess.PlayerColor.White : Chess.PlayerColor.Black;
            attacks = GameLibrary.ChessGame.GameBoard.GetAttacks(opponent);

            for (int i = 0; i < 64; i++) {
                // Every square is cleared first, so while the game is inactive only the source
                // square can end up tinted.
                meshTintColor[i] = Vector4.Zero;
                meshTintEnabled[i] = false;

                UInt64 comp = (UInt64)Math.Pow(2, i);

                if (board.GameActive) {
                    // Both branches call Step1Select; the moving branch then writes destination
                    // tints over its result.
                    if (board.SourceSquare == -1) {
                        // Not moving anything yet.
                        Step1Select(i);
                    } 
                    else {
                        // Moving something
                        Step1Select(i);
                        // Square i is a legal destination for the selected piece. Later writes
                        // override earlier ones, so green can be replaced by cyan for a capture
                        // and then by red.
                        if ((validMoves & comp) == comp) {
                            if (Pwned.SettingsFor(board.ThisPlayerIndex).ColorAssist == Settings.ColorAssistEnum.All) {
                                meshTintColor[i] = colorDarkGreen;
                                meshTintEnabled[i] = true;
                            }

                            // Attack attempt
                            if (GameLibrary.ChessGame.GameBoard.GetColorAt(i) == opponent) {
                                if (Pwned.SettingsFor(board.ThisPlayerIndex).ColorAssist == Settings.ColorAssistEnum.All) {
                                    if (board.HighlightRules == HighlightRulesEnum.All || board.HighlightRules == HighlightRulesEnum.Attacks) {
                                        meshTintColor[i] = colorCyan;
                                        meshTintEnabled[i] = true;
                                    }
                                }

                                if (Pwned.SettingsFor(board.ThisPlayerIndex).ColorAssist != Settings.ColorAssistEnum.Off) {
                                    if (board.HighlightRules == HighlightRulesEnum.All || board.HighlightRules == HighlightRulesEnum.Threats) {
                                        // Now to see if the attack would endanger your piece...
                                        // Works on a copy with the target square emptied. It then
                                        // checks whether the opponent covers that square, meaning
                                        // the capturing piece could be taken back.
                                        var b = new Chess.Board(GameLibrary.ChessGame.GameBoard);
                                        b.ClearSquare(new Chess.Square(i));
                                        // Attacks are regenerated after the square is cleared so
                                        // that the copy's attack bitboard reflects the emptied
                                        // square.
                                        b.GenerateAttackMoves();

                                        // comp still marks square i, the capture target, so a red
                                        // tint here overrides the cyan capture tint.
                                        var attacks2 = b.GetAttacks(opponent);
                                    
                                        if ((attacks2 & comp) == comp) {
                                            meshTintColor[i] = colorRed;
                                            meshTintEnabled[i] = true;
                                        }
                                    }
                                }
                            }

                            // yourself under attack
                            if ((attacks & comp) == comp) {
                                if (board.HighlightRules == HighlightRulesEnum.All || board.HighlightRules == HighlightRulesEnum.Threats) {
                                    if (Pwned.SettingsFor(board.ThisPlayerIndex).ColorAssist != Settings.ColorAssistEnum.Off) {
                                        meshTintColor[i] = colorRed;
                                        meshTintEnabled[i] = true;
                                    }
                                }
                            }
                        }
                    }
                }
                
            }

            if (board.SourceSquare > -1) {
                // Marked last, so white on the selected square overrides every other tint.
                meshTintColor[board.SourceSquare] = colorbWhite;
                meshTintEnabled[board.SourceSquare] = true;
            }

            // now to update the internal storage
            for (int i = 0; i < 64; i++) {
                // Stored before the hover tint is added, which keeps the old arrays free of hover.
                oldMeshTintColor[i] = meshTintColor[i];
                oldMeshTintEnabled[i] = meshTintEnabled[i];
            }
            // Adds the hover tint on top of the freshly stored result.
            UpdateFast();
        }
    }
}
