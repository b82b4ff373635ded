using System;
using System.Collections.Generic;
using Gamer = Microsoft.Xna.Framework.GamerServices.Gamer;
using Guide = Microsoft.Xna.Framework.GamerServices.Guide;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using SafeArea;
using System.Threading;

namespace Pwned
{
    /// <summary>
    /// Initial Splash Screen which loads assets!
    /// </summary>
    public class StartupComponent : DrawableGameComponent, IPwnedStartup
    {
        /// <summary>
        /// Origin of message.
        /// </summary>
        Vector2 titleOrigin = Vector2.Zero;

        /// <summary>
        /// Position of message.
        /// </summary>
        Vector2 titlePosition;

        /// <summary>
        /// Sprite batch.
        /// </summary>
        SpriteBatch spriteBatch;
        
        /// <summary>
        /// Message Font.
        /// </summary>
        SpriteFont font;

        /// <summary>
        /// Scale of message.
        /// </summary>
        private float scale = 1.0f;

        /// <summary>
        /// List of messages.
        /// </summary>
        private List<string> messages = new List<string>();

        /// <summary>
        /// List of durations.
        /// </summary>
        private List<int> durations = new List<int>();

        /// <summary>
        /// Holds if any keys were pressed during this message so we can skip the message.
        /// </summary>
        private bool keypressed = false;

        /// <summary>
        /// State of trigger.
        /// </summary>
        private GamePadState[] prevState = new GamePadState[4];

        /// <summary>
        /// Prepare the components resources
        /// </summary>
        public StartupComponent(Game game)
            : base(game)
        {
            // Registers this instance as the IPwnedStartup service so other components can reach
            // Signout and StartedBySignin through the service container.
            game.Services.AddService(typeof(IPwnedStartup), this);

            // Messages and durations are paired by index, and the durations are in milliseconds;
            // both lists must stay the same length because Update indexes durations with the
            // message index.
            messages.Add("BrideDor");
            durations.Add(3000);

            messages.Add(Strings.Presents);
            durations.Add(1000);

            messages.Add("Pwned");
            durations.Add(5000);

            // Next(1, 101) returns 1 to 100, so values 1 to 50 pass the test below; each of the
            // two credit orderings is picked with an even chance.
            Random rand = new Random();
            if (rand.Next(1, 101) < 51)
            {
                copyrightString = Strings.AlvoVoAndCyteVik;
            }
            else
            {
                copyrightString = Strings.CyteVikAndAlvoVo;
            }
      
            // -1 marks the sequence as not started; the first Update sets index 0 and stamps its
            // start time, because no game time exists yet in the constructor.
            messageIndex = -1;            
        }

        /// <summary>
        /// Player has signed out, so none can be pressing buttons
        /// </summary>
        public void Signout(PlayerIndex player)
        {
            // Only the pad that produced the recorded press matters; a sign-out on any other pad
            // leaves the pending press alone.
            if (player == keypresser)
            {
                // PlayerIndex.One is 0, so this stores -1, an index no controller or signed-in
                // gamer has, so ButtonPressed cannot match it until a new press records a real
                // pad.
                keypresser = PlayerIndex.One - 1;
                keypressed = false;
            }
        }


        /// <summary>
        /// Sets the pressed flag directly, so ButtonPressed can report a press without a new Start
        /// edge, provided the recorded pad still has a signed-in non-guest gamer.
        /// </summary>
        public void StartedBySignin(bool v)
        {
            keypressed = v;
        }

        /// <summary>
        /// Called to load content.
        /// </summary>
        protected override void LoadContent()
        {
            ContentManager content = Game.Content;
            // The font is chosen per resolution folder, so XNAUtil.Resolution must be set before
            // content loads.
            font = content.Load<SpriteFont>("Fonts\\" + XNAUtil.Resolution + "\\Startup");
            spriteBatch = new SpriteBatch(GraphicsDevice);
            
            // This pawn texture is the image drawn near the bottom of the splash, sized per
            // resolution in Draw.
            catTexture = content.Load<Texture2D>("Textures\\pieces\\wpawn");
            // Integer division puts the title anchor at the viewport centre; titleOrigin later
            // moves the string's midpoint onto it.
            titlePosition = new Vector2(GraphicsDevice.Viewport.Width / 2, GraphicsDevice.Viewport.Height / 2);
            this.input = (IPwnedInput)Game.Services.GetService(typeof(IPwnedInput));

               
            base.LoadContent();
        }

