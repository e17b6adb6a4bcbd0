/*
 * Moves an enemy along the wall and ladder tiles of one face of a cube level, laid out as a 10×10
 * grid. It stays idle until the player enters its quad, then each Update ramps up its speed, steps
 * it along its heading, and steers it by map lookups. UpdateWalking calls the private helpers in a
 * fixed order: animation, step, a four-way probe for wall tiles, edge clamping, then either a fall
 * back to the last good position or a slide out of a wall cell. The helpers share iX/iY, which
 * CheckMapPosition must refresh after every position change before iMap is read. Update then
 * computes a mirrored position on the neighbouring quad and checks for contact with the player.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Syletix.Classes
{
    public class Spider
    {
        /// <summary>
        /// Top walk speed in map units per update; at full speed a cardinal heading rounds to a
        /// step of 1.0.
        /// </summary>
        private const float SPEED = 0.96f;
        /// <summary>
        /// Milliseconds between walk frames, measured against packet.TotalMS().
        /// </summary>
        private const double ANIMATION_DELAY = 100;

        /// <summary>
        /// iQuad indexes the first dimension of iMap; iAltQuad is -1 when the spider is not within
        /// one cell of a shared edge.
        /// </summary>
        public int iQuad, iAltQuad;
        /// <summary>
        /// Grid cell of v2Position, written only by CheckMapPosition and read by the iMap lookups
        /// that follow it.
        /// </summary>
        private int iX, iY;
        public Vector2 v2Position, v2AltPosition, v2CollisionPosition;

        /// <summary>
        /// fSoundDistance holds the distance to the player while it is under 200 and the spider
        /// shares the player's quad. It goes back to float.MaxValue only when that stops being
        /// true.
        /// </summary>
        public float fRotation, fAltRotation, fSoundDistance = float.MaxValue;

        public Texture2D[] t2dImage;
        public Vector2 v2Origin;

        /// <summary>
        /// 0–7 index walk frames and 8–15 the matching corner frames; UpdateWalking adds 8 and the
        /// next UpdateAnimation strips it again.
        /// </summary>
        public uint iCurrentFrame;
        private double dAnimationTimer;
        private bool bActive;

        public Vector2 v2Direction;
        private static float fHalfMapSize = 192f;
        private Vector2 v2HalfMapSize = new Vector2(fHalfMapSize, fHalfMapSize);
        /// <summary>
        /// One grid cell: ten of these span 384, twice fHalfMapSize.
        /// </summary>
        private float fMapSizeDivByTen = 38.4f;

        /// <summary>
        /// Position at the end of the previous walking step, restored when a move leaves the spider
        /// with no wall nearby or puts it into a wall cell.
        /// </summary>
        public Vector2 v2LastGoodPosition;
        public Vector2 v2DescendingOrigin;

        private float fWalkSpeed, fRotateSpeed;

        public Spider(ref GamePacket packet, int iQuad, float fX, float fY)
        {
            t2dImage = new Texture2D[16];
            t2dImage[0] = packet.Content.Load<Texture2D>("Textures//spider_walk0");
            t2dImage[1] = packet.Content.Load<Texture2D>("Textures//spider_walk1");
            t2dImage[2] = packet.Content.Load<Texture2D>("Textures//spider_walk2");
            t2dImage[3] = packet.Content.Load<Texture2D>("Textures//spider_walk3");
            t2dImage[4] = packet.Content.Load<Texture2D>("Textures//spider_walk4");
            t2dImage[5] = packet.Content.Load<Texture2D>("Textures//spider_walk5");
            t2dImage[6] = packet.Content.Load<Texture2D>("Textures//spider_walk6");
            t2dImage[7] = packet.Content.Load<Texture2D>("Textures//spider_walk7");
            t2dImage[8] = packet.Content.Load<Texture2D>("Textures//txt_spider-cornerA0");
            t2dImage[9] = packet.Content.Load<Texture2D>("Textures//txt_spider-cornerA1");
            t2dImage[10] = packet.Content.Load<Texture2D>("Textures//txt_spider-cornerA2");
            t2dImage[11] = packet.Content.Load<Texture2D>("Textures//txt_spider-cornerA3");
            t2dImage[12] = packet.Content.Load<Texture2D>("Textures//txt_spider-cornerA4");
            t2dImage[13] = packet.Content.Load<Texture2D>("Textures//txt_spider-cornerA5");
            t2dImage[14] = packet.Content.Load<Texture2D>("Textures//txt_spider-cornerA6");
            t2dImage[15] = packet.Content.Load<Texture2D>("Textures//txt_spider-cornerA7");

            // Pivot is horizontally centred and 47 pixels above the bottom of the first walk
            // texture.
            v2Origin = new Vector2((float)t2dImage[0].Width / 2, t2dImage[0].Height - 47f);
            this.iQuad = iQuad;
            // Starting heading of 90°: with the direction formula in Update, this moves the spider
            // toward increasing X.
            fRotation += MathHelper.ToRadians(90);

            v2Position = new Vector2(fX, fY);
            v2CollisionPosition = Vector2.Zero;
            v2LastGoodPosition = v2Position;
        }

        /// <summary>
        /// Activation is one-way, because bActive is never cleared. Movement pauses while the
        /// spider's quad is frozen, but the alternate position and player contact are still updated
        /// every call.
        /// </summary>
        public void Update(ref GamePacket packet)
        {
            if (packet.Scene.level.player.iQuad == iQuad)
            {
                bActive = true;
            }

            if (bActive && !packet.Scene.level.cube.quad[iQuad].bFreeze)
            {
                // Both speeds climb by 1% of their cap per update, reaching it after about 100
                // updates. While they are small, the rounding below makes the step 0.0, so the
                // spider stays put for its first few active updates.
                if (fWalkSpeed < SPEED)
                {
                    fWalkSpeed += SPEED / 100;
                }
                if (fRotateSpeed < MathHelper.ToRadians(1))
                {
                    fRotateSpeed += MathHelper.ToRadians(1) / 100;
                }

                // Rounded to one decimal so steps stay on a coarse lattice. At 90° and full speed
                // this gives (-1.0, 0), which UpdateWalking subtracts to move +1 in X.
                v2Direction.X = (float)Math.Round(-Math.Sin(fRotation) * fWalkSpeed, 1);
                v2Direction.Y = (float)Math.Round(Math.Cos(fRotation) * fWalkSpeed, 1);

                UpdateWalking(ref packet);

            }

            UpdateAlternativePosition(ref packet);

            InteractWithPlayer(ref packet);
        }

        /// <summary>
        /// Contact only counts when the spider shares the player's quad and that quad isn't frozen.
        /// </summary>
        private void InteractWithPlayer(ref GamePacket packet)
        {
            if (iQuad == packet.Scene.level.player.iQuad && 
                !packet.Scene.level.cube.quad[iQuad].bFreeze)
            {
                // Hit point sits 20 units from v2Position along fRotation minus 90°. At fRotation
                // = 90° that is (X, Y + 20).
                v2CollisionPosition.X = v2Position.X - (float)
                    (Math.Sin(fRotation - MathHelper.ToRadians(90)) * 20);
                v2CollisionPosition.Y = v2Position.Y + (float)
                    (Math.Cos(fRotation - MathHelper.ToRadians(90)) * 20);

                float distance;

                Vector2.Distance(ref v2CollisionPosition,
                    ref packet.Scene.level.player.v2CollisionPosition, out distance);

                // The check on bDead makes the kill, the stun animation and both sounds fire once,
                // not on every frame of overlap.
                if (distance < 30 && !packet.Scene.level.player.bDead)
                {
                    packet.Scene.level.player.bDead = true;
                    packet.Scene.level.player.BeginStunnedAnimation(ref packet);
                    packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.SPIDER_SLAKE);
                    packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.DIE);
                }
                if (distance < 200)
                {
                    fSoundDistance = distance;
                }
            }
            else
            {
                fSoundDistance = float.MaxValue;
            }
        }

        /// <summary>
        /// Maps v2Position to a cell by rounding and dividing by 38.4, clamping only the top end.
        /// For example, X = 200 gives 5.2, so cell 5, and X = 384 gives 10, which is clamped to 9.
        /// Small negatives such as -6 truncate to 0.
        /// </summary>
        private void CheckMapPosition(ref GamePacket packet)
        {
            iX = (int)((Math.Round(v2Position.X)) / fMapSizeDivByTen);
            iY = (int)((Math.Round(v2Position.Y)) / fMapSizeDivByTen);

            if (iY > 9) iY = 9;
            if (iX > 9) iX = 9;
        }

        /// <summary>
        /// The first two checks undo any corner offset added last update, so the frame counter only
        /// ever advances through 0–7.
        /// </summary>
        private void UpdateAnimation(ref GamePacket packet)
        {
            if (iCurrentFrame > 15)
            {
                iCurrentFrame -= 16;
            }
            if (iCurrentFrame > 7)
            {
                iCurrentFrame -= 8;
            }

            // Advances one frame once the deadline has passed, then sets the next deadline 100 ms
            // from now, wrapping 7 back to 0.
            if (dAnimationTimer < packet.TotalMS())
            {
                iCurrentFrame++;
                if (iCurrentFrame > 7)
                {
                    iCurrentFrame = 0;
                }
                dAnimationTimer = packet.TotalMS() + ANIMATION_DELAY;
            }
        }

        /// <summary>
        /// Probes the cells 5 units right, left, below and above the spider. Each offset is undone
        /// before the next probe, so v2Position and iX/iY end where they started. Any probe landing
        /// on tile 1, 2, 4 or 5 clears bFloating, but the spider's own cell is not examined here.
        /// </summary>
        private void CheckSurroundings(ref GamePacket packet, ref bool bFloating)
        {
            v2Position += new Vector2(5, 0);
            CheckMapPosition(ref packet);
            if (packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 1 || //Left Border
                packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 4  || //Left Ladder
                packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 2 || //Right Border
                packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 5)   //Right Ladder
            {
                bFloating = false;
            }
            v2Position -= new Vector2(5, 0);
            CheckMapPosition(ref packet);
            v2Position += new Vector2(-5, 0);
            CheckMapPosition(ref packet);
            if (packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 1 || //Left Border
                packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 4 || //Left Ladder
                packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 2 || //Right Border
                packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 5)   //Right Ladder
            {
                bFloating = false;
            }
            v2Position -= new Vector2(-5, 0);
            CheckMapPosition(ref packet);
            v2Position += new Vector2(0, 5);
            CheckMapPosition(ref packet);
            if (packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 1 || //Left Border
                packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 4 || //Left Ladder
                packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 2 || //Right Border
                packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 5)   //Right Ladder
            {
                bFloating = false;
            }
            v2Position -= new Vector2(0, 5);
            CheckMapPosition(ref packet);
            v2Position += new Vector2(0, -5);
            CheckMapPosition(ref packet);
            if (packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 1 || //Left Border
                packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 4 || //Left Ladder
                packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 2 || //Right Border
                packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 5)   //Right Ladder
            {
                bFloating = false;
            }
            v2Position -= new Vector2(0, -5);
            CheckMapPosition(ref packet);
        }
        /// <summary>
        /// Clamps each axis to [0, GameInfo.MAP_SIZE]. Each clamped axis adds one fRotateSpeed turn
        /// and counts as touching a wall.
        /// </summary>
        private void CheckForBoundaries(ref GamePacket packet, ref bool bFloating)
        {
            if (v2Position.X < 0)
            {
                fRotation += fRotateSpeed;
                v2Position.X = 0;
                bFloating = false;
            }
            if (v2Position.X > GameInfo.MAP_SIZE)
            {
                fRotation += fRotateSpeed;
                v2Position.X = GameInfo.MAP_SIZE;
                bFloating = false;
            }
            if (v2Position.Y < 0)
            {
                fRotation += fRotateSpeed;
                v2Position.Y = 0;
                bFloating = false;
            }
            if (v2Position.Y > GameInfo.MAP_SIZE)
            {
                fRotation += fRotateSpeed;
                v2Position.Y = GameInfo.MAP_SIZE;
                bFloating = false;
            }
        }
        /// <summary>
        /// With nothing to cling to, the move is undone and the spider turns the opposite way from
        /// NavigateObstacles, curling back toward the wall it lost.
        /// </summary>
        private void HandleFloating(ref GamePacket packet)
        {
            //Handle "floating" state
            v2Position = v2LastGoodPosition;
            CheckMapPosition(ref packet);
            fRotation -= fRotateSpeed;
            // Keeps fRotation in [0, 2π) so the degree ranges in UpdateWalking stay valid.
            if (fRotation > MathHelper.ToRadians(360))
            {
                fRotation -= MathHelper.ToRadians(360);
            }
            if (fRotation < MathHelper.ToRadians(0))
            {
                fRotation += MathHelper.ToRadians(360);
            }
        }
        /// <summary>
        /// Always sets bRotationSwitch, so corner frames are never chosen on this path.
        /// </summary>
        private void NavigateObstacles(ref GamePacket packet, ref bool bRotationSwitch)
        {
            bRotationSwitch = true;

            if (packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 1 || //Left Border
                 packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 4 || //Left Ladder
                 packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 2 || //Right Border
                 packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 5)   //Right Ladder
            {
                // Cell of the last good position, computed the same way as in CheckMapPosition.
                int iLastGoodX = (int)((Math.Round(v2LastGoodPosition.X)) / fMapSizeDivByTen);
                int iLastGoodY = (int)((Math.Round(v2LastGoodPosition.Y)) / fMapSizeDivByTen);

                if (iLastGoodY > 9) iLastGoodY = 9;
                if (iLastGoodX > 9) iLastGoodX = 9;

                // Reverts only the axis whose cell changed, so the spider slides along the wall.
                // For example, going from cell (3,4) to (4,4) resets X and keeps the Y movement.
                if ((iX != iLastGoodX)) v2Position.X = v2LastGoodPosition.X;
                if ((iY != iLastGoodY)) v2Position.Y = v2LastGoodPosition.Y;
                CheckMapPosition(ref packet);

                fRotation += fRotateSpeed;
                if (fRotation > MathHelper.ToRadians(360))
                {
                    fRotation -= MathHelper.ToRadians(360);
                }
                if (fRotation < MathHelper.ToRadians(0))
                {
                    fRotation += MathHelper.ToRadians(360);
                }
                return;
            }

            CheckMapPosition(ref packet);
        }

        /// <summary>
        /// The step is applied before any checks, and rotation is normalised before either branch.
        /// v2LastGoodPosition is saved only after the position has been corrected.
        /// </summary>
        private void UpdateWalking(ref GamePacket packet)
        {
            UpdateAnimation(ref packet);

            v2Position -= v2Direction;

            CheckMapPosition(ref packet);

            bool _bFloating = true;

            CheckSurroundings(ref packet, ref _bFloating);
            CheckForBoundaries(ref packet, ref _bFloating);

            if (fRotation > MathHelper.ToRadians(360))
            {
                fRotation -= MathHelper.ToRadians(360);
            }
            if (fRotation < MathHelper.ToRadians(0))
            {
                fRotation += MathHelper.ToRadians(360);
            }

            // Stays false when the floating branch runs, which is the only case where corner
            // frames can be picked below.
            bool _bRotation = false;
            if (_bFloating)
            {
                HandleFloating(ref packet);
            }
            else
            {
                NavigateObstacles(ref packet, ref _bRotation);
            }

            //Hang onto where the spider was this last anim frame for navigational purposes
            v2LastGoodPosition = v2Position;

            // Headings within 7° of 0°, 90°, 180° or 270° keep the walk frames; diagonal headings
            // switch to the corner set.
            if ((MathHelper.ToDegrees(fRotation)  >= 7 && MathHelper.ToDegrees(fRotation) <= 83) ||
                (MathHelper.ToDegrees(fRotation) >= 97 && MathHelper.ToDegrees(fRotation) <= 173) ||
                (MathHelper.ToDegrees(fRotation) >= 187 && MathHelper.ToDegrees(fRotation) <= 263) ||
                (MathHelper.ToDegrees(fRotation) >= 277 && MathHelper.ToDegrees(fRotation) <= 353))
            {
                if (!_bRotation) 
                {
                    iCurrentFrame += 8;
                }
            }
        }

        /// <summary>
        /// Near a seam, gives the spider's coordinates in the neighbouring quad's frame. The X
        /// edges are checked first, so a corner cell maps to the side neighbour and not the top.
        /// </summary>
        private void UpdateAlternativePosition(ref GamePacket packet)
        {
            // 345.6 is 9 × 38.4: the spider is in the last column.
            if (v2Position.X > 345.6f)
            {
                // Side quads 0–3 form a ring, so 3 wraps to 0, and 0 wraps to 3 in the branch
                // below.
                iAltQuad = iQuad + 1;
                if (iAltQuad > 3) { iAltQuad = 0; }

                v2AltPosition = v2Position;
                v2AltPosition.X -= GameInfo.MAP_SIZE;
                fAltRotation = 0;
            }
            else if (v2Position.X < fMapSizeDivByTen)
            {
                iAltQuad = iQuad - 1;
                if (iAltQuad < 0) { iAltQuad = 3; }

                v2AltPosition = v2Position;
                v2AltPosition.X += GameInfo.MAP_SIZE;
                fAltRotation = 0;
            }
            else if (v2Position.Y < fMapSizeDivByTen)
            {
                // Within the top row, the alternate is always quad 4. Each side quad joins it with
                // a different orientation.
                iAltQuad = 4;

                if (iQuad == 0)
                {
                    v2AltPosition = v2Position;
                    v2AltPosition.Y += GameInfo.MAP_SIZE;
                    fAltRotation = MathHelper.ToRadians(0);
                }
                else if (iQuad == 1)
                {
                    v2AltPosition = v2Position;
                    // Rotates by -90°. For example, (100, 20) becomes (MAP_SIZE + 20, MAP_SIZE -
                    // 100).
                    v2AltPosition.X = GameInfo.MAP_SIZE + v2Position.Y;
                    v2AltPosition.Y = GameInfo.MAP_SIZE - v2Position.X;
                    fAltRotation = MathHelper.ToRadians(-90);
                }
                else if (iQuad == 2)
                {
                    v2AltPosition = v2Position;
                    v2AltPosition.X = GameInfo.MAP_SIZE - v2Position.X;
                    // Simplifies to Y = -v2Position.Y, so (100, 20) becomes (MAP_SIZE - 100, -20).
                    v2AltPosition.Y = -GameInfo.MAP_SIZE + (GameInfo.MAP_SIZE - v2Position.Y);
                    fAltRotation = MathHelper.ToRadians(180);
                }
                else if (iQuad == 3)
                {
                    v2AltPosition = v2Position;
                    // Simplifies to X = -v2Position.Y, so (100, 20) becomes (-20, 100).
                    v2AltPosition.X = (-GameInfo.MAP_SIZE) + (GameInfo.MAP_SIZE - v2Position.Y);
                    v2AltPosition.Y = v2Position.X;
                    fAltRotation = MathHelper.ToRadians(90);
                }
            }
            else
            {
                // The interior, and the bottom row away from the X edges, have no alternate.
                iAltQuad = -1;
            }
        }
    }
}
