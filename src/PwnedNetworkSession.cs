/*
 * Enumerates session property keys numbered 0 to 7, and the kinds of storage operation that can be
 * pending.
 */
namespace Pwned
{
    public enum SessionProperty
    {
        Started = 0,
        Finished = 1,
        Wins = 2,
        Losses = 3,
        Draws = 4,
        Highlight = 5,
        Difficulty = 6,
        Custom = 7
    }
    public enum PendingStorageAction
    {
        Startup,
        LoadSettings,
        SaveSettings,
        LoadStats,
        SaveStats,
        LoadGame,
        SaveGame,
        DeleteGame
    }
}