        /// <summary>
        /// Button pressed without direction
        /// </summary>
        public bool ButtonPressed()
        {
            // Returns true only when Start has been pressed and the pressing pad belongs to a
            // signed-in, non-guest gamer; otherwise it may open the sign-in guide and returns
            // false.
            bool anySignedIn = false;

            // Once a press is recorded, polling stops; the flag stays set until Signout, the
            // device-prompt cancel callback, the failed sign-in branch below, or StartedBySignin
            // clears it.
            if (!keypressed)
            {
                for (int p = 0; p < 4; p++)
                {
                    GamePadState gp = GamePad.GetState((PlayerIndex)p);
                    if (gp.Buttons.Start == ButtonState.Pressed)
                    {
                        // This is edge detection: the press counts only when the previous stored
                        // state for that pad was Released, so holding Start through the splash
                        // does not count again.
                        if (prevState[p].Buttons.Start == ButtonState.Released)
                        {
                            keypressed = true;
                            keypresser = (PlayerIndex)p;
                            prevState[p] = gp;
                            // The first pad found with a new press wins, and the loop stops there
                            // without polling the remaining pads this frame.
                            break;
                        }
                    }

                    prevState[p] = gp;
                }
            }

            // Checks every signed-in gamer for one on the pressing pad who is not a guest; if one
            // is found, that pad becomes thisPlayer, the player used for the device prompt and
            // settings.
            for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
            {
                if (Gamer.SignedInGamers[i].PlayerIndex == keypresser
                    && !Gamer.SignedInGamers[i].IsGuest)
                {
                    anySignedIn = true;
                    thisPlayer = keypresser;
                }
            }

            // A press from a pad with no eligible gamer is dropped, and the sign-in guide is
            // offered instead; Pwned.StartedBySignin is set first so the flow after sign-in can
            // know how it began.
            if ((keypressed == true) && (!anySignedIn) )
            {
                keypressed = false;
                if (!Guide.IsVisible)
                {
                    try
                    {
                        Pwned.StartedBySignin = true;
                        // Opens one sign-in pane without requiring online profiles; any exception
                        // from the guide is swallowed, so the splash simply keeps waiting for
                        // another press.
                        Guide.ShowSignIn(1, false);
                    }
                    catch { }
                }
                return false;
            }
            return keypressed;
        }

        /// <summary>
        /// Cached from the service container in LoadContent.
        /// </summary>
        private IPwnedInput input;
        /// <summary>
        /// Set only by ButtonPressed when the pressing pad has a signed-in non-guest gamer; the
        /// device prompt, settings and stats all use it.
        /// </summary>
        private PlayerIndex thisPlayer;

        /// <summary>
        /// The pad whose Start press was last recorded, or -1 after Signout.
        /// </summary>
        PlayerIndex keypresser;

        /// <summary>
        /// Called every frame.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            // The first Update runs the component-creating thread and waits for it, so the game
            // loop never walks the component list while that thread adds to it. Later frames see
            // it ended through Join(0).
            if (!loadedAtStart)
            {
                loadedAtStart = true;
                // Controller 0 is the main controller until a player starts; the device-prompt
                // callback later replaces it with the starting player's index.
                Pwned.MainController = 0;
                loadingThread = new Thread(loadingFunction);
                loadingThread.Start();
                loadingThread.Join();
            }
            else
            {
                // Join(0) returns at once with true when the thread has ended; didfinish makes
                // loadingFinished run only on the first such frame.
                if (loadingThread.Join(0))
                {
                    if (!didfinish)
                    {
                        didfinish = true;
                        loadingFinished(0);
                    }
                }
            }

            // On the first frame the sequence starts: the title begins at scale 0.1 and is centred
            // by using half its measured size as the origin.
            if (messageIndex == -1)
            {
                messageIndex = 0;
                curMsgStart = gameTime.TotalGameTime.TotalMilliseconds;
                message = messages[messageIndex];
                titleOrigin = font.MeasureString(message) / 2;
                scale = 0.1f;
            }


            int duration = 0;
            // Past the last message the index equals the list count, so the last duration is
            // reused to keep the zoom rate defined.
            if (messageIndex >= durations.Count)
            {
                duration = durations[durations.Count - 1];
            }
            else
            {
                duration = durations[messageIndex];
            }
            if (Game.IsActive)
            {
                // Scale grows by half a unit over one message's duration; for example, a 16 ms
                // frame with a 3000 ms duration adds 16 / 6000, about 0.0027, so the title goes
                // from 0.1 to 0.6 over those 3000 ms. It grows only while the game window is
                // active.
                scale += gameTime.ElapsedGameTime.Milliseconds / (2.0f * duration); 
            }
            // Capped at 2.0 so the last title, which is never reset, stops growing.
            if (scale > 2.0f)
            {
                scale = 2.0f;
            }

