/*
 * Declares the contracts the game's screens and services implement: menus and overlays with
 * Activate and Deactivate plus a separate PostInit step, render, scene and skybox components with
 * Enabled and Visible switches, sound access, and per-player storage of stats, settings and saved
 * games keyed by XNA PlayerIndex. Many of these share the same shape, so a caller can show, hide
 * and initialise them the same way.
 */
namespace Pwned
{
    /// <summary>
    /// Members get the implicit values Low = 0, High = 1, Med = 2, so numeric order does not follow
    /// the names; compare by member, not by value.
    /// </summary>
    public enum ResolutionEnum
    {
        Low,
        High,
        Med
    }

    public interface IPwnedPieceMenu
    {
        void Activate(Chess.Square square);
        void Deactivate();
        void PostInit();
    }

    public interface IPwnedPleaseWait
    {
        void Activate();
        void Activate(string message);
        void Deactivate();
    }

    public interface IPwnedPromoteMenu
    {
        void Activate(IPwnedBoard b);
        void Deactivate();
        void PostInit();
    }

    public interface IPwnedRender
    {
        bool Enabled { get; set; }
        bool Visible { get; set; }
        void PostInit();
        /// <summary>
        /// The shadow map is get-only here, as is the skybox texture below, so other components can
        /// read these textures but cannot assign them through these interfaces.
        /// </summary>
        Microsoft.Xna.Framework.Graphics.Texture2D ShadowMap { get; }
        Settings.DimensionsEnum Dimensions { get; set; }
        void Unresolve();
        void SetBloom(Settings.BloomEnum value);
        void SetSpotlight(Settings.SpotlightEnum value);
        void SetShadows(Settings.ShadowsEnum value);
    }

    public interface IPwnedScene
    {
        bool Enabled { get; set; }
        bool Visible { get; set; }
        void SetScene(Settings.Scenes scene);
        void PostInit();
        /// <summary>
        /// DrawModel picks its shader technique by a name string, while DrawDepthMap receives a
        /// whole Effect from the caller.
        /// </summary>
        void DrawModel(string technique);
        void Draw2DModel();
        void DrawDepthMap(Microsoft.Xna.Framework.Graphics.Effect effect);
    }

    public interface IPwnedSessionsMenu
    {
        /// <summary>
        /// The menu receives sessions that were already found, together with their session type and
        /// the player who is browsing.
        /// </summary>
        void Activate(Microsoft.Xna.Framework.Net.AvailableNetworkSessionCollection availableSessions, Microsoft.Xna.Framework.Net.NetworkSessionType sessionType, Microsoft.Xna.Framework.PlayerIndex playerIndex);
        void Deactivate();
        void PostInit();
        bool Visible { get; set; }

    }
    /// <summary>
    /// Implicit values run 0 to 3 from Newbie to Expert, so numeric order matches rising
    /// difficulty.
    /// </summary>
    public enum SingleDifficultyLevel
    {
        Newbie, 
        Novice, 
        Intermediate, 
        Expert
    }
    public interface IPwnedSingleDifficultyMenu
    {
        void Activate();
        void Activate(bool changing);
        void Deactivate();
        void PostInit();
    }

    public interface IPwnedSinglePlayer
    {
        void Activate();
        void Deactivate();
        void PostInit();
        void SetDifficulty(SingleDifficultyLevel difficulty);
    }

    public interface IPwnedSkybox
    {
        bool Enabled { get; set; }
        bool Visible { get; set; }
        void PostInit();
        void SetSkybox(Settings.SkyboxEnum skybox);
        void DrawModel();
        Microsoft.Xna.Framework.Graphics.TextureCube SkyboxTexture { get; }

    }
    /// <summary>
    /// One slots menu serves both saving and loading; the SlotState passed to Activate selects the
    /// mode.
    /// </summary>
    public enum SlotState
    {
        Saving,
        Loading
    }
    public interface IPwnedSlotsMenu
    {
        void Activate(SlotState s, Microsoft.Xna.Framework.PlayerIndex playerIndex);
        void Deactivate();
        void BuildMenu();
        bool Visible { get; set; }
        void Signout(Microsoft.Xna.Framework.PlayerIndex player);
        void PostInit();
        void Signin(Microsoft.Xna.Framework.PlayerIndex player);
    }

