/*
 * Plays whole levels through GameDriver, as a player would, with keys held for counts of frames.
 * It then checks the scene, level, player and saved data that result. Each test builds a
 * new-player GameDriver and disposes it, so the window and held keys do not carry over. Levels are
 * numbered from 0, so 35 is the last of the story's 36.
 */
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework.Audio;
using Syletix.Classes;
using Xunit;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace Syletix.Tests
{
    public class LevelTests
    {
        // Plays the level's route to its door, then waits for the stats screen to take input.
        private static void Finish(GameDriver d, int iLevel, string sRoute)
        {
            d.ToLevel(iLevel);
            d.Route(sRoute);
            // A route that misses the door fails here rather than in the long wait for the stats
            // screen.
            Assert.True(d.Scene.level.bLevelSuccess);
            // she fades out at the door by a tenth a frame, however many rooms are drawn beside hers
            float fAlpha = d.Scene.level.player.fAlpha;
            d.Frames(1);
            Assert.Equal(fAlpha * 0.9f, d.Scene.level.player.fAlpha, 4);
            d.WaitFor(() => d.Scene.type == SceneType.STATS && d.Scene.stats.state == StatState.END_WAIT, 300);
        }

        [Fact]
        public void LevelOneStartsWithTheIntroWhoseCaptionsLeadIntoLevelZero()
        {
            using (GameDriver d = new GameDriver())
            {
                d.ToMainMenu();
                // Option 0 opens the level select, where Enter on the first level starts the intro
                // rather than the level.
                d.SelectInMenu(0);
                d.Press(Keys.Enter);
                d.WaitFor(() => d.Scene.type == SceneType.CUTSCENE, 120);
                // Cutscene 0 is the intro; the conclusion is 1.
                Assert.Equal(0, d.Scene.cutscene.iCutscene);

                // the video plays in real time; its first caption comes after a second
                Thread.Sleep(1100);
                d.Frames(3);
                Assert.True(d.Scene.cutscene.bCaption);
                Assert.Equal(d.Packet.LocalizedText.Strings[(int)GameString.INTRO_00], d.Scene.cutscene.sCaption);

                // the cutscene takes Space once it has faded in
                d.Hold(Keys.Space);
                d.WaitFor(() => d.Scene.type == SceneType.LEVEL, 200);
                d.Release(Keys.Space);
                d.Frames(2);
                Map map = d.Scene.level.cube.map;
                Assert.Equal(0u, d.Scene.level.iLevel);
                // 57.6 is the centre of column 1 (1 × 38.4 + 19.2); only a range is asked of Y.
                Assert.Equal(57.6f, d.Scene.level.player.v2Position.X, 2);
                Assert.InRange(d.Scene.level.player.v2Position.Y, 344.25f, 345f);
                Assert.Equal(0, map.iDoorQuad);
                // The door stands at column 8's centre, 326.4, in face 0.
                Assert.Equal(326.4f, map.v2DoorPosition.X, 2);
                Assert.Equal(306f, map.v2DoorPosition.Y, 2);
                Assert.True(map.bHint);
                Assert.Equal(d.Packet.LocalizedText.Strings[(int)GameString.HINT_FIND_EXIT], map.sHint);
            }
        }

        [Fact]
        public void TheRouteOfLevelTwoFinishesItAndTheStatsShowTurnsAndTime()
        {
            using (GameDriver d = new GameDriver())
            {
                // The route idles 30 frames, then holds Q for 2 to make the one turn the stats
                // count. It then idles 100, walks right for 60 and holds Enter for 3.
                Finish(d, 1, ".:30 Q:2 .:100 R:60 N:3");
                Assert.Equal(1f, d.Packet.Stats.fTurns);
                Assert.InRange(d.Packet.Stats.fTime, 3f, 4f);
                // Title 0 holds the time rounded to a whole number, and title 1 holds the turns.
                Assert.Equal("Turns: 1", d.Scene.stats.sTitle[1]);
                Assert.Equal("Time: " + System.Math.Round(d.Packet.Stats.fTime), d.Scene.stats.sTitle[0]);
                Assert.Equal(new[] { "Next", "Replay", "Quit" }, d.Scene.stats.sOption);
            }
        }

        [Fact]
        public void EscapePausesAndRestartReloadsWhileQuitReturnsToTheMenu()
        {
            using (GameDriver d = new GameDriver())
            {
                d.ToLevel(0);
                d.Frames(30);
                d.Press(Keys.Escape);
                Assert.True(d.Scene.level.bPaused);
                d.Frames(60);
                d.Press(Keys.Enter);
                Assert.False(d.Scene.level.bPaused);
                // dPauseTime holds how long the game stayed paused; the 60 frames plus two presses
                // must bring it to at least 1000.
                Assert.True(d.Scene.level.dPauseTime >= 1000);

                // Walking right first lets the reload show as X going back to the spawn's 57.6.
                d.Route("R:50");
                // A restart builds a new GameScene, so this reference tells a reload from the same
                // scene.
                GameScene played = d.Scene;
                d.Press(Keys.Escape);
                d.Press(Keys.Down);
                // The second pause option restarts; the third quits to the menu.
                d.Press(Keys.Enter);
                d.WaitFor(() => d.Scene != played && d.Scene.type == SceneType.LEVEL, 120);
                d.Frames(2);
                Assert.Equal(0u, d.Scene.level.iLevel);
                Assert.Equal(57.6f, d.Scene.level.player.v2Position.X, 3);

                d.Press(Keys.Escape);
                d.Press(Keys.Down);
                d.Press(Keys.Down);
                d.Press(Keys.Enter);
                d.WaitFor(() => d.Scene.type == SceneType.MENU, 120);
            }
        }

        [Fact]
        public void NextStartsTheNextLevelWhichTheLevelSelectThenShowsUnlockedWithTheRecords()
        {
            using (GameDriver d = new GameDriver())
            {
                // No turn is taken, so level 0's best turns become 0.
                Finish(d, 0, "R:100 R+U:40 R:20 N:3");
                // Enter takes the stats screen's first option, Next.
                d.Press(Keys.Enter);
                d.WaitFor(() => d.Scene.type == SceneType.LEVEL, 120);
                Assert.Equal(1u, d.Scene.level.iLevel);
                // Finishing level 0 has unlocked a second level.
                Assert.Equal(2u, d.Packet.GameData.data.iLevelsUnlocked);

                d.Frames(10);
                d.Press(Keys.Escape);
                d.Press(Keys.Down);
                d.Press(Keys.Down);
                d.Press(Keys.Enter);
                d.WaitFor(() => d.Scene.type == SceneType.MENU && d.Scene.menu.state == MenuState.IDLE, 300);
                d.SelectInMenu(0);
                Assert.Equal("Best Turns: 0", d.Scene.menu.sScoreColumnTwo[0]);
                // The best time shows rounded to two decimals, and the nullable entry must hold a
                // value here.
                Assert.Equal("Best Time: " + System.Math.Round((double)d.Packet.GameData.data.fBestTime[0], 2), d.Scene.menu.sScoreColumnThree[0]);
                // Level 1 is unlocked but has no record, so its turns read ?, and level 2 is still
                // locked.
                Assert.Equal("Best Turns: ?", d.Scene.menu.sScoreColumnTwo[1]);
                Assert.Equal("<LOCKED>", d.Scene.menu.sScoreColumnTwo[2]);

                // Enter on an unlocked level past the first starts it, with no intro
                d.Press(Keys.Down);
                d.Press(Keys.Enter);
                d.WaitFor(() => d.Scene.type == SceneType.LEVEL, 120);
                Assert.Equal(1u, d.Scene.level.iLevel);
            }
        }

        [Fact]
        public void FinishingTheLastLevelPlaysTheConclusionThenTheMenu()
        {
            using (GameDriver d = new GameDriver())
            {
                // the jump over the spikes begins in the middle of the tile before them
                Finish(d, 35, "L:20 L+U:50 L:28 .:80 R:42 R+U:45 .:10 N:3");
                // Next on the last level leads to cutscene 1, the conclusion, instead of another
                // level.
                d.Press(Keys.Enter);
                d.WaitFor(() => d.Scene.type == SceneType.CUTSCENE, 120);
                Assert.Equal(1, d.Scene.cutscene.iCutscene);

                // Holding Escape skips the conclusion.
                d.Hold(Keys.Escape);
                d.WaitFor(() => d.Scene.type == SceneType.MENU, 200);
                d.Release(Keys.Escape);
            }
        }

        [Fact]
        public void SpikesKillAndTheLevelRestartsThreeSecondsLater()
        {
            using (GameDriver d = new GameDriver())
            {
                d.ToLevel(6);
                GameScene played = d.Scene;
                // a jump begun where the tile before the spikes starts clears them
                d.Route("R:49 R+U:44");
                // The spikes are cleared first, so the death that follows comes from walking back
                // left onto them.
                Assert.False(played.level.player.bDead);
                d.Hold(Keys.Left);
                d.WaitFor(() => played.level.player.bDead, 120);
                d.Release(Keys.Left);
                d.Frames(150);
                // 150 frames after the death, the same scene is still up and the restart has not
                // come yet.
                Assert.Same(played, d.Scene);
                d.WaitFor(() => d.Scene != played && d.Scene.type == SceneType.LEVEL, 120);
                // The restart reloads the same level, 6.
                Assert.Equal(6u, d.Scene.level.iLevel);
            }
        }

        [Fact]
        public void ASpiderKillsAndTheLevelRestarts()
        {
            using (GameDriver d = new GameDriver())
            {
                d.ToLevel(8);
                GameScene played = d.Scene;
                // No key is held; the spider reaches the player on its own within 600 frames.
                d.WaitFor(() => played.level.player.bDead, 600);
                d.WaitFor(() => d.Scene != played && d.Scene.type == SceneType.LEVEL, 300);
                Assert.False(d.Scene.level.player.bDead);
            }
        }

        [Fact]
        public void TheLockedDoorOpensOnlyWithTheKey()
        {
            using (GameDriver d = new GameDriver())
            {
                d.ToLevel(3);
                // Walking straight right to the door skips the key, so Enter there leaves the
                // level unfinished while the lock turns past half.
                d.Route("R:250 N:3");
                Assert.False(d.Scene.level.player.bHasKey);
                Assert.False(d.Scene.level.bLevelFinished);
                Assert.True(d.Scene.level.cube.map.bDoorHasLock);
                Assert.True(d.Scene.level.cube.map.fLockRotationPercentage > 0.5f);

                d.Press(Keys.Escape);
                d.Press(Keys.Down);
                d.Press(Keys.Enter);
                // Waits for the restarted level's player to fade in past half alpha before
                // walking.
                d.WaitFor(() => d.Scene.type == SceneType.LEVEL && !d.Scene.level.bLevelFinished && d.Scene.level.player.fAlpha > 0.5f, 120);
                // Going left for 60 frames picks up the key before the walk to the door.
                d.Route("L:60 R:250 N:3");
                Assert.True(d.Scene.level.player.bHasKey);
                Assert.True(d.Scene.level.bLevelSuccess);
            }
        }
    

        [Fact]
        public void AKeyHeldTurnsTheRoomOnceUntilItIsLetGo()
        {
            using (GameDriver d = new GameDriver())
            {
                d.ToLevel(1);
                // Holding Q for 90 frames counts as one turn.
                d.Route(".:30 Q:90");
                Assert.Equal(1u, d.Scene.level.iTurns);
                // Only after Q is let go does a new press give a second turn.
                d.Route(".:30 Q:2 .:60");
                Assert.Equal(2u, d.Scene.level.iTurns);
            }
        }

        // A level past the story's 36, read from the save folder as Map reads one: a corridor along row 0
        // of the front room runs off both sides; the left room has a shaft at column 4 down to its floor;
        // the top room is open above the right room's column 2 and the left room's column 7, and the
        // bottom room closed below the left room's column 4.
        private static void ToSideRoomsLevel(GameDriver d)
        {
            // The file is written only once the game has reached the menu.
            d.ToMainMenu();
            File.WriteAllText(GameDriver.SaveFolder + "/level_36.xml", "<Level><Cube Par=\"0\" Time=\"60\"/>"
                + Face("Front", "0000000000", "1111111111") + Face("Right", "0000000000", "1111111111")
                + Face("Back", "0000000000", "1111111111") + Face("Left", "0000000000", "1111011111")
                + Face("Top", "0000000000", "0000000000", "0000000101", "0000000000")
                + Face("Bottom", "0000000000", "0000000000", "0000000000", "0000000000", "0000000000", "1000000000")
                + "<SpawnPoint X=\"281.6\" Y=\"51\"/><Door Face=\"2\" X=\"281.6\" Y=\"51\" Rotation=\"0\"/></Level>");
            d.ToLevel(36);
        }

        // A face's element: the rows given from Row0, the last of them repeated down to Row9.
        private static string Face(string sName, params string[] rows)
        {
            string sFace = "<" + sName + " Image=\"room\"";
            // Row i takes rows[i], or the last row once i passes the end. E.g. Face("Front",
            // "0000000000", "1111111111") gives Row0 all 0 and Row1 to Row9 all 1.
            for (int i = 0; i < 10; i++) sFace += " Row" + i + "=\"" + rows[System.Math.Min(i, rows.Length - 1)] + "\"";
            return sFace + "/>";
        }

        [Fact]
        public void FromTheSideRoomsThePlayerClimbsIntoTheTopRoomAndStandsOnTheBottomOne()
        {
            // the right room's column 2 and the left room's column 7: up into the top room
            foreach (string sRoute in new[] { "R:140", "L:160" })
            {
                using (GameDriver d = new GameDriver())
                {
                    ToSideRoomsLevel(d);
                    d.Route(sRoute);
                    int iQuad = d.Scene.level.player.iQuad;
                    // R:140 must end in face 1 and L:160 in face 3.
                    Assert.Equal(sRoute[0] == 'R' ? 1 : 3, iQuad);
                    d.Hold(Keys.Up);
                    // Holding Up must make iOriginalID for the face she stood in read 4 within 40
                    // frames.
                    Assert.True(d.Until(() => d.Scene.level.cube.map.iOriginalID[iQuad] == 4, 40));
                }
            }

            // the left room, column 4: down the shaft onto the bottom room, and a jump from there
            using (GameDriver d = new GameDriver())
            {
                ToSideRoomsLevel(d);
                // After walking left 220 frames, she has 120 idle frames to fall down the shaft
                // and land.
                d.Route("L:220 .:120");
                Assert.Equal(3, d.Scene.level.player.iQuad);
                // An exact Y, so she has come to rest on the bottom room rather than still
                // falling.
                Assert.Equal(382.5f, d.Scene.level.player.v2Position.Y);
                d.Hold(Keys.Up);
                // A jump from there must lift her more than 12.5 within 30 frames.
                Assert.True(d.Until(() => d.Scene.level.player.v2Position.Y < 370f, 30));
            }
        }

        [Fact]
        public void RustyGearsRefuseTurns()
        {
            using (GameDriver d = new GameDriver())
            {
                d.ToLevel(11);
                // Q and E are each held for 2 frames, with pauses between, so both directions are
                // tried.
                d.Route(".:30 Q:2 .:30 E:2 .:30");
                Assert.True(d.Packet.bTurningDisabled);
                Assert.Equal(0u, d.Scene.level.iTurns);
                Assert.Equal(0f, d.Scene.level.cube.map.fRotation[0]);
            }
        }

        [Fact]
        public void SusansPiggybackLineCutsOffHerLastOne()
        {
            using (GameDriver d = new GameDriver())
            {
                // she says "Ouch!" as she lands, and, carried, has her first piggyback line 7.5 s later
                d.ToLevel(10);
                d.Route("R:60 .:300");
                Assert.True(d.Scene.level.classmate.bStuckWithSyletix);
                // The voice cue is read by reflection from GameAudioEngine's private classmate
                // field.
                FieldInfo voice = typeof(GameAudioEngine).GetField("classmate", BindingFlags.NonPublic | BindingFlags.Instance);
                Cue ouch = (Cue)voice.GetValue(d.Packet.Audio);
                Assert.True(ouch.bPlaying);

                d.Frames(150);
                // 150 frames later, a new cue fills the field and the Ouch cue has been stopped.
                Assert.NotSame(ouch, voice.GetValue(d.Packet.Audio));
                Assert.False(ouch.bPlaying);
            }
        }

        [Fact]
        public void TheDoorWaitsForTheClassmateToComeAlong()
        {
            using (GameDriver d = new GameDriver())
            {
                d.ToLevel(9);
                // jump over Chauncey instead of picking him up, then on to the door in the next room
                d.Route(".:20 R:50 R+U:50 R:120 R:60");
                Assert.False(d.Scene.level.classmate.bStuckWithSyletix);
                Assert.Equal(1, d.Scene.level.player.iQuad);
                // She is between the centres of columns 4 and 6 of face 1: 4 × 38.4 + 19.2 = 172.8
                // and 6 × 38.4 + 19.2 = 249.6.
                Assert.InRange(d.Scene.level.player.v2Position.X, 172.8f, 249.6f);
                d.Route("N:3 .:3");
                // Enter at the door without the classmate does not finish the level.
                Assert.False(d.Scene.level.bLevelFinished);
            }
        }
    }
}