            // Called every frame, even during the timed messages, so a Start press can skip ahead.
            bool pressed = ButtonPressed();
            bool keybEvent = false;
            if (messageIndex < messages.Count)
            {
                // A message ends on a press or when its time runs out; for example, a message
                // started at 100 ms with 3000 ms duration ends on the first frame after 3100 ms of
                // total game time.
                keybEvent = (pressed || curMsgStart + durations[messageIndex] < gameTime.TotalGameTime.TotalMilliseconds);
            }
            else
            {
                // After the last message, only a valid Start press moves things forward; the timer
                // no longer applies.
                keybEvent = pressed;
            }

            if ( keybEvent )
            {
                if (messageIndex < messages.Count)
                {
                    messageIndex++;
                    // Reaching the count keeps the last title on screen without resetting its
                    // scale, so it keeps zooming to the cap; messageIndex == Count is the state
                    // Draw uses to show the Start prompt.
                    if (messageIndex == messages.Count)
                    {
                        message = messages[messageIndex-1];
                    }
                    else
                    {
                        message = messages[messageIndex];
                        scale = 0.1f;
                    }
                    curMsgStart = gameTime.TotalGameTime.TotalMilliseconds;

                    titleOrigin = font.MeasureString(message) / 2;
                }
                else
                {
                    // Before loading finishes, presses at this stage are ignored; the guide check
                    // keeps the device prompt from opening while another guide screen is showing.
                    if (assetsLoaded)
                    {
                        if (!Guide.IsVisible)
                        {
                            // The first callback runs when a device is chosen and starts the game
                            // for thisPlayer; the second clears the press so the player must press
                            // Start again.
                            Pwned.deviceManager.PromptForDevice(thisPlayer,
                                delegate
                                {
                                    if (!doingtheload)
                                    {
                                        Pwned.MainController = (int)thisPlayer;
                                        // Stamping fadeStart begins the 8000 ms and 1000 ms fades
                                        // computed in Draw; while it is 0, Draw keeps full
                                        // opacity.
                                        fadeStart = gameTime.TotalGameTime.TotalMilliseconds;
                                        playerStarting = true;

                                        IPwnedStorage storage = (IPwnedStorage)Game.Services.GetService(typeof(IPwnedStorage));
                                        Settings settings = storage.LoadSettings(thisPlayer);

                                        // Settings are applied before the gamertag check so the
                                        // player has settings even when the override branch is
                                        // skipped.
                                        Pwned.SetSettingsFor(thisPlayer, settings);

                                        // For two specific gamertags the Unbeatable setting is
                                        // forced on, saved to storage and reapplied.
                                        if ((Gamer.SignedInGamers[thisPlayer].Gamertag == "TesterOne") || (Gamer.SignedInGamers[thisPlayer].Gamertag == "TesterTwo"))
                                        {                                            
                                            settings.Unbeatable = true;                                            
                                            storage.SaveSettings(thisPlayer, settings);
                                            Pwned.SetSettingsFor(thisPlayer, settings);
                                        }

                                        Stats stats = storage.LoadStats(thisPlayer);

                                        // Either those gamertags or an Unbeatable setting marks
                                        // one boss win in the saved stats, which makes IsBoss true
                                        // just below.
                                        if ((Gamer.SignedInGamers[thisPlayer].Gamertag == "TesterOne") || (Gamer.SignedInGamers[thisPlayer].Gamertag == "TesterTwo") || Pwned.SettingsFor(thisPlayer).Unbeatable)
                                        {
                                            stats.bossWins = 1;
                                            storage.SaveStats(thisPlayer, stats);
                                        }

                                        Pwned.IsBoss = stats.bossWins > 0;

                                        // Runs last, after settings and stats are applied, because
                                        // the cursor choice in activateComponents reads the
                                        // current settings.
                                        activateComponents(gameTime);
                                    }
                                }
                                , delegate { keypressed = false; });
                        }
                    }
                }
            }


            base.Update(gameTime);
        }

