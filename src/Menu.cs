/*
 * Declares the menu's three fade phases, its set of screens, and Menu, a struct holding what the
 * menu keeps between frames. That includes fonts, title and background art with alphas and
 * colours, option and score-column text with positions, selection and key fields, and scroll and
 * sound-test timers. It also holds a shader with its step, two banks of light textures, input
 * icons, account strings and flags, a Thread reference and sThread_ message strings.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using System.Threading;

namespace Syletix
{
    //------------------------------------------------------------
    // MenuState
    //------------------------------------------------------------
    public enum MenuState
    {
        FADING_IN,
        IDLE,
        FADING_OUT
    };

    //------------------------------------------------------------
    // MenuType
    //------------------------------------------------------------
    public enum MenuType
    {
        MAIN,
        NEW_GAME,
        OPTIONS,
        CREDITS,
        HIGH_SCORES,
        EXTRA,
        BONUS_LEVELS,
        SERVICE_UNAVAILABLE,
        REGISTER_ACCOUNT
    };

    //------------------------------------------------------------
    // Menu
    //
    // Stores information about menu-related variables.
    //------------------------------------------------------------
    public struct Menu
    {
        public SpriteFont font;
        public SpriteFont copyright;

        public Texture2D t2dTitle;
        public Vector2 v2TitlePosition;
        public Texture2D t2dTitleNightmare;
        public Vector2 v2TitleNightmarePosition;
        public float fTitleStep;
        public float fTitleAlpha;
        public Color clrTitle;

        public Texture2D t2dBackground;
        public Vector2 v2BackgroundPosition;
        public float fBackgroundAlpha;
        public Color clrBackground;

        public Texture2D t2dSyletix;
        public Vector2 v2SyletixPosition;
        public float fSyletixScale;

        /// <summary>
        /// Arrays, textures, the effect and the thread are references, so assigning a Menu copies
        /// only the references and both copies point at the same objects.
        /// </summary>
        public string[] sOptions;
        public Vector2[] v2OptionPosition;

        public string[] sScoreColumnTwo;
        public Vector2[] v2ScoreColumnTwoPosition;

        public string[] sScoreColumnThree;
        public Vector2[] v2ScoreColumnThreePosition;

        public int iSelected;
        public bool bCanNavigateUpDown;
        public bool bCanNavigateLeftRight;
        /// <summary>
        /// A single Keys value, not a full keyboard state.
        /// </summary>
        public Keys prevKey;
        public bool bPrevEnterKey;
        public bool bEnterKey;

        /// <summary>
        /// MenuState has the same three names as SceneState but is a separate enum, so one cannot
        /// be assigned to the other without a cast.
        /// </summary>
        public MenuState state;
        public MenuType type;
        /// <summary>
        /// Separate from type, so a current screen and a following screen can be held at the same
        /// time.
        /// </summary>
        public MenuType nextType;
        public Vector2 v2Offset;
        public float fMenuSpacing;
        public float fFontAlpha;
        public Color clrWhite;
        public Color clrGray;
        public Color clrBlack;

        public string sCopyright;
        public Vector2 v2CopyrightPosition;

        public bool bNote;
        public string sNote;
        public Vector2 v2NotePosition;

        public bool bScroll;
        public int iScrollBegins;
        public double dScrollDelay;

        public double dSoundTest;

        public Effect effect;
        public float fStep;

        public Texture2D[] t2dLight;
        public float[] fLightAlpha;
        public Color[] clrLight;
        
        public Texture2D[] t2dLightRight;
        public float[] fLightRightAlpha;
        public Color[] clrLightRight;

        public Texture2D[] t2dInput;
        public Vector2[] v2Input;
        public int[] iInputOrder;

        public float fHighScore;
        public string sEmail;
        public string sPassword;
        public string sUsername;
        public Thread webThread;

        public bool bWait;
        public bool bSuccess;
        public bool bWipeAccountInformation;
        public bool bSaveAccountInformation;
        public bool bWipePasswordInformation;

        public string sThread_YourScore;
        public string sThread_LeaderboardUnavailable;
        public string sThread_BadUsername;
        public string sThread_BadConfirmation;
        public string sThread_BadConnection;
        public string sThread_Level;
    }
}
