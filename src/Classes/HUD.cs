/*
 * Draws the in-level heads-up display: the level name, turn and time counters with icons, timed
 * captions, map hints, and a pause menu overlay that fades in while the level is paused. The
 * constructor loads every font and texture and fixes all positions from the title-safe area once.
 * Each frame Update must run before Draw: it rebuilds the counter text, sets the fade alpha on the
 * shared colors, moves the hint and reads menu input while paused. Menu choices are not acted on
 * here; they set flags on the level (bPaused, bLevelFinished, iNextLevel, dPauseTime). ResetPause
 * puts the menu back to its start, and ShowCaption starts a caption that Update fades in and later
 * out.
 */
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Syletix.Classes
{
    public class HUD
    {
        #region FIELDS
        /// <summary>
        /// Pixel shift of the black drop-shadow copy drawn under each string; the pause title uses
        /// twice this shift.
        /// </summary>
        private const float TEXT_OFFSET = 2.0f;
        
        private SpriteFont font;
        private SpriteFont pause;
        private SpriteFont bold;

        /// <summary>
        /// Fallback texts; the constructor replaces all four with localized strings.
        /// </summary>
        private string sPause = "Paused";
        private string sContinue = "Continue";
        private string sRestartLevel = "Restart Level";
        private string sQuit = "Quit";

        private Vector2 v2TurnsPosition;
        private Vector2 v2TimePosition;
        private Vector2 v2PausePosition;
        private Vector2 v2ContinuePosition;
        private Vector2 v2RestartLevelPosition;
        private Vector2 v2QuitPosition;
        private Vector2 v2LevelPosition;
        private Vector2 v2Offset;

        private StringBuilder sTurns;
        private StringBuilder sTime;
        private string sLevel;

        /// <summary>
        /// Pause overlay fade, from 0 (hidden) to 1 (fully shown), stepped by 0.05 per Update, so a
        /// full fade takes 20 updates.
        /// </summary>
        private float fAlpha;

        private Rectangle rScreen;
        
        private Texture2D t2dBlack;

        /// <summary>
        /// White tint for the black texture; its alpha, at most 192 of 255, sets how dark the pause
        /// overlay is.
        /// </summary>
        private Color clr;
        private Color clrWhite;
        private Color clrRed;
        private Color clrBlack;
        
        private Texture2D t2dControls;
        private Vector2 v2ControlsPosition;
        private Vector2 v2ControlsOrigin;

        /// <summary>
        /// Highlighted pause menu row: 0 Continue, 1 Restart Level, 2 Quit; SampleUserInput wraps
        /// it within that range.
        /// </summary>
        private int iSelected;
        /// <summary>
        /// Latch for menu movement: cleared after each move and set again only once all up and down
        /// inputs are released, so holding a direction moves just one row.
        /// </summary>
        private bool bCanSelectMenuOption;

        private Texture2D t2dAccept;
        private Texture2D t2dSelect;
        private Vector2 v2AcceptPosition;
        private Vector2 v2SelectPosition;

        private Texture2D t2dTurnIcon;
        private Texture2D t2dTimeIcon;
        private Vector2 v2TurnIconPosition;
        private Vector2 v2TimeIconPosition;
        /// <summary>
        /// Starts at uint.MaxValue so the first RunNormal call sees a change and builds the turns
        /// text.
        /// </summary>
        private uint iLastTurns = uint.MaxValue;
        private uint iLastTime = uint.MaxValue;

        /// <summary>
        /// Factor for the green and blue channels of the turn color; it decays once turns exceed
        /// the target, so the counter drifts from white toward red.
        /// </summary>
        private float fTurnsColor = 1.0f;
        private float fTimeColor = 1.0f;
        private Color clrTurnColor = Color.White;
        private Color clrTimeColor = Color.White;

        private Texture2D t2dPauseIcon;
        private Vector2 v2PauseIconPosition;

        private string sCaption;
        private string sPreCaption;
        private Vector2 v2CaptionPosition;
        private Vector2 v2PreCaptionPosition;
        /// <summary>
        /// Absolute time in milliseconds, on the packet.TotalMS clock, until which the caption
        /// fades in; after it the caption fades out.
        /// </summary>
        private double dCaptionTimer;
        private bool bCaption;
        private Color clrCaption;
        private float fCaptionAlpha;

        private SpriteFont font_hint;
        #endregion
        /// <summary>
        /// Loads fonts, localized menu texts and textures, and lays out every element once;
        /// positions are not recomputed later, even if strings or the safe area change.
        /// </summary>
        public HUD(ref GamePacket packet)
        {
            font = packet.Content.Load<SpriteFont>("Fonts//hud");
            pause = packet.Content.Load<SpriteFont>("Fonts//pause");
            bold = packet.Content.Load<SpriteFont>("Fonts//hud_bold");
            font_hint = packet.Content.Load<SpriteFont>("Fonts//hint");

            sPause = packet.LocalizedText.Strings[(int)GameString.HUD_PAUSED];
            sContinue = packet.LocalizedText.Strings[(int)GameString.HUD_CONTINUE];
            sRestartLevel = packet.LocalizedText.Strings[(int)GameString.HUD_RESTART];
            sQuit = packet.LocalizedText.Strings[(int)GameString.HUD_QUIT];

            v2LevelPosition = new Vector2(packet.TitleSafeArea.Left + 20f, packet.TitleSafeArea.Top + 20f);
            v2TurnsPosition = new Vector2(packet.TitleSafeArea.Left + 50f, packet.TitleSafeArea.Top + 60);
            v2TimePosition = new Vector2(packet.TitleSafeArea.Left + 50f, packet.TitleSafeArea.Top + 95);
            // The pause title is centered on the title-safe center and raised 66 px; the three
            // rows below are each centered by their measured width and spaced 28 px apart (offsets
            // 0, 28, 56).
            v2PausePosition = new Vector2(packet.TitleSafeArea.Center.X - pause.MeasureString(sPause).X/2, packet.TitleSafeArea.Center.Y - pause.MeasureString(sPause).Y/2 - 66);
            v2ContinuePosition = new Vector2(packet.TitleSafeArea.Center.X - font.MeasureString(sContinue).X / 2, packet.TitleSafeArea.Center.Y - font.MeasureString(sContinue).Y/2 + 0);
            v2RestartLevelPosition = new Vector2(packet.TitleSafeArea.Center.X - font.MeasureString(sRestartLevel).X / 2, packet.TitleSafeArea.Center.Y - font.MeasureString(sRestartLevel).Y / 2 + 28);
            v2QuitPosition = new Vector2(packet.TitleSafeArea.Center.X - font.MeasureString(sQuit).X / 2, packet.TitleSafeArea.Center.Y - font.MeasureString(sQuit).Y / 2 + 56);
            v2Offset = new Vector2(TEXT_OFFSET, TEXT_OFFSET);

            t2dBlack = packet.Content.Load<Texture2D>("Textures//black");
            // The overlay rectangle spans the whole screen, not just the title-safe area.
            rScreen = new Rectangle(0, 0, (int)GameInfo.SCREEN_WIDTH, (int)GameInfo.SCREEN_HEIGHT);
            
            clr = Color.White;
            // These alphas hold only until the first Update, which rescales them from fAlpha every
            // frame.
            clr.A = 192;
            clrWhite = Color.White;
            clrWhite.A = 255;
            clrBlack = Color.Black;
            clrBlack.A = 255;
            clrRed = new Color(new Vector3(0.7451f,0.0784f,0.0784f));
            clrRed.A = 255;

            sTurns = new StringBuilder(20);
            sTime = new StringBuilder(20);

            sTurns.Append(string.Empty);
            sTime.Append(string.Empty);

            t2dAccept = packet.Content.Load<Texture2D>("Textures//menu_enter");
            t2dSelect = packet.Content.Load<Texture2D>("Textures//menu_adjust-vert");

            v2AcceptPosition = Vector2.Zero;
            v2SelectPosition = Vector2.Zero;

            t2dTurnIcon = packet.Content.Load<Texture2D>("Textures//arrow");
            t2dTimeIcon = packet.Content.Load<Texture2D>("Textures//clock");

            v2TurnIconPosition = new Vector2(packet.TitleSafeArea.Left + 20f, packet.TitleSafeArea.Top + 60f);
            v2TimeIconPosition = new Vector2(packet.TitleSafeArea.Left + 20f, packet.TitleSafeArea.Top + 95f);

            t2dControls = packet.Content.Load<Texture2D>("Textures//pause_menu");
            v2ControlsPosition = new Vector2(400f, 590f);
            // The origin is the bottom center of the controls image, so that point sits at (400,
            // 590).
            v2ControlsOrigin = new Vector2((float)t2dControls.Width/2, (float)t2dControls.Height);

            t2dPauseIcon = packet.Content.Load<Texture2D>("Textures//menu_pause");
            // Right-aligns the pause icon 20 px inside the title-safe right edge.
            v2PauseIconPosition = new Vector2(packet.TitleSafeArea.Right - 20 - t2dPauseIcon.Width, packet.TitleSafeArea.Top + 20);
        }

        /// <summary>
        /// Order matters: the paused or normal branch moves fAlpha first, and the shared colors are
        /// then rescaled from it in the same update.
        /// </summary>
        public void Update(ref GamePacket packet)
        {
            // The level label is built on the first Update and cached; since sLevel then stays
            // non-null, it is never rebuilt. Index 0 shows as 1.
            if (sLevel == null)
            {
                sLevel = packet.LocalizedText.Strings[(int)GameString.NEW_GAME_MENU_LEVEL] + " " + (packet.Scene.level.iLevel + 1).ToString();
            }
            if (packet.Scene.level.bPaused)
            {
                RunPaused(ref packet);
            }
            else
            {
                RunNormal(ref packet);
            }
            // For example, fAlpha 0.5 gives an overlay alpha of 96 and text alphas of 127 (the
            // byte cast truncates 127.5).
            clr.A = (byte)(fAlpha * 192);
            clrWhite.A = (byte)(fAlpha * 255);
            clrBlack.A = (byte)(fAlpha * 255);
            clrRed.A = (byte)(fAlpha * 255);
            
            UpdateHints(ref packet);
            CheckForExpiredTimeAndTurns(ref packet);

            if (bCaption)
            {
                // The caption alpha rises by 0.05 per update until dCaptionTimer, reaching 1 after
                // 20 updates. After that it is multiplied by 0.9 per update, dropping from 1 below
                // 0.001 after 66 updates, and then the caption is switched off. On the exact
                // deadline, neither branch runs.
                if (dCaptionTimer > packet.TotalMS())
                {
                    if (fCaptionAlpha < 1.0f) { fCaptionAlpha += 0.05f; }
                    if (fCaptionAlpha > 1.0f) { fCaptionAlpha = 1.0f; }
                }

                if (dCaptionTimer < packet.TotalMS())
                {
                    fCaptionAlpha *= 0.9f;
                    if (fCaptionAlpha < .001f) { fCaptionAlpha = 0f; bCaption = false; }
                }

                clrCaption = Color.White;
                clrCaption.A = (byte)(fCaptionAlpha * 255);
            }
        }
        /// <summary>
        /// Everything is drawn in one SpriteBatch pass, and the call order sets the layering: hints
        /// first, then the darkening overlay over them, then level info, caption, pause menu and
        /// controls on top. The menu is drawn every frame but has alpha 0 while not paused.
        /// </summary>
        public void Draw(ref GamePacket packet)
        {
            packet.SpriteBatch.Begin();

            DrawHints(ref packet);
            packet.SpriteBatch.Draw(t2dBlack, rScreen, clr);
            
            DrawLevelInfo(ref packet);

            if (bCaption)
            {
                if (packet.GameData.data.bCaptions)
                {
                    packet.SpriteBatch.DrawString(font, sPreCaption, v2PreCaptionPosition, clrCaption);
                    packet.SpriteBatch.DrawString(font, sCaption, v2CaptionPosition, clrCaption);
                }
            }

            DrawPauseMenu(ref packet);
            // The controls image uses clrWhite, so it fades with the pause overlay.
            packet.SpriteBatch.Draw(t2dControls, v2ControlsPosition, null, clrWhite, 0f, v2ControlsOrigin, 1f, SpriteEffects.None, 1f);

            packet.SpriteBatch.End();
        }

        /// <summary>
        /// Eases the map hint upward toward a resting Y of 600 minus half its text height minus 20,
        /// covering 5% of the remaining distance per update. For example, with a text height of 40
        /// the target is 560, so from Y 600 it moves 2 px. It never moves the hint downward.
        /// </summary>
        private void UpdateHints(ref GamePacket packet)
        {
            if (packet.Scene.level.cube.map.bHint)
            {
                if (packet.Scene.level.cube.map.v2HintPosition.Y > 600 - (packet.Scene.level.cube.map.font_hint.MeasureString(packet.Scene.level.cube.map.sHint).Y / 2) - 20)
                {
                    packet.Scene.level.cube.map.v2HintPosition.Y -= (packet.Scene.level.cube.map.v2HintPosition.Y - (600 - (packet.Scene.level.cube.map.font_hint.MeasureString(packet.Scene.level.cube.map.sHint).Y / 2) - 20)) * .05f;
                }
            }
        }
        /// <summary>
        /// Once a count passes its target, its green and blue channels are multiplied by 0.975 per
        /// update, e.g. about 0.49 (byte 125) after 28 updates. Nothing in this class restores
        /// them.
        /// </summary>
        private void CheckForExpiredTimeAndTurns(ref GamePacket packet)
        {
            if (packet.Scene.level.iTurns > packet.Stats.iTargetTurns)
            {
                fTurnsColor *= 0.975f;
                clrTurnColor.G = clrTurnColor.B = (byte)(fTurnsColor * 255);
            }

            if (!packet.Scene.level.bPaused)
            {
                // Elapsed seconds are now minus start minus the total paused time, over 1000. This
                // is skipped while paused, when dPauseTime does not yet include the current pause.
                if (((float)((packet.TotalMS() - packet.Scene.level.dStartTime) - packet.Scene.level.dPauseTime) / 1000) > packet.Stats.fTargetTime)
                {
                    fTimeColor *= 0.975f;
                    clrTimeColor.G = clrTimeColor.B = (byte)(fTimeColor * 255);
                }           
            }
        }
        /// <summary>
        /// Fades the overlay out and refreshes the counter text, reusing the StringBuilders. The
        /// turns text is rebuilt only when the count changes.
        /// </summary>
        private void RunNormal(ref GamePacket packet)
        {
            fAlpha -= .05f;
            if (fAlpha < 0) { fAlpha = 0; }
            if (packet.Scene.level.iTurns != iLastTurns)
            {
                sTurns.Remove(0, sTurns.Length);
                sTurns.Append(packet.Scene.level.iTurns + "/" + packet.Stats.iTargetTurns);
            }
            iLastTurns = packet.Scene.level.iTurns;
            if (System.Math.Round(((packet.TotalMS() - packet.Scene.level.dStartTime) - packet.Scene.level.dPauseTime) / 1000d, 2) != iLastTime)
            {
                sTime.Remove(0, sTime.Length);
                float fT = (float)((packet.TotalMS() - packet.Scene.level.dStartTime) - packet.Scene.level.dPauseTime) / 1000;
                // Both sides are rounded to whole seconds; e.g. 12.6 s against a 60 s target shows
                // "13/60".
                sTime.Append(System.Math.Round(fT) + "/" + System.Math.Round(packet.Stats.fTargetTime));
            }
        }
        /// <summary>
        /// Fades the overlay in and reads menu input only while paused.
        /// </summary>
        private void RunPaused(ref GamePacket packet)
        {
            fAlpha += .05f;
            if (fAlpha > 1) { fAlpha = 1; }
            SampleUserInput(ref packet);
        }

        /// <summary>
        /// Each string is drawn twice, a black shadow at the offset and then the text; the selected
        /// row is white and the others red.
        /// </summary>
        private void DrawPauseMenu(ref GamePacket packet)
        {
            packet.SpriteBatch.DrawString(pause, sPause, v2PausePosition + (v2Offset*2), clrBlack);
            packet.SpriteBatch.DrawString(pause, sPause, v2PausePosition, clrWhite);

            packet.SpriteBatch.DrawString(font, sContinue, v2ContinuePosition + v2Offset, clrBlack);
            packet.SpriteBatch.DrawString(font, sContinue, v2ContinuePosition, iSelected == 0 ? clrWhite : clrRed);

            packet.SpriteBatch.DrawString(font, sRestartLevel, v2RestartLevelPosition + v2Offset, clrBlack);
            packet.SpriteBatch.DrawString(font, sRestartLevel, v2RestartLevelPosition, iSelected == 1 ? clrWhite : clrRed);

            packet.SpriteBatch.DrawString(font, sQuit, v2QuitPosition + v2Offset, clrBlack);
            packet.SpriteBatch.DrawString(font, sQuit, v2QuitPosition, iSelected == 2 ? clrWhite : clrRed);
        }
        private void DrawLevelInfo(ref GamePacket packet)
        {
            if (sLevel != null)
            {
                packet.SpriteBatch.DrawString(bold, sLevel, v2LevelPosition + v2Offset, Color.Black);
                packet.SpriteBatch.DrawString(bold, sLevel, v2LevelPosition, Color.White);
            }

            packet.SpriteBatch.Draw(t2dTurnIcon, v2TurnIconPosition, clrTurnColor);
            packet.SpriteBatch.DrawString(font, sTurns, v2TurnsPosition + v2Offset, Color.Black);
            packet.SpriteBatch.DrawString(font, sTurns, v2TurnsPosition, clrTurnColor);
            
            packet.SpriteBatch.Draw(t2dTimeIcon, v2TimeIconPosition, clrTimeColor);
            packet.SpriteBatch.DrawString(font, sTime, v2TimePosition + v2Offset, Color.Black);
            packet.SpriteBatch.DrawString(font, sTime, v2TimePosition, clrTimeColor);

            if (packet.GameData.data.bCaptions)
            {
                // The icon's alpha is the inverse of the overlay's, so it fades as the menu
                // appears; overlay alpha 96 gives 1 - 96/255 ≈ 0.62.
                packet.SpriteBatch.Draw(t2dPauseIcon, v2PauseIconPosition, new Color(1f, 1f, 1f, 1f - ((float)clr.A / 255)));
            }
        }
        /// <summary>
        /// Draws with the map's own hint font and colors, and only when the captions setting is on.
        /// </summary>
        private void DrawHints(ref GamePacket packet)
        {
            if (packet.Scene.level.cube.map.bHint)
            {
                if (packet.GameData.data.bCaptions)
                {
                    packet.SpriteBatch.DrawString(packet.Scene.level.cube.map.font_hint, packet.Scene.level.cube.map.sHint, packet.Scene.level.cube.map.v2HintPosition + v2Offset, packet.Scene.level.cube.map.clrBlack);
                    packet.SpriteBatch.DrawString(packet.Scene.level.cube.map.font_hint, packet.Scene.level.cube.map.sHint, packet.Scene.level.cube.map.v2HintPosition, packet.Scene.level.cube.map.clrWhite);
                }
            }
        }

        /// <summary>
        /// Returns the menu to Continue and requires a release before any move. It hides the
        /// overlay colors immediately, so no faded-in frame appears before the next Update.
        /// </summary>
        public void ResetPause(ref GamePacket packet)
        {
            iSelected = 0;
            bCanSelectMenuOption = false;

            fAlpha = 0.0f;
            clr.A = (byte)(fAlpha * 192);
            clrWhite.A = (byte)(fAlpha * 255);
            clrBlack.A = (byte)(fAlpha * 255);
            clrRed.A = (byte)(fAlpha * 255);
        }
        /// <summary>
        /// Polls the keyboard and gamepad 0 directly each update rather than using packet.GamePad.
        /// </summary>
        private void SampleUserInput(ref GamePacket packet)
        {
            if (bCanSelectMenuOption)
            {
                if (Keyboard.GetState().IsKeyDown(Keys.Up) || GamePad.GetState(0).DPad.Up == ButtonState.Pressed || GamePad.GetState(0).ThumbSticks.Left.Y > .5)
                {
                    iSelected--;
                    bCanSelectMenuOption = false;
                    packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.HIGHLIGHT);
                }
                if (Keyboard.GetState().IsKeyDown(Keys.Down) || GamePad.GetState(0).DPad.Down == ButtonState.Pressed || GamePad.GetState(0).ThumbSticks.Left.Y < -.5)
                {
                    iSelected++;
                    bCanSelectMenuOption = false;
                    packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.HIGHLIGHT);
                }
            }
            // Re-arms only when both arrow keys and both D-pad directions are released and the
            // stick is within ±0.1. Stick values between 0.1 and 0.5 neither move the selection
            // nor re-arm it.
            if (Keyboard.GetState().IsKeyUp(Keys.Up) && Keyboard.GetState().IsKeyUp(Keys.Down))
            {
                if (GamePad.GetState(0).DPad.Down == ButtonState.Released && GamePad.GetState(0).DPad.Up == ButtonState.Released)
                {
                    if (GamePad.GetState(0).ThumbSticks.Left.Y > -.1f && GamePad.GetState(0).ThumbSticks.Left.Y < .1f)
                    {
                        bCanSelectMenuOption = true;
                    }
                }
            }

            // Wraps the selection, e.g. moving up from row 0 selects row 2.
            if (iSelected > 2) { iSelected = 0; }
            if (iSelected < 0) { iSelected = 2; }

            if (Keyboard.GetState().IsKeyDown(Keys.Enter) || GamePad.GetState(0).Buttons.A == ButtonState.Pressed)
            {
                switch (iSelected)
                {
                    case 0:
                        // Continue: unpauses the level, arms the A and Start buttons on the player
                        // and level, and adds the length of this pause to dPauseTime so the timer
                        // excludes it.
                        packet.Scene.level.player.bAButtonArmed = true;
                        packet.Scene.level.bPaused = false;
                        packet.Scene.level.bStartButtonArmed = true;
                        packet.Scene.level.dPauseTime += packet.TotalMS() - packet.Scene.level.dPauseStart;
                        break;
                    case 1:
                        // Restart points the next level at the current one before finishing; Quit
                        // finishes without setting iNextLevel, leaving whatever value it already
                        // holds.
                        packet.Scene.level.iNextLevel = (int)packet.Scene.level.iLevel;
                        packet.Scene.level.bLevelFinished = true;
                        break;
                    case 2:
                        packet.Scene.level.bLevelFinished = true;
                        break;
                }
                
                packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.SELECT);
            }
        }
        /// <summary>
        /// dTime is how many milliseconds the caption stays before fading out. Starting a new
        /// caption resets its alpha to 0, so it fades in again.
        /// </summary>
        public void ShowCaption(ref GamePacket packet, string sCaption, double dTime)
        {
            bCaption = true;
            this.sCaption = sCaption;
            dCaptionTimer = packet.TotalMS() + dTime;
            fCaptionAlpha = 0f;
            clrCaption.A = (byte)(fCaptionAlpha * 255);

            // Captions wider than 528 px in the hud font are split into two lines.
            const int iMaxPixels = 528;

            float fSize = font.MeasureString(sCaption).X;
            if (fSize > iMaxPixels)
            {
                // Walks back from the middle to the nearest space and splits there, so the space
                // starts the second line; "aa bb cc dd" splits into "aa bb" and " cc dd". With no
                // space before the middle, the index reaches 0, the first line is empty and the
                // whole text stays on one line.
                int iSplitPoint = sCaption.Length / 2;
                while (iSplitPoint > 0 && sCaption.Substring(iSplitPoint, 1) != " ")
                {
                    iSplitPoint--;
                }
                sPreCaption = sCaption.Substring(0, iSplitPoint);
                this.sCaption = sCaption.Substring(iSplitPoint, sCaption.Length - iSplitPoint);

                // Centers the first line on x = 400, ending 10 px above 584, which places it above
                // the second line.
                v2PreCaptionPosition = new Vector2((400 - (font.MeasureString(sPreCaption).X * .5f)), -10 + 584 - font.MeasureString(sPreCaption).Y);
            }
            else
            {
                sPreCaption = string.Empty;
            }
            // Centers the caption on x = 400 with its bottom edge at y = 597.
            v2CaptionPosition = new Vector2((400 - (font.MeasureString(this.sCaption).X * .5f)), 5 + 592 - font.MeasureString(this.sCaption).Y);
        }
    }
}