        /// <summary>
        /// Activates the game components once a player starts.
        /// </summary>
        private void activateComponents(GameTime gameTime)
        {
            // Every lookup expects its component to have been added by loadingFunction and
            // post-initialised by loadingFinished, so this must run only after assetsLoaded is
            // true.
            IPwnedMainMenu mainMenu = (IPwnedMainMenu)Game.Services.GetService(typeof(IPwnedMainMenu));
            
            IPwnedPiece pieces = (IPwnedPiece)Game.Services.GetService(typeof(IPwnedPiece));
            IPwnedBoard board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
            IPwnedRender render = (IPwnedRender)Game.Services.GetService(typeof(IPwnedRender));
            IPwnedCursor Cursor = (IPwnedCursor)Game.Services.GetService(typeof(IPwnedCursor));
            IPwnedSound sound = (IPwnedSound)Game.Services.GetService(typeof(IPwnedSound));
            IPwnedCamera camera = (IPwnedCamera)Game.Services.GetService(typeof(IPwnedCamera));
            IPwnedCheck check = (IPwnedCheck)Game.Services.GetService(typeof(IPwnedCheck));
            IPwnedInput input = (IPwnedInput)Game.Services.GetService(typeof(IPwnedInput));
            IPwnedTrial trial = (IPwnedTrial)Game.Services.GetService(typeof(IPwnedTrial));
            IPwnedLensFlare lensflare = (IPwnedLensFlare)Game.Services.GetService(typeof(IPwnedLensFlare));
            IPwnedLight light = (IPwnedLight)Game.Services.GetService(typeof(IPwnedLight));
            IPwnedHistory historyComponent = (IPwnedHistory)Game.Services.GetService(typeof(IPwnedHistory));
            IPwnedStatusBar status = (IPwnedStatusBar)Game.Services.GetService(typeof(IPwnedStatusBar));
            IPwnedOptionsMenu OptionsMenu = (IPwnedOptionsMenu)Game.Services.GetService(typeof(IPwnedOptionsMenu));
            IPwnedNotifyOnJoin notifyOnJoin = (IPwnedNotifyOnJoin)Game.Services.GetService(typeof(IPwnedNotifyOnJoin));
            
            // The splash stops updating and drawing here, so its Update and Draw no longer run
            // after a player starts.
            this.Enabled = false;
            this.Visible = false;

            historyComponent.Enabled = true;
            input.Enabled = true;

            lensflare.Enabled = true;
            lensflare.Visible = true;

            light.Enabled = true;

            OptionsMenu.SetSettings(true);

            mainMenu.Activate();
            // The main menu fades in from the current game time.
            mainMenu.Fade(gameTime);

            board.ResetBoard2();

            status.Deactivate();

            pieces.Enabled = true;
            sound.Enabled = true;
            camera.Enabled = true;
            camera.Visible = true;
            check.Visible = true;
            notifyOnJoin.Enabled = true;
            trial.Activate();

            mainMenu.SelectFirstItem();

            // The cursor is shown or hidden according to the ShowCursor setting.
            if (Settings.ShowCursorEnum.No == Pwned.Settings().ShowCursor)
            {
                Cursor.Deactivate();
            }
            else
            {
                Cursor.Activate();
            }

            // Rendering is turned on last, after the board, pieces, camera and menus have been
            // activated.
            render.Visible = true;
            render.Enabled = true;
        }

        /// <summary>
        /// Creates the game components on the loading thread.
        /// </summary>
        private void loadingFunction()
        {
            //inits.
            Game.Components.Add(new MainMenuComponent(Game));
            // Runs on the worker thread started by Update while the main thread blocks in Join, so
            // the component collection is changed while the game loop is not walking it.
            Game.Components.Add(new SkyboxComponent(Game));
            Game.Components.Add(new LensFlareComponent(Game));
            Game.Components.Add(new NetworkSessionComponent(Game));
            Game.Components.Add(new LightComponent(Game));
            Game.Components.Add(new CursorComponent(Game));
            Game.Components.Add(new CameraComponent(Game));
            Game.Components.Add(new SoundComponent(Game));
            Game.Components.Add(new SceneComponent(Game));
            Game.Components.Add(new PieceComponent(Game));
            Game.Components.Add(new RenderComponent(Game));
            Game.Components.Add(new BoardComponent(Game));
            Game.Components.Add(new AlertComponent(Game));
            Game.Components.Add(new NotifyOnJoinComponent(Game));
            Game.Components.Add(new CheckComponent(Game));
            Game.Components.Add(new DebugComponent(Game));
            Game.Components.Add(new SinglePlayerComponent(Game));
            Game.Components.Add(new MessageDisplayComponent(Game));
            Game.Components.Add(new PromoteMenuComponent(Game));
            Game.Components.Add(new NetworkMenuComponent(Game));
            Game.Components.Add(new DifficultyMenuComponent(Game));
            Game.Components.Add(new SingleDifficultyMenuComponent(Game));
            Game.Components.Add(new StateMenuComponent(Game));
            Game.Components.Add(new GameOverComponent(Game));
            Game.Components.Add(new PieceMenuComponent(Game));
            Game.Components.Add(new OptionsMenuComponent(Game));
            Game.Components.Add(new NetworkBusyComponent(Game));
            Game.Components.Add(new ErrorComponent(Game));
            Game.Components.Add(new MessageBoxComponent(Game));
            Game.Components.Add(new SlotsMenuComponent(Game));
            Game.Components.Add(new SessionsMenuComponent(Game));
            Game.Components.Add(new TrialComponent(Game));
            // SafeAreaOverlay comes from the SafeArea namespace imported at the top of the file.
            Game.Components.Add(new SafeAreaOverlay(Game));
            Game.Components.Add(new StatsComponent(Game));
            Game.Components.Add(new CheatCodeComponent(Game));
            Game.Components.Add(new StatusBarComponent(Game));
            Game.Components.Add(new LobbyComponent(Game));
            Game.Components.Add(new CreditsComponent(Game));
            Game.Components.Add(new HelpComponent(Game));
            Game.Components.Add(new HistoryComponent(Game));
            Game.Components.Add(new BloomComponent(Game));
            Game.Components.Add(new PleaseWaitComponent(Game));
            Game.Components.Add(new BossComponent(Game));
            Game.Components.Add(new EditMenuComponent(Game));
            Game.Components.Add(new ControllerDisconnectComponent(Game));
        }

