// Stand-in for XNA 3.1's game loop (Game, components, services, GameTime, GraphicsDeviceManager).
// Instead of a window it runs fixed 1/60 s steps: Run paces them to real time and ends on Exit()
// or when standard input has ended and every line from it has been played; Tick runs one step
// at once. Each step plays the next queued input line, updates, draws, and prints the frame's
// strings (see StandIn). Components added after Initialize, from any thread, are initialized at
// once; the loops iterate a snapshot, so adding never breaks a frame.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex { One, Two, Three, Four }

    public interface IGameComponent { void Initialize(); }

    public interface IUpdateable
    {
        bool Enabled { get; }
        int UpdateOrder { get; }
        void Update(GameTime gameTime);
    }

    public interface IDrawable
    {
        bool Visible { get; }
        int DrawOrder { get; }
        void Draw(GameTime gameTime);
    }

    public class GameTime
    {
        internal GameTime(TimeSpan total, TimeSpan elapsed) { TotalGameTime = total; ElapsedGameTime = elapsed; }
        public TimeSpan TotalGameTime { get; private set; }
        public TimeSpan ElapsedGameTime { get; private set; }
        /// <summary>
        /// Always false in this stub; in XNA it turns true when fixed-step updates fall behind real
        /// time. This Game hands every step the same ElapsedGameTime and never skips a Draw.
        /// </summary>
        public bool IsRunningSlowly { get { return false; } }
    }

    public class GameServiceContainer : IServiceProvider
    {
        readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void AddService(Type type, object provider)
        {
            lock (services) services.Add(type, provider);
        }

        public object GetService(Type serviceType)
        {
            object o;
            lock (services) return services.TryGetValue(serviceType, out o) ? o : null;
        }
    }

    public sealed class GameComponentCollection : Collection<IGameComponent>
    {
        readonly Game game;
        internal GameComponentCollection(Game game) { this.game = game; }

        protected override void InsertItem(int index, IGameComponent item)
        {
            lock (game.sync) base.InsertItem(index, item);
            game.ComponentAdded(item);
        }

        protected override void RemoveItem(int index)
        {
            lock (game.sync)
            {
                game.live.Remove(this[index]);
                game.pending.Remove(this[index]);
                base.RemoveItem(index);
            }
        }
    }

    public class GameComponent : IGameComponent, IUpdateable, IDisposable
    {
        public GameComponent(Game game) { Game = game; Enabled = true; }
        public Game Game { get; private set; }
        public bool Enabled { get; set; }
        public int UpdateOrder { get; set; }
        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }
    }

    public class DrawableGameComponent : GameComponent, IDrawable
    {
        public DrawableGameComponent(Game game) : base(game) { Visible = true; }
        public bool Visible { get; set; }
        public int DrawOrder { get; set; }
        public GraphicsDevice GraphicsDevice { get { return Game.GraphicsDevice; } }

        public override void Initialize()
        {
            base.Initialize();
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected internal virtual void UnloadContent() { }
        public virtual void Draw(GameTime gameTime) { }
    }

    public class Game : IDisposable
    {
        internal static readonly TimeSpan Step = TimeSpan.FromTicks(166667);
        internal readonly object sync = new object();
        internal readonly List<IGameComponent> pending = new List<IGameComponent>();
        internal readonly List<IGameComponent> live = new List<IGameComponent>();
        internal GraphicsDeviceManager graphics;
        bool started, initialized, exiting, disposed;
        long steps;

        public Game()
        {
            Services = new GameServiceContainer();
            Components = new GameComponentCollection(this);
            Content = new ContentManager();
        }

        public GameServiceContainer Services { get; private set; }
        public GameComponentCollection Components { get; private set; }
        public ContentManager Content { get; set; }
        /// <summary>
        /// Always true here, while in XNA it is false whenever the game window loses focus.
        /// </summary>
        public bool IsActive { get { return true; } }
        public GraphicsDevice GraphicsDevice { get { return graphics == null ? null : graphics.GraphicsDevice; } }

        internal void ComponentAdded(IGameComponent c)
        {
            lock (sync)
            {
                if (!initialized) { pending.Add(c); return; }
            }
            c.Initialize();
            lock (sync) live.Add(c);
        }

        protected virtual void Initialize()
        {
            while (true)
            {
                IGameComponent c;
                lock (sync)
                {
                    if (pending.Count == 0) { initialized = true; break; }
                    c = pending[0];
                    pending.RemoveAt(0);
                }
                c.Initialize();
                lock (sync) live.Add(c);
            }
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }

        IGameComponent[] Snapshot()
        {
            lock (sync) return live.ToArray();
        }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (IUpdateable u in Snapshot().OfType<IUpdateable>().OrderBy(u => u.UpdateOrder))
                if (u.Enabled) u.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime)
        {
            foreach (IDrawable d in Snapshot().OfType<IDrawable>().OrderBy(d => d.DrawOrder))
                if (d.Visible) d.Draw(gameTime);
        }

        void StartUp()
        {
            if (started) return;
            started = true;
            if (graphics != null) graphics.CreateDevice();
            Initialize();
        }

        public void Exit() { exiting = true; }

        public void Tick()
        {
            StartUp();
            long n = ++steps;
            int frame = StandIn.BeginFrame();
            List<string> saved = StandIn.drawing;
            StandIn.drawing = new List<string>();
            try
            {
                GameTime time = new GameTime(TimeSpan.FromTicks(Step.Ticks * n), Step);
                InputLines.PlayFrame();
                Update(time);
                Draw(time);
                StandIn.EndFrame(frame, StandIn.drawing);
            }
            finally
            {
                StandIn.drawing = saved;
            }
        }

        public void Run()
        {
            InputLines.StartStandardInput();
            StartUp();
            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan next = TimeSpan.Zero;
            while (!exiting)
            {
                Tick();
                if (InputLines.Finished) break;
                next += Step;
                TimeSpan wait = next - clock.Elapsed;
                if (wait > TimeSpan.Zero) Thread.Sleep(wait);
                else if (wait < TimeSpan.FromSeconds(-0.5)) next = clock.Elapsed;
            }
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            IGameComponent[] all = Snapshot();
            if (started)
            {
                UnloadContent();
                foreach (DrawableGameComponent d in all.OfType<DrawableGameComponent>()) d.UnloadContent();
            }
            foreach (IDisposable d in all.OfType<IDisposable>()) d.Dispose();
        }
    }

    public class GraphicsDeviceManager
    {
        public GraphicsDeviceManager(Game game)
        {
            // XNA's GraphicsDeviceManager also registers itself in Game.Services as
            // IGraphicsDeviceManager and IGraphicsDeviceService. This stub only hooks itself to
            // the game, so asking Services for either interface gives null. Only the
            // GraphicsDevice property reaches the device.
            game.graphics = this;
            // This stub defaults to 1280x720; XNA's GraphicsDeviceManager defaults to 800x600
            // (DefaultBackBufferWidth and DefaultBackBufferHeight).
            PreferredBackBufferWidth = 1280;
            PreferredBackBufferHeight = 720;
        }

        public bool PreferMultiSampling { get; set; }
        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;
        public GraphicsDevice GraphicsDevice { get; private set; }

        internal void CreateDevice()
        {
            // Only the two back-buffer sizes reach the presentation parameters here.
            // PreferMultiSampling is stored but never read, whereas XNA uses it to pick the
            // multisample settings before PreparingDeviceSettings is raised.
            GraphicsDeviceInformation info = new GraphicsDeviceInformation();
            info.PresentationParameters = new PresentationParameters();
            info.PresentationParameters.BackBufferWidth = PreferredBackBufferWidth;
            info.PresentationParameters.BackBufferHeight = PreferredBackBufferHeight;
            if (PreparingDeviceSettings != null)
                PreparingDeviceSettings(this, new PreparingDeviceSettingsEventArgs(info));
            GraphicsDevice = new GraphicsDevice(info.PresentationParameters);
        }
    }

    public class GraphicsDeviceInformation
    {
        public PresentationParameters PresentationParameters { get; set; }
    }

    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        internal PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation info) { GraphicsDeviceInformation = info; }
        public GraphicsDeviceInformation GraphicsDeviceInformation { get; private set; }
    }
}
