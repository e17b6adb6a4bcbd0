/*
 * Defines four control icon kinds and ControlIcon, a value type bundling a texture with the
 * position, origin, tint, separate alpha and scale a sprite draw uses. It has no methods, so any
 * fading or scaling is done by code that writes these fields.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Syletix.Classes
{
    //------------------------------------------------------------
    // Enumeration defining all the control icons.
    //------------------------------------------------------------
    public enum ControlIconType
    {
        JUMP,
        OPEN_DOOR,
        ROTATE_LEFT,
        ROTATE_RIGHT
    };

    //------------------------------------------------------------
    // ControlIcon
    //
    // An icon that defines a control.
    //------------------------------------------------------------
    public struct ControlIcon
    {
        public Texture2D t2dImage;
        public Vector2 v2Position;
        public Vector2 v2Origin;
        public Color clr;
        public float fAlpha;
        public float fScale;
    }
}