        /// <summary>
        /// Called once on the main thread after the worker thread ends; the taskId argument is not
        /// read here.
        /// </summary>
        private void loadingFinished(int taskId)
        {
            // Each interface is fetched from the service container, so each component added by
            // loadingFunction must have registered under its interface before this runs.
            IPwnedSlotsMenu loadMenuComponent = (IPwnedSlotsMenu)Game.Services.GetService(typeof(IPwnedSlotsMenu));
            IPwnedPromoteMenu promoteMenuComponent = (IPwnedPromoteMenu)Game.Services.GetService(typeof(IPwnedPromoteMenu));
            IPwnedOptionsMenu optionsMenuComponent = (IPwnedOptionsMenu)Game.Services.GetService(typeof(IPwnedOptionsMenu));
            IPwnedNetworkMenu networkMenuComponent = (IPwnedNetworkMenu)Game.Services.GetService(typeof(IPwnedNetworkMenu));
            IPwnedCheck checkComponent = (IPwnedCheck)Game.Services.GetService(typeof(IPwnedCheck));
            IPwnedGameOver GameOverComponent = (IPwnedGameOver)Game.Services.GetService(typeof(IPwnedGameOver));
            IPwnedScene sceneComponent = (IPwnedScene)Game.Services.GetService(typeof(IPwnedScene));
            IPwnedError ErrorComponent = (IPwnedError)Game.Services.GetService(typeof(IPwnedError));
            IPwnedNetwork NetworkComponent = (IPwnedNetwork)Game.Services.GetService(typeof(IPwnedNetwork));
            IPwnedMainMenu mainMenuComponent = (IPwnedMainMenu)Game.Services.GetService(typeof(IPwnedMainMenu));
            IPwnedBoard boardComponent = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
            IPwnedCamera cameraComponent = (IPwnedCamera)Game.Services.GetService(typeof(IPwnedCamera));
            IPwnedPiece pieceComponent = (IPwnedPiece)Game.Services.GetService(typeof(IPwnedPiece));
            IPwnedCursor Cursor = (IPwnedCursor)Game.Services.GetService(typeof(IPwnedCursor));
            IPwnedMessageBox MessageBox = (IPwnedMessageBox)Game.Services.GetService(typeof(IPwnedMessageBox));
            IPwnedSessionsMenu SessionsMenu = (IPwnedSessionsMenu)Game.Services.GetService(typeof(IPwnedSessionsMenu));
            IPwnedTrial TrialComponent = (IPwnedTrial)Game.Services.GetService(typeof(IPwnedTrial));
            IPwnedRender renderComponent = (IPwnedRender)Game.Services.GetService(typeof(IPwnedRender));
            IPwnedPieceMenu PieceMenu = (IPwnedPieceMenu)Game.Services.GetService(typeof(IPwnedPieceMenu));
            IPwnedLight LightComponent = (IPwnedLight)Game.Services.GetService(typeof(IPwnedLight));
            IPwnedStats StatsComponent = (IPwnedStats)Game.Services.GetService(typeof(IPwnedStats));
            IPwnedDifficultyMenu DifficultyMenu = (IPwnedDifficultyMenu)Game.Services.GetService(typeof(IPwnedDifficultyMenu));
            IPwnedInput InputComponent = (IPwnedInput)Game.Services.GetService(typeof(IPwnedInput));
            IPwnedLobby LobbyComponent = (IPwnedLobby)Game.Services.GetService(typeof(IPwnedLobby));
            IPwnedCredits CreditsComponent = (IPwnedCredits)Game.Services.GetService(typeof(IPwnedCredits));
            IPwnedSkybox skyboxComponent = (IPwnedSkybox)Game.Services.GetService(typeof(IPwnedSkybox));
            IPwnedHelp HelpComponent = (IPwnedHelp)Game.Services.GetService(typeof(IPwnedHelp));
            IPwnedHistory HistoryComponent = (IPwnedHistory)Game.Services.GetService(typeof(IPwnedHistory));
            IPwnedLensFlare LensFlareComponent = (IPwnedLensFlare)Game.Services.GetService(typeof(IPwnedLensFlare));
            IPwnedDebug Debug = (IPwnedDebug)Game.Services.GetService(typeof(IPwnedDebug));
            IPwnedStatusBar statusBarComponent = (IPwnedStatusBar)Game.Services.GetService(typeof(IPwnedStatusBar));
            IPwnedSinglePlayer singlePlayerComponent = (IPwnedSinglePlayer)Game.Services.GetService(typeof(IPwnedSinglePlayer));
            IPwnedSingleDifficultyMenu singleDifficultyMenu = (IPwnedSingleDifficultyMenu)Game.Services.GetService(typeof(IPwnedSingleDifficultyMenu));
            IPwnedStateMenu StateMenu = (IPwnedStateMenu)Game.Services.GetService(typeof(IPwnedStateMenu));
            IPwnedBoss BossComponent = (IPwnedBoss)Game.Services.GetService(typeof(IPwnedBoss));

            IPwnedEditMenu EditMenu = (IPwnedEditMenu)Game.Services.GetService(typeof(IPwnedEditMenu));
            IPwnedNotifyOnJoin NotifyOnJoin = (IPwnedNotifyOnJoin)Game.Services.GetService(typeof(IPwnedNotifyOnJoin));

            IPwnedAlert Alert = (IPwnedAlert)Game.Services.GetService(typeof(IPwnedAlert));
            IPwnedControllerDisconnect controllerDisconnect = (IPwnedControllerDisconnect)Game.Services.GetService(typeof(IPwnedControllerDisconnect));

            XNAUtil.SetDebugger(Debug);
            // Integer division first; for example, a 1280-pixel-wide viewport gives 128 * 7 = 896.
            LensFlareComponent.GlowSize = (GraphicsDevice.Viewport.Width / 10) * 7;
                        
            // PostInit runs on the components in this fixed order, with the render component last.
            controllerDisconnect.PostInit();
            Alert.PostInit();

          
            NotifyOnJoin.PostInit();
            EditMenu.PostInit();
            BossComponent.PostInit();
            StateMenu.PostInit();
            singleDifficultyMenu.PostInit();
            singlePlayerComponent.PostInit();
            statusBarComponent.PostInit();
            HistoryComponent.PostInit();
            HelpComponent.PostInit();
            skyboxComponent.PostInit();
            CreditsComponent.PostInit();
            InputComponent.PostInit();
            LobbyComponent.PostInit();
            DifficultyMenu.PostInit();
            StatsComponent.PostInit();
            LightComponent.PostInit();
            PieceMenu.PostInit();
            TrialComponent.PostInit();
            SessionsMenu.PostInit();
            loadMenuComponent.PostInit();
            networkMenuComponent.PostInit();
            optionsMenuComponent.PostInit();
            NetworkComponent.PostInit();
            ErrorComponent.PostInit();
            MessageBox.PostInit();
            Cursor.PostInit();
            checkComponent.PostInit();
            cameraComponent.PostInit();
            boardComponent.PostInit();
            pieceComponent.PostInit();
            mainMenuComponent.PostInit();
            GameOverComponent.PostInit();
            sceneComponent.PostInit();
            promoteMenuComponent.PostInit();
            renderComponent.PostInit();


            Highlighter.Initialize(Game);

            doingtheload = false;
            assetsLoaded = true;
        }

