/*
 * Draws a full-screen animated storm background behind the level's cube and drives random
 * lightning. Update advances a shader step value and a lightning intensity that decays each frame,
 * and fires LightningStrike when a randomly scheduled time passes. A strike raises the intensity,
 * speeds up the step and plays one of two thunder cues. Draw first renders the background into an
 * off-screen target, through the cubist shader when shaders are on or as a fading sprite
 * otherwise. It then copies that texture to the screen with the swirl overlay and draws the cube
 * on top.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Syletix.Classes
{
    public class SpecialEffects
    {
        #region Declarations

        /// <summary>
        /// Resting per-update increase of fStep; after a strike, fStepDelta eases back down to this
        /// value.
        /// </summary>
        private const float STEP_MIN = 0.0025f;
        private const float LOUD_THUNDER = 0.6f;
        private const float LIGHTNING_MIN = 0.2f;
        /// <summary>
        /// fLightningStrike is multiplied by this on every Update, so a 0.8 strike becomes 0.76
        /// after one update and drops below 0.2 after 28.
        /// </summary>
        private const float LIGHTNING_DECAY = 0.95f;
        /// <summary>
        /// Range in milliseconds of the random delay before the next strike, passed to Rnd.Next on
        /// the first Update and after each strike.
        /// </summary>
        private const int LIGHTNING_TIME_MIN = 100;
        private const int LIGHTNING_TIME_MAX = 45000;

        private Effect cubist;
        private float fStep;
        /// <summary>
        /// Current per-update increase of fStep; a strike adds to it and Update pulls it back
        /// toward STEP_MIN.
        /// </summary>
        private float fStepDelta = STEP_MIN;
        private bool bFirstUpdate = true;
        private Texture2D t2dBackground;
        /// <summary>
        /// Off-screen surface the background is composed into on each Draw; its texture becomes
        /// t2dFinalBackground.
        /// </summary>
        private RenderTarget2D target;
        private Texture2D t2dFinalBackground;
        private Rectangle rScreen;
        /// <summary>
        /// Lightning intensity, from 0 to just under 1. It is public and feeds both the shader
        /// parameter and the fallback fade.
        /// </summary>
        public float fLightningStrike;
        private double dLightningTimer;

        private SwirlManager swirl;

        #endregion

        #region Constructor
        //------------------------------------------------------------
        // SpecialEffects()
        //
        // Constructor for class SpecialEffects.
        //------------------------------------------------------------
        public SpecialEffects(ref GamePacket packet)
        {
            cubist = packet.Content.Load<Effect>("Shaders//cubist_00");
            t2dBackground = packet.Content.Load<Texture2D>("Textures//background");
            // The target is screen-sized, with one mip level and the device's display format and
            // multisampling.
            target = new RenderTarget2D(packet.Graphics, (int)GameInfo.SCREEN_WIDTH, (int)GameInfo.SCREEN_HEIGHT, 1, packet.Graphics.DisplayMode.Format, packet.Graphics.PresentationParameters.MultiSampleType, packet.Graphics.PresentationParameters.MultiSampleQuality);
            rScreen = new Rectangle(0, 0, (int)GameInfo.SCREEN_WIDTH, (int)GameInfo.SCREEN_HEIGHT);
            swirl = new SwirlManager(ref packet);
        }
        #endregion

        #region Update Method

        //------------------------------------------------------------
        // Update()
        //
        // Updates the special effects.
        //------------------------------------------------------------
        public void Update(ref GamePacket packet)
        {
            if (bFirstUpdate == true)
            {
                // Schedules the first strike 100 to 45000 ms after the time seen on the first
                // Update.
                dLightningTimer = packet.TotalMS() + packet.Rnd.Next(LIGHTNING_TIME_MIN, LIGHTNING_TIME_MAX);
                bFirstUpdate = false;
            }

            if (fStepDelta > STEP_MIN)
            {
                // Removes 10% of the excess above STEP_MIN each update, an easing with no
                // overshoot: 0.1025 becomes 0.0925, then 0.0835, approaching 0.0025.
                fStepDelta -= (fStepDelta - STEP_MIN) * 0.1f;
            }
            fStep += fStepDelta;
            // Decay runs before the strike check, so a new strike reaches Draw at full strength.
            fLightningStrike *= LIGHTNING_DECAY;
            if (dLightningTimer < packet.TotalMS())
            {
                LightningStrike(ref packet);
            }

            swirl.Update(ref packet);
        }
        
        #endregion

        #region Draw Method

        //------------------------------------------------------------
        // Draw()
        //
        // Draws the special effects and the cube.
        //------------------------------------------------------------
        public void Draw(ref GamePacket packet)
        {
            // Composes this frame's background into the render target first, so t2dFinalBackground
            // holds current contents.
            AssembleBackground(ref packet);
            if (packet.Scene.level.cube != null)
            {
                packet.Scene.level.cube.PreDraw(ref packet);
            }
            packet.SpriteBatch.Begin();
            packet.SpriteBatch.Draw(t2dFinalBackground, rScreen, Color.White);
            swirl.Draw(ref packet);
            packet.SpriteBatch.End();
            // SpriteBatch leaves depth testing off and alpha blending and alpha test on, so these
            // states are reset before the 3D cube is drawn.
            packet.Graphics.RenderState.DepthBufferEnable = true;
            packet.Graphics.RenderState.AlphaBlendEnable = false;
            packet.Graphics.RenderState.AlphaTestEnable = false;
            if (packet.Scene.level.cube != null)
            {
                packet.Scene.level.cube.Draw(ref packet);
            }
        }

        #endregion

        #region LightningStrike Method

        private void LightningStrike(ref GamePacket packet)
        {
            // Random intensity in thousandths, raised to at least LIGHTNING_MIN; a roll of 150
            // gives 0.15, which is clamped to 0.2.
            fLightningStrike = packet.Rnd.Next(0, 1000) / 1000f;
            if (fLightningStrike < LIGHTNING_MIN)
            {
                fLightningStrike = LIGHTNING_MIN;
            }
            // Stronger strikes speed up the shader animation more: 0.5 adds 0.05, twenty times
            // STEP_MIN, which Update then eases away.
            fStepDelta += 0.1f * fLightningStrike;
            // 0.6 divides the two cues; exactly 0.6 plays THUNDER_0.
            if (fLightningStrike > LOUD_THUNDER)
            {
                packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.THUNDER_1);
            }
            else
            {
                packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.THUNDER_0);
            }
            dLightningTimer = packet.TotalMS() + packet.Rnd.Next(LIGHTNING_TIME_MIN, LIGHTNING_TIME_MAX);
        }

        #endregion

        #region AssembleBackground Method

        //------------------------------------------------------------
        // AssembleBackground()
        //
        // Renders the background into the render target.
        //------------------------------------------------------------
        private void AssembleBackground(ref GamePacket packet)
        {
            packet.Graphics.SetRenderTarget(0, target);
            // The white clear gives the fallback path its flash, because lowering the sprite's
            // alpha lets more white show through.
            packet.Graphics.Clear(Color.White);
            // The shader path needs both the saved bShaders option on and bKillShaders off;
            // otherwise the sprite fallback runs.
            if (packet.GameData.data.bShaders && !packet.bKillShaders)
            {
                packet.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                cubist.Parameters["fStep"].SetValue(fStep);
                cubist.Parameters["fLightning"].SetValue(fLightningStrike);
                cubist.Begin(SaveStateMode.SaveState);
                cubist.Techniques[0].Passes[0].Begin();
                packet.SpriteBatch.Draw(t2dBackground, rScreen, Color.White);
                // With deferred sorting the sprite is submitted at End, so End must be called
                // while the shader pass is still active.
                packet.SpriteBatch.End();
                cubist.Techniques[0].Passes[0].End();
                cubist.End();
            }
            else
            {
                packet.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                Color clr = Color.White;
                // Alpha falls as intensity rises: 0.5 gives (byte)127.5 = 127, about half opacity
                // over the white clear.
                clr.A = (byte)((1.0f - fLightningStrike) * 255.0f);
                packet.SpriteBatch.Draw(t2dBackground, rScreen, clr);
                packet.SpriteBatch.End();
            }
            // Restores the back buffer before GetTexture reads the finished target contents.
            packet.Graphics.SetRenderTarget(0, null);
            t2dFinalBackground = target.GetTexture();
        }

        #endregion

    }
}
