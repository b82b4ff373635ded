/*
 * Keeps four orbiting board cameras and a remote "spy" camera, and moves whichever is active in
 * response to keyboard and gamepad input. PostInit fetches the other game services and builds the
 * cameras. Update then routes input through the Camera* helpers into CalcPosition, which turns
 * spherical deltas into a clamped new position. CalcPosition then pushes that position to the
 * light manager, lens flare, renderer, board and, in network games, the peer. NextCamera toggles
 * between the two cameras of the current side and starts a timed label that Draw fades out. While
 * spying, ActiveCamera and ActiveCameraIndex report the remote camera and remoteIndex instead of
 * the local ones.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Pwned.Chess;
using Game = Microsoft.Xna.Framework.Game;

namespace Pwned {
    /// <summary>
    /// A DrawableGameComponent for displaying 3d objects with an orbital camera.
    /// </summary>
    class CameraComponent : DrawableGameComponent, IPwnedCamera {
        /// <summary>
        /// Enumerator used to visualize camera index
        /// </summary>
        public enum CameraName {
            white = 0,
            black = 1,
            whitespec = 2,
            blackspec = 3,
        }
        /// <summary>
        /// Indices 0 and 3 start at the white position and 1 and 2 at the black one (see PostInit);
        /// code throughout picks the side by testing these pairs.
        /// </summary>
        BaseCamera[] cameras = new BaseCamera[4];
        /// <summary>
        /// Index whose side rules apply while spying; stays -1 until the peer sets it through
        /// RemoteIndex.
        /// </summary>
        int remoteIndex = -1;
        
        /// <summary>
        /// Start positions are mirrored across the x axis at the same height, white on negative z
        /// and black on positive z, matching the azimuth ranges CalcPosition enforces for each
        /// side.
        /// </summary>
        Vector3 cameraPositionWhite = new Vector3(0, 7.607271f, -8.507603f);
        Vector3 cameraPositionBlack = new Vector3(0, 7.607271f, 8.507603f);
        /// <summary>
        /// blackId and whiteId remember the last camera NextCamera chose for each side, so coming
        /// back to a side restores that choice.
        /// </summary>
        int blackId = 1;
        /// <summary>
        /// How long, in milliseconds, the camera-switch label stays up while fading in Draw.
        /// </summary>
        const int messageDuration = 2000;
        
        int activeCameraIndex = 0;
        BaseCamera remoteCamera = null;
        IPwnedLight lightManager = null;
        int activeLightIndex = -1;
        IPwnedInput pwnedInput = null;
        IPwnedBoard board = null;
        IPwnedDebug debug = null;
        bool trailer = false;
        IPwnedLensFlare flare = null;
        IPwnedCursor cursor = null;
        IPwnedSkybox skybox = null;
        IPwnedScene scene = null;
        IPwnedPiece pieces = null;
        IPwnedRender render = null;
        IMessageDisplay messages = null;
        /// <summary>
        /// Game time in milliseconds at which the camera label expires; 0 means no label is shown.
        /// </summary>
        double switchTime = 0;
        /// <summary>
        /// Total game time of the last trailer scene change.
        /// </summary>
        double oldA = 0;
        /// <summary>
        /// Which setting NextScene changes next: 0 skybox, 1 board, 2 scene.
        /// </summary>
        int curSwitch = 0;
        SpriteBatch spriteBatch;
        SpriteFont font;
        IPwnedNetwork network;
        /// <summary>
        /// remoteSet turns true on the first RemotePosition write and gates entering spy mode;
        /// spying makes ActiveCamera return remoteCamera.
        /// </summary>
        bool remoteSet = false;
        bool spying = false;
        int whiteId = 0;
        IPwnedCredits credits;
        IPwnedLobby lobby;
        /// <summary>
        /// Copy of the active camera position taken at each Draw.
        /// </summary>
        Vector3 lastPos = Vector3.Zero;
        IPwnedHistory history;
        IPwnedStats stats;
        IPwnedStatusBar status;
        IPwnedHelp help;
        
        public CameraComponent(Game game)
            : base(game) {
            // Starts disabled and hidden, so it neither updates nor draws until switched on;
            // DrawOrder 800 draws it before MessageDisplayComponent at 850.
            Enabled = false;
            DrawOrder = 800;
            Visible = false;
            // Registered under IPwnedCamera so other components can look it up through
            // Game.Services.
            game.Services.AddService(typeof(IPwnedCamera), this);
        }

        #region IPwnedCamera Members

        /// <summary>
        /// Used to define a camera that can "spy" on the enemy player
        /// </summary>
        public Vector3 RemotePosition { set { remoteSet = true; remoteCamera.Position = value; if (spying) CalcPosition(Vector3.Zero); } }
        /// <summary>
        /// A value indicating which camera position to emulate when "spying"
        /// </summary>
        public int RemoteIndex { set { remoteIndex = value; } }

        /// <summary>
        /// Reapplies the same projection settings to all four cameras and the remote camera using
        /// the current viewport aspect ratio; PostInit must have created them first.
        /// </summary>
        public void UpdateAspectRatio() {
            for (int x = 0; x < 4; x++) {
                cameras[x].SetPerspectiveFoc(45.0f, Game.GraphicsDevice.Viewport.AspectRatio, 0.1f, 74f);
            }
            remoteCamera.SetPerspectiveFoc(45.0f, Game.GraphicsDevice.Viewport.AspectRatio, 0.1f, 74f);
        }
        /// <summary>
        /// Toggles the camera between automatic rendering mode
        /// and user controlled rendering mode
        /// </summary>
        public void ToggleAnimation() {
            // Trailer mode hides the cursor and status bar and sets the global Animating flag;
            // TrailerUpdate then orbits the camera and cycles scenes each frame until this is
            // toggled back.
            trailer = !trailer;
            if (trailer) {
                cursor.Visible = false;
                status.Visible = false;
                Pwned.Animating = true;
            }
            else {
                status.Visible = true;
                cursor.Visible = true;
                Pwned.Animating = false;
            }
        }
        /// <summary>
        /// Component initialization
        /// </summary>
        public void PostInit() {
            // Every service must already be registered when this runs, because the results are
            // used without null checks; call it once, before the first Update or Draw.
            pwnedInput = (IPwnedInput)Game.Services.GetService(typeof(IPwnedInput));
            lightManager = (IPwnedLight)Game.Services.GetService(typeof(IPwnedLight));
            cursor = (IPwnedCursor)Game.Services.GetService(typeof(IPwnedCursor));
            skybox = (IPwnedSkybox)Game.Services.GetService(typeof(IPwnedSkybox));
            scene = (IPwnedScene)Game.Services.GetService(typeof(IPwnedScene));
            debug = (IPwnedDebug)Game.Services.GetService(typeof(IPwnedDebug));
            board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
            network = (IPwnedNetwork)Game.Services.GetService(typeof(IPwnedNetwork));
            flare = (IPwnedLensFlare)Game.Services.GetService(typeof(IPwnedLensFlare));
            messages = (IMessageDisplay)Game.Services.GetService(typeof(IMessageDisplay));
            credits = (IPwnedCredits)Game.Services.GetService(typeof(IPwnedCredits));
            lobby = (IPwnedLobby)Game.Services.GetService(typeof(IPwnedLobby));
            render = (IPwnedRender)Game.Services.GetService(typeof(IPwnedRender));
            help = (IPwnedHelp)Game.Services.GetService(typeof(IPwnedHelp));
            stats = (IPwnedStats)Game.Services.GetService(typeof(IPwnedStats));
            history = (IPwnedHistory)Game.Services.GetService(typeof(IPwnedHistory));
            status = (IPwnedStatusBar)Game.Services.GetService(typeof(IPwnedStatusBar));
            pieces = (IPwnedPiece)Game.Services.GetService(typeof(IPwnedPiece));
            // Each index gets its own camera object, so moving one never moves the other camera
            // that shares its start position.
            BaseCamera wc = new BaseCamera(this);
            wc.Position = cameraPositionWhite;
      
            BaseCamera wsc = new BaseCamera(this);
            wsc.Position = cameraPositionWhite;

            BaseCamera bc = new BaseCamera(this);
            bc.Position = cameraPositionBlack;

            BaseCamera bsc = new BaseCamera(this);
            bsc.Position = cameraPositionBlack;

            remoteCamera = new BaseCamera(this);
            remoteSet = false;

            // Slot order: 0 white, 1 black, 2 a second camera at the black position, 3 a second
            // camera at the white position.
            cameras[0] = wc;
            cameras[1] = bc;
            cameras[2] = bsc;
            cameras[3] = wsc;
            // Needs remoteCamera to exist, which is why it runs after that camera is created.
            UpdateAspectRatio();
            ActiveCameraIndex = 0;
            ActiveLightIndex = 0;
            // Seeds the light with the white camera position before any movement has happened.
            lightManager.SetCameraPosition(wc.Position);
        }
        /// <summary>
        /// Calculate the camera's position when the gamepad has steered us to view the board
        /// </summary>
        private void CameraMoved(Vector3 amount) {
            // Each axis is scaled by its own absolute value over a divisor (32 for the stick, 4
            // for the triggers), so the step grows with the square of the input and keeps its
            // sign. Example: a full upward stick push over a 16 ms frame arrives as Y = 16 *
            // 0.0451 = 0.7216; amt = 0.7216 / 32 = 0.02255, so CameraFwd lowers the inclination by
            // about 0.0163 radians.
            float amt = 0.01f;
            float y = amount.Y, x = amount.X;
            float dist = 32;
            float height = 4;
            if (amount.Y > 0) {
                amt = Math.Abs(amount.Y / dist);
                CameraFwd(y * amt);
            }
            if (amount.Y < 0) {
                amt = Math.Abs(amount.Y / dist);
                CameraBack(-y * amt);
            }
            // CameraLeft and CameraRight both add their argument to the azimuth unchanged, so the
            // direction comes from the sign chosen here: negative X gives a positive step and
            // positive X a negative one.
            if (amount.X < 0) {
                amt = Math.Abs(amount.X / dist);
                CameraLeft(-x * amt);
            }
            if (amount.X > 0) {
                amt = Math.Abs(amount.X / dist);
                CameraRight(-x * amt);
            }
            // Z comes from the triggers: the right trigger makes it negative and CameraDown grows
            // the radius; the left trigger makes it positive and CameraUp shrinks it.
            if (amount.Z < 0) {
                amt = Math.Abs(amount.Z / height);
                CameraDown(-amount.Z * amt);
            }
            if (amount.Z > 0) {
                amt = Math.Abs(amount.Z / height);
                CameraUp(amount.Z * amt);
            }
        }
        /// <summary>
        /// Resets only position and projection; the light, flare and network update come from the
        /// CalcPosition(Vector3.Zero) call that follows in UpdateCameraFor.
        /// </summary>
        private void ResetWhiteCamera() {
            BaseCamera c = ActiveCamera;
            c.Position = cameraPositionWhite;
            c.SetPerspectiveFoc(45.0f, Game.GraphicsDevice.Viewport.AspectRatio, 0.1f, 74f);
            lightManager.SetCameraPosition(ActiveLightCamera.Position);
        }
        /// <summary>
        /// Access one of the camera objects and use it for yourself!
        /// </summary>
        public BaseCamera CameraAt(int index) {
            // Valid indices are 0 to 3; the remote camera is not reachable here.
            return cameras[index];
        }
        private void ResetBlackCamera() {
            BaseCamera c = ActiveCamera;
            c.Position = cameraPositionBlack;
            c.SetPerspectiveFoc(45.0f, Game.GraphicsDevice.Viewport.AspectRatio, 0.1f, 74f);
            lightManager.SetCameraPosition(ActiveLightCamera.Position);
        }
        /// <summary>
        /// Reset the camera back to it's original position
        /// </summary>
        private void CameraReset() {
            // Picks the start position by the pair the active index belongs to, the same grouping
            // CalcPosition uses for its azimuth range.
            if (ActiveCameraIndex == 0 || ActiveCameraIndex == 3) {
                ResetWhiteCamera();
            }
            if (ActiveCameraIndex == 1 || ActiveCameraIndex == 2) {
                ResetBlackCamera();
            }
        }
        /// <summary>
        /// Lower the camera by a certain amount
        /// </summary>
        /// <param name="amount"></param>
        public void CameraDown(float amount) {
            // The Camera* helpers each pass one delta to CalcPosition in (radius, inclination,
            // azimuth) order; down moves the camera outward by adding to the radius.
            CalcPosition(new Vector3(amount, 0, 0));
        }
        /// <summary>
        /// Elevate the camera by a certain amount
        /// </summary>
        /// <param name="amount"></param>
        private void CameraUp(float amount) {
            // A negative radius delta moves the camera toward the board centre, no closer than the
            // 7.2 minimum.
            CalcPosition(new Vector3(-amount, 0, 0));
        }
        /// <summary>
        /// Move the camera to the left by a certain amount
        /// </summary>
        /// <param name="amount"></param>
        private void CameraLeft(float amount) {
            // Adds the amount to the azimuth, the angle around the y axis.
            CalcPosition(new Vector3(0, 0, amount));
        }
        /// <summary>
        /// Move the camera to the right by a certain amount
        /// </summary>
        /// <param name="amount"></param>
        private void CameraRight(float amount) {
            CalcPosition(new Vector3(0, 0, amount));
        }
        /// <summary>
        /// Move the camera back by a certain amount
        /// </summary>
        /// <param name="amount"></param>
        public void CameraBack(float amount) {
            // Raises the inclination, tilting the camera toward the horizon, up to 1.4 radians.
            CalcPosition(new Vector3(0, amount, 0));
        }
        /// <summary>
        /// Move the camera forward by a certain amount
        /// </summary>
        /// <param name="amount"></param>
        private void CameraFwd(float amount) {
            // Lowers the inclination, moving the camera toward straight overhead, down to 0.1
            // radians.
            CalcPosition(new Vector3(0, -amount, 0));
        }
        public float Rot {
            get {
                // In 3D mode the angle is the active camera's azimuth around the y axis, the same
                // value CalcPosition derives.
                if(Pwned.Settings().Dimensions == Settings.DimensionsEnum.Three) {
                    return (float)Math.Atan2(ActiveCamera.Position.Z, ActiveCamera.Position.X);
                }
                else {
                    // Outside 3D mode only the side matters: atan2(10, 0) gives pi/2 for
                    // black-position indices and atan2(-10, 0) gives -pi/2 for white ones, the
                    // azimuths of the two start positions. It reads the field, so spying does not
                    // change it.
                    float a = 0;
                    if (activeCameraIndex == 1 || activeCameraIndex == 2) {
                        a = (float)Math.Atan2(10, 0);
                    }
                    else if (activeCameraIndex == 0 || activeCameraIndex == 3) {
                        a = (float)Math.Atan2(-10, 0);
                    }
                    return a;
                }
            }
        }
        /// <summary>
        /// Calculates cartesean x,y,z coordinates from spherical coordinates (radius,inclination,azimuth)
        /// </summary>
        private void CalcPosition(Vector3 input) {
            // The input holds deltas, not coordinates; a zero vector re-derives the current
            // position, reapplies the clamps and refreshes everything that depends on the camera.
            float ra = input.X, inc = input.Y, az = input.Z;
            // Converts the current position to spherical form with y as the polar axis. Example
            // for the white start (0, 7.607, -8.508): r is about 11.41, inclination acos(7.607 /
            // 11.41) is about 0.841, and azimuth atan2(-8.508, 0) is -pi/2.
            float r = (float)Math.Sqrt(Math.Pow(ActiveCamera.Position.X, 2) + Math.Pow(ActiveCamera.Position.Y, 2) + Math.Pow(ActiveCamera.Position.Z, 2));
            float inclinationFull = (float)Math.Acos(ActiveCamera.Position.Y / r);
            float azimuthFull = (float)Math.Atan2(ActiveCamera.Position.Z, ActiveCamera.Position.X);

            ra += r;
            inc += inclinationFull;
            az += azimuthFull;

            // Inclination stays between 0.1 and 1.4 radians, keeping the camera above the board
            // and off the pole, where x and z would both be zero and the next atan2 would lose the
            // azimuth.
            if (inc > 1.4f) 
                inc = 1.4f;
            if (inc < 0.1f) 
                inc = 0.1f;  
           
            // Radius is held between 7.2 and 15 units from the origin.
            if (ra > 15.0f) 
                ra = 15.0f;
            if (ra < 7.2f) 
                ra = 7.2f;

            // Each side orbits only its own half: white-position indices stay at negative azimuth
            // (negative z) and black ones at positive, so a camera never crosses the x axis into
            // the other half. While spying this tests remoteIndex, since ActiveCameraIndex returns
            // it.
            if (ActiveCameraIndex == 0 || ActiveCameraIndex == 3) {
                if (az > -0.01f) 
                    az = -0.01f;
                if (az < -3.14f) 
                    az = -3.14f;
            }
            else {
                if (az < 0.01f) 
                    az = 0.01f;
                if (az > 3.14f) 
                    az = 3.14f;
            }
            // Back to Cartesian coordinates with the same convention used to read the angles.
            float x = ra * (float)Math.Sin(inc) * (float)Math.Cos(az);
            float z = ra * (float)Math.Sin(inc) * (float)Math.Sin(az);
            float y = ra * (float)Math.Cos(inc);
            // The dependents are updated right after the position changes. The light manager gets
            // the light camera's position, which is the moved camera only when their indices
            // match. The flare takes the new view and projection.
            render.Unresolve();
            ActiveCamera.Position = new Vector3(x, y, z);
            lightManager.SetCameraPosition(ActiveLightCamera.Position);
            flare.View = ActiveCamera.View;
            flare.Projection= ActiveCamera.Projection;
            // Camera moves are only sent while a network session exists; the other side uses them
            // as its remote spy position, so this player's own camera is sent, even while spying.
            if (network.Network != null) {
                network.UpdateCamera(activeCameraIndex, cameras[activeCameraIndex].Position);
            }
            // Re-runs the board's mouse picking against the moved view when the board is active.
            if (board.Enabled) {
                board.MoveMouse(true);
            }            
        }
        /// <summary>
        /// Update the target for the given camera
        /// </summary>
        public void UpdateTargetFor(int index) {
            this.cameras[index].SetTarget();
        }
        /// <summary>
        /// WHICH lights to use
        /// </summary>
        public int ActiveLightIndex {
            get {
                // Auto returns the stored index, which is 0 after PostInit; a fixed lighting side
                // in settings overrides it with 1 for black or 0 otherwise, ignoring the setter.
                if (Pwned.Settings().LightingSide == Settings.LightingSideEnum.Auto) {
                    return activeLightIndex;
                }
                else if (Pwned.Settings().LightingSide == Settings.LightingSideEnum.Black) {
                    return 1;
                }
                else {
                    return 0;
                }
            }
            set {
                activeLightIndex = value;
            }
        }
        /// <summary>
        /// This is the camera to use when rendering the game
        /// </summary>
        public int ActiveCameraIndex {
            get {
                // While spying, callers see the peer's index, so the side tests in CalcPosition,
                // CameraReset and Draw follow the remote camera.
                if (spying) {
                    return remoteIndex;
                }
                return activeCameraIndex;
            }
            set {
                this.activeCameraIndex = value;
            }
        }
        /// <summary>
        /// Returns whichever camera object is in use
        /// </summary>
        public BaseCamera ActiveCamera {
            get {
                // Spying switches every user of ActiveCamera, CalcPosition included, over to the
                // remote camera.
                if (spying) {
                    return remoteCamera;
                }
                return cameras[ActiveCameraIndex];
            }
        }
        /// <summary>
        /// Returns whichever light camera is in use
        /// </summary>
        public BaseCamera ActiveLightCamera {
            get {
                // Lighting follows camera 0 or 1 rather than the active one, so switching to
                // camera 2 or 3 leaves the light where it was.
                return cameras[ActiveLightIndex];
            }
        }
        /// <summary>
        /// Which camera is active for the player
        /// </summary>
        public BaseCamera ActivePlayerCamera {
            get {
                // Local games show the camera of the side to move; network games always show this
                // player's color.
                if (network.Network == null) {
                    if (GameLibrary.ChessGame.GameBoard.State.WhosTurn == PlayerColor.Black) {
                        return cameras[1];
                    }
                    else {
                        return cameras[0];
                    }
                }
                else {
                    if (board.PlayerColor == PlayerColor.Black) {
						return cameras[1];
					}
					else {
						return cameras[0];
					}
                }
            }
        }
        /// <summary>
        /// Cycle the scenes for the trailer version
        /// </summary>
        public void NextScene() {
            // Each call changes one of three settings in turn and applies it at once; ++ steps to
            // the next enum value, while the named value at the end of the cycle wraps back to the
            // named start.
            if (curSwitch == 0) {
                if(Pwned.Settings().Skybox == Settings.SkyboxEnum.WinterSky) {
                    Pwned.Settings().Skybox = Settings.SkyboxEnum.BrightNight;
                    skybox.SetSkybox(Pwned.Settings().Skybox);
                }
                else {
                    Pwned.Settings().Skybox++;
                    skybox.SetSkybox(Pwned.Settings().Skybox);
                }
            }
            if (curSwitch == 1) {
                if (Pwned.Settings().Board == Settings.Boards.Money) {
                    Pwned.Settings().Board = Settings.Boards.Amber;
                    board.SetBoard(Pwned.Settings().Board);
                }
                else {
                    Pwned.Settings().Board++;
                    board.SetBoard(Pwned.Settings().Board);
                }
            }
            if (curSwitch == 2) {
                if (Pwned.Settings().Scene == Settings.Scenes.Fault) {
                    Pwned.Settings().Scene = Settings.Scenes.Outside;
                    scene.SetScene(Pwned.Settings().Scene);
                }
                else {
                    Pwned.Settings().Scene++;
                    scene.SetScene(Pwned.Settings().Scene);
                }
            }
            // Example: after the scene step curSwitch reaches 3 and resets to 0, so the next call
            // changes the skybox again.
            curSwitch++;
            if (curSwitch == 3) {
                curSwitch = 0;
            }
        }
        /// <summary>
        /// Update the camera when operating in trailer mode
        /// </summary>
        void TrailerUpdate(GameTime gameTime) {
            // Orbits by elapsed milliseconds times 0.0005 radians per frame, about 0.5 radians per
            // second. No clamp is applied, unlike in CalcPosition, so the camera circles the whole
            // board, and the network is not told.
            if (trailer) {
                float ra = 0f, inc = 0f, az = 0f;
                float x, y, z;
                az = (float)gameTime.ElapsedGameTime.Milliseconds * 0.0005f;
                if (ActiveCamera != null) {
                    float r = (float)Math.Sqrt(Math.Pow(ActiveCamera.Position.X, 2) + Math.Pow(ActiveCamera.Position.Y, 2) + Math.Pow(ActiveCamera.Position.Z, 2));
                    float inclinationFull = (float)Math.Acos(ActiveCamera.Position.Y / r);
                    float azimuthFull = (float)Math.Atan2(ActiveCamera.Position.Z, ActiveCamera.Position.X);
                    ra += r;
                    inc += inclinationFull;
                    az += azimuthFull;

                    // Once more than 500 ms have passed since the last change, one setting is
                    // cycled; a full skybox, board and scene round takes three such steps.
                    if (gameTime.TotalGameTime.TotalMilliseconds - oldA > 500) {
                        NextScene();
                        oldA = gameTime.TotalGameTime.TotalMilliseconds;
                    }


                    x = ra * (float)Math.Sin(inc) * (float)Math.Cos(az);
                    z = ra * (float)Math.Sin(inc) * (float)Math.Sin(az);
                    y = ra * (float)Math.Cos(inc);
                    ActiveCamera.Position = new Vector3(x, y, z);
                    lightManager.SetCameraPosition(ActiveLightCamera.Position);
                    flare.View = ActiveCamera.View;
                    flare.Projection = ActiveCamera.Projection;
                    render.Unresolve();
                }
            }
        }
        /// <summary>
        /// True only on the frame a key goes down, checked against the previous keyboard state kept
        /// by the input service.
        /// </summary>
        private bool IsNewKeyPress(Keys key)
        {
            if (Keyboard.GetState().IsKeyDown(key))
            {
                return (pwnedInput.PreviousKeyboardState.IsKeyUp(key));
            }
            else
            {
                return false;
            }
        }
        private void UpdateKeyboard(GameTime gameTime) {
            KeyboardState kbState = Keyboard.GetState();
            // Steps are per frame, not scaled by elapsed time; holding left shift makes them 100
            // times larger.
            float a = 0.0005f;
            if (kbState.IsKeyDown(Keys.LeftShift)) {
                a = 0.05f;
            }
            // Lens flare
            if (kbState.IsKeyDown(Keys.F)) {
                // Points the flare light along the view direction, from the camera toward its
                // target.
                flare.LightDirection = -(ActiveCamera.Position - ActiveCamera.Target);
            }
            if (kbState.IsKeyDown(Keys.A)) {
                CameraLeft(a);
            }
            if (kbState.IsKeyDown(Keys.D)) {
                // Negated here because CameraRight adds its argument to the azimuth just as
                // CameraLeft does.
                CameraRight(-a);
            }
            if (kbState.IsKeyDown(Keys.C)) {
                CameraDown(a);
            }
            if (kbState.IsKeyDown(Keys.E)) {
                CameraUp(a);
            }
            if (kbState.IsKeyDown(Keys.W)) {
                CameraFwd(a);
            }
            if (kbState.IsKeyDown(Keys.S)) {
                CameraBack(a);
            }
            // Space is hold-to-spy: pressing it switches to the remote camera and releasing it
            // switches back. Each edge calls CalcPosition(Vector3.Zero) to clamp and push the
            // camera now shown. It is ignored until a remote position has arrived.
            if (remoteSet) {
                if (kbState.IsKeyDown(Keys.Space)) {
                    if (pwnedInput.PreviousKeyboardState.IsKeyUp(Keys.Space)) {
                        if (!spying) {
                            spying = true;
                            CalcPosition(Vector3.Zero);
                        }
                    }
                }
                if (kbState.IsKeyUp(Keys.Space)) {
                    if (pwnedInput.PreviousKeyboardState.IsKeyDown(Keys.Space)) {
                        if (spying) {
                            spying = false;
                            CalcPosition(Vector3.Zero);
                        }
                    }
                }
            }
            // Tab still works while spying, but the switch only shows once spying ends, since
            // ActiveCamera returns the remote camera until then.
            if (IsNewKeyPress(Keys.Tab)) {
                NextCamera(gameTime);
            }
        }
        private void UpdateCameraFor(PlayerIndex playerIndex, GameTime gameTime) {
            // Guards a cast value of -1, which Update can pass in from board.ThisPlayerIndex.
            if ((int)playerIndex == -1) {
                return;
            }
            GamePadState gamepadState = GamePad.GetState(playerIndex);
            Vector3 triggers = Vector3.Zero;
            // The left trigger raises Z and the right trigger lowers it, while the right stick
            // drives X and Y. Multiplying by elapsed milliseconds and 0.0451 before CameraMoved
            // makes the movement depend on frame length.
            triggers.Z += gamepadState.Triggers.Left;
            triggers.Z -= gamepadState.Triggers.Right;
            triggers.X += gamepadState.ThumbSticks.Right.X;
            triggers.Y += gamepadState.ThumbSticks.Right.Y;
            if (!spying) {
                if (triggers != Vector3.Zero) {
                    CameraMoved(triggers * gameTime.ElapsedGameTime.Milliseconds * 0.0451f);
                }
                // A right stick click, on the press edge, restores the side's start position;
                // CalcPosition(Vector3.Zero) then updates light, flare, network and board.
                if (gamepadState.Buttons.RightStick == ButtonState.Pressed) {
                    if (pwnedInput.PreviousGamePadState[(int)playerIndex].Buttons.RightStick == ButtonState.Released) {
                        CameraReset();
                        CalcPosition(Vector3.Zero);
                    }
                }
            }
            // A left stick click is hold-to-spy, as Space is on the keyboard, and each edge
            // refreshes the shown camera the same way.
            if (remoteSet) {
                if (gamepadState.Buttons.LeftStick == ButtonState.Pressed) {
                    if (pwnedInput.PreviousGamePadState[(int)playerIndex].Buttons.LeftStick == ButtonState.Released) {
                        spying = true;
                        CalcPosition(Vector3.Zero);
                    }
                }
                if (gamepadState.Buttons.LeftStick == ButtonState.Released) {
                    if (pwnedInput.PreviousGamePadState[(int)playerIndex].Buttons.LeftStick == ButtonState.Pressed) {
                        spying = false;
                        CalcPosition(Vector3.Zero);
                    }
                }
            }
            // The left shoulder cycles cameras and refreshes the captured pieces; it is blocked
            // while spying.
            if (!spying) {
                if (gamepadState.Buttons.LeftShoulder == ButtonState.Pressed) {
                    if (pwnedInput.PreviousGamePadState[(int)playerIndex].Buttons.LeftShoulder == ButtonState.Released) {
                        NextCamera(gameTime);
                        pieces.UpdateCaptured();
                    }
                }                
            }
        }
        /// <summary>
        /// Used with the help menu to navigate around
        /// </summary>
        public int BlackId { get { return blackId; } }
        /// <summary>
        /// Used with the help menu to navigate around
        /// </summary>
        public int WhiteId { get { return whiteId; } }
        /// <summary>
        /// Displays the next camera
        /// </summary>
        private void NextCamera(GameTime time) {
            // The side comes from whose turn it is locally, or from this player's color in a
            // network game. Within a side the pair toggles (black 1 and 3, white 0 and 2); any
            // other current index jumps to the side's remembered id. Example: white is on camera 2
            // when the turn passes to black; 2 is neither 1 nor 3, so the index becomes blackId,
            // which is 1 unless black last picked 3.
            if(network.Network == null) {
                if (GameLibrary.ChessGame.GameBoard.State.WhosTurn == PlayerColor.Black) {
                    if (activeCameraIndex == 1) {
                        activeCameraIndex = 3;
                        blackId = 3;
                    }
                    else if (activeCameraIndex == 3) {
                        blackId = 1;
                        activeCameraIndex = 1;
                    }
                    else {
                        activeCameraIndex = blackId;
                    }
                }
                else {
                    if (activeCameraIndex == 0) {
                        activeCameraIndex = 2;
                        whiteId = 2;
                    }
                    else if (activeCameraIndex == 2) {
                        activeCameraIndex = 0;
                        whiteId = 0;
                    }
                    else {
                        activeCameraIndex = whiteId;
                    }
                }
            }
            else {
                if (board.PlayerColor == PlayerColor.Black) {
                    if (activeCameraIndex == 1) {
                        activeCameraIndex = 3;
                        blackId = 3;
                    }
                    else if (activeCameraIndex == 3) {
                        blackId = 1;
                        activeCameraIndex = 1;
                    }
                    else {
                        activeCameraIndex = blackId;
                    }
                }
                else {
                    if (activeCameraIndex == 0) {
                        activeCameraIndex = 2;
                        whiteId = 2;
                    }
                    else if (activeCameraIndex == 2) {
                        activeCameraIndex = 0;
                        whiteId = 0;
                    }
                    else {
                        activeCameraIndex = whiteId;
                    }
                }
            }
            // Starts the 2000 ms label that Draw shows and fades.
            switchTime = time.TotalGameTime.TotalMilliseconds + messageDuration;
            
            // Refreshes the renderer, the flare matrices and board picking for the newly selected
            // camera.
            render.Unresolve();
            flare.View = ActiveCamera.View;
            flare.Projection = ActiveCamera.Projection;
            board.MoveMouse(true);
        }

        #endregion

        #region XNA Overrides

        /// <summary>
        /// Handles keyboard and gamepad camera input and the trailer animation.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime) {
            // Camera input is ignored while any overlay screen is open or the board is hidden,
            // which also pauses the trailer orbit.
            if (credits.Visible) {
                return;
            }
            if (help.Visible) {
                return;
            }
            if (stats.Visible) {
                return;
            }
            if (history.Visible) {
                return;
            }
            if (lobby.Visible) {
                return;
            }
            if (!board.Visible) {
                return;
            }
            UpdateKeyboard(gameTime);
            // Local games read all four gamepads, so any controller can steer; network games read
            // only this player's pad.
            if (network.Network == null) {
                for (int x = 0; x < 4; x++) {
                    UpdateCameraFor((PlayerIndex)x, gameTime);
                }
            }
            else {
                UpdateCameraFor(board.ThisPlayerIndex, gameTime);
            }
            TrailerUpdate(gameTime);
        }
        protected override void LoadContent() {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // The font path depends on the current resolution and names the same message font
            // MessageDisplayComponent loads.
            font = Game.Content.Load<SpriteFont>("Fonts\\" + XNAUtil.Resolution.ToString() + "\\Message");
        }

        public override void Draw(GameTime gameTime) {
            
            lastPos = ActiveCamera.Position;
            // render a message showing the active camera
            if (gameTime.TotalGameTime.TotalMilliseconds > switchTime) {
                switchTime = 0;
            }
            if (switchTime > 0) {
                string message = "";
                            
                // The label follows ActiveCameraIndex, so while spying it names the remote side.
                int activecam = ActiveCameraIndex;
                if (activecam == 0 || activecam == 3) {
                    message = "White side camera";
                }
                else if (activecam == 1 || activecam == 2) {
                    message = "Black side camera";
                }
                // Alpha falls linearly from 1 to 0 over messageDuration. Example: 500 ms after a
                // switch, (2000 - 500) / 2000 = 0.75.
                float fade = (float)(switchTime - gameTime.TotalGameTime.TotalMilliseconds) / messageDuration;
                Vector2 size = font.MeasureString(message);
                Vector2 middle = new Vector2(GraphicsDevice.Viewport.Width / 2, GraphicsDevice.Viewport.Height / 2);
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
                // A black copy one pixel down and right is drawn first as a shadow, then the white
                // text; origin size / 2 centres both on the viewport middle.
                spriteBatch.DrawString(font, message, middle + Vector2.One, new Color(0f,0f,0f,fade), 0, size / 2, 1, SpriteEffects.None, 0);
                spriteBatch.DrawString(font, message, middle, new Color(255f,255f,255f,fade), 0, size / 2, 1, SpriteEffects.None, 0);
                spriteBatch.End();
            }
        }
        #endregion
    }
}