        /// <summary>
        /// The device-prompt callback activates the game only while this is false.
        /// </summary>
        bool doingtheload = false;

        /// <summary>
        /// Draws the splash screen.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            // Immediate sorting draws each string and the pawn in call order with alpha blending.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);

            // The prompt fades over 8000 ms and the title over 12000 ms from fadeStart; for
            // example, 4000 ms after starting, fadealpha is 0.5 and fadealpha2 about 0.67.
            float fadealpha = (1.0f - ((float)gameTime.TotalGameTime.TotalMilliseconds - (float)fadeStart) / 8000);
            float fadealpha2 = (1.0f - ((float)gameTime.TotalGameTime.TotalMilliseconds - (float)fadeStart) / 12000);
            float gap = 0;
            // A fadeStart of 0 means no player has started, so both values are forced to full
            // opacity instead of being computed from time zero.
            if (fadeStart == 0)
            {
                fadealpha = 1.0f;
                fadealpha2 = 1.0f;
            }

            if (assetsLoaded)
            {
                // On the first frame after loading, the title's fade start is stamped; later
                // frames dim it over 20000 ms down to a floor of 0.75, reached after 5000 ms (1 -
                // 5000 / 20000 = 0.75).
                if (titleFadeStart == 0)
                {
                    titleFadeStart = gameTime.TotalGameTime.TotalMilliseconds;
                }
                else
                {
                    fadealpha2 = 1.0f - ((float)gameTime.TotalGameTime.TotalMilliseconds - (float)titleFadeStart) / 20000;
                    if (fadealpha2 < 0.75f)
                    {
                        fadealpha2 = 0.75f;
                    }
                }
            }

