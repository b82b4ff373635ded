/*
 * Holds one shared chess Game in a static field; it is created on first use of the class and
 * replaced whenever ResetBoard is called.
 */
using Pwned.Chess;
using System.Net.Sockets;
using Microsoft.Xna.Framework.Net;

namespace Pwned {
    static class GameLibrary
    {
        public static Game ChessGame;

        //static GameLibrary members
        static GameLibrary() {
            ResetBoard();
        }
        public static void ResetBoard() {
            ChessGame = new Game();
        }
    }
}
