/*
 * The game's entry class. It creates the core components and owns static state shared across the
 * program: one Settings object for each of the four controllers, the main controller index, and
 * global flags. At construction it picks the back-buffer size and 4x multisampling. It also
 * subscribes to gamer sign-in and sign-out. Those handlers reset storage, tell the startup and
 * menu services, and on sign-out may move the main controller or leave a network session. The
 * startup component is added in Initialize, once the graphics device exists.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace Pwned
{
    public class Pwned : Game
    {
        public static StorageDeviceManager deviceManager;
        public static GraphicsDeviceManager graphics;

        /// <summary>
        /// One slot for each PlayerIndex, from 0 to 3. All four are filled in the constructor, so
        /// they are never null.
        /// </summary>
        private static Settings[] theSettings = new Settings[4];
        /// <summary>
        /// Starts at -1. Calling Settings() before a controller is chosen indexes theSettings[-1]
        /// and throws.
        /// </summary>
        private static int mainController = -1;
        public static bool Animating = false;
        public static bool IsBoss = false;
        public static bool Unbeatable = false;
        public static bool StartedBySignin = false;

        public static Settings Settings() { return theSettings[MainController]; }
        public static int MainController { get { return mainController; } set { mainController = value; } }

        public static Settings SettingsFor(PlayerIndex player) { return theSettings[(int)player]; }
        public static void SetSettingsFor(PlayerIndex player, Settings s) { theSettings[(int)player] = s; }

        public Pwned()
        {
            // The settings objects must exist before any component runs, because SettingsFor
            // returns them without any check.
            for (int i = 0; i < 4; i++)
                theSettings[i] = new Settings();
            Strings.Culture = System.Globalization.CultureInfo.CurrentCulture;

            GameLibrary.ResetBoard();

            deviceManager = new StorageDeviceManager(this);
            Components.Add(deviceManager);
            Components.Add(new StorageComponent(this));
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferMultiSampling = true;
            // By operator precedence this reads as exactly 1920x1080, or any mode 480 pixels high.
            // Those keep the native size, and everything else falls back to 1280x720. For example,
            // 1366x768 becomes 1280x720.
            if (GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width == 1920 &&
                GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height == 1080 ||
                GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height == 480)
            {
                graphics.PreferredBackBufferWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
                graphics.PreferredBackBufferHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;                
            }
            else
            {
                graphics.PreferredBackBufferWidth = 1280;
                graphics.PreferredBackBufferHeight = 720;
            }
            // The multisample type and quality are applied in this event, which runs while the
            // device is being set up.
            graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);
            Content.RootDirectory = "Content";

            // Create our input service
            Components.Add(new InputComponent(this));

            // Sign-in events and SignedInGamers depend on this component being present.
            Components.Add(new GamerServicesComponent(this));

            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);
            SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(SignedInGamer_SignedIn);
        }


        /// <summary>
        /// Resets the storage device and container for the new profile, then tells the startup
        /// service. The slots and options menus are told only if they are registered, while startup
        /// is assumed to be present.
        /// </summary>
        void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            deviceManager.ResetDeviceFor(e.Gamer.PlayerIndex);
            IPwnedStorage storage = (IPwnedStorage)Services.GetService(typeof(IPwnedStorage));
            storage.ResetContainerFor();

            IPwnedOptionsMenu optionsmenu = (IPwnedOptionsMenu)Services.GetService(typeof(IPwnedOptionsMenu));
            IPwnedSlotsMenu slotsmenu = (IPwnedSlotsMenu)Services.GetService(typeof(IPwnedSlotsMenu));

            IPwnedStartup startup = (IPwnedStartup)Services.GetService(typeof(IPwnedStartup));
            startup.StartedBySignin(Pwned.StartedBySignin);
            if (slotsmenu != null)
                slotsmenu.Signin(e.Gamer.PlayerIndex);
            if (optionsmenu != null)
                optionsmenu.Signin(e.Gamer.PlayerIndex);
        }

        void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            IPwnedStartup startup = (IPwnedStartup)Services.GetService(typeof(IPwnedStartup));
            startup.Signout(e.Gamer.PlayerIndex);

            deviceManager.ResetDeviceFor(e.Gamer.PlayerIndex);
            IPwnedStorage storage = (IPwnedStorage)Services.GetService(typeof(IPwnedStorage));
            storage.ResetContainerFor();
            IPwnedOptionsMenu optionsmenu = (IPwnedOptionsMenu)Services.GetService(typeof(IPwnedOptionsMenu));
            IPwnedSlotsMenu slotsmenu = (IPwnedSlotsMenu)Services.GetService(typeof(IPwnedSlotsMenu));

            IPwnedBoard board = (IPwnedBoard)Services.GetService(typeof(IPwnedBoard));
            IPwnedNetwork network = (IPwnedNetwork)Services.GetService(typeof(IPwnedNetwork));
            IPwnedMainMenu mainmenu = (IPwnedMainMenu)Services.GetService(typeof(IPwnedMainMenu));

            // If I signed off get a new master controller!
            if (MainController == (int)e.Gamer.PlayerIndex)
            {
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    MainController = (int)gamer.PlayerIndex;
                    break;
                }
            }

            // Close the board
            if (network.Network != null && (int)e.Gamer.PlayerIndex == board.ActivePlayerIndex)
                mainmenu.DoLeaveSession();
            if (slotsmenu != null)
                slotsmenu.Signout(e.Gamer.PlayerIndex);
            if (optionsmenu != null)
                optionsmenu.Signout(e.Gamer.PlayerIndex);
        }

        protected override void UnloadContent()
        {
            // Sound is released before the base unload.
            IPwnedSound sound = (IPwnedSound)Services.GetService(typeof(IPwnedSound));
            sound.DoUnload();
            base.UnloadContent();
        }

        /// <summary>
        /// Asks for four samples at quality level 1 on the back buffer. This goes with
        /// PreferMultiSampling set in the constructor.
        /// </summary>
        void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            e.GraphicsDeviceInformation.PresentationParameters.MultiSampleQuality = 1;
            e.GraphicsDeviceInformation.PresentationParameters.MultiSampleType = MultiSampleType.FourSamples;            
        }

        protected override void Initialize()
        {
            // XNAUtil needs the graphics device, which first exists here. The StartupComponent is
            // added before base.Initialize, so that call initializes it together with the rest.
            XNAUtil.Initialize(GraphicsDevice);
            Components.Add(new StartupComponent(this));
            base.Initialize();            
        }

        protected override void LoadContent()
        {
            // Theme fonts and colours are loaded before base.LoadContent. Components such as the
            // message box read Theme in their own LoadContent.
            Theme.LoadResources(Content);
            base.LoadContent();
        }

        protected override void Draw(GameTime gameTime)
        {
            graphics.GraphicsDevice.Clear(Color.Black);
            base.Draw(gameTime);
        }
    }
}