    public interface IPwnedSound
    {
        /// <summary>
        /// Exposes the XNA audio engine, sound bank and wave bank, plus separate sound and music
        /// volume setters that take a Settings.Volumes level.
        /// </summary>
        Microsoft.Xna.Framework.Audio.SoundBank SoundBank { get; }
        Microsoft.Xna.Framework.Audio.AudioEngine AudioEngine { get; }
        Microsoft.Xna.Framework.Audio.WaveBank WaveBank { get; }
        void SoundVolume(Settings.Volumes v);
        void MusicVolume(Settings.Volumes v);
        void PlayMusic();
        bool Enabled { get; set; }
        void DoUnload();
    }

    /// <summary>
    /// Unlike most contracts here, startup has no Activate, Deactivate or PostInit; it only handles
    /// sign-out and receives a bool through StartedBySignin.
    /// </summary>
    public interface IPwnedStartup
    {
        void Signout(Microsoft.Xna.Framework.PlayerIndex player);
        void StartedBySignin(bool v);
    }

    public interface IPwnedStateMenu
    {
        /// <summary>
        /// The allowUpdate choice is passed to Activate and can be changed later through
        /// SetAllowUpdate; ActivateForSetup is a separate entry that takes no flag.
        /// </summary>
        void Activate(bool allowUpdate);
        void ActivateForSetup();
        void Deactivate();
        void PostInit();
        bool Visible { get; set; }
        void BuildMenu();
        void SetAllowUpdate(bool allowUpdate);
    }

    public interface IPwnedStats
    {
        void Activate(Microsoft.Xna.Framework.PlayerIndex playerIndex);
        /// <summary>
        /// The three session property sets (live, system link, local) are passed by position; the
        /// order in which they are given must match what the implementation expects.
        /// </summary>
        void Activate(Microsoft.Xna.Framework.PlayerIndex playerIndex, Microsoft.Xna.Framework.Net.NetworkSessionProperties live, Microsoft.Xna.Framework.Net.NetworkSessionProperties systemLink, Microsoft.Xna.Framework.Net.NetworkSessionProperties local);
        void Deactivate();
        bool Visible { get; set; }
        void PostInit();
    }

    public interface IPwnedStatusBar
    {
        bool Enabled { get; set; }
        bool Visible { get; set; }
        void Activate(string message);
        void Deactivate();
        void PostInit();
        Microsoft.Xna.Framework.Rectangle Box { get; }

    }

    /// <summary>
    /// Every load and save is keyed by PlayerIndex, so each player's stats, settings and saved
    /// games are handled separately; the saved-game calls also take an int slot i.
    /// </summary>
    public interface IPwnedStorage
    {
        void PostInit();
        void ResetContainerFor();
        Stats LoadStats(Microsoft.Xna.Framework.PlayerIndex playerIndex);
        void SaveStats(Microsoft.Xna.Framework.PlayerIndex playerIndex, Stats stats);
        SavedGameList LoadSavedGameList(Microsoft.Xna.Framework.PlayerIndex playerIndex);
        void SaveSavedGameList(Microsoft.Xna.Framework.PlayerIndex playerIndex, SavedGameList savedGames);
        Settings LoadSettings(Microsoft.Xna.Framework.PlayerIndex player);
        void SaveSettings(Microsoft.Xna.Framework.PlayerIndex player, Settings s);
        SavedGame LoadGame(int i, Microsoft.Xna.Framework.PlayerIndex playerIndex);
        void SaveGame(int i, SavedGame g, Microsoft.Xna.Framework.PlayerIndex playerIndex);
        void DeleteGame(int i, Microsoft.Xna.Framework.PlayerIndex playerIndex);
    }

    public interface IPwnedTrial
    {
        bool Enabled { get; set; }
        bool Visible { get; set; }
        void Activate();
        void Deactivate();
        void PostInit();
        bool MarketplaceOpen { get; set; }

    }
}
