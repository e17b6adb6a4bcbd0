/*
 * Persistent progress and settings, marked Serializable so the whole struct can be written and
 * read as one value: unlocked level count, score arrays, nullable best records, display and audio
 * options, and account fields.
 */
using System;

namespace Syletix
{
    //------------------------------------------------------------
    // GameData
    //
    // Data stored to file!
    //------------------------------------------------------------
    [Serializable]
    public struct GameData
    {
        public uint iLevelsUnlocked;

        public float[] fTimeScore;
        public float[] fTurnScore;

        /// <summary>
        /// Entries are float?, so an element can be null, which is distinct from a stored 0.
        /// </summary>
        public float?[] fBestTime;
        public float?[] fLeastTurns;

        public bool bCaptions;
        /// <summary>
        /// SpecialEffects reads this to choose between the cubist shader and the sprite fallback.
        /// </summary>
        public bool bShaders;
        public bool bFullscreen;
        public float fMusicVolume;
        public float fSoundVolume;

        public string sEmail;
        public string sUsername;
        public string sPassword;
    }
}
