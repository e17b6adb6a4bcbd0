/*
 * Renders a level as six textured quads arranged into a cube around the origin, and keeps per-face
 * game state in step when the cube is rolled up around the player's face. The constructor loads a
 * Map by level number, builds one shared 2x2 quad mesh and effect through BuildQuad, and places
 * the six faces: indices 0 to 3 form a ring around the vertical axis and 4 and 5 cap the top and
 * bottom. Each frame Update eases face spins and the whole-cube rotation, fades and then clears
 * obstacles on faces with no cells of value 3, and then updates the map. Draw rebuilds the quad's
 * texture coordinates for each face's spin and draws it with that face's map texture. RotateUp
 * cycles the per-face map data, the door, push blocks and spiders through the player, top, back
 * and bottom faces, and sets fInsanity, which Update decays and Draw adds to the tilt.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Syletix.Classes
{
    /// <summary>
    /// Face index k means the same face everywhere here: in quad, in the map's per-face arrays, and
    /// in the iQuad values of the player, push blocks and spiders.
    /// </summary>
    public class GameCube
    {
        #region Member Variables

        // Constants.
        private const float SQUARE_OF_HALF = 0.7050f;
        private const float PI_OVER_180 = 0.017453292f;

        // Objects.
        public Quad[] quad = new Quad[6];
        public Map map;
        /// <summary>
        /// Four corners of the single 2x2 quad that is reused for every face; BuildQuad rewrites
        /// their texture coordinates before each face is drawn.
        /// </summary>
        private VertexPositionNormalTexture[] vertex;
        /// <summary>
        /// Sized for exactly four vertices; created by the first BuildQuad call and refilled by
        /// every later one.
        /// </summary>
        private DynamicVertexBuffer vBuffer;
        private DynamicIndexBuffer index;
        /// <summary>
        /// Two triangles over the four corners, built once when BuildQuad runs with bUpdateIndices
        /// true.
        /// </summary>
        private Int16[] indexList;
        /// <summary>
        /// Declaration for VertexPositionNormalTexture that Draw sets on the device in every pass.
        /// </summary>
        private VertexDeclaration vDec;
        /// <summary>
        /// Created in the constructor's BuildQuad call, so Draw depends on the constructor having
        /// finished.
        /// </summary>
        private BasicEffect quadEffect;

        // Floats.
        private float fRotation;
        /// <summary>
        /// Recomputed from the player's vertical position in every Update, so a value set elsewhere
        /// lasts only until the next Update.
        /// </summary>
        public float fTargetRotation;
        /// <summary>
        /// Extra tilt in radians added to the main tilt axis in Draw; RotateUp sets it to plus or
        /// minus 90 degrees and Update shrinks it each frame.
        /// </summary>
        public float fInsanity;
        /// <summary>
        /// Side tilt factor from the player's horizontal position, recomputed for each face in
        /// Draw; it stays within -0.5..0.5 while the player's X stays within 0..384.
        /// </summary>
        public float fRotationScale;

        // Uints.
        private uint i;
        /// <summary>
        /// Loop counters kept as fields: i drives the face loops in Update and Draw, j drives both
        /// Draw's pass loop and BuildQuad's loops, so BuildQuad must not be called from inside
        /// Draw's pass loop.
        /// </summary>
        private int j;

        // Bools.
        public bool bRotateXAxis = true;

        // Angle to start the cube rotation at.
        public float fRotationShift = 45f;

        // Misc Objects.
        Matrix _mProjection;
        /// <summary>
        /// Matrix fields reused every frame so the out and ref overloads of the Matrix builders can
        /// write into them.
        /// </summary>
        Matrix _mView;
        Matrix _mRotation;
        Matrix _mTranslation;
        /// <summary>
        /// Whole-cube tilt chosen in Draw from the player's face and bRotateXAxis; it is the same
        /// for all six faces within a frame.
        /// </summary>
        Matrix mR;
        /// <summary>
        /// Scratch vectors for the face-normal calculation in BuildQuad.
        /// </summary>
        Vector3 firstvec;
        Vector3 secondvec;
        Vector3 normal;

        /// <summary>
        /// RotateUp sets this to 0 when rolling up from face 1; Update then raises it by 0.01 per
        /// frame until it is at least 1, about 100 frames later.
        /// </summary>
        public float fInsanityInversionScale = 1.0f;

        /// <summary>
        /// Passed by ref to CreateLookAt, so Draw resets it to Vector3.Up before each use.
        /// </summary>
        Vector3 _v3Up = Vector3.Up;


        #endregion

        /// <summary>
        /// Loads the level's map and builds the shared mesh, then places the six faces of a cube
        /// with edge 2 centered on the origin.
        /// </summary>
        public GameCube(ref GamePacket packet, ref uint iLevel)
        {
            // Level numbers below 10 get a leading zero: iLevel 7 loads "level_07", 12 loads
            // "level_12" and 100 loads "level_100".
            if (iLevel < 10)
            {
                map = new Map(ref packet, "level_0" + iLevel);
            }
            else
            {
                map = new Map(ref packet, "level_" + iLevel);
            }
            vertex = new VertexPositionNormalTexture[4];

            vDec = new VertexDeclaration(packet.Graphics, VertexPositionNormalTexture.VertexElements);

            // Must run before any Draw: with bUpdateIndices true this call creates indexList, both
            // buffers and quadEffect; angle 0 gives the unturned texture layout.
            BuildQuad(ref packet, 0, true);

            // Create the 6 quads that will build the cube.
            quad[0].v3Position = new Vector3(0.0f, 0.0f, 1.0f);
            // The quad already lies in the XY plane, so face 0 needs no turn; the translation of 1
            // moves it to z = 1.
            quad[0].v3Rotation = new Vector3(0.0f, 0.0f, 0.0f);
            quad[0].fTargetRotation = 0.0f;

            quad[1].v3Position = new Vector3(1.0f, 0.0f, 0.0f);
            // Faces 1 to 3 are turned by yaw only, 90, 180 and -90 degrees, so together with face
            // 0 they form the ring around the vertical axis.
            quad[1].v3Rotation = new Vector3(0.0f, MathHelper.ToRadians(90), 0.0f);
            quad[1].fTargetRotation = 0.0f;

            quad[2].v3Position = new Vector3(0.0f, 0.0f, -1.0f);
            quad[2].v3Rotation = new Vector3(0.0f, MathHelper.ToRadians(180), 0.0f);
            quad[2].fTargetRotation = 0.0f;

            quad[3].v3Position = new Vector3(-1.0f, 0.0f, 0.0f);
            quad[3].v3Rotation = new Vector3(0.0f, MathHelper.ToRadians(-90), 0.0f);
            quad[3].fTargetRotation = 0.0f;

            quad[4].v3Position = new Vector3(0.0f, 1.0f, 0.0f);
            // Faces 4 and 5 are pitched by -90 and 90 degrees and moved to y = 1 and y = -1;
            // RotateUp treats them as the fixed top and bottom faces.
            quad[4].v3Rotation = new Vector3(MathHelper.ToRadians(-90), 0.0f, 0.0f);
            quad[4].fTargetRotation = 0.0f;

            quad[5].v3Position = new Vector3(0.0f, -1.0f, 0.0f);
            quad[5].v3Rotation = new Vector3(MathHelper.ToRadians(90), 0.0f, 0.0f);
            quad[5].fTargetRotation = 0.0f;

        }

        /// <summary>
        /// Advances one frame of cube state; the face loop runs before the whole-cube easing, and
        /// map.Update runs last.
        /// </summary>
        public void Update(ref GamePacket packet)
        {
            i = 0;
            while (i < 6)
            {
                // A face eases only while bFreeze is set; a face whose spin differs from its
                // target without bFreeze keeps that difference.
                if (quad[i].fTargetRotation != quad[i].fRotation)
                {
                    if (quad[i].bFreeze)
                    {

                        // Each frame closes a tenth of the gap: a spin of 1.0 toward 0 goes 0.9,
                        // 0.81, 0.729 and so on, and falls under 0.005 after about 51 frames.
                        quad[i].fRotation -= ((quad[i].fRotation - quad[i].fTargetRotation) / 10);
                        if (Math.Abs(quad[i].fRotation - quad[i].fTargetRotation) < 0.005f)
                        {
                            // The face then snaps to 0 rather than to the old target, and clearing
                            // both rotation and target stops the outer check from firing again.
                            packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.ROTATE_END);
                            quad[i].fRotation = quad[i].fTargetRotation = 0.0f;
                            quad[i].bFreeze = false;
                        }
                        // Refreshed on every easing frame, including the one that ends the freeze,
                        // so it stays 25 ms past the current time.
                        quad[i].dFreezeTimer = packet.TotalMS() + 25;
                    }
                }

                // Flag for turning on the obstacle fading code.
                bool _bIsNotOver = false;
                uint _iNumberOfObstacles = 0;
                // Scans the fixed 10x10 cell range of this face: any cell of 3 marks the face as
                // not finished, and cells of 4 are counted.
                for (uint x = 0; x < 10; x++)
                {
                    for (uint y = 0; y < 10; y++)
                    {

                        // If this is a trigger.
                        if (map.iMap[i, x, y] == 3)
                        {
                            _bIsNotOver = true;
                        }

                        // If this is a obstacle.
                        if (map.iMap[i, x, y] == 4)
                        {
                            _iNumberOfObstacles++;
                        }
                    }
                }

                // All the gems have been collected, and there are obstacles present.
                if (_bIsNotOver == false && _iNumberOfObstacles > 0)
                {

                    // The sound plays only on the first fade frame, while the alpha is still
                    // exactly 1.0; every later frame has already subtracted 0.1.
                    if (map.fObstacleAlpha[i] == 1.0f)
                    {
                        packet.Audio.PlaySound(ref packet, GameAudioEngine.GameCue.CLEARED);
                    }
                    // Fades by 0.1 per frame, so from 1.0 the alpha drops below 0 after about 11
                    // frames.
                    map.fObstacleAlpha[i] -= 0.1f;

                    // Start cleaning up the obstacles.
                    if (map.fObstacleAlpha[i] < 0.0f)
                    {
                        // Clamps to 0, then removes cells of 4 and 2 from the face; with no 4 left
                        // the count is 0 on later frames, so this whole branch stops running for
                        // the face.
                        map.fObstacleAlpha[i] = 0.0f;
                        for (uint x = 0; x < 10; x++)
                        {
                            for (uint y = 0; y < 10; y++)
                            {
                                if (map.iMap[i, x, y] == 4 || map.iMap[i, x, y] == 2)
                                    map.iMap[i, x, y] = 0;
                            }
                        }
                        // Push blocks whose iQuad is this face are switched on once its obstacles
                        // are removed.
                        for (int pb = 0; pb < packet.Scene.level.pushblocks.Count; pb++)
                        {
                            if (packet.Scene.level.pushblocks[pb].iQuad == i)
                            {
                                packet.Scene.level.pushblocks[pb].bActive = true;
                            }
                        }
                    }

                    // Copies the fade into the alpha byte of the face's obstacle colour,
                    // truncating: 0.5 gives 127 and 0 gives 0.
                    map.clrObstacle[i].A = (byte)(map.fObstacleAlpha[i] * 255);
                }

                i++;
            }

            // Reset every frame, so the shift used just below is always 45 degrees.
            fRotationShift = 45f;
            // Maps the player's Y over 1536 units to one full negative turn, plus the 45 degree
            // shift: Y 0 gives 45 degrees (about 0.785 rad) and Y 768 gives -135 degrees (about
            // -2.356 rad).
            fTargetRotation = MathHelper.ToRadians(-360f * (packet.Scene.level.player.v2Position.Y / 1536f)) + MathHelper.ToRadians(fRotationShift);
            // Same tenth-of-the-gap easing as the face spins but with no snap, so fRotation keeps
            // trailing the target as the player moves.
            fRotation -= ((fRotation - fTargetRotation) / 10);

            // Decays by 15% per frame: a 90 degree kick of about 1.571 rad is about 0.309 after 10
            // frames and about 0.061 after 20; only an exact 0 skips this.
            if (fInsanity > 0 || fInsanity < 0)
                fInsanity -= (fInsanity * 0.15f);

            if (fInsanityInversionScale < 1.0f)
                fInsanityInversionScale += 0.01f;

            // Runs after the obstacle changes above, so the map sees this frame's cleared cells
            // and alpha values.
            map.Update(ref packet);

        }

        /// <summary>
        /// Runs the map's own drawing, kept apart from Draw, which reads map.t2dMap as the texture
        /// for each face.
        /// </summary>
        public void PreDraw(ref GamePacket packet)
        {
            map.Draw(ref packet);
        }

        /// <summary>
        /// Draws the six faces one at a time with the shared quad, each with its own texture spin
        /// and placement and the common whole-cube tilt.
        /// </summary>
        public void Draw(ref GamePacket packet)
        {
            // Render the block faces.
            packet.Graphics.SamplerStates[0].BorderColor = Microsoft.Xna.Framework.Graphics.Color.Black;
            // Border addressing paints texture coordinates outside 0..1 black; spun corners can
            // reach them, since a corner at offset 0 from fAngle gets V = 0.5 - 0.705 = -0.205.
            packet.Graphics.SamplerStates[0].AddressU = TextureAddressMode.Border;
            packet.Graphics.SamplerStates[0].AddressV = TextureAddressMode.Border;
            // With depth testing on, nearer faces hide farther ones whatever order the loop draws
            // them in.
            packet.Graphics.RenderState.DepthBufferEnable = true;

            i = 0;
            while (i < 6)
            {
                // Rewrites the corner texture coordinates for this face's spin; it reuses j, which
                // is why it is called before the pass loop and not inside it.
                BuildQuad(ref packet, quad[i].fRotation, false);

                _v3Up = Vector3.Up;

                // Setup the camera.
                Matrix.CreatePerspectiveFieldOfView(packet.Scene.level.camera.fFieldOfView, packet.Scene.level.camera.fAspectRatio, 1.0f, packet.Scene.level.camera.fVisibility, out _mProjection);
                Matrix.CreateLookAt(ref packet.Scene.level.camera.v3Position, ref packet.Scene.level.camera.v3Target, ref _v3Up, out _mView);

                // Yaw, pitch and roll are taken from the face's v3Rotation Y, X and Z.
                Matrix.CreateFromYawPitchRoll(quad[i].v3Rotation.Y, quad[i].v3Rotation.X, quad[i].v3Rotation.Z, out _mRotation);
                // X 192 gives 0, X 384 gives 0.5 and X 0 gives -0.5.
                fRotationScale = ((packet.Scene.level.player.v2Position.X - 192f) / 192f) * 0.5f;
                // Shares the tilt between the main axis (scale) and the side axis
                // (fRotationScale): scale is 1 at X 192 and 0.5 at X 0 or 384.
                float scale = 1.0f - Math.Abs(fRotationScale);

                // Faces 0, 1 and 5 tilt with one set of signs and all other faces with the
                // opposite signs; bRotateXAxis picks whether the main tilt, with fInsanity added,
                // turns about X or about Z.
                if (packet.Scene.level.player.iQuad == 0 || packet.Scene.level.player.iQuad == 1 || packet.Scene.level.player.iQuad == 5)
                {
                    // Add a slight rotation with the player.
                    if (bRotateXAxis)
                        mR = Matrix.CreateRotationX((fRotation * scale) + fInsanity) * Matrix.CreateRotationZ(-fRotation * fRotationScale);
                    else
                        mR = Matrix.CreateRotationX(-fRotation * fRotationScale) * Matrix.CreateRotationZ(-(fRotation * scale) + fInsanity);
                }
                else
                {
                    // Add a slight rotation with the player.
                    if (bRotateXAxis)
                        mR = Matrix.CreateRotationX(-(fRotation * scale) + fInsanity) * Matrix.CreateRotationZ(fRotation * fRotationScale);
                    else
                        mR = Matrix.CreateRotationX(fRotation * fRotationScale) * Matrix.CreateRotationZ((fRotation * scale) + fInsanity);

                }
                // Moves the face one unit out from the center along its own axis.
                Matrix.CreateTranslation(ref quad[i].v3Position, out _mTranslation);

                
                quadEffect.Begin();

                quadEffect.View = _mView;
                quadEffect.Projection = _mProjection;
                // XNA multiplies row vectors left to right: the quad is first turned to face
                // outward, then pushed out from the center, then the whole cube is tilted by mR
                // about the origin.
                quadEffect.World = _mRotation * _mTranslation * mR;
                // Each face samples the map texture with its own index.
                quadEffect.Texture = map.t2dMap[i];
                quadEffect.LightingEnabled = true;
                // Ambient light comes from the camera's v3Light for every face.
                quadEffect.AmbientLightColor = packet.Scene.level.camera.v3Light;


                j = 0;
                // Runs every pass of the effect's current technique, setting device state and
                // drawing inside each pass.
                while (j < quadEffect.CurrentTechnique.Passes.Count)
                {
                    quadEffect.CurrentTechnique.Passes[j].Begin();

                    packet.Graphics.VertexDeclaration = vDec;

                    packet.Graphics.Vertices[0].SetSource(vBuffer, 0, VertexPositionNormalTexture.SizeInBytes);
                    packet.Graphics.Indices = index;

                    // Draws from the vertex and indexList arrays themselves: 2 triangles from the
                    // 6 indices over the 4 vertices.
                    packet.Graphics.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertex, 0, vertex.Length, indexList, 0, 2);
                    
                    quadEffect.CurrentTechnique.Passes[j].End();

                    j++;
                }

                // Ends the effect once per face, matching the Begin above.
                quadEffect.End();

                i++;

            }
            
        }

        /// <summary>
        /// Fills the four corners of a 2x2 quad at z = 0 and puts their texture coordinates on a
        /// circle around (0.5, 0.5) turned by fAngle; with bUpdateIndices true it also builds the
        /// indices, normals, buffers and effect, otherwise it only refills the vertex buffer.
        /// </summary>
        protected void BuildQuad(ref GamePacket packet, float fAngle, bool bUpdateIndices)
        {
            // Top Right.
            vertex[0].Position.X = -1.0f;
            vertex[0].Position.Y = -1.0f;
            vertex[0].Position.Z = 0.0f;
            // Each corner has a fixed offset, the four about 1.5708 rad apart, so U = 0.5 +
            // sin(fAngle - offset) * 0.705 and V = 0.5 - cos(fAngle - offset) * 0.705 turn
            // together as fAngle changes.
            vertex[0].TextureCoordinate.X = 0.5f + ((float)(Math.Sin(fAngle - 2.3561926f)) * SQUARE_OF_HALF);
            vertex[0].TextureCoordinate.Y = 0.5f - ((float)(Math.Cos(fAngle - 2.3561926f)) * SQUARE_OF_HALF);
            vertex[0].Normal = Vector3.Zero;

            // Top Left.
            vertex[1].Position.X = -1.0f;
            vertex[1].Position.Y = 1.0f;
            vertex[1].Position.Z = 0.0f;
            // With fAngle 0 this corner gets sine of about -0.707 and cosine of about 0.707, so
            // both U and V come out near 0.0015, almost the texture's top-left corner.
            vertex[1].TextureCoordinate.X = 0.5f + ((float)(Math.Sin(fAngle - 0.7853975f)) * SQUARE_OF_HALF);
            vertex[1].TextureCoordinate.Y = 0.5f - ((float)(Math.Cos(fAngle - 0.7853975f)) * SQUARE_OF_HALF);
            vertex[1].Normal = Vector3.Zero;

            // Bottom Right.
            vertex[2].Position.X = 1.0f;
            vertex[2].Position.Y = -1.0f;
            vertex[2].Position.Z = 0.0f;
            vertex[2].TextureCoordinate.X = 0.5f + ((float)(Math.Sin(fAngle - 3.9269874f)) * SQUARE_OF_HALF);
            vertex[2].TextureCoordinate.Y = 0.5f - ((float)(Math.Cos(fAngle - 3.9269874f)) * SQUARE_OF_HALF);
            vertex[2].Normal = Vector3.Zero;

            // Bottom Left.
            vertex[3].Position.X = 1.0f;
            vertex[3].Position.Y = 1.0f;
            vertex[3].Position.Z = 0.0f;
            vertex[3].TextureCoordinate.X = 0.5f + ((float)(Math.Sin(fAngle - 5.4977827f)) * SQUARE_OF_HALF);
            vertex[3].TextureCoordinate.Y = 0.5f - ((float)(Math.Cos(fAngle - 5.4977827f)) * SQUARE_OF_HALF);
            vertex[3].Normal = Vector3.Zero;

            if (bUpdateIndices)
            {
                // Triangles 0,1,2 and 2,1,3 share the edge between corners 1 and 2.
                indexList = new Int16[6]{

                    0, 1, 2,
                    2, 1, 3
                };

                // For each triangle, the cross product of two edges from its first vertex is added
                // to all three corners: triangle 0,1,2 has edges (0,-2,0) and (-2,0,0), whose
                // cross is (0,0,-4), normalized to (0,0,-1); triangle 2,1,3 gives the same.
                for (j = 0; j < indexList.Length / 3; j++)
                {
                    firstvec = vertex[indexList[(j * 3)]].Position - vertex[indexList[(j * 3) + 1]].Position;
                    secondvec = vertex[indexList[(j * 3)]].Position - vertex[indexList[(j * 3) + 2]].Position;
                    Vector3.Cross(ref firstvec, ref secondvec, out normal);
                    normal.Normalize();
                    vertex[indexList[(j * 3)]].Normal += normal;
                    vertex[indexList[(j * 3) + 1]].Normal += normal;
                    vertex[indexList[(j * 3) + 2]].Normal += normal;

                }

                // Corners 1 and 2 belong to both triangles and hold (0,0,-2) before this step, so
                // every normal ends up as (0,0,-1).
                for (j = 0; j < vertex.Length; j++)
                {
                    vertex[j].Normal.Normalize();

                }

                // Buffer sizes match the four vertices and six 16-bit indices.
                vBuffer = new DynamicVertexBuffer(packet.Graphics, VertexPositionNormalTexture.SizeInBytes * 4, BufferUsage.WriteOnly);
                vBuffer.SetData(vertex);

                index = new DynamicIndexBuffer(packet.Graphics, typeof(short), indexList.Length, BufferUsage.WriteOnly);
                index.SetData(indexList);

                // Created once, with texture sampling on; Draw sets its matrices, texture and
                // light for each face.
                quadEffect = new BasicEffect(packet.Graphics, null);
                quadEffect.TextureEnabled = true;
            }
            else
            {
                // Rewrites the same 4 vertices into the buffer made by the first call.
                vBuffer.SetData(vertex, 0, 4, SetDataOptions.NoOverwrite);
            
            }
        }

        /// <summary>
        /// Rolls the cube up around the player's face: content on the player's face moves to the
        /// top (4), top to back, back to bottom (5) and bottom to the player's face, while the left
        /// and right faces are only turned in place with RotateMap. Each branch turns some faces
        /// with RotateMap, cycles every per-face array, fixes the door and sets a fInsanity kick;
        /// push blocks and spiders follow the same cycle at the end.
        /// </summary>
        public void RotateUp(ref GamePacket packet)
        {
            // Neighbors wrap around the 0..3 ring: iQuad 0 gives left 3 and right 1, iQuad 3 gives
            // left 2 and right 0.
            int _iLeft = packet.Scene.level.player.iQuad - 1;
            if (_iLeft < 0)
                _iLeft = 3;

            int _iRight = packet.Scene.level.player.iQuad + 1;
            if (_iRight > 3)
                _iRight = 0;

            // The two side faces are turned with opposite values of the third RotateMap argument.
            map.RotateMap(ref packet, ref _iLeft, true, true, false);
            map.RotateMap(ref packet, ref _iRight, false, true, false);

            int _iTopFlat = 4;
            int _iBottomFlat = 5;

            // Back is two steps around the ring: 0 gives 2, 1 gives 3, 2 gives 0 and 3 gives 1.
            int _iBack = packet.Scene.level.player.iQuad + 2;
            if (_iBack > 3)
                _iBack -= 4;

            // Cell temporaries for the four-way swap; only one element is in use at a time.
            uint[,] _iTempMap = new uint[map.iHeight, map.iWidth];
            float[,] _fTempRotationMap = new float[map.iHeight, map.iWidth];


            // Only player faces 0 to 3 have a branch; for any other iQuad only the side turns
            // above and the push block and spider loops below run.
            if (packet.Scene.level.player.iQuad == 0)
            {
                // From face 0 the back and top faces get two RotateMap calls each before the
                // cycle.
                map.RotateMap(ref packet, ref _iBack, false, true, false);
                map.RotateMap(ref packet, ref _iBack, false, true, false);
                map.RotateMap(ref packet, ref _iTopFlat, false, true, false);
                map.RotateMap(ref packet, ref _iTopFlat, false, true, false);

                for (int b = 0; b < map.iHeight; b++)
                {
                    for (int bb = 0; bb < map.iWidth; bb++)
                    {
                        // Per cell: the player face takes the bottom's value, bottom takes back's,
                        // back takes top's and top takes the saved player value; fRotationMap
                        // moves the same way so each cell keeps its own rotation.
                        _iTempMap[b, bb] = map.iMap[packet.Scene.level.player.iQuad, b, bb];
                        map.iMap[packet.Scene.level.player.iQuad, b, bb] = map.iMap[_iBottomFlat, b, bb];
                        map.iMap[_iBottomFlat, b, bb] = map.iMap[_iBack, b, bb];
                        map.iMap[_iBack, b, bb] = map.iMap[_iTopFlat, b, bb];
                        map.iMap[_iTopFlat, b, bb] = _iTempMap[b, bb];

                        _fTempRotationMap[b, bb] = map.fRotationMap[packet.Scene.level.player.iQuad, b, bb];
                        map.fRotationMap[packet.Scene.level.player.iQuad, b, bb] = map.fRotationMap[_iBottomFlat, b, bb];
                        map.fRotationMap[_iBottomFlat, b, bb] = map.fRotationMap[_iBack, b, bb];
                        map.fRotationMap[_iBack, b, bb] = map.fRotationMap[_iTopFlat, b, bb];
                        map.fRotationMap[_iTopFlat, b, bb] = _fTempRotationMap[b, bb];

                    }
                }


                // Every per-face value below follows the grid's cycle; per-face state added to Map
                // needs the same four-way swap in all four branches, or it will stay behind on the
                // wrong face.
                Texture2D _t2dTemp = map.t2dBackground[packet.Scene.level.player.iQuad];
                map.t2dBackground[packet.Scene.level.player.iQuad] = map.t2dBackground[_iBottomFlat];
                map.t2dBackground[_iBottomFlat] = map.t2dBackground[_iBack];
                map.t2dBackground[_iBack] = map.t2dBackground[_iTopFlat];
                map.t2dBackground[_iTopFlat] = _t2dTemp;

                float _fTemp = map.fBackgroundRotation[packet.Scene.level.player.iQuad];
                map.fBackgroundRotation[packet.Scene.level.player.iQuad] = map.fBackgroundRotation[_iBottomFlat];
                map.fBackgroundRotation[_iBottomFlat] = map.fBackgroundRotation[_iBack];
                map.fBackgroundRotation[_iBack] = map.fBackgroundRotation[_iTopFlat];
                map.fBackgroundRotation[_iTopFlat] = _fTemp;

                _fTemp = map.fRotation[packet.Scene.level.player.iQuad];
                map.fRotation[packet.Scene.level.player.iQuad] = map.fRotation[_iBottomFlat];
                map.fRotation[_iBottomFlat] = map.fRotation[_iBack];
                map.fRotation[_iBack] = map.fRotation[_iTopFlat];
                map.fRotation[_iTopFlat] = _fTemp;

                _fTemp = map.fObstacleAlpha[packet.Scene.level.player.iQuad];
                map.fObstacleAlpha[packet.Scene.level.player.iQuad] = map.fObstacleAlpha[_iBottomFlat];
                map.fObstacleAlpha[_iBottomFlat] = map.fObstacleAlpha[_iBack];
                map.fObstacleAlpha[_iBack] = map.fObstacleAlpha[_iTopFlat];
                map.fObstacleAlpha[_iTopFlat] = _fTemp;

                Color _cTemp = map.clrObstacle[packet.Scene.level.player.iQuad];
                map.clrObstacle[packet.Scene.level.player.iQuad] = map.clrObstacle[_iBottomFlat];
                map.clrObstacle[_iBottomFlat] = map.clrObstacle[_iBack];
                map.clrObstacle[_iBack] = map.clrObstacle[_iTopFlat];
                map.clrObstacle[_iTopFlat] = _cTemp;

                uint _uTemp = map.iOriginalID[packet.Scene.level.player.iQuad];
                map.iOriginalID[packet.Scene.level.player.iQuad] = map.iOriginalID[_iBottomFlat];
                map.iOriginalID[_iBottomFlat] = map.iOriginalID[_iBack];
                map.iOriginalID[_iBack] = map.iOriginalID[_iTopFlat];
                map.iOriginalID[_iTopFlat] = _uTemp;


                // iDoorQuad follows the cycle; a door moving to or from the back face gets two
                // RotateDoor(true) calls, and a door on face 3, the left side here, gets one.
                if (map.iDoorQuad == packet.Scene.level.player.iQuad)
                {
                    map.iDoorQuad = _iTopFlat;
                }
                else if (map.iDoorQuad == _iTopFlat)
                {
                    map.iDoorQuad = _iBack;
                    map.RotateDoor(ref packet, true);
                    map.RotateDoor(ref packet, true);
                }
                else if (map.iDoorQuad == _iBack)
                {
                    map.iDoorQuad = _iBottomFlat;
                    map.RotateDoor(ref packet, true);
                    map.RotateDoor(ref packet, true);
                }
                else if (map.iDoorQuad == _iBottomFlat)
                {
                    map.iDoorQuad = packet.Scene.level.player.iQuad;
                }
                else if (map.iDoorQuad == 3)
                {
                    map.RotateDoor(ref packet, true);
                }

                // About 1.571 rad of extra tilt, which Update decays and Draw adds to the main
                // tilt axis.
                fInsanity = MathHelper.ToRadians(90f);
            }
            else if (packet.Scene.level.player.iQuad == 1)
            {

                // From face 1 the player, back, top and bottom faces are each turned once, with
                // the third argument true, through packet.Scene.level.cube.map.
                packet.Scene.level.cube.map.RotateMap(ref packet, ref packet.Scene.level.player.iQuad, true, true, false);
                packet.Scene.level.cube.map.RotateMap(ref packet, ref _iBack, true, true, false);
                packet.Scene.level.cube.map.RotateMap(ref packet, ref _iTopFlat, true, true, false);
                packet.Scene.level.cube.map.RotateMap(ref packet, ref _iBottomFlat, true, true, false);

                for (int b = 0; b < map.iHeight; b++)
                {
                    for (int bb = 0; bb < map.iWidth; bb++)
                    {
                        _iTempMap[b, bb] = map.iMap[packet.Scene.level.player.iQuad, b, bb];
                        map.iMap[packet.Scene.level.player.iQuad, b, bb] = map.iMap[_iBottomFlat, b, bb];
                        map.iMap[_iBottomFlat, b, bb] = map.iMap[_iBack, b, bb];
                        map.iMap[_iBack, b, bb] = map.iMap[_iTopFlat, b, bb];
                        map.iMap[_iTopFlat, b, bb] = _iTempMap[b, bb];

                        _fTempRotationMap[b, bb] = map.fRotationMap[packet.Scene.level.player.iQuad, b, bb];
                        map.fRotationMap[packet.Scene.level.player.iQuad, b, bb] = map.fRotationMap[_iBottomFlat, b, bb];
                        map.fRotationMap[_iBottomFlat, b, bb] = map.fRotationMap[_iBack, b, bb];
                        map.fRotationMap[_iBack, b, bb] = map.fRotationMap[_iTopFlat, b, bb];
                        map.fRotationMap[_iTopFlat, b, bb] = _fTempRotationMap[b, bb];

                    }
                }


                Texture2D _t2dTemp = map.t2dBackground[packet.Scene.level.player.iQuad];
                map.t2dBackground[packet.Scene.level.player.iQuad] = map.t2dBackground[_iBottomFlat];
                map.t2dBackground[_iBottomFlat] = map.t2dBackground[_iBack];
                map.t2dBackground[_iBack] = map.t2dBackground[_iTopFlat];
                map.t2dBackground[_iTopFlat] = _t2dTemp;

                float _fTemp = map.fBackgroundRotation[packet.Scene.level.player.iQuad];
                map.fBackgroundRotation[packet.Scene.level.player.iQuad] = map.fBackgroundRotation[_iBottomFlat];
                map.fBackgroundRotation[_iBottomFlat] = map.fBackgroundRotation[_iBack];
                map.fBackgroundRotation[_iBack] = map.fBackgroundRotation[_iTopFlat];
                map.fBackgroundRotation[_iTopFlat] = _fTemp;

                _fTemp = map.fRotation[packet.Scene.level.player.iQuad];
                map.fRotation[packet.Scene.level.player.iQuad] = map.fRotation[_iBottomFlat];
                map.fRotation[_iBottomFlat] = map.fRotation[_iBack];
                map.fRotation[_iBack] = map.fRotation[_iTopFlat];
                map.fRotation[_iTopFlat] = _fTemp;

                _fTemp = map.fObstacleAlpha[packet.Scene.level.player.iQuad];
                map.fObstacleAlpha[packet.Scene.level.player.iQuad] = map.fObstacleAlpha[_iBottomFlat];
                map.fObstacleAlpha[_iBottomFlat] = map.fObstacleAlpha[_iBack];
                map.fObstacleAlpha[_iBack] = map.fObstacleAlpha[_iTopFlat];
                map.fObstacleAlpha[_iTopFlat] = _fTemp;

                Color _cTemp = map.clrObstacle[packet.Scene.level.player.iQuad];
                map.clrObstacle[packet.Scene.level.player.iQuad] = map.clrObstacle[_iBottomFlat];
                map.clrObstacle[_iBottomFlat] = map.clrObstacle[_iBack];
                map.clrObstacle[_iBack] = map.clrObstacle[_iTopFlat];
                map.clrObstacle[_iTopFlat] = _cTemp;

                uint _uTemp = map.iOriginalID[packet.Scene.level.player.iQuad];
                map.iOriginalID[packet.Scene.level.player.iQuad] = map.iOriginalID[_iBottomFlat];
                map.iOriginalID[_iBottomFlat] = map.iOriginalID[_iBack];
                map.iOriginalID[_iBack] = map.iOriginalID[_iTopFlat];
                map.iOriginalID[_iTopFlat] = _uTemp;


                // From face 1 the door gets one RotateDoor(true) when moving to the top or
                // arriving from the bottom, and nothing when moving between top, back and bottom.
                if (map.iDoorQuad == packet.Scene.level.player.iQuad)
                {
                    map.iDoorQuad = _iTopFlat;
                    map.RotateDoor(ref packet, true);
                }
                else if (map.iDoorQuad == _iTopFlat)
                {
                    map.iDoorQuad = _iBack;
                }
                else if (map.iDoorQuad == _iBack)
                {
                    map.iDoorQuad = _iBottomFlat;
                }
                else if (map.iDoorQuad == _iBottomFlat)
                {
                    map.RotateDoor(ref packet, true);
                    map.iDoorQuad = packet.Scene.level.player.iQuad;
                }
                else if (map.iDoorQuad == _iRight)
                {
                    map.RotateDoor(ref packet, false);
                }
                else
                {
                    map.RotateDoor(ref packet, true);
                    map.fInitialLockRotation -= 90.0f;
                }

                // The kick is negative here, and fInsanityInversionScale is reset to 0 so Update
                // ramps it back up over about 100 frames.
                fInsanity = MathHelper.ToRadians(-90f);
                fInsanityInversionScale = 0.0f;
            }
            else if (packet.Scene.level.player.iQuad == 2)
            {
                // From face 2 only the player and bottom faces are turned, two calls each with the
                // third argument false.
                packet.Scene.level.cube.map.RotateMap(ref packet, ref packet.Scene.level.player.iQuad, false, true, false);
                packet.Scene.level.cube.map.RotateMap(ref packet, ref _iBottomFlat, false, true, false);

                packet.Scene.level.cube.map.RotateMap(ref packet, ref packet.Scene.level.player.iQuad, false, true, false);
                packet.Scene.level.cube.map.RotateMap(ref packet, ref _iBottomFlat, false, true, false);

                for (int b = 0; b < map.iHeight; b++)
                {
                    for (int bb = 0; bb < map.iWidth; bb++)
                    {
                        _iTempMap[b, bb] = map.iMap[packet.Scene.level.player.iQuad, b, bb];
                        map.iMap[packet.Scene.level.player.iQuad, b, bb] = map.iMap[_iBottomFlat, b, bb];
                        map.iMap[_iBottomFlat, b, bb] = map.iMap[_iBack, b, bb];
                        map.iMap[_iBack, b, bb] = map.iMap[_iTopFlat, b, bb];
                        map.iMap[_iTopFlat, b, bb] = _iTempMap[b, bb];

                        _fTempRotationMap[b, bb] = map.fRotationMap[packet.Scene.level.player.iQuad, b, bb];
                        map.fRotationMap[packet.Scene.level.player.iQuad, b, bb] = map.fRotationMap[_iBottomFlat, b, bb];
                        map.fRotationMap[_iBottomFlat, b, bb] = map.fRotationMap[_iBack, b, bb];
                        map.fRotationMap[_iBack, b, bb] = map.fRotationMap[_iTopFlat, b, bb];
                        map.fRotationMap[_iTopFlat, b, bb] = _fTempRotationMap[b, bb];

                    }
                }


                Texture2D _t2dTemp = map.t2dBackground[packet.Scene.level.player.iQuad];
                map.t2dBackground[packet.Scene.level.player.iQuad] = map.t2dBackground[_iBottomFlat];
                map.t2dBackground[_iBottomFlat] = map.t2dBackground[_iBack];
                map.t2dBackground[_iBack] = map.t2dBackground[_iTopFlat];
                map.t2dBackground[_iTopFlat] = _t2dTemp;

                float _fTemp = map.fBackgroundRotation[packet.Scene.level.player.iQuad];
                map.fBackgroundRotation[packet.Scene.level.player.iQuad] = map.fBackgroundRotation[_iBottomFlat];
                map.fBackgroundRotation[_iBottomFlat] = map.fBackgroundRotation[_iBack];
                map.fBackgroundRotation[_iBack] = map.fBackgroundRotation[_iTopFlat];
                map.fBackgroundRotation[_iTopFlat] = _fTemp;

                _fTemp = map.fRotation[packet.Scene.level.player.iQuad];
                map.fRotation[packet.Scene.level.player.iQuad] = map.fRotation[_iBottomFlat];
                map.fRotation[_iBottomFlat] = map.fRotation[_iBack];
                map.fRotation[_iBack] = map.fRotation[_iTopFlat];
                map.fRotation[_iTopFlat] = _fTemp;

                _fTemp = map.fObstacleAlpha[packet.Scene.level.player.iQuad];
                map.fObstacleAlpha[packet.Scene.level.player.iQuad] = map.fObstacleAlpha[_iBottomFlat];
                map.fObstacleAlpha[_iBottomFlat] = map.fObstacleAlpha[_iBack];
                map.fObstacleAlpha[_iBack] = map.fObstacleAlpha[_iTopFlat];
                map.fObstacleAlpha[_iTopFlat] = _fTemp;

                Color _cTemp = map.clrObstacle[packet.Scene.level.player.iQuad];
                map.clrObstacle[packet.Scene.level.player.iQuad] = map.clrObstacle[_iBottomFlat];
                map.clrObstacle[_iBottomFlat] = map.clrObstacle[_iBack];
                map.clrObstacle[_iBack] = map.clrObstacle[_iTopFlat];
                map.clrObstacle[_iTopFlat] = _cTemp;

                uint _uTemp = map.iOriginalID[packet.Scene.level.player.iQuad];
                map.iOriginalID[packet.Scene.level.player.iQuad] = map.iOriginalID[_iBottomFlat];
                map.iOriginalID[_iBottomFlat] = map.iOriginalID[_iBack];
                map.iOriginalID[_iBack] = map.iOriginalID[_iTopFlat];
                map.iOriginalID[_iTopFlat] = _uTemp;


                // From face 2 the door gets two RotateDoor(false) calls when moving to the top or
                // arriving from the bottom; on the side faces it is left alone.
                if (map.iDoorQuad == packet.Scene.level.player.iQuad)
                {
                    map.iDoorQuad = _iTopFlat;
                    map.RotateDoor(ref packet, false);
                    map.RotateDoor(ref packet, false);
                }
                else if (map.iDoorQuad == _iTopFlat)
                {
                    map.iDoorQuad = _iBack;
                }
                else if (map.iDoorQuad == _iBack)
                {
                    map.iDoorQuad = _iBottomFlat;
                }
                else if (map.iDoorQuad == _iBottomFlat)
                {
                    map.iDoorQuad = packet.Scene.level.player.iQuad;
                    map.RotateDoor(ref packet, false);
                    map.RotateDoor(ref packet, false);
                }

                
                fInsanity = MathHelper.ToRadians(-90f);
            }
            else if (packet.Scene.level.player.iQuad == 3)
            {
                // From face 3 the player, back, top and bottom faces are each turned once with the
                // third argument false.
                packet.Scene.level.cube.map.RotateMap(ref packet, ref packet.Scene.level.player.iQuad, false, true, false);
                packet.Scene.level.cube.map.RotateMap(ref packet, ref _iBack, false, true, false);
                packet.Scene.level.cube.map.RotateMap(ref packet, ref _iTopFlat, false, true, false);
                packet.Scene.level.cube.map.RotateMap(ref packet, ref _iBottomFlat, false, true, false);

                for (int b = 0; b < map.iHeight; b++)
                {
                    for (int bb = 0; bb < map.iWidth; bb++)
                    {
                        _iTempMap[b, bb] = map.iMap[packet.Scene.level.player.iQuad, b, bb];
                        map.iMap[packet.Scene.level.player.iQuad, b, bb] = map.iMap[_iBottomFlat, b, bb];
                        map.iMap[_iBottomFlat, b, bb] = map.iMap[_iBack, b, bb];
                        map.iMap[_iBack, b, bb] = map.iMap[_iTopFlat, b, bb];
                        map.iMap[_iTopFlat, b, bb] = _iTempMap[b, bb];

                        _fTempRotationMap[b, bb] = map.fRotationMap[packet.Scene.level.player.iQuad, b, bb];
                        map.fRotationMap[packet.Scene.level.player.iQuad, b, bb] = map.fRotationMap[_iBottomFlat, b, bb];
                        map.fRotationMap[_iBottomFlat, b, bb] = map.fRotationMap[_iBack, b, bb];
                        map.fRotationMap[_iBack, b, bb] = map.fRotationMap[_iTopFlat, b, bb];
                        map.fRotationMap[_iTopFlat, b, bb] = _fTempRotationMap[b, bb];

                    }
                }


                Texture2D _t2dTemp = map.t2dBackground[packet.Scene.level.player.iQuad];
                map.t2dBackground[packet.Scene.level.player.iQuad] = map.t2dBackground[_iBottomFlat];
                map.t2dBackground[_iBottomFlat] = map.t2dBackground[_iBack];
                map.t2dBackground[_iBack] = map.t2dBackground[_iTopFlat];
                map.t2dBackground[_iTopFlat] = _t2dTemp;

                float _fTemp = map.fBackgroundRotation[packet.Scene.level.player.iQuad];
                map.fBackgroundRotation[packet.Scene.level.player.iQuad] = map.fBackgroundRotation[_iBottomFlat];
                map.fBackgroundRotation[_iBottomFlat] = map.fBackgroundRotation[_iBack];
                map.fBackgroundRotation[_iBack] = map.fBackgroundRotation[_iTopFlat];
                map.fBackgroundRotation[_iTopFlat] = _fTemp;

                _fTemp = map.fRotation[packet.Scene.level.player.iQuad];
                map.fRotation[packet.Scene.level.player.iQuad] = map.fRotation[_iBottomFlat];
                map.fRotation[_iBottomFlat] = map.fRotation[_iBack];
                map.fRotation[_iBack] = map.fRotation[_iTopFlat];
                map.fRotation[_iTopFlat] = _fTemp;

                _fTemp = map.fObstacleAlpha[packet.Scene.level.player.iQuad];
                map.fObstacleAlpha[packet.Scene.level.player.iQuad] = map.fObstacleAlpha[_iBottomFlat];
                map.fObstacleAlpha[_iBottomFlat] = map.fObstacleAlpha[_iBack];
                map.fObstacleAlpha[_iBack] = map.fObstacleAlpha[_iTopFlat];
                map.fObstacleAlpha[_iTopFlat] = _fTemp;

                Color _cTemp = map.clrObstacle[packet.Scene.level.player.iQuad];
                map.clrObstacle[packet.Scene.level.player.iQuad] = map.clrObstacle[_iBottomFlat];
                map.clrObstacle[_iBottomFlat] = map.clrObstacle[_iBack];
                map.clrObstacle[_iBack] = map.clrObstacle[_iTopFlat];
                map.clrObstacle[_iTopFlat] = _cTemp;

                uint _uTemp = map.iOriginalID[packet.Scene.level.player.iQuad];
                map.iOriginalID[packet.Scene.level.player.iQuad] = map.iOriginalID[_iBottomFlat];
                map.iOriginalID[_iBottomFlat] = map.iOriginalID[_iBack];
                map.iOriginalID[_iBack] = map.iOriginalID[_iTopFlat];
                map.iOriginalID[_iTopFlat] = _uTemp;


                if (map.iDoorQuad == packet.Scene.level.player.iQuad)
                {
                    map.iDoorQuad = _iTopFlat;
                }
                else if (map.iDoorQuad == _iTopFlat)
                {
                    map.iDoorQuad = _iBack;
                }
                else if (map.iDoorQuad == _iBack)
                {
                    map.iDoorQuad = _iBottomFlat;
                }
                else if (map.iDoorQuad == _iBottomFlat)
                {
                    // A door arriving on the player's face from the bottom also raises
                    // fInitialLockRotation by 90.
                    map.iDoorQuad = packet.Scene.level.player.iQuad;
                    map.fInitialLockRotation += 90.0f;
                }
                // Unlike the other branches, this RotateDoor(false) runs wherever the door is,
                // including on the side faces.
                map.RotateDoor(ref packet, false);

                fInsanity = MathHelper.ToRadians(90f);
            }

            // Push blocks use the same cycle as the grid; the else-if chain moves each block at
            // most once, and blocks on the side faces keep their iQuad.
            for (int _ipb = 0; _ipb < packet.Scene.level.pushblocks.Count; _ipb++)
            {
                if (packet.Scene.level.pushblocks[_ipb].iQuad == packet.Scene.level.player.iQuad)
                {
                    packet.Scene.level.pushblocks[_ipb].iQuad = _iTopFlat;
                }
                else if (packet.Scene.level.pushblocks[_ipb].iQuad == _iTopFlat)
                {
                    packet.Scene.level.pushblocks[_ipb].iQuad = _iBack;
                }
                else if (packet.Scene.level.pushblocks[_ipb].iQuad == _iBack)
                {
                    packet.Scene.level.pushblocks[_ipb].iQuad = _iBottomFlat;
                }
                else if (packet.Scene.level.pushblocks[_ipb].iQuad == _iBottomFlat)
                {
                    packet.Scene.level.pushblocks[_ipb].iQuad = packet.Scene.level.player.iQuad;
                }
            }
            // Spiders are remapped the same way, so they stay on the face whose cells they were
            // on.
            for (int _ips = 0; _ips < packet.Scene.level.spiders.Count; _ips++)
            {
                if (packet.Scene.level.spiders[_ips].iQuad == packet.Scene.level.player.iQuad)
                {
                    packet.Scene.level.spiders[_ips].iQuad = _iTopFlat;
                }
                else if (packet.Scene.level.spiders[_ips].iQuad == _iTopFlat)
                {
                    packet.Scene.level.spiders[_ips].iQuad = _iBack;
                }
                else if (packet.Scene.level.spiders[_ips].iQuad == _iBack)
                {
                    packet.Scene.level.spiders[_ips].iQuad = _iBottomFlat;
                }
                else if (packet.Scene.level.spiders[_ips].iQuad == _iBottomFlat)
                {
                    packet.Scene.level.spiders[_ips].iQuad = packet.Scene.level.player.iQuad;
                }
            }
    
    
        }

    }
}
