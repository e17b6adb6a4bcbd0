namespace Syletix
{
    //------------------------------------------------------------
    // SceneType
    //
    // SceneType is used to define what type of scene the game
    // is currently in.
    //------------------------------------------------------------
    public enum SceneType
    {
        /// <summary>
        /// _NOTHING is value 0, so a new or default scene field reads as _NOTHING rather than LOGO.
        /// </summary>
        _NOTHING,
        LOGO,
        MENU,
        LEVEL,
        STATS,
        CUTSCENE,
        QUIT
    };

    //------------------------------------------------------------
    // SceneState
    //
    // SceneState is used to define what state the scene is in.
    // Fading in, fading out, or the scene is idle.
    //------------------------------------------------------------
    public enum SceneState
    {
        /// <summary>
        /// FADING_IN is value 0 and is the default state.
        /// </summary>
        FADING_IN,
        IDLE,
        FADING_OUT
    };
}
