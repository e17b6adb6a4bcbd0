/*
 * Compile-time constants shared across the game; SpecialEffects sizes its render target and screen
 * rectangle from SCREEN_WIDTH and SCREEN_HEIGHT.
 */
namespace Syletix
{
    //------------------------------------------------------------
    // GameInfo
    //
    // Global Information!
    //------------------------------------------------------------
    public struct GameInfo
    {
        public const bool DEBUG = false;

        public const uint SCREEN_WIDTH = 800;
        public const uint SCREEN_HEIGHT = 600;
        /// <summary>
        /// Milliseconds in one frame at 60 frames per second: 1000/60, about 16.67.
        /// </summary>
        public const double MS_PER_FRAME = 1.0 / 60.0 * 1000.0;

        public const float MAP_SIZE = 384.0f;
        public const uint STORY_LEVELS = 36;
        public const uint MAX_LEVELS = 100;
    }
    
}
