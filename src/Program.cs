/*
 * Entry point that creates the Pwned game, runs it, then disposes it.
 */
namespace Pwned {
    static class Program {
        static void Main(string[] args) {
            using (var game = new Pwned()) { game.Run(); }
        }
    }
}
