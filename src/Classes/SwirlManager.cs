/*
 * Animates 30 translucent swirl sprites drifting right across the background. Each swirl gets one
 * random value, fRnd, in the constructor, and that value sets its start point, speed, spin, scale
 * and alpha phase. The constructor then scatters the swirls over 0–800 by 0–600. Update moves,
 * rotates and pulses each swirl, sending it back to its start once X passes 1100. Draw renders
 * every swirl with the shared texture and origin.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;


namespace Syletix.Classes
{
    class SwirlManager
    {
        private const uint MAX_SWIRLS = 30;
        private const float MAX_OFFSCREEN_DIST = 300;
        private const float BASE_ALPHA = 0.075f;
        private const float ALPHA_DISTANCE = 0.1f;
        private const float ALPHA_INCR = 0.001f;


        /// <summary>
        /// Each entry keeps its fRnd for life, so a reset swirl follows the same path again.
        /// </summary>
        private Swirl[] swirl;
        private Texture2D t2dImage;
        private Vector2 v2Origin;


        public SwirlManager(ref GamePacket packet)
        {
            t2dImage = packet.Content.Load<Texture2D>("Textures//swirl");
            // Every swirl rotates and scales about the point one third of the way into the
            // texture.
            v2Origin = new Vector2(t2dImage.Width / 3f, t2dImage.Height / 3f);
            swirl = new Swirl[MAX_SWIRLS];

            // Set up the swirls
            for (uint i = 0; i < MAX_SWIRLS; i++)
            {
                swirl[i].fRnd = packet.Rnd.Next(0, 1000) / 1000f;
                ResetSwirl(ref packet, i);

                // Has to be done separately because ResetSwirl() doesn't use the current position
                swirl[i].v2Position.X = packet.Rnd.Next(0, 800);
                // Reset start points lie left of the screen, so without this scatter all swirls
                // would first appear from offscreen.
                swirl[i].v2Position.Y = packet.Rnd.Next(0, 600);
            }
        }

        // Set the ith swirl back to its start
        private void ResetSwirl(ref GamePacket packet, uint i)
        {
            float f = swirl[i].fRnd;
            // Example with f = 0.5: starts at (-400, 0), moves (3.5, 0.5) per update, spins 0.01
            // radians per update and is drawn at scale 2.5.
            swirl[i].v2Position = new Vector2(-300f - f * 200f, -300f + f * 600f);
            swirl[i].v2Delta = new Vector2(1f + f * 5f, 0f + f);
            swirl[i].fRotation = MathHelper.ToRadians(f * 360f);
            swirl[i].fRotationDelta = (f * 100f) / 5000f;
            swirl[i].fScale = 1f + (f * 3f);
            swirl[i].fScaleDelta = (f * 10f) / 1000f;
            swirl[i].fAlpha = 0.05f;
            // Used as the sine phase for alpha in Update, starting at f * 0.1.
            swirl[i].fAlphaDelta = (f * 100) / 1000f;
            swirl[i].clr = Color.White;
        }

        public void Update(ref GamePacket packet)
        {
            // For each swirl...
            for (uint i = 0; i < MAX_SWIRLS; i++)
            {
                // Move it
                swirl[i].v2Position += swirl[i].v2Delta;

                // Reset the swirl if it's too far offscreen
                if (swirl[i].v2Position.X > 1100)
                    ResetSwirl(ref packet, i);

                // Rotate it
                swirl[i].fRotation += swirl[i].fRotationDelta;
                
                // Update its alpha
                swirl[i].fAlphaDelta += ALPHA_INCR;
                // The phase grows 0.001 per update, so one full alpha cycle about BASE_ALPHA takes
                // roughly 6283 updates.
                swirl[i].fAlpha = BASE_ALPHA + (float)Math.Sin(swirl[i].fAlphaDelta) * ALPHA_DISTANCE;
                swirl[i].clr.A = (byte)(swirl[i].fAlpha * 255);
            }
        }

        public void Draw(ref GamePacket packet)
        {
            for (uint i = 0; i < MAX_SWIRLS; i++)
            {
                packet.SpriteBatch.Draw(t2dImage, swirl[i].v2Position, null,
                    swirl[i].clr, swirl[i].fRotation, v2Origin, swirl[i].fScale,
                    SpriteEffects.None, 1f);
            }
        }
    }
}
