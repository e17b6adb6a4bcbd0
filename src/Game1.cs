/*
 * Runs the game loop. On the first Update it builds the shared GamePacket; after that it steps the
 * current scene at a fixed interval, replaces the scene when it finishes, and applies fullscreen
 * setting changes. Quitting goes through Ctrl+Q, the window close button or a running-process
 * check, with bCanQuit keeping the close handler from asking a second time. The packet carries
 * content, graphics, audio and the active scene to every component by ref.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System.Windows.Forms;
using System.Diagnostics;
using Keys = Microsoft.Xna.Framework.Input.Keys;

using Syletix.Classes;

namespace Syletix
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        GamePacket packet;
        /// <summary>
        /// When true, the window close handler may ask for confirmation; it is cleared when Ctrl+Q
        /// or the process check starts an exit.
        /// </summary>
        bool bCanQuit = false;

        /// <summary>
        /// Time in milliseconds before which no scene logic step runs.
        /// </summary>
        double dDelay;

        public Game1()
        {
            Content.RootDirectory = "Content";
            graphics = new GraphicsDeviceManager(this);
            graphics.IsFullScreen = false;
            graphics.PreferredBackBufferWidth = (int)GameInfo.SCREEN_WIDTH;
            graphics.PreferredBackBufferHeight = (int)GameInfo.SCREEN_HEIGHT;
            graphics.PreferMultiSampling = false;
            IsMouseVisible = false;

            // Takes the Windows Forms form behind the game window so closing it can be intercepted
            // by ConfirmExit.
            Form f = (Form)Control.FromHandle(Window.Handle);
            f.FormClosing += new FormClosingEventHandler(ConfirmExit);
        }

        protected override void Update(GameTime gameTime)
        {
            // The packet is built on the first Update; Draw dereferences it, so Draw relies on
            // Update having run first.
            if (packet == null)
            {
                InitializeGamePacket();
            }
            UpdatePresentationMode();
            
            // Scene logic runs at most once per MS_PER_FRAME. The next deadline counts from the
            // current time, so a late step pushes the schedule back rather than catching up.
            if (dDelay < gameTime.TotalGameTime.TotalMilliseconds)
            {
                UpdateGamePacket(ref gameTime);
                CheckForExpiredScene();

                dDelay = gameTime.TotalGameTime.TotalMilliseconds + GameInfo.MS_PER_FRAME;
            }

            // Allows the game to exit
            if (Keyboard.GetState().IsKeyDown(Keys.Q))
            {
                // Ctrl+Q leaves fullscreen first so the dialog is visible, and restores fullscreen
                // if the player declines.
                if (Keyboard.GetState().IsKeyDown(Keys.LeftControl) || Keyboard.GetState().IsKeyDown(Keys.RightControl))
                {
                    bCanQuit = false;
                    if (packet.GameData.data.bFullscreen)
                    {
                        packet.GameData.data.bFullscreen = false;
                        UpdatePresentationMode();
                        DialogResult dr = MessageBox.Show(packet.LocalizedText.Strings[(int)GameString.MISC_ARE_YOU_SURE], packet.LocalizedText.Strings[(int)GameString.MISC_GAME_TITLE], MessageBoxButtons.YesNo);
                        if (dr == DialogResult.Yes)
                        {
                            Exit();
                        }
                        else
                        {
                            packet.GameData.data.bFullscreen = true;
                            UpdatePresentationMode();
                        }
                    }
                    else
                    {
                        DialogResult dr = MessageBox.Show(packet.LocalizedText.Strings[(int)GameString.MISC_ARE_YOU_SURE], packet.LocalizedText.Strings[(int)GameString.MISC_GAME_TITLE], MessageBoxButtons.YesNo);
                        if (dr == DialogResult.Yes)
                        {
                            Exit();
                        }
                    }
                }
                else
                {
                    bCanQuit = true;
                }
            }
            else
            {
                bCanQuit = true;
            }
            // Exits whenever a process with the checked name is running, checked on every Update.
            if (!CheckForDRM())
            {
                bCanQuit = false;
                Exit();
            }
            base.Update(gameTime);
        }
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.SlateGray);
            packet.Scene.Draw(ref packet);
            base.Draw(gameTime);
        }

        private void InitializeGamePacket()
        {
            packet = new GamePacket();
            
            packet.LocalizedText = new LocalizedText();

            packet.Content = Content;
            packet.SpriteBatch = new SpriteBatch(graphics.GraphicsDevice);
            packet.Graphics = graphics.GraphicsDevice;

            packet.Rnd = new Random();

            packet.TitleSafeArea = graphics.GraphicsDevice.Viewport.TitleSafeArea;

            packet.Audio = new GameAudioEngine(ref packet);

            packet.Scene = new GameScene(ref packet);
            packet.Scene.Initialize(ref packet, SceneType.LOGO, "logo_dalrivel");

            packet.Encryption = new GameEncryption();

            // Flags the packet to skip shaders when the device supports less than pixel shader
            // 2.0.
            GraphicsDeviceCapabilities GDC = packet.Graphics.GraphicsDeviceCapabilities;
            if (GDC.MaxPixelShaderProfile < ShaderProfile.PS_2_0)
            {
                packet.bKillShaders = true;
            }

            Window.Title = packet.LocalizedText.Strings[(int)GameString.MISC_GAME_TITLE];
        }
        private void UpdateGamePacket(ref GameTime gameTime)
        {
            packet.Audio.Update(ref packet);

            packet.GameTime = gameTime;
            packet.GamePad = GamePad.GetState(packet.PlayerIndex);
            packet.Scene.Update(ref packet);
        }
        /// <summary>
        /// Copies the saved fullscreen setting into the packet once game data exists, and toggles
        /// the display only when it differs from the last applied state.
        /// </summary>
        private void UpdatePresentationMode()
        {
            if (packet.GameData != null)
            {
                packet.Fullscreen = packet.GameData.data.bFullscreen;
            }

            if (packet.PrevFullscreen != packet.Fullscreen)
            {
                packet.PrevFullscreen = packet.Fullscreen;
                graphics.ToggleFullScreen();
            }
        }
        /// <summary>
        /// The new scene is initialized from the old scene's nextType and sNextFile before it
        /// replaces packet.Scene, then a collection reclaims the old scene.
        /// </summary>
        private void CheckForExpiredScene()
        {
            if (packet.Scene.bFinished)
            {
                if (packet.Scene.nextType == SceneType.QUIT)
                {
                    Exit();
                }
                else
                {
                    GameScene scene = new GameScene(ref packet);
                    scene.Initialize(ref packet, packet.Scene.nextType, packet.Scene.sNextFile);
                    packet.Scene = scene;

                    scene = null;
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// Asks for confirmation only when bCanQuit is set, the game is windowed and the scene is
        /// unfinished; otherwise the window closes without asking. Answering No cancels the close.
        /// </summary>
        public void ConfirmExit(object sender, FormClosingEventArgs e)
        {
            if (bCanQuit)
            {
                if (!packet.GameData.data.bFullscreen)
                {
                    if (!packet.Scene.bFinished)
                    {
                        DialogResult dr = MessageBox.Show(packet.LocalizedText.Strings[(int)GameString.MISC_ARE_YOU_SURE], packet.LocalizedText.Strings[(int)GameString.MISC_GAME_TITLE], MessageBoxButtons.YesNo);
                        if (dr != DialogResult.Yes)
                        {
                            e.Cancel = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Scans every running process and returns false if any has the checked name.
        /// </summary>
        public bool CheckForDRM()
        {
            bool bCanRun = true;

            Process [] pNames = Process.GetProcesses();
            if (pNames.Length > 0)
            {
                for (int i = 0; i < pNames.Length; i++)
                {
                    // a process may end while the list is read: under Mono its name is then unreadable
                    try { if (pNames[i].ProcessName == "PuzzleBox") { bCanRun = false; } }
                    catch (InvalidOperationException) { }
                }
            }

            return bCanRun;
        }
    }
}
