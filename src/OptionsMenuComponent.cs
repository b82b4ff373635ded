/*
 * Runs the options screen. It builds one menu entry per setting, labelling each from the name
 * tables filled in the constructor and the current values in the shared Pwned.Settings() object.
 * Each entry's handler steps its setting forward, or backward when SelectArgs.back is set,
 * wrapping at both ends. It then saves the whole settings object through the storage service for
 * ThisPlayerIndex, rewrites its own label and usually pushes the new value to the service that
 * uses it. PostInit must run before Activate so the service fields are filled, and Activate must
 * run before any handler, because it loads and applies settings and builds the entries; Signin and
 * Signout reopen the screen for the right player while it is visible.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using System;
using Microsoft.Xna.Framework.Audio;
using System.Xml.Serialization;
namespace Pwned
{
    /// <summary>
    /// Implements IPwnedOptionsMenu on top of MenuComponent, filling that base class's entry list,
    /// title, message and fade fields.
    /// </summary>
    class OptionsMenuComponent : MenuComponent, IPwnedOptionsMenu
    {
        private Settings theSettings = new Settings();
        /// <summary>
        /// Help line per menu position: index i describes the entry added i-th in BuildMenu, so the
        /// two orders must change together. Position 20 is Go Back, which has no help line, and
        /// NewItemSelected gives it an empty message.
        /// </summary>
        private string[] bottom_text = new string[20];
        /// <summary>
        /// Name tables: each is indexed by the integer value of one Settings enum, so a table's
        /// order must follow its enum's order. soundLevels serves both the sound and the music
        /// volume entries.
        /// </summary>
        private string[] soundLevels = new string[4];
        private string[] boardLevels = new string[17];
        private string[] skyboxLevels = new string[11];
        private string[] dimensionLevels = new string[2];
        private string[] slideLevels = new string[2];
        private string[] captureLevels = new string[6];
        /// <summary>
        /// Unlike most tables, these three camera labels are literal English text rather than
        /// Strings resources.
        /// </summary>
        private string[] cameraLevels = new string[3];
        private string[] vibrationLevels = new string[4];
        private string[] lensflareLevels = new string[4];
        private string[] colorLevels = new string[3];
        private string[] selectorLevels = new string[3];
        private string[] cursorLevels = new string[2];
        private string[] sceneLevels = new string[17];
        private string[] bloomLevels = new string[2];
        private string[] spotlightLevels = new string[3];
        private string[] shadowLevels = new string[2];
        /// <summary>
        /// Subtitle drawn by Draw under the title; SetMenuTitle sets it to the options title
        /// formatted with a gamertag or the guest name.
        /// </summary>
        private string thisuser;
        private IPwnedMainMenu menu;
        private IPwnedSound sound;
        private IPwnedBoard board;
        private IPwnedScene scene;
        private IPwnedStorage storage;
        private IPwnedLight lightManager;
        private IPwnedInput input;
        private IPwnedPleaseWait pleasewait;
        private IPwnedRender render;
        private IPwnedPiece pieces;
        private IPwnedSkybox skybox;
        /// <summary>
        /// The player whose storage the handlers save to. Activate sets it, and SetMenuTitle
        /// switches it to the main controller when that player is not signed in.
        /// </summary>
        private PlayerIndex thisPlayer;
        protected int selectedEntry = 0;
        protected int scrolledEntry = 0;
        private IPwnedCamera camera;
        /// <summary>
        /// Status bar visibility recorded in Activate and restored in Deactivate, since Activate
        /// hides the bar while this menu is open.
        /// </summary>
        private bool statusWasVisible;
        private IPwnedStatusBar status;
        /// <summary>
        /// Starts hidden and disabled, so nothing draws or updates until Activate. It registers
        /// itself as a service during construction so that other components' lookups can find it.
        /// All name and help tables are filled once here and are not changed afterwards.
        /// </summary>
        public OptionsMenuComponent(Game game) : base(game)
        {
            Visible = false;
            Enabled = false;

            game.Services.AddService(typeof(IPwnedOptionsMenu), this);

            bloomLevels[0]=Strings.Off;
            bloomLevels[1]=Strings.On;
            shadowLevels[0]=Strings.Off;
            shadowLevels[1]=Strings.On;
            spotlightLevels[0]=Strings.Off;
            spotlightLevels[1]=Strings.Slow;
            spotlightLevels[2]=Strings.Fast;

            boardLevels[0] = Strings.Amber;
            boardLevels[1] = Strings.Cherry;
            boardLevels[2] = Strings.Pine;
            boardLevels[3] = Strings.Oak;
            boardLevels[4] = Strings.Poplar;
            boardLevels[5] = Strings.Ceadar;
            boardLevels[6] = Strings.Spruce;
            boardLevels[7] = Strings.Elm;
            boardLevels[8] = Strings.Maple;
            boardLevels[9] = Strings.Fir;
            boardLevels[10] = Strings.Birtch;
            boardLevels[11] = Strings.Willow;
            boardLevels[12] = Strings.Apple;
            boardLevels[13] = Strings.Banzai;
            boardLevels[14] = Strings.Shoe;
            boardLevels[15] = Strings.Money;

            sceneLevels[0] = Strings.Off;
            sceneLevels[1] = Strings.Outside;
            sceneLevels[2] = Strings.Stone;
            sceneLevels[3] = Strings.Marbel;
            sceneLevels[4] = Strings.Dusk;
            sceneLevels[5] = Strings.Midnight;
            sceneLevels[6] = Strings.Rocky;
            sceneLevels[7] = Strings.BigStones;
            sceneLevels[8] = Strings.Mossy;
            sceneLevels[9] = Strings.Masonic;
            sceneLevels[10] = Strings.Rough;
            sceneLevels[11] = Strings.Time;
            sceneLevels[12] = Strings.Rustic;
            sceneLevels[13] = Strings.Mars;
            sceneLevels[14] = Strings.Desert;
            sceneLevels[15] = Strings.Fault;

            skyboxLevels[0] = Strings.None;
            skyboxLevels[1] = Strings.BrightNight;
            skyboxLevels[2] = Strings.CloudySunrise;
            skyboxLevels[3] = Strings.ColdSky;
            skyboxLevels[4] = Strings.FluffyWhite;
            skyboxLevels[5] = Strings.HighClouds;
            skyboxLevels[6] = Strings.PartlyCloudy;
            skyboxLevels[7] = Strings.RainClouds;
            skyboxLevels[8] = Strings.StormClouds;
            skyboxLevels[9] = Strings.Sunset;
            skyboxLevels[10] = Strings.WinterSky;

            dimensionLevels[0] = Strings.TwoDimensions;
            dimensionLevels[1] = Strings.ThreeDimensions;

            slideLevels[0] = Strings.No;
            slideLevels[1] = Strings.Yes;

            cameraLevels[0] = "Any";
            cameraLevels[1] = "Near";
            cameraLevels[2] = "Far";

            soundLevels[0] = Strings.Off;
            soundLevels[1] = Strings.Low;
            soundLevels[2] = Strings.Medium;
            soundLevels[3] = Strings.High;

            selectorLevels[0] = Strings.Off;
            selectorLevels[1] = Strings.On;
            selectorLevels[2] = Strings.DPad;

            cursorLevels[0] = Strings.No;
            cursorLevels[1] = Strings.Yes;

            colorLevels[0] = Strings.Off;
            colorLevels[1] = Strings.Danger;
            colorLevels[2] = Strings.All;

            lensflareLevels[0] = Strings.None;
            lensflareLevels[1] = Strings.Low;
            lensflareLevels[2] = Strings.Medium;
            lensflareLevels[3] = Strings.High;

            vibrationLevels[0] = Strings.Never;
            vibrationLevels[1] = Strings.Capturing;
            vibrationLevels[2] = Strings.Captured;
            vibrationLevels[3] = Strings.Always;

            captureLevels[0] = Strings.None;
            captureLevels[1] = Strings.Explosion;
            captureLevels[2] = Strings.Gravity;
            captureLevels[3] = Strings.SpiralOut;
            captureLevels[4] = Strings.SpiralIn;
            captureLevels[5] = Strings.Random;

            // menuTitle is set here and again by SetMenuTitle each time the menu is built.
            menuTitle = Strings.Options;
            bottom_text[0] = Strings.AdjustSoundVolume;
            bottom_text[1] = Strings.AdjustMusicVolume;
            bottom_text[2] = Strings.ChessBoardTexture;
            bottom_text[3] = Strings.GroundTexture;
            bottom_text[4] = Strings.SkyAndCloudsTexture;
            bottom_text[5] = Strings.LensFlareIntensity;
            bottom_text[6] = Strings.BloomDescription;
            bottom_text[7] = Strings.SpotlightDescription;
            bottom_text[8] = Strings.TwoOrThreeDimensionalGraphics;
            bottom_text[9] = Strings.SeePiecesMoveAcrossTheBoard;
            bottom_text[10] = Strings.AnimationToPlayDuringCapture;
            bottom_text[11] = "Camera on near or far side when it's your turn";
            bottom_text[12] = Strings.VibrateControllerWhenCapturingOrCaptured;
            bottom_text[13] = Strings.HighlightImportantSquares;
            bottom_text[14] = Strings.FreelyMoveCursorAroundBoard;
            bottom_text[15] = Strings.ToggleCursorOnOrOff;
            bottom_text[16] = "Display captured pieces beside the board";
            bottom_text[17] = "Controller shake on join in network games";
            bottom_text[18] = "Position of main lighting rig";
            bottom_text[19] = Strings.ChangeToMemoryUnitOrHardDrive;
        }


        /// <summary>
        /// Rebuilds every entry from the current settings; clearing first keeps repeated calls
        /// through SetSettings from piling up duplicate entries. Each label is a Strings format
        /// filled with the name at the setting's enum index; for example, a SoundVolume of 2 picks
        /// soundLevels[2], Medium. The add order fixes the positions that bottom_text and
        /// NewItemSelected rely on.
        /// </summary>
        public void BuildMenu()
        {
            MenuEntries.Clear();
            // Refreshes menuTitle and thisuser, and may switch thisPlayer to the main controller,
            // before any entry is made.
            SetMenuTitle(thisPlayer);

            MenuEntry SoundEntry = new MenuEntry(string.Format(Strings.SoundMenu,soundLevels[(int)Pwned.Settings().SoundVolume]));
            SoundEntry.Selected += SoundMenuEntrySelected;
            MenuEntries.Add(SoundEntry);

            MenuEntry MusicEntry = new MenuEntry(string.Format(Strings.MusicMenu, soundLevels[(int)Pwned.Settings().MusicVolume]));
            MusicEntry.Selected += MusicMenuEntrySelected;
            MenuEntries.Add(MusicEntry);

            MenuEntry BoardEntry = new MenuEntry(string.Format(Strings.BoardMenu, boardLevels[(int)Pwned.Settings().Board]));
            BoardEntry.Selected += BoardMenuEntrySelected;
            MenuEntries.Add(BoardEntry);

            MenuEntry SceneEntry = new MenuEntry(string.Format(Strings.GroundMenu, sceneLevels[(int)Pwned.Settings().Scene]));
            SceneEntry.Selected += SceneMenuEntrySelected;
            MenuEntries.Add(SceneEntry);

            MenuEntry SkyboxEntry = new MenuEntry(string.Format(Strings.SkyboxMenu, skyboxLevels[(int)Pwned.Settings().Skybox]));
            SkyboxEntry.Selected += SkyboxMenuEntrySelected;
            MenuEntries.Add(SkyboxEntry);

            MenuEntry LensFlareEntry = new MenuEntry(string.Format(Strings.LensFlareMenu, lensflareLevels[(int)Pwned.Settings().LensFlare]));
            LensFlareEntry.Selected += LensFlare;
            MenuEntries.Add(LensFlareEntry);

            MenuEntry BloomEntry = new MenuEntry(string.Format(Strings.BloomMenu, bloomLevels[(int)Pwned.Settings().Bloom]));
            BloomEntry.Selected += Bloom;
            MenuEntries.Add(BloomEntry);

            MenuEntry SpotlightEntry = new MenuEntry(string.Format(Strings.SpotlightMenu, spotlightLevels[(int)Pwned.Settings().Spotlight]));
            SpotlightEntry.Selected += Spotlight;
            MenuEntries.Add(SpotlightEntry);

            MenuEntry DimensionsMenuEntry = new MenuEntry(string.Format(Strings.DimensionsMenu, dimensionLevels[(int)Pwned.Settings().Dimensions]));
            DimensionsMenuEntry.Selected += DimensionsMenuEntrySelected;
            MenuEntries.Add(DimensionsMenuEntry);

            MenuEntry MoveAnimationEntry = new MenuEntry(string.Format(Strings.SlideMenu, slideLevels[(int)Pwned.Settings().MoveAnimation]));
            MoveAnimationEntry.Selected += MoveAnimation;
            MenuEntries.Add(MoveAnimationEntry);

            MenuEntry CaptureAnimationEntry = new MenuEntry(string.Format(Strings.CaptureMenu, captureLevels[(int)Pwned.Settings().CaptureAnimation]));
            CaptureAnimationEntry.Selected += CaptureAnimation;
            MenuEntries.Add(CaptureAnimationEntry);

            MenuEntry CameraSwitchEntry = new MenuEntry(string.Format(Strings.CameraMenu, cameraLevels[(int)Pwned.Settings().CameraSwitch]));
            CameraSwitchEntry.Selected += CameraSwitch;
            MenuEntries.Add(CameraSwitchEntry);

            MenuEntry VibrationEntry = new MenuEntry(string.Format(Strings.VibrationMenu, vibrationLevels[(int)Pwned.Settings().Vibration]));
            VibrationEntry.Selected += Vibration;
            MenuEntries.Add(VibrationEntry);

            MenuEntry ColorAssistEntry = new MenuEntry(string.Format(Strings.ColorMenu, colorLevels[(int)Pwned.Settings().ColorAssist]));
            ColorAssistEntry.Selected += ColorAssist;
            MenuEntries.Add(ColorAssistEntry);

            MenuEntry SimpleSelectorEntry = new MenuEntry(string.Format(Strings.SelectorMenu, selectorLevels[(int)Pwned.Settings().SimpleSelector]));
            SimpleSelectorEntry.Selected += SimpleSelector;
            MenuEntries.Add(SimpleSelectorEntry);

            MenuEntry ShowcEntry = new MenuEntry(string.Format(Strings.ShowCursor, cursorLevels[(int)Pwned.Settings().ShowCursor]));
            ShowcEntry.Selected += ShowCursor;
            MenuEntries.Add(ShowcEntry);

            // These three entries show the enum member name through ToString instead of a name
            // table. Their handlers format the label the same way, so the text looks alike before
            // and after a change.
            MenuEntry CapturedEntry = new MenuEntry("Show Captured: " + Pwned.Settings().ShowCapturedPieces.ToString());
            CapturedEntry.Selected += ShowCapturedPieces;
            MenuEntries.Add(CapturedEntry);

            MenuEntry NotifyEntry = new MenuEntry("Notify On Join: " + Pwned.Settings().NotifyOnJoin.ToString());
            NotifyEntry.Selected += NotifyOnJoin;
            MenuEntries.Add(NotifyEntry);

            MenuEntry LightingEntry = new MenuEntry("Lighting Side: " + Pwned.Settings().LightingSide.ToString());
            LightingEntry.Selected += LightingSide;
            MenuEntries.Add(LightingEntry);

            // The storage and Go Back entries do not step a value; their handlers never read
            // SelectArgs.
            MenuEntry ChangeStorageEntry = new MenuEntry(Strings.ChangeStorageDevice);
            ChangeStorageEntry.Selected += ChangeStorageDevice;
            MenuEntries.Add(ChangeStorageEntry);

            MenuEntry GoBackEntry = new MenuEntry(Strings.GoBack);
            GoBackEntry.Selected += GoBackMenuEntrySelected;
            MenuEntries.Add(GoBackEntry);

        }
        /// <summary>
        /// Resolves each collaborating service from the game's service container. GetService
        /// returns null for a type that was never registered, and any handler using that field
        /// would then throw a NullReferenceException. This must therefore run after the services
        /// are registered and before Activate.
        /// </summary>
        public override void PostInit()
        {
            menu = (IPwnedMainMenu)base.Game.Services.GetService(typeof(IPwnedMainMenu));
            sound = (IPwnedSound)base.Game.Services.GetService(typeof(IPwnedSound));
            board = (IPwnedBoard)base.Game.Services.GetService(typeof(IPwnedBoard));
            scene = (IPwnedScene)base.Game.Services.GetService(typeof(IPwnedScene));
            storage = (IPwnedStorage)base.Game.Services.GetService(typeof(IPwnedStorage));
            input = (IPwnedInput)base.Game.Services.GetService(typeof(IPwnedInput));
            render = (IPwnedRender)base.Game.Services.GetService(typeof(IPwnedRender));
            pieces = (IPwnedPiece)base.Game.Services.GetService(typeof(IPwnedPiece));
            skybox = (IPwnedSkybox)base.Game.Services.GetService(typeof(IPwnedSkybox));
            // cursor is filled here alongside the other services and used by SetSettings and the
            // ShowCursor handler.
            cursor = (IPwnedCursor)base.Game.Services.GetService(typeof(IPwnedCursor));
            pleasewait = (IPwnedPleaseWait)base.Game.Services.GetService(typeof(IPwnedPleaseWait));
            camera = (IPwnedCamera)base.Game.Services.GetService(typeof(IPwnedCamera));
            status = (IPwnedStatusBar)base.Game.Services.GetService(typeof(IPwnedStatusBar));
            lightManager = (IPwnedLight)base.Game.Services.GetService(typeof(IPwnedLight));
            // The base PostInit runs last, after every service field is set.
            base.PostInit();
        }

        /// <summary>
        /// Loads the main controller's saved settings into Pwned, then pushes each value to its
        /// service: the volumes, the cursor, the board, the dimensions, the scene, the skybox, the
        /// music, bloom, shadows and the spotlight. It ends by rebuilding the menu so the labels
        /// match what was loaded. Passing nocursor as true leaves the cursor's state untouched.
        /// </summary>
        public void SetSettings(bool nocursor)
        {
            // this loads the settings from the proper gamer tag either for main or gamer
            Pwned.SetSettingsFor((PlayerIndex)Pwned.MainController, storage.LoadSettings((PlayerIndex)Pwned.MainController));
            sound.SoundVolume(Pwned.Settings().SoundVolume);
            sound.MusicVolume(Pwned.Settings().MusicVolume);
            if (!nocursor) // activating the mouse takes care of this in XNA
            {
                if (Pwned.Settings().ShowCursor==Settings.ShowCursorEnum.Yes)
                {
                    cursor.Activate();
                }
                else
                {
                    cursor.Deactivate();
                }
            }
            board.SetBoard(Pwned.Settings().Board);
            // Dimensions is set before ResetPieces so that the pieces are rebuilt for the new
            // mode.
            render.Dimensions = Pwned.Settings().Dimensions;
            pieces.ResetPieces(); // the lengths are different so we need to reset the pieces
            scene.SetScene(Pwned.Settings().Scene);
            skybox.SetSkybox(Pwned.Settings().Skybox);
            // PlayMusic runs after MusicVolume has already been applied above.
            sound.PlayMusic();
            render.SetBloom(Pwned.Settings().Bloom);
            // Shadows has no entry in this menu, but it is still applied from the loaded settings.
            render.SetShadows(Pwned.Settings().Shadows);
            render.SetSpotlight(Pwned.Settings().Spotlight);
            BuildMenu();
        }

        public PlayerIndex ThisPlayerIndex
        {
            get { return thisPlayer; }
        }

        /// <summary>
        /// Flips between Visible and Hidden. With only two states, stepping left or right gives the
        /// same result, so SelectArgs.back is not read. After saving and relabelling with the enum
        /// name, it asks the piece service to refresh the captured display.
        /// </summary>
        private void ShowCapturedPieces(object sender, EventArgs e)
        {
            if (Pwned.Settings().ShowCapturedPieces == Settings.CapturedPiecesEnum.Visible)
            {
                Pwned.Settings().ShowCapturedPieces = Settings.CapturedPiecesEnum.Hidden;
            }
            else
            {
                Pwned.Settings().ShowCapturedPieces = Settings.CapturedPiecesEnum.Visible;
            }
            // Like every handler, this saves the whole settings object for ThisPlayerIndex, not
            // just the field that changed.
            storage.SaveSettings(ThisPlayerIndex, Pwned.Settings());
            ((MenuEntry)sender).Text = string.Format("Show Captured: " + Pwned.Settings().ShowCapturedPieces.ToString());
            pieces.UpdateCaptured();
        }
        /// <summary>
        /// Steps the ground setting with wrap-around. Stepping back from Off, value 0, gives -1,
        /// which the check turns into Fault; stepping forward past Fault returns to Off. The new
        /// scene is loaded last, after the fade, the camera moves, the save and the relabel.
        /// </summary>
        private void SceneMenuEntrySelected(object sender, EventArgs e)
        {
            // e must be a SelectArgs; back set means step to the previous value and clear means
            // step to the next.
            if (((SelectArgs)e).back)
            {
                Pwned.Settings().Scene--;
                if ((int)Pwned.Settings().Scene < 0)
                {
                    Pwned.Settings().Scene = Settings.Scenes.Fault;
                }
            }
            else
            {
                Pwned.Settings().Scene++;
                // The last Scenes value must match the last filled sceneLevels slot, or the text
                // lookup below shows an empty slot or runs past the array.
                if (Pwned.Settings().Scene > Settings.Scenes.Fault)
                {
                    Pwned.Settings().Scene = Settings.Scenes.Off;
                }
            }
            Fade();
            camera.CameraDown(20);
            camera.CameraBack(-20);
            storage.SaveSettings(ThisPlayerIndex, Pwned.Settings());
            ((MenuEntry)sender).Text = string.Format(Strings.SceneMenu, sceneLevels[(int)Pwned.Settings().Scene]);
            scene.SetScene(Pwned.Settings().Scene);
        }
        /// <summary>
        /// Uses the same wrap rule as the scene entry: stepping back from None, value 0, gives -1
        /// and lands on WinterSky, and stepping forward from WinterSky returns to None. The new sky
        /// is applied only after the save and the relabel.
        /// </summary>
        private void SkyboxMenuEntrySelected(object sender, EventArgs e)
        {
            if (((SelectArgs)e).back)
            {
                Pwned.Settings().Skybox--;
                if ((int)Pwned.Settings().Skybox < 0)
                {
                    Pwned.Settings().Skybox = Settings.SkyboxEnum.WinterSky;
                }
            }
            else
            {
                Pwned.Settings().Skybox++;
                // WinterSky is the last filled skyboxLevels slot.
                if (Pwned.Settings().Skybox > Settings.SkyboxEnum.WinterSky)
                {
                    Pwned.Settings().Skybox = Settings.SkyboxEnum.None;
                }
            }
            Fade();
            camera.CameraDown(20);
            // The skybox and lens flare entries pass 20 to CameraBack, whereas the scene, board
            // and dimensions entries pass -20.
            camera.CameraBack(20);
            storage.SaveSettings(ThisPlayerIndex, Pwned.Settings());
            ((MenuEntry)sender).Text = string.Format(Strings.SkyboxMenu, skyboxLevels[(int)Pwned.Settings().Skybox]);
            skybox.SetSkybox(Pwned.Settings().Skybox);
        }
        /// <summary>
        /// Handles a two-state setting in the general stepping form. From Off, stepping back gives
        /// -1 and wraps to On; stepping forward from On passes the last value and wraps to Off. The
        /// renderer receives the new value after it has been saved.
        /// </summary>
        private void Bloom(object sender, EventArgs e)
        {
            if (((SelectArgs)e).back)
            {
                Pwned.Settings().Bloom--;
                if ((int)Pwned.Settings().Bloom < 0)
                {
                    Pwned.Settings().Bloom = Settings.BloomEnum.On;
                }
            }
            else
            {
                Pwned.Settings().Bloom++;
                if (Pwned.Settings().Bloom > Settings.BloomEnum.On)
                {
                    Pwned.Settings().Bloom = Settings.BloomEnum.Off;
                }
            }
            Fade();
            storage.SaveSettings(ThisPlayerIndex, Pwned.Settings());
            ((MenuEntry)sender).Text = string.Format(Strings.BloomMenu, bloomLevels[(int)Pwned.Settings().Bloom]);
            render.SetBloom(Pwned.Settings().Bloom);
        }

        /// <summary>
        /// Cycles from Black up to Auto and wraps at both ends. Unlike the other fading handlers,
        /// it fades after saving rather than before. It then hands the light manager the position
        /// of the camera service's active light camera.
        /// </summary>
        private void LightingSide(object sender, EventArgs e)
        {
            if (((SelectArgs)e).back)
            {
                Pwned.Settings().LightingSide--;
                if ((int)Pwned.Settings().LightingSide < 0)
                {
                    Pwned.Settings().LightingSide = Settings.LightingSideEnum.Auto;
                }
            }
            else
            {
                Pwned.Settings().LightingSide++;
                if (Pwned.Settings().LightingSide > Settings.LightingSideEnum.Auto)
                {
                    Pwned.Settings().LightingSide = Settings.LightingSideEnum.Black;
                }
            }
            storage.SaveSettings(ThisPlayerIndex, Pwned.Settings());
            ((MenuEntry)sender).Text = string.Format("Lighting Side: {0}", Pwned.Settings().LightingSide.ToString());
            Fade();
            lightManager.SetCameraPosition(camera.ActiveLightCamera.Position);
        }
        /// <summary>
        /// Three states, Off, Slow and Fast, with wrap-around: forward from Fast returns to Off,
        /// and back from Off goes to Fast. There is no fade; the renderer is updated directly after
        /// the save.
        /// </summary>
        private void Spotlight(object sender, EventArgs e)
        {
            if (((SelectArgs)e).back)
            {
                Pwned.Settings().Spotlight--;
                if ((int)Pwned.Settings().Spotlight < 0)
                {
                    Pwned.Settings().Spotlight = Settings.SpotlightEnum.Fast;
                }
            }
            else
            {
                Pwned.Settings().Spotlight++;
                if (Pwned.Settings().Spotlight > Settings.SpotlightEnum.Fast)
                {
                    Pwned.Settings().Spotlight = Settings.SpotlightEnum.Off;
                }
            }
            storage.SaveSettings(ThisPlayerIndex, Pwned.Settings());
            ((MenuEntry)sender).Text = string.Format(Strings.SpotlightMenu, spotlightLevels[(int)Pwned.Settings().Spotlight]);
            render.SetSpotlight(Pwned.Settings().Spotlight);
        }
        /// <summary>
        /// A two-state cycle between No and Yes. This handler only saves and relabels; it calls no
        /// other service.
        /// </summary>
        private void NotifyOnJoin(object sender, EventArgs e)
        {
            if (((SelectArgs)e).back)
            {
                Pwned.Settings().NotifyOnJoin--;
                if ((int)Pwned.Settings().NotifyOnJoin < 0)
                {
                    Pwned.Settings().NotifyOnJoin = Settings.NotifyOnJoinEnum.Yes;
                }
            }
            else
            {
                Pwned.Settings().NotifyOnJoin++;
                if (Pwned.Settings().NotifyOnJoin > Settings.NotifyOnJoinEnum.Yes)
                {
                    Pwned.Settings().NotifyOnJoin = Settings.NotifyOnJoinEnum.No;
                }
            }
            storage.SaveSettings(ThisPlayerIndex, Pwned.Settings());
            ((MenuEntry)sender).Text = string.Format("Notify On Join: {0}", Pwned.Settings().NotifyOnJoin.ToString());
        }
        /// <summary>
        /// Steps the slide setting between No and Yes. The value is only saved and relabelled, with
        /// no service call here.
        /// </summary>
        private void MoveAnimation(object sender, EventArgs e)
        {
            if (((SelectArgs)e).back)
            {
                Pwned.Settings().MoveAnimation--;
                if ((int)Pwned.Settings().MoveAnimation < 0)
                {
                    Pwned.Settings().MoveAnimation = Settings.MoveAnimationEnum.Yes;
                }
            }
            else
            {
                Pwned.Settings().MoveAnimation++;
                if (Pwned.Settings().MoveAnimation > Settings.MoveAnimationEnum.Yes)
                {
                    Pwned.Settings().MoveAnimation = Settings.MoveAnimationEnum.No;
                }
            }
            storage.SaveSettings(ThisPlayerIndex, Pwned.Settings());
            ((MenuEntry)sender).Text = string.Format(Strings.SlideMenu, slideLevels[(int)Pwned.Settings().MoveAnimation]);
        }
        /// <summary>
        /// Four levels from None to High, wrapping at both ends. It fades and moves the camera like
        /// the sky entry, but it makes no render call of its own after saving.
        /// </summary>
        private void LensFlare(object sender, EventArgs e)
        {
            if (((SelectArgs)e).back)
            {
                Pwned.Settings().LensFlare--;
                if ((int)Pwned.Settings().LensFlare < 0)
                {
                    Pwned.Settings().LensFlare = Settings.LensFlareEnum.High;
                }
            }
            else
            {
                Pwned.Settings().LensFlare++;
                if (Pwned.Settings().LensFlare > Settings.LensFlareEnum.High)
                {
                    Pwned.Settings().LensFlare = Settings.LensFlareEnum.None;
                }
            }
            Fade();
            camera.CameraDown(20);
            camera.CameraBack(20);
            storage.SaveSettings(ThisPlayerIndex, Pwned.Settings());
            ((MenuEntry)sender).Text = string.Format(Strings.LensFlareMenu, lensflareLevels[(int)Pwned.Settings().LensFlare]);
        }
        /// <summary>
        /// Shows the help line for the highlighted position. The bounds check covers Go Back at
        /// position 20, which has no help text, so it gets an empty message instead of an index
        /// error. fadeStart is reset before the base call, as Activate also does after opening the
        /// menu.
        /// </summary>
        protected override void NewItemSelected()
        {
            if (SelectedId < bottom_text.Length)
            {
                menuMessage = bottom_text[SelectedId];
            }
            else
            {
                menuMessage = "";
            }
            fadeStart = 0;
            base.NewItemSelected();
        }
        /// <summary>
        /// Draws the base menu first, then runs a separate sprite batch pass for the player
        /// subtitle. That pass draws a gradient band across the full viewport width, 15 pixels
        /// below the title line inside the title-safe area, and centres thisuser on it. For
        /// example, with a title-safe top of 36 and a title line spacing of 50, the band starts at
        /// y 101 and is as tall as the measured subtitle text.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            Viewport view = base.GraphicsDevice.Viewport;
            Rectangle title_safe = view.TitleSafeArea;
            string draw_text = thisuser;
            Vector2 text_size = Theme.FontSubTitle.MeasureString(draw_text);
            Rectangle linepos = new Rectangle(0, title_safe.Top + Theme.FontTitle.LineSpacing + 15,base.GraphicsDevice.Viewport.Width, (int)text_size.Y);
            spriteBatch.Draw(gradientTexture, linepos, Theme.GradientLine);
            // The origin is half the text size, so the given position is the text's centre rather
            // than its top-left corner.
            spriteBatch.DrawString(Theme.FontSubTitle, draw_text, 
                new Vector2(title_safe.Center.X, linepos.Center.Y), 
                Color.White, 0f, text_size / 2, 1f, SpriteEffects.None, 0f);

            spriteBatch.End();
        }
        /// <summary>
        /// While the menu is shown, a sign-in restarts it through Deactivate and Activate for that
        /// player. That may make the player the main controller and reloads the settings. When the
        /// menu is hidden, nothing happens.
        /// </summary>
        public void Signin(PlayerIndex player)
        {
            if (Visible)
            {
                Deactivate();
                Activate(player);
            }
        }
        /// <summary>
        /// Cycles through Off, Danger and All, wrapping at both ends. After the save and relabel,
        /// it calls the static Highlighter.Update.
        /// </summary>
        private void ColorAssist(object sender, EventArgs e)
        {
            if (((SelectArgs)e).back)
            {
                Pwned.Settings().ColorAssist--;
                if ((int)Pwned.Settings().ColorAssist < 0)
                {
                    Pwned.Settings().ColorAssist = Settings.ColorAssistEnum.All;
                }
            }
            else
            {
                Pwned.Settings().ColorAssist++;
                if (Pwned.Settings().ColorAssist > Settings.ColorAssistEnum.All)
                {
                    Pwned.Settings().ColorAssist = Settings.ColorAssistEnum.Off;
                }
            }
            storage.SaveSettings(ThisPlayerIndex, Pwned.Settings());
            ((MenuEntry)sender).Text = string.Format(Strings.ColorMenu, colorLevels[(int)Pwned.Settings().ColorAssist]);
            Highlighter.Update();
        }
        /// <summary>
        /// Both callbacks do nothing. The open container is dropped, so the settings are reloaded
        /// from the device the player chooses, then SetSettings applies them and rebuilds the menu.
        /// </summary>
        private void ChangeStorageDevice(object sender, EventArgs e)
        {
            Pwned.deviceManager.ForcePromptForDevice(ThisPlayerIndex, new EventHandler<EventArgs>(delegate (object o, EventArgs g) { return; }), delegate (object o, EventArgs g) { return; });
            storage.ResetContainerFor();
            Pwned.SetSettingsFor(ThisPlayerIndex, storage.LoadSettings(ThisPlayerIndex));
            // SetSettings loads again for the main controller and applies every value, the cursor
            // included, because false is passed.
            SetSettings(false);
        }
        /// <summary>
        /// Three values, Off, On and DPad, wrapping at both ends; the value is only saved and
        /// relabelled.
        /// </summary>
        private void SimpleSelector(object sender, EventArgs e)
        {
            if (((SelectArgs)e).back)
            {
                Pwned.Settings().SimpleSelector--;
                if ((int)Pwned.Settings().SimpleSelector < 0)
                {
                    Pwned.Settings().SimpleSelector = Settings.SimpleSelectorEnum.DPad;
                }
            }
            else
            {
                Pwned.Settings().SimpleSelector++;
                if (Pwned.Settings().SimpleSelector > Settings.SimpleSelectorEnum.DPad)
                {
                    Pwned.Settings().SimpleSelector = Settings.SimpleSelectorEnum.Off;
                }
            }
            storage.SaveSettings(ThisPlayerIndex, Pwned.Settings());
            ((MenuEntry)sender).Text = string.Format(Strings.SelectorMenu, selectorLevels[(int)Pwned.Settings().SimpleSelector]);
        }
        /// <summary>
        /// Toggles between No and Yes, saves and relabels, then switches the cursor to match
        /// straight away.
        /// </summary>
        private void ShowCursor(object sender, EventArgs e)
        {
            if (((SelectArgs)e).back)
            {
                Pwned.Settings().ShowCursor--;
                if ((int)Pwned.Settings().ShowCursor < 0)
                {
                    Pwned.Settings().ShowCursor = Settings.ShowCursorEnum.Yes;
                }
            }
            else
            {
                Pwned.Settings().ShowCursor++;
                if (Pwned.Settings().ShowCursor > Settings.ShowCursorEnum.Yes)
                {
                    Pwned.Settings().ShowCursor = Settings.ShowCursorEnum.No;
                }
            }
            storage.SaveSettings(ThisPlayerIndex, Pwned.Settings());
            ((MenuEntry)sender).Text = string.Format(Strings.ShowCursor, cursorLevels[(int)Pwned.Settings().ShowCursor]);
            // Only No turns the cursor off.
            if (Pwned.Settings().ShowCursor == Settings.ShowCursorEnum.No)
            {
                cursor.Deactivate();
            }
            else
            {
                cursor.Activate();
            }
        }
        /// <summary>
        /// Cycles through Any, Near and Far with wrap-around. After saving, it asks the board
        /// service to choose its camera again.
        /// </summary>
        private void CameraSwitch(object sender, EventArgs e)
        {
            if (((SelectArgs)e).back)
            {
                Pwned.Settings().CameraSwitch--;
                if ((int)Pwned.Settings().CameraSwitch < 0)
                {
                    Pwned.Settings().CameraSwitch = Settings.CameraSwitchEnum.Far;
                }
            }
            else
            {
                Pwned.Settings().CameraSwitch++;
                if (Pwned.Settings().CameraSwitch > Settings.CameraSwitchEnum.Far)
                {
                    Pwned.Settings().CameraSwitch = Settings.CameraSwitchEnum.Any;
                }
            }
            storage.SaveSettings(ThisPlayerIndex, Pwned.Settings());
            ((MenuEntry)sender).Text = string.Format(Strings.CameraMenu, cameraLevels[(int)Pwned.Settings().CameraSwitch]);
            board.ChooseCamera();
        }
        /// <summary>
        /// Four values from Never to Always, wrapping at both ends; the value is only saved and
        /// relabelled.
        /// </summary>
        private void Vibration(object sender, EventArgs e)
        {
            if (((SelectArgs)e).back)
            {
                Pwned.Settings().Vibration--;
                if ((int)Pwned.Settings().Vibration < 0)
                {
                    Pwned.Settings().Vibration = Settings.VibrateEnum.Always;
                }
            }
            else
            {
                Pwned.Settings().Vibration++;
                if (Pwned.Settings().Vibration > Settings.VibrateEnum.Always)
                {
                    Pwned.Settings().Vibration = Settings.VibrateEnum.Never;
                }
            }
            storage.SaveSettings(ThisPlayerIndex, Pwned.Settings());
            ((MenuEntry)sender).Text = string.Format(Strings.VibrationMenu, vibrationLevels[(int)Pwned.Settings().Vibration]);
        }
        /// <summary>
        /// Six values from None to Random, wrapping at both ends, so stepping back from None lands
        /// on Random. The value is only saved and relabelled.
        /// </summary>
        private void CaptureAnimation(object sender, EventArgs e)
        {
            if (((SelectArgs)e).back)
            {
                Pwned.Settings().CaptureAnimation--;
                if ((int)Pwned.Settings().CaptureAnimation < 0)
                {
                    Pwned.Settings().CaptureAnimation = Settings.CaptureAnimationEnum.Random;
                }
            }
            else
            {
                Pwned.Settings().CaptureAnimation++;
                if (Pwned.Settings().CaptureAnimation > Settings.CaptureAnimationEnum.Random)
                {
                    Pwned.Settings().CaptureAnimation = Settings.CaptureAnimationEnum.None;
                }
            }
            storage.SaveSettings(ThisPlayerIndex, Pwned.Settings());
            ((MenuEntry)sender).Text = string.Format(Strings.CaptureMenu, captureLevels[(int)Pwned.Settings().CaptureAnimation]);
        }
        /// <summary>
        /// Builds thisuser in two passes. The first uses the main controller's gamer, falling back
        /// to the guest name; the second, when player is signed in, uses that player's gamertag.
        /// Gamertags are passed through XNAUtil.MakeFontSafe before formatting. If player is not
        /// signed in, thisPlayer falls back to the main controller, so later saves go to that
        /// controller.
        /// </summary>
        private void SetMenuTitle(PlayerIndex player)
        {
            // With no one signed in on the main controller, the default name is Guest.
            SignedInGamer theGamer = Gamer.SignedInGamers[(PlayerIndex)Pwned.MainController]; // use this as a default if there's no one else logged in
            menuTitle = Strings.Options;
            thisuser = string.Format(Strings.OptionsTitle, theGamer == null ? Strings.Guest : XNAUtil.MakeFontSafe(theGamer.Gamertag));
            if (IsSignedIn(player))
            {
                theGamer = Gamer.SignedInGamers[player];
                if (theGamer != null)
                {
                    thisuser = string.Format(Strings.OptionsTitle, XNAUtil.MakeFontSafe(theGamer.Gamertag));
                }
            }
            else
            {
                thisPlayer = (PlayerIndex)Pwned.MainController;
            }
        }
        /// <summary>
        /// Acts only when the signed-out player is the one this menu serves and the menu is
        /// showing. It then reopens the menu for the main controller, which reloads that
        /// controller's settings.
        /// </summary>
        public void Signout(PlayerIndex player)
        {
            if (thisPlayer == player)
            {
                if (Visible)
                {
                    Deactivate();
                    Activate((PlayerIndex)Pwned.MainController);
                }
            }
        }
        /// <summary>
        /// Restores the status bar to the visibility Activate recorded, then hides the menu through
        /// the base class.
        /// </summary>
        public void Deactivate()
        {
            status.Visible = statusWasVisible;
            base.Deactivate();
        }
        /// <summary>
        /// Opens the menu for a player. A signed-in player becomes the main controller, so
        /// SetSettings, which loads for the main controller, loads that player's settings; a guest
        /// leaves the main controller unchanged. The status bar's visibility is recorded for
        /// Deactivate before the bar is hidden. The title, settings and entries are all set up
        /// before the base Activate shows the menu.
        /// </summary>
        public void Activate(PlayerIndex player)
        {
            if (Gamer.SignedInGamers[player] != null)
            {
                Pwned.MainController = (int)player;
            }

            // make sure the status bar is deactivated
            if (status.Visible)
            {
                statusWasVisible = true;
            }
            else
            {
                statusWasVisible = false;
            }
            status.Deactivate();

            // Presence is set for the player passed in, even when that player is a guest.
            XNAUtil.SetPresenceFor(player, GamerPresenceMode.ConfiguringSettings);
            thisPlayer = player; // this is used to track which user for signing out
            SetMenuTitle(player);
            SetSettings(false);
            // The please-wait screen is dismissed only after the settings have been loaded and
            // applied.
            pleasewait.Deactivate();
            Activate(); // call base activate
            fadeStart = 0; // draw faded msg
        }
        /// <summary>
        /// Closes this menu, which restores the status bar, then reopens the main menu; OnCancel
        /// does the same for the cancel input.
        /// </summary>
        private void GoBackMenuEntrySelected(object sender, EventArgs e)
        {
            this.Deactivate();
            menu.Activate();
        }
        protected override void OnCancel()
        {
            this.Deactivate();
            menu.Activate();
        }
        /// <summary>
        /// Toggles between Two and Three, wrapping at both ends. After saving, the renderer mode is
        /// set before ResetPieces so the pieces are rebuilt for the new mode. The captured pieces
        /// are refreshed after that.
        /// </summary>
        private void DimensionsMenuEntrySelected(object sender, EventArgs e)
        {
            if (((SelectArgs)e).back)
            {
                Pwned.Settings().Dimensions--;
                if ((int)Pwned.Settings().Dimensions < 0)
                {
                    Pwned.Settings().Dimensions = Settings.DimensionsEnum.Three;
                }
            }
            else
            {
                Pwned.Settings().Dimensions++;
                if (Pwned.Settings().Dimensions > Settings.DimensionsEnum.Three)
                {
                    Pwned.Settings().Dimensions = Settings.DimensionsEnum.Two;
                }
            }
            Fade();
            camera.CameraDown(20);
            camera.CameraBack(-20);
            storage.SaveSettings(ThisPlayerIndex, Pwned.Settings());
            ((MenuEntry)sender).Text = string.Format(Strings.DimensionsMenu, dimensionLevels[(int)Pwned.Settings().Dimensions]);
            render.Dimensions = Pwned.Settings().Dimensions;
            pieces.ResetPieces(); // the lengths are different so we need to reset the pieces
            pieces.UpdateCaptured();
        }
        /// <summary>
        /// Four volumes with wrap-around: forward from High gives Off, and back from Off gives -1,
        /// which wraps to High. The label and the sound service both read the new value after it
        /// has been saved.
        /// </summary>
        private void SoundMenuEntrySelected(object sender, EventArgs e)
        {
            if (((SelectArgs)e).back)
            {
                Pwned.Settings().SoundVolume--;
                if ((int)Pwned.Settings().SoundVolume < 0)
                {
                    Pwned.Settings().SoundVolume = Settings.Volumes.High;
                }
            }
            else
            {
                Pwned.Settings().SoundVolume++;
                if (Pwned.Settings().SoundVolume > Settings.Volumes.High)
                {
                    Pwned.Settings().SoundVolume = Settings.Volumes.Off;
                }
            }
            storage.SaveSettings(ThisPlayerIndex, Pwned.Settings());
            ((MenuEntry)sender).Text = string.Format(Strings.SoundMenu, soundLevels[(int)Pwned.Settings().SoundVolume]);
            sound.SoundVolume(Pwned.Settings().SoundVolume);
        }
        /// <summary>
        /// Uses the same cycle and the same soundLevels table as the sound entry, applied to the
        /// music volume.
        /// </summary>
        private void MusicMenuEntrySelected(object sender, EventArgs e)
        {
            if (((SelectArgs)e).back)
            {
                Pwned.Settings().MusicVolume--;
                if ((int)Pwned.Settings().MusicVolume < 0)
                {
                    Pwned.Settings().MusicVolume = Settings.Volumes.High;
                }
            }
            else
            {
                Pwned.Settings().MusicVolume++;
                if (Pwned.Settings().MusicVolume > Settings.Volumes.High)
                {
                    Pwned.Settings().MusicVolume = Settings.Volumes.Off;
                }
            }
            storage.SaveSettings(ThisPlayerIndex, Pwned.Settings());
            ((MenuEntry)sender).Text = string.Format(Strings.MusicMenu, soundLevels[(int)Pwned.Settings().MusicVolume]);
            sound.MusicVolume(Pwned.Settings().MusicVolume);
        }
        /// <summary>
        /// Sixteen boards from Amber to Money, wrapping at both ends, so stepping back from Amber
        /// goes to Money. The board texture is set last, after the fade, the camera moves, the save
        /// and the relabel.
        /// </summary>
        private void BoardMenuEntrySelected(object sender, EventArgs e)
        {
            if (((SelectArgs)e).back)
            {
                Pwned.Settings().Board--;
                if ((int)Pwned.Settings().Board < 0)
                {
                    Pwned.Settings().Board = Settings.Boards.Money;
                }
            }
            else
            {
                Pwned.Settings().Board++;
                if (Pwned.Settings().Board > Settings.Boards.Money)
                {
                    Pwned.Settings().Board = Settings.Boards.Amber;
                }
            }
            Fade();
            camera.CameraDown(20);
            camera.CameraBack(-20);
            storage.SaveSettings(ThisPlayerIndex, Pwned.Settings());
            ((MenuEntry)sender).Text = string.Format(Strings.BoardMenu, boardLevels[(int)Pwned.Settings().Board]);
            board.SetBoard(Pwned.Settings().Board);
        }
    }
}
