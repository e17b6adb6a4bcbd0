/*
 * Holds the logo screen's state: a texture with origin and position, a tint colour, a timer,
 * first-update and finished flags, and a file name string.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Syletix
{
    //------------------------------------------------------------
    // Logo
    //------------------------------------------------------------
    public struct Logo
    {
        public Texture2D t2dLogo;
        public Vector2 v2LogoOrigin;
        public Vector2 v2LogoPosition;
        public bool bFinished;
        public double dLogoTimer;
        public bool bFirstUpdate;
        public Color clr;
        public string sFile;
    }
    
}
