/*
 * Holds the player's option values with their defaults and the enums they range over, plus two
 * runtime components. The first draws the ground under the board in 3D, or a tiled background in
 * 2D. The second records keyboard, mouse and gamepad states, runs timed controller vibration and
 * marks pads idle. Both components register themselves as services in their constructors and
 * resolve their dependencies in PostInit. The scene component needs LoadContent before SetScene,
 * and SetScene before drawing, because SetScene writes textures into the loaded effect and the
 * draw methods read them. The input component's Update stores the time that the vibration methods
 * use for their deadlines.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Pwned
{
    /// <summary>
    /// Plain public fields, each given its default at construction. Fields without an initializer
    /// take their enum's first member or false, so Board starts as Amber, CameraSwitch as Any,
    /// ShowCursor as No and Unbeatable as false.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// The if the sound effects will be played.
        /// </summary>
        public Volumes SoundVolume = Volumes.Medium;
        /// <summary>
        /// The if the background music will be played.
        /// </summary>
        public Volumes MusicVolume = Volumes.Medium;
        /// <summary>
        /// This is the skin of the board the game will be played on.
        /// </summary>
        public Scenes Scene = Scenes.Desert;
        /// <summary>
        /// This is the Board that the game will be played on.
        /// </summary>
        public Boards Board;
        /// <summary>
        /// The animation that is shown when a piece is captured.
        /// </summary>
        public CaptureAnimationEnum CaptureAnimation = CaptureAnimationEnum.Random;
        /// <summary>
        /// The if the move animation will be shown or not (Speeding up game play).
        /// </summary>
        public MoveAnimationEnum MoveAnimation = MoveAnimationEnum.Yes;
        /// <summary>
        /// Represents the 2D or 3D mode of the game.
        /// </summary>
        public DimensionsEnum Dimensions = DimensionsEnum.Three;
        /// <summary>
        /// Represents if the pads will vibrate on capture.
        /// </summary>
        public VibrateEnum Vibration = VibrateEnum.Always;
        /// <summary>
        /// Represents the skybox textures for your environment.
        /// </summary>
        public SkyboxEnum Skybox = SkyboxEnum.BrightNight;
        /// <summary>
        /// Represents the type of lens flare that is shown.
        /// </summary>
        public LensFlareEnum LensFlare = LensFlareEnum.Low;
        /// <summary>
        /// Represents the type of color highlighting shown under logged board scores.
        /// </summary>
        public ColorAssistEnum ColorAssist = ColorAssistEnum.All;
        /// <summary>
        /// Represents the use of simple or free-form peice selection.
        /// </summary>
        public SimpleSelectorEnum SimpleSelector = SimpleSelectorEnum.On;
        /// <summary>
        /// Represents if the peices have shadows or not.
        /// </summary>
        public ShadowsEnum Shadows = ShadowsEnum.On;
        /// <summary>
        /// Represents the board glow shown when a peice is selected.
        /// </summary>
        public BloomEnum Bloom = BloomEnum.On;
        /// <summary>
        /// Represents the spotlight effect that shines on the peices.
        /// </summary>
        public SpotlightEnum Spotlight = SpotlightEnum.Fast;
        public HighlightRulesEnum DefaultHighlightRule = HighlightRulesEnum.All;
        public CameraSwitchEnum CameraSwitch;
        public CapturedPiecesEnum ShowCapturedPieces = CapturedPiecesEnum.Hidden;
        public NotifyOnJoinEnum NotifyOnJoin = NotifyOnJoinEnum.Yes;
        public LightingSideEnum LightingSide = LightingSideEnum.Auto;
        public ShowCursorEnum ShowCursor;
        public bool Unbeatable;

        public enum Volumes { Off, Low, Medium, High }
        /// <summary>
        /// SceneComponent.SetScene picks a scene's ground texture files by its numeric value, so
        /// inserting or reordering members changes which assets load. Off, value 0, is handled
        /// separately and loads no files.
        /// </summary>
        public enum Scenes { Off, Outside, Stone, Marble, Dusk, Midnight,
            Rocky, BigStones, Mossy, Masonic, Rough, Time,
            Rustic, Mars, Desert, Fault, }
        public enum Boards { Amber, Cherry, Pine, Oak, Poplar, Ceadar, Spruce, Elm,
            Maple, Fir, Birtch, Willow, Apple, Banzai, Shoe, Money, }
        public enum CameraSwitchEnum { Any, Near, Far, }
        public enum CaptureAnimationEnum { None, Explosion, Gravity, SpiralOut, SpiralIn, Random }
        public enum MoveAnimationEnum { No, Yes }
        public enum DimensionsEnum { Two, Three }
        public enum VibrateEnum { Never, Capturing, Captured, Always }
        public enum SkyboxEnum { None, BrightNight, CloudySunrise, ColdSky, FluffyWhite, HighClouds, PartlyCloudy, RainClouds, StormClouds, Sunset, WinterSky }
        public enum LensFlareEnum { None, Low, Medium, High, }
        public enum ColorAssistEnum { Off, Danger, All }
        public enum SimpleSelectorEnum { Off, On, DPad }
        public enum ShadowsEnum { Off, On }
        public enum BloomEnum { Off, On }
        public enum SpotlightEnum { Off, Slow, Fast }
        public enum CapturedPiecesEnum { Visible, Hidden }
        public enum LightingSideEnum { Black, White, Auto }
        public enum NotifyOnJoinEnum { No, Yes }
        public enum ShowCursorEnum { No, Yes }
    }

    /// <summary>
    /// Renders the checkboard, floor and skybox.
    /// </summary>
    public class SceneComponent : DrawableGameComponent, IPwnedScene
    {
        SpriteBatch spriteBatch;
        /// <summary>
        /// The ground model, placed at Y = 1 by the constructor and drawn by both DrawDepthMap and
        /// DrawModel.
        /// </summary>
        GameObject ground;
        /// <summary>
        /// Ground shader loaded in LoadContent; SetScene and DrawModel both set parameters on it,
        /// so LoadContent must have run first.
        /// </summary>
        Effect effect;
        IPwnedLight lightManager;
        IPwnedCamera cameraManager;
        IPwnedRender render;
        /// <summary>
        /// Ground maps chosen by SetScene; Draw2DModel tiles colorTexture, so SetScene must have
        /// run before a 2D draw.
        /// </summary>
        Texture2D colorTexture;
        Texture2D bumpTexture;
        Texture2D specTexture;

        /// <summary>
        /// Constructor for the scene component.
        /// </summary>
        /// <param name="game">The game the component will run in.</param>
        public SceneComponent(Game game)
            : base(game)
        {
            Enabled = false;
            Visible = false;
            ground = new GameObject();
            ground.Position = new Microsoft.Xna.Framework.Vector3(0.0f, 1.0f, 0.0f);
            game.Services.AddService(typeof(IPwnedScene), this);
        }

        /// <summary>
        /// Resolves the light, camera and render services that DrawModel reads; it must be called
        /// after every component has registered itself.
        /// </summary>
        public void PostInit()
        {
            lightManager = (IPwnedLight)Game.Services.GetService(typeof(IPwnedLight));
            cameraManager = (IPwnedCamera)Game.Services.GetService(typeof(IPwnedCamera));
            render = (IPwnedRender)Game.Services.GetService(typeof(IPwnedRender));
        }

        /// <summary>
        /// Loads graphics for the scene.
        /// </summary>
        protected override void LoadContent()
        {
            ground.model = Game.Content.Load<Model>("Models\\ground");
            spriteBatch = new SpriteBatch(GraphicsDevice);
            effect = Game.Content.Load<Effect>("Shaders\\ground_high");
        }

        /// <summary>
        /// Draws the 2d version of the scene.
        /// </summary>
        public void Draw2DModel()
        {
            // Covers the viewport with copies of the color texture, laid in rows from the top-left
            // corner. A row continues until the next x passes the viewport width, and rows stop
            // once y passes its height. For example, a 1280 by 720 viewport with a 300 by 300
            // texture gets tiles at x 0, 300, 600, 900 and 1200 on rows y 0, 300 and 600, fifteen
            // in all, with the last ones partly off screen.
            Rectangle rect = new Rectangle(GraphicsDevice.Viewport.X, GraphicsDevice.Viewport.Y, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
            
            int width = colorTexture.Width;
            int height = colorTexture.Height;
            int xx = 0;
            int yy = 0;
            bool again = true;
            while (again)
            {
                Rectangle rec = new Rectangle(xx, yy, width, height);
                // A 1-pixel texture comes from the Off scene: it is stretched once over the whole
                // viewport, tinted with the theme's game background color, and the loop ends after
                // that single draw.
                if (colorTexture.Width == 1)
                {
                    spriteBatch.Draw(colorTexture, rect, Theme.BackgroundGame);
                    again = false;
                }
                else
                {
                    spriteBatch.Draw(colorTexture, rec, Color.White);
                }

                xx += width;
                if (xx > rect.Width)
                {
                    xx = 0;
                    yy += height;
                    if (yy > rect.Height)
                    {
                        again = false;
                    }
                }
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Sets the ground textures for the chosen scene.
        /// </summary>
        /// <param name="scene"></param>
        public void SetScene(Settings.Scenes scene)
        {
            // Each branch replaces all three maps, and the effect parameters are set after the
            // switch, so the shader samples the current scene's textures.
            switch (scene)
            {
                case Settings.Scenes.Off:
                    // Off uses 1-by-1 textures so that the shader and Draw2DModel still have
                    // textures to bind. In 2D mode the color pixel is set to white, so the tint
                    // applied in Draw2DModel shows unaltered.
                    colorTexture = new Texture2D(Game.GraphicsDevice, 1, 1);
                    bumpTexture = new Texture2D(Game.GraphicsDevice, 1, 1);
                    specTexture = new Texture2D(Game.GraphicsDevice, 1, 1);
                    if (Pwned.Settings().Dimensions == Settings.DimensionsEnum.Two)
                    {
                        Color[] colors = new Color[1];
                        colors[0] = Color.White;
                        colorTexture.SetData(colors);
                    }
                    break;
                default:
                    // Asset names end in the scene's enum value: Desert, value 14, loads color14,
                    // normal14 and spec14 from Textures\grounds.
                    colorTexture = Game.Content.Load<Texture2D>("Textures\\grounds\\color" + ((int)scene).ToString());
                    bumpTexture = Game.Content.Load<Texture2D>("Textures\\grounds\\normal" + ((int)scene).ToString());
                    specTexture = Game.Content.Load<Texture2D>("Textures\\grounds\\spec" + ((int)scene).ToString());
                    break;
            }
            effect.Parameters["xColorMap"].SetValue(colorTexture);
            effect.Parameters["xBumpMap"].SetValue(bumpTexture);  
            effect.Parameters["xSpecMap"].SetValue(specTexture); 
        }

        /// <summary>
        /// Draws the ground with an effect supplied by the caller and sets only the world matrix
        /// and its inverse transpose, which is the matrix used to transform normals. Each mesh part
        /// keeps the effect assigned here, which is why DrawModel assigns its own effect to every
        /// part again before drawing.
        /// </summary>
        public void DrawDepthMap(Effect effect)
        {
            effect.Parameters["g_matWorld"].SetValue(ground.World);
            effect.Parameters["g_matWorldIT"].SetValue(Matrix.Invert(Matrix.Transpose(ground.World)));
            foreach (ModelMesh mesh in ground.model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    part.Effect = effect;
                }
                mesh.Draw();
            }
        }

        public void DrawModel(string technique)
        {
            // The technique is looked up by name, so the caller's string must match a technique in
            // the loaded ground shader.
            effect.CurrentTechnique = effect.Techniques[technique];
            effect.Parameters["xWorld"].SetValue(ground.World);
            effect.Parameters["xView"].SetValue(cameraManager.ActiveCamera.View);
            effect.Parameters["xProjection"].SetValue(cameraManager.ActiveCamera.Projection);
            effect.Parameters["ShadowMap"].SetValue(render.ShadowMap);

            int backBufferWidth = GraphicsDevice.PresentationParameters.BackBufferWidth;
            int backBufferHeight = GraphicsDevice.PresentationParameters.BackBufferHeight;
            // The shader receives the back-buffer size in pixels next to the shadow map taken from
            // the render service.
            effect.Parameters["g_vRTDimensions"].SetValue(new Vector2(backBufferWidth, backBufferHeight));

            // The target light is enabled in the shader only while its direction has a negative Y
            // component, that is, while it points downward.
            if (lightManager.Direction[(int)LightComponent.LightName.target].Y < 0)
            {
                effect.Parameters["targetOn"].SetValue(true);
            }
            else
            {
                effect.Parameters["targetOn"].SetValue(false);
            }
            effect.Parameters["xCameraPos"].SetValue(cameraManager.ActiveCamera.Position);
            effect.Parameters["xLightPosition"].SetValue(lightManager.Position);

            // Sets counter-clockwise culling on the shared device; the setting stays in place for
            // whatever draws next.
            Game.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

            foreach (ModelMesh mesh in ground.model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    part.Effect = effect;
                }
                mesh.Draw();
            }
        }
    }

    /// <summary>
    /// A Xbox 360 Contoller input manager who are the players.
    /// </summary>
    class InputComponent : GameComponent, IPwnedInput
    {
        /// <summary>
        /// A pad counts as idle once more than this many seconds pass without ButtonPressed seeing
        /// a press.
        /// </summary>
        private const float timeoutSeconds = 60.0f;
        private MouseState prevMouseState;
        private KeyboardState prevKeyboardState;
        private GamePadState[] prevGamePadState;
        /// <summary>
        /// Per-pad flags for a pending second pulse. The strength and length of that pulse live in
        /// the single leftamount, rightamount and duration fields, which all four pads share, so a
        /// later DoubleShake on any pad sets the values that any pending second pulse uses.
        /// </summary>
        private bool[] doubleShake = new bool[4];
        private float leftamount;
        private float rightamount;
        private int duration;
        /// <summary>
        /// Per-pad times in game milliseconds: when vibration stops, and when a double-shake pause
        /// began. A value of 0 means nothing is pending.
        /// </summary>
        private double[] shakeEnd = new double[] { 0, 0, 0, 0 };
        private double[] shakePause = new double[] { 0, 0, 0, 0 };
        /// <summary>
        /// Time of the latest Update. The shake methods read it, so they must not be called before
        /// the first Update has run.
        /// </summary>
        private GameTime gameTime;
        /// <summary>
        /// Seconds of game time at each pad's last press. Because these start at 0, every pad
        /// becomes idle after the first 60 seconds without a press.
        /// </summary>
        private double[] lastUpdate = new double[] { 0, 0, 0, 0 };
        private bool[] isIdle = new bool[4];

        /// <summary>
        /// Initializes the Input component.
        /// </summary>
        /// <param name="game"></param>
        public InputComponent(Game game)
            : base(game)
        {
            Enabled = false;
            prevKeyboardState = new KeyboardState();
            prevMouseState = new MouseState();
            prevGamePadState = new GamePadState[4];
            // Components run Update in ascending UpdateOrder. A high value lets components with
            // lower values compare fresh input against the states this one recorded at the end of
            // the previous frame.
            UpdateOrder = 999;
            game.Services.AddService(typeof(IPwnedInput), this);
        }

        public void PostInit()
        {
        }

        public void Shake(int playerIndex, float leftAmount, float rightAmount)
        {
            // -1 stands for no player; the call then does nothing, as it also does for a
            // disconnected pad.
            if (playerIndex == -1) return;

            GamePadState pad = GamePad.GetState((PlayerIndex)playerIndex);
            if (!pad.IsConnected) return;

            // A plain shake lasts a fixed 750 ms; UpdateShake is what stops it.
            shakeEnd[playerIndex] = gameTime.TotalGameTime.TotalMilliseconds + 750;
            GamePad.SetVibration((PlayerIndex)playerIndex, leftAmount, rightAmount);
        }

        /// <summary>
        /// Vibrates for 250 ms, pauses, then vibrates again for 250 ms. For example, called at 1000
        /// ms, the first pulse ends at 1250. The first UpdateShake after that, say at 1266, stops
        /// it and records the pause. From 1441 on, the second pulse starts through Shake and runs
        /// to 1691.
        /// </summary>
        public void DoubleShake(int playerIndex, float leftAmount, float rightAmount)
        {
            if (playerIndex == -1) return;

            GamePadState pad = GamePad.GetState((PlayerIndex)playerIndex);
            if (!pad.IsConnected) return;

            doubleShake[playerIndex] = true;
            leftamount = leftAmount;
            rightamount = rightAmount;
            duration = 250;

            shakeEnd[playerIndex] = gameTime.TotalGameTime.TotalMilliseconds + 250;
            GamePad.SetVibration((PlayerIndex)playerIndex, leftAmount, rightAmount);
        }

        public void Shake(int playerIndex, float leftAmount, float rightAmount, int duration)
        {
            if (playerIndex == -1) return;

            GamePadState pad = GamePad.GetState((PlayerIndex)playerIndex);
            if (!pad.IsConnected) return;

            shakeEnd[playerIndex] = gameTime.TotalGameTime.TotalMilliseconds + duration;
            GamePad.SetVibration((PlayerIndex)playerIndex, leftAmount, rightAmount);
        }

        /// <summary>
        /// Last controller state recorded.
        /// </summary>
        public GamePadState[] PreviousGamePadState
        {
            get { return prevGamePadState; }
        }

        /// <summary>
        /// Last keyboard state recorded.
        /// </summary>
        public KeyboardState PreviousKeyboardState
        {
            get
            {
                return prevKeyboardState;
            }
            set
            {
                prevKeyboardState = value;
            }
        }

        /// <summary>
        /// Last mouse state recorded.
        /// </summary>
        public MouseState PreviousMouseState
        {
            get
            {
                return prevMouseState;
            }
            set
            {
                prevMouseState = value;
            }
        }

        /// <summary>
        /// Overwrites one pad's recorded state; the next Update replaces it again.
        /// </summary>
        public void SetState(PlayerIndex player, GamePadState currentState)
        {
            prevGamePadState[(int)player] = currentState;
        }

        public void SetKeyboardState(KeyboardState currentState)
        {
            prevKeyboardState = currentState;
        }

        public void SetMouseState(MouseState currentState)
        {
            prevMouseState = currentState;
        }

        public void UpdateShake()
        {
            // Runs every Update for all four pads. Vibration stops only on the first frame past
            // its deadline, so its real length rounds up to the frame interval.
            for (int i = 0; i < 4; i++)
            {
                if (shakeEnd[i] != 0)
                {
                    if (shakeEnd[i] < gameTime.TotalGameTime.TotalMilliseconds)
                    {
                        shakeEnd[i] = 0;
                        GamePad.SetVibration((PlayerIndex)i, 0, 0);

                        // When the first pulse of a double shake ends, the flag is cleared and the
                        // pause start is recorded, so the second pulse ends without starting
                        // another pause.
                        if (doubleShake[i])
                        {
                            doubleShake[i] = false;
                            shakePause[i] = gameTime.TotalGameTime.TotalMilliseconds;
                        }
                    }
                }
                if (shakePause[i] != 0)
                {
                    // 175 ms after the pause began, the second pulse starts with the shared stored
                    // strengths and duration.
                    if (gameTime.TotalGameTime.TotalMilliseconds >= shakePause[i] + 175)
                    {
                        shakePause[i] = 0;
                        Shake(i, leftamount, rightamount, duration);
                    }
                }
            }
        }

        /// <summary>
        /// Checks if a player has timed out do to inactivity.
        /// </summary>
        /// <param name="player">The controller used.</param>
        /// <returns></returns>
        public bool IsIdle(PlayerIndex player)
        {
            return isIdle[(int)player];
        }

        /// <summary>
        /// Checks if a button was pressed on a controller.
        /// </summary>
        /// <param name="player">The controller you want to check.</param>
        /// <returns></returns>
        public bool ButtonPressed(PlayerIndex player)
        {
            // Reads the live pad state, not the recorded previous one, and returns true if any
            // listed button or stick direction is down.
            GamePadState pad = GamePad.GetState(player);
            if (pad.IsButtonDown(Buttons.Back)) return true;
            if (pad.IsButtonDown(Buttons.DPadDown)) return true;
            if (pad.IsButtonDown(Buttons.DPadLeft)) return true;
            if (pad.IsButtonDown(Buttons.DPadRight)) return true;
            if (pad.IsButtonDown(Buttons.DPadUp)) return true;
            if (pad.IsButtonDown(Buttons.LeftShoulder)) return true;
            if (pad.IsButtonDown(Buttons.LeftStick)) return true;
            if (pad.IsButtonDown(Buttons.RightShoulder)) return true;
            if (pad.IsButtonDown(Buttons.RightStick)) return true;
            if (pad.IsButtonDown(Buttons.Start)) return true;
            if (pad.IsButtonDown(Buttons.RightThumbstickDown)) return true;
            if (pad.IsButtonDown(Buttons.RightThumbstickLeft)) return true;
            if (pad.IsButtonDown(Buttons.Y)) return true;
            if (pad.IsButtonDown(Buttons.LeftThumbstickDown)) return true;
            if (pad.IsButtonDown(Buttons.LeftThumbstickUp)) return true;
            if (pad.IsButtonDown(Buttons.RightThumbstickUp)) return true;
            if (pad.IsButtonDown(Buttons.RightThumbstickRight)) return true;
            if (pad.IsButtonDown(Buttons.RightTrigger)) return true;
            if (pad.IsButtonDown(Buttons.LeftTrigger)) return true;
            if (pad.IsButtonDown(Buttons.X)) return true;
            if (pad.IsButtonDown(Buttons.A)) return true;
            if (pad.IsButtonDown(Buttons.B)) return true;
            if (pad.IsButtonDown(Buttons.LeftThumbstickLeft)) return true;
            if (pad.IsButtonDown(Buttons.LeftThumbstickRight)) return true;
            return false;
        }

        /// <summary>
        /// Updates the game controller to account for idle times.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            // Stored first because UpdateShake, and any Shake call it triggers, read this time.
            this.gameTime = gameTime;
            UpdateShake();
            // This frame's mouse and keyboard states become the previous states that lower-order
            // components compare against next frame.
            prevMouseState = Mouse.GetState();
            prevKeyboardState = Keyboard.GetState();
            for (int i = 0; i < 4; i++)
            {
                GamePadState pad = GamePad.GetState((PlayerIndex)i);
                if (ButtonPressed((PlayerIndex)i))
                {
                    lastUpdate[i] = gameTime.TotalGameTime.TotalSeconds;
                }
                // Idle is recomputed every frame. A press resets lastUpdate, so the pad becomes
                // active at once, and it turns idle again only after more than 60 seconds pass.
                if (gameTime.TotalGameTime.TotalSeconds - lastUpdate[i] > timeoutSeconds)
                {
                    isIdle[i] = true;
                }
                else
                {
                    isIdle[i] = false;
                }
                // The state read at the top of the loop becomes this pad's previous state.
                prevGamePadState[i] = pad;
            }
        }
    }
}
