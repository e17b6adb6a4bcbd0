/*
 * Makes a block that falls down its face of the cube and, on landing, becomes a tile in the map.
 * PreUpdate moves it and PostUpdate checks the position PreUpdate left. Both return at once while
 * the block is inactive or its face is frozen. The shared iMap, indexed by face, row and column,
 * is written when the block settles.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Syletix.Classes
{
    public class PushBlock
    {
        #region Member Variables

        // Falls as a classmate falls, but never half a tile or more a tick, so it cannot pass a tile.
        private const float GRAVITY = 0.015f;
        private const float MAX_SPEED = 19.0f;

        public int iQuad, iX, iY;
        public Vector2 v2Position;
        public float fRotation;
        public bool bActive, bMoving;

        public Texture2D t2dImage;
        public Vector2 v2Origin;

        private float fFall, fFallDelta;
        private float fMapSizeDivByTen = 38.4f;

        #endregion

        public PushBlock(ref GamePacket packet, int iQuad, float fX, float fY)
        {
            t2dImage = packet.Content.Load<Texture2D>("Textures//pushblock");
            v2Origin = new Vector2(t2dImage.Width / 2f, t2dImage.Height / 2f);

            this.iQuad = iQuad;
            v2Position = new Vector2(fX, fY);
            // bActive starts false, so a new block stays where it is until other code activates
            // it.
            CheckMapPosition(ref packet);
        }

        // An active block falls while its face is not turning.
        public void PreUpdate(ref GamePacket packet)
        {
            if (!bActive || packet.Scene.level.cube.quad[iQuad].bFreeze)
            {
                return;
            }

            // The fall speed grows by a growing step. After n ticks fFallDelta is 0.015n and fFall
            // is 0.015 × n(n+1)/2, e.g. 0.825 after ten ticks.
            fFallDelta += GRAVITY;
            fFall += fFallDelta;
            if (fFall > MAX_SPEED)
            {
                fFall = MAX_SPEED;
            }

            v2Position.Y += fFall;
            bMoving = true;
        }

        // Once it rests on a solid tile or the face's floor, the block settles into the grid.
        public void PostUpdate(ref GamePacket packet)
        {
            if (!bActive || packet.Scene.level.cube.quad[iQuad].bFreeze)
            {
                return;
            }

            CheckMapPosition(ref packet);

            // Row 9 is the last of the ten rows, so the block rests there. Otherwise the tile one
            // row down decides, and 2, the value a settled block writes, counts, so blocks stack.
            bool bResting = (iY == 9);
            if (!bResting)
            {
                uint uBelow = packet.Scene.level.cube.map.iMap[iQuad, iY + 1, iX];
                bResting = (uBelow == 1 || uBelow == 2 || uBelow == 4 || uBelow == 5 || uBelow == 7);
            }

            // The block settles only once its centre reaches its cell's centre, e.g. row 8 needs Y
            // ≥ 8 × 38.4 + 19.2 = 326.4.
            if (bResting && v2Position.Y >= iY * fMapSizeDivByTen + fMapSizeDivByTen / 2)
            {
                v2Position.X = iX * fMapSizeDivByTen + fMapSizeDivByTen / 2;
                v2Position.Y = iY * fMapSizeDivByTen + fMapSizeDivByTen / 2;
                fFall = 0.0f;
                fFallDelta = 0.0f;
                bMoving = false;
                bActive = false;

                packet.Scene.level.cube.map.iMap[iQuad, iY, iX] = 2;
                packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.BLOCK_LAND);
            }
        }

        // The block's cell, from its centre.
        public void CheckMapPosition(ref GamePacket packet)
        {
            // The position is rounded, divided and truncated, e.g. X 326.4 rounds to 326, and 326
            // / 38.4 ≈ 8.49 gives column 8. The clamp keeps both indices within 0 to 9.
            iX = (int)(Math.Round(v2Position.X) / fMapSizeDivByTen);
            iY = (int)(Math.Round(v2Position.Y) / fMapSizeDivByTen);

            if (iY > 9) iY = 9;
            if (iX > 9) iX = 9;
            if (iY < 0) iY = 0;
            if (iX < 0) iX = 0;
        }
    }
}