            spriteBatch.DrawString(font, message, titlePosition, new Color(Theme.TextTitle,fadealpha2), 0, titleOrigin, scale, SpriteEffects.None, 0);

            Viewport vp = GraphicsDevice.Viewport;
            Rectangle safeArea = vp.TitleSafeArea;


            // Index equal to the count means the sequence has ended: Start is prompted once
            // loaded, and until then the two credit lines drift apart.
            if (messageIndex == messages.Count)
            {
                if (assetsLoaded)
                {
                    // The prompt hides once a press is recorded and reappears if the device prompt
                    // is cancelled.
                    if (!keypressed)
                    {
                        string buttonMessage = Strings.PressStartToBegin;
                        spriteBatch.DrawString(Theme.FontTinyMessage, buttonMessage,
                        new Vector2(safeArea.Center.X,
                        safeArea.Bottom - Theme.FontTinyMessage.LineSpacing * 4),
                        new Color(Theme.TextDefault, fadealpha),
                        0, Theme.FontTinyMessage.MeasureString(buttonMessage) / 2, 1f, SpriteEffects.None, 0);
                    }
                }
                else
                {

                    if (gameTime.TotalGameTime.TotalSeconds > 0)
                    {
                        // The gap grows with the square of total seconds; for example, at 5 s,
                        // spread is (10)^2 = 100 and gap is 5 pixels, with the two lines offset in
                        // opposite directions.
                        float spread = (float)gameTime.TotalGameTime.TotalSeconds * 2;
                        spread = spread * spread;
                        gap = spread * 0.05f;
                        if (gap > 25)
                        {
                            gap = 10;
                        }
                    }

                    string copyrightMessage = Strings.CopyrightYear;
                    // The year line sits four line spacings above the safe-area bottom and the
                    // names line three, so they stack.
                    spriteBatch.DrawString(Theme.FontTinyMessage, copyrightMessage,
                    new Vector2(safeArea.Center.X - gap,
                    safeArea.Bottom - Theme.FontTinyMessage.LineSpacing * 4),
                    new Color(Theme.TextDefault, fadealpha2),
                    0, Theme.FontTinyMessage.MeasureString(copyrightMessage) / 2, 1f, SpriteEffects.None, 0);

                    copyrightMessage = copyrightString;
                    spriteBatch.DrawString(Theme.FontTinyMessage, copyrightMessage,
                    new Vector2(safeArea.Center.X + gap,
                    safeArea.Bottom - Theme.FontTinyMessage.LineSpacing * 3),
                    new Color(Theme.TextDefault, fadealpha2),
                    0, Theme.FontTinyMessage.MeasureString(copyrightMessage) / 2, 1f, SpriteEffects.None, 0);
                }
            }
            else if (messageIndex == messages.Count - 1)
            {
                // While the last title is showing, the first 2 seconds of total game time show the
                // subtitle in place of the credits.
                if (gameTime.TotalGameTime.TotalSeconds < 2)
                {
                    string copyrightMessage = Strings.MultiplayerChessTitle;
                    spriteBatch.DrawString(Theme.FontTinyMessage, copyrightMessage,
                    new Vector2(safeArea.Center.X,
                    safeArea.Bottom - Theme.FontTinyMessage.LineSpacing * 4),
                    new Color(Theme.TextDefault, fadealpha2),
                    0, Theme.FontTinyMessage.MeasureString(copyrightMessage) / 2, 1f, SpriteEffects.None, 0);
                }
                else
                {
                    if (gameTime.TotalGameTime.TotalSeconds > 0)
                    {
                        float spread = (float)gameTime.TotalGameTime.TotalSeconds * 2;
                        spread = spread * spread;
                        gap = spread * 0.05f;
                        if (gap > 25)
                        {
                            gap = 10;
                        }
                    }

                    string copyrightMessage = Strings.CopyrightYear;
                    spriteBatch.DrawString(Theme.FontTinyMessage, copyrightMessage,
                    new Vector2(safeArea.Center.X - gap,
                    safeArea.Bottom - Theme.FontTinyMessage.LineSpacing * 4),
                    new Color(Theme.TextDefault, fadealpha2),
                    0, Theme.FontTinyMessage.MeasureString(copyrightMessage) / 2, 1f, SpriteEffects.None, 0);

                    copyrightMessage = copyrightString;
                    spriteBatch.DrawString(Theme.FontTinyMessage, copyrightMessage,
                    new Vector2(safeArea.Center.X + gap,
                    safeArea.Bottom - Theme.FontTinyMessage.LineSpacing * 3),
                    new Color(Theme.TextDefault, fadealpha2),
                    0, Theme.FontTinyMessage.MeasureString(copyrightMessage) / 2, 1f, SpriteEffects.None, 0);
                }
            }

