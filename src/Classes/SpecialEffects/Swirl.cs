/*
 * Holds one swirl's state, with position, rotation, scale and alpha each paired with a delta
 * field, plus a tint colour and a per-swirl random value. With no access modifier, the struct is
 * internal.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Syletix.Classes
{
    //------------------------------------------------------------
    // Swirl
    //
    // Structure stores the state of a single swirl.
    //------------------------------------------------------------
    struct Swirl
    {
        public Vector2 v2Position;
        public Vector2 v2Delta;
        public float fRotation;
        public float fRotationDelta;
        public float fScale;
        public float fScaleDelta;
        public float fAlpha;
        public float fAlphaDelta;
        public Color clr;
        public float fRnd;
    }
}
