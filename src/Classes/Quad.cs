/*
 * Declares four animation sequence names and Quad, a plain value type holding a 3D position and
 * rotation vector, a scale, current and target rotation angles, and a freeze flag paired with a
 * timer.
 */
using Microsoft.Xna.Framework;

namespace Syletix.Classes
{
    //------------------------------------------------------------
    // Enumeration defining the animation sequences.
    //------------------------------------------------------------
    public enum AnimationSequence
    {
        STAND,
        STUNNED,
        PIGGYBACK,
        TURN
    };

    //------------------------------------------------------------
    // Quad
    //------------------------------------------------------------
    public struct Quad
    {
        public Vector3 v3Position;
        public Vector3 v3Rotation;
        public float fScale;
        public float fTargetRotation;
        public float fRotation;
        public bool bFreeze;
        public double dFreezeTimer;
    };
}
