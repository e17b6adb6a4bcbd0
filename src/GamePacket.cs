/*
 * One shared object that the game's classes receive by ref in their load, update and save calls.
 * It gives them the content loader, the current scene, audio, saved data, input state and
 * per-level stats. A flag one class sets here, such as bTurningDisabled, is what the others read.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Syletix.Classes;

namespace Syletix
{
    //------------------------------------------------------------
    // GamePacket
    //
    // All that the parts of the game hand each other.
    //------------------------------------------------------------
    public class GamePacket
    {
        public LocalizedText LocalizedText;
        public ContentManager Content;
        public SpriteBatch SpriteBatch;
        public GraphicsDevice Graphics;
        public Random Rnd;
        public Rectangle TitleSafeArea;

        public GameAudioEngine Audio;
        public GameScene Scene;
        public GameEncryption Encryption;
        public GameDataManager GameData;

        public GameTime GameTime;
        public GamePadState GamePad;
        public PlayerIndex PlayerIndex;

        public Vector2 v2SpawnPosition;
        public LevelStats Stats;

        public bool bKillShaders;
        public bool bTurningDisabled;
        public bool Fullscreen;
        public bool PrevFullscreen;

        public double TotalMS()
        {
            // GameTime has to be set for the frame before this is called.
            return GameTime.TotalGameTime.TotalMilliseconds;
        }
    }
}
