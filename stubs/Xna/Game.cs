// Stand-in for Microsoft XNA Framework 3.1: the game loop in a Windows Forms window of 800x600.
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex { One }

    public class GameTime
    {
        internal GameTime(TimeSpan totalGameTime)
        {
            TotalGameTime = totalGameTime;
        }

        public TimeSpan TotalGameTime { get; private set; }
    }

    public class GameWindow
    {
        private readonly Form form;

        internal GameWindow(Form form) { this.form = form; }

        public IntPtr Handle { get { return form.Handle; } }
        public string Title { get { return form.Text; } set { form.Text = value; } }
    }

    public class Game
    {
        // XNA's fixed time step: 1/60 s.
        private static readonly TimeSpan tsStep = TimeSpan.FromTicks(166667);
        private const int MAX_STEPS_PER_TICK = 5;

        internal readonly Form form;
        internal GraphicsDeviceManager graphicsDeviceManager;
        private TimeSpan tsTotal = TimeSpan.Zero;
        private TimeSpan tsDropped = TimeSpan.Zero;
        private bool bInStep;

        public Game()
        {
            form = new Form();
            form.ClientSize = new System.Drawing.Size(800, 600);
            form.FormBorderStyle = FormBorderStyle.FixedSingle;
            form.MaximizeBox = false;
            form.StartPosition = FormStartPosition.CenterScreen;
            KeyFilter keyFilter = new KeyFilter();
            Application.AddMessageFilter(keyFilter);
            form.Disposed += delegate { Application.RemoveMessageFilter(keyFilter); };
            form.Deactivate += delegate { Keyboard.ReleaseAll(); };

            Window = new GameWindow(form);
            Content = new ContentManager();
        }

        public GameWindow Window { get; private set; }
        public ContentManager Content { get; private set; }
        /// <summary>
        /// Only stored: the cursor stays shown, where XNA hides it while this is false.
        /// </summary>
        public bool IsMouseVisible { get; set; }
        public GraphicsDevice GraphicsDevice { get { return graphicsDeviceManager.GraphicsDevice; } }

        protected virtual void Update(GameTime gameTime) { }
        protected virtual void Draw(GameTime gameTime) { }

        // Shows the window and steps the game with the real time until the window closes.
        public void Run()
        {
            Stopwatch clock = Stopwatch.StartNew();
            Timer timer = new Timer();
            timer.Interval = 5;
            timer.Tick += delegate
            {
                // Every step here runs both Update and Draw, and any lag left after five steps is
                // dropped, where XNA, when behind, runs several Updates before one Draw.
                for (int i = 0; i < MAX_STEPS_PER_TICK && clock.Elapsed - tsDropped >= tsTotal + tsStep && !form.IsDisposed; i++)
                {
                    Step();
                }
                if (clock.Elapsed - tsDropped > tsTotal + tsStep)
                {
                    tsDropped = clock.Elapsed - tsTotal;
                }
            };
            timer.Start();
            Application.Run(form);
            timer.Stop();
        }

        public void Exit()
        {
            form.Close();
        }

        // One fixed step: Update, then Draw, shown in the window.
        internal void Step()
        {
            if (bInStep) return;
            bInStep = true;
            try
            {
                tsTotal += tsStep;
                GameTime gameTime = new GameTime(tsTotal);
                Update(gameTime);
                if (!form.IsDisposed)
                {
                    Draw(gameTime);
                    GraphicsDevice.Present();
                }
            }
            finally
            {
                bInStep = false;
            }
        }

        // XNA polls the keyboard: the keys go down and up in every window of the program, a message box's too.
        private class KeyFilter : IMessageFilter
        {
            private const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101;

            public bool PreFilterMessage(ref Message m)
            {
                if (m.Msg == WM_KEYDOWN || m.Msg == WM_KEYUP) Keyboard.SetKey((System.Windows.Forms.Keys)(int)m.WParam, m.Msg == WM_KEYDOWN);
                return false;
            }
        }
    }

    public class GraphicsDeviceManager
    {
        private readonly Game game;
        private GraphicsDevice graphicsDevice;
        private System.Drawing.Rectangle rWindowed;

        public GraphicsDeviceManager(Game game)
        {
            this.game = game;
            game.graphicsDeviceManager = this;
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
        }

        public bool IsFullScreen { get; set; }
        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public bool PreferMultiSampling { get; set; }

        public GraphicsDevice GraphicsDevice
        {
            get
            {
                // The device is made on first use at the preferred size of that moment, and later
                // changes to that size are never applied, where XNA applies them through
                // ApplyChanges.
                if (graphicsDevice == null)
                    graphicsDevice = new GraphicsDevice(game.form, PreferredBackBufferWidth, PreferredBackBufferHeight);
                return graphicsDevice;
            }
        }

        public void ToggleFullScreen()
        {
            // Full screen here is a borderless window covering the screen with the back buffer
            // stretched into it, where XNA switches the display mode.
            IsFullScreen = !IsFullScreen;
            Form form = game.form;
            if (IsFullScreen)
            {
                rWindowed = form.Bounds;
                form.FormBorderStyle = FormBorderStyle.None;
                form.Bounds = Screen.FromControl(form).Bounds;
            }
            else
            {
                form.FormBorderStyle = FormBorderStyle.FixedSingle;
                form.Bounds = rWindowed;
            }
        }
    }
}
