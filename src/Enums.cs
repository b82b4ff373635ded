/*
 * Declares the shared enums for display, highlighting, board phase, session type and difficulty,
 * plus the menu-entry and message-display contracts.
 */
namespace Pwned
{
    public enum AspectRatioEnum
    {
        Standard,
        Wide,
    };

    public enum HighlightRulesEnum
    {
        None,
        Threats,
        Attacks,
        All
    }

    public enum BoardStates
    {
        Setup,
        Playing
    }

    public enum GameType
    {
        Public,
        Private
    }

    public enum DifficultyLevel
    {
        Novice,
        Intermediate,
        Expert,
        Private
    }

    public interface IMenuEntry
    {
        void OnSelectEntry(Microsoft.Xna.Framework.PlayerIndex playerIndex, bool back);
        void OnActionEntry();
        string Text { get; set; }
    }

    /// <summary>
    /// Combines drawing and updating with ShowMessage, which takes a message and a params array of
    /// extra values.
    /// </summary>
    interface IMessageDisplay : Microsoft.Xna.Framework.IDrawable, Microsoft.Xna.Framework.IUpdateable
    {
        void ShowMessage(string message, params object[] parameters);
    }
}
