using System;
using Microsoft.Xna.Framework;

namespace Syletix.Classes
{
    /// <summary>
    /// Orbits the origin at a fixed radius, turning its yaw toward fShift a little each frame.
    /// </summary>
    public class Camera
    {
        #region Member Variables

        // How far out the camera circles the cube, and how much of the way to fShift it turns a frame.
        private const float DISTANCE = 4.5f;
        private const float EASING = 0.1f;

        public Vector3 v3Position;
        public Vector3 v3Target;
        public Vector3 v3Light;

        public float fFieldOfView;
        public float fAspectRatio;
        public float fVisibility;

        // The yaw the camera turns toward: a quarter turn for each face walked into.
        public float fShift;
        private float fYaw;

        #endregion

        public Camera()
        {
            fFieldOfView = MathHelper.PiOver4;
            fAspectRatio = (float)GameInfo.SCREEN_WIDTH / (float)GameInfo.SCREEN_HEIGHT;
            fVisibility = 100.0f;

            v3Target = Vector3.Zero;
            v3Position = new Vector3(0.0f, 0.0f, DISTANCE);
            v3Light = new Vector3(1.0f, 1.0f, 1.0f);
        }

        public void Update(ref GamePacket packet)
        {
            // Closes a tenth of the remaining gap each frame, so a gap of 1.0 becomes 0.9, then
            // 0.81, and never overshoots.
            fYaw += (fShift - fYaw) * EASING;

            // A yaw of 0 gives (0, 0, 4.5), the starting position; Y is never changed here.
            v3Position.X = (float)Math.Sin(fYaw) * DISTANCE;
            v3Position.Z = (float)Math.Cos(fYaw) * DISTANCE;
        }
    }
}
