/*
 * Simulates and animates the player on a cube of six tile maps: four side faces (quads 0 to 3)
 * that the player walks around, plus faces 4 and 5 reached over the top and bottom edges. Each
 * frame, Update handles the death timeout, walking and jumping input, edge visibility, falling,
 * the door and animation. It then updates the collision point, applies cell corrections and checks
 * the rotation triggers. Every collision reads packet.Scene.level.cube.map.iMap by face, row and
 * column. CheckMapPosition turns v2Position into iX and iY, and CheckQuad wraps the position
 * across faces. State such as bCanJump, fJump and animSequence carries over between frames, so the
 * order of helpers inside Update matters.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Syletix.Screens;
namespace Syletix.Classes
{
    /// <summary>
    /// Fields are changed in place on every Update; the public ones expose position, current frame,
    /// facing and the edge-copy data alongside the door and key state.
    /// </summary>
    public class Player
    {
        /// <summary>
        /// Loads the sprite frames, records which slice of them each animation plays, and takes the
        /// spawn point from the packet. The origin is the bottom centre of frame 0, so v2Position
        /// marks the character's feet; only t2dImage[0] is measured, so the origin fits other
        /// frames only when they share its size.
        /// </summary>
        public Player(ref GamePacket packet)
        {
            // Load textures
            t2dImage = new Texture2D[45];
            // Each load advances iTex, so a texture's index is its place in this list, and the
            // sequence ranges below depend on this exact order. idle-look0 is loaded three times
            // (indices 2, 19 and 36) so that STAND, IDLE_HAIR and IDLE_LOOK each begin on it
            // within their own contiguous range.
            int iTex = 0;
            // Indices 0 and 1 hold jump-2 and jump-3, which together form the LAND sequence.
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_jump-2");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_jump-3");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-look0");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_walk-0");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_walk-1");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_walk-2");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_walk-3");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_walk-4");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_walk-5");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_walk-6");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_walk-7");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_jump-0");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_jump-1");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_stunned-0");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_stunned-1");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_stunned-2");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_stunned-3");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_stunned-4");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_stunned-5");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-look0");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-hair1");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-hair2");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-hair3");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-hair4");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-hair5");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-hair6");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-hair7");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-hair8");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-hair9");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-hair10");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-hair11");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-hair12");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-hair13");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-hair14");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-hair15");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-hair16");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-look0");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-look1");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-look2");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-look3");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-look4");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-look5");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-look6");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-look7");
            t2dImage[iTex++] = packet.Content.Load<Texture2D>("Textures//txt_syletix_idle-look8");

            // Initilize vars
            animSequence = AnimationSequence.WALK;
            // Both arrays are indexed by casting an AnimationSequence to int, so they need one
            // slot per enum member; adding a member without growing them makes the Begin and
            // Update animation methods throw.
            iSequenceBegin = new uint[7];
            iSequenceEnd = new uint[7];
            // Ranges are inclusive: STAND is the single frame 2, WALK plays 3 to 10, JUMP 11 to
            // 12, STUNNED 13 to 18, LAND 0 to 1, IDLE_HAIR 19 to 35 and IDLE_LOOK 36 to 44, the
            // last slot of the 45-entry array.
            iSequenceBegin[(int)AnimationSequence.STAND] = 2;
            iSequenceEnd[(int)AnimationSequence.STAND] = 2;
            iSequenceBegin[(int)AnimationSequence.WALK] = 3;
            iSequenceEnd[(int)AnimationSequence.WALK] = 10;
            iSequenceBegin[(int)AnimationSequence.JUMP] = 11;
            iSequenceEnd[(int)AnimationSequence.JUMP] = 12;
            iSequenceBegin[(int)AnimationSequence.STUNNED] = 13;
            iSequenceEnd[(int)AnimationSequence.STUNNED] = 18;
            iSequenceBegin[(int)AnimationSequence.LAND] = 0;
            iSequenceEnd[(int)AnimationSequence.LAND] = 1;
            iSequenceBegin[(int)AnimationSequence.IDLE_HAIR] = 19;
            iSequenceEnd[(int)AnimationSequence.IDLE_HAIR] = 35;
            iSequenceBegin[(int)AnimationSequence.IDLE_LOOK] = 36;
            iSequenceEnd[(int)AnimationSequence.IDLE_LOOK] = 44;

            // Load spawn position
            v2Origin = new Vector2(t2dImage[0].Width / 2f, t2dImage[0].Height);
            // Replaces the map-centre value from the field initializer; Update then scales this
            // spawn by 0.75 on the first frame.
            v2Position = packet.v2SpawnPosition;
            // Writes a default back into the shared packet, so a later Player built from the same
            // packet spawns from (256, 256) unless the spawn is set again.
            packet.v2SpawnPosition = new Vector2(256f, 256f);
        }
        /// <summary>
        /// Horizontal movement per Update call, not per second; beside a stuck classmate the step
        /// is SPEED / 1.5, which is 1.28.
        /// </summary>
        private const float SPEED = 1.92f;
        /// <summary>
        /// Upper bound on downward fJump per update; starting from the normal take-off speed,
        /// UpdateJump first clamps to it on the 56th airborne update.
        /// </summary>
        private const float MAX_SPEED = 14.222222f;
        /// <summary>
        /// Default milliseconds between animation frames, compared against packet.TotalMS().
        /// </summary>
        private const double ANIMATION_TIMER = 100.0;
        /// <summary>
        /// Member order matters because each value is used as an index into iSequenceBegin and
        /// iSequenceEnd.
        /// </summary>
        public enum AnimationSequence
        {
            STAND,
            WALK,
            JUMP,
            STUNNED,
            LAND,
            IDLE_HAIR,
            IDLE_LOOK,
        }
        /// <summary>
        /// Static, so it is computed once from SceneVariables.SIZE; it serves as the centre
        /// coordinate for map rotation and as half the edge clamp.
        /// </summary>
        static float fHalfMapSize = SceneVariables.SIZE / 2f;

        /// <summary>
        /// Face the player is on, used as the first index into iMap and quad[]; walking wraps it
        /// through 0 to 3.
        /// </summary>
        public int iQuad = 0;
        /// <summary>
        /// Neighbouring face that also shows a copy of the player near an edge, or -1 for none; it
        /// is set together with v2AltPosition and fAltRotation.
        /// </summary>
        public int iAltQuad = 0;
        /// <summary>
        /// Column and row of the cell holding v2Position. They go stale after any position change
        /// until CheckMapPosition runs, which is why moves are followed by CheckQuad and
        /// CheckMapPosition.
        /// </summary>
        private int iX = 0;
        private int iY = 0;
        /// <summary>
        /// Read here only to place v2CollisionPosition; at 0 the collision point sits 20 units
        /// above v2Position.
        /// </summary>
        public float fRotation = 0;
        public float fAltRotation = 0;
        public Vector2 v2Position = new Vector2(fHalfMapSize, fHalfMapSize);
        public Vector2 v2AltPosition = Vector2.Zero;
        public Vector2 v2Origin;
        public SpriteEffects horz;
        /// <summary>
        /// Set by spikes. It stops walking input and every animation start except STUNNED. After
        /// HandlePlayerDeath's three seconds it restarts the level.
        /// </summary>
        public bool bDead = false;
        /// <summary>
        /// True while the jump input must first be released; UpdateJump clears it only when Up and
        /// the A button are both up, so holding the button gives a single jump.
        /// </summary>
        public bool bAButtonArmed = true;
        /// <summary>
        /// True after a rotation from that side until both the trigger falls below 0.1 and the key
        /// is up, so one press rotates once; firing at 0.25 and re-arming at 0.1 gives the analog
        /// trigger some hysteresis.
        /// </summary>
        private bool bRightTriggerArmed = false;
        private bool bLeftTriggerArmed = false;
        /// <summary>
        /// TotalMS time before which no further rotation is accepted; it is set 250 ms ahead after
        /// each turn.
        /// </summary>
        private double dTriggerDelay = 0;
        /// <summary>
        /// Serves as the grounded flag: it is set on landing and cleared whenever a jump or a fall
        /// begins.
        /// </summary>
        private bool bCanJump = false;
        /// <summary>
        /// Vertical velocity added to v2Position.Y on each airborne update; negative values move up
        /// because Y grows downward.
        /// </summary>
        private float fJump = 0f;
        /// <summary>
        /// Grows by 0.01125 on each airborne update and is added to fJump, so the vertical speed
        /// changes faster the longer the player is airborne.
        /// </summary>
        private float fJumpDelta = 0f;
        /// <summary>
        /// True only during the first Update: the spawn is scaled then, and the death check for
        /// spikes under a grounded player is skipped.
        /// </summary>
        private bool bFirstUpdate = true;
        public bool bHasKey = false;
        /// <summary>
        /// Spikes do not kill until TotalMS passes this value, which is set 33 ms after the current
        /// face unfreezes.
        /// </summary>
        private double dSpikeDelay = 0;
        /// <summary>
        /// The current face's bFreeze from the previous update, used to detect the
        /// frozen-to-unfrozen change.
        /// </summary>
        private bool bPrevFreeze = false;
        /// <summary>
        /// Zero means no restart is pending; HandlePlayerDeath stores the restart time here.
        /// </summary>
        private double dDeadTimer = 0;
        public Vector2 v2CollisionPosition = Vector2.Zero;
        public Texture2D[] t2dImage;
        private AnimationSequence animSequence;
        private uint[] iSequenceBegin;
        private uint[] iSequenceEnd;
        public uint iCurrentFrame = 0;
        private double dAnimationTimer = 0;
        public float fAlpha = 1f;
        public Color clr = Color.White;
        public bool bStuckWithClassmate = false;
        /// <summary>
        /// Height of one floor step used when snapping Y onto a row, for example row 4 snaps to 4 ×
        /// 38.25 = 153.
        /// </summary>
        float fFloorHeight = 38.25f;
        /// <summary>
        /// Vector copy of the centre, kept as a field so Vector2.Distance can take it by ref during
        /// rotation.
        /// </summary>
        Vector2 v2HalfMapSize = new Vector2(fHalfMapSize, fHalfMapSize);
        /// <summary>
        /// Scratch values for the rotation in CheckTriggers; they are only meaningful within one
        /// call.
        /// </summary>
        float fTriggerAngle;
        float fTriggerRadius;
        /// <summary>
        /// Size of one map cell in position units (SIZE divided by ROWS), used for cell lookup,
        /// edge proximity and the door radius.
        /// </summary>
        float fMapSizeDivByTen = SceneVariables.SIZE / SceneVariables.ROWS;
        float fTriggerOffset;

        /// <summary>
        /// Runs one frame. Movement runs only when the face is unfrozen and its freeze timer has
        /// passed. Falling checks and animation still run during that timer. The collision point,
        /// cell corrections and rotation triggers come last because they need the grounded state
        /// computed earlier in the same frame.
        /// </summary>
        public void Update(ref GamePacket packet)
        {
            // Scale the spawn position on the first update
            if (bFirstUpdate)
            {
                // Applied once: a packet spawn of (256, 256) becomes (192, 192). dDeadTimer is
                // cleared so a new player has no restart pending.
                v2Position.X *= 0.75f;
                v2Position.Y *= 0.75f;
                dDeadTimer = 0;
            }

            // End the level if the player is dead
            HandlePlayerDeath(ref packet);

            // On unfreeze, spawn spikes slightly delayed
            if (packet.Scene.level.cube.quad[iQuad].bFreeze == false && bPrevFreeze)
            {
                // Runs on the update where the face's bFreeze goes from true to false, opening a
                // 33 ms window in which spikes do not kill.
                dSpikeDelay = packet.TotalMS() + 33.0f;
            }
            // Must be stored after the comparison above, otherwise the true-to-false change is
            // never seen.
            bPrevFreeze = packet.Scene.level.cube.quad[iQuad].bFreeze;

            // Store last frames Y
            float fLastY = v2Position.Y;

            // If not frozen, update normally
            if (packet.Scene.level.cube.quad[iQuad].bFreeze == false)
            {
                // A rotation pushes dFreezeTimer 25 ms ahead, so walking and jumping pause for
                // that long.
                if (packet.Scene.level.cube.quad[iQuad].dFreezeTimer < packet.TotalMS())
                {
                    // Walk
                    if (bDead == false)
                    {
                        UpdateWalking(ref packet);
                    }

                    // Jump
                    UpdateJump(ref packet);
                }

                // Update where the player can be visible at still
                UpdateAlternativePosition(ref packet);

                // Check for fall
                CheckForFall(ref packet);
                // A dead player cannot use the door; the restart from HandlePlayerDeath takes over
                // instead.
                if (!bDead)
                {
                    CheckForVictory(ref packet);
                }

                // Animate the player
                UpdateAnimation(ref packet);
            }
            // From here on, the spawn is no longer scaled and spikes below can kill.
            bFirstUpdate = false;

            // Update collision position which is a little behind the player
            v2CollisionPosition.X = v2Position.X - (float)(Math.Sin(fRotation + MathHelper.ToRadians(180.0f)) * 20.0f);
            // Since sin(r + 180°) = −sin r and cos(r + 180°) = −cos r, the collision point is (X +
            // 20·sin r, Y − 20·cos r), 20 units toward the top of the sprite when fRotation is 0.
            v2CollisionPosition.Y = v2Position.Y + (float)(Math.Cos(fRotation + MathHelper.ToRadians(180.0f)) * 20.0f);

            // If this player will land on an edge, bump them up to ensure it happens
            if (v2Position.Y < (fLastY - fMapSizeDivByTen) && v2Position.Y >= (fLastY - 300f))
            {
                // An upward move in this frame of more than one cell but at most 300 units is
                // undone by restoring last frame's Y; smaller rises and all downward moves are
                // kept.
                v2Position.Y = fLastY;
            }

            // If player is inside a block of this kind, push them up and prevent jumping
            if (packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 2)
            {
                // Cell code 2 pushes the player up by SPEED on each update while they are inside
                // it and denies jumping until they are out.
                v2Position.Y -= SPEED;
                bCanJump = false;
            }

            // Update the quad rotation triggers
            if (!packet.bTurningDisabled && !bDead && dTriggerDelay < packet.TotalMS())
            {
                // Rotation needs the player grounded or the face frozen, and the face's obstacle
                // alpha fully at 0 or 1 rather than mid-fade.
                if (bCanJump || packet.Scene.level.cube.quad[iQuad].bFreeze)
                {
                    if (packet.Scene.level.cube.map.fObstacleAlpha[iQuad] == 1f ||
                        packet.Scene.level.cube.map.fObstacleAlpha[iQuad] == 0f)
                    {
                        CheckTriggers(ref packet);
                    }
                }
            }
        }

        // If the player is dead, after 3 seconds end the level
        private void HandlePlayerDeath(ref GamePacket packet)
        {
            // A dDeadTimer of 0 marks that no deadline is set yet, so the 3000 ms deadline is set
            // once, on the first dead update.
            if (bDead && dDeadTimer == 0)
            {
                dDeadTimer = packet.TotalMS() + 3000;
            }
            if (bDead && dDeadTimer < packet.TotalMS())
            {
                // The restart requests the current level index again; bLevelSuccess is left
                // untouched, unlike in EnterDoor.
                packet.Scene.nextType = SceneType.LEVEL;
                packet.Scene.level.iNextLevel = (int)packet.Scene.level.iLevel;
                packet.Scene.level.bLevelFinished = true;
            }
        }

        // Triggers the Door effects
        private void CheckForVictory(ref GamePacket packet)
        {
            // Requires the door's face, a grounded player and a level not yet finished; the last
            // condition stops a second trigger while the scene changes.
            if (iQuad == packet.Scene.level.cube.map.iDoorQuad && bCanJump && !packet.Scene.level.bLevelFinished)
            {
                // Only within one cell of the door position.
                if (Vector2.Distance(v2Position, packet.Scene.level.cube.map.v2DoorPosition) < fMapSizeDivByTen)
                {
                    // fDoorRotation is in radians and is rounded to a whole number. Rounding to 0
                    // accepts angles within about half a radian of 0, and the remainder test does
                    // the same after whole turns. A remainder rounding to ±6 accepts angles a
                    // little short of a full turn (2π ≈ 6.28). Any other orientation ignores the
                    // player.
                    if ((int)(Math.Round(packet.Scene.level.cube.map.fDoorRotation)) == 0 ||
                        (int)(Math.Round(packet.Scene.level.cube.map.fDoorRotation % MathHelper.ToRadians(360.0f))) == 0 ||
                        Math.Abs((int)(Math.Round(packet.Scene.level.cube.map.fDoorRotation % MathHelper.ToRadians(360.0f)))) == 6)
                    {
                        // SHow "Go to next floor" text
                        if (packet.Scene.level.cube.map.control[1].fAlpha < 0.1f)
                        {
                            // Raised back to full once it fades below 0.1, for as long as the
                            // player stays at the door.
                            packet.Scene.level.cube.map.control[1].fAlpha = 1f;
                        }

                        // Open door logic
                        KeyboardState keyboardState = Keyboard.GetState();
                        // Reads the current key and button state, not a fresh press, so the
                        // actions below repeat on every update while the input is held.
                        if (keyboardState.IsKeyDown(Keys.Enter) ||
                            (Keyboard.GetState().IsKeyDown(Keys.Space) || GamePad.GetState(PlayerIndex.One).Buttons.X == ButtonState.Pressed))
                        {
                            // If the door does not have a lock, enter it
                            if (!packet.Scene.level.cube.map.bDoorHasLock && packet.Scene.level.classmate == null)
                            {
                                // No lock and no classmate: the player leaves at once.
                                EnterDoor(ref packet);
                            }
                            else
                            {
                                // If the lock has the key, enter the door
                                if (packet.Scene.level.cube.map.bDoorHasLock && bHasKey)
                                {
                                    // The lock is removed before leaving.
                                    packet.Scene.level.cube.map.bDoorHasLock = false;
                                    EnterDoor(ref packet);
                                }
                                else if (packet.Scene.level.classmate == null)
                                {
                                    // ..otherwise print some feedback
                                    packet.Scene.level.cube.map.fLockRotationPercentage = 1f;
                                    // Reached only for a locked door with no key and no classmate.
                                    // The lock shakes and rattles instead of opening.
                                    packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.LOCK_RATTLE);
                                }

                                // If has a classmate, and is stuck, use the key to open the door
                                if (packet.Scene.level.classmate != null && bStuckWithClassmate)
                                {
                                    // With a classmate the key is not needed: being stuck with the
                                    // classmate unlocks the door and leaves, whatever bHasKey
                                    // holds.
                                    packet.Scene.level.cube.map.bDoorHasLock = false;
                                    EnterDoor(ref packet);
                                }
                                else
                                {
                                    // Or, tell classmate to wait
                                    if (!packet.Scene.level.cube.map.bDoorHasLock &&
                                        packet.Scene.level.classmate != null)
                                    {
                                        // The door is unlocked but the classmate is not attached,
                                        // so the classmate is told to stay and the level does not
                                        // end.
                                        packet.Scene.level.classmate.DontLeave(ref packet);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void EnterDoor(ref GamePacket packet)
        {
            // Advances to the next level index and marks the level finished and successful; the
            // scene reacts to these flags.
            packet.Scene.level.iNextLevel = (int)packet.Scene.level.iLevel + 1;
            packet.Scene.level.bLevelFinished = true;
            packet.Scene.level.bLevelSuccess = true;
            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.DOOR_OPEN);
        }


        // Manage animation state
        private void UpdateAnimation(ref GamePacket packet)
        {
            // Only the active sequence advances, and each Update method changes frame only once
            // dAnimationTimer has passed TotalMS.
            switch (animSequence)
            {
                case AnimationSequence.STAND:
                    UpdateStandAnimation(ref packet);
                    break;
                case AnimationSequence.WALK:
                    UpdateWalkAnimation(ref packet);
                    break;
                case AnimationSequence.JUMP:
                    UpdateJumpAnimation(ref packet);
                    break;
                case AnimationSequence.STUNNED:
                    UpdateStunnedAnimation(ref packet);
                    break;
                case AnimationSequence.LAND:
                    UpdateLandAnimation(ref packet);
                    break;
                case AnimationSequence.IDLE_HAIR:
                    UpdateIdleHairAnimation(ref packet);
                    break;
                case AnimationSequence.IDLE_LOOK:
                    UpdateIdleLookAnimation(ref packet);
                    break;
            }
        }

        // Check shoulder triggers to rotate left or right
        private void CheckTriggers(ref GamePacket packet)
        {
            // bOneArmed records that a rotation fired in this call, so the shared post-rotation
            // steps run once; bBlockActive collects every reason to refuse a rotation.
            bool bOneArmed = false;
            bool bBlockActive = false;

            // Do not allow turning if a block is falling
            for (int i = 0; i < packet.Scene.level.pushblocks.Count; i++)
            {
                // Any active pushblock that is still moving blocks rotation.
                if (packet.Scene.level.pushblocks[i].bActive &&
                    packet.Scene.level.pushblocks[i].bMoving)
                {
                    bBlockActive = true;
                }
            }

            // Do not allow turning if the classmate is not grounded
            if (packet.Scene.level.classmate != null)
            {
                // A classmate in mid-air blocks rotation unless it is stuck to the player.
                if (packet.Scene.level.classmate.bCanJump == false && !packet.Scene.level.classmate.bStuckWithSyletix)
                {
                    bBlockActive = true;
                }
            }

            // Do not allow turning if player is in transition quad
            if (packet.Scene.level.cube.map.fObstacleAlpha[iQuad] != 0f && packet.Scene.level.cube.map.fObstacleAlpha[iQuad] != 1f)
            {
                // Repeats the fully-faded obstacle test that Update applies before calling here.
                bBlockActive = true;
            }

            // Check keyboard triggers for Q and E keys
            KeyboardState  keyboardState = Keyboard.GetState();
            
            // Check rotate right logic for keyboard and controller
            if (keyboardState.IsKeyDown(Keys.E) || GamePad.GetState(PlayerIndex.One).Triggers.Right > 0.25f)
            {
                // Fires only when nothing blocks and the right side was re-armed since its last
                // rotation.
                if (bBlockActive == false && bRightTriggerArmed == false)
                {
                    // Freeze the player during rotation
                    packet.Scene.level.cube.quad[iQuad].dFreezeTimer = packet.TotalMS() + 25.0f;
                    // Setting this stops the left rotation below from also firing in the same call
                    // when both inputs are held.
                    bBlockActive = true;

                    // Make all blocks fall
                    for (int i = 0; i < packet.Scene.level.pushblocks.Count; i++)
                    {
                        // Resting pushblocks on this face are released: their map cell is cleared
                        // to 0 and they become active but not moving, ready to fall in the rotated
                        // layout.
                        if (packet.Scene.level.pushblocks[i].bActive == false &&
                            packet.Scene.level.pushblocks[i].iQuad == iQuad)
                        {
                            packet.Scene.level.cube.map.iMap[packet.Scene.level.pushblocks[i].iQuad, packet.Scene.level.pushblocks[i].iY, packet.Scene.level.pushblocks[i].iX] = 0;
                            packet.Scene.level.pushblocks[i].bActive = true;
                            packet.Scene.level.pushblocks[i].bMoving = false;
                        }
                    }

                    // Rotate the map
                    packet.Scene.level.cube.map.RotateMap(ref packet, ref iQuad, false, false, true);

                    // Update the offset to center the player in the middle of the spiral
                    fTriggerOffset = (384f / packet.Scene.level.cube.map.iHeight / 256f) * 128f;

                    // Rotate the player respectively
                    fTriggerAngle = (float)(Math.Atan2(v2Position.Y - fHalfMapSize, v2Position.X - fHalfMapSize));
                    // fTriggerAngle and fTriggerRadius hold the player's polar coordinates around
                    // the centre, so the player can be turned a quarter turn with the map.
                    Vector2.Distance(ref v2Position, ref v2HalfMapSize, out fTriggerRadius);
                    // With dx = r·cos θ and dy = r·sin θ, the new offset is (−dy, dx), so a player
                    // at (centre + r, centre) moves to (centre, centre + r). The offset 192 /
                    // iHeight is added to both axes; for iHeight 4 that is 384 / 4 / 256 × 128 =
                    // 48.
                    v2Position.X = fHalfMapSize - (float)Math.Sin(fTriggerAngle) * fTriggerRadius + fTriggerOffset;
                    v2Position.Y = fHalfMapSize + (float)Math.Cos(fTriggerAngle) * fTriggerRadius + fTriggerOffset;

                    // Rotate the door if the player is here
                    if (iQuad == packet.Scene.level.cube.map.iDoorQuad)
                    {
                        // The door turns only when it lies on the face being rotated; it receives
                        // false here, matching this turn's RotateMap direction flag.
                        packet.Scene.level.cube.map.RotateDoor(ref packet, false);
                    }

                    // Arm the right trigger
                    bRightTriggerArmed = true;

                    // Require another trigger check
                    bOneArmed = true;
                }
            }

            // Check rotate left logic for keyboard and controller
            if (Keyboard.GetState().IsKeyDown(Keys.Q) || GamePad.GetState(PlayerIndex.One).Triggers.Left > 0.25f)
            {
                // Mirror of the right rotation; it does not set bBlockActive because nothing after
                // it reads that flag.
                if (bBlockActive == false && bLeftTriggerArmed == false)
                {
                    // Freeze the player during rotation
                    packet.Scene.level.cube.quad[iQuad].dFreezeTimer = packet.TotalMS() + 25.0f;

                    // Make all blocks fall
                    for (int i = 0; i < packet.Scene.level.pushblocks.Count; i++)
                    {
                        if (packet.Scene.level.pushblocks[i].bActive == false &&
                            packet.Scene.level.pushblocks[i].iQuad == iQuad)
                        {
                            packet.Scene.level.cube.map.iMap[packet.Scene.level.pushblocks[i].iQuad, packet.Scene.level.pushblocks[i].iY, packet.Scene.level.pushblocks[i].iX] = 0;
                            packet.Scene.level.pushblocks[i].bActive = true;
                            packet.Scene.level.pushblocks[i].bMoving = false;
                        }
                    }
                    
                    // Rotate the maps
                    packet.Scene.level.cube.map.RotateMap(ref packet, ref iQuad, true, false, true);

                    // Update the offset to center the player in the middle of the spiral
                    fTriggerOffset = (384f / packet.Scene.level.cube.map.iHeight / 256f) * 128f;

                    // Rotate the player respectively
                    fTriggerAngle = (float)(Math.Atan2(v2Position.Y - fHalfMapSize, v2Position.X - fHalfMapSize));
                    Vector2.Distance(ref v2Position, ref v2HalfMapSize, out fTriggerRadius);
                    // The inverse quarter turn: the new offset is (dy, −dx), so (centre + r,
                    // centre) goes to (centre, centre − r). Here the offset is subtracted from X
                    // and added to Y.
                    v2Position.X = fHalfMapSize + (float)Math.Sin(fTriggerAngle) * fTriggerRadius - fTriggerOffset;
                    v2Position.Y = fHalfMapSize - (float)Math.Cos(fTriggerAngle) * fTriggerRadius + fTriggerOffset;

                    // Rotate the door if the player is here
                    if (iQuad == packet.Scene.level.cube.map.iDoorQuad)
                    {
                        // Receives true, matching the left turn's RotateMap flag.
                        packet.Scene.level.cube.map.RotateDoor(ref packet, true);
                    }

                    // Arm the left trigger
                    bLeftTriggerArmed = true;

                    // Require another trigger check
                    bOneArmed = true;
                }
            }

            // Update rotation state and variables
            if (bOneArmed)  
            {
                // Confine to map in case of rounding errors
                if ((int)v2Position.X < 0) v2Position.X = 3;
                // Each axis is clamped on its own: a coordinate that truncates below 0 becomes 3,
                // and one beyond 2 × fHalfMapSize becomes SIZE − 3. After the clamps, the cell and
                // fall state are recomputed, the turn is counted, iAltQuad is cleared to -1 and
                // further turns are blocked for 250 ms.
                if ((int)v2Position.Y < 0) v2Position.Y = 3;
                if ((int)v2Position.X > fHalfMapSize*2) v2Position.X = SceneVariables.SIZE - 3;
                if ((int)v2Position.Y > fHalfMapSize*2) v2Position.Y = SceneVariables.SIZE - 3;

                // Update map position
                CheckMapPosition(ref packet);

                // Apply falling
                CheckForFall(ref packet);

                // Update the number of turns the player has taken
                packet.Scene.level.iTurns++;

                // Play rotation sound
                packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.ROTATE);

                // Over all quad rotation not necessary anymore
                iAltQuad = -1;

                // Turn trigger delay reset
                dTriggerDelay = packet.TotalMS() + 250.0f;
            }

            // Finally check controller or keyboard state to rearm controller triggers
            if (packet.GamePad.Triggers.Right < 0.1f && keyboardState.IsKeyUp(Keys.E)) bRightTriggerArmed = false;
            // Both sides re-arm independently, and only when the trigger reads below 0.1 and its
            // key is up. These checks read packet.GamePad, while the firing checks poll
            // GamePad.GetState directly.
            if (packet.GamePad.Triggers.Left < 0.1f && keyboardState.IsKeyUp(Keys.Q)) bLeftTriggerArmed = false;
        }

        // Update the powers of ten map positions from the actual position
        private void CheckMapPosition(ref GamePacket packet)
        {
            // The column is round(X) / cell, truncated. A position exactly on the far edge gives
            // ROWS, which the clamps pull back to ROWS − 1; only the upper bound is clamped.
            iX = (int)(Math.Round(v2Position.X) / fMapSizeDivByTen);
            iY = (int)(Math.Round(v2Position.Y) / fMapSizeDivByTen);
            if (iY > SceneVariables.ROWS - 1) iY = SceneVariables.ROWS - 1;
            if (iX > SceneVariables.ROWS - 1) iX = SceneVariables.ROWS - 1;
        }

        // Walk the player horizontally
        private void UpdateWalking(ref GamePacket packet)
        {
            // Becomes true once a direction is handled this update. If it stays false while WALK
            // is playing, the player goes back to standing at the end.
            bool bStandStill = false;
            
            // Walk Right
            KeyboardState keyboardState = Keyboard.GetState();
            // Right is tested first, so holding both directions moves right; the stick needs more
            // than half deflection.
            if (keyboardState.IsKeyDown(Keys.Right) ||
                (GamePad.GetState(PlayerIndex.One).DPad.Right == ButtonState.Pressed ||
                    GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.X > 0.5f))
            {
                if (bStuckWithClassmate == false)
                {
                    v2Position.X += SPEED;
                }
                else
                {
                    v2Position.X += SPEED / 1.5f;
                }
                horz = SpriteEffects.None;
                // The move comes first, then a wrap to a neighbouring face if X left this one,
                // then the cell lookup. A solid cell (1, 7, 4, 2 or 5) undoes the move by the same
                // amount.
                CheckQuad(ref packet);
                CheckMapPosition(ref packet);
                if (packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 1 ||
                    packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 7 ||
                    packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 4 ||
                    packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 2 ||
                    packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 5)
                {
                    if (bStuckWithClassmate == false)
                    {
                        v2Position.X -= SPEED;
                    }
                    else
                    {
                        v2Position.X -= SPEED / 1.5f;
                    }
                    CheckQuad(ref packet);
                    CheckMapPosition(ref packet);
                }
                // Starts the walk cycle only on the ground and only if it is not already running,
                // so the cycle is not restarted every frame.
                if (bCanJump && animSequence != AnimationSequence.WALK)
                {
                    BeginWalkingAnimation(ref packet);
                }
                bStandStill = true;
            }

            // Walk Left
            else if (keyboardState.IsKeyDown(Keys.Left) ||
                (GamePad.GetState(PlayerIndex.One).DPad.Left == ButtonState.Pressed || GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.X < -0.5f))
            {
                if (bStuckWithClassmate == false)
                {
                    v2Position.X -= SPEED;
                }
                else
                {
                    v2Position.X -= SPEED / 1.5f;
                }
                horz = SpriteEffects.FlipHorizontally;
                CheckQuad(ref packet);
                CheckMapPosition(ref packet);
                if (packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 1 ||
                    packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 7 ||
                    packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 4 ||
                    packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 2 ||
                    packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 5)
                {
                    if (bStuckWithClassmate == false)
                    {
                        v2Position.X += SPEED;
                    }
                    else
                    {
                        v2Position.X += SPEED / 1.5f;
                    }
                    CheckQuad(ref packet);
                    CheckMapPosition(ref packet);
                }
                if (bCanJump && animSequence != AnimationSequence.WALK)
                {
                    BeginWalkingAnimation(ref packet);
                }
                bStandStill = true;
            }

            // Check the block we are walking on
            if (packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 6)
            {
                // Cell 6 is a key; clearing it to 0 as it is collected means it can be picked up
                // only once.
                packet.Scene.level.cube.map.iMap[iQuad, iY, iX] = 0;
                bHasKey = true;
                packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.KEY);
            }
            
            // Check for spikes below
            if (iY < SceneVariables.ROWS - 1)
            {
                // Standing directly above a spike cell (5) kills the player, but not on the first
                // update, not while airborne and not inside the post-unfreeze window. The bottom
                // row is skipped because row iY + 1 would fall outside the face.
                if (!bFirstUpdate && bCanJump && packet.Scene.level.cube.map.iMap[iQuad, iY + 1, iX] == 5)
                {
                    if (!bDead && dSpikeDelay < packet.TotalMS())
                    {
                        // bDead is set before the stunned animation starts; BeginStunnedAnimation
                        // has no bDead guard, so it still runs.
                        bDead = true;
                        packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.SPIDER_SLAKE);
                        packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.DIE);
                        BeginStunnedAnimation(ref packet);
                    }
                }
            }

            // Finally, idle animate the player
            if (!bStandStill && animSequence == AnimationSequence.WALK)
            {
                // Only a walk cycle is stopped here; a jump or landing sequence that is already
                // playing continues.
                BeginIdleAnimation(ref packet);
            }
        }

        // Check to see if the player should fall
        private void CheckForFall(ref GamePacket packet)
        {
            // Check which block we are standing on
            uint uCurrent;
            // Stays 0, which counts as open, unless a cell below is found; on the bottom row an
            // iQuad outside 0 to 3 matches no branch.
            uint uNextBelow = 0;
            // The cell indices are refreshed first so the lookups below use the current position.
            CheckMapPosition(ref packet);
            CheckQuad(ref packet);
            uCurrent = packet.Scene.level.cube.map.iMap[iQuad, iY, iX];
            if (iY < SceneVariables.ROWS - 1)
            {
                uNextBelow = packet.Scene.level.cube.map.iMap[iQuad, iY + 1, iX];
            }
            else
            {
                if (iQuad == 0)
                {
                    // On the bottom row the cell below lies on face 5. With iY = ROWS − 1 the row
                    // index iY − (ROWS − 1) is 0, so face 0 reads face 5's row 0 at the same
                    // column. Each other face maps its column onto face 5 in a different
                    // orientation.
                    uNextBelow = packet.Scene.level.cube.map.iMap[5, iY - (SceneVariables.ROWS - 1), iX];
                }
                else if (iQuad == 1)
                {
                    // Face 1 reads row iX and column iY, which is the last column on the bottom
                    // row.
                    uNextBelow = packet.Scene.level.cube.map.iMap[5, iX, iY];
                }
                else if (iQuad == 2)
                {
                    // The loop yields iTemp = 9 − iX for iX from 0 to ROWS − 1, mirroring the
                    // column, and leaves −1 otherwise.
                    int iTemp = -1;
                    for (int i = 0; i < SceneVariables.ROWS; i++)
                    {
                        if (iX == i)
                        {
                            iTemp = 9 - i;
                            break;
                        }
                    }
                    uNextBelow = packet.Scene.level.cube.map.iMap[5, iY, iTemp];
                }
                else if (iQuad == 3)
                {
                    // Face 3 reads row ROWS − 1 − iX and, on the bottom row, column 0.
                    uNextBelow = packet.Scene.level.cube.map.iMap[5, SceneVariables.ROWS - 1 - iX, iY - (SceneVariables.ROWS - 1)];
                }
            }

            // Check the block underneath this one 
            if (uNextBelow == 0 || uNextBelow == 3)
            {
                // An empty cell (0) or code 3 below starts a fall from rest: velocity and growth
                // are zeroed so the drop begins slowly.
                if (bCanJump)
                {
                    fJump = 0.0f;
                    fJumpDelta = 0.0f;
                    bCanJump = false;
                    if (!bDead)
                    {
                        BeginJumpingAnimation(ref packet);
                    }
                }
            }

            // If there is a block under this one, and it is a wall block, drop me
            if (uCurrent == 1 || uCurrent == 2 || uCurrent == 4 || uCurrent == 7)
            {
                // Inside a solid cell (1, 2, 4 or 7) Y snaps to the top of that row, for example
                // row 3 gives 3 × 38.25 = 114.75.
                v2Position.Y = iY * fFloorHeight;
            }
            else
            {
                // If player is over a gap, allow them to fall
                if (v2Position.Y < (iY + 1) * fFloorHeight)
                {
                    // A grounded player in a non-solid cell with Y < (iY + 1) × 38.25 also starts
                    // falling.
                    if (bCanJump)
                    {
                        fJump = 0.0f;
                        fJumpDelta = 0.0f;
                        bCanJump = false;
                        if (!bDead)
                        {
                            BeginJumpingAnimation(ref packet);
                        }
                    }
                }
            }
        }

        // Check for jump input
        private void UpdateJump(ref GamePacket packet)
        {
            // On the ground this only watches for a fresh jump press. In the air it integrates
            // fJump and resolves ceiling, floor, key and bottom-edge contact.
            if (bCanJump)
            {
                // Check if we should jump
                if (bAButtonArmed == false)
                {
                    // Reached only once the previous jump input has been released.
                    KeyboardState keyboardState = Keyboard.GetState();
                    if (keyboardState.IsKeyDown(Keys.Up) ||
                        GamePad.GetState(PlayerIndex.One).Buttons.A == ButtonState.Pressed)
                    {
                        if (!bDead)
                        {
                            bCanJump = false;
                            if (bStuckWithClassmate == false)
                            {
                                // The take-off velocity is −3.375 alone and −2.8125 when stuck
                                // with the classmate, giving a lower jump.
                                fJump = -3.375f;
                            }
                            else
                            {
                                fJump = -2.8125f;
                            }
                            fJumpDelta = 0.0f;
                            // Blocks another jump until both inputs are released, which the check
                            // at the end of this method detects.
                            bAButtonArmed = true;
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.JUMP);
                            BeginJumpingAnimation(ref packet);
                        }
                    }
                }
            }
            else
            {
                // Update jump state and clop fall speed to ensure no warp happening
                fJumpDelta += 0.01125f;
                // After n airborne updates, fJump = start + 0.01125 × n(n + 1) / 2. From −3.375 it
                // reaches exactly 0 at n = 24 (0.01125 × 300 = 3.375), the apex. At n = 56 it is
                // about 14.58, which is clamped to MAX_SPEED.
                fJump += fJumpDelta;
                if (fJump > MAX_SPEED)
                {
                    fJump = MAX_SPEED;
                }
                v2Position.Y += fJump;
                // The position moves before the face wrap and cell lookup, so the checks below see
                // the new cell.
                CheckQuad(ref packet);
                CheckMapPosition(ref packet);

                // Check blocks above (collide with ceiling)
                if (iY != 0)
                {
                    // A solid ceiling (1, 2, 4, 5 or 7) in the row above stops upward motion by
                    // zeroing fJump. fJumpDelta is kept, so the fall resumes at the accumulated
                    // rate.
                    uint uToCheck = packet.Scene.level.cube.map.iMap[iQuad, iY - 1, iX];
                    if (uToCheck == 1 || uToCheck == 2 || uToCheck == 4 || uToCheck == 5 || uToCheck == 7)
                    {
                        if (fJump < 0)
                        {
                            fJump = 0;
                        }
                    }
                }

                // Floor and pickup checks run only while moving down.
                if (fJump > 0)
                {
                    // Check if we hit the deck below
                    if (packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 1 ||
                        packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 7 ||
                        packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 5 ||
                        packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 4 ||
                        packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 2)
                    {
                        // Landing on a spike (5) kills the player, subject to the same grace
                        // window as walking onto one.
                        if (packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 5)
                        {
                            if (!bDead && dSpikeDelay < packet.TotalMS())
                            {
                                bDead = true;
                                BeginStunnedAnimation(ref packet);
                                packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.SPIDER_SLAKE);
                                packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.DIE);
                            }
                        }
                        // Y snaps to iY × 38.25, the player becomes grounded, and the cell indices
                        // are refreshed for the snapped position.
                        v2Position.Y = iY * fFloorHeight;
                        bCanJump = true;
                        packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.LAND);
                        if (!bDead)
                        {
                            BeginLandAnimation(ref packet);
                        }
                        CheckQuad(ref packet);
                        CheckMapPosition(ref packet);
                    }
                    else if (packet.Scene.level.cube.map.iMap[iQuad, iY, iX] == 6)
                    {
                        // A key cell met while falling is collected without stopping the fall.
                        packet.Scene.level.cube.map.iMap[iQuad, iY, iX] = 0;
                        bHasKey = true;
                        packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.KEY);
                    }

                    // Check if player went off the screen on the bottom
                    if (v2Position.Y > SceneVariables.SIZE)
                    {
                        // Below the bottom edge, face 5 is read with the same per-face mapping as
                        // in CheckForFall, here using ROWS − 1 − iX for face 2. Only codes 1, 2
                        // and 4 catch the player, at SIZE − 1.5.
                        uint uChecker = 0;
                        if (iQuad == 0)
                        {
                            uChecker = packet.Scene.level.cube.map.iMap[5, iY - (SceneVariables.ROWS - 1), iX];
                        }
                        else if (iQuad == 1)
                        {
                            uChecker = packet.Scene.level.cube.map.iMap[5, iX, iY];
                        }
                        else if (iQuad == 2)
                        {
                            int iTemp = -1;
                            for (int i = 0; i < SceneVariables.ROWS; i++)
                            {
                                if (iX == i)
                                {
                                    iTemp = SceneVariables.ROWS - 1 - i;
                                    break;
                                }
                            }
                            uChecker = packet.Scene.level.cube.map.iMap[5, iY, iTemp];
                        }
                        else if (iQuad == 3)
                        {
                            uChecker = packet.Scene.level.cube.map.iMap[5, SceneVariables.ROWS - 1 - iX, iY - (SceneVariables.ROWS - 1)];
                        }
                        if (uChecker == 1 || uChecker == 2 || uChecker == 4)
                        {
                            v2Position.Y = SceneVariables.SIZE - 1.5f;
                            bCanJump = true;
                            if (!bDead)
                            {
                                BeginLandAnimation(ref packet);
                            }
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.LAND);
                            CheckQuad(ref packet);
                            CheckMapPosition(ref packet);
                        }
                    }
                }
            }

            // Release space bar
            if (Keyboard.GetState().IsKeyUp(Keys.Up))
            {
                // Re-arms jumping only when Up and the A button are both up; this runs both on the
                // ground and in the air.
                if (GamePad.GetState(PlayerIndex.One).Buttons.A == ButtonState.Released)
                {
                    bAButtonArmed = false;
                }
            }
        }

        // Update player visibility in quads near the edges
        private void UpdateAlternativePosition(ref GamePacket packet)
        {
            // Tests the right edge, then the left edge, then the top edge, each within one cell of
            // the boundary; only the first match applies, and the bottom edge gets no copy.
            if (v2Position.X > SceneVariables.SIZE - fMapSizeDivByTen)
            {
                // The right-hand neighbour is the next face, with 3 wrapping to 0. The copy sits
                // at X − SIZE, so X = SIZE − 10 shows at −10 in that face's coordinates.
                iAltQuad = iQuad + 1;
                if (iAltQuad > 3)
                {
                    iAltQuad = 0;
                }
                v2AltPosition = v2Position;
                v2AltPosition.X -= SceneVariables.SIZE;
                fAltRotation = 0f;
            }
            else if (v2Position.X < fMapSizeDivByTen)
            {
                // Mirror case: the previous face, with 0 wrapping to 3, and the copy at X + SIZE.
                iAltQuad = iQuad - 1;
                if (iAltQuad < 0)
                {
                    iAltQuad = 3;
                }
                v2AltPosition = v2Position;
                v2AltPosition.X += SceneVariables.SIZE;
                fAltRotation = 0f;
            }
            else if (v2Position.Y < fMapSizeDivByTen)
            {
                // Near the top, the copy goes on face 4, turned to match how each side meets it.
                // Face 0 shifts down by SIZE. Face 1 maps (X, Y) to (SIZE + Y, SIZE − X) at −90°,
                // face 2 to (SIZE − X, −Y) at 180°, and face 3 to (−Y, X) at 90°.
                iAltQuad = 4;
                if (iQuad == 0)
                {
                    v2AltPosition = v2Position;
                    v2AltPosition.Y = v2Position.Y + SceneVariables.SIZE;
                    fAltRotation = MathHelper.ToRadians(0f);
                }
                else if (iQuad == 1)
                {
                    v2AltPosition = v2Position;
                    v2AltPosition.X = SceneVariables.SIZE + v2Position.Y;
                    v2AltPosition.Y = SceneVariables.SIZE - v2Position.X;
                    fAltRotation = MathHelper.ToRadians(-90f);
                }
                else if (iQuad == 2)
                {
                    v2AltPosition = v2Position;
                    v2AltPosition.X = SceneVariables.SIZE - v2Position.X;
                    v2AltPosition.Y = -SceneVariables.SIZE + (SceneVariables.SIZE - v2Position.Y);
                    fAltRotation = MathHelper.ToRadians(180f);
                }
                else if (iQuad == 3)
                {
                    v2AltPosition = v2Position;
                    v2AltPosition.X = -SceneVariables.SIZE + (SceneVariables.SIZE - v2Position.Y);
                    v2AltPosition.Y = v2Position.X;
                    fAltRotation = MathHelper.ToRadians(90f);
                }
            }
            else
            {
                // -1 means no edge copy.
                iAltQuad = -1;
            }
        }

        // Check which quad we are standing in
        private void CheckQuad(ref GamePacket packet)
        {
            // Horizontal wrapping happens first and may change iQuad, so the freeze test below
            // reads the face being entered. X wraps only when it is strictly outside 0 to SIZE.
            if (v2Position.X < 0f)
            {
                WalkIntoLeftQuad(ref packet);
            }
            if (v2Position.X > SceneVariables.SIZE)
            {
                WalkIntoRightQuad(ref packet);
            }
            // Vertical transitions are skipped while that face is frozen; Y ≥ SIZE is tested
            // before Y < 0.
            if (packet.Scene.level.cube.quad[iQuad].bFreeze == false)
            {
                if (v2Position.Y >= SceneVariables.SIZE)
                {
                    FallIntoBottomQuad(ref packet);
                }
                else if (v2Position.Y < 0f)
                {
                    JumpIntoTopQuad(ref packet);
                }
            }
        }

        // Rotates the player left quad and rotates the maps accordingly : whipping logically from left to right
        private void WalkIntoLeftQuad(ref GamePacket packet)
        {
            // Effects to create the illusion this quad is rotating
            packet.Scene.level.camera.fShift -= MathHelper.PiOver2;
            // bRotateXAxis flips on every horizontal face change, so its value depends on whether
            // an odd or even number of changes has happened.
            if (packet.Scene.level.cube.bRotateXAxis)
            {
                packet.Scene.level.cube.bRotateXAxis = false;
            }
            else
            {
                packet.Scene.level.cube.bRotateXAxis = true;
            }

            // Update players position to the other quad
            v2Position.X += SceneVariables.SIZE;

            // Set new players quad
            iAltQuad = iQuad;
            // iAltQuad keeps the face just left; iQuad steps down, with 0 wrapping to 3.
            iQuad--;
            if (iQuad < 0)
            {
                iQuad = 3;
            }

            // Set quad to check
            int iRotateQuad = 5;
            int iFlipTop = 4;

            // Prepare to iterate
            int iWidth = 10;
            // The loops below work on 10 × 10 grids, sized here rather than from ROWS.
            int iTall = 10;

            // Rotate the horizontal quad
            packet.Scene.level.cube.map.RotateMap(ref packet, ref iRotateQuad, true, true, false);
            // Faces 5 and 4 each turn a quarter turn in place through temporary copies: new[y, x]
            // = old[9 − x, y], so old[r, c] lands at [c, 9 − r] (old[0, 0] goes to [0, 9]). Cell
            // codes and per-cell rotations move together.
            uint[,] uTempArr = new uint[iTall, iWidth];
            float[,] fTempArr = new float[iTall, iWidth];
            for (uint y = 0; y < iTall; y++)
            {
                for (uint x = 0; x < iWidth; x++)
                {
                    uTempArr[y,x] = packet.Scene.level.cube.map.iMap[5, (iWidth - x - 1), y];
                    fTempArr[y, x] = packet.Scene.level.cube.map.fRotationMap[5, (iWidth - x - 1), y];
                }
            }
            for (uint y = 0; y < iTall; y++)
            {
                for (uint x = 0; x < iWidth; x++)
                {
                    packet.Scene.level.cube.map.iMap[5, y, x] = uTempArr[y, x];
                    packet.Scene.level.cube.map.fRotationMap[5, y, x] = fTempArr[y, x];
                }
            }
            // Face 5's background turns by +90° along with its cells.
            packet.Scene.level.cube.map.fBackgroundRotation[5] += MathHelper.ToRadians(90.0f);

            // Rotate the horizontal quad
            packet.Scene.level.cube.map.RotateMap(ref packet, ref iFlipTop, true, true, false);
            // Fresh arrays for face 4, with the same index mapping as face 5.
            uTempArr = new uint[iTall, iWidth];
            fTempArr = new float[iTall, iWidth];
            for (uint y = 0; y < iTall; y++)
            {
                for (uint x = 0; x < iWidth; x++)
                {
                    uTempArr[y, x] = packet.Scene.level.cube.map.iMap[4, (iWidth - x - 1), y];
                    fTempArr[y, x] = packet.Scene.level.cube.map.fRotationMap[4, (iWidth - x - 1), y];
                }
            }
            for (uint y = 0; y < iTall; y++)
            {
                for (uint x = 0; x < iWidth; x++)
                {
                    packet.Scene.level.cube.map.iMap[4, y, x] = uTempArr[y, x];
                    packet.Scene.level.cube.map.fRotationMap[4, y, x] = fTempArr[y, x];
                }
            }
            // Subtracting −90° adds 90°, the same turn as face 5.
            packet.Scene.level.cube.map.fBackgroundRotation[4] -= MathHelper.ToRadians(-90.0f);
        }

        // Rotates the player right quad and rotates the maps accordingly : whipping logically from right to left
        private void WalkIntoRightQuad(ref GamePacket packet)
        {
            // Effects to create the illusion this quad is rotating
            packet.Scene.level.camera.fShift += MathHelper.PiOver2;
            // Same toggle as in WalkIntoLeftQuad; camera.fShift moves by +π/2 here instead of
            // −π/2.
            if (packet.Scene.level.cube.bRotateXAxis)
            {
                packet.Scene.level.cube.bRotateXAxis = false;
            }
            else
            {
                packet.Scene.level.cube.bRotateXAxis = true;
            }

            // Update players position to the other quad
            v2Position.X -= SceneVariables.SIZE;

            // Set new players quad
            iAltQuad = iQuad;
            // iAltQuad keeps the face just left; iQuad steps up, with 3 wrapping to 0.
            iQuad++;
            if (iQuad > 3)
            {
                iQuad = 0;
            }

            // Set quad to check
            int iRotateQuad = 5;
            int iFlipTop = 4;

            // Prepare to iterate
            int iWidth = 10;
            int iTall = 10;

            // Rotate the horizontal quad
            packet.Scene.level.cube.map.RotateMap(ref packet, ref iRotateQuad, false, true, false);
            // The inverse quarter turn: new[y, x] = old[x, 9 − y], so old[r, c] lands at [9 − c,
            // r] (old[0, 0] goes to [9, 0]). Applying this mapping after WalkIntoLeftQuad's
            // mapping returns each cell to its starting index.
            uint[,] uTempArr = new uint[iTall, iWidth];
            float[,] fTempArr = new float[iTall, iWidth];
            for (uint y = 0; y < iTall; y++)
            {
                for (uint x = 0; x < iWidth; x++)
                {
                    uTempArr[y, x] = packet.Scene.level.cube.map.iMap[5, x, (iTall - y - 1)];
                    fTempArr[y, x] = packet.Scene.level.cube.map.fRotationMap[5, x, (iTall - y - 1)];
                }
            }
            for (uint y = 0; y < iTall; y++)
            {
                for (uint x = 0; x < iWidth; x++)
                {
                    packet.Scene.level.cube.map.iMap[5, y, x] = uTempArr[y, x];
                    packet.Scene.level.cube.map.fRotationMap[5, y, x] = fTempArr[y, x];
                }
            }
            // Face 5's background turns −90° here, and face 4's below also changes by −90°, the
            // opposite of WalkIntoLeftQuad.
            packet.Scene.level.cube.map.fBackgroundRotation[5] -= MathHelper.ToRadians(90.0f);

            // Rotate the horizontal quad
            packet.Scene.level.cube.map.RotateMap(ref packet, ref iFlipTop, false, true, false);
            uTempArr = new uint[iTall, iWidth];
            fTempArr = new float[iTall, iWidth];
            for (uint y = 0; y < iTall; y++)
            {
                for (uint x = 0; x < iWidth; x++)
                {
                    uTempArr[y, x] = packet.Scene.level.cube.map.iMap[4, x, (iTall - y - 1)];
                    fTempArr[y, x] = packet.Scene.level.cube.map.fRotationMap[4, x, (iTall - y - 1)];
                }
            }
            for (uint y = 0; y < iTall; y++)
            {
                for (uint x = 0; x < iWidth; x++)
                {
                    packet.Scene.level.cube.map.iMap[4, y, x] = uTempArr[y, x];
                    packet.Scene.level.cube.map.fRotationMap[4, y, x] = fTempArr[y, x];
                }
            }
            // Adding −90° mirrors the +90° that WalkIntoLeftQuad gives face 4.
            packet.Scene.level.cube.map.fBackgroundRotation[4] += MathHelper.ToRadians(-90.0f);
        }

        // Rotates the player bottom quad and rotates the maps accordingly : whipping logically from bottom to top
        private void FallIntoBottomQuad(ref GamePacket packet)
        {
            // Check if we need to fall off the edge of the screen
            bool bFalling = false;
            // Only code 0 on face 5 lets the player through. Faces 0 to 2 use the same index
            // mapping as CheckForFall, while face 3 reads row ROWS − 1 − iX in column 0.
            if (iQuad == 0 && packet.Scene.level.cube.map.iMap[5, iY - (SceneVariables.ROWS - 1), iX] == 0)
            {
                bFalling = true;
            }
            else if (iQuad == 1 && packet.Scene.level.cube.map.iMap[5, iX, iY] == 0)
            {
                bFalling = true;
            }
            else if (iQuad == 2)
            {
                int iTemp = -1;
                for (int i = 0; i < SceneVariables.ROWS; i++)
                {
                    if (iX == i)
                    {
                        iTemp = SceneVariables.ROWS - 1 - i;
                        break;
                    }
                }
                if (packet.Scene.level.cube.map.iMap[5, iY, iTemp] == 0)
                {
                    bFalling = true;
                }
            }
            else if (iQuad == 3)
            {
                int iTemp = -1;
                for (int i = 0; i < SceneVariables.ROWS; i++)
                {
                    if (iX == i)
                    {
                        iTemp = SceneVariables.ROWS - 1 - i;
                        break;
                    }
                }
                // For face 3 the loop gives ROWS − 1 − iX as the row, read in column 0.
                if (packet.Scene.level.cube.map.iMap[5, iTemp, 0] == 0)
                {
                    bFalling = true;
                }
            }
            
            // If falling
            if (bFalling)
            {
                // Update players position
                v2Position.Y -= SceneVariables.SIZE;
                
                // Rotate the map
                packet.Scene.level.cube.RotateUp(ref packet);
                
                // Update player quad values
                CheckQuad(ref packet);
                // CheckQuad runs again on the shifted position and can itself cause a further
                // transition.
                CheckMapPosition(ref packet);
            }
            else
            {
                // A closed cell on face 5 stops the player just inside the bottom edge, grounded
                // and playing the landing animation.
                v2Position.Y = SceneVariables.SIZE - 1.5f;
                bCanJump = true;
                BeginLandAnimation(ref packet);
            }
        }

        // Rotates the player top quad and rotates the maps accordingly : whipping logically from top to bottom
        private void JumpIntoTopQuad(ref GamePacket packet)
        {
            // Check if we need to fall off the edge of the screen
            bool bFalling = false;
            // Only code 0 on face 4 lets the player through. With iY = 0, face 0 reads row ROWS −
            // 1 of face 4, while the other faces use rotated mappings of iX. When the cell is
            // closed nothing here changes, so Y stays negative.
            if (iQuad == 0 && packet.Scene.level.cube.map.iMap[4, iY + (SceneVariables.ROWS-1), iX] == 0)
            {
                bFalling = true;
            }
            else if (iQuad == 1)
            {
                int iTemp = -1;
                for (int i = 0; i < SceneVariables.ROWS; i++)
                {
                    if (iX == i)
                    {
                        iTemp = SceneVariables.ROWS - 1 - i;
                        break;
                    }
                }
                // Face 1 reads row ROWS − 1 − iX in the last column.
                if (packet.Scene.level.cube.map.iMap[4, iTemp, SceneVariables.ROWS-1] == 0)
                {
                    bFalling = true;
                }
            }
            else if (iQuad == 2)
            {
                int iTemp = -1;
                for (int i = 0; i < SceneVariables.ROWS; i++)
                {
                    if (iX == i)
                    {
                        iTemp = SceneVariables.ROWS - 1 - i;
                        break;
                    }
                }
                if (packet.Scene.level.cube.map.iMap[4, iY, iTemp] == 0)
                {
                    bFalling = true;
                }
            }
            else if (iQuad == 3)
            {
                // Face 3 reads row iX in column 0.
                if (packet.Scene.level.cube.map.iMap[4, iX, 0] == 0)
                {
                    bFalling = true;
                }
            }

            // If falling
            if (bFalling)
            {
                // Update players position
                v2Position.Y += SceneVariables.SIZE;

                // Rotate the map
                for (uint i = 0; i < 3; i++ )
                {
                    // RotateUp is applied three times here but only once in FallIntoBottomQuad;
                    // cube.fInsanity is then negated.
                    packet.Scene.level.cube.RotateUp(ref packet);
                }
                // Hack
                packet.Scene.level.cube.fInsanity = packet.Scene.level.cube.fInsanity * -1f;

                // Update player quad values
                CheckQuad(ref packet);
                CheckMapPosition(ref packet);
            }
        }


        // Begin jumping animation
        private void BeginJumpingAnimation(ref GamePacket packet)
        {
            // Every Begin method except BeginStunnedAnimation does nothing while dead, so once
            // stunned the sequence is not replaced by these calls.
            if (!bDead)
            {
                animSequence = AnimationSequence.JUMP;
                iCurrentFrame = iSequenceBegin[(int)animSequence];
                // Starts at frame 11; UpdateJumpAnimation steps to frame 12 and holds there.
                dAnimationTimer = packet.TotalMS() + ANIMATION_TIMER;
            }
        }

        // Begin idle animation
        private void BeginIdleAnimation(ref GamePacket packet)
        {
            if (!bDead)
            {
                animSequence = AnimationSequence.STAND;
                // No timer is set, so if dAnimationTimer has already passed, the next
                // UpdateStandAnimation moves on at once.
                iCurrentFrame = iSequenceBegin[(int)animSequence];
            }
        }

        // Begin idle animation
        private void BeginIdleHairAnimation(ref GamePacket packet)
        {
            if (!bDead)
            {
                animSequence = AnimationSequence.IDLE_HAIR;
                // Also leaves the timer alone; UpdateStandAnimation sets a 3000 ms hold right
                // after calling this.
                iCurrentFrame = iSequenceBegin[(int)animSequence];
            }
        }

        // Begin idle animation
        private void BeginIdleLookAnimation(ref GamePacket packet)
        {
            if (!bDead)
            {
                animSequence = AnimationSequence.IDLE_LOOK;
                iCurrentFrame = iSequenceBegin[(int)animSequence];
                // UpdateIdleHairAnimation, its only caller here, replaces this 3000 ms with 4000
                // ms straight after.
                dAnimationTimer = packet.TotalMS() + 3000.0f;
            }
        }

        // Begin landing
        private void BeginLandAnimation(ref GamePacket packet)
        {
            if (!bDead)
            {
                animSequence = AnimationSequence.LAND;
                iCurrentFrame = iSequenceBegin[(int)animSequence];
                // LAND shows frames 0 and 1 for 100 ms each, then returns to standing.
                dAnimationTimer = packet.TotalMS() + ANIMATION_TIMER;
            }
        }

        // Begin walking animation
        private void BeginWalkingAnimation(ref GamePacket packet)
        {
            if (!bDead)
            {
                if (animSequence == AnimationSequence.JUMP)
                {
                    // Coming from a jump, the cycle starts on the last walk frame, 10, which the
                    // next tick wraps to 3; otherwise it starts at 3.
                    iCurrentFrame = iSequenceEnd[(int)AnimationSequence.WALK];
                }
                else
                {
                    iCurrentFrame = iSequenceBegin[(int)AnimationSequence.WALK];
                }
                
                animSequence = AnimationSequence.WALK;
                dAnimationTimer = packet.TotalMS() + ANIMATION_TIMER;
            }
        }

        // Begin stunned animation
        public void BeginStunnedAnimation(ref GamePacket packet)
        {
            // Public and with no bDead guard, so it can run right after death is set.
            animSequence = AnimationSequence.STUNNED;
            iCurrentFrame = iSequenceBegin[(int)animSequence];
            dAnimationTimer = packet.TotalMS() + ANIMATION_TIMER;
        }

        // Stand still, then start ruffling hair
        private void UpdateStandAnimation(ref GamePacket packet)
        {
            // Update animation frame
            if (dAnimationTimer < packet.TotalMS())
            {
                // STAND has only frame 2, so the first tick past the timer already exceeds the end
                // and starts IDLE_HAIR, holding frame 19 for 3000 ms.
                iCurrentFrame++;
                if (iCurrentFrame > iSequenceEnd[(int)animSequence])
                {
                    BeginIdleHairAnimation(ref packet);
                    dAnimationTimer = packet.TotalMS() + 3000;
                }
                else
                {
                    dAnimationTimer = packet.TotalMS() + ANIMATION_TIMER;
                }
            }
        }

        // Walk back and forth
        private void UpdateWalkAnimation(ref GamePacket packet)
        {
            // Update animation frame
            if (dAnimationTimer < packet.TotalMS())
            {
                iCurrentFrame++;
                // Loops frames 3 to 10 at 100 ms each.
                if (iCurrentFrame > iSequenceEnd[(int)animSequence])
                {
                    iCurrentFrame = iSequenceBegin[(int)animSequence];
                }
                dAnimationTimer = packet.TotalMS() + ANIMATION_TIMER;
            }
        }

        // Jump up/down
        private void UpdateJumpAnimation(ref GamePacket packet)
        {
            // Update animation frame
            if (dAnimationTimer < packet.TotalMS())
            {
                iCurrentFrame++;
                // Holds on frame 12 until another sequence starts; steps here take 200 ms.
                if (iCurrentFrame > iSequenceEnd[(int)animSequence])
                {
                    iCurrentFrame = iSequenceEnd[(int)animSequence];
                }
                dAnimationTimer = packet.TotalMS() + (ANIMATION_TIMER * 2.0f);
            }
        }

        // Warp back and forth on impact
        private void UpdateStunnedAnimation(ref GamePacket packet)
        {
            // Update animation frame
            if (dAnimationTimer < packet.TotalMS())
            {
                iCurrentFrame++;
                // Steps from 13 to 18 and stays on 18.
                if (iCurrentFrame > iSequenceEnd[(int)animSequence])
                {
                    iCurrentFrame = iSequenceEnd[(int)animSequence];
                }
                dAnimationTimer = packet.TotalMS() + ANIMATION_TIMER;
            }
        }

        // Play landing animation
        private void UpdateLandAnimation(ref GamePacket packet)
        {
            // Update animation frame
            if (dAnimationTimer < packet.TotalMS())
            {
                iCurrentFrame++;
                // Past frame 1 it switches to STAND at frame 2, and the 100 ms timer set next
                // still applies.
                if (iCurrentFrame > iSequenceEnd[(int)animSequence])
                {
                    BeginIdleAnimation(ref packet);
                }
                dAnimationTimer = packet.TotalMS() + ANIMATION_TIMER;
            }
        }

        // Ruffle player hair like a drunken yet ekcstatic fairy
        private void UpdateIdleHairAnimation(ref GamePacket packet)
        {
            // Update animation frame
            if (dAnimationTimer < packet.TotalMS())
            {
                // Frames 19 to 35 advance every 100 ms, except frame 24 (begin + 5), which holds
                // 2100 ms, and frame 29 (begin + 10), which holds 250 ms. Past 35 it starts
                // IDLE_LOOK on frame 36 and holds it for 4000 ms.
                iCurrentFrame++;
                if (iCurrentFrame > iSequenceEnd[(int)animSequence])
                {
                    BeginIdleLookAnimation(ref packet);
                    dAnimationTimer = packet.TotalMS() + 4000;
                }
                else
                {
                    if (iCurrentFrame == iSequenceBegin[(int)animSequence] + 5)
                    {
                        dAnimationTimer = packet.TotalMS() + ANIMATION_TIMER + 2000;
                    }
                    else if (iCurrentFrame == iSequenceBegin[(int)animSequence] + 10)
                    {
                        dAnimationTimer = packet.TotalMS() + ANIMATION_TIMER + 150;
                    }
                    else
                    {
                        dAnimationTimer = packet.TotalMS() + ANIMATION_TIMER;
                    }
                }
            }
        }

        // Look to left and right
        private void UpdateIdleLookAnimation(ref GamePacket packet)
        {
            // Update animation frame
            if (dAnimationTimer < packet.TotalMS())
            {
                // Frames 36 to 44: frame 38 (begin + 2) holds 550 ms, frame 42 (begin + 6) holds
                // 450 ms, and the others 100 ms. Past 44 it switches to STAND frame 2. The checks
                // below then compare against STAND's begin (4 and 8), neither matches, so 100 ms
                // passes before the hair cycle restarts.
                iCurrentFrame++;
                if (iCurrentFrame > iSequenceEnd[(int)animSequence])
                {
                    BeginIdleAnimation(ref packet);
                }
                if (iCurrentFrame == iSequenceBegin[(int)animSequence] + 2)
                {
                    dAnimationTimer = packet.TotalMS() + ANIMATION_TIMER + 450;
                }
                else if (iCurrentFrame == iSequenceBegin[(int)animSequence] + 6)
                {
                    dAnimationTimer = packet.TotalMS() + ANIMATION_TIMER + 350;
                }
                else
                {
                    dAnimationTimer = packet.TotalMS() + ANIMATION_TIMER;
                }
            }
        }
    }
}
