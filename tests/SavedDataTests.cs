/*
 * Drives the game through GameDriver to check which settings persist and what a new player sees.
 * The first test changes options in the menu and leaves with Escape. It then reads the result back
 * twice: once by feeding the driver's packet to a fresh GameDataManager, and once by starting a
 * second driver built with false. The second test checks the level list and locking for a new
 * player.
 */
using Xunit;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace Syletix.Tests
{
    public class SavedDataTests
    {
        [Fact]
        public void OptionsSavedWithEscapeAreThereForANewGameDataManager()
        {
            using (GameDriver d = new GameDriver())
            {
                d.ToMainMenu();
                d.SelectInMenu(1);
                Assert.Equal("Music Volume: 100%", d.Scene.menu.sOptions[0]);

                // Forty Left presses must lower the shown music volume by twenty points, from 100%
                // to 80%.
                d.Press(Keys.Left, 40);
                Assert.Equal("Music Volume: 80%", d.Scene.menu.sOptions[0]);
                d.Press(Keys.Down);
                d.Press(Keys.Left, 40);
                d.Press(Keys.Down);
                d.Press(Keys.Left);
                // After forty Left presses on the second option and one on the third, Hints must
                // read Off.
                Assert.Equal("Hints: Off", d.Scene.menu.sOptions[2]);
                d.Press(Keys.Escape);
                // Escape must bring back the main menu within the bound of 200 given to WaitFor.
                d.WaitFor(() => d.Scene.menu.type == MenuType.MAIN, 200);

                GamePacket packet = d.Packet;
                GameDataManager restarted = new GameDataManager();
                restarted.LoadData(ref packet);
                // The last argument is a precision, so 0.8 is compared to three decimal places.
                Assert.Equal(0.8f, restarted.data.fMusicVolume, 3);
                // Hints set to Off is expected to surface as bCaptions false, while bShaders stays
                // true.
                Assert.False(restarted.data.bCaptions);
                Assert.True(restarted.data.bShaders);
            }

            // This driver, built with false, must show the 0.8 volume and Hints Off that the first
            // driver left behind.
            using (GameDriver d = new GameDriver(false))
            {
                d.ToMainMenu();
                Assert.Equal(0.8f, d.Packet.Audio.SoundCategory.fVolume, 3);
                d.SelectInMenu(1);
                Assert.Equal("Music Volume: 80%", d.Scene.menu.sOptions[0]);
                Assert.Equal("Hints: Off", d.Scene.menu.sOptions[2]);
            }
        }

        [Fact]
        public void ANewPlayerHasLevelOneUnlockedAndLevelTwoLocked()
        {
            using (GameDriver d = new GameDriver())
            {
                d.ToMainMenu();
                Assert.Equal(1u, d.Packet.GameData.data.iLevelsUnlocked);
                d.SelectInMenu(0);
                Assert.Equal(MenuType.NEW_GAME, d.Scene.menu.type);
                // There are 36 level rows, labelled from 1, so index 35 reads Level 36.
                Assert.Equal(36, d.Scene.menu.sOptions.Length);
                Assert.Equal("Level 36", d.Scene.menu.sOptions[35]);
                Assert.Equal("Best Turns: ?", d.Scene.menu.sScoreColumnTwo[0]);
                Assert.Equal("Best Time: ?", d.Scene.menu.sScoreColumnThree[0]);
                Assert.Equal("<LOCKED>", d.Scene.menu.sScoreColumnTwo[1]);

                // the list scrolls past the fifth row
                for (int i = 0; i < 4; i++) d.Press(Keys.Down);
                Assert.Equal(2, d.Scene.menu.iScrollBegins);
                for (int i = 0; i < 3; i++) d.Press(Keys.Up);

                // Enter on a locked level does nothing
                d.Press(Keys.Down);
                // The selection is now at index 2 (0 + 4 − 3 + 1), which is Level 3, beyond the
                // single unlocked level.
                d.Press(Keys.Enter);
                d.Frames(60);
                Assert.Equal(SceneType.MENU, d.Scene.type);
                Assert.False(d.Scene.bFinished);
            }
        }
    }
}
