/*
 * Plays levels through GameDriver and checks how a push block falls and settles, how turns wait
 * for it, and how the camera follows a change of face. It reads the level's objects directly. Each
 * test starts a new player and disposes the driver at the end.
 */
using Microsoft.Xna.Framework;
using Syletix.Classes;
using Xunit;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace Syletix.Tests
{
    public class PushBlockAndCameraTests
    {
        [Fact]
        public void ABlockDroppedByATurnIntoItsCradleSettlesAndTheObstaclesClear()
        {
            using (GameDriver d = new GameDriver())
            {
                d.ToLevel(4);
                d.Frames(30);
                PushBlock block = d.Scene.level.pushblocks[0];
                uint[,,] iMap = d.Scene.level.cube.map.iMap;
                Assert.False(block.bActive);
                // Before any turn the block is at rest, and its cell in face 0 already holds 2,
                // the value PushBlock writes on settling.
                Assert.Equal(2u, iMap[0, block.iY, block.iX]);

                d.Route("E:2");
                Assert.Equal(1u, d.Scene.level.iTurns);
                Assert.True(block.bActive);
                Assert.Equal(3u, iMap[0, 8, 8]);
                Assert.Equal(4u, iMap[0, 8, 4]);

                d.WaitFor(() => !block.bActive, 200);
                Assert.Equal(8, block.iY);
                Assert.Equal(8, block.iX);
                // This is column 8's centre: 8 × 38.4 + 19.2 = 326.4.
                Assert.Equal(326.4f, block.v2Position.X, 2);
                Assert.Equal(2u, iMap[0, 8, 8]);

                d.WaitFor(() => iMap[0, 8, 4] == 0, 60);
                Assert.Equal(0f, d.Scene.level.cube.map.fObstacleAlpha[0]);
                d.Frames(5);
                Assert.Equal(2u, iMap[0, 8, 8]);
            }
        }

        [Fact]
        public void NoTurnIsTakenWhileABlockFalls()
        {
            using (GameDriver d = new GameDriver())
            {
                d.ToLevel(4);
                d.Route(".:30 E:2 .:200");
                PushBlock block = d.Scene.level.pushblocks[0];
                Assert.False(block.bActive);

                // Q turns the block's cradle up to the ceiling, and the block falls the room's height
                d.Route("Q:2");
                Assert.Equal(2u, d.Scene.level.iTurns);
                d.WaitFor(() => !d.Scene.level.cube.quad[0].bFreeze && block.bMoving, 200);

                d.Hold(Keys.E);
                // While the block moves, holding E must add no turn; the loop ends when PostUpdate
                // clears bMoving on landing.
                while (block.bMoving)
                {
                    d.Frames(1);
                    Assert.Equal(2u, d.Scene.level.iTurns);
                }
                // Once the block has landed, the same held key gives the third turn.
                d.WaitFor(() => d.Scene.level.iTurns == 3, 30);
                d.Release(Keys.E);
            }
        }

        [Fact]
        public void WalkingIntoTheNextFaceMovesTheCameraAQuarterTurn()
        {
            using (GameDriver d = new GameDriver())
            {
                d.ToLevel(9);
                Camera camera = d.Scene.level.camera;
                Assert.Equal(0f, camera.fShift);
                Assert.True(camera.v3Position.Z > 1f);

                d.Hold(Keys.Right);
                d.WaitFor(() => d.Scene.level.player.iQuad == 1, 400);
                d.Release(Keys.Right);
                Assert.Equal(MathHelper.PiOver2, camera.fShift, 4);

                d.Frames(60);
                Assert.True(camera.v3Position.X > 4f);
                // If the camera updates each frame, fYaw closes a tenth of the gap each time.
                // After 60 updates 0.9^60 ≈ 0.0018 of the quarter turn remains, so yaw ≈ 1.5679, X
                // ≈ 4.5 and Z ≈ 0.013, which is 0 to one decimal place.
                Assert.Equal(0f, camera.v3Position.Z, 1);
            }
        }
    }
}