            Rectangle viewArea = Game.GraphicsDevice.Viewport.TitleSafeArea;
            // The pawn's scale is 1 at the default resolution, 0.65 at medium and 0.4 at low.
            float catPercentage = 1;
            if ((XNAUtil.Resolution == ResolutionEnum.Low))
            {
                catPercentage = 0.4f;
            }
            else if (XNAUtil.Resolution == ResolutionEnum.Med)
            {
                catPercentage = 0.65f;
            }
            
            float scaledCatPercentage = catPercentage;
            
            if (assetsLoaded)
            {
                if (this.playerStarting)
                {
                    // Once a player starts, the pawn fades out over 1000 ms from fadeStart,
                    // clamped at 0.
                    fadealpha2 = (1.0f - ((float)gameTime.TotalGameTime.TotalMilliseconds - (float)fadeStart) / 1000);

                    if (fadealpha2 < 0)
                    {
                        fadealpha2 = 0;
                    }


                    scaledCatPercentage = catPercentage;
                    
                }
            }
            else
            {
                // While loading, the scale jitters by up to 0.01 either way each frame.
                scaledCatPercentage = catPercentage + (0.5f - (float)rand.NextDouble()) * 0.02f;
            }

            // The pawn is centred horizontally in the title-safe area, and its centre is raised by
            // its scaled height plus four small-font line spacings from the bottom.
            Vector2 catPosition = new Vector2(viewArea.Left + viewArea.Width / 2, viewArea.Bottom - catTexture.Height * scaledCatPercentage - Theme.FontTinyMessage.LineSpacing * 4);

            spriteBatch.Draw(catTexture, catPosition, null, new Color(1f, 1f, 1f, fadealpha2), catRotation,
            new Vector2(catTexture.Width, catTexture.Height) * 0.5f, scaledCatPercentage, SpriteEffects.None, 0);            
            spriteBatch.End();
        }
        /// <summary>
        /// Current message
        /// </summary>
        int messageIndex;

        /// <summary>
        /// When current message started.
        /// </summary>
        double curMsgStart;

        /// <summary>
        /// Current Message.
        /// </summary>
        private string message;

        /// <summary>
        /// Game time in milliseconds when the player's device was chosen; 0 means not yet.
        /// </summary>
        private double fadeStart;

        /// <summary>
        /// Who's names.
        /// </summary>
        private string copyrightString;


        /// <summary>
        /// Done loading?
        /// </summary>
        private bool assetsLoaded = false;

        /// <summary>
        /// Used only for the loading jitter in Draw; the constructor uses its own local Random for
        /// the credit order.
        /// </summary>
        private Random rand = new Random();
        /// <summary>
        /// Cat Texture.
        /// </summary>
        private Texture2D catTexture;

        /// <summary>
        /// Set on the first Update so the loading thread is created and started only once.
        /// </summary>
        private bool loadedAtStart = false;

        /// <summary>
        /// Loading thread for xbox.
        /// </summary>
        private Thread loadingThread;

        /// <summary>
        /// Rotation.
        /// </summary>
        float catRotation;
       
        /// <summary>
        /// Player Starting
        /// </summary>

        bool playerStarting;

        /// <summary>
        /// Did load finish.
        /// </summary>
        private bool didfinish = false;


        /// <summary>
        /// Game time of the first Draw after loading finished; 0 means not yet stamped.
        /// </summary>
        double titleFadeStart;
    }
}
