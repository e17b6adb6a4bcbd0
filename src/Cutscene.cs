/*
 * Holds the state of one cutscene: an XNA Video and VideoPlayer, a font, two caption strings with
 * their positions, a caption timer, a visibility flag, a caption colour and alpha, and integer
 * indices for the cutscene and the caption.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;

namespace Syletix
{
    //------------------------------------------------------------
    // Cutscene
    //
    // Stores information about the current cutscene.
    //------------------------------------------------------------
    public struct Cutscene
    {
        public Video video;
        public VideoPlayer player;
        public SpriteFont font;
        public string sCaption;
        public string sPreCaption;
        public Vector2 v2CaptionPosition;
        public Vector2 v2PreCaptionPosition;
        public double dCaptionTimer;
        public bool bCaption;
        public Color clrCaption;
        public float fCaptionAlpha;
        public int iCutscene;
        public int iCaption;
    }
}
