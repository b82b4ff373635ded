/*
 * Declares the service contracts through which the game's components reach each other. Components
 * register themselves in Game.Services under one of these interface types and fetch the others in
 * PostInit, as the controller-disconnect and skybox components do. Deferring lookups to PostInit
 * lets a component find services registered by components constructed after it, provided PostInit
 * runs after all constructors. Many contracts repeat Enabled and Visible and pair Activate with
 * Deactivate.
 */
namespace Pwned
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Net;
    using global::Pwned.Chess;

    public interface IPwnedAlert
    {
        void Activate(PlayerIndex player);
        void Deactivate();
        void PostInit();

        /// <summary>
        /// Enabled and Visible here match the GameComponent and DrawableGameComponent properties by
        /// name and type, so a component implementing this interface satisfies them with its
        /// inherited members.
        /// </summary>
        bool Enabled { get; set; }
        bool Visible { get; set; }
    }

    public interface IPwnedBloom
    {
        bool Visible { get; set; }
        void DrawModel(GameTime gameTime);
    }

    /// <summary>
    /// Read by the controller-disconnect overlay: ThisPlayerIndex picks the gamepad it polls, and
    /// BoardState must be Playing for the overlay to show.
    /// </summary>
    public interface IPwnedBoard
    {
        bool HasMoved { get; set; }
        bool ShowingLastMove { get; }
        void ShowThisMove();
        bool IsSinglePlayer { get; }
        void MoveMouse(bool force);
        PlayerColor StartColor { get; set; }
        /// <summary>
        /// A PlayerIndex, while WhitePlayerIndex, BlackPlayerIndex and ActivePlayerIndex are plain
        /// ints.
        /// </summary>
        PlayerIndex ThisPlayerIndex { get; }
        int MouseOverSquare { get; set; }
        int WhitePlayerIndex { get; set; }
        int BlackPlayerIndex { get; set; }
        string WhitePlayerName { get; }
        string BlackPlayerName { get; }
        int SourceSquare { get; set; }
        void FinishPromotion(PieceType p);
        bool Enabled { get; set; }
        bool Visible { get; set; }
        bool GameActive { get; }
        void ResetBoard();
        void ResetBoard2();
        void SetBoard(Settings.Boards board);
        void Activate();
        void Deactivate();
        PlayerColor PlayerColor { get; set; }
        Vector3 TargetMouse { get; set; }
        void UpdateTargetLightPosition();

        /// <summary>
        /// CompletePromotion appears here and on IPwnedNetwork, alongside FinishPromotion; all take
        /// the chosen PieceType.
        /// </summary>
        void CompletePromotion(PieceType p);
        void MakeMoveTo(int destSquareId);
        void PostInit();
        void ChooseCamera();
        void ChooseCameraStart();
        void DrawModel(string technique);
        void Draw2DModel();
        BoardStates BoardState { get; set; }
        void StartGame(bool singlePlayer);
        void SetStatus();
        int ActivePlayerIndex { get; }
        /// <summary>
        /// DrawDepthMap takes the Effect to render with, as IPwnedPiece's does, while DrawModel
        /// takes a technique name.
        /// </summary>
        void DrawDepthMap(Effect effect);
        void LoadSettings();
        bool IsStandardBoard();
        HighlightRulesEnum HighlightRules { get; set; }
        bool ShowingRankAndFile { get; }
        bool BossBattle { get; set; }
        bool Strange { get; }
        bool DrawAvailable { get; set; }
        bool EditMode { get; set; }
    }

    public interface IPwnedBoss
    {
        bool Enabled { get; set; }
        bool Visible { get; set; }
        void PostInit();
        void FirstPass(GameTime gameTime);
    }

    /// <summary>
    /// The skybox reads ActiveCamera's Position, View and Projection every time it draws.
    /// </summary>
    public interface IPwnedCamera
    {
        int ActiveCameraIndex { get; set; }
        BaseCamera ActiveCamera { get; }
        BaseCamera CameraAt(int index);
        BaseCamera ActiveLightCamera { get; }
        BaseCamera ActivePlayerCamera { get; }
        bool Enabled { get; set; }
        void PostInit();
        void UpdateAspectRatio();
        void ToggleAnimation();
        float Rot { get; }
        int ActiveLightIndex { get; set; }
        void UpdateTargetFor(int index);
        int BlackId { get; }
        int WhiteId { get; }
        bool Visible { get; set; }
        void CameraDown(float amount);
        void CameraBack(float amount);
        /// <summary>
        /// RemoteIndex and RemotePosition are write-only: implementations receive values but expose
        /// no getter.
        /// </summary>
        int RemoteIndex { set; }
        Vector3 RemotePosition { set; }
    }

    public interface IPwnedCheck
    {
        bool Enabled { get; set; }
        void PostInit();
        void CheckForCheck();
        bool Visible { get; set; }
        Rectangle Box { get; }
    }

    /// <summary>
    /// Its only member is PostInit; the implementing overlay enables itself there after looking up
    /// the board service.
    /// </summary>
    public interface IPwnedControllerDisconnect
    {
        void PostInit();
    }

    public interface IPwnedCredits
    {
        void Activate(PlayerIndex p);
        void Deactivate();
        void PostInit();
        bool Visible { get; set; }
    }

    /// <summary>
    /// CursorPos can be read and written, while ForceCursorPos is write-only.
    /// </summary>
    public interface IPwnedCursor
    {
        bool Enabled { get; set; }
        bool Visible { get; set; }
        void Spin();
        void Revolve();
        void RevolveB();
        void RevolveStop();
        void Rotate();
        void PostInit();
        void Activate();
        void Deactivate();
        Vector2 CursorPos { get; set; }
        Vector2 ForceCursorPos { set; }
        void DrawModel(GameTime gameTime);
        void DrawNormalDepthMap(GameTime gameTime);
        void FirstPass(GameTime gameTime);
    }

    public interface IPwnedDebug
    {
        /// <summary>
        /// Two indexers, by int and by string; Messages is a SortedList, which keeps its entries
        /// ordered by key.
        /// </summary>
        string this[int index] { get; set; }
        string this[string index] { get; set; }
        SortedList<string, string> Messages { get; }
        string FormatMessage(string key);
        bool Enabled { get; set; }
        bool Visible { get; set; }
    }

    /// <summary>
    /// Activate takes a NetworkSessionType rather than a player index.
    /// </summary>
    public interface IPwnedDifficultyMenu
    {
        void Activate(NetworkSessionType networkSessionType);
        void Deactivate();
        void PostInit();
    }

    public interface IPwnedEditMenu
    {
        void Activate();
        void Deactivate();
        void PostInit();
        bool Visible { get; set; }
    }

    public interface IPwnedError
    {
        bool Enabled { get; set; }
        bool Visible { get; set; }
        /// <summary>
        /// Two overloads, the second adding an event handler alongside the exception.
        /// </summary>
        void Activate(PlayerIndex playerIndex, Exception exception);
        void Activate(PlayerIndex playerIndex, Exception exception, EventHandler<EventArgs> e);
        void PostInit();
    }

    public interface IPwnedGameOver
    {
        /// <summary>
        /// Activate takes the winning color and a time in seconds; the parameterless overload takes
        /// neither.
        /// </summary>
        void Activate(PlayerColor winner, double seconds);
        void Deactivate();
        void Activate();
        bool Visible { get; set; }
        bool Enabled { get; set; }
        void PostInit();
        void BuildMenu();
    }

    public interface IPwnedHelp
    {
        void PostInit();
        void Activate(PlayerIndex player);
        bool Visible { get; set; }
    }

    public interface IPwnedHistory
    {
        void PostInit();
        void Activate(PlayerIndex player);
        bool Enabled { get; set; }
        bool Visible { get; set; }
    }

    public interface IPwnedInput
    {
        /// <summary>
        /// The previous states are read-only; the current ones are passed in through SetState,
        /// SetKeyboardState and SetMouseState.
        /// </summary>
        MouseState PreviousMouseState { get; }
        KeyboardState PreviousKeyboardState { get; }
        GamePadState[] PreviousGamePadState { get; }

        void SetState(PlayerIndex player, GamePadState currentState);
        void SetKeyboardState(KeyboardState currentState);
        void SetMouseState(MouseState currentState);
        void PostInit();
        bool ButtonPressed(PlayerIndex player);
        bool IsIdle(PlayerIndex player);
        bool Enabled { get; set; }
        /// <summary>
        /// Shake has two overloads, the second adding an int duration; DoubleShake has only the
        /// shorter form, and each takes playerIndex as an int.
        /// </summary>
        void Shake(int playerIndex, float leftAmount, float rightAmount);
        void DoubleShake(int playerIndex, float leftAmount, float rightAmount);
        void Shake(int playerIndex, float leftAmount, float rightAmount, int duration);
    }

    public interface IPwnedLensFlare
    {
        /// <summary>
        /// View, Projection and LightDirection are write-only; the skybox writes LightDirection
        /// whenever its texture changes.
        /// </summary>
        Matrix View { set; }
        Matrix Projection { set; }
        Vector3 LightDirection { set; }
        bool Visible { get; set; }
        bool Enabled { get; set; }
        float GlowSize { get; set; }
    }

    public interface IPwnedLight
    {
        void SetSpotlight(Settings.SpotlightEnum value);
        void AnimateTargetTo(Vector3 target);
        void SetPosition(int id, Vector3 t);
        /// <summary>
        /// The light data is exposed as get-only arrays: callers cannot swap an array but can still
        /// change its elements.
        /// </summary>
        float[] ConeDecay { get; }
        float[] ConeAngle { get; }
        float[] Strength { get; }
        Vector3[] Direction { get; }
        Vector3[] Position { get; }
        Vector3[] Color { get; }
        void SetCameraPosition(Vector3 p);
        void SetTarget(int id, Vector3 t);
        bool Enabled { get; set; }
        Matrix ViewProjection { get; }
        Matrix View { get; }
        Matrix Projection { get; }
        void PostInit();
        Vector3 Glightpos { get; }
    }

    public interface IPwnedLobby
    {
        void Activate(PlayerIndex playerIndex);
        /// <summary>
        /// Three overloads: a player index, a player index with a mode string, or a change string
        /// alone.
        /// </summary>
        void Activate(PlayerIndex playerIndex, String mode);
        void Activate(String change);
        void Deactivate();
        void PostInit();
        bool Visible { get; set; }
    }

    public interface IPwnedMainMenu
    {
        void Activate();
        void Deactivate();
        bool Visible { get; set; }
        void PostInit();
        void BuildMenu();
        void Activate(PlayerIndex playerIndex);
        void DoLeaveSession();
        void Fade(GameTime gameTime);
        void SelectFirstItem();
    }

    public interface IPwnedMessageBox
    {
        /// <summary>
        /// The overloads add, in turn, a single handler, a timeout with a handler, two handlers
        /// named a and c, and a buttons flag; Visible has no setter, unlike most contracts here.
        /// </summary>
        void Activate(PlayerIndex player, String message);
        void Activate(PlayerIndex player, String message, EventHandler<EventArgs> e);
        void Activate(PlayerIndex player, String message, int timeout, EventHandler<EventArgs> e);
        void Activate(PlayerIndex player, String message, EventHandler<EventArgs> a, EventHandler<EventArgs> c);
        void Activate(PlayerIndex player, String message, EventHandler<EventArgs> a, EventHandler<EventArgs> c, bool buttons);
        void Deactivate();
        void PostInit();
        bool Visible { get; }
    }

    public interface IPwnedNetwork
    {
        void Activate(NetworkSession networkSession);
        NetworkSession Network { get; }
        void Deactivate();
        void LeaveSession();
        /// <summary>
        /// Resign, OfferDraw and CancelDraw each take a PlayerColor named loser.
        /// </summary>
        void Resign(PlayerColor loser);
        void CompletePromotion(PieceType p);
        void UpdateMouseTarget(int mouseOverSquareId);
        void SourceClick(int sourceSquareId);
        void DestClick(int mouseOverSquareId);
        void ResetBoard();
        void RestartGame();
        void OfferDraw(PlayerColor loser);
        void CancelDraw(PlayerColor loser);
        /// <summary>
        /// GameType is the Public or Private enum declared with the other enums.
        /// </summary>
        GameType GameType { get; set; }
        void Kick();
        void UpdateCamera(int cameraIndex, Vector3 position);
        void PostInit();
        /// <summary>
        /// Creating a session takes a session type, difficulty and player index; finding one takes
        /// the type and player index, and StartJoinSession takes an AvailableNetworkSession.
        /// </summary>
        void CreateSession(NetworkSessionType sessionType, DifficultyLevel difficulty, PlayerIndex playerIndex);
        void RequestStats();
        void FindSession(NetworkSessionType sessionType, PlayerIndex playerIndex);
        void StartJoinSession(AvailableNetworkSession availableSession);
        void SetHighlightRules();
        void SitDown();
        void SendSync();
        void SmallSync();
        void ForceDraw();
        void CreateUnbeatable();
    }

    public interface IPwnedNetworkBusy
    {
        /// <summary>
        /// Takes a pending asynchronous operation and a handler that receives
        /// OperationCompletedEventArgs.
        /// </summary>
        void Activate(IAsyncResult asyncResult, EventHandler<OperationCompletedEventArgs> e);
        void Deactivate();
        bool Visible { get; set; }
    }

    public interface IPwnedNetworkMenu
    {
        void Activate();
        void Deactivate();
        void PostInit();
        bool Visible { get; set; }
    }

    public interface IPwnedNotifyOnJoin
    {
        bool Enabled { get; set; }
        void PostInit();
        void SetIdleTime(float idleTime);
    }

    public interface IPwnedOptionsMenu
    {
        void Activate(PlayerIndex player);
        void Deactivate();
        void PostInit();
        bool Visible { get; set; }
        void SetSettings(bool nocursor);
        void BuildMenu();
        void Signout(PlayerIndex player);
        void Signin(PlayerIndex player);
    }

    public interface IPwnedPiece
    {
        void UpdateCaptured();
        GamePiece PieceAt(int id);
        void Yrot(float r);
        void PlacePieceAt(int capturedSquare, PieceType capturedPieceType, PlayerColor capturedPlayerColor);
        /// <summary>
        /// Capture, EnPassentCapture and Move each take the acting player, integer arguments and an
        /// afterMove handler; the en passant form has a third integer.
        /// </summary>
        void Capture(PlayerIndex player, int a, int b, Vector3 explosionLocation, EventHandler<EventArgs> afterMove);
        void EnPassentCapture(PlayerIndex player, int a, int b, int c, Vector3 explosionLocation, EventHandler<EventArgs> afterMove);
        void Move(PlayerIndex player, int a, int b, EventHandler<EventArgs> afterMove);
        void PromotePiece(int pieceIndex, PieceType p);
        bool Enabled { get; set; }
        void SetupPieces();
        void PostInit();
        void DrawModel(GameTime gameTime);
        void DrawDepthMap(Effect effect);
        void Draw2DModel(GameTime gameTime);
        void ResetPieces();
        bool AnythingMoving { get; }
    }
}
