/*
 * Declares the seven stages of the stats screen and Stats, which holds its current stage, finished
 * and replay flags, background art and two fonts. It also holds per-line alpha and colour arrays,
 * title, left and right text and option strings with positions, and accept and select icons with
 * positions.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Syletix
{
    //------------------------------------------------------------
    // StatState
    //
    // Defines the state the stats screen is in.
    //------------------------------------------------------------
    public enum StatState
    {
        TIME_BEGIN,
        TURNS_BEGIN,
        BONUS_BEGIN,
        BONUS_WAIT,
        END_BEGIN,
        END,
        END_WAIT
    };
    
    //------------------------------------------------------------
    // Stats
    //
    //------------------------------------------------------------
    public struct Stats
    {
        public StatState state;
        public bool bFinished;
        public bool bReplay;

        public Texture2D t2dBackground;
        public SpriteFont font;
        public SpriteFont title;
        /// <summary>
        /// These and the other arrays are references, so a copied Stats shares them with the
        /// original.
        /// </summary>
        public float[] fAlpha;
        public Color[] clrWhite;
        public Color[] clrRed;
        public Color[] clrBlack;
        public int iSelected;

        public string[] sTitle;
        public Vector2[] v2TitlePosition;
        
        public string[] sTextLeft;
        public Vector2[] v2TextLeftPosition;
        
        public string[] sTextRight;
        public Vector2[] v2TextRightPosition;
        
        public string[] sOption;
        public Vector2[] v2Option;

        public Vector2 v2Offset;
        public bool bCanSelectMenuOption;

        public Texture2D t2dAccept;
        public Texture2D t2dSelect;

        public Vector2 v2AcceptPosition;
        public Vector2 v2SelectPosition;
    }
}
