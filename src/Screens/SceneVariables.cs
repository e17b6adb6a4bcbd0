namespace Syletix.Screens
{
    //------------------------------------------------------------
    // SceneVariables
    //
    // The size of a face of the cube and its rows of tiles.
    //------------------------------------------------------------
    public struct SceneVariables
    {
        public const float SIZE = GameInfo.MAP_SIZE;
        public const int ROWS = 10;
    }
}
