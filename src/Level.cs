/*
 * Groups the values that make up a level in play. These are the player, effects, cube, camera and
 * HUD, lists of push blocks and spiders, a classmate, level numbers, finish flags, a turn count
 * and timing and pause fields. LevelStats holds a finished level's time, turns, targets and
 * scores.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Syletix.Classes;

namespace Syletix
{
    //------------------------------------------------------------
    // Level
    //
    // Stores information about the current level.
    //------------------------------------------------------------
    public struct Level
    {
        public Player                 player;
        /// <summary>
        /// SpecialEffects is a class, so copying a Level shares this instance rather than
        /// duplicating it.
        /// </summary>
        public SpecialEffects     effect;
        /// <summary>
        /// SpecialEffects.Draw reads this through packet.Scene.level and skips the cube's PreDraw
        /// and Draw when it is null.
        /// </summary>
        public GameCube cube;
        public Camera               camera;
        public HUD                     hud;

        /// <summary>
        /// List is a reference type, so copies of a Level share the same push block and spider
        /// lists.
        /// </summary>
        public List<PushBlock> pushblocks;
        public List<Spider> spiders;
        public Classmate classmate;

        public uint iLevel;
        public int iNextLevel;
        public bool bLevelFinished;
        public bool bLevelSuccess;

        public uint iTurns;
        public double dStartTime;
        public double dPauseTime;
        public double dPauseStart;
        public bool bPaused;

        public bool bStartButtonArmed;

        public float fSpiderVolume;
        public float fLeastDistance;
    }

    //------------------------------------------------------------
    // LevelStats
    //
    // Stores the results of a finished level.
    //------------------------------------------------------------
    public struct LevelStats
    {
        public float fTime;
        public float fTurns;
        public uint iTargetTurns;
        public float fTargetTime;
        public float fTimeScore;
        public float fTurnScore;
        public float fTotalScore;
    }
}
