/*
 * Runs one screen of the game at a time: the type field picks which of five method groups (logo,
 * menu, level, stats, cutscene) Initialize, Update and Draw forward to, and each group keeps its
 * data in the matching field. A black overlay thins out when a screen starts and thickens once
 * that screen sets state to FADING_OUT. When the overlay reaches full black, bFinished is raised,
 * and sNextFile with nextType describe the screen to build next. The menu has its own fade and
 * sub-menu switching, and it starts worker threads for web requests. Those threads change menu
 * fields under lock(this), the same lock Draw takes around the menu, and only raise flags for
 * saved data, which UpdateMenu then applies on the game thread. The stats screen scores a finished
 * level from packet.Stats and stores records, and the cutscene plays a video with timed captions.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;
using System.Net;
using System.Threading;
using Xna = Microsoft.Xna.Framework;

using Syletix.Classes;

namespace Syletix
{   public partial class GameScene
    {   private const double LOGO_TIMER = 5000;
        /// <summary>
        /// Step by which UpdateSpiderVolume moves the spider volume on each level update. Going
        /// from silent to full volume takes 100 updates.
        /// </summary>
        private const float SPIDER_VOLUME_INCR = 0.01f;
        /// <summary>
        /// The spider sound is raised only while the nearest spider is closer than this. The target
        /// volume is (200 - distance) / 300, so a spider at 50 aims for 0.5, and even distance 0
        /// only aims for about 0.67.
        /// </summary>
        private const float SPIDER_LEAST_DISTANCE = 200f;
        /// <summary>
        /// Shadow offset for stats text. Each string is drawn in black, shifted by (2, 2), and then
        /// in its own colour at the true spot.
        /// </summary>
        private const float TEXT_OFFSET = 2f;

        /// <summary>
        /// X of the stats titles, labels and end-of-screen choices.
        /// </summary>
        private const float STATS_TEXT_LEFT_X = 20f;
        /// <summary>
        /// X of the stats value column. It sits 200 pixels right of the labels, so each value line
        /// lines up with its label line.
        /// </summary>
        private const float STATS_TEXT_RIGHT_X = 220f;

        /// <summary>
        /// Used in two places. The menu title sits this far below the top of the title-safe area,
        /// and each stats text block starts this far above the bottom of its title, so the two
        /// overlap slightly.
        /// </summary>
        private const float FROM_TITLE_OFFSET = 10f;

        /// <summary>
        /// Chooses the branch that Initialize, Update and Draw take. Only Initialize writes it.
        /// </summary>
        public SceneType type;
        /// <summary>
        /// Per-screen state. Initialize fills in only the field that matches type, so the other
        /// fields keep whatever an earlier screen left in them.
        /// </summary>
        public Level level;
        public Logo logo;
        public Stats stats;
        public Menu menu;
        public Cutscene cutscene;

        /// <summary>
        /// Raised by HandleFading once a fade-out reaches full black. Nothing in this class lowers
        /// it again, and UpdateStats saves records on every update after it is raised.
        /// </summary>
        public bool bFinished = false;
        /// <summary>
        /// Argument for the next screen's Initialize. For levels and stats it is a number as text,
        /// parsed with Convert.ToUInt16; for logos and cutscenes it is a texture or video name.
        /// </summary>
        public string sNextFile = string.Empty;
        /// <summary>
        /// Screen to build once bFinished is raised. QUIT has no Initialize branch.
        /// </summary>
        public SceneType nextType;

        /// <summary>
        /// Drives the black overlay. FADING_IN and IDLE thin it out, and FADING_OUT thickens it
        /// until the screen finishes.
        /// </summary>
        private SceneState state;
        private Color clr = Color.White;
        private Texture2D t2dBlack;
        /// <summary>
        /// Overlay opacity from 0 to 1. It starts at 1, so a newly built screen comes up out of
        /// black.
        /// </summary>
        private float fAlpha = 1.0f;
        private Rectangle r;

        /// <summary>
        /// Sets up only the overlay texture and its rectangle. Everything that belongs to a
        /// particular screen waits for Initialize.
        /// </summary>
        public GameScene(ref GamePacket packet)
        {   this.t2dBlack = packet.Content.Load<Texture2D>("Textures//black");

            r = new Rectangle(0, 0, (int)GameInfo.SCREEN_WIDTH, (int)GameInfo.SCREEN_HEIGHT);
        }

        /// <summary>
        /// For LEVEL and STATS the file text must be a whole number in UInt16 range; otherwise
        /// Convert.ToUInt16 throws FormatException or OverflowException before anything loads. A
        /// type with no case, such as QUIT, only records the type.
        /// </summary>
        public void Initialize(ref GamePacket packet, SceneType type, string sFile)
        {   this.type = type;
            // Silences any spider sound left over from a level before the next screen starts,
            // whatever that screen's type.
            packet.Audio.StopSpider(ref packet);

            switch (type)
            {   case SceneType.LOGO:
                InitializeLogo(ref packet, sFile);
                break;

                case SceneType.LEVEL:
                // The level number comes in as text, so "0" reaches the first level after the
                // intro cutscene.
                InitializeLevel(ref packet, Convert.ToUInt16(sFile));
                break;

                case SceneType.STATS:
                InitializeStats(ref packet, Convert.ToUInt16(sFile));
                break;

                case SceneType.MENU:
                InitializeMenu(ref packet);
                break;

                case SceneType.CUTSCENE:
                InitializeCutscene(ref packet, sFile);
                break;
            }
        }

        /// <summary>
        /// HandleFading runs before the screen logic. A fade-out requested during this update
        /// therefore takes its first step on the next update.
        /// </summary>
        public void Update(ref GamePacket packet)
        {   HandleFading();

            switch (type)
            {   case SceneType.LOGO:
                UpdateLogo(ref packet);
                break;

                case SceneType.MENU:
                UpdateMenu(ref packet);
                break;

                case SceneType.LEVEL:
                UpdateLevel(ref packet);
                break;

                case SceneType.STATS:
                UpdateStats(ref packet);
                break;

                case SceneType.CUTSCENE:
                UpdateCutscene(ref packet);
                break;
            }
        }

        /// <summary>
        /// The screen draws first and the overlay last, so a fade covers everything the screen
        /// drew.
        /// </summary>
        public void Draw(ref GamePacket packet)
        {   switch (type)
            {   case SceneType.LOGO:
                DrawLogo(ref packet);
                break;

                case SceneType.MENU:
                // The web threads take the same lock while they replace sOptions and
                // v2OptionPosition together. Holding it here keeps a frame from pairing a new
                // option array with an old position array and indexing past its end.
                lock (this)
                {   DrawMenu(ref packet);
                }
                break;

                case SceneType.LEVEL:
                DrawLevel(ref packet);
                break;

                case SceneType.STATS:
                DrawStats(ref packet);
                break;

                case SceneType.CUTSCENE:
                DrawCutscene(ref packet);
                break;
            }

            // Overlay pass. It draws every frame, and at alpha 0 it leaves the picture unchanged.
            packet.SpriteBatch.Begin();
            packet.SpriteBatch.Draw(t2dBlack, r, clr);
            packet.SpriteBatch.End();
        }


        /// <summary>
        /// FADING_IN multiplies alpha by 0.95 per update: from 1 it drops below 0.10 after 45
        /// updates (0.95^45 ≈ 0.0994) and switches to IDLE. IDLE keeps multiplying, and another 45
        /// updates take it under 0.01, where it snaps to 0, so a full reveal takes about 90
        /// updates. FADING_OUT instead adds a fixed step.
        /// </summary>
        private void HandleFading()
        {   switch (state)
            {   case SceneState.FADING_IN:
                fAlpha *= 0.95f;
                if (fAlpha < 0.10f)
                {   state = SceneState.IDLE;
                }

                // Alpha becomes a byte for the colour. The cast truncates, so 0.5 gives 127.
                clr.A = (byte)(255f * fAlpha);
                break;

                case SceneState.IDLE:
                fAlpha *= 0.95f;
                if (fAlpha < 0.01f)
                {   fAlpha = 0f;
                }

                clr.A = (byte)(255f * fAlpha);
                break;

                case SceneState.FADING_OUT:
                // The fade-out adds 0.025 per update from wherever alpha stands. From a clear
                // screen it reaches black in about 40 updates.
                fAlpha += 0.025f;
                if (fAlpha > 1)
                {   fAlpha = 1;
                    // Marks the end of the screen. State stays FADING_OUT, so later updates keep
                    // alpha clamped at 1 and this flag set.
                    bFinished = true;
                }

                clr.A = (byte)(255f * fAlpha);
                break;
            }
        }

        /**    
        **    logos
        **/
        private void InitializeLogo(ref GamePacket packet, string sFile)
        {   // load the logo file name
            // The name picks the texture here, and in UpdateLogo it picks which screen follows.
            this.logo.sFile = sFile;

            // load the logo texture
            logo.t2dLogo = packet.Content.Load<Texture2D>("Textures//" + this.logo.sFile);

            // center this logo please
            this.logo.v2LogoOrigin = new Vector2(this.logo.t2dLogo.Width / 2f, this.logo.t2dLogo.Height / 2f);
            // With the origin at the texture centre, drawing at (400, 300) centres the logo on the
            // 800 by 600 layout that other screens here also use.
            this.logo.v2LogoPosition = new Vector2(400f, 300f);

            // set up whether or not this logo is up for advance
            this.logo.bFinished = false;

            // load game data, even though this doesn't need to be involved with
            // the logo screens
            packet.GameData = new GameDataManager();
            // Saved data is loaded on every logo, so it is in place before the menu reads volumes,
            // unlocked levels and account fields. UpdateVolume runs right after so the loaded
            // volumes take effect at once.
            packet.GameData.LoadData(ref packet);
            packet.Audio.UpdateVolume(ref packet);

            // The countdown is started by the first UpdateLogo rather than here, so it runs from
            // the first frame this logo is actually updated.
            this.logo.bFirstUpdate = true;

            // One logo name gets a white background and every other name a slate gray one.
            // DrawLogo clears to this colour.
            logo.clr = ((this.logo.sFile == "logo_sydarex") ? Color.White : Color.SlateGray);
        }

        /// <summary>
        /// Ends the logo on a key or pad press, or when its time runs out, then picks the next
        /// screen from the logo name and starts the scene fade-out.
        /// </summary>
        private void UpdateLogo(ref GamePacket packet)
        {   // set the logo timer as required
            if (this.logo.bFirstUpdate)
            {   this.logo.dLogoTimer = packet.GameTime.TotalGameTime.TotalMilliseconds + LOGO_TIMER;
                this.logo.bFirstUpdate = false;
            }

            // Any of these keys or pad buttons ends the logo early. The check looks at whether a
            // key is down, not whether it was just pressed, so a key still held from before also
            // ends the logo at once.
            if (   Keyboard.GetState().IsKeyDown(Keys.Space)
                || Keyboard.GetState().IsKeyDown(Keys.Enter)
                || Keyboard.GetState().IsKeyDown(Keys.Escape)

                || GamePad.GetState(0).Buttons.A == ButtonState.Pressed
                || GamePad.GetState(0).Buttons.B == ButtonState.Pressed
                || GamePad.GetState(0).Buttons.X == ButtonState.Pressed
                || GamePad.GetState(0).Buttons.Y == ButtonState.Pressed

                || GamePad.GetState(0).Buttons.Start == ButtonState.Pressed
               )
            {    logo.bFinished = true;
            }   

            // Ends the logo once the game clock has passed the deadline set on the first update.
            if (this.logo.dLogoTimer < packet.GameTime.TotalGameTime.TotalMilliseconds)
            {   logo.bFinished = true;
            }            

            // The state check makes the hand-off happen once. After the first pass, state is
            // FADING_OUT, so the next logo is not chosen again and the menu music is not restarted
            // while the fade runs.
            if (this.logo.bFinished && this.state != SceneState.FADING_OUT)
            {   switch (this.logo.sFile)
                {   case "logo_dalrivel":
                    this.sNextFile = "logo_sydarex";
                    this.nextType = SceneType.LOGO;
                    this.state = SceneState.FADING_OUT;
                    break;

                    case "logo_sydarex":
                    this.sNextFile = "logo_mivivia";
                    this.nextType = SceneType.LOGO;
                    this.state = SceneState.FADING_OUT;
                    break;

                    case "logo_mivivia":
                    this.nextType = SceneType.MENU;
                    this.state = SceneState.FADING_OUT;
                    // Menu music starts while the last logo fades out. InitializeMenu asks for the
                    // same track again.
                    packet.Audio.PlayMusic(GameAudioEngine.GameMusic.MENU_MAIN);
                    break;
                }
            }
        }

        /// <summary>
        /// Clears to the logo's background colour and draws the logo at scale 1 around its centre.
        /// </summary>
        private void DrawLogo(ref GamePacket packet)
        {   packet.Graphics.Clear(this.logo.clr);
            packet.SpriteBatch.Begin();
            packet.SpriteBatch.Draw(this.logo.t2dLogo, this.logo.v2LogoPosition, null, Color.White, 0f, this.logo.v2LogoOrigin, 1f, SpriteEffects.None, 1f);
            packet.SpriteBatch.End();
        }

        /**    
        **    menus
        **/
        private void InitializeMenu(ref GamePacket packet)
        {   // load fonts
            this.menu.font = packet.Content.Load<SpriteFont>("Fonts//menu");
            this.menu.copyright = packet.Content.Load<SpriteFont>("Fonts//copyright");

            // load game title graphics
            InitializeGameTitleGraphics(ref packet);

            // load background graphicus s and tiles
            InitializeMenuBackgroundGraphic(ref packet);

            // syletix graphic and lights
            InitializeSyletixGraphic(ref packet);

            // get the menu into the main state
            this.menu.type = MenuType.MAIN;
            // FADING_IN blocks input until MenuStateFadingIn sees the title alpha rise above 0.25.
            this.menu.state = MenuState.FADING_IN;
            this.InitializeMenuOptions(ref packet);

            // set dynamic but non-changing variables
            this.menu.v2Offset = new Vector2(1f, 1f);

            // set up font colorings
            InitializeMenuFontColors(ref packet);
            
            // adjust copyright, as necessary
            this.menu.sCopyright = packet.LocalizedText.Strings[(int)GameString.MISC_COPYRIGHT];
            this.menu.v2CopyrightPosition = new Vector2(400f - this.menu.copyright.MeasureString(this.menu.sCopyright).X / 2f, packet.TitleSafeArea.Bottom - this.menu.copyright.MeasureString(this.menu.sCopyright).Y);

            // no scrolling menu
            this.menu.bScroll = false;

            // load shaders
            menu.effect= packet.Content.Load<Effect>("Shaders//cubist_00");            
            // Phase shared by the background shader and the light pulses. UpdateMenuGlossEffects
            // adds 0.0025 to it on every update.
            menu.fStep = 0f;

            // get the rainbow lights or folds set up
            InitializeMenuLights(ref packet);

            // make sure no notices or error messages are present
            menu.bNote = false;
            menu.sNote = string.Empty;
            menu.v2NotePosition = Vector2.Zero;

            // play opening theme
            packet.Audio.PlayMusic(GameAudioEngine.GameMusic.MENU_MAIN);

            // load controls graphics
            this.InitializeMenuControlGraphics(ref packet);

            // The worker-thread methods take no packet, so they build their messages from these
            // sThread_ copies of the localized strings.
            menu.sThread_YourScore = packet.LocalizedText.Strings[(int)GameString.HIGH_SCORE_YOUR_SCORE];
            menu.sThread_LeaderboardUnavailable = packet.LocalizedText.Strings[(int)GameString.HIGH_SCORE_LEADERBOARD_UNAVAILABLE];

            menu.sThread_BadUsername = packet.LocalizedText.Strings[(int)GameString.REGISTER_WARNING_USERNAME];
            menu.sThread_BadConfirmation = packet.LocalizedText.Strings[(int)GameString.REGISTER_WARNING_CONFIRMATION];
            menu.sThread_BadConnection = packet.LocalizedText.Strings[(int)GameString.REGISTER_WARNING_NO_SERVICE];

            menu.sThread_Level = packet.LocalizedText.Strings[(int)GameString.NEW_GAME_MENU_LEVEL];
        }

        /// <summary>
        /// Loads three left and three right light overlays, with suffixes 0 to 2. All six start at
        /// alpha sin(0 + π/3) ≈ 0.866 (byte 220), since fStep is 0 at this point.
        /// UpdateMenuGlossEffects replaces these values on the first update with values already in
        /// byte units.
        /// </summary>
        private void InitializeMenuLights(ref GamePacket packet)
        {   // load rainbow lights
            menu.t2dLight = new Texture2D[3];
            menu.fLightAlpha = new float[3];
            menu.clrLight = new Color[3];

            menu.t2dLightRight = new Texture2D[3];
            menu.fLightRightAlpha = new float[3];
            menu.clrLightRight = new Color[3];

            for (uint i = 0; i < 3; ++i)
            {   menu.t2dLight[i] = packet.Content.Load<Texture2D>("Textures//title_light_left-" + i);
                menu.fLightAlpha[i] = (float)Math.Sin(menu.fStep + Math.PI / 3);
                menu.clrLight[i] = Color.White;
                menu.clrLight[i].A = (byte)(255f * menu.fLightAlpha[i]);

                menu.t2dLightRight[i] = packet.Content.Load<Texture2D>("Textures//title_light_right-" + i);
                menu.fLightRightAlpha[i] = (float)Math.Sin(menu.fStep + Math.PI / 3);
                menu.clrLightRight[i] = Color.White;
                menu.clrLightRight[i].A = (byte)(255f * menu.fLightRightAlpha[i]);
            }
        }

        /// <summary>
        /// Text colours start fully transparent, so the menu text fades in through MenuFadeIn.
        /// clrGray is actually RGB 190, 20, 20, and it is the colour of unselected rows.
        /// </summary>
        private void InitializeMenuFontColors(ref GamePacket packet)
        {   // set up font colorings
            this.menu.fFontAlpha = 0f;

            this.menu.clrWhite = Color.White;
            this.menu.clrGray = new Color(new Vector3(190f / 255f, 20f / 255f, 20f / 255f));
            this.menu.clrBlack = Color.Black;

            this.menu.clrWhite.A = (byte)(this.menu.fFontAlpha * 255f);
            this.menu.clrGray.A = (byte)(this.menu.fFontAlpha * 255f);
            this.menu.clrBlack.A = (byte)(this.menu.fFontAlpha * 255f);
        }

        /// <summary>
        /// Three main choices at x 160, stacked 32 pixels apart from y 300: at 300, 332 and 364.
        /// </summary>
        private void InitializeMenuOptions(ref GamePacket packet)
        {   // set up the menu options list
            this.menu.sOptions = new string[3];

            this.menu.sOptions[0] = packet.LocalizedText.Strings[(int)GameString.MAIN_MENU_PLAY];
            this.menu.sOptions[1] = packet.LocalizedText.Strings[(int)GameString.MAIN_MENU_OPTIONS];
            this.menu.sOptions[2] = packet.LocalizedText.Strings[(int)GameString.MAIN_MENU_EXIT];

            // where'd these drawing positions come from?
            this.menu.fMenuSpacing = 32f;
            this.menu.v2OptionPosition = new Vector2[3];
            for (uint i = 0; i < 3; ++i)
            {   this.menu.v2OptionPosition[i] = new Vector2(160, (300f + (i * this.menu.fMenuSpacing)));
            }
        }

        /// <summary>
        /// Four control-icon slots along y 488 (576 - 19 - 69). iInputOrder names the texture each
        /// slot shows, and -1 leaves a slot empty. Each slot's x is the previous slot's x plus a
        /// texture width plus 15. Wherever two icons sit side by side, that width is the one of the
        /// icon in the slot before, so shown icons end up 15 pixels apart.
        /// </summary>
        private void InitializeMenuControlGraphics(ref GamePacket packet)
        {   menu.t2dInput = new Texture2D[4];
            menu.v2Input = new Vector2[4];
            menu.iInputOrder = new int[4];

            menu.t2dInput[0] = packet.Content.Load<Texture2D>("Textures//menu_adjust-vert");
            menu.t2dInput[1] = packet.Content.Load<Texture2D>("Textures//menu_adjust-horz");
            menu.t2dInput[2] = packet.Content.Load<Texture2D>("Textures//menu_enter");
            menu.t2dInput[3] = packet.Content.Load<Texture2D>("Textures//menu_esc");

            // where're these darn positions come from?
            menu.v2Input[0] = new Vector2(160f, (576f - 19f - 69f));
            menu.v2Input[1] = new Vector2((menu.v2Input[0].X + menu.t2dInput[0].Width + 15f), (576f - 19f - 69f));
            menu.v2Input[2] = new Vector2((menu.v2Input[1].X + menu.t2dInput[1].Width + 15f), (576f - 19f - 69f));
            menu.v2Input[3] = new Vector2((menu.v2Input[2].X + menu.t2dInput[2].Width + 15f), (576f - 19f - 69f));

            // start off with the proper control scheme, you see
            menu.iInputOrder[0] = 0;
            menu.iInputOrder[1] = 2;
            menu.iInputOrder[2] = -1;
            menu.iInputOrder[3] = -1;
        }

        private void InitializeSyletixGraphic(ref GamePacket packet)
        {   // load vessie graphic
            this.menu.t2dSyletix = packet.Content.Load<Texture2D>("Textures//title_syletix");
            this.menu.v2SyletixPosition = Vector2.Zero;
            // The logo starts at double size, and UpdateMenuGlossEffects eases it toward 1. The
            // lights share this scale, so they shrink with it.
            menu.fSyletixScale = 2f;
        }

        private void InitializeMenuBackgroundGraphic(ref GamePacket packet)
        {   // load background graphicus s and tiles
            this.menu.t2dBackground = packet.Content.Load<Texture2D>("Textures//title_background");
            this.menu.v2BackgroundPosition = Vector2.Zero;

            // Background alpha starts at 0 and MenuFadeIn raises it.
            this.menu.fBackgroundAlpha = 0f;
            this.menu.clrBackground = Color.White;
            this.menu.clrBackground.A = (byte)(this.menu.fBackgroundAlpha * 255f);
        }

        private void InitializeGameTitleGraphics(ref GamePacket packet)
        {   // load game title graphics
            this.menu.t2dTitle = packet.Content.Load<Texture2D>("Textures//title_title-0");
            // Centres the title on x 400 from its own width and places it 10 pixels below the
            // title-safe top.
            this.menu.v2TitlePosition = new Vector2(400f - this.menu.t2dTitle.Width / 2f, (packet.TitleSafeArea.Top + FROM_TITLE_OFFSET));
            this.menu.fTitleAlpha = 0f;
            this.menu.clrTitle = Color.White;
            this.menu.clrTitle.A = (byte)(this.menu.fTitleAlpha * 255f);

            this.menu.t2dTitleNightmare = packet.Content.Load<Texture2D>("Textures//title_title-1");
            // The second title takes its x from the first title's width, so both share one left
            // edge even if their widths differ.
            this.menu.v2TitleNightmarePosition = new Vector2(400f - this.menu.t2dTitle.Width / 2f, (packet.TitleSafeArea.Top + FROM_TITLE_OFFSET));
        }

        private void UpdateMenu(ref GamePacket packet)
        {   // temporary kluges
            // Applies the account flags set by the web threads. Running this first means saved
            // data is current before this update's input handling reads it.
            MenuUpdateKluges(ref packet);


            // fade in or out
            MenuFadeIn(ref packet);

            // Only IDLE reads input; FADING_IN waits for the title, and FADING_OUT rebuilds the
            // next sub-menu.
            switch (menu.state)
            {   case MenuState.FADING_IN:
                MenuStateFadingIn(ref packet);
                break;

                case MenuState.IDLE:
                MenuStateIdle(ref packet);
                break;

                case MenuState.FADING_OUT:
                MenuStateFadingOut(ref packet);
                break;
            }

            // bobble title
            menu.fTitleStep += 0.005f;
            this.menu.v2TitlePosition.Y += (float)Math.Sin(menu.fTitleStep) * 0.05f;
            this.menu.v2TitleNightmarePosition.Y += (float)Math.Sin(menu.fTitleStep + 0.25f) * 0.06f;


            // check for whether up is requested
            this.CheckUpDown(ref packet);
            // CheckUpDown and CheckLeftRight run in every state, but each one acts only while the
            // menu is IDLE.
            this.CheckLeftRight(ref packet);

            // Advances the light pulses and the shrinking logo.
            UpdateMenuGlossEffects(ref packet);

        }

        /// <summary>
        /// Moves the selection one row up or down with wrap-around, in IDLE only, and not on the
        /// registration or service-unavailable screens. The first press waits 350 ms before the
        /// next move. While the input is held, bCanNavigateUpDown is false and moves repeat every
        /// 100 ms. For example, holding down from t = 0 moves at 0, 350, 450 and 550 ms.
        /// </summary>
        private void CheckUpDown(ref GamePacket packet)
        {   if (this.menu.state == MenuState.IDLE && this.menu.type != MenuType.REGISTER_ACCOUNT && this.menu.type != MenuType.SERVICE_UNAVAILABLE)
            {   if (Keyboard.GetState().IsKeyDown(Keys.Down) || GamePad.GetState(0).DPad.Down == ButtonState.Pressed || GamePad.GetState(0).ThumbSticks.Left.Y < -0.1f)    
                {   if (this.menu.dScrollDelay < packet.GameTime.TotalGameTime.TotalMilliseconds)
                    {   this.menu.iSelected = this.menu.iSelected + 1;
                        // Passing the last row wraps to the first and resets the scroll window.
                        if (this.menu.iSelected >= this.menu.sOptions.Length)
                        {   this.menu.iSelected = 0;
                            this.menu.iScrollBegins = 0;
                        }

                        // DrawScrollingMenu shows five rows starting at iScrollBegins. Once the
                        // selection passes the third visible row, the window moves down one, up to
                        // Length - 5. With 10 rows, selecting rows 3 to 7 sets the window start to
                        // 1 to 5, and rows 8 and 9 keep it at 5. Menus that do not scroll ignore
                        // the window.
                        if (this.menu.iSelected > (this.menu.iScrollBegins + 2))
                        {   this.menu.iScrollBegins++;
                            if (this.menu.iScrollBegins > (this.menu.sOptions.Length - 5))
                            {   this.menu.iScrollBegins = this.menu.sOptions.Length - 5;
                            }
                        }

                        // The highlight sound plays on every move, including held repeats.
                        packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.HIGHLIGHT);

                        // A move that starts from released input gets the long delay; moves during
                        // a hold get the short one.
                        if (this.menu.bCanNavigateUpDown)
                        {   this.menu.dScrollDelay = packet.GameTime.TotalGameTime.TotalMilliseconds + 350.0;
                        }

                        else
                        {   this.menu.dScrollDelay = packet.GameTime.TotalGameTime.TotalMilliseconds + 100.0;
                        }
                    }
                }

                else if (Keyboard.GetState().IsKeyDown(Keys.Up) || GamePad.GetState(0).DPad.Up == ButtonState.Pressed || GamePad.GetState(0).ThumbSticks.Left.Y > 0.1f)
                {   if (this.menu.dScrollDelay < packet.GameTime.TotalGameTime.TotalMilliseconds)
                    {   this.menu.iSelected = this.menu.iSelected - 1;
                        // Going above the first row wraps to the last row and shows the last five
                        // rows.
                        if (this.menu.iSelected < 0)
                        {   this.menu.iSelected = this.menu.sOptions.Length - 1;
                            this.menu.iScrollBegins = this.menu.sOptions.Length - 5;
                        }

                        // Moving up keeps the window still until the selection falls below Length
                        // - 3, then pulls the window up one row per move. With 10 rows and the
                        // window at 5, rows 8 and 7 keep it at 5, row 6 sets it to 4 and row 5
                        // sets it to 3, clamped at 0.
                        if (this.menu.iScrollBegins < (this.menu.iSelected + 3))
                        {   if (this.menu.iSelected < (this.menu.sOptions.Length - 3))
                            {   this.menu.iScrollBegins--;
                            }

                            if (this.menu.iScrollBegins < 0)
                            {   this.menu.iScrollBegins = 0;
                            }
                        }

                        packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.HIGHLIGHT);

                        if (this.menu.bCanNavigateUpDown)
                        {   this.menu.dScrollDelay = packet.GameTime.TotalGameTime.TotalMilliseconds + 350.0;
                        }

                        else
                        {   this.menu.dScrollDelay = packet.GameTime.TotalGameTime.TotalMilliseconds + 100.0;
                        }
                    }
                }

                // Any held vertical input, including the stick past 0.1 either way, marks the next
                // move as a repeat.
                if (   Keyboard.GetState().IsKeyDown(Keys.Down)
                    || Keyboard.GetState().IsKeyDown(Keys.Up)
                    || GamePad.GetState(0).DPad.Down == ButtonState.Pressed
                    || GamePad.GetState(0).DPad.Up == ButtonState.Pressed
                    || GamePad.GetState(0).ThumbSticks.Left.Y < -0.1f
                    || GamePad.GetState(0).ThumbSticks.Left.Y > 0.1f
                    )
                {   this.menu.bCanNavigateUpDown = false;
                }

                // Only when every vertical key, D-pad direction and stick axis is back inside its
                // dead zone does the next press count as fresh.
                if (Keyboard.GetState().IsKeyUp(Keys.Down) && Keyboard.GetState().IsKeyUp(Keys.Up) 
                    && 
                    GamePad.GetState(0).DPad.Down == ButtonState.Released && GamePad.GetState(0).DPad.Up == ButtonState.Released
                    &&
                    GamePad.GetState(0).ThumbSticks.Left.Y < 0.1f && GamePad.GetState(0).ThumbSticks.Left.Y > -0.1f
                   )
                {   this.menu.bCanNavigateUpDown = true;
                }
            }
        }

        /// <summary>
        /// On the Options screen, right raises and left lowers the selected setting. Nothing delays
        /// repeats, so a held key changes a volume by 0.005 on every update, and going from 0 to
        /// 100% takes 200 updates. Rows 2 to 4 become on with right and off with left.
        /// </summary>
        private void CheckLeftRight(ref GamePacket packet)
        {   if (this.menu.state == MenuState.IDLE && this.menu.type == MenuType.OPTIONS)
            {   if (Keyboard.GetState().IsKeyDown(Keys.Right) || GamePad.GetState(0).DPad.Right == ButtonState.Pressed || GamePad.GetState(0).ThumbSticks.Left.X > 0.5f)
                {   switch (this.menu.iSelected)
                    {   case 0:
                        if (packet.GameData.data.fMusicVolume < 1f)
                        {   packet.GameData.data.fMusicVolume += 0.005f;
                        }

                        if (packet.GameData.data.fMusicVolume > 1f)
                        {   packet.GameData.data.fMusicVolume = 1f;
                        }

                        // The shown percent truncates. A volume of 0.505 reads 50%.
                        this.menu.sOptions[0] = packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_MUSIC_VOLUME] + ": " + ((int)(packet.GameData.data.fMusicVolume * 100) + "%");
                        // Applies the new volume at once, so the change is heard while the key is
                        // held.
                        packet.Audio.UpdateVolume(ref packet);
                        break;

                        case 1:                        
                        if (packet.GameData.data.fSoundVolume < 1f)
                        {   packet.GameData.data.fSoundVolume += 0.005f;
                        }

                        if (packet.GameData.data.fSoundVolume > 1f)
                        {   packet.GameData.data.fSoundVolume = 1f;
                        }

                        this.menu.sOptions[1] = packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_SOUND_EFFECTS_VOLUME] + ": " + ((int)(packet.GameData.data.fSoundVolume * 100) + "%");
                        packet.Audio.UpdateVolume(ref packet);

                        // The test sound is rate-limited to one per 100 ms. When raising, it plays
                        // only while the volume is strictly between 0 and 1; when lowering, it
                        // plays at any level.
                        if (this.menu.dSoundTest < packet.TotalMS())
                        {   if (packet.GameData.data.fSoundVolume < 1f && packet.GameData.data.fSoundVolume > 0f)
                            {   packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.KEY);
                            }

                            this.menu.dSoundTest = packet.TotalMS() + 100.0;
                        }
                        break;

                        case 2:
                        // Right always sets the flag on, so holding the key keeps it on. The text
                        // is rebuilt so the row shows the new state.
                        packet.GameData.data.bCaptions = true;
                        this.menu.sOptions[2] = packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_HINTS] + ": " + (packet.GameData.data.bCaptions ? packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_ON] : packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_OFF]);
                        break;

                        case 3:
                        packet.GameData.data.bShaders = true;
                        this.menu.sOptions[3] = packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_SHADERS] + ": " + (packet.GameData.data.bShaders ? packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_ON] : packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_OFF]);
                        break;

                        case 4:
                        packet.GameData.data.bFullscreen = true;
                        this.menu.sOptions[4] = packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_FULLSCREEN] + ": " + (packet.GameData.data.bFullscreen ? packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_ON] : packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_OFF]);
                        break;
                    }
                }

                if (Keyboard.GetState().IsKeyDown(Keys.Left) || GamePad.GetState(0).DPad.Left == ButtonState.Pressed || GamePad.GetState(0).ThumbSticks.Left.X < -0.5f)
                {   switch (this.menu.iSelected)
                    {   case 0:
                        if (packet.GameData.data.fMusicVolume > 0f)
                        {   packet.GameData.data.fMusicVolume -= 0.005f;
                        }

                        if (packet.GameData.data.fMusicVolume < 0f)
                        {   packet.GameData.data.fMusicVolume = 0f;
                        }

                        this.menu.sOptions[0] = packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_MUSIC_VOLUME] + ": " + ((int)(packet.GameData.data.fMusicVolume * 100) + "%");
                        packet.Audio.UpdateVolume(ref packet);
                        break;

                        case 1:                           
                        if (packet.GameData.data.fSoundVolume > 0f)
                        {   packet.GameData.data.fSoundVolume -= 0.005f;
                        }

                        if (packet.GameData.data.fSoundVolume < 0f)
                        {   packet.GameData.data.fSoundVolume = 0f;
                        }

                        this.menu.sOptions[1] = packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_SOUND_EFFECTS_VOLUME] + ": " + ((int)(packet.GameData.data.fSoundVolume * 100) + "%");
                        packet.Audio.UpdateVolume(ref packet);

                        if (this.menu.dSoundTest < packet.TotalMS())
                        {   packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.KEY);
                            this.menu.dSoundTest = packet.TotalMS() + 100.0;
                        }
                        break;

                        case 2:
                        packet.GameData.data.bCaptions = false;
                        this.menu.sOptions[2] = packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_HINTS] + ": " + (packet.GameData.data.bCaptions ? packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_ON] : packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_OFF]);
                        break;

                        case 3:
                        packet.GameData.data.bShaders = false;
                        this.menu.sOptions[3] = packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_SHADERS] + ": " + (packet.GameData.data.bShaders ? packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_ON] : packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_OFF]);
                        break;

                        case 4:
                        packet.GameData.data.bFullscreen = false;
                        this.menu.sOptions[4] = packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_FULLSCREEN] + ": " + (packet.GameData.data.bFullscreen ? packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_ON] : packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_OFF]);
                        break;
                    }
                }
            }
        }

        private void AccountRegistrationGetEmail(ref GamePacket packet)
        {   uint iSpot;
            bool bSafeToProceed;
            int iAtSpot = -1, iPeriodSpot = -1;
            bool bDuplicateAts = false;

            bSafeToProceed = true;

            // make sure an email was even being attempted
            if (this.menu.sOptions[1] == string.Empty)
            {   bSafeToProceed = false;
            }

            // verify remaining are sane
            for (iSpot = 0; iSpot < this.menu.sOptions[1].Length; ++iSpot)
            {   if (this.menu.sOptions[1].Substring((int)iSpot, 1) == "@")
                {   if (iAtSpot != -1)
                    {   bDuplicateAts = true;
                    }

                    // The loop keeps the last '@' position and the last '.' position it sees.
                    iAtSpot = (int)iSpot;
                }

                if (this.menu.sOptions[1].Substring((int)iSpot, 1) == ".")
                {   iPeriodSpot = (int)iSpot;
                }
            }

            // An empty text also fails here, because no '@' is found.
            if (iAtSpot == -1 || iPeriodSpot == -1 || bDuplicateAts == true || iAtSpot > iPeriodSpot)
            {   bSafeToProceed = false;
            }

            if (bSafeToProceed)
            {   // record email and ask for username
                // The address is stored in lowercase. The fade to REGISTER_ACCOUNT then rebuilds
                // the screen, and FadingOutToRegisterAccount sees an email and asks for the
                // username.
                packet.GameData.data.sEmail = this.menu.sOptions[1].ToLower();

                this.menu.nextType = MenuType.REGISTER_ACCOUNT;
                this.menu.state = MenuState.FADING_OUT;
            }

            else
            {   this.menu.sOptions[0] = packet.LocalizedText.Strings[(int)GameString.REGISTER_WARNING_ADDRESS] + ":";
                // On failure the prompt turns into a warning, all three stored account fields are
                // cleared so registration restarts from the email, and row 1 stays selected for a
                // new try.
                this.menu.v2OptionPosition[0].X = 160f;

                packet.GameData.data.sEmail = string.Empty;
                packet.GameData.data.sUsername = string.Empty;
                packet.GameData.data.sPassword = string.Empty;

                // Icons for a typing prompt: enter, then escape.
                this.menu.v2Input[0] = new Vector2(160f, (576f - 19f - 69f));
                this.menu.v2Input[1] = new Vector2((menu.v2Input[0].X + menu.t2dInput[2].Width + 15f), (576f - 19f - 69f));
                this.menu.v2Input[2] = new Vector2((menu.v2Input[1].X + menu.t2dInput[3].Width + 15f), (576f - 19f - 69f));
                this.menu.v2Input[3] = new Vector2((menu.v2Input[2].X + menu.t2dInput[0].Width + 15f), (576f - 19f - 69f));

                this.menu.iInputOrder[0] = 2;
                this.menu.iInputOrder[1] = 3;
                this.menu.iInputOrder[2] = -1;
                this.menu.iInputOrder[3] = -1;

                this.menu.iSelected = 1;
            }
        }

        /// <summary>
        /// Accepts any non-empty username, stored in lowercase, and sends it with the email from a
        /// worker thread. While the request runs, the menu shows one "submitting" line with only
        /// the escape icon.
        /// </summary>
        private void AccountRegistrationGetUsername(ref GamePacket packet)
        {   bool bSafeToProceed;

            bSafeToProceed = true;

            // make sure a username was even being attempted
            if (this.menu.sOptions[1] == string.Empty)
            {   bSafeToProceed = false;
            }

            // make sure the username wasn't empty
            if (bSafeToProceed)
            {   // record username and ask for confirmation
                // Copies go into menu fields so the worker thread can read them without the
                // packet.
                packet.GameData.data.sUsername = this.menu.sOptions[1].ToLower();

                this.menu.sUsername = packet.GameData.data.sUsername;
                this.menu.sEmail = packet.GameData.data.sEmail;

                // Replacing the options with one row also stops typing, because
                // MenuCheckAccountRegistration appends only when there are at least two rows.
                this.menu.sOptions = new string[1];
                this.menu.sOptions[0] = packet.LocalizedText.Strings[(int)GameString.REGISTER_SUBMITTING];

                this.menu.bScroll = false;
                this.menu.iScrollBegins = 0;

                this.menu.v2Input[0] = new Vector2(160f, (576f - 19f - 69f));
                this.menu.v2Input[1] = new Vector2((menu.v2Input[0].X + menu.t2dInput[0].Width + 15f), (576f - 19f - 69f));
                this.menu.v2Input[2] = new Vector2((menu.v2Input[1].X + menu.t2dInput[3].Width + 15f), (576f - 19f - 69f));
                this.menu.v2Input[3] = new Vector2((menu.v2Input[2].X + menu.t2dInput[1].Width + 15f), (576f - 19f - 69f));

                this.menu.iInputOrder[0] = 3;
                this.menu.iInputOrder[1] = -1;
                this.menu.iInputOrder[2] = -1;
                this.menu.iInputOrder[3] = -1;

                // bWait blocks Enter handling and key capture until the worker thread clears it.
                menu.bWait = true;
                menu.webThread = new Thread(new ThreadStart(SubmitUsernameAndEmail));
                menu.webThread.Start();
            }

            else
            {   this.menu.sOptions[0] = packet.LocalizedText.Strings[(int)GameString.REGISTER_WARNING_PREUSERNAME];
                // On an empty entry the prompt becomes a warning, the username and password are
                // cleared, and the email is kept.
                this.menu.v2OptionPosition[0].X = 160f;

                packet.GameData.data.sUsername = string.Empty;
                packet.GameData.data.sPassword = string.Empty;

                this.menu.v2Input[0] = new Vector2(160f, (576f - 19f - 69f));
                this.menu.v2Input[1] = new Vector2((menu.v2Input[0].X + menu.t2dInput[2].Width + 15f), (576f - 19f - 69f));
                this.menu.v2Input[2] = new Vector2((menu.v2Input[1].X + menu.t2dInput[3].Width + 15f), (576f - 19f - 69f));
                this.menu.v2Input[3] = new Vector2((menu.v2Input[2].X + menu.t2dInput[0].Width + 15f), (576f - 19f - 69f));

                this.menu.iInputOrder[0] = 2;
                this.menu.iInputOrder[1] = 3;
                this.menu.iInputOrder[2] = -1;
                this.menu.iInputOrder[3] = -1;

                this.menu.iSelected = 1;
            }
        }

        /// <summary>
        /// The confirmation code must be exactly six characters. Any captured keys count, so
        /// letters pass this length check as well as digits.
        /// </summary>
        private void AccountRegistrationGetConfirmation(ref GamePacket packet)
        {   bool bSafeToProceed = true;

            // make sure the confirmation code has the right length
            if (this.menu.sOptions[1].Length != 6)
            {   bSafeToProceed = false;
            }

            // A wrong length clears the typed text and the stored password, and shows the warning
            // prompt for another try.
            if (!bSafeToProceed)
            {   this.menu.sOptions[0] = packet.LocalizedText.Strings[(int)GameString.REGISTER_WARNING_CONFIRMATION] + ":";
                this.menu.v2OptionPosition[0].X = 160f;

                this.menu.sOptions[1] = string.Empty;
                packet.GameData.data.sPassword = string.Empty;

                this.menu.v2Input[0] = new Vector2(160f, (576f - 19f - 69f));
                this.menu.v2Input[1] = new Vector2((menu.v2Input[0].X + menu.t2dInput[2].Width + 15f), (576f - 19f - 69f));
                this.menu.v2Input[2] = new Vector2((menu.v2Input[1].X + menu.t2dInput[3].Width + 15f), (576f - 19f - 69f));
                this.menu.v2Input[3] = new Vector2((menu.v2Input[2].X + menu.t2dInput[0].Width + 15f), (576f - 19f - 69f));

                this.menu.iInputOrder[0] = 2;
                this.menu.iInputOrder[1] = 3;
                this.menu.iInputOrder[2] = -1;
                this.menu.iInputOrder[3] = -1;

                this.menu.iSelected = 1;
            }

            if (bSafeToProceed)
            {   // confirm the password online
                this.menu.sUsername = packet.GameData.data.sUsername;
                this.menu.sEmail = packet.GameData.data.sEmail;
                // The typed code is sent as the password. Saved data only gets it later, through
                // bSaveAccountInformation, if the server accepts it.
                this.menu.sPassword = this.menu.sOptions[1];

                this.menu.sOptions = new string[1];
                this.menu.sOptions[0] = packet.LocalizedText.Strings[(int)GameString.REGISTER_SUBMITTING];

                this.menu.bScroll = false;
                this.menu.iScrollBegins = 0;

                this.menu.v2Input[0] = new Vector2(160f, (576f - 19f - 69f));
                this.menu.v2Input[1] = new Vector2((menu.v2Input[0].X + menu.t2dInput[0].Width + 15f), (576f - 19f - 69f));
                this.menu.v2Input[2] = new Vector2((menu.v2Input[1].X + menu.t2dInput[3].Width + 15f), (576f - 19f - 69f));
                this.menu.v2Input[3] = new Vector2((menu.v2Input[2].X + menu.t2dInput[1].Width + 15f), (576f - 19f - 69f));

                this.menu.iInputOrder[0] = 3;
                this.menu.iInputOrder[1] = -1;
                this.menu.iInputOrder[2] = -1;
                this.menu.iInputOrder[3] = -1;

                // The same wait-and-thread pattern as the username step, with ConfirmPassword as
                // the worker.
                menu.bWait = true;
                menu.webThread = new Thread(new ThreadStart(this.ConfirmPassword));
                menu.webThread.Start();
            }
        }

        /// <summary>
        /// Row 0 opens the level list and row 1 the options, both through the menu's own fade. Row
        /// 2 ends the whole scene.
        /// </summary>
        private void MenuSelectMain(ref GamePacket packet)
        {   switch (this.menu.iSelected)
            {   case 0:
                this.menu.state = MenuState.FADING_OUT;
                this.menu.nextType = MenuType.NEW_GAME;
                packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.SELECT);
                break;

                case 1:
                this.menu.state = MenuState.FADING_OUT;
                this.menu.nextType = MenuType.OPTIONS;
                packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.SELECT);
                break;
 
                case 2:
                // Quitting uses the scene fade, not the menu fade, so the overlay darkens and
                // bFinished is raised with nextType QUIT.
                this.nextType = SceneType.QUIT;
                this.state = SceneState.FADING_OUT;
                packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.SELECT);
                break;
            }
        }

        /// <summary>
        /// Only rows below iLevelsUnlocked respond. Row 0 plays the intro cutscene, which itself
        /// leads to level "0". Any other row loads the level with the row's own number; for
        /// example, row 3, shown as "Level 4", loads level "3".
        /// </summary>
        private void MenuSelectNewGame(ref GamePacket packet)
        {   if (this.menu.iSelected < packet.GameData.data.iLevelsUnlocked)
            {   if (this.menu.iSelected != 0)
                {   this.sNextFile = this.menu.iSelected.ToString();
                    this.nextType = SceneType.LEVEL;
                    this.state = SceneState.FADING_OUT;
                    packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.SELECT);
                }

                else
                {   this.sNextFile = "intro";
                    this.nextType = SceneType.CUTSCENE;
                    this.state = SceneState.FADING_OUT;
                    packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.SELECT);
                }
            }
        }

        /// <summary>
        /// Row 0 starts account registration and row 1 lists the bonus levels, both by menu fade.
        /// </summary>
        private void MenuSelectExtras(ref GamePacket packet)
        {   switch (this.menu.iSelected)
            {   case 0:
                this.menu.state = MenuState.FADING_OUT;
                this.menu.nextType = MenuType.REGISTER_ACCOUNT;
                packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.SELECT);
                break;

                case 1:
                this.menu.state = MenuState.FADING_OUT;
                this.menu.nextType = MenuType.BONUS_LEVELS;
                packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.SELECT);
                break;
            }
        }

        /// <summary>
        /// Shows a please-wait line and fetches the chosen bonus level on a worker thread.
        /// iSelected is left unchanged here, so the thread reads the chosen row.
        /// </summary>
        private void MenuSelectBonusLevels(ref GamePacket packet)
        {   packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.SELECT);

            this.menu.sOptions = new string[1];
            this.menu.sOptions[0] = packet.LocalizedText.Strings[(int)GameString.HIGH_SCORE_MENU_PLEASE_WAIT];

            this.menu.bScroll = false;
            this.menu.iScrollBegins = 0;

            this.menu.v2Input[0] = new Vector2(160f, (576f - 19f - 69f));
            this.menu.v2Input[1] = new Vector2((menu.v2Input[0].X + menu.t2dInput[0].Width + 15f), (576f - 19f - 69f));
            this.menu.v2Input[2] = new Vector2((menu.v2Input[1].X + menu.t2dInput[3].Width + 15f), (576f - 19f - 69f));
            this.menu.v2Input[3] = new Vector2((menu.v2Input[2].X + menu.t2dInput[1].Width + 15f), (576f - 19f - 69f));

            this.menu.iInputOrder[0] = 3;
            this.menu.iInputOrder[1] = -1;
            this.menu.iInputOrder[2] = -1;
            this.menu.iInputOrder[3] = -1;

            // Runs in the background. On success it fades the scene out to the downloaded level.
            this.menu.webThread = new Thread(new ThreadStart(this.RetrieveLevelByID));
            this.menu.webThread.Start();
        }

        /// <summary>
        /// Enter handler for the registration screen. It does nothing while a request is pending.
        /// It fills empty menu copies from saved data, plays the select sound unless a warning
        /// prompt is showing, and then works out the current step from the first empty saved field:
        /// email, then username, then confirmation. Once all three are saved, Enter does nothing
        /// here.
        /// </summary>
        private void MenuSelectRegisterAccount(ref GamePacket packet)
        {   string sProgress;

            if (this.menu.bEnterKey && !this.menu.bPrevEnterKey)
            {   if (this.menu.bWait == false)
                {   if (this.menu.sEmail == string.Empty && packet.GameData.data.sEmail != string.Empty)
                    {   this.menu.sEmail = packet.GameData.data.sEmail;
                    }

                    if (this.menu.sPassword == string.Empty && packet.GameData.data.sPassword != string.Empty)
                    {   this.menu.sPassword = packet.GameData.data.sPassword;
                    }

                    if (this.menu.sUsername == string.Empty && packet.GameData.data.sUsername != string.Empty)
                    {   this.menu.sUsername = packet.GameData.data.sUsername;
                    }

                    // The select sound is skipped when row 0 holds one of the warning prompts with
                    // a trailing colon.
                    if (this.menu.sOptions.Length >= 1)
                    {   if (   this.menu.sOptions[0] != packet.LocalizedText.Strings[(int)GameString.REGISTER_WARNING_CONFIRMATION] + ":" 
                            && this.menu.sOptions[0] != packet.LocalizedText.Strings[(int)GameString.REGISTER_WARNING_ADDRESS] + ":"
                            && this.menu.sOptions[0] != packet.LocalizedText.Strings[(int)GameString.REGISTER_WARNING_PREUSERNAME] + ":")
                        {   packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.SELECT);
                        }
                    }

                    else
                    {   packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.SELECT);
                    }

                    // The step is decided from saved data, not from menu state, so it matches the
                    // prompt FadingOutToRegisterAccount built.
                    if (packet.GameData.data.sEmail == string.Empty)
                    {   sProgress = "email";
                    }

                    else if (packet.GameData.data.sUsername == string.Empty)
                    {   sProgress = "username";
                    }

                    else if (packet.GameData.data.sPassword == string.Empty || packet.GameData.data.sPassword == null)
                    {   sProgress = "confirmation";
                    }

                    else
                    {   sProgress = "accepted";
                    }

                    switch (sProgress)
                    {   case "email":
                        this.AccountRegistrationGetEmail(ref packet);
                        break;

                        case "username":
                        this.AccountRegistrationGetUsername(ref packet);
                        break;

                        case "confirmation":
                        this.AccountRegistrationGetConfirmation(ref packet);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Escape or B saves data and fades back to the main menu from any sub-menu, including the
        /// main menu itself, which then rebuilds its list. It does not repeat while held, because
        /// the state leaves IDLE at once.
        /// </summary>
        private void MenuCheckCancelKey(ref GamePacket packet)
        {   if (   Keyboard.GetState().IsKeyDown(Keys.Escape) 
                || GamePad.GetState(0).Buttons.B == ButtonState.Pressed
               )
            {   packet.GameData.SaveData(ref packet);

                this.menu.state = MenuState.FADING_OUT;
                this.menu.nextType = MenuType.MAIN;

                packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.SELECT);
            }
        }

        /// <summary>
        /// Turns Enter or A into one action per press. bPrevEnterKey holds the last update's value,
        /// so an action happens only on the update where the input goes from up to down. Options
        /// and service-unavailable have no case, so Enter does nothing there.
        /// </summary>
        private void MenuCheckEnterKey(ref GamePacket packet)
        {   this.menu.bPrevEnterKey = this.menu.bEnterKey;

            if (   Keyboard.GetState().IsKeyDown(Keys.Enter) 
                || GamePad.GetState(0).Buttons.A == ButtonState.Pressed
               )
            {   this.menu.bEnterKey = true;
                // Edge check: the first update of a press gives prev false and now true, so it
                // acts; later updates of the same hold see true and true, so they don't.
                if (this.menu.bPrevEnterKey != this.menu.bEnterKey)
                {   switch (this.menu.type)
                    {   case MenuType.MAIN:
                        MenuSelectMain(ref packet);
                        break;

                        case MenuType.NEW_GAME:
                        MenuSelectNewGame(ref packet);
                        break;

                        case MenuType.EXTRA:
                        MenuSelectExtras(ref packet);
                        break;

                        case MenuType.BONUS_LEVELS:
                        MenuSelectBonusLevels(ref packet);
                        break;

                        case MenuType.REGISTER_ACCOUNT:
                        MenuSelectRegisterAccount(ref packet);
                        break;
                    }
                }
            }

            else
            {   this.menu.bEnterKey = false;
            }
        }

        /// <summary>
        /// Builds typed text for the registration prompts from raw key states. In each update the
        /// first matching key in the chain wins, and prevKey stops a held key from repeating.
        /// Typing "AA" therefore needs a release between the two presses, because while A stays
        /// down prevKey stays A. Letters come out in uppercase, and accepted entries are lowercased
        /// later.
        /// </summary>
        private void MenuCheckAccountRegistration(ref GamePacket packet)
        {   string sProgress;
            string sRet;
            string sKeyboardCapture;
            uint iRet;

            if (this.menu.type == MenuType.REGISTER_ACCOUNT)
            {   // check game progress
                if (packet.GameData.data.sEmail == string.Empty)
                {   sProgress = "email";
                }

                else if (packet.GameData.data.sUsername == string.Empty)
                {   sProgress = "username";
                }

                else if (packet.GameData.data.sPassword == string.Empty || packet.GameData.data.sPassword == null)
                {   sProgress = "confirmation";
                }

                else
                {   sProgress = "accepted";
                }

                // sRet stays empty when nothing new was typed, so the append at the end adds
                // nothing.
                sRet = string.Empty;
                // Capture stops once all three account fields are saved or while a request is
                // pending.
                if (sProgress != "accepted" && menu.bWait == false)
                {   if (Keyboard.GetState().IsKeyDown(Keys.D2)
                        && (Keyboard.GetState().IsKeyDown(Keys.LeftShift) || Keyboard.GetState().IsKeyDown(Keys.RightShift)))
                    {   if (this.menu.prevKey != Keys.D2)
                        {   sRet = "@";
                        }

                        // Shift+2 is checked before plain digits, so it gives '@' instead of '2'.
                        this.menu.prevKey = Keys.D2;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.LeftControl) && Keyboard.GetState().IsKeyDown(Keys.V)
                        || Keyboard.GetState().IsKeyDown(Keys.RightControl) && Keyboard.GetState().IsKeyDown(Keys.V))
                    {   if (this.menu.prevKey != Keys.V)
                        {   sKeyboardCapture = string.Empty;
                            // A paste keeps only the digits 0 to 9 from the trimmed clipboard
                            // text. For example, " 12-34 56 " becomes "123456", which fits the
                            // six-character confirmation check.
                            sRet = System.Windows.Forms.Clipboard.GetText().Trim();
                            for (iRet = 0; iRet < sRet.Length; ++iRet)
                            {   if (sRet.Substring((int)iRet, 1) == "0" ||
                                    sRet.Substring((int)iRet, 1) == "1" ||
                                    sRet.Substring((int)iRet, 1) == "2" ||
                                    sRet.Substring((int)iRet, 1) == "3" ||
                                    sRet.Substring((int)iRet, 1) == "4" ||
                                    sRet.Substring((int)iRet, 1) == "5" ||
                                    sRet.Substring((int)iRet, 1) == "6" ||
                                    sRet.Substring((int)iRet, 1) == "7" ||
                                    sRet.Substring((int)iRet, 1) == "8" ||
                                    sRet.Substring((int)iRet, 1) == "9" 
                                   )
                                {   sKeyboardCapture += sRet.Substring((int)iRet, 1);
                                }
                            }

                            // The filtered digits replace the raw clipboard text as the text to
                            // append.
                            sRet = sKeyboardCapture;
                        }

                        // Records V, so a held Ctrl+V pastes once and a plain V right after a
                        // paste is not typed until V is released.
                        this.menu.prevKey = Keys.V;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.A))
                    {   if (this.menu.prevKey != Keys.A)
                        {   sRet = "A";
                        }

                        // Each letter key sets prevKey to itself, so it types once per press.
                        // Another key or a release in between is needed before it types again.
                        this.menu.prevKey = Keys.A;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.B))
                    {   if (this.menu.prevKey != Keys.B)
                        {   sRet = "B";
                        }

                        this.menu.prevKey = Keys.B;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.C))
                    {   if (this.menu.prevKey != Keys.C)
                        {   sRet = "C";
                        }

                        this.menu.prevKey = Keys.C;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.D))
                    {   if (this.menu.prevKey != Keys.D)
                        {   sRet = "D";
                        }

                        this.menu.prevKey = Keys.D;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.E))
                    {   if (this.menu.prevKey != Keys.E)
                        {   sRet = "E";
                        }

                        this.menu.prevKey = Keys.E;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.F))
                    {   if (this.menu.prevKey != Keys.F)
                        {   sRet = "F";
                        }

                        this.menu.prevKey = Keys.F;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.G))
                    {   if (this.menu.prevKey != Keys.G)
                        {   sRet = "G";
                        }

                        this.menu.prevKey = Keys.G;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.H))
                    {   if (this.menu.prevKey != Keys.H)
                        {   sRet = "H";
                        }

                        this.menu.prevKey = Keys.H;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.I))
                    {   if (this.menu.prevKey != Keys.I)
                        {   sRet = "I";
                        }

                        this.menu.prevKey = Keys.I;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.J))
                    {   if (this.menu.prevKey != Keys.J)
                        {   sRet = "J";
                        }

                        this.menu.prevKey = Keys.J;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.K))
                    {   if (this.menu.prevKey != Keys.K)
                        {   sRet = "K";
                        }

                        this.menu.prevKey = Keys.K;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.L))
                    {   if (this.menu.prevKey != Keys.L)
                        {   sRet = "L";
                        }

                        this.menu.prevKey = Keys.L;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.M))
                    {   if (this.menu.prevKey != Keys.M)
                        {   sRet = "M";
                        }

                        this.menu.prevKey = Keys.M;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.N))
                    {   if (this.menu.prevKey != Keys.N)
                        {   sRet = "N";
                        }

                        this.menu.prevKey = Keys.N;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.O))
                    {   if (this.menu.prevKey != Keys.O)
                        {   sRet = "O";
                        }

                        this.menu.prevKey = Keys.O;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.P))
                    {   if (this.menu.prevKey != Keys.P)
                        {   sRet = "P";
                        }

                        this.menu.prevKey = Keys.P;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.Q))
                    {   if (this.menu.prevKey != Keys.Q)
                        {   sRet = "Q";
                        }

                        this.menu.prevKey = Keys.Q;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.R))
                    {   if (this.menu.prevKey != Keys.R)
                        {   sRet = "R";
                        }

                        this.menu.prevKey = Keys.R;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.S))
                    {   if (this.menu.prevKey != Keys.S)
                        {   sRet = "S";
                        }

                        this.menu.prevKey = Keys.S;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.T))
                    {   if (this.menu.prevKey != Keys.T)
                        {   sRet = "T";
                        }

                        this.menu.prevKey = Keys.T;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.U))
                    {   if (this.menu.prevKey != Keys.U)
                        {   sRet = "U";
                        }

                        this.menu.prevKey = Keys.U;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.V))
                    {   if (this.menu.prevKey != Keys.V)
                        {   sRet = "V";
                        }

                        this.menu.prevKey = Keys.V;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.W))
                    {   if (this.menu.prevKey != Keys.W)
                        {   sRet = "W";
                        }

                        this.menu.prevKey = Keys.W;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.X))
                    {   if (this.menu.prevKey != Keys.X)
                        {   sRet = "X";
                        }

                        this.menu.prevKey = Keys.X;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.Y))
                    {   if (this.menu.prevKey != Keys.Y)
                        {   sRet = "Y";
                        }

                        this.menu.prevKey = Keys.Y;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.Z))
                    {   if (this.menu.prevKey != Keys.Z)
                        {   sRet = "Z";
                        }

                        this.menu.prevKey = Keys.Z;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.D0) || Keyboard.GetState().IsKeyDown(Keys.NumPad0))
                    {   if (this.menu.prevKey != Keys.D0)
                        {   sRet = "0";
                        }

                        // The number row and the keypad share the number-row key as prevKey, so
                        // holding one and then the other for the same digit counts as a single
                        // press.
                        this.menu.prevKey = Keys.D0;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.D1) || Keyboard.GetState().IsKeyDown(Keys.NumPad1))
                    {   if (this.menu.prevKey != Keys.D1)
                        {   sRet = "1";
                        }

                        this.menu.prevKey = Keys.D1;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.D2) || Keyboard.GetState().IsKeyDown(Keys.NumPad2))
                    {   if (this.menu.prevKey != Keys.D2)
                        {   sRet = "2";
                        }

                        this.menu.prevKey = Keys.D2;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.D3) || Keyboard.GetState().IsKeyDown(Keys.NumPad3))
                    {   if (this.menu.prevKey != Keys.D3)
                        {   sRet = "3";
                        }

                        this.menu.prevKey = Keys.D3;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.D4) || Keyboard.GetState().IsKeyDown(Keys.NumPad4))
                    {   if (this.menu.prevKey != Keys.D4)
                        {   sRet = "4";
                        }

                        this.menu.prevKey = Keys.D4;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.D5) || Keyboard.GetState().IsKeyDown(Keys.NumPad5))
                    {   if (this.menu.prevKey != Keys.D5)
                        {   sRet = "5";
                        }

                        this.menu.prevKey = Keys.D5;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.D6) || Keyboard.GetState().IsKeyDown(Keys.NumPad6))
                    {   if (this.menu.prevKey != Keys.D6)
                        {   sRet = "6";
                        }

                        this.menu.prevKey = Keys.D6;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.D7) || Keyboard.GetState().IsKeyDown(Keys.NumPad7))
                    {   if (this.menu.prevKey != Keys.D7)
                        {   sRet = "7";
                        }

                        this.menu.prevKey = Keys.D7;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.D8) || Keyboard.GetState().IsKeyDown(Keys.NumPad8))
                    {   if (this.menu.prevKey != Keys.D8)
                        {   sRet = "8";
                        }

                        this.menu.prevKey = Keys.D8;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.D9) || Keyboard.GetState().IsKeyDown(Keys.NumPad9))
                    {   if (this.menu.prevKey != Keys.D9)
                        {   sRet = "9";
                        }

                        this.menu.prevKey = Keys.D9;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.OemMinus))
                    {   if (Keyboard.GetState().IsKeyDown(Keys.LeftShift) || Keyboard.GetState().IsKeyDown(Keys.RightShift))
                        {   if (this.menu.prevKey != Keys.OemMinus)
                            {   sRet = "_";
                            }

                            // Shift with minus gives '_'; without Shift it gives '-'. Both record
                            // the same prevKey.
                            this.menu.prevKey = Keys.OemMinus;
                        }

                        else if (Keyboard.GetState().IsKeyDown(Keys.OemMinus))
                        {   if (this.menu.prevKey != Keys.OemMinus)
                            {   sRet = "-";
                            }

                            this.menu.prevKey = Keys.OemMinus;
                        }
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.OemPeriod))
                    {   if (this.menu.prevKey != Keys.OemPeriod)
                        {   sRet = ".";
                        }

                        this.menu.prevKey = Keys.OemPeriod;
                    }

                    else if (Keyboard.GetState().IsKeyDown(Keys.Delete) || Keyboard.GetState().IsKeyDown(Keys.Back))
                    {   if (this.menu.prevKey != Keys.Delete)
                        {   if (this.menu.sOptions.Length >= 2 && this.menu.sOptions[1] != string.Empty)
                            {   this.menu.sOptions[1] = this.menu.sOptions[1].Substring(0, this.menu.sOptions[1].Length - 1);
                            }
                        }

                        // Delete and Backspace share one prevKey, so a held key removes one
                        // character per press. An empty text is left as it is.
                        this.menu.prevKey = Keys.Delete;
                    }

                    else
                    {   this.menu.prevKey = Keys.Zoom;
                    }
                }

                // Keys.Zoom is never tested in the chain, so storing it when no key is down
                // re-arms every key. Typing applies only on screens with an input row, and the row
                // is kept at x 160.
                if (this.menu.bWait == false && this.menu.sOptions.Length >= 2)
                {   this.menu.sOptions[1] += sRet;
                    this.menu.v2OptionPosition[1].X = 160f;
                }
            }
        }

        /// <summary>
        /// Order within an idle update: Enter first, then cancel, then key capture.
        /// </summary>
        private void MenuStateIdle(ref GamePacket packet)
        {   this.MenuCheckEnterKey(ref packet);
            this.MenuCheckCancelKey(ref packet); 
            this.MenuCheckAccountRegistration(ref packet);
        }

        /// <summary>
        /// Fades menu text by multiplying its alpha by 0.9 per update; from 1 it drops below 0.01
        /// after 44 updates. The next sub-menu is then built, type is switched to nextType, and
        /// FADING_IN begins. A nextType without a case, such as SERVICE_UNAVAILABLE, switches type
        /// and keeps whatever lists the worker thread left.
        /// </summary>
        private void MenuStateFadingOut(ref GamePacket packet)
        {   // slip into the next menu
            this.menu.fFontAlpha *= 0.90f;
            if (this.menu.fFontAlpha < 0.01f)
            {   this.menu.fFontAlpha = 0f;
                this.menu.state = MenuState.FADING_IN;

                // Selection is reset before the builder runs, so builders that pick a row, such as
                // registration with row 1 or 4, override this.
                this.menu.iSelected = 0;

                switch (this.menu.nextType)
                {   case MenuType.MAIN:
                    FadingOutToMain(ref packet);
                    break;

                    case MenuType.NEW_GAME:
                    FadingOutToNewGame(ref packet);
                    break;

                    case MenuType.HIGH_SCORES:
                    FadingOutToHighScores(ref packet);
                    break;

                    case MenuType.OPTIONS:
                    FadingOutToOptions(ref packet);
                    break;

                    case MenuType.EXTRA:
                    FadingOutToExtra(ref packet);
                    break;

                    case MenuType.BONUS_LEVELS:
                    FadingOutToBonusLevels(ref packet);
                    break;

                    case MenuType.REGISTER_ACCOUNT:
                    FadingOutToRegisterAccount(ref packet);
                    break;
                }

                // Type changes only after the builder runs, so builders still see the old type.
                this.menu.type = this.menu.nextType;
            }

            // The text colours follow the shrinking alpha on every fading-out update.
            this.menu.clrWhite.A = (byte)(this.menu.fFontAlpha * 255f);
            this.menu.clrGray.A = (byte)(this.menu.fFontAlpha * 255f);
            this.menu.clrBlack.A = (byte)(this.menu.fFontAlpha * 255f);
        }

        /// <summary>
        /// Input opens once the title alpha passes 0.25. From 0 that takes 3 updates (0.1, 0.19,
        /// 0.271). After a sub-menu switch the title alpha is already near 1, because fading out
        /// leaves it alone, so this ends on the next update.
        /// </summary>
        private void MenuStateFadingIn(ref GamePacket packet)
        {   if (this.menu.fTitleAlpha > 0.25f)
            {   this.menu.state = MenuState.IDLE;
            }
        }

        /// <summary>
        /// Moves each alpha 10% of the way to 1 on each update. Background and text snap to 1 above
        /// 0.95, which takes 29 updates from 0 (1 - 0.9^29 ≈ 0.953). The title snaps above 0.99,
        /// which takes 44 updates.
        /// </summary>
        private void MenuFadeIn(ref GamePacket packet)
        {   if (this.menu.state != MenuState.FADING_OUT)
            {   this.menu.fBackgroundAlpha += (1f - this.menu.fBackgroundAlpha) * 0.1f;
                if (this.menu.fBackgroundAlpha > 0.95f)
                {   this.menu.fBackgroundAlpha = 1f;
                }

                this.menu.clrBackground.A = (byte)(this.menu.fBackgroundAlpha * 255f);

                this.menu.fTitleAlpha += (1f - this.menu.fTitleAlpha) * 0.1f;
                if (this.menu.fTitleAlpha > 0.99f)
                {   this.menu.fTitleAlpha = 1f;
                }

                this.menu.clrTitle.A = (byte)(this.menu.fTitleAlpha * 255f);

                this.menu.fFontAlpha += (1f - this.menu.fFontAlpha) * 0.1f;
                if (this.menu.fFontAlpha > 0.95f)
                {   this.menu.fFontAlpha = 1f;
                }

                this.menu.clrWhite.A = (byte)(this.menu.fFontAlpha * 255f);
                this.menu.clrGray.A = (byte)(this.menu.fFontAlpha * 255f);
                this.menu.clrBlack.A = (byte)(this.menu.fFontAlpha * 255f);
            }
        }

        /// <summary>
        /// The worker threads only raise these flags. The saved account fields are written here, on
        /// the game thread, where the packet and SaveData are available, and each flag is lowered
        /// after one use.
        /// </summary>
        private void MenuUpdateKluges(ref GamePacket packet)
        {   if (this.menu.bWipeAccountInformation)
            {   packet.GameData.data.sEmail = string.Empty;
                packet.GameData.data.sPassword = string.Empty;
                packet.GameData.data.sUsername = string.Empty;
                packet.GameData.SaveData(ref packet);

                this.menu.bWipeAccountInformation = false;
            }

            // Copies the menu's email, password and username into saved data and writes it out, so
            // the next registration screen built from saved data shows the new step.
            if (this.menu.bSaveAccountInformation)
            {   packet.GameData.data.sEmail = this.menu.sEmail;
                packet.GameData.data.sPassword = this.menu.sPassword;
                packet.GameData.data.sUsername = this.menu.sUsername;
                packet.GameData.SaveData(ref packet);

                this.menu.bSaveAccountInformation = false;
            }

            // Clears only the stored confirmation, so the confirmation prompt returns while the
            // email and username are kept.
            if (this.menu.bWipePasswordInformation)
            {   packet.GameData.data.sPassword = string.Empty;
                packet.GameData.SaveData(ref packet);

                this.menu.bWipePasswordInformation = false;
            }
        }

        /// <summary>
        /// Advances the shared phase by 0.0025 per update and eases the logo scale 2% of the way
        /// toward 1 per update; the scale gets ever closer to 1 without reaching it.
        /// </summary>
        private void UpdateMenuGlossEffects(ref GamePacket packet)
        {   this.menu.fStep += 0.0025f;

            if (menu.fSyletixScale > 1f)
            {   this.menu.fSyletixScale += (1f - this.menu.fSyletixScale) * 0.02f;
            }

            // Light alphas here are in byte units: 64 + 64·sin(phase × 4i) for the left side and ×
            // 3i for the right, so they range from 0 to 128 before the clamp to at least 10. For i
            // = 0 the multiplier is 0, so that pair holds steady at 64.
            for (uint i = 0; i < 3; ++i)
            {   this.menu.fLightAlpha[i] = 64f + (float)Math.Sin(menu.fStep * (4f * i)) * 64f;
                if (this.menu.fLightAlpha[i] < 10f)
                {   this.menu.fLightAlpha[i] = 10f;
                }

                if (this.menu.fLightAlpha[i] > 245f)
                {   this.menu.fLightAlpha[i] = 245f;
                }

                this.menu.clrLight[i].A = (byte)this.menu.fLightAlpha[i];

                this.menu.fLightRightAlpha[i] = 64f + (float)Math.Sin(menu.fStep * (3f * i)) * 64f;
                if (this.menu.fLightRightAlpha[i] < 10f)
                {   this.menu.fLightRightAlpha[i] = 10f;
                }

                if (this.menu.fLightRightAlpha[i] > 245f)
                {   this.menu.fLightRightAlpha[i] = 245f;
                }

                this.menu.clrLightRight[i].A = (byte)this.menu.fLightRightAlpha[i];
            }
        }

        private void FadingOutToMain(ref GamePacket packet)
        {   this.menu.sOptions = new string[3];
            this.menu.sOptions[0] = packet.LocalizedText.Strings[(int)GameString.MAIN_MENU_PLAY];
            this.menu.sOptions[1] = packet.LocalizedText.Strings[(int)GameString.MAIN_MENU_OPTIONS];
            this.menu.sOptions[2] = packet.LocalizedText.Strings[(int)GameString.MAIN_MENU_EXIT];

            this.menu.v2OptionPosition = new Vector2[3];
            for (uint i = 0; i < 3; ++i)
            {   this.menu.v2OptionPosition[i] = new Vector2(160f, 300f + (i * this.menu.fMenuSpacing));
            }

            this.menu.bScroll = false;
            this.menu.iScrollBegins = 0;

            this.menu.v2Input[0] = new Vector2(160f, (576f - 19f - 69f));
            this.menu.v2Input[1] = new Vector2((menu.v2Input[0].X + menu.t2dInput[0].Width + 15f), (576f - 19f - 69f));
            this.menu.v2Input[2] = new Vector2((menu.v2Input[1].X + menu.t2dInput[1].Width + 15f), (576f - 19f - 69f));
            this.menu.v2Input[3] = new Vector2((menu.v2Input[2].X + menu.t2dInput[2].Width + 15f), (576f - 19f - 69f));

            this.menu.iInputOrder[0] = 0;
            this.menu.iInputOrder[1] = 2;
            this.menu.iInputOrder[2] = -1;
            this.menu.iInputOrder[3] = -1;

            this.menu.bNote = false;
        }

        /// <summary>
        /// One row per story level, labelled from 1. Unlocked rows show best turns and best time,
        /// or "?" where no record exists yet. Locked rows show the locked text in column two and
        /// nothing in column three. Columns sit at x 160, 310 and 510 in the same 32-pixel rows.
        /// </summary>
        private void FadingOutToNewGame(ref GamePacket packet)
        {   this.menu.sOptions = new string[GameInfo.STORY_LEVELS];
            this.menu.sScoreColumnTwo = new string[GameInfo.STORY_LEVELS];
            this.menu.sScoreColumnThree = new string[GameInfo.STORY_LEVELS];

            this.menu.v2OptionPosition = new Vector2[GameInfo.STORY_LEVELS];
            this.menu.v2ScoreColumnTwoPosition = new Vector2[GameInfo.STORY_LEVELS];
            this.menu.v2ScoreColumnThreePosition = new Vector2[GameInfo.STORY_LEVELS];

            for (uint i = 0; i < GameInfo.STORY_LEVELS; ++i)
            {   this.menu.sOptions[i] = packet.LocalizedText.Strings[(int)GameString.NEW_GAME_MENU_LEVEL] + " " + (i + 1);

                // Row i is unlocked when iLevelsUnlocked is greater than i, the same test
                // MenuSelectNewGame uses.
                if (packet.GameData.data.iLevelsUnlocked > i)
                {   if (packet.GameData.data.fLeastTurns[i] != null)
                    {   this.menu.sScoreColumnTwo[i] = packet.LocalizedText.Strings[(int)GameString.NEW_GAME_MENU_BEST_TURNS] + ": " + packet.GameData.data.fLeastTurns[i];
                    }

                    else
                    {   this.menu.sScoreColumnTwo[i] = packet.LocalizedText.Strings[(int)GameString.NEW_GAME_MENU_BEST_TURNS] + ": ?";
                    }
 
                    // Best time is rounded to 2 decimals for display, and null means no record.
                    if (packet.GameData.data.fBestTime[i] != null)
                    {   this.menu.sScoreColumnThree[i] = packet.LocalizedText.Strings[(int)GameString.NEW_GAME_MENU_BEST_TIME] + ": " + System.Math.Round((double)packet.GameData.data.fBestTime[i], (2));
                    }

                    else
                    {   this.menu.sScoreColumnThree[i] = packet.LocalizedText.Strings[(int)GameString.NEW_GAME_MENU_BEST_TIME] + ": ?";
                    }
                }

                else
                {   this.menu.sScoreColumnTwo[i] = "<" + packet.LocalizedText.Strings[(int)GameString.NEW_GAME_MENU_LOCKED] + ">";
                    // DrawScrollingMenu recognises locked rows by comparing against this exact
                    // text, so the two must be built the same way.
                    this.menu.sScoreColumnThree[i] = string.Empty;
                }

                this.menu.v2OptionPosition[i] = new Vector2(160f, 300f + (i * this.menu.fMenuSpacing));
                this.menu.v2ScoreColumnTwoPosition[i] = new Vector2(160f + 150f, 300f + (i * this.menu.fMenuSpacing));
                this.menu.v2ScoreColumnThreePosition[i] = new Vector2(160f + 350f, 300f + (i * this.menu.fMenuSpacing));
            }

            // This is the only menu built here that scrolls, so its five-row window applies.
            this.menu.bScroll = true;
            this.menu.iScrollBegins = 0;

            this.menu.v2Input[0] = new Vector2(160f, (576f - 19f - 69f));
            this.menu.v2Input[1] = new Vector2((menu.v2Input[0].X + menu.t2dInput[0].Width + 15f), (576f - 19f - 69f));
            this.menu.v2Input[2] = new Vector2((menu.v2Input[1].X + menu.t2dInput[2].Width + 15f), (576f - 19f - 69f));
            this.menu.v2Input[3] = new Vector2((menu.v2Input[2].X + menu.t2dInput[3].Width + 15f), (576f - 19f - 69f));

            this.menu.iInputOrder[0] = 0;
            this.menu.iInputOrder[1] = 2;
            this.menu.iInputOrder[2] = 3;
            this.menu.iInputOrder[3] = -1;
        }

        private void FadingOutToHighScores(ref GamePacket packet)
        {   // total up high score
            // The shown total is the sum of the stored time and turn scores over every level slot
            // up to MAX_LEVELS.
            this.menu.fHighScore = 0;
            for (uint i = 0; i < GameInfo.MAX_LEVELS; ++i)
            {   this.menu.fHighScore += (packet.GameData.data.fTimeScore[i] + packet.GameData.data.fTurnScore[i]);
            }

            // set up options list
            this.menu.sOptions = new string[1];
            this.menu.sOptions[0] = packet.LocalizedText.Strings[(int)GameString.HIGH_SCORE_MENU_PLEASE_WAIT];

            // don't bother scrolling
            this.menu.bScroll = false;
            this.menu.iScrollBegins = 0;
            this.menu.iSelected = 0;

            // give some controls for allowing people to navigate around
            this.menu.v2Input[0] = new Vector2(160f, (576f - 19f - 69f));
            this.menu.v2Input[1] = new Vector2((menu.v2Input[0].X + menu.t2dInput[0].Width + 15f), (576f - 19f - 69f));
            this.menu.v2Input[2] = new Vector2((menu.v2Input[1].X + menu.t2dInput[3].Width + 15f), (576f - 19f - 69f));
            this.menu.v2Input[3] = new Vector2((menu.v2Input[2].X + menu.t2dInput[1].Width + 15f), (576f - 19f - 69f));

            this.menu.iInputOrder[0] = 3;
            this.menu.iInputOrder[1] = -1;
            this.menu.iInputOrder[2] = -1;
            this.menu.iInputOrder[3] = -1;

            // load up email and wipe the alpha state
            this.menu.sEmail = packet.GameData.data.sEmail;
            this.menu.sPassword = packet.GameData.data.sPassword;

            // start up the data retrieval process online, showing the offline scores first
            menu.webThread = new Thread(new ThreadStart(this.RetrieveHighScores));
            // The request runs in the background while a please-wait line and the escape icon are
            // shown.
            menu.webThread.Start();

            // don't forget important info      
            this.menu.bNote = true;
            this.menu.sNote = packet.LocalizedText.Strings[(int)GameString.HIGH_SCORE_MENU_HINT];
            this.menu.v2NotePosition = new Vector2(400f - this.menu.copyright.MeasureString(this.menu.sNote).X / 2f, packet.TitleSafeArea.Bottom - this.menu.copyright.MeasureString(this.menu.sNote).Y);
        }

        /// <summary>
        /// Five settings rows built from saved data, with up/down, left/right and escape icons.
        /// </summary>
        private void FadingOutToOptions(ref GamePacket packet)
        {   this.menu.sOptions = new string[5];
            this.menu.sOptions[0] = packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_MUSIC_VOLUME] + ": " + (int)(packet.GameData.data.fMusicVolume * 100) + "%";
            this.menu.sOptions[1] = packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_SOUND_EFFECTS_VOLUME] + ": " + (int)(packet.GameData.data.fSoundVolume * 100) + "%";
            this.menu.sOptions[2] = packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_HINTS] + ": " + (packet.GameData.data.bCaptions ? packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_ON] : packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_OFF]);
            this.menu.sOptions[3] = packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_SHADERS] + ": " + (packet.GameData.data.bShaders ? packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_ON] : packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_OFF]);
            this.menu.sOptions[4] = packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_FULLSCREEN] + ": " + (packet.GameData.data.bFullscreen ? packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_ON] : packet.LocalizedText.Strings[(int)GameString.OPTIONS_MENU_OFF]);

            this.menu.v2OptionPosition = new Vector2[5];
            for (uint i = 0; i < 5; ++i)
            {   this.menu.v2OptionPosition[i] = new Vector2(160f, 300f + (i * this.menu.fMenuSpacing));
            }

            this.menu.bScroll = false;
            this.menu.iScrollBegins = 0;

            this.menu.v2Input[0] = new Vector2(160f, (576f - 19f - 69f));
            this.menu.v2Input[1] = new Vector2((menu.v2Input[0].X + menu.t2dInput[0].Width + 15f), (576f - 19f - 69f));
            this.menu.v2Input[2] = new Vector2((menu.v2Input[1].X + menu.t2dInput[1].Width + 15f), (576f - 19f - 69f));
            this.menu.v2Input[3] = new Vector2((menu.v2Input[2].X + menu.t2dInput[3].Width + 15f), (576f - 19f - 69f));

            this.menu.iInputOrder[0] = 0;
            this.menu.iInputOrder[1] = 1;
            this.menu.iInputOrder[2] = 3;
            this.menu.iInputOrder[3] = -1;
        }

        /// <summary>
        /// Two rows, registration and bonus levels, with up/down, enter and escape icons.
        /// </summary>
        private void FadingOutToExtra(ref GamePacket packet)
        {   this.menu.sOptions = new string[2];
            this.menu.sOptions[0] = packet.LocalizedText.Strings[(int)GameString.EXTRAS_MENU_REGISTER];
            this.menu.sOptions[1] = packet.LocalizedText.Strings[(int)GameString.EXTRAS_MENU_PLAY_DOWNLOADABLE];

            this.menu.v2OptionPosition = new Vector2[3];
            for (uint i = 0; i < 2; ++i)
            {   this.menu.v2OptionPosition[i] = new Vector2(160f, 300f + (i * this.menu.fMenuSpacing));
            }

            this.menu.bScroll = false;
            this.menu.iScrollBegins = 0;

            this.menu.v2Input[0] = new Vector2(160f, (576f - 19f - 69f));
            this.menu.v2Input[1] = new Vector2((menu.v2Input[0].X + menu.t2dInput[0].Width + 15f), (576f - 19f - 69f));
            this.menu.v2Input[2] = new Vector2((menu.v2Input[1].X + menu.t2dInput[2].Width + 15f), (576f - 19f - 69f));
            this.menu.v2Input[3] = new Vector2((menu.v2Input[2].X + menu.t2dInput[3].Width + 15f), (576f - 19f - 69f));

            this.menu.iInputOrder[0] = 0;
            this.menu.iInputOrder[1] = 2;
            this.menu.iInputOrder[2] = 3;
            this.menu.iInputOrder[3] = -1;
        }

        /// <summary>
        /// Shows a please-wait line and fetches the bonus level list in the background.
        /// </summary>
        private void FadingOutToBonusLevels(ref GamePacket packet)
        {   this.menu.sOptions = new string[1];
            this.menu.sOptions[0] = packet.LocalizedText.Strings[(int)GameString.HIGH_SCORE_MENU_PLEASE_WAIT];

            this.menu.bScroll = false;
            this.menu.iScrollBegins = 0;
            this.menu.iSelected = 0;

            this.menu.v2Input[0] = new Vector2(160f, (576f - 19f - 69f));
            this.menu.v2Input[1] = new Vector2((menu.v2Input[0].X + menu.t2dInput[0].Width + 15f), (576f - 19f - 69f));
            this.menu.v2Input[2] = new Vector2((menu.v2Input[1].X + menu.t2dInput[3].Width + 15f), (576f - 19f - 69f));
            this.menu.v2Input[3] = new Vector2((menu.v2Input[2].X + menu.t2dInput[1].Width + 15f), (576f - 19f - 69f));

            this.menu.iInputOrder[0] = 3;
            this.menu.iInputOrder[1] = -1;
            this.menu.iInputOrder[2] = -1;
            this.menu.iInputOrder[3] = -1;

            this.menu.webThread = new Thread(new ThreadStart(RetrieveDownloadableLevels));
            this.menu.webThread.Start();
        }

        /// <summary>
        /// Builds the registration screen for the first saved field that is still empty. A prompt
        /// has four rows: the question in row 0, typed text in row 1 with row 1 selected, and blank
        /// rows after. Once all three fields are saved, five rows summarise them instead. The
        /// password check also treats null as empty.
        /// </summary>
        private void FadingOutToRegisterAccount(ref GamePacket packet)
        {   // build action list
            if (packet.GameData.data.sEmail == string.Empty)
            {   this.menu.sOptions = new string[4];
                this.menu.sOptions[0] = packet.LocalizedText.Strings[(int)GameString.REGISTER_ENTER_EMAIL] + ":";
                this.menu.sOptions[1] = string.Empty;
                this.menu.sOptions[2] = string.Empty;
                this.menu.sOptions[3] = string.Empty;

                this.menu.v2Input[0] = new Vector2(160f, (576f - 19f - 69f));
                this.menu.v2Input[1] = new Vector2((menu.v2Input[0].X + menu.t2dInput[2].Width + 15f), (576f - 19f - 69f));
                this.menu.v2Input[2] = new Vector2((menu.v2Input[1].X + menu.t2dInput[3].Width + 15f), (576f - 19f - 69f));
                this.menu.v2Input[3] = new Vector2((menu.v2Input[2].X + menu.t2dInput[0].Width + 15f), (576f - 19f - 69f));

                this.menu.iInputOrder[0] = 2;
                this.menu.iInputOrder[1] = 3;
                this.menu.iInputOrder[2] = -1;
                this.menu.iInputOrder[3] = -1;

                // Row 1 is the input row that MenuCheckAccountRegistration appends to.
                this.menu.iSelected = 1;
            }

            else if (packet.GameData.data.sUsername == string.Empty)
            {   this.menu.sOptions = new string[4];
                this.menu.sOptions[0] = packet.LocalizedText.Strings[(int)GameString.REGISTER_ENTER_USERNAME] + ":";
                this.menu.sOptions[1] = string.Empty;
                this.menu.sOptions[2] = string.Empty;
                this.menu.sOptions[3] = string.Empty;

                this.menu.v2Input[0] = new Vector2(160f, (576f - 19f - 69f));
                this.menu.v2Input[1] = new Vector2((menu.v2Input[0].X + menu.t2dInput[2].Width + 15f), (576f - 19f - 69f));
                this.menu.v2Input[2] = new Vector2((menu.v2Input[1].X + menu.t2dInput[3].Width + 15f), (576f - 19f - 69f));
                this.menu.v2Input[3] = new Vector2((menu.v2Input[2].X + menu.t2dInput[0].Width + 15f), (576f - 19f - 69f));

                this.menu.iInputOrder[0] = 2;
                this.menu.iInputOrder[1] = 3;
                this.menu.iInputOrder[2] = -1;
                this.menu.iInputOrder[3] = -1;

                this.menu.iSelected = 1;
            }

            else if (packet.GameData.data.sPassword == string.Empty || packet.GameData.data.sPassword == null)
            {   this.menu.sOptions = new string[4];
                // The confirmation prompt uses the same four-row layout.
                this.menu.sOptions[0] = packet.LocalizedText.Strings[(int)GameString.REGISTER_ENTER_CONFIRMATION] + ":";
                this.menu.sOptions[1] = string.Empty;
                this.menu.sOptions[2] = string.Empty;
                this.menu.sOptions[3] = string.Empty;

                this.menu.v2Input[0] = new Vector2(160f, (576f - 19f - 69f));
                this.menu.v2Input[1] = new Vector2((menu.v2Input[0].X + menu.t2dInput[2].Width + 15f), (576f - 19f - 69f));
                this.menu.v2Input[2] = new Vector2((menu.v2Input[1].X + menu.t2dInput[3].Width + 15f), (576f - 19f - 69f));
                this.menu.v2Input[3] = new Vector2((menu.v2Input[2].X + menu.t2dInput[0].Width + 15f), (576f - 19f - 69f));

                this.menu.iInputOrder[0] = 2;
                this.menu.iInputOrder[1] = 3;
                this.menu.iInputOrder[2] = -1;
                this.menu.iInputOrder[3] = -1;

                this.menu.iSelected = 1;
            }

            else
            {   this.menu.sOptions = new string[5];
                // Summary of the saved account, with the selection moved to the empty last row.
                this.menu.sOptions[0] = packet.LocalizedText.Strings[(int)GameString.REGISTER_SUCCESS];
                this.menu.sOptions[1] = packet.LocalizedText.Strings[(int)GameString.REGISTER_EMAIL] + ": " + packet.GameData.data.sEmail;
                this.menu.sOptions[2] = packet.LocalizedText.Strings[(int)GameString.REGISTER_USERNAME] + ": " + packet.GameData.data.sUsername;
                this.menu.sOptions[3] = packet.LocalizedText.Strings[(int)GameString.REGISTER_CONFIRMATION] + ": " + packet.GameData.data.sPassword;
                this.menu.sOptions[4] = string.Empty;

                this.menu.v2Input[0] = new Vector2(160f, (576f - 19f - 69f));
                this.menu.v2Input[1] = new Vector2((menu.v2Input[0].X + menu.t2dInput[0].Width + 15f), (576f - 19f - 69f));
                this.menu.v2Input[2] = new Vector2((menu.v2Input[1].X + menu.t2dInput[2].Width + 15f), (576f - 19f - 69f));
                this.menu.v2Input[3] = new Vector2((menu.v2Input[2].X + menu.t2dInput[3].Width + 15f), (576f - 19f - 69f));

                this.menu.iInputOrder[0] = 3;
                this.menu.iInputOrder[1] = -1;
                this.menu.iInputOrder[2] = -1;
                this.menu.iInputOrder[3] = -1;

                this.menu.iSelected = 4; // to the return!
            }

            // build up position list
            this.menu.v2OptionPosition = new Vector2[5];
            // The position array is rebuilt with five entries, which covers both the four-row and
            // five-row layouts.
            for (uint i = 0; i < 5; ++i)
            {   this.menu.v2OptionPosition[i] = new Vector2(160f, 300f + (i * this.menu.fMenuSpacing));
            }

            this.menu.bScroll = false;
            this.menu.iScrollBegins = 0;
        }


        /// <summary>
        /// Draws the background in its own batch, then one batch for the logo, lights, titles,
        /// options, bottom line and control icons, in that order.
        /// </summary>
        private void DrawMenu(ref GamePacket packet)
        {   this.DrawMenuBackground(ref packet);

            packet.SpriteBatch.Begin();
            // The logo and every light share origin (0, 0) and fSyletixScale, so they grow and
            // shrink together from the top-left corner.
            packet.SpriteBatch.Draw(this.menu.t2dSyletix, Vector2.Zero, null, Color.White, 0f, Vector2.Zero, this.menu.fSyletixScale, SpriteEffects.None, 1f);
            for (uint i = 0; i < 3; ++i)
            {   packet.SpriteBatch.Draw(menu.t2dLight[i], Vector2.Zero, null, menu.clrLight[i], 0f, Vector2.Zero, this.menu.fSyletixScale, SpriteEffects.None, 1f);
                packet.SpriteBatch.Draw(menu.t2dLightRight[i], Vector2.Zero, null, menu.clrLightRight[i], 0f, Vector2.Zero, this.menu.fSyletixScale, SpriteEffects.None, 1f);
            }

            // Both titles use the title colour, so they fade in together.
            packet.SpriteBatch.Draw(this.menu.t2dTitle, this.menu.v2TitlePosition, this.menu.clrTitle);
            packet.SpriteBatch.Draw(this.menu.t2dTitleNightmare, this.menu.v2TitleNightmarePosition, this.menu.clrTitle);

            if (this.menu.bScroll)
            {   DrawScrollingMenu(ref packet);
            }

            else
            {   DrawNonScrollingMenu(ref packet);
            }

            DrawNoteOrCopyright(ref packet);

            this.DrawMenuControls(ref packet);

            packet.SpriteBatch.End();
        }

        /// <summary>
        /// When shaders are on in saved data and not turned off by bKillShaders, the background is
        /// drawn through the first pass of the loaded effect. Otherwise it is drawn plainly. The
        /// shaded path only works because the batch uses Immediate sort mode, which sends the
        /// sprite to the device during Draw, while the pass is still active.
        /// </summary>
        private void DrawMenuBackground(ref GamePacket packet)
        {   if (packet.GameData.data.bShaders && packet.bKillShaders == false)
            {   packet.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);
                // The effect gets the same phase as the lights, so the background animates in step
                // with them.
                this.menu.effect.Parameters["fStep"].SetValue(this.menu.fStep);
                this.menu.effect.Parameters["fLightning"].SetValue(0f);
                this.menu.effect.Begin(SaveStateMode.SaveState);

                this.menu.effect.Techniques[0].Passes[0].Begin();
                packet.SpriteBatch.Draw(this.menu.t2dBackground, new Rectangle(0, 0, (int)GameInfo.SCREEN_WIDTH, (int)GameInfo.SCREEN_HEIGHT), Color.White);
                packet.SpriteBatch.End();
                this.menu.effect.Techniques[0].Passes[0].End();

                this.menu.effect.End(); 
            }

            else
            {   packet.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);
                // Plain path: the same full-screen background without the effect.
                packet.SpriteBatch.Draw(this.menu.t2dBackground, new Rectangle(0, 0, (int)GameInfo.SCREEN_WIDTH, (int)GameInfo.SCREEN_HEIGHT), Color.White);
                packet.SpriteBatch.End();
            }
        }

        /// <summary>
        /// Draws the five-row window from iScrollBegins, shifted up by spacing × iScrollBegins so
        /// the first visible row lands at y 300. For example, with the window at 3, row 3 is drawn
        /// at 300 + 96 - 96 = 300. Every row gets a black shadow, then white if selected (and not
        /// fading in) or the red-tinted gray otherwise.
        /// </summary>
        private void DrawScrollingMenu(ref GamePacket packet)
        {   for (uint i = 0; i < this.menu.sOptions.Length; ++i)
            {   if (i >= this.menu.iScrollBegins && i <= (this.menu.iScrollBegins + 4))
                {   packet.SpriteBatch.DrawString(this.menu.font, this.menu.sOptions[i], this.menu.v2OptionPosition[i] - new Vector2(0f, (this.menu.fMenuSpacing * this.menu.iScrollBegins)) + this.menu.v2Offset, this.menu.clrBlack, 0f, Vector2.Zero, new Vector2(1f, 1f), SpriteEffects.None, 1f);

                    // In the level list, score columns are shown only for the selected row and for
                    // locked rows. Unlocked rows that are not selected show only their label.
                    if (this.menu.type == MenuType.NEW_GAME)
                    {   // the unlocked level marker might need to be highlighted
                        // A shadow is drawn under the columns that will be drawn on top below.
                        if ((this.menu.type == MenuType.NEW_GAME && i == this.menu.iSelected && this.menu.state != MenuState.FADING_IN) || this.menu.sScoreColumnTwo[i] == "<" + packet.LocalizedText.Strings[(int)GameString.NEW_GAME_MENU_LOCKED] + ">")
                        {   packet.SpriteBatch.DrawString(this.menu.font, this.menu.sScoreColumnTwo[i], this.menu.v2ScoreColumnTwoPosition[i] - new Vector2(0f, (this.menu.fMenuSpacing * this.menu.iScrollBegins)) + this.menu.v2Offset, this.menu.clrBlack, 0f, Vector2.Zero, new Vector2(1f, 1f), SpriteEffects.None, 1f);
                            packet.SpriteBatch.DrawString(this.menu.font, this.menu.sScoreColumnThree[i], this.menu.v2ScoreColumnThreePosition[i] - new Vector2(0f, (this.menu.fMenuSpacing * this.menu.iScrollBegins)) + this.menu.v2Offset, this.menu.clrBlack, 0f, Vector2.Zero, new Vector2(1f, 1f), SpriteEffects.None, 1f);
                        }
                    }

                    // During FADING_IN no row is highlighted, because the input is not yet live.
                    if (i == this.menu.iSelected && this.menu.state != MenuState.FADING_IN)
                    {   packet.SpriteBatch.DrawString(this.menu.font, this.menu.sOptions[i], this.menu.v2OptionPosition[i] - new Vector2(0f, (this.menu.fMenuSpacing * this.menu.iScrollBegins)), this.menu.clrWhite, 0f, Vector2.Zero, new Vector2(1f, 1f), SpriteEffects.None, 1f);

                        if (this.menu.type == MenuType.NEW_GAME)
                        {   packet.SpriteBatch.DrawString(this.menu.font, this.menu.sScoreColumnTwo[i], this.menu.v2ScoreColumnTwoPosition[i] - new Vector2(0f, (this.menu.fMenuSpacing * this.menu.iScrollBegins)), this.menu.clrWhite, 0f, Vector2.Zero, new Vector2(1f, 1f), SpriteEffects.None, 1f);
                            packet.SpriteBatch.DrawString(this.menu.font, this.menu.sScoreColumnThree[i], this.menu.v2ScoreColumnThreePosition[i] - new Vector2(0f, (this.menu.fMenuSpacing * this.menu.iScrollBegins)), this.menu.clrWhite, 0f, Vector2.Zero, new Vector2(1f, 1f), SpriteEffects.None, 1f);
                        }
                    }

                    else
                    {   packet.SpriteBatch.DrawString(this.menu.font, this.menu.sOptions[i], this.menu.v2OptionPosition[i] - new Vector2(0f, this.menu.fMenuSpacing * this.menu.iScrollBegins), this.menu.clrGray, 0f, Vector2.Zero, new Vector2(1f, 1f), SpriteEffects.None, 1f);
                        // Locked rows get their locked text in the unselected colour.
                        if (this.menu.type == MenuType.NEW_GAME && this.menu.sScoreColumnTwo[i] == "<" + packet.LocalizedText.Strings[(int)GameString.NEW_GAME_MENU_LOCKED] + ">")
                        {   packet.SpriteBatch.DrawString(this.menu.font, this.menu.sScoreColumnTwo[i], this.menu.v2ScoreColumnTwoPosition[i] - new Vector2(0f, (this.menu.fMenuSpacing * this.menu.iScrollBegins)), this.menu.clrGray, 0f, Vector2.Zero, new Vector2(1f, 1f), SpriteEffects.None, 1f);
                            packet.SpriteBatch.DrawString(this.menu.font, this.menu.sScoreColumnThree[i], this.menu.v2ScoreColumnThreePosition[i] - new Vector2(0f, (this.menu.fMenuSpacing * this.menu.iScrollBegins)), this.menu.clrGray, 0f, Vector2.Zero, new Vector2(1f, 1f), SpriteEffects.None, 1f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws every non-null row at its fixed position, with no window or shift.
        /// </summary>
        private void DrawNonScrollingMenu(ref GamePacket packet)
        {   for (uint i = 0; i < this.menu.sOptions.Length; ++i)
            {   if (this.menu.sOptions[i] != null)
                {   packet.SpriteBatch.DrawString(this.menu.font, this.menu.sOptions[i], this.menu.v2OptionPosition[i] + this.menu.v2Offset, this.menu.clrBlack, 0f, Vector2.Zero, new Vector2(1f, 1f), SpriteEffects.None, 1f);

                    if (i == this.menu.iSelected && this.menu.state != MenuState.FADING_IN)
                    {   packet.SpriteBatch.DrawString(this.menu.font, this.menu.sOptions[i], this.menu.v2OptionPosition[i], this.menu.clrWhite, 0f, Vector2.Zero, new Vector2(1f, 1f), SpriteEffects.None, 1f);
                    }

                    else
                    {   packet.SpriteBatch.DrawString(this.menu.font, this.menu.sOptions[i], this.menu.v2OptionPosition[i], this.menu.clrGray, 0f, Vector2.Zero, new Vector2(1f, 1f), SpriteEffects.None, 1f);
                    }
                }
            }
        }

        /// <summary>
        /// Draws each slot's icon as chosen by iInputOrder and skips slots holding -1. Using
        /// clrWhite makes the icons fade with the menu text.
        /// </summary>
        private void DrawMenuControls(ref GamePacket packet)
        {   for (uint i = 0; i < 4; ++i)
            {   if (menu.iInputOrder[i] != -1)
                {   packet.SpriteBatch.Draw(menu.t2dInput[menu.iInputOrder[i]], menu.v2Input[i], menu.clrWhite);
                }
            }
        }

        /// <summary>
        /// Each line is drawn as a black shadow one pixel off and then in white.
        /// </summary>
        private void DrawNoteOrCopyright(ref GamePacket packet)
        {   if (this.menu.bNote)
            {   packet.SpriteBatch.DrawString(this.menu.copyright, this.menu.sNote, this.menu.v2NotePosition + this.menu.v2Offset, Color.Black);
                packet.SpriteBatch.DrawString(this.menu.copyright, this.menu.sNote, this.menu.v2NotePosition, Color.White);
            }

            else
            {   packet.SpriteBatch.DrawString(this.menu.copyright, this.menu.sCopyright, this.menu.v2CopyrightPosition + this.menu.v2Offset, Color.Black);
                packet.SpriteBatch.DrawString(this.menu.copyright, this.menu.sCopyright, this.menu.v2CopyrightPosition, Color.White);
            }
        }

        /**    
        **    level
        **/
        private void InitializeLevel(ref GamePacket packet, uint iLevel)
        {   level.camera = new Camera();
            // Builds a level from its number: camera, effects, the cube that loads the map, player
            // and HUD. It then starts level music and ambience, and takes the map's push blocks,
            // spiders and classmate for the per-update loops.
            level.effect = new SpecialEffects(ref packet);

            this.level.iLevel = iLevel;
            // -1 means no follow-up has been chosen yet. EndLevel sends a -1 back to the menu.
            this.level.iNextLevel = -1;
            this.level.cube = new GameCube(ref packet, ref this.level.iLevel);
            this.level.player = new Player(ref packet);
            this.level.hud = new HUD(ref packet);

            this.level.bLevelFinished = false;
            // Start of the level clock. EndLevel subtracts this and the paused time to get the
            // played time.
            this.level.dStartTime = packet.TotalMS();

            packet.Audio.PlayMusic(GameAudioEngine.GameMusic.LEVEL);
            packet.Audio.PlayAmbience();

            // These lists and this entry come from the map the cube loaded, and RunLevel updates
            // them directly.
            this.level.pushblocks = this.level.cube.map.pushblock;
            this.level.spiders = this.level.cube.map.spider;
            this.level.classmate = this.level.cube.map.classmate;
        }

        /// <summary>
        /// Runs the level until it is marked finished, and from then on runs EndLevel on every
        /// update.
        /// </summary>
        private void UpdateLevel(ref GamePacket packet)
        {   if (!this.level.bLevelFinished)
            {   RunLevel(ref packet);
            }

            else
            {   EndLevel(ref packet);
            }
        }

        /// <summary>
        /// Effects first, then the HUD on top.
        /// </summary>
        private void DrawLevel(ref GamePacket packet)
        {   this.level.effect.Draw(ref packet);
            this.level.hud.Draw(ref packet);
        }

        /// <summary>
        /// Game objects update only while the level is not paused and the player's alpha is above
        /// 0.5. The HUD and the pause check run on every update, so the pause screen keeps working.
        /// On level 0, standing on quad 0 with the first rotation at 0 and x between 192 and 326.4
        /// re-shows control 0 whenever it has faded below 0.1.
        /// </summary>
        private void RunLevel(ref GamePacket packet)
        {   if (this.level.bPaused == false && packet.Scene.level.player.fAlpha > 0.5f)
            {   this.level.effect.Update(ref packet);
                this.level.cube.Update(ref packet);
                this.level.player.Update(ref packet);

                // Each push block runs its pre-step and its post-step back to back before the next
                // block starts.
                for (int i = 0; i < this.level.pushblocks.Count; ++i)
                {   this.level.pushblocks[i].PreUpdate(ref packet);
                    this.level.pushblocks[i].PostUpdate(ref packet);
                }

                this.level.camera.Update(ref packet);
                // Updates every spider as part of setting the spider volume.
                this.UpdateSpiderVolume(ref packet);

                // The classmate is optional, so levels without one skip it.
                if (this.level.classmate != null)
                {   level.classmate.Update(ref packet);
                }

                // show the final remaining scenario control for level 0
                if (this.level.iLevel == 0 && this.level.player.iQuad == 0 && (int)this.level.cube.map.fRotation[0] == 0)
                {   if (this.level.player.v2Position.X > 192f && this.level.player.v2Position.X < (192f + 134.4f) && level.cube.map.control[0].fAlpha < 0.1f)
                    {   this.level.cube.map.control[0].fAlpha = 1f;
                    }
                }

                // show hidden button in level 1
                if (this.level.iLevel == 1 && (int)this.level.cube.map.fRotation[0] == 0)
                {   if (level.player.v2Position.X > (126.75f) && level.player.v2Position.X < ((126.75f) + 126.7f) && level.player.v2Position.Y > (126.75f) && level.player.v2Position.Y < ((126.75f) + 126.7f))
                    {   if (this.level.cube.map.control[3].fAlpha < 0.1f)
                        {   this.level.cube.map.control[3].fAlpha = 1f;
                        }

                        // Level 1 hint chain, while the player stands in the square from 126.75 to
                        // 253.45 on both axes. Control 3 is re-shown whenever it falls below 0.1.
                        // Control 2 appears only while control 3 is fading through 0.1 to 0.3. In
                        // an update where control 3 is re-shown it is at 1, so control 2 waits
                        // until control 3 fades again.
                        if (this.level.cube.map.control[3].fAlpha < 0.3f && this.level.cube.map.control[2].fAlpha < 0.1f)
                        {   level.cube.map.control[2].fAlpha = 1f;
                        }
                    }
                }
            }

            // The HUD updates even while paused or while the player is faint.
            level.hud.Update(ref packet);

            // Checked last, so a pause starts from the next update on.
            this.LevelPause(ref packet);
        }

        /// <summary>
        /// Runs on every update after the level finishes and keeps the scene fading out. A next
        /// level with success leads to stats. Played time there is (now - start - paused) / 1000;
        /// for example (95000 - 10000 - 5000) / 1000 = 80 seconds. A next level without success
        /// reloads that level, and -1 returns to the menu.
        /// </summary>
        private void EndLevel(ref GamePacket packet)
        {   state = SceneState.FADING_OUT;
            // The nextType check makes the stats snapshot happen once, so the time is not measured
            // again during the fade.
            if (level.iNextLevel > -1)
            {   if (level.bLevelSuccess)
                {   if (nextType != SceneType.STATS)
                    {   packet.Stats.fTime = (float)(packet.TotalMS() - packet.Scene.level.dStartTime - packet.Scene.level.dPauseTime) / 1000f;
                        // Turns come from the level's own counter.
                        packet.Stats.fTurns = this.level.iTurns;
                        this.sNextFile = Convert.ToString(this.level.iNextLevel);
                        this.nextType = SceneType.STATS;
                    }
                }

                else
                {   this.sNextFile = Convert.ToString(this.level.iNextLevel);
                    // Without success, the level named by iNextLevel is loaded straight away, with
                    // no stats screen.
                    this.nextType = SceneType.LEVEL;
                }
            }

            else
            {   this.sNextFile = Convert.ToString(this.level.iNextLevel);
                // The -1 goes into sNextFile as "-1". InitializeMenu ignores the file.
                this.nextType = SceneType.MENU;
            }

            // Ambience stops once the level has ended.
            packet.Audio.StopAmbience();
        }

        private void LevelPause(ref GamePacket packet)
        {   if (Keyboard.GetState().IsKeyDown(Keys.Escape) || GamePad.GetState(0).Buttons.Start == ButtonState.Pressed)
            {   if (this.level.bStartButtonArmed == false && this.level.bPaused == false)
                {   this.level.hud.ResetPause(ref packet);

                    // Escape or Start pauses once per press. bStartButtonArmed stays true while
                    // the key is held, so a held key cannot pause again until it is released.
                    this.level.bPaused = true;
                    this.level.bStartButtonArmed = true;
                    // The pause start time is recorded for the paused-time total that EndLevel
                    // subtracts.
                    this.level.dPauseStart = packet.TotalMS();
                }
            }
         
            else
            {   this.level.bStartButtonArmed = false;
            }
        }

        /// <summary>
        /// Finds the nearest spider's sound distance and moves the volume one step toward the
        /// target set by that distance, then clamps it to 0..1. For example, a spider at 80 gives a
        /// target of 0.4, so a volume of 0.35 becomes 0.36. Once at the target, the volume steps up
        /// and down around it. With no spiders the distance stays at MaxValue and the volume falls
        /// to 0.
        /// </summary>
        private void UpdateSpiderVolume(ref GamePacket packet)
        {   this.level.fLeastDistance = float.MaxValue;

            // Each spider updates here as well as reporting its distance.
            for (int i = 0; i < level.spiders.Count; ++i)
            {   this.level.spiders[i].Update(ref packet);

                if (this.level.spiders[i].fSoundDistance < level.fLeastDistance)
                {   this.level.fLeastDistance = this.level.spiders[i].fSoundDistance;
                }
            }

            // Within range, the volume steps up while below (200 - distance) / 300 and down
            // otherwise.
            if (level.fLeastDistance < SPIDER_LEAST_DISTANCE)
            {   if (level.fSpiderVolume < (SPIDER_LEAST_DISTANCE - this.level.fLeastDistance) / 300)
                {   this.level.fSpiderVolume += SPIDER_VOLUME_INCR;
                }

                else
                {   this.level.fSpiderVolume -= SPIDER_VOLUME_INCR;
                }
            }

            else
            {   this.level.fSpiderVolume -= SPIDER_VOLUME_INCR;
            }

            // Clamps, so the steps never push the volume outside 0..1.
            if (this.level.fSpiderVolume < 0f)
            {   this.level.fSpiderVolume = 0f; 
            }

            if (this.level.fSpiderVolume > 1f)
            {   this.level.fSpiderVolume = 1f;
            }

            // Passes the result to the audio engine on every running update.
            packet.Audio.SpiderVolume(ref packet, level.fSpiderVolume);
        }

        /**    
        **    Stats
        **/
        private void InitializeStats(ref GamePacket packet, uint iLevel)
        {   this.sNextFile = Convert.ToString(iLevel);
            // Builds the stats screen for level number iLevel. Records are read at index iLevel -
            // 1, so iLevel must be at least 1. The order matters: scores are computed before the
            // strings that show them, and titles are placed before the blocks that are measured
            // from them.
            this.LoadBackgroundImage(ref packet, iLevel);
            // All text colours start transparent and are revealed block by block.
            this.SetColorArrays();
            this.stats.font = packet.Content.Load<SpriteFont>("Fonts//hud");
            this.stats.title = packet.Content.Load<SpriteFont>("Fonts//pause");
            // UpdateStats treats any state whose integer value is below 3 as a block index to fade
            // in, so the screen starts with block 0.
            this.stats.state = StatState.TIME_BEGIN;

            // Fills packet.Stats with the time, turn and total scores from the played time and
            // turns.
            this.ComputeScores(ref packet);

            // create the static text and locations
            this.LoadStringsAndPositions(ref packet, iLevel);

            // general disposables
            this.stats.v2Offset = new Vector2(TEXT_OFFSET);

            // Enter and up/down icons, shared with the menu.
            this.stats.t2dAccept = packet.Content.Load<Texture2D>("Textures//menu_enter");
            this.stats.t2dSelect = packet.Content.Load<Texture2D>("Textures//menu_adjust-vert");

            // Enter icon in the bottom-right corner: 800 - width - 20 across and 600 - height - 15
            // down. The up/down icon sits 20 pixels to its left.
            this.stats.v2AcceptPosition = new Vector2(800 - stats.t2dAccept.Width - 20f, 600 - stats.t2dAccept.Height - 15f);
            this.stats.v2SelectPosition = new Vector2(stats.v2AcceptPosition.X - stats.t2dSelect.Width - 20f, 600 - stats.t2dSelect.Height - 15f);
        }

        /// <summary>
        /// Picks one of three backgrounds by level band: (iLevel - 1) / 12, capped at 2. Levels 1
        /// to 12 give 0, 13 to 24 give 1, and 25 and up give 2; for example, level 40 gives 39 / 12
        /// = 3, capped to 2.
        /// </summary>
        private void LoadBackgroundImage(ref GamePacket packet, uint iLevel)
        {   int iVal = (int)(iLevel - 1) / 12;
            if (iVal > 2)
            {   iVal = 2;
            }

            this.stats.t2dBackground = packet.Content.Load<Texture2D>("Textures//transition_" + iVal);
        }

        /// <summary>
        /// One alpha and three colours per block: block 0 is time, block 1 is turns, block 2 is the
        /// score and record notes.
        /// </summary>
        private void SetColorArrays()
        {   this.stats.fAlpha = new float[3];
            this.stats.clrBlack = new Color[3];
            this.stats.clrRed = new Color[3];
            this.stats.clrWhite = new Color[3];

            for (uint i = 0; i < 3; ++i)
            {   this.stats.fAlpha[i] = 0f;
                this.stats.clrBlack[i] = Color.Black;
                this.stats.clrRed[i] = new Color(new Vector3(190f / 255f, 20f / 255f, 20f / 255f));
                this.stats.clrWhite[i] = Color.White;
            }

            // Applies the zero alphas, so nothing shows on the first frame.
            this.UpdateStatColors();
        }

        /// <summary>
        /// The time score is (target time - played time) × 100, with both rounded to 2 decimals and
        /// a floor of 0. With target 60 and time 42.25 that gives 17.75 × 100 = 1775.
        /// </summary>
        private void ComputeScores(ref GamePacket packet)
        {   packet.Stats.fTimeScore = (float)(Math.Round(packet.Stats.fTargetTime, 2) - Math.Round(packet.Stats.fTime, 2)) * 100f;
            if (packet.Stats.fTimeScore < 0)
            {   packet.Stats.fTimeScore = 0f;
            }

            // The turn score is (target turns + 1 - turns taken) × 1000, with a floor of 0. Target
            // 10 with 8 turns gives 3000, and 11 or more turns gives 0.
            packet.Stats.fTurnScore = (packet.Stats.iTargetTurns + 1f - packet.Stats.fTurns) * 1000f;
            if (packet.Stats.fTurnScore < 0)
            {   packet.Stats.fTurnScore = 0f;
            }

            // Each part is truncated before they are added, so the example totals 4775.
            packet.Stats.fTotalScore = (int)packet.Stats.fTimeScore + (int)packet.Stats.fTurnScore;
        }

        /// <summary>
        /// Four titles: time, turns, score, and the continue heading above the choices.
        /// </summary>
        private void LoadTitleStrings(ref GamePacket packet)
        {   // load the strings
            this.stats.sTitle = new string[4];
            // Time is rounded to whole seconds. Math.Round rounds halves to even, so 42.5 shows as
            // 42.
            this.stats.sTitle[0] = packet.LocalizedText.Strings[(int)GameString.STATS_TIME] + ": " + Math.Round(packet.Stats.fTime);
            this.stats.sTitle[1] = packet.LocalizedText.Strings[(int)GameString.STATS_TURNS] + ": " + packet.Stats.fTurns;
            this.stats.sTitle[2] = packet.LocalizedText.Strings[(int)GameString.STATS_SCORE] + ": " + Math.Round(packet.Stats.fTotalScore);
            this.stats.sTitle[3] = packet.LocalizedText.Strings[(int)GameString.STATS_CONTINUE];
        }

        /// <summary>
        /// Label lines for the three blocks. When a best time or best turns record exists, four
        /// labels are shown (allowed, best, points, record). Otherwise two labels and a blank line
        /// are shown.
        /// </summary>
        private void LoadLeftText(ref GamePacket packet, uint iLevel)
        {   // load stat strings
            this.stats.sTextLeft = new string[3];
            // Null means this level has no saved best time yet.
            if (packet.GameData.data.fBestTime[iLevel - 1] != null)
            {   this.stats.sTextLeft[0] = packet.LocalizedText.Strings[(int)GameString.STATS_TIME_ALLOWED] + ":\n"
                                        + packet.LocalizedText.Strings[(int)GameString.STATS_BEST_TIME] + ":\n"    
                                        + packet.LocalizedText.Strings[(int)GameString.STATS_POINTS] + ":\n"    
                                        + packet.LocalizedText.Strings[(int)GameString.STATS_RECORD] + ":\n";
            }

            else
            {   this.stats.sTextLeft[0] = packet.LocalizedText.Strings[(int)GameString.STATS_TIME_ALLOWED] + ":\n"    
                                        + packet.LocalizedText.Strings[(int)GameString.STATS_POINTS] + ":\n\n";
            }

            // sNextFile was set from iLevel in InitializeStats, so this index matches iLevel - 1.
            if (packet.GameData.data.fLeastTurns[Convert.ToUInt16(this.sNextFile) - 1] != null)
            {   this.stats.sTextLeft[1] = packet.LocalizedText.Strings[(int)GameString.STATS_TURNS_ALLOWED] + ":\n"    
                                        + packet.LocalizedText.Strings[(int)GameString.STATS_BEST_TURNS] + ":\n"    
                                        + packet.LocalizedText.Strings[(int)GameString.STATS_POINTS] + ":\n"    
                                        + packet.LocalizedText.Strings[(int)GameString.STATS_RECORD] + ":\n";
            }

            else
            {   this.stats.sTextLeft[1] = packet.LocalizedText.Strings[(int)GameString.STATS_TURNS_ALLOWED] + ":\n"    
                                        + packet.LocalizedText.Strings[(int)GameString.STATS_POINTS] + ":\n\n";
            }

            // Block 2 starts as null and gets a line for each score that beats the stored one. +=
            // on null gives just the added text.
            if (packet.Stats.fTimeScore > packet.GameData.data.fTimeScore[iLevel - 1])
            {   this.stats.sTextLeft[2] = packet.LocalizedText.Strings[(int)GameString.STATS_NEW_BEST_TIME] + "\n";
            }

            if (packet.Stats.fTurnScore > packet.GameData.data.fTurnScore[iLevel - 1])
            {   this.stats.sTextLeft[2] += packet.LocalizedText.Strings[(int)GameString.STATS_NEW_BEST_TURNS];
            }

            // When neither score is a new best, block 2 shows the replay hint instead.
            if (this.stats.sTextLeft[2] == null)
            {   this.stats.sTextLeft[2] = packet.LocalizedText.Strings[(int)GameString.STATS_REPLAY_HINT];
            }
        }

        /// <summary>
        /// Value lines that line up one-to-one with the label lines. Block 2 has no values.
        /// </summary>
        private void LoadRightText(ref GamePacket packet, uint iLevel)
        {   this.stats.sTextRight = new string[3];
            // Stored best time is shown to 2 decimals, while target and points are rounded to
            // whole numbers.
            if (packet.GameData.data.fBestTime[iLevel - 1] != null)
            {   this.stats.sTextRight[0] = Math.Round(packet.Stats.fTargetTime) + "\n"
                                         + Math.Round((double)packet.GameData.data.fBestTime[iLevel - 1], 2) + "\n"
                                         + Math.Round(packet.Stats.fTimeScore) + "\n"
                                         + Math.Round(packet.GameData.data.fTimeScore[iLevel - 1]);
            }

            else
            {   this.stats.sTextRight[0] = Math.Round(packet.Stats.fTargetTime) + "\n"
                                         + Math.Round(packet.Stats.fTimeScore);
            }

            // Best turns is nullable and is cast to int for display.
            if (packet.GameData.data.fLeastTurns[Convert.ToUInt16(this.sNextFile) - 1] != null)
            {   this.stats.sTextRight[1] = packet.Stats.iTargetTurns + "\n"
                                         + (int)packet.GameData.data.fLeastTurns[Convert.ToUInt16(this.sNextFile) - 1] + "\n"
                                         + Math.Round(packet.Stats.fTurnScore) + "\n" 
                                         + Math.Round(packet.GameData.data.fTurnScore[iLevel - 1]);
            }

            else
            {   this.stats.sTextRight[1] = packet.Stats.iTargetTurns + "\n"
                                         + Math.Round(packet.Stats.fTurnScore, 0);
            }

            this.stats.sTextRight[2] = string.Empty;
        }

        /// <summary>
        /// Choices: next level, replay, quit to menu, in that order. EndWaitUpdate acts on these
        /// indices.
        /// </summary>
        private void LoadOptionsText(ref GamePacket packet)
        {   this.stats.sOption = new string[3];
            this.stats.sOption[0] = packet.LocalizedText.Strings[(int)GameString.STATS_NEXT];
            this.stats.sOption[1] = packet.LocalizedText.Strings[(int)GameString.STATS_REPLAY];
            this.stats.sOption[2] = packet.LocalizedText.Strings[(int)GameString.STATS_QUIT];
        }

        /// <summary>
        /// Three blocks 150 pixels apart from the title-safe top, plus the continue heading at a
        /// fixed y of 465.
        /// </summary>
        private void LoadTitlePositions(ref GamePacket packet)
        {   this.stats.v2TitlePosition = new Vector2[4];
            this.stats.v2TitlePosition[0] = new Vector2(STATS_TEXT_LEFT_X, packet.TitleSafeArea.Top + 20);
            this.stats.v2TitlePosition[1] = new Vector2(STATS_TEXT_LEFT_X, packet.TitleSafeArea.Top + 170);
            this.stats.v2TitlePosition[2] = new Vector2(STATS_TEXT_LEFT_X, packet.TitleSafeArea.Top + 320); 
            this.stats.v2TitlePosition[3] = new Vector2(STATS_TEXT_LEFT_X, 465);    
        }

        /// <summary>
        /// Each text block starts 10 pixels above the bottom of its measured title.
        /// </summary>
        private void LoadLeftPositions(ref GamePacket packet)
        {   this.stats.v2TextLeftPosition = new Vector2[3];
            this.stats.v2TextLeftPosition[0] = new Vector2(STATS_TEXT_LEFT_X, (this.stats.v2TitlePosition[0].Y + this.stats.title.MeasureString(this.stats.sTitle[0]).Y) - FROM_TITLE_OFFSET);
            this.stats.v2TextLeftPosition[1] = new Vector2(STATS_TEXT_LEFT_X, (this.stats.v2TitlePosition[1].Y + this.stats.title.MeasureString(this.stats.sTitle[1]).Y) - FROM_TITLE_OFFSET);
            this.stats.v2TextLeftPosition[2] = new Vector2(STATS_TEXT_LEFT_X, (this.stats.v2TitlePosition[2].Y + this.stats.title.MeasureString(this.stats.sTitle[2]).Y) - FROM_TITLE_OFFSET);
        }

        private void LoadRightPositions(ref GamePacket packet)
        {   this.stats.v2TextRightPosition = new Vector2[3];
            this.stats.v2TextRightPosition[0] = new Vector2(STATS_TEXT_RIGHT_X, (this.stats.v2TitlePosition[0].Y + this.stats.title.MeasureString(this.stats.sTitle[0]).Y) - FROM_TITLE_OFFSET);
            this.stats.v2TextRightPosition[1] = new Vector2(STATS_TEXT_RIGHT_X, (this.stats.v2TitlePosition[1].Y + this.stats.title.MeasureString(this.stats.sTitle[1]).Y) - FROM_TITLE_OFFSET);
            this.stats.v2TextRightPosition[2] = new Vector2(STATS_TEXT_RIGHT_X, (this.stats.v2TitlePosition[2].Y + this.stats.title.MeasureString(this.stats.sTitle[2]).Y) - FROM_TITLE_OFFSET);
        }

        /// <summary>
        /// The three choices start under the continue heading and are 22 pixels apart.
        /// </summary>
        private void LoadOptionsPositions() 
        {   this.stats.v2Option = new Vector2[3];
            for (uint i = 0; i < 3; ++i)
            {   this.stats.v2Option[i] = new Vector2(STATS_TEXT_LEFT_X, (this.stats.v2TitlePosition[3].Y + this.stats.title.MeasureString(this.stats.sTitle[3]).Y - FROM_TITLE_OFFSET) + (i * 22f));
            }
        }

        /// <summary>
        /// Titles must come before the left and right positions, which measure them, and before the
        /// choice positions, which use title 3.
        /// </summary>
        private void LoadStringsAndPositions(ref GamePacket packet, uint iLevel)
        {   LoadTitleStrings(ref packet);
            LoadTitlePositions(ref packet);
            LoadLeftText(ref packet, iLevel);
            LoadLeftPositions(ref packet);
            LoadRightText(ref packet, iLevel);
            LoadRightPositions(ref packet);
            LoadOptionsText(ref packet);
            LoadOptionsPositions();
        }

        /// <summary>
        /// Fades in blocks 0, 1 and 2 in turn, then passes through the wait states, fades block 0
        /// again and waits for a choice. Once the scene fade-out finishes, records are saved and
        /// special cases are checked on every later update.
        /// </summary>
        private void UpdateStats(ref GamePacket packet)
        {   int iStatState = (int)this.stats.state;

            // The state's integer value doubles as the index of the block being revealed.
            if (iStatState < 3)
            {   TimeTurnsBonusUpdate(ref iStatState);
            }

            else if (this.stats.state == StatState.BONUS_WAIT)
            {   BonusWaitUpdate(ref packet);
            }

            else if (this.stats.state == StatState.END_BEGIN)
            {   EndBeginUpdate(ref packet);
            }

            else if (this.stats.state == StatState.END)
            {   EndUpdate();
            }

            else if (this.stats.state == StatState.END_WAIT)
            {   EndWaitUpdate(ref packet); 
            }

            // Copies the three alphas into the colours on every update.
            this.UpdateStatColors();

            // Saving comes before the special-case check, which may change sNextFile, so records
            // are stored under the number used for display.
            if (this.bFinished)
            {   this.UpdateSavedData(ref packet);
                this.CheckForSpecialEvents();
            }
        }

        /// <summary>
        /// Up and down move the choice once per press. bCanSelectMenuOption re-arms only when all
        /// vertical input is released, using a 0.5 stick threshold to move and a 0.1 dead zone to
        /// re-arm.
        /// </summary>
        private void EndWaitUpdate(ref GamePacket packet)
        {   if (this.stats.bCanSelectMenuOption)
            {   if (   Keyboard.GetState().IsKeyDown(Keys.Up) 
                    || GamePad.GetState(0).DPad.Up == ButtonState.Pressed 
                    || GamePad.GetState(0).ThumbSticks.Left.Y > 0.5f
                   )
                {   this.stats.iSelected = this.stats.iSelected - 1;
                    packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.HIGHLIGHT);
                    this.stats.bCanSelectMenuOption = false;
                }

                else if (   Keyboard.GetState().IsKeyDown(Keys.Down) 
                         || GamePad.GetState(0).DPad.Down == ButtonState.Pressed
                         || GamePad.GetState(0).ThumbSticks.Left.Y < -0.5f
                        )
                {   this.stats.iSelected = this.stats.iSelected + 1;
                    packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.HIGHLIGHT);
                    this.stats.bCanSelectMenuOption = false;
                }
            }

            // Re-arm check: every key and D-pad direction up and the stick back near centre.
            if (    Keyboard.GetState().IsKeyUp(Keys.Up) && Keyboard.GetState().IsKeyUp(Keys.Down)
                &&  GamePad.GetState(0).DPad.Up == ButtonState.Released && GamePad.GetState(0).DPad.Down == ButtonState.Released
                &&  GamePad.GetState(0).ThumbSticks.Left.Y < 0.1f && GamePad.GetState(0).ThumbSticks.Left.Y > -0.1f
               )
            {   this.stats.bCanSelectMenuOption = true;
            }

            // Selection wraps between 0 and 2.
            if (this.stats.iSelected > 2)
            {   this.stats.iSelected = 0;
            }

            if (this.stats.iSelected < 0)
            {   this.stats.iSelected = 2;
            }

            // The first Enter or A locks in the choice through stats.bFinished, so a held key
            // cannot pick again during the fade.
            if (Keyboard.GetState().IsKeyDown(Keys.Enter) || GamePad.GetState(0).Buttons.A == ButtonState.Pressed)
            {   if (!this.stats.bFinished)
                {   switch (this.stats.iSelected)
                    {   case 0:
                        this.stats.bFinished = true;
                        this.state = SceneState.FADING_OUT;
                        // Next goes to the level named in sNextFile while that number is below
                        // STORY_LEVELS, and to the menu otherwise.
                        if (System.Convert.ToUInt16(this.sNextFile) < GameInfo.STORY_LEVELS)
                        {   this.nextType = SceneType.LEVEL;
                        }

                        else
                        {   this.nextType = SceneType.MENU;
                        }
                        break;

                        // Replay sets bReplay, so CheckForSpecialEvents changes sNextFile before
                        // the next screen is built.
                        case 1:
                        this.stats.bFinished = true;
                        this.stats.bReplay = true;
                        this.state = SceneState.FADING_OUT;
                        this.nextType = SceneType.LEVEL;
                        break;

                        case 2:
                        this.stats.bFinished = true;
                        this.state = SceneState.FADING_OUT;
                        this.nextType = SceneType.MENU;
                        break;
                    }

                    packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.SELECT);
                }
            }
        }

        /// <summary>
        /// Fades block 0 again by 0.05; since it is already at 1, it normally passes to END_WAIT on
        /// its first update.
        /// </summary>
        private void EndUpdate()
        {   this.stats.fAlpha[0] += 0.05f;
            if (this.stats.fAlpha[0] > 1f)
            {   this.stats.fAlpha[0] = 1f;
                this.stats.state = StatState.END_WAIT;
            }
        }

        /// <summary>
        /// A one-update pass-through between the bonus wait and the end fade.
        /// </summary>
        private void EndBeginUpdate(ref GamePacket packet)
        {   this.stats.state = StatState.END;
        }

        /// <summary>
        /// Another one-update pass-through.
        /// </summary>
        private void BonusWaitUpdate(ref GamePacket packet)
        {   this.stats.state = StatState.END_BEGIN;
        }

        /// <summary>
        /// Raises one block's alpha by 0.05 per update, so each block takes about 20 updates. When
        /// it passes 1, the shared integer is incremented and stored as the new state, so the next
        /// update works on the next block.
        /// </summary>
        private void TimeTurnsBonusUpdate(ref int iStatState)
        {   this.stats.fAlpha[iStatState] += 0.05f;
            if (this.stats.fAlpha[iStatState] > 1f)
            {   this.stats.fAlpha[iStatState] = 1f;
                this.stats.state = (StatState)(++iStatState);
            }
        }

        /// <summary>
        /// Replay turns sNextFile into one less, for example "5" into "4", the number whose records
        /// were just shown. Otherwise "36" goes to the conclusion cutscene instead of a level.
        /// </summary>
        private void CheckForSpecialEvents()
        {   if (this.stats.bReplay)
            {   sNextFile = Convert.ToString(Convert.ToInt16(this.sNextFile) - 1);
                return;
            }

            // "36" as the next number hands off to the conclusion video, which then leads to the
            // menu.
            switch (sNextFile)
            {   case "36":
                sNextFile = "conclusion";
                this.nextType = SceneType.CUTSCENE;
                this.state = SceneState.FADING_OUT;
                break;
            }
        }

        private void UpdateSavedData(ref GamePacket packet)
        {   // first, grab the new, unlocked level
            // The unlock count grows by one only when it is at most this number and the number is
            // below STORY_LEVELS. With 4 unlocked, finishing with number 4 gives 5, while
            // replaying an earlier level leaves the count unchanged.
            uint iNewLevel = Convert.ToUInt16(sNextFile);

            // save the new next level the player is clear to customarily select
            if (packet.GameData.data.iLevelsUnlocked <= iNewLevel && iNewLevel < GameInfo.STORY_LEVELS)
            {   packet.GameData.data.iLevelsUnlocked++;
            }

            // save the player's stat information, if better
            if (packet.Stats.fTimeScore > packet.GameData.data.fTimeScore[iNewLevel - 1])
            {   packet.GameData.data.fTimeScore[iNewLevel - 1] = (int)packet.Stats.fTimeScore;
            }

            // Scores are stored truncated to whole numbers, and only when higher than the stored
            // score.
            if (packet.Stats.fTurnScore > packet.GameData.data.fTurnScore[iNewLevel - 1])
            {   packet.GameData.data.fTurnScore[iNewLevel - 1] = (int)packet.Stats.fTurnScore;
            }

            // Null means no record, so the first result is taken as the best. After that, a result
            // is kept only if lower.
            if (packet.GameData.data.fLeastTurns[iNewLevel - 1] == null)
            {   packet.GameData.data.fLeastTurns[iNewLevel - 1] = packet.Stats.fTurns;
            }

            else
            {   if (packet.Stats.fTurns < packet.GameData.data.fLeastTurns[iNewLevel - 1])
                {   packet.GameData.data.fLeastTurns[iNewLevel - 1] = packet.Stats.fTurns;
                }
            }

            // Best time follows the same null-then-lower rule as best turns.
            if (packet.GameData.data.fBestTime[iNewLevel - 1] == null)
            {   packet.GameData.data.fBestTime[iNewLevel - 1] = packet.Stats.fTime;
            }

            else
            {   if (packet.Stats.fTime < packet.GameData.data.fBestTime[iNewLevel - 1])
                {   packet.GameData.data.fBestTime[iNewLevel - 1] = packet.Stats.fTime;
                }
            }

            // write to disk
            packet.GameData.SaveData(ref packet);
        }

        /// <summary>
        /// Background, then the three info blocks, then the choices, all in one batch.
        /// </summary>
        private void DrawStats(ref GamePacket packet)
        {   packet.SpriteBatch.Begin();
            packet.SpriteBatch.Draw(this.stats.t2dBackground, Vector2.Zero, Color.White);

            DrawStatInfo(ref packet);
            DrawStatMenu(ref packet);

            packet.SpriteBatch.End();
        }

        /// <summary>
        /// The choices use block 0's colours, so they appear as soon as the first block fades in.
        /// </summary>
        private void DrawStatMenu(ref GamePacket packet)
        {   packet.SpriteBatch.DrawString(this.stats.title, this.stats.sTitle[3], this.stats.v2TitlePosition[3] + this.stats.v2Offset, this.stats.clrBlack[0]);
            packet.SpriteBatch.DrawString(this.stats.title, this.stats.sTitle[3], this.stats.v2TitlePosition[3], this.stats.clrWhite[0]);

            for (uint i = 0; i < 3; ++i)
            {   packet.SpriteBatch.DrawString(this.stats.font, this.stats.sOption[i], this.stats.v2Option[i] + this.stats.v2Offset, this.stats.clrBlack[0]);
                // Selected choice in white, the others in red.
                packet.SpriteBatch.DrawString(this.stats.font, this.stats.sOption[i], this.stats.v2Option[i], (i == this.stats.iSelected) ? this.stats.clrWhite[0] : this.stats.clrRed[0]);
            }

            // don't forget input instructions
            packet.SpriteBatch.Draw(this.stats.t2dAccept, this.stats.v2AcceptPosition, this.stats.clrWhite[0]);
            packet.SpriteBatch.Draw(this.stats.t2dSelect, this.stats.v2SelectPosition, this.stats.clrWhite[0]);
        }

        /// <summary>
        /// Each block uses its own alpha, so blocks appear one after another. Each string is drawn
        /// as a shadow and then in white.
        /// </summary>
        private void DrawStatInfo(ref GamePacket packet)
        {   for (uint i = 0; i < 3; ++i)
            {   packet.SpriteBatch.DrawString(this.stats.title, this.stats.sTitle[i], this.stats.v2TitlePosition[i] + this.stats.v2Offset, this.stats.clrBlack[i]);
                packet.SpriteBatch.DrawString(this.stats.title, this.stats.sTitle[i], this.stats.v2TitlePosition[i], this.stats.clrWhite[i]);

                packet.SpriteBatch.DrawString(this.stats.font, this.stats.sTextLeft[i], this.stats.v2TextLeftPosition[i] + this.stats.v2Offset, this.stats.clrBlack[i]);
                packet.SpriteBatch.DrawString(this.stats.font, this.stats.sTextLeft[i], this.stats.v2TextLeftPosition[i], this.stats.clrWhite[i]);

                packet.SpriteBatch.DrawString(this.stats.font, this.stats.sTextRight[i], this.stats.v2TextRightPosition[i] + this.stats.v2Offset, this.stats.clrBlack[i]);
                packet.SpriteBatch.DrawString(this.stats.font, this.stats.sTextRight[i], this.stats.v2TextRightPosition[i], this.stats.clrWhite[i]);
            }

            // don't forget to say what the player can do now
            packet.SpriteBatch.Draw(this.stats.t2dAccept, this.stats.v2AcceptPosition, this.stats.clrWhite[0]);
        }

        /// <summary>
        /// Turns the 0..1 alphas into byte alpha for every colour of each block.
        /// </summary>
        private void UpdateStatColors()
        {   for (uint i = 0; i < 3; ++i)
            {   this.stats.clrBlack[i].A = (byte)(this.stats.fAlpha[i] * 255f);
                this.stats.clrRed[i].A = (byte)(this.stats.fAlpha[i] * 255f);
                this.stats.clrWhite[i].A = (byte)(this.stats.fAlpha[i] * 255f);
            }
        }
        /**
        **    cutscene
        **/
        private void InitializeCutscene(ref GamePacket packet, string sFile)
        {   // set up fonts for on-screen text
            // Loads the video named by sFile and plays it once. "intro" leads to level "0" and
            // "conclusion" leads to the menu, each with its own music. iCaption at -1 means no
            // caption has been shown yet.
            this.cutscene.font = packet.Content.Load<SpriteFont>("Fonts//hud");

            // resource management
            this.cutscene.player = new VideoPlayer();
            this.cutscene.video = packet.Content.Load<Video>("Videos//" + sFile);
            this.cutscene.player.IsLooped = false;
            // IsLooped is false, so the player reaches Stopped at the end, which UpdateCutscene
            // treats as the end of the scene.
            this.cutscene.player.Play(this.cutscene.video);

            // Other names load and play, but leave the caption index and next screen as they were.
            switch (sFile)
            {   case "intro":
                this.cutscene.iCutscene = 0;
                this.sNextFile = "0";
                this.nextType = SceneType.LEVEL;
                packet.Audio.PlayMusic(GameAudioEngine.GameMusic.CUTSCENE_INTRODUCTION);
                break;

                case "conclusion":
                this.cutscene.iCutscene = 1;
                this.sNextFile = "0";
                this.nextType = SceneType.MENU;
                packet.Audio.PlayMusic(GameAudioEngine.GameMusic.CUTSCENE_CONCLUSION);
                break;
            }

            // -1 makes the first caption test in UpdateCutscene match.
            this.cutscene.iCaption = -1;
        }

        /// <summary>
        /// Skipping with a key, or the video ending, starts the fade-out only once the fade-in has
        /// reached IDLE. During the fade-in, presses are ignored.
        /// </summary>
        private void UpdateCutscene(ref GamePacket packet)
        {   if (this.state == SceneState.IDLE)
            {   if (    this.cutscene.player.State == MediaState.Stopped
                    || Keyboard.GetState().IsKeyDown(Keys.Escape) 
                    || Keyboard.GetState().IsKeyDown(Keys.Space)
                    || Keyboard.GetState().IsKeyDown(Keys.Enter)

                    || GamePad.GetState(0).Buttons.A == ButtonState.Pressed
                    || GamePad.GetState(0).Buttons.B == ButtonState.Pressed
                    || GamePad.GetState(0).Buttons.X == ButtonState.Pressed
                    || GamePad.GetState(0).Buttons.Y == ButtonState.Pressed

                    || GamePad.GetState(0).Buttons.Start == ButtonState.Pressed
                   )
                {   this.state = SceneState.FADING_OUT;
                }
            }

            // Caption alpha rises by 0.05 per update while its timer runs. After the timer it is
            // multiplied by 0.9 per update, taking about 66 updates to drop below 0.001, when the
            // caption is hidden.
            if (this.cutscene.bCaption)
            {   if (this.cutscene.dCaptionTimer > packet.TotalMS())
                {   if (this.cutscene.fCaptionAlpha < 1f)
                    {   this.cutscene.fCaptionAlpha += 0.05f;
                    }

                    if (cutscene.fCaptionAlpha > 1f)
                    {   this.cutscene.fCaptionAlpha = 1f;
                    }
                }

                // After the timer, the caption fades out geometrically.
                if (this.cutscene.dCaptionTimer < packet.TotalMS())
                {   this.cutscene.fCaptionAlpha *= 0.90f;
                    if (this.cutscene.fCaptionAlpha < 0.001f)
                    {   this.cutscene.fCaptionAlpha = 0f;
                        this.cutscene.bCaption = false;
                    }
                }

                // Rebuilt on every update so the caption colour always matches its alpha.
                this.cutscene.clrCaption = Color.White;
                this.cutscene.clrCaption.A = (byte)(this.cutscene.fCaptionAlpha * 255f);
            }

            // Captions fire in order: each one waits for the play position to pass its time and
            // for iCaption to equal the previous index, so each fires once. PlayPosition.Seconds
            // is only the seconds part, so captions after one minute also check Minutes; for
            // example, INTRO_11 appears at about 1:02.
            switch (cutscene.iCutscene)
            {   case 0:
                if (this.cutscene.player.PlayPosition.Seconds > 0 && this.cutscene.iCaption == -1)
                {   this.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.INTRO_00], 6000);
                    // Advancing the index lets the next caption's test pass.
                    ++this.cutscene.iCaption;
                }

                if (this.cutscene.player.PlayPosition.Seconds > 7 && this.cutscene.iCaption == 0)
                {   this.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.INTRO_01], 3000);
                    ++this.cutscene.iCaption;
                }

                if (this.cutscene.player.PlayPosition.Seconds > 11 && this.cutscene.iCaption == 1)
                {   this.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.INTRO_02], 6000);
                    ++this.cutscene.iCaption;
                }

                if (this.cutscene.player.PlayPosition.Seconds > 18 && this.cutscene.iCaption == 2)
                {   this.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.INTRO_03], 7000);
                    ++this.cutscene.iCaption;
                }

                if (this.cutscene.player.PlayPosition.Seconds > 26 && this.cutscene.iCaption == 3)
                {   this.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.INTRO_04], 3000);
                    ++this.cutscene.iCaption;
                }

                if (this.cutscene.player.PlayPosition.Seconds > 30 && this.cutscene.iCaption == 4)
                {   this.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.INTRO_05], 5000);
                    ++this.cutscene.iCaption;
                }

                if (this.cutscene.player.PlayPosition.Seconds > 36 && this.cutscene.iCaption == 5)
                {   this.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.INTRO_06], 3000);
                    ++this.cutscene.iCaption;
                }

                if (this.cutscene.player.PlayPosition.Seconds > 39 && this.cutscene.iCaption == 6)
                {   this.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.INTRO_07], 4000);
                    ++this.cutscene.iCaption;
                }

                if (this.cutscene.player.PlayPosition.Seconds > 44 && this.cutscene.iCaption == 7)
                {   this.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.INTRO_08], 3000);
                    ++this.cutscene.iCaption;
                }

                if (this.cutscene.player.PlayPosition.Seconds > 48 && this.cutscene.iCaption == 8)
                {   this.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.INTRO_09], 5000);
                    ++this.cutscene.iCaption;
                }

                if (this.cutscene.player.PlayPosition.Seconds > 54 && this.cutscene.iCaption == 9)
                {   this.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.INTRO_10], 5000);
                    ++this.cutscene.iCaption;
                }

                // Past the first minute, Seconds starts again from 0, hence the added Minutes
                // check.
                if (this.cutscene.player.PlayPosition.Minutes > 0 && this.cutscene.player.PlayPosition.Seconds > 1 && this.cutscene.iCaption == 10)
                {   this.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.INTRO_11], 4500);
                    ++this.cutscene.iCaption;
                }

                if (this.cutscene.player.PlayPosition.Minutes > 0 && this.cutscene.player.PlayPosition.Seconds > 6 && this.cutscene.iCaption == 11)
                {   this.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.INTRO_12], 6000);
                    ++this.cutscene.iCaption;
                }

                if (this.cutscene.player.PlayPosition.Minutes > 0 && this.cutscene.player.PlayPosition.Seconds > 14 && this.cutscene.iCaption == 12)
                {   this.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.INTRO_13], 7000);
                    ++this.cutscene.iCaption;
                }
                break;

                case 1:
                // The conclusion video has its own caption list, starting after one second.
                if (this.cutscene.player.PlayPosition.Seconds > 1 && this.cutscene.iCaption == -1)
                {   this.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CONCLUSION_00], 4000);
                    ++this.cutscene.iCaption;
                }

                if (this.cutscene.player.PlayPosition.Seconds > 6 && this.cutscene.iCaption == 0)
                {   this.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CONCLUSION_01], 7000);
                    ++this.cutscene.iCaption;
                }

                if (this.cutscene.player.PlayPosition.Seconds > 14 && this.cutscene.iCaption == 1)
                {   this.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CONCLUSION_02], 5000);
                    ++this.cutscene.iCaption;
                }

                if (this.cutscene.player.PlayPosition.Seconds > 20 && this.cutscene.iCaption == 2)
                {   this.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CONCLUSION_03], 7000);
                    ++this.cutscene.iCaption;
                }

                if (this.cutscene.player.PlayPosition.Seconds > 28 && this.cutscene.iCaption == 3)
                {   this.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CONCLUSION_04], 4000);
                    ++this.cutscene.iCaption;
                }

                if (this.cutscene.player.PlayPosition.Seconds > 33 && this.cutscene.iCaption == 4)
                {   this.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CONCLUSION_05], 5000);
                    ++this.cutscene.iCaption;
                }

                if (this.cutscene.player.PlayPosition.Seconds > 39 && this.cutscene.iCaption == 5)
                {   this.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CONCLUSION_06], 3000);
                    ++this.cutscene.iCaption;
                }

                if (this.cutscene.player.PlayPosition.Seconds > 43 && this.cutscene.iCaption == 6)
                {   this.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CONCLUSION_07], 4000);
                    ++this.cutscene.iCaption;
                }
                break;
            }
        }

        /// <summary>
        /// Stretches the current video frame over the title-safe area. Captions are drawn only
        /// while one is active and the hints option is on, with the optional first line above the
        /// second.
        /// </summary>
        private void DrawCutscene(ref GamePacket packet)
        {   packet.SpriteBatch.Begin();
            // The frame is fetched every draw, so the picture follows playback.
            packet.SpriteBatch.Draw(this.cutscene.player.GetTexture(), packet.TitleSafeArea, Color.White);

            if (this.cutscene.bCaption && packet.GameData.data.bCaptions)
            {   packet.SpriteBatch.DrawString(this.cutscene.font, this.cutscene.sPreCaption, this.cutscene.v2PreCaptionPosition, this.cutscene.clrCaption);
                packet.SpriteBatch.DrawString(this.cutscene.font, this.cutscene.sCaption, this.cutscene.v2CaptionPosition, this.cutscene.clrCaption);
            }
            packet.SpriteBatch.End();
        }

        /// <summary>
        /// Starts a caption with a timer of dTime milliseconds and a fade-in from 0. A caption
        /// wider than 528 pixels is split in two lines at the last space at or before the middle
        /// character.
        /// </summary>
        private void ShowCaption(ref GamePacket packet, string sCaption, double dTime)
        {   this.cutscene.bCaption = true;
            this.cutscene.sCaption = sCaption;
            this.cutscene.dCaptionTimer = packet.TotalMS() + dTime;
            this.cutscene.fCaptionAlpha = 0f;
            this.cutscene.clrCaption.A = (byte)(this.cutscene.fCaptionAlpha * 255f);

            // The width is measured with the cutscene font to decide on the split.
            float fLength = this.cutscene.font.MeasureString(sCaption).X;
            if (fLength > 528)
            {   int iSpot = this.cutscene.sCaption.Length / 2;
                // Walks left from the middle to a space. For a 40-character caption with a space
                // at index 17, the first line is characters 0 to 16 and the second line starts at
                // the space.
                for (; this.cutscene.sCaption.Substring(iSpot, 1) != " "; iSpot-- ) { }

                this.cutscene.sPreCaption = sCaption.Substring(0, iSpot);
                this.cutscene.sCaption = sCaption.Substring(iSpot, sCaption.Length - iSpot);
                // The first line is centred on x 400 with its bottom at y 574, above the second
                // line.
                this.cutscene.v2PreCaptionPosition = new Vector2(400f - (this.cutscene.font.MeasureString(this.cutscene.sPreCaption).X * 0.50f), 574f - this.cutscene.font.MeasureString(this.cutscene.sPreCaption).Y);
            }

            else
            {   this.cutscene.sPreCaption = string.Empty;
            }

            // The last line, or the only one, is centred on x 400 with its bottom at y 597.
            this.cutscene.v2CaptionPosition = new Vector2(400f - (this.cutscene.font.MeasureString(this.cutscene.sCaption).X * 0.5f), 597f - this.cutscene.font.MeasureString(this.cutscene.sCaption).Y);
        }

        /// <summary>
        /// Background job: posts the saved email, password and summed score as a form, then lists
        /// the reply lines under a first line with the player's own total. On any exception a
        /// single unavailable line is shown instead. The menu fields are read and written only
        /// under lock(this).
        /// </summary>
        private void RetrieveHighScores()
        {   // pause for a skoach
            // The sleep runs on the worker thread, so the menu keeps updating and showing the
            // please-wait line meanwhile.
            Thread.Sleep(250);

            string sData;

            try
            {   // figure out what to send
                sData = string.Empty;

                // The form fields are read under the lock because the game thread can change them.
                lock (this)
                {   sData = "email=" + this.menu.sEmail + "&password=" + this.menu.sPassword + "&score=" + this.menu.fHighScore;
                }

                // set up the web request
                WebRequest webrequest;
                // 5-second timeout. A failure to connect, a timeout or an error reply all end up
                // in the catch.
                webrequest = WebRequest.Create("http://www.mivivia.example/syletix/scores.php");
                webrequest.Timeout = 5000;
                webrequest.ContentType = "application/x-www-form-urlencoded";
                webrequest.Method = "POST";

                byte[] arrSourceData;
                // ASCII bytes, with ContentLength set to match before the body is written.
                arrSourceData = System.Text.Encoding.ASCII.GetBytes(sData);
                webrequest.ContentLength = arrSourceData.Length;
                Stream soStreamReturn;
                soStreamReturn = webrequest.GetRequestStream();
                soStreamReturn.Write(arrSourceData, 0, arrSourceData.Length);
                soStreamReturn.Close();

                StreamReader streamreader;
                streamreader = new StreamReader(webrequest.GetResponse().GetResponseStream());

                // grab all of the content, below the player's own score
                List<string> txtIn;
                txtIn = new List<string>();
                // The player's own total is always the first row.
                txtIn.Add(this.menu.sThread_YourScore + ": " + this.menu.fHighScore);
                while (!streamreader.EndOfStream)
                {   txtIn.Add(streamreader.ReadLine());
                }

                streamreader.Close();

                // make sure execution can happen
                lock (this)
                {   this.menu.sOptions = txtIn.ToArray();
                    // Options and positions are swapped together inside the lock, so DrawMenu
                    // never sees them with different lengths.
                    this.menu.v2OptionPosition = new Vector2[txtIn.Count];
                    for (int i = 0; i < txtIn.Count; ++i)
                    {   this.menu.v2OptionPosition[i] = new Vector2(160f, 300f + (i * this.menu.fMenuSpacing));
                    }
                }
            }

            catch
            {   // make sure execution can happen
                // On failure, a single row tells the player the leaderboard is unavailable.
                lock (this)
                {   this.menu.sOptions = new string[1];
                    this.menu.sOptions[0] = this.menu.sThread_LeaderboardUnavailable;
                }
            }

            // Calling Abort on its own thread raises ThreadAbortException here, which ends the
            // worker.
            this.menu.webThread.Abort();
        }

        /// <summary>
        /// Background job: fetches the bonus list and uses only its line count. Each line becomes a
        /// row labelled "Level" with a number counting on from STORY_LEVELS, so the first bonus row
        /// is STORY_LEVELS + 1. A failure switches to the service-unavailable screen.
        /// </summary>
        private void RetrieveDownloadableLevels()
        {   // pause briefly, just so we're not overly optimistic on retrieving
            // from the site
            Thread.Sleep(250);
            
            // Any exception from the request or the read goes to the catch below.
            try
            {   // set up the web request
                WebRequest webrequest;
                webrequest = WebRequest.Create("http://www.mivivia.example/syletix/bonus.php");
                webrequest.Timeout = 5000;

                WebResponse webresponse;
                // A GET with a 5-second timeout.
                webresponse = webrequest.GetResponse();

                Stream stream;
                stream = webresponse.GetResponseStream();

                StreamReader streamreader;
                streamreader = new StreamReader(stream);

                // grab all of the content
                List<string> txtIn;
                txtIn = new List<string>();
                while (!streamreader.EndOfStream)
                {   txtIn.Add(streamreader.ReadLine());
                }

                streamreader.Close();

                // make sure execution can happen
                lock (this)
                {   // make sure the remote call didn't get mucked up
                    // The reply is applied only if the player is still on the bonus list and not
                    // leaving it, so a late reply cannot overwrite another screen.
                    if (this.menu.type == MenuType.BONUS_LEVELS && this.menu.state != MenuState.FADING_OUT)
                    {   // load up those level titles
                        // Only the count of lines matters for the labels; the line text itself is
                        // not shown.
                        this.menu.sOptions = new string[txtIn.Count];
                        for (uint i = 0; i < txtIn.Count; ++i)
                        {   this.menu.sOptions[i] = this.menu.sThread_Level + " " + (GameInfo.STORY_LEVELS + i + 1);
                        }

                        this.menu.v2OptionPosition = new Vector2[txtIn.Count];
                        for (uint i = 0; i < txtIn.Count; ++i)
                        {   this.menu.v2OptionPosition[i] = new Vector2(160f, 300f + (i * this.menu.fMenuSpacing));
                        }

                        // no scrolling required, most likely
                        if (txtIn.Count > 5)
                        {   this.menu.bScroll = true;
                        }

                        else
                        {   this.menu.bScroll = false;
                        }

                        // More than five rows turn on scrolling, and the window starts at the top.
                        this.menu.iScrollBegins = 0;

                        // no need for logging out of the content stream
                        webresponse.Close();

                        // Icons for a selectable list: up/down, enter, escape.
                        this.menu.v2Input[0] = new Vector2(160f, (576f - 19f - 69f));
                        this.menu.v2Input[1] = new Vector2((menu.v2Input[0].X + menu.t2dInput[0].Width + 15f), (576f - 19f - 69f));
                        this.menu.v2Input[2] = new Vector2((menu.v2Input[1].X + menu.t2dInput[2].Width + 15f), (576f - 19f - 69f));
                        this.menu.v2Input[3] = new Vector2((menu.v2Input[2].X + menu.t2dInput[3].Width + 15f), (576f - 19f - 69f));

                        this.menu.iInputOrder[0] = 0;
                        this.menu.iInputOrder[1] = 2;
                        this.menu.iInputOrder[2] = 3;
                        this.menu.iInputOrder[3] = -1;
                    }
                }
            }

            catch
            {   // make sure execution can happen
                lock (this)
                {   // make sure the remote call didn't get mucked up
                    // The same guard applies before showing the error screen.
                    if (this.menu.type == MenuType.BONUS_LEVELS && this.menu.state != MenuState.FADING_OUT)
                    {   // if the menu failed to load, give the user an idea with
                        // a message indicates so
                        this.menu.type = MenuType.SERVICE_UNAVAILABLE;
                        this.menu.sOptions = new string[2];
                        this.menu.sOptions[0] = this.menu.sThread_BadConnection;
                        this.menu.sOptions[1] = string.Empty;
                        this.menu.v2OptionPosition = new Vector2[2];
                        for (uint i = 0; i < 2; ++i)
                        {   this.menu.v2OptionPosition[i] = new Vector2(160f, 300f + (i * this.menu.fMenuSpacing));
                        }

                        // -1 leaves no row highlighted. CheckUpDown ignores the
                        // service-unavailable screen, so it stays that way.
                        this.menu.iSelected = -1;
                        this.menu.bScroll = false;
                        this.menu.iScrollBegins = 0;

                        this.menu.v2Input[0] = new Vector2(160f, (576f - 19f - 69f));
                        this.menu.v2Input[1] = new Vector2((menu.v2Input[0].X + menu.t2dInput[0].Width + 15f), (576f - 19f - 69f));
                        this.menu.v2Input[2] = new Vector2((menu.v2Input[1].X + menu.t2dInput[2].Width + 15f), (576f - 19f - 69f));
                        this.menu.v2Input[3] = new Vector2((menu.v2Input[2].X + menu.t2dInput[3].Width + 15f), (576f - 19f - 69f));

                        this.menu.iInputOrder[0] = 3;
                        this.menu.iInputOrder[1] = -1;
                        this.menu.iInputOrder[2] = -1;
                        this.menu.iInputOrder[3] = -1;
                    }
                }
            }

            // Ends the worker by aborting its own thread.
            this.menu.webThread.Abort();
        }

        /// <summary>
        /// Background job: downloads the bonus level whose id is the selected row plus one, saves
        /// it as a level file in the user's Personal folder, and fades the scene to that level. Row
        /// 0 becomes id 1 and level number 36.
        /// </summary>
        private void RetrieveLevelByID()
        {   int iLevelID;
            // The id is read before the sleep, from the row that was selected when Enter was
            // pressed.
            iLevelID = this.menu.iSelected + 1;

            // pause briefly, just so we're not overly optimistic on retrieving
            // from the site
            Thread.Sleep(250);

            try
            {   // set up the web request
                WebRequest webrequest;

                // The request is built under the lock, matching the other menu accesses.
                lock (this)
                {   webrequest = WebRequest.Create("http://www.mivivia.example/syletix/bonus.php?id=" + iLevelID);   
                }

                webrequest.Timeout = 5000;

                WebResponse webresponse;
                webresponse = webrequest.GetResponse();

                Stream stream;
                stream = webresponse.GetResponseStream();

                StreamReader streamreader;
                streamreader = new StreamReader(stream);

                // grab all of the content
                List<string> txtIn;
                txtIn = new List<string>();
                while (!streamreader.EndOfStream)
                {   txtIn.Add(streamreader.ReadLine());
                }

                streamreader.Close();

                // This exact first line counts as a failure and is thrown into the general catch.
                // An empty reply makes txtIn[0] throw, with the same result.
                if (txtIn[0] == "An error has occurred.")
                {   throw new System.Exception();
                }

                // write contents to disk
                using (StreamWriter sw = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "//MiviVia//Syletix Saint-Pierre Delacroix//level_" + (35 + iLevelID) + ".xml"))
                {   for (int i = 0; i < txtIn.Count; ++i)
                    {   sw.WriteLine(txtIn[i]);
                    }
                }

                // make sure execution can happen
                lock (this)
                {   // make sure the remote call didn't get mucked up
                    // After the file is written, the scene moves to the level only if the player
                    // is still on the bonus list. The level number 35 + id matches the file name
                    // just written.
                    if (this.menu.type == MenuType.BONUS_LEVELS && this.menu.state != MenuState.FADING_OUT)
                    {   this.sNextFile = System.Convert.ToString(35 + iLevelID);
                        this.nextType = SceneType.LEVEL;
                        this.state = SceneState.FADING_OUT;
                        // Abort raises ThreadAbortException inside this try. The empty catch below
                        // takes it, and the runtime raises it again at the end of that catch, so
                        // the thread ends without reaching the error branch.
                        this.menu.webThread.Abort();
                    }
                }
            }

            catch (ThreadAbortException)
            {   // the thread ends itself once the level is on its way: that is no failure
            }

            catch
            {   // make sure execution can happen
                lock (this)
                {   // make sure the remote call didn't get mucked up
                    // The error screen is shown only while still on the bonus list and not fading
                    // out, and while sNextFile is not "36".
                    if (this.menu.type == MenuType.BONUS_LEVELS && this.menu.state != MenuState.FADING_OUT && this.sNextFile != "36")
                    {   // if the menu failed to load, give the user an idea with
                        // a message indicates so
                        this.menu.nextType = this.menu.type = MenuType.SERVICE_UNAVAILABLE;
                        // nextType is set along with type, so a later menu fade does not switch
                        // away from the error screen.
                        this.menu.sOptions = new string[2];
                        this.menu.sOptions[0] = this.menu.sThread_BadConnection;
                        this.menu.sOptions[1] = string.Empty;
                        this.menu.v2OptionPosition = new Vector2[2];
                        for (uint i = 0; i < 2; ++i)
                        {   this.menu.v2OptionPosition[i] = new Vector2(160f, 300f + (i * this.menu.fMenuSpacing));
                        }

                        // No row is highlighted and only the escape icon remains, so Escape is the
                        // way out.
                        this.menu.iSelected = -1;
                        this.menu.bScroll = false;
                        this.menu.iScrollBegins = 0;

                        this.menu.v2Input[0] = new Vector2(160f, (576f - 19f - 69f));
                        this.menu.v2Input[1] = new Vector2((menu.v2Input[0].X + menu.t2dInput[0].Width + 15f), (576f - 19f - 69f));
                        this.menu.v2Input[2] = new Vector2((menu.v2Input[1].X + menu.t2dInput[2].Width + 15f), (576f - 19f - 69f));
                        this.menu.v2Input[3] = new Vector2((menu.v2Input[2].X + menu.t2dInput[3].Width + 15f), (576f - 19f - 69f));

                        this.menu.iInputOrder[0] = 3;
                        this.menu.iInputOrder[1] = -1;
                        this.menu.iInputOrder[2] = -1;
                        this.menu.iInputOrder[3] = -1;
                    }
                }
            }

            // Reached after the error branch; ends the worker.
            this.menu.webThread.Abort();
        }

        /// <summary>
        /// Background job: posts the email and username to create an account. If the first reply
        /// line is "-1", the username was refused: a message is shown and the saved account is
        /// wiped. Any other reply fades to the registration screen and saves the account. An
        /// exception switches to the service-unavailable screen and wipes the account.
        /// </summary>
        private void SubmitUsernameAndEmail()
        {   // pause for a skoach
            Thread.Sleep(250);

            string sData;

            try
            {   // figure out what to send
                // The fields are read under the lock, into a form with no escaping.
                sData = string.Empty;

                lock (this)
                {   sData = "email=" + this.menu.sEmail + "&username=" + this.menu.sUsername;
                }

                // set up the web request
                WebRequest webrequest;
                // A POST with a 5-second timeout, like the score request.
                webrequest = WebRequest.Create("http://www.mivivia.example/syletix/scores.php?action=create");
                webrequest.Timeout = 5000;
                webrequest.ContentType = "application/x-www-form-urlencoded";
                webrequest.Method = "POST";

                byte[] arrSourceData;
                arrSourceData = System.Text.Encoding.ASCII.GetBytes(sData);
                webrequest.ContentLength = arrSourceData.Length;
                Stream soStreamReturn;
                soStreamReturn = webrequest.GetRequestStream();
                soStreamReturn.Write(arrSourceData, 0, arrSourceData.Length);
                soStreamReturn.Close();

                WebResponse webresponse;
                // Any reply line is enough: only the first line is checked below.
                webresponse = webrequest.GetResponse();

                Stream stream;
                stream = webresponse.GetResponseStream();

                StreamReader streamreader;
                streamreader = new StreamReader(stream);

                // grab all of the content
                List<string> txtIn;
                txtIn = new List<string>();
                while (!streamreader.EndOfStream)
                {   txtIn.Add(streamreader.ReadLine());
                }

                streamreader.Close();

                // make sure execution can happen
                lock (this)
                {   // make sure the remote call didn't get mucked up
                    // check for failure
                    if (txtIn[0] == "-1")
                    {   this.menu.sOptions[0] = this.menu.sThread_BadUsername;
                        // On refusal the message replaces row 0 and the wipe flag clears the saved
                        // fields on the next menu update.
                        this.menu.v2OptionPosition[0].X = 160f;
 
                        this.menu.bWipeAccountInformation = true;
                    }

                    // check for success
                    else
                    {   this.menu.type = MenuType.REGISTER_ACCOUNT;
                        // Starts a menu fade-out. MenuUpdateKluges saves the account on the next
                        // update, long before the 44-update fade ends, so a rebuild for
                        // REGISTER_ACCOUNT sees the new step.
                        this.menu.state = MenuState.FADING_OUT;

                        // The menu copies of email, username and password are what get saved.
                        this.menu.bSaveAccountInformation = true;
                    }
                }
            }

            catch
            {   // make sure execution can happen
                lock (this)
                {   // if the menu failed to load, give the user an idea with
                    // a message indicates so
                    this.menu.nextType = this.menu.type = MenuType.SERVICE_UNAVAILABLE;
                    // On failure two rows are shown: the connection message and an empty row.
                    this.menu.sOptions = new string[2];
                    this.menu.sOptions[0] = this.menu.sThread_BadConnection;
                    this.menu.sOptions[1] = string.Empty;
                    this.menu.v2OptionPosition = new Vector2[2];
                    for (uint i = 0; i < 2; ++i)
                    {   this.menu.v2OptionPosition[i] = new Vector2(160f, 300f + (i * this.menu.fMenuSpacing));
                    }

                    // Unlike the bonus error screen, row 1, the empty row, is selected here.
                    this.menu.iSelected = 1;
                    this.menu.bScroll = false;
                    this.menu.iScrollBegins = 0;

                    // Clears the menu copies so MenuSelectRegisterAccount refills them from saved
                    // data, which the wipe flag also clears.
                    this.menu.sEmail = string.Empty;
                    this.menu.sUsername = string.Empty;
                    this.menu.sPassword = string.Empty;

                    // The saved account is wiped on the game thread through the flag.
                    this.menu.bWipeAccountInformation = true;

                    this.menu.v2Input[0] = new Vector2(160f, (576f - 19f - 69f));
                    this.menu.v2Input[1] = new Vector2((menu.v2Input[0].X + menu.t2dInput[0].Width + 15f), (576f - 19f - 69f));
                    this.menu.v2Input[2] = new Vector2((menu.v2Input[1].X + menu.t2dInput[2].Width + 15f), (576f - 19f - 69f));
                    this.menu.v2Input[3] = new Vector2((menu.v2Input[2].X + menu.t2dInput[3].Width + 15f), (576f - 19f - 69f));

                    this.menu.iInputOrder[0] = 3;
                    this.menu.iInputOrder[1] = -1;
                    this.menu.iInputOrder[2] = -1;
                    this.menu.iInputOrder[3] = -1;
                }
            }

            // Re-enables Enter handling and key capture on every path out of the request.
            this.menu.bWait = false;
            // Ends the worker by aborting its own thread.
            this.menu.webThread.Abort();
        }

        /// <summary>
        /// Background job: posts the email and the typed code to check the confirmation. If the
        /// first reply line is "-1", the code was refused and the confirmation prompt returns. Any
        /// other reply fades to the registration screen and saves the account, with the code as the
        /// password. An exception switches to the service-unavailable screen and wipes only the
        /// password.
        /// </summary>
        private void ConfirmPassword()
        {   // pause for a skoach
            Thread.Sleep(250);

            string sData;

            try
            {   // figure out what to send
                // The fields are read under the lock, as in the other posts.
                sData = string.Empty;

                lock (this)
                {   sData = "email=" + this.menu.sEmail + "&password=" + this.menu.sPassword;
                }

                // set up the web request
                WebRequest webrequest;
                webrequest = WebRequest.Create("http://www.mivivia.example/syletix/scores.php?action=validate");
                // A shorter timeout than the other requests: 2.5 seconds.
                webrequest.Timeout = 2500;
                webrequest.ContentType = "application/x-www-form-urlencoded";
                webrequest.Method = "POST";

                byte[] arrSourceData;
                arrSourceData = System.Text.Encoding.ASCII.GetBytes(sData);
                webrequest.ContentLength = arrSourceData.Length;
                Stream soStreamReturn;
                soStreamReturn = webrequest.GetRequestStream();
                soStreamReturn.Write(arrSourceData, 0, arrSourceData.Length);
                soStreamReturn.Close();

                WebResponse webresponse;
                webresponse = webrequest.GetResponse();

                Stream stream;
                stream = webresponse.GetResponseStream();

                StreamReader streamreader;
                streamreader = new StreamReader(stream);

                // grab all of the content
                List<string> txtIn;
                txtIn = new List<string>();
                while (!streamreader.EndOfStream)
                {   txtIn.Add(streamreader.ReadLine());
                }

                streamreader.Close();

                // make sure execution can happen
                lock (this)
                {   // make sure the remote call didn't get mucked up
                    // check for failure
                    if (txtIn[0] == "-1")
                    {   this.menu.sOptions = new string[2];
                        // On refusal, two rows give a warning and an empty input row. Typing works
                        // again once bWait clears, because the list has two rows.
                        this.menu.sOptions[0] = this.menu.sThread_BadConfirmation;
                        this.menu.sOptions[1] = string.Empty;
                        this.menu.v2OptionPosition[0].X = 160f;

                        // Clears the stored confirmation, so the next Enter lands on the
                        // confirmation step again.
                        this.menu.bWipePasswordInformation = true;

                        this.menu.v2Input[0] = new Vector2(160f, (576f - 19f - 69f));
                        this.menu.v2Input[1] = new Vector2((menu.v2Input[0].X + menu.t2dInput[2].Width + 15f), (576f - 19f - 69f));
                        this.menu.v2Input[2] = new Vector2((menu.v2Input[1].X + menu.t2dInput[3].Width + 15f), (576f - 19f - 69f));
                        this.menu.v2Input[3] = new Vector2((menu.v2Input[2].X + menu.t2dInput[0].Width + 15f), (576f - 19f - 69f));

                        this.menu.iInputOrder[0] = 2;
                        this.menu.iInputOrder[1] = 3;
                        this.menu.iInputOrder[2] = -1;
                        this.menu.iInputOrder[3] = -1;

                        // Row 1 is the input row for the next try.
                        this.menu.iSelected = 1;
                    }

                    // check for success
                    else
                    {   this.menu.type = MenuType.REGISTER_ACCOUNT;
                        // The same save-then-rebuild hand-off as the username step. This time the
                        // rebuild finds all three fields set and shows the summary.
                        this.menu.state = MenuState.FADING_OUT;

                        // The menu's sPassword, the typed code, becomes the saved password.
                        this.menu.bSaveAccountInformation = true;
                    }
                }
            }

            catch
            {   // make sure execution can happen
                lock (this)
                {   // if the menu failed to load, give the user an idea with
                    // a message indicates so
                    this.menu.nextType = this.menu.type = MenuType.SERVICE_UNAVAILABLE;
                    // On failure the service-unavailable screen is shown with the same two-row
                    // layout as the username job.
                    this.menu.sOptions = new string[2];
                    this.menu.sOptions[0] = this.menu.sThread_BadConnection;
                    this.menu.sOptions[1] = string.Empty;
                    this.menu.v2OptionPosition = new Vector2[2];
                    for (uint i = 0; i < 2; ++i)
                    {   this.menu.v2OptionPosition[i] = new Vector2(160f, 300f + (i * this.menu.fMenuSpacing));
                    }

                    this.menu.iSelected = 1;
                    this.menu.bScroll = false;
                    this.menu.iScrollBegins = 0;

                    // Only the password is wiped, so a later attempt resumes at the confirmation
                    // step.
                    this.menu.bWipePasswordInformation = true;

                    this.menu.v2Input[0] = new Vector2(160f, (576f - 19f - 69f));
                    this.menu.v2Input[1] = new Vector2((menu.v2Input[0].X + menu.t2dInput[0].Width + 15f), (576f - 19f - 69f));
                    this.menu.v2Input[2] = new Vector2((menu.v2Input[1].X + menu.t2dInput[2].Width + 15f), (576f - 19f - 69f));
                    this.menu.v2Input[3] = new Vector2((menu.v2Input[2].X + menu.t2dInput[3].Width + 15f), (576f - 19f - 69f));

                    this.menu.iInputOrder[0] = 3;
                    this.menu.iInputOrder[1] = -1;
                    this.menu.iInputOrder[2] = -1;
                    this.menu.iInputOrder[3] = -1;
                }
            }

            // Re-enables input and ends the worker, as in SubmitUsernameAndEmail.
            this.menu.bWait = false;
            this.menu.webThread.Abort();
        }
    }
}
