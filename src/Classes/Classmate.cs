/*
 * Simulates one classmate character on a four-quad tile map: it falls with growing speed, lands on
 * floor tiles, turns toward the player, rides on the player's back once the player comes within 15
 * units, and speaks captioned voice lines on timers. Update is the per-frame entry; when the
 * classmate's quad is not frozen it runs either the free sequence (UpdateJump,
 * UpdateAlternativePosition, CheckForFall, CheckForPiggybacking) or UpdateStuckWithSyletix, then
 * UpdateAnimation, then facing and taunts when the player shares its quad. The fall and landing
 * checks share iX and iY, which CheckMapPosition rebuilds from v2Position, so position must change
 * before each tile lookup. The voice methods, including the public DontLeave, share one
 * dVocalTimer deadline, so a line from one method delays the lines of the others that wait on it.
 * The public texture, frame, flip, position and rotation fields carry the visible state out of the
 * class.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Syletix.Classes;

namespace Syletix.Classes
{
    /// <summary>
    /// Built once per classmate with a spawn position; that position is scaled by 0.75 on the first
    /// Update, not in the constructor.
    /// </summary>
    public class Classmate
    {
        private static float fHalfMapSize = 192.0f;

        private Vector2 v2HalfMapSize = new Vector2(fHalfMapSize, fHalfMapSize);

        // Quad state, 0 = front, 1 =  right, 2 = back, 3 = left
        public int iQuad;
        /// <summary>
        /// Quad of the second, edge-crossing copy: the neighbouring quad (wrapping 3 to 0 and 0 to
        /// 3) near a side edge, 4 near the top edge, -1 when no copy applies; while carried it
        /// mirrors the player's value.
        /// </summary>
        public int iAltQuad;

        // Map position
        private int iX;
        /// <summary>
        /// Grid cell of v2Position on a 10 by 10 map, rebuilt by CheckMapPosition before tile
        /// lookups; both are clamped to at most 9.
        /// </summary>
        private int iY;

        // Actual 2D position
        public Vector2 v2Position, v2AltPosition;
        /// <summary>
        /// v2AltPosition and fAltRotation place the copy in iAltQuad's frame; fRotation is set to 0
        /// on each landing.
        /// </summary>
        public float fRotation, fAltRotation;
        /// <summary>
        /// Cap on the per-update fall step fJump. With fJumpDelta growing by 0.015 each update,
        /// fJump is 0.015 * n(n+1)/2, which reaches 19.125 at n = 50 and would be 19.89 at n = 51,
        /// so it is clamped from the 51st update on.
        /// </summary>
        const float MAX_SPEED = 19.2f;

        /// <summary>
        /// Nine frames indexed by iCurrentFrame; the sequence ranges set in the constructor split
        /// them into 0-2, 3-4, 5-7 and 8.
        /// </summary>
        public Texture2D[] t2dImage;
        /// <summary>
        /// Bottom-centre of frame 0, for use as a draw origin, so v2Position acts as the feet point
        /// that the floor snaps (iY * fFloorHeight) place on a tile edge.
        /// </summary>
        public Vector2 v2Origin;
        /// <summary>
        /// None when the classmate is left of the player, FlipHorizontally otherwise; set directly
        /// or at the end of a TURN.
        /// </summary>
        public SpriteEffects horz;
        /// <summary>
        /// True while standing on ground, false while falling. It starts false, so a new classmate
        /// falls until UpdateJump reaches a landing tile.
        /// </summary>
        public bool bCanJump;
        /// <summary>
        /// Fall step added to Y each update and its growing increment; both are zeroed whenever
        /// CheckForFall starts a fall.
        /// </summary>
        float fJump, fJumpDelta;

        /// <summary>
        /// Its numeric value indexes iSequenceBegin and iSequenceEnd, so the enum order must match
        /// the four slots the constructor fills.
        /// </summary>
        private AnimationSequence animSequence;
        /// <summary>
        /// First and last frame of each sequence; the last frame is held, not looped.
        /// </summary>
        private uint[] iSequenceBegin;
        private uint[] iSequenceEnd;
        /// <summary>
        /// Time per animation frame, in the units of packet.TotalMS(); a TURN lasts exactly one of
        /// these.
        /// </summary>
        const double ANIMATION_TIMER = 100;
        /// <summary>
        /// Index into t2dImage of the frame to show.
        /// </summary>
        public uint iCurrentFrame;
        /// <summary>
        /// Deadline after which UpdateAnimation advances; a frozen quad keeps pushing it forward.
        /// </summary>
        double dAnimationTimer;
        /// <summary>
        /// Shared deadline for voice lines; taunts and DontLeave play only once TotalMS passes it,
        /// while ouch lines ignore it but still set it.
        /// </summary>
        double dVocalTimer;
        /// <summary>
        /// iVocalTaunt counts up to 5 and then stops, silencing the current taunt series; the
        /// thanks line resets it to 0 so the piggyback series starts fresh. iVocalOuch wraps from 4
        /// back to 0.
        /// </summary>
        uint iVocalTaunt, iVocalOuch;
        /// <summary>
        /// Set once the thanks line has played; nothing here clears it, so thanks plays once per
        /// classmate.
        /// </summary>
        bool bFree;
        /// <summary>
        /// Next DontLeave line, cycling 0 to 4.
        /// </summary>
        uint iDontLeave;

        /// <summary>
        /// Picks the texture set and the voice and caption set, and adds 5 to Y while carried.
        /// </summary>
        bool bMale;
        /// <summary>
        /// Row height used to snap Y onto a floor; it is slightly below the 38.4 cell size, so a
        /// snapped Y lands in the row above. Example: landing in row 5 sets Y = 191.0, and 191 /
        /// 38.4 = 4.97 gives iY = 4, so the floor is then the row below.
        /// </summary>
        float fFloorHeight = 38.2f;
        /// <summary>
        /// Cell size for turning positions into grid indices; also the width of the left and top
        /// edge bands in UpdateAlternativePosition, whose right band starts at 9 * 38.4 = 345.6.
        /// </summary>
        float fMapSizeDivByTen = 38.4f;
        /// <summary>
        /// Makes Update scale the spawn position by 0.75 exactly once, e.g. a spawn at (256, 128)
        /// becomes (192, 96).
        /// </summary>
        bool bFirstUpdate = true;
        /// <summary>
        /// Set by CheckForPiggybacking together with the player's bStuckWithClassmate; nothing here
        /// clears it, and while set the classmate follows the player instead of running its own
        /// physics.
        /// </summary>
        public bool bStuckWithSyletix;

        /// <summary>
        /// Loads one sprite set by bMale, fixes the frame ranges and stores the unscaled spawn
        /// position. The content manager in packet must be able to load all nine assets, since
        /// frame 0 is read for the origin.
        /// </summary>
        public Classmate(ref GamePacket packet, int iQuad, float fX, float fY, bool bMale)
        {
            t2dImage = new Texture2D[9];
            if (bMale)
            {
                t2dImage[0] = packet.Content.Load<Texture2D>("Textures//txt_classmate_male-fall2");
                t2dImage[1] = packet.Content.Load<Texture2D>("Textures//txt_classmate_male-fall3");
                t2dImage[2] = packet.Content.Load<Texture2D>("Textures//txt_classmate_male-idle0");
                t2dImage[3] = packet.Content.Load<Texture2D>("Textures//txt_classmate_male-fall0");
                t2dImage[4] = packet.Content.Load<Texture2D>("Textures//txt_classmate_male-fall1");
                t2dImage[5] = packet.Content.Load<Texture2D>("Textures//txt_classmate_male-piggyback0");
                t2dImage[6] = packet.Content.Load<Texture2D>("Textures//txt_classmate_male-piggyback1");
                t2dImage[7] = packet.Content.Load<Texture2D>("Textures//txt_classmate_male-piggyback2");
                t2dImage[8] = packet.Content.Load<Texture2D>("Textures//txt_classmate_male-turn0");
            }
            else
            {
                t2dImage[0] = packet.Content.Load<Texture2D>("Textures//txt_classmate_female-fall2");
                t2dImage[1] = packet.Content.Load<Texture2D>("Textures//txt_classmate_female-fall3");
                t2dImage[2] = packet.Content.Load<Texture2D>("Textures//txt_classmate_female-idle0");
                t2dImage[3] = packet.Content.Load<Texture2D>("Textures//txt_classmate_female-fall0");
                t2dImage[4] = packet.Content.Load<Texture2D>("Textures//txt_classmate_female-fall1");
                t2dImage[5] = packet.Content.Load<Texture2D>("Textures//txt_classmate_female-piggyback0");
                t2dImage[6] = packet.Content.Load<Texture2D>("Textures//txt_classmate_female-piggyback1");
                t2dImage[7] = packet.Content.Load<Texture2D>("Textures//txt_classmate_female-piggyback2");
                t2dImage[8] = packet.Content.Load<Texture2D>("Textures//txt_classmate_female-turn0");
            }

            // Starts standing at frame 0 with a zero animation deadline, so the first unfrozen
            // Update advances the frame at once.
            animSequence = AnimationSequence.STAND;
            iSequenceBegin = new uint[4];
            iSequenceEnd = new uint[4];
            // Slots in fill order: slot 0 plays textures 0-2 and holds idle0, slot 1 covers 3-4,
            // slot 2 the piggyback frames 5-7, and slot 3 only the turn frame 8.
            iSequenceBegin[0] = 0;
            iSequenceEnd[0] = 2;
            iSequenceBegin[1] = 3;
            iSequenceEnd[1] = 4;
            iSequenceBegin[2] = 5;
            iSequenceEnd[2] = 7;
            iSequenceBegin[3] = 8;
            iSequenceEnd[3] = 8;          
            v2Origin = new Vector2(t2dImage[0].Width / 2f, t2dImage[0].Height);
            v2Position = new Vector2(fX, fY);
            this.iQuad = iQuad;
            this.bMale = bMale;
        }

        /// <summary>
        /// Order matters: UpdateJump moves Y before UpdateAlternativePosition and CheckForFall read
        /// it, and CheckForPiggybacking runs last so the distance test uses this frame's position.
        /// </summary>
        public void Update(ref GamePacket packet)
        {
            // Runs on the first call even when the quad is frozen.
            if(bFirstUpdate)
            {
                v2Position.X *= 0.75f;
                v2Position.Y *= 0.75f;
                bFirstUpdate = false;
            }

            // A frozen quad stops physics, animation, turning and speech for this classmate.
            if (!packet.Scene.level.cube.quad[iQuad].bFreeze)
            {
                if (!bStuckWithSyletix)
                {
                    UpdateJump(ref packet);
                    UpdateAlternativePosition(ref packet);
                    // Runs after UpdateJump, so a classmate that just landed is tested against the
                    // tile below in the same update.
                    CheckForFall(ref packet);
                    CheckForPiggybacking(ref packet);
                }
                else
                {
                    UpdateStuckWithSyletix(ref packet);
                }

                // Runs for free and carried classmates alike, so the piggyback frames keep
                // advancing while carried.
                UpdateAnimation(ref packet);

                // Facing and voice lines run only when the player is in the same quad.
                if (iQuad == packet.Scene.level.player.iQuad)
                {
                    FaceSyletix(ref packet);

                    // Y grows downward here, as falling adds to it. Under Y 284 and not carried
                    // gets standard taunts; otherwise the piggyback path runs, which plays thanks
                    // once even when not carried, then the piggyback series only while carried.
                    if(v2Position.Y < 284 && !bStuckWithSyletix)
                        PlayStandardTaunt(ref packet);
                    else
                        PlayPiggybackTaunts(ref packet);
                }
            }
            else
            {
                // Keeps the animation deadline one frame ahead while frozen, so frames do not
                // advance in a burst when the quad unfreezes.
                dAnimationTimer = packet.TotalMS() + ANIMATION_TIMER;
            }
        }

        /// <summary>
        /// On the ground and free, a wrong facing starts a TURN, and UpdateAnimation sets horz when
        /// it ends; in the air or while carried, horz flips at once. An equal X counts as the
        /// player being to the left.
        /// </summary>
        private void FaceSyletix(ref GamePacket packet)
        {
            if (bCanJump && !bStuckWithSyletix)
            {
                if (v2Position.X < packet.Scene.level.player.v2Position.X)
                {
                    // The TURN test stops the turn from restarting every frame while it plays.
                    if (horz == SpriteEffects.FlipHorizontally && animSequence != AnimationSequence.TURN)
                    {
                        BeginTurningAnimation(ref packet);
                    }
                }
                else
                {
                    if (horz == SpriteEffects.None && animSequence != AnimationSequence.TURN)
                    {
                        BeginTurningAnimation(ref packet);
                    }
                }
            }
            else
            {
                if (v2Position.X < packet.Scene.level.player.v2Position.X)
                {
                    horz = SpriteEffects.None;
                }
                else
                {
                    horz = SpriteEffects.FlipHorizontally;
                }
            }
        }

        /// <summary>
        /// Rebuilds the carried pose from the player each frame: quad and alternate quad copied,
        /// position copied (Vector2 is a struct) and shifted. Example: male, player frame 0 at
        /// (200, 100) with horz None gives 5 + 5 downward and 15 to the left, so (185, 110).
        /// </summary>
        private void UpdateStuckWithSyletix(ref GamePacket packet)
        {
            iQuad = packet.Scene.level.player.iQuad;
            iAltQuad = packet.Scene.level.player.iAltQuad;
            v2Position = packet.Scene.level.player.v2Position;

            if (bMale)
            {
                v2Position.Y += 5;
            }

            // Vertical bob that tracks the player's current animation frame; frame 2, frames 4 and
            // 8, and any frame above 12 add nothing.
            switch (packet.Scene.level.player.iCurrentFrame)
            {
                case 0:
                    v2Position.Y += 5;
                    break;
                case 1:
                    v2Position.Y += 2;
                    break;
                case 3:
                    v2Position.Y += 1;
                    break;
                case 4:
                    v2Position.Y += 0;
                    break;
                case 5:
                    v2Position.Y += 1;
                    break;
                case 6:
                    v2Position.Y += 2;
                    break;
                case 7:
                    v2Position.Y += 1;
                    break;
                case 8:
                    v2Position.Y += 0;
                    break;
                case 9:
                    v2Position.Y += 1;
                    break;
                case 10:
                    v2Position.Y += 2;
                    break;
                case 11:
                    v2Position.Y += 3;
                    break;
                case 12:
                    v2Position.Y += 1;
                    break;
            }

            // Places the rider on the side opposite the player's facing: +15 when the player is
            // flipped, -15 otherwise.
            if (packet.Scene.level.player.horz == SpriteEffects.FlipHorizontally)
            {
                v2Position.X += 15;
            }
            else
            {
                v2Position.X -= 15;
            }

            // The copy is shifted a full MAP_SIZE toward the other side, split at X 256; iAltQuad
            // comes from the player because UpdateAlternativePosition is skipped while carried.
            v2AltPosition = v2Position;

            if (v2Position.X > 256)
            {
                v2AltPosition.X -= GameInfo.MAP_SIZE;
            }
            else
            {
                v2AltPosition.X += GameInfo.MAP_SIZE;
            }
        }

        /// <summary>
        /// Attaches when the player shares the quad and is closer than 15 units: a distance of 14.9
        /// attaches, 15.0 does not. Sets the flags on both sides and starts the piggyback sequence
        /// at its first frame with a fresh deadline.
        /// </summary>
        private void CheckForPiggybacking(ref GamePacket packet)
        {
            if (iQuad == packet.Scene.level.player.iQuad)
            {
                float fDistance;
                Vector2.Distance(ref v2Position, ref packet.Scene.level.player.v2Position, out fDistance);
                if (fDistance < 15.00f)
                {
                    packet.Scene.level.player.bStuckWithClassmate = true;
                    bStuckWithSyletix = true;

                    iCurrentFrame = iSequenceBegin[2];
                    animSequence = AnimationSequence.PIGGYBACK;
                    dAnimationTimer = packet.TotalMS() + ANIMATION_TIMER;
                }
            }
        }

        /// <summary>
        /// Advances one frame per ANIMATION_TIMER. Stand, stunned and piggyback clamp at their last
        /// frame, so a stand begun at 0 shows 0, 1, 2 and then holds 2.
        /// </summary>
        private void UpdateAnimation(ref GamePacket packet)
        {
            switch (animSequence)
            {
                case AnimationSequence.STAND:
                case AnimationSequence.STUNNED:
                case AnimationSequence.PIGGYBACK:
                    if (dAnimationTimer < packet.TotalMS())
                    {
                        iCurrentFrame++;
                        // Clamps rather than wraps: once at the end, each tick sets the last frame
                        // again.
                        if (iCurrentFrame >= iSequenceEnd[(uint)animSequence])
                        {
                            iCurrentFrame = iSequenceEnd[(uint)animSequence];
                        }

                        dAnimationTimer = packet.TotalMS() + ANIMATION_TIMER;
                    }
                    break;
                // TURN shows frame 8 for one timer period, then sets the new facing and returns to
                // standing; the extra increment makes that stand begin at frame 1 instead of 0.
                case AnimationSequence.TURN:
                    if (dAnimationTimer < packet.TotalMS())
                    {
                        if (v2Position.X < packet.Scene.level.player.v2Position.X)
                        {
                            horz = SpriteEffects.None;
                        }
                        else
                        {
                            horz = SpriteEffects.FlipHorizontally;
                        }
                        BeginIdleAnimation(ref packet);
                        iCurrentFrame++;
                    }
                    break;
            }
        }

        /// <summary>
        /// Rounds the position and divides by 38.4, truncating to a cell index. Example: (100, 200)
        /// gives 100 / 38.4 = 2.60 and 200 / 38.4 = 5.21, so iX 2 and iY 5.
        /// </summary>
        private void CheckMapPosition(ref GamePacket packet)
        {
            iX = (int)(Math.Round(v2Position.X) / fMapSizeDivByTen);
            iY = (int)(Math.Round(v2Position.Y) / fMapSizeDivByTen);
            // Only the upper bound is clamped; e.g. Y 390 gives 10.16, truncated to 10, then
            // clamped to 9.
            if (iY > 9)
            { iY = 9; }

            if (iX > 9)
            { iX = 9; }
        }

        /// <summary>
        /// Grounded checks: a fall starts when the tile below is 0 or 3, or when the current tile
        /// is not a floor value and the feet are above that row's bottom; on a floor value Y is
        /// snapped instead. Falls start only while bCanJump is true, leaving an airborne classmate
        /// to UpdateJump.
        /// </summary>
        private void CheckForFall(ref GamePacket packet)
        {
            uint uiMap;
            uint uiMapBelow = 0;
            CheckMapPosition(ref packet);
            CheckQuad(ref packet);
            uiMap = packet.Scene.level.cube.map.iMap[iQuad, iY, iX];
            // Row 9 has no row below, so it is read as 1, which never starts a fall.
            if (iY < 9)
            {
                uiMapBelow = packet.Scene.level.cube.map.iMap[iQuad, iY + 1, iX];
            }
            else
            {
                uiMapBelow = 1;
            }

            if (uiMapBelow == 0 || uiMapBelow == 3)
            {
                if (bCanJump)
                {
                    fJump = 0.0f;
                    fJumpDelta = 0.0f;
                    bCanJump = false;
                    BeginJumpingAnimation(ref packet);
                }
            }

            // Tile values 1, 2, 4 and 7 count as floor here, and Y snaps to the row's top, e.g. iY
            // 4 gives 4 * 38.2 = 152.8.
            if (uiMap == 1 || uiMap == 2 || uiMap == 4 || uiMap == 7)
            {
                v2Position.Y = iY * fFloorHeight;
            }
            else
            {
                // Example: iY 2 gives a bottom of 114.6, while that cell spans roughly Y 76.8 to
                // 115.2, so nearly any position on a non-floor tile starts a fall.
                if (v2Position.Y < (iY + 1) * fFloorHeight)
                {
                    if (bCanJump)
                    {
                        fJump = 0.0f;
                        fJumpDelta = 0.0f;
                        bCanJump = false;
                        BeginJumpingAnimation(ref packet);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only while airborne: accelerates, moves, recomputes the cell, then lands on a
        /// landing tile or at the map's bottom. Landing sets bCanJump, starts standing, plays the
        /// land sound and an ouch line, and resets fRotation.
        /// </summary>
        private void UpdateJump(ref GamePacket packet)
        {
            if (!bCanJump)
            {

                // The increment itself grows, so speed rises faster each update: fJump is 0.015,
                // 0.045 and 0.090 after three updates, a total drop of 0.15.
                fJumpDelta += 0.015f;

                fJump += fJumpDelta;

                if (fJump > MAX_SPEED)
                {
                    fJump = MAX_SPEED;
                }

                v2Position.Y += fJump;

                CheckQuad(ref packet);
                CheckMapPosition(ref packet);

                // Row 0 has no row above to check; values 1, 2 and 5 in the row above zero any
                // negative fJump.
                if (iY != 0)
                {
                    if (packet.Scene.level.cube.map.iMap[iQuad, iY - 1, iX] == 1 || packet.Scene.level.cube.map.iMap[iQuad, iY - 1, iX] == 2 || packet.Scene.level.cube.map.iMap[iQuad, iY - 1, iX] == 5)
                    {
                        if (fJump < 0.0f)
                        {
                            fJump = 0;
                        }
                    }
                }

                // Landing happens only on downward motion; values 1, 7, 5, 4 and 2 count as
                // landing tiles, which is CheckForFall's floor set plus 5.
                if (fJump > 0.0f)
                {
                    if (packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 1 || packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 7 || packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 5 || packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 4 || packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 2)
                    {
                        v2Position.Y = iY * fFloorHeight;
                        bCanJump = true;
                        BeginIdleAnimation(ref packet);
                        packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.LAND);
                        PlayOuchVocalization(ref packet);
                        fRotation = 0.0f;
                        CheckQuad(ref packet);
                        CheckMapPosition(ref packet);
                    }
                    // Past the map's bottom edge the classmate is placed at Y 382.5 and treated as
                    // landed.
                    if (v2Position.Y > GameInfo.MAP_SIZE)
                    {
                        v2Position.Y = 382.5f;
                        bCanJump = true;
                        BeginIdleAnimation(ref packet);
                        packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.LAND);
                        PlayOuchVocalization(ref packet);
                        fRotation = 0.0f;
                        CheckQuad(ref packet);
                        CheckMapPosition(ref packet);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses where a second copy appears within one cell of an edge. The right band (X above
        /// 345.6) and left band (X under 38.4) come before the top band (Y under 38.4), so a top
        /// corner near a side uses the side neighbour; outside all bands iAltQuad is -1.
        /// </summary>
        private void UpdateAlternativePosition(ref GamePacket packet)
        {
            //! ALTERNATE RIGHT-SIDE
            if (v2Position.X > 345.6f)
            {
                // Example: quad 3 at X 350 gives iAltQuad 0 and alt X = 350 - MAP_SIZE.
                iAltQuad = iQuad + 1;
                if (iAltQuad > 3)
                {
                    iAltQuad = 0;
                }

                v2AltPosition = v2Position;
                v2AltPosition.X -= GameInfo.MAP_SIZE;
                fAltRotation = 0.0f;
            }
            else
            {
                //! ALTERNATE LEFT-SIDE
                if (v2Position.X < fMapSizeDivByTen)
                {
                    iAltQuad = iQuad - 1;
                    if (iAltQuad < 0)
                    {
                        iAltQuad = 3;
                    }

                    v2AltPosition = v2Position;
                    v2AltPosition.X += GameInfo.MAP_SIZE;
                    fAltRotation = 0.0f;
                }
                else
                {
                    //! ALTERNATE CORNER
                    if (v2Position.Y < fMapSizeDivByTen)
                    {
                        // The top band maps to quad 4, with the copy turned by the source quad:
                        // quad 0 shifts down by MAP_SIZE, quad 1 turns -90 degrees, quad 2 turns
                        // 180 and quad 3 turns 90.
                        iAltQuad = 4;
                        if (iQuad == 0)
                        {
                            v2AltPosition = v2Position;
                            v2AltPosition.Y = v2Position.Y + GameInfo.MAP_SIZE;

                            fAltRotation = MathHelper.ToRadians(0);
                            // 0 degrees
                        }
                        else
                        {
                            if (iQuad == 1)
                            {
                                // Example: (100, 20) maps to (MAP_SIZE + 20, MAP_SIZE - 100).
                                v2AltPosition = v2Position;
                                v2AltPosition.X = GameInfo.MAP_SIZE + v2Position.Y;
                                v2AltPosition.Y = GameInfo.MAP_SIZE - v2Position.X;
                                fAltRotation = MathHelper.ToRadians(-90);
                                // -90 degrees
                            }
                            else
                            {
                                if (iQuad == 2)
                                {
                                    // Reduces to alt X = MAP_SIZE - X and alt Y = -Y, e.g. Y 20
                                    // gives -20.
                                    v2AltPosition = v2Position;
                                    v2AltPosition.X = GameInfo.MAP_SIZE - v2Position.X;
                                    v2AltPosition.Y = -GameInfo.MAP_SIZE + (GameInfo.MAP_SIZE - v2Position.Y);
                                    fAltRotation = MathHelper.ToRadians(180);
                                    // 180 degrees
                                }
                                else
                                {
                                    if (iQuad == 3)
                                    {
                                        // Reduces to alt X = -Y and alt Y = X, e.g. (100, 20) maps
                                        // to (-20, 100).
                                        v2AltPosition = v2Position;
                                        v2AltPosition.X = -GameInfo.MAP_SIZE + (GameInfo.MAP_SIZE - v2Position.Y);
                                        v2AltPosition.Y = v2Position.X;
                                        fAltRotation = MathHelper.ToRadians(90);
                                        // 90 degrees
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Clears the copy when no edge band applies; v2AltPosition keeps its old
                        // value.
                        iAltQuad = -1;
                    }
                }
            }
        }

        private void CheckQuad(ref GamePacket packet)
        {
        }

        /// <summary>
        /// Starts the STUNNED sequence from its first frame with a fresh deadline; CheckForFall
        /// zeroes fJump and fJumpDelta and clears bCanJump just before calling it.
        /// </summary>
        private void BeginJumpingAnimation(ref GamePacket packet)
        {
            animSequence = AnimationSequence.STUNNED;
            iCurrentFrame = iSequenceBegin[(uint)animSequence];
            dAnimationTimer = packet.TotalMS() + ANIMATION_TIMER;
        }

        /// <summary>
        /// Starts the one-frame TURN; UpdateAnimation ends it after one timer period.
        /// </summary>
        private void BeginTurningAnimation(ref GamePacket packet)
        {
            animSequence = AnimationSequence.TURN;
            iCurrentFrame = iSequenceBegin[(uint)animSequence];
            dAnimationTimer = packet.TotalMS() + ANIMATION_TIMER;
        }

        /// <summary>
        /// Returns to STAND from its first frame; used after landing and at the end of a turn.
        /// </summary>
        private void BeginIdleAnimation(ref GamePacket packet)
        {
            animSequence = AnimationSequence.STAND;
            iCurrentFrame = iSequenceBegin[(uint)animSequence];
            dAnimationTimer = packet.TotalMS() + ANIMATION_TIMER;
        }

        private void PlayPiggybackTaunts(ref GamePacket packet)
        {
            if (dVocalTimer < packet.TotalMS())
            {
                if (!bFree)
                {
                    if (bMale)
                    {
                        packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.MALE_THANKS_0);
                        packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CHAUNCEY_THANKS], 4000);
                    }
                    else
                    {
                        packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.FEMALE_THANKS_0);
                        packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.SUSAN_THANKS], 4000);
                    }
                    bFree = true;
                    iVocalTaunt = 0;
                    dVocalTimer = packet.TotalMS() + 7500;
                    return;
                }
                if (bStuckWithSyletix)
                {
                    if (dVocalTimer < packet.TotalMS())
                    {
                        switch (iVocalTaunt)
                        {
                            case 0:
                                if (bMale)
                                {
                                    packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.MALE_PIGGYBACK_0);
                                    packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CHAUNCEY_PIGGYBACK_0], 4000);
                                }
                                else
                                {
                                    packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.FEMALE_PIGGYBACK_0);
                                    packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.SUSAN_PIGGYBACK_0], 4000);
                                }
                                break;
                            case 1:
                                if (bMale)
                                {
                                    packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.MALE_PIGGYBACK_1);
                                    packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CHAUNCEY_PIGGYBACK_1], 4000);
                                }
                                else
                                {
                                    packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.FEMALE_PIGGYBACK_1);
                                    packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.SUSAN_PIGGYBACK_1], 4000);
                                }
                                break;
                            case 2:
                                if (bMale)
                                {
                                    packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.MALE_PIGGYBACK_2);
                                    packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CHAUNCEY_PIGGYBACK_2], 4000);
                                }
                                else
                                {
                                    packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.FEMALE_PIGGYBACK_2);
                                    packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.SUSAN_PIGGYBACK_2], 4000);
                                }
                                break;
                            case 3:
                                if (bMale)
                                {
                                    packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.MALE_PIGGYBACK_3);
                                    packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CHAUNCEY_PIGGYBACK_3], 4000);
                                }
                                else
                                {
                                    packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.FEMALE_PIGGYBACK_3);
                                    packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.SUSAN_PIGGYBACK_3], 4000);
                                }
                                break;
                            case 4:
                                if (bMale)
                                {
                                    packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.MALE_PIGGYBACK_4);
                                    packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CHAUNCEY_PIGGYBACK_4], 4000);
                                }
                                else
                                {
                                    packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.FEMALE_PIGGYBACK_4);
                                    packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.SUSAN_PIGGYBACK_4], 4000);
                                }
                                break;
                        }
                        // At 5 no case matches and the deadline is not renewed, so the series
                        // stays silent.
                        if (iVocalTaunt < 5)
                        {
                            iVocalTaunt++;
                            dVocalTimer = packet.TotalMS() + 10000;
                        }
                    }
                }
            }
        }

        private void PlayStandardTaunt(ref GamePacket packet)
        {
            if (dVocalTimer < packet.TotalMS())
            {
                switch (iVocalTaunt)
                {
                    case 0:
                        if (bMale)
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.MALE_TAUNT_0);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CHAUNCEY_TAUNT_0], 4000);
                        }
                        else
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.FEMALE_TAUNT_0);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.SUSAN_TAUNT_0], 4000);
                        }
                        break;
                    case 1:
                        if (bMale)
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.MALE_TAUNT_1);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CHAUNCEY_TAUNT_1], 4000);
                        }
                        else
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.FEMALE_TAUNT_1);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.SUSAN_TAUNT_1], 4000);
                        }
                        break;
                    case 2:
                        if (bMale)
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.MALE_TAUNT_2);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CHAUNCEY_TAUNT_2], 4000);
                        }
                        else
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.FEMALE_TAUNT_2);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.SUSAN_TAUNT_2], 4000);
                        }
                        break;
                    case 3:
                        if (bMale)
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.MALE_TAUNT_3);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CHAUNCEY_TAUNT_3], 4000);
                        }
                        else
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.FEMALE_TAUNT_3);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.SUSAN_TAUNT_3], 4000);
                        }
                        break;
                    case 4:
                        if (bMale)
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.MALE_TAUNT_4);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CHAUNCEY_TAUNT_4], 4000);
                        }
                        else
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.FEMALE_TAUNT_4);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.SUSAN_TAUNT_4], 4000);
                        }
                        break;
                }
                if (iVocalTaunt < 5)
                {
                    iVocalTaunt++;
                    dVocalTimer = packet.TotalMS() + 7500;
                }
            }
        }

        /// <summary>
        /// Called on landing; plays the next of five ouch lines when the player shares the quad,
        /// without checking dVocalTimer, then sets it 7500 ahead, which delays taunts.
        /// </summary>
        private void PlayOuchVocalization(ref GamePacket packet)
        {
            if (iQuad == packet.Scene.level.player.iQuad)
            {
                switch (iVocalOuch)
                {
                    case 0:
                        if (bMale)
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.MALE_OUCH_0);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CHAUNCEY_OUCH_0], 4000);
                        }
                        else
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.FEMALE_OUCH_0);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.SUSAN_OUCH_0], 4000);
                        }
                        break;
                    case 1:
                        if (bMale)
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.MALE_OUCH_1);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CHAUNCEY_OUCH_1], 4000);
                        }
                        else
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.FEMALE_OUCH_1);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.SUSAN_OUCH_1], 4000);
                        }
                        break;
                    case 2:
                        if (bMale)
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.MALE_OUCH_2);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CHAUNCEY_OUCH_2], 4000);
                        }
                        else
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.FEMALE_OUCH_2);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.SUSAN_OUCH_2], 4000);
                        }
                        break;
                    case 3:
                        if (bMale)
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.MALE_OUCH_3);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CHAUNCEY_OUCH_3], 4000);
                        }
                        else
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.FEMALE_OUCH_3);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.SUSAN_OUCH_3], 4000);
                        }
                        break;
                    case 4:
                        if (bMale)
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.MALE_OUCH_4);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CHAUNCEY_OUCH_4], 4000);
                        }
                        else
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.FEMALE_OUCH_4);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.SUSAN_OUCH_4], 4000);
                        }
                        break;
                }
                // Wraps 4 to 0, so ouch lines repeat in a cycle.
                iVocalOuch++;
                if (iVocalOuch > 4)
                {
                    iVocalOuch = 0;
                }
                dVocalTimer = packet.TotalMS() + 7500;
            }
        }

        /// <summary>
        /// Plays the next of five leaving lines once dVocalTimer has passed, then holds off every
        /// timer-gated line for 3000. Unlike the other voice methods it does not check the player's
        /// quad.
        /// </summary>
        public void DontLeave(ref GamePacket packet)
        {
            if (dVocalTimer < packet.TotalMS())
            {
                switch (iDontLeave)
                {
                    case 0:
                        if (bMale)
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.MALE_LEAVING_0);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CHAUNCEY_LEAVING_0], 4000);
                        }
                        else
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.FEMALE_LEAVING_0);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.SUSAN_LEAVING_0], 4000);
                        }
                        break;
                    case 1:
                        if (bMale)
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.MALE_LEAVING_1);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CHAUNCEY_LEAVING_1], 4000);
                        }
                        else
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.FEMALE_LEAVING_1);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.SUSAN_LEAVING_1], 4000);
                        }
                        break;
                    case 2:
                        if (bMale)
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.MALE_LEAVING_2);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CHAUNCEY_LEAVING_2], 4000);
                        }
                        else
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.FEMALE_LEAVING_2);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.SUSAN_LEAVING_2], 6000);
                        }
                        break;
                    case 3:
                        if (bMale)
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.MALE_LEAVING_3);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CHAUNCEY_LEAVING_3], 4000);
                        }
                        else
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.FEMALE_LEAVING_3);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.SUSAN_LEAVING_3], 6000);
                        }
                        break;
                    case 4:
                        if (bMale)
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.MALE_LEAVING_4);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.CHAUNCEY_LEAVING_4], 4000);
                        }
                        else
                        {
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.FEMALE_LEAVING_4);
                            packet.Scene.level.hud.ShowCaption(ref packet, packet.LocalizedText.Strings[(int)GameString.SUSAN_LEAVING_4], 6000);
                        }
                        break;
                }

                // Cycles 0 to 4 and repeats.
                iDontLeave++;
                if (iDontLeave > 4)
                {
                    iDontLeave = 0;
                }

                dVocalTimer = packet.TotalMS() + 3000;
            }
        }
    }
}
