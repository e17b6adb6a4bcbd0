/*
 * Loads a six-face level from an XML file into one 10×10 grid of tile codes per face, holds the
 * per-level door, lock, hint and control-icon state, and renders each face into an off-screen
 * texture that the rest of the game displays. The constructor runs LoadMap, which loads textures
 * and parses the level, then creates a 384×384 render target per face and renders every face once
 * through AssembleTexture. Every frame, Update advances the pulsing and fading values and sets
 * iLeft and iRight, and Draw then re-renders the unfrozen faces that are in view of the player;
 * every other face keeps its last texture in t2dMap. RotateMap turns one face's grid by 90 degrees
 * and moves the push blocks, spiders and classmate on that face around the face centre to match.
 * All drawing reads the player, spiders, push blocks, classmate, effect and cube through
 * packet.Scene.level, so that scene must already exist when any face is assembled, including
 * during construction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Xml;
using Syletix.Classes;

namespace Syletix.Classes
{
	/// <summary>
	/// Per-face arrays are indexed 0–5 in the order the loader assigns them: Front, Right, Back,
	/// Left, Top, Bottom. Only faces 0–3 take part in the left/right wrap that Update computes.
	/// </summary>
	public class Map
	{
		#region Properties

		/// <summary>
		/// Centre of the background texture of face 0. It is used as the rotation origin for the
		/// backgrounds of all six faces.
		/// </summary>
		private Vector2 v2BackgroundOrigin;
		/// <summary>
		/// Set to MAP_SIZE divided by the width of face 0's background, and applied to every face's
		/// background.
		/// </summary>
		private float fBackgroundScale;
		/// <summary>
		/// Indexed by tile code minus one, so code 1 is block, 3 target, 4 obstacle, 6 key and 7
		/// web; code 0 is empty and is never drawn.
		/// </summary>
		private Texture2D[] t2dTexture;

		/// <summary>
		/// One background per face, loaded from the face element's Image attribute in LoadMapFace.
		/// </summary>
		public Texture2D[] t2dBackground = new Texture2D[6];
		/// <summary>
		/// Pulse value for target tiles. Update shrinks it by 5% each call and snaps it back to 1
		/// once it drops below 0.1.
		/// </summary>
		private float fTargetAlpha = 1.0f;
		private Color clrTarget = Color.White;

		/// <summary>
		/// Tiles and backgrounds are drawn at fBackgroundRotation[i] − fRotation[i], plus the
		/// tile's own angle, so raising fRotation turns the drawn face the other way.
		/// </summary>
		public float[] fBackgroundRotation = new float[6];
		/// <summary>
		/// Accumulated quarter turns per face in radians, changed by ±90 degrees in RotateMap and
		/// read by Update to place the lock.
		/// </summary>
		public float[] fRotation = new float[6];
		/// <summary>
		/// Four prompt icons that start fully transparent. UpdateControlIcons only decays an alpha
		/// that some other code has raised.
		/// </summary>
		public ControlIcon[] control = new ControlIcon[4];

		public uint[] iOriginalID = new uint[6];
		public uint iWidth, iHeight;
		/// <summary>
		/// Tile codes indexed [face, row, column]. Each value is one decimal digit taken from a Row
		/// attribute.
		/// </summary>
		public uint[,,] iMap;

		//Tile rotations
		public float[, ,] fRotationMap;

		//Tile overlays
		RenderTarget2D[] target = new RenderTarget2D[6];
		/// <summary>
		/// Snapshot of each face's render target, taken at the end of AssembleTexture; a face that
		/// Draw skips keeps its previous snapshot.
		/// </summary>
		public Texture2D[] t2dMap = new Texture2D[6];

		//Door
		Texture2D t2dDoor;
		Texture2D t2dLock;
		Texture2D t2dDoorGlow;

		/// <summary>
		/// Face index that holds the door. It selects where the door is drawn and which face's
		/// freeze state gates the glow animation.
		/// </summary>
		public int iDoorQuad;
		public Vector2 v2DoorPosition;
		/// <summary>
		/// Door angle in radians. The loader converts from degrees, and RotateDoor adds or
		/// subtracts a quarter turn.
		/// </summary>
		public float fDoorRotation;
		/// <summary>
		/// Kept in degrees, unlike fDoorRotation. Update converts it with ToRadians, and RotateMap
		/// shifts it by ±90.
		/// </summary>
		public float fInitialLockRotation;

		/// <summary>
		/// Door opacity. On level success it is multiplied by 0.9 every time the door's face is
		/// assembled, and its loss also inflates the glow's alpha and scale.
		/// </summary>
		private float fDoorAlpha = 1.0f;
		private Color clrDoor = Color.White;
		/// <summary>
		/// Rotation origin inside the door sprite, so the door pivots about this point rather than
		/// its corner.
		/// </summary>
		private Vector2 v2DoorOrigin = new Vector2(48, 96);

		Vector2 v2DoorGlowOrigin;
		/// <summary>
		/// The field starts at 0.25, but every unfrozen UpdateDoorGlow overwrites it with a value
		/// of 0.75 ± 0.15 plus the door's faded amount.
		/// </summary>
		private float fDoorGlowScale = 0.25f;
		private float fDoorGlowAlpha;
		private float fDoorGlowStep;
		private float fDoorGlowRotation;
		private float fDoorGlowScaleStep;
		private Vector2 v2DoorGlowPosition = Vector2.Zero;
		private Color clrDoorGlow = Color.White;

		public bool bDoorHasLock;
		/// <summary>
		/// One spin angle shared by every key tile. It grows by 0.01 for each key tile drawn on an
		/// unfrozen face, so two keys make it spin twice as fast.
		/// </summary>
		private float fKeyRotation;
		private float fLockRotation;
		private float fLockStep;
		/// <summary>
		/// Amplitude of the lock wobble. Update multiplies it by 0.975 each call, so a value set by
		/// other code dies away over a few seconds of updates.
		/// </summary>
		public float fLockRotationPercentage;
		private Vector2 v2LockPosition = Vector2.Zero;
		private Vector2 v2LockOrigin = Vector2.Zero;

		public float[] fObstacleAlpha = new float[6];
		/// <summary>
		/// Tint for obstacle tiles on each face. Its alpha also thins the obstacle's shadow in
		/// DrawBottomLayer.
		/// </summary>
		public Color[] clrObstacle = new Color[6];

		// Classes
		public List<PushBlock> pushblock;
		/// <summary>
		/// Spider instances built by the loader. Drawing and rotation iterate
		/// packet.Scene.level.spiders instead of this list.
		/// </summary>
		public List<Spider> spider;
		public Classmate classmate;

		// Hints
		public bool bHint;
		/// <summary>
		/// Replaced during loading by a localized string, or emptied when the level's hint text is
		/// not one of the recognized English sentences.
		/// </summary>
		public string sHint = string.Empty;
		public float fHintAlpha;
		public Vector2 v2HintPosition = Vector2.Zero;
		public SpriteFont font_hint;
		public Color clrWhite = Color.White;
		public Color clrBlack = Color.Black;
		public double dHintTimer = 0;
		/// <summary>
		/// Hint state: -1 means not started and 0 means visible. UpdateHints moves it from -1 to 0
		/// on its first call.
		/// </summary>
		public int iHintState = -1;

		// Tiles & drawing
		private uint y;
		/// <summary>
		/// Grid loop counters stored as fields and shared by DrawBottomLayer, DrawTopLayer and
		/// RotateMap. Those loops must not run inside one another, or the outer loop's position
		/// would be lost.
		/// </summary>
		private uint x;
		/// <summary>
		/// Distance between tile centres. The constructor sets it to MAP_SIZE divided by the row
		/// count.
		/// </summary>
		private float fTileScale;
		private float fTileOffset;
		private float fPlayerScale;
		private Vector2 v2TileOrigin;
		/// <summary>
		/// Sprite scale for tiles: the cell size divided by 64, so a sprite 64 units wide spans one
		/// cell.
		/// </summary>
		private float fTileScaleOpt;
		/// <summary>
		/// Neighbouring side faces of the player's face, wrapped into 0–3 by Update. Draw uses them
		/// to decide which neighbour to re-render.
		/// </summary>
		private int iLeft;
		private int iRight;
		/// <summary>
		/// Offset added to every shadow sprite. Draw sets it from the player position just before
		/// assembling a face; until then it is (32, 32).
		/// </summary>
		private Vector2 v2ShadowOrigin = new Vector2(32, 32);
		/// <summary>
		/// A null source rectangle makes every sprite draw its whole texture.
		/// </summary>
		private Rectangle? r = null;
		/// <summary>
		/// Centre of the 384×384 face target, where each face's background is anchored.
		/// </summary>
		private Vector2 v2HalfBuffer = new Vector2(192, 192);
		private Vector2 v2TilePosition = new Vector2();

		#endregion Properties

		#region Constructor & Destructor

		/// <summary>
		/// The steps run in a fixed order. LoadMap must fill iMap, the backgrounds and the lock
		/// texture before the render targets are assembled, and it must run before the later lines
		/// read iHeight, iWidth and t2dLock.
		/// </summary>
		public Map(ref GamePacket packet, string sFile)
		{
			// Constructor
			pushblock = new List<PushBlock>();
			spider = new List<Spider>();
			fRotationMap = new float[6, 10, 10];

			// Also resets and possibly sets packet.bTurningDisabled, and writes the par, time and
			// spawn data into the packet.
			LoadMap(ref packet, ref sFile);
			v2TileOrigin = new Vector2(32, 32);

			// Render layout w/ tile rotations
			for (int i = 0; i < 6; i++)
			{
				// One target per face, matching the packet's current multisampling settings.
				// AssembleTexture renders into it straight away, so t2dMap[i] is usable right
				// after construction.
				target[i] = new RenderTarget2D(packet.Graphics, 384, 384, 1, SurfaceFormat.Color, packet.Graphics.PresentationParameters.MultiSampleType, packet.Graphics.PresentationParameters.MultiSampleQuality);
				AssembleTexture(ref packet, i);
			}

			// With iWidth 10, fTileOffset is 19.2, which is half of a 38.4-pixel cell in the
			// 384-pixel target. Adding it to column × cell size places the sprite origin at the
			// cell centre.
			fTileScale = GameInfo.MAP_SIZE / iHeight;
			fTileScaleOpt = GameInfo.MAP_SIZE / iWidth / 64;
			fTileOffset = 192.0f / iWidth;
			fPlayerScale = 0.75f;

			// Every obstacle starts fully opaque, which gives its shadow the full base alpha in
			// DrawBottomLayer.
			for (uint i = 0; i < 6; i++) fObstacleAlpha[i] = 1.0f;
			for (uint i = 0; i < 6; i++) clrObstacle[i] = Color.White;

			for (uint i = 0; i < 6; i++) iOriginalID[i] = i;

			// The lock pivots at its horizontal centre, 40 pixels down. t2dLock is loaded only
			// when the level has a Door element, so a level without one fails here.
			v2LockOrigin.X = (0.5f * t2dLock.Width);
			v2LockOrigin.Y = 40.0f;
		}

		#endregion Constructor & Destructor

		#region Initialization & Implementation

		#region Content
		/// <summary>
		/// Loads the four prompt icons with centred origins and zero alpha. Later code raises
		/// fAlpha, and UpdateControlIcons fades it back out.
		/// </summary>
		private void LoadControlIcons(ref GamePacket packet)
		{
			control[0].t2dImage = packet.Content.Load<Texture2D>("Textures//a");
			control[0].v2Origin = new Vector2(control[0].t2dImage.Width / 2, control[0].t2dImage.Height / 2);
			control[0].fAlpha = 0.0f;
			control[0].clr = Color.White;
			control[0].clr.A = (byte)(control[0].fAlpha * 255);

			control[1].t2dImage = packet.Content.Load<Texture2D>("Textures//x");
			control[1].v2Origin = new Vector2(control[1].t2dImage.Width / 2, control[1].t2dImage.Height / 2);
			control[1].fAlpha = 0.0f;
			control[1].clr = Color.White;
			control[1].clr.A = (byte)(control[1].fAlpha * 255);

			control[2].t2dImage = packet.Content.Load<Texture2D>("Textures//q");
			control[2].v2Origin = new Vector2(control[2].t2dImage.Width / 2, control[2].t2dImage.Height / 2);
			control[2].fAlpha = 0.0f;
			control[2].clr = Color.White;
			control[2].clr.A = (byte)(control[2].fAlpha * 255);

			control[3].t2dImage = packet.Content.Load<Texture2D>("Textures//rt");
			control[3].v2Origin = new Vector2(control[3].t2dImage.Width / 2, control[3].t2dImage.Height / 2);
			control[3].fAlpha = 0.0f;
			control[3].clr = Color.White;
			control[3].clr.A = (byte)(control[3].fAlpha * 255);
		}

		/// <summary>
		/// The load order fixes the mapping from tile code to texture, because drawing looks up
		/// t2dTexture[code − 1].
		/// </summary>
		private void LoadTileTextures(ref GamePacket packet)
		{
			t2dTexture = new Texture2D[7];

			t2dTexture[0] = packet.Content.Load<Texture2D>("Textures//block");
			t2dTexture[1] = packet.Content.Load<Texture2D>("Textures//pushblock");
			t2dTexture[2] = packet.Content.Load<Texture2D>("Textures//target");
			t2dTexture[3] = packet.Content.Load<Texture2D>("Textures//obstacle");
			t2dTexture[4] = packet.Content.Load<Texture2D>("Textures//spikes");
			t2dTexture[5] = packet.Content.Load<Texture2D>("Textures//key");
			t2dTexture[6] = packet.Content.Load<Texture2D>("Textures//web");
		}

		/// <summary>
		/// Fixes every face at 10×10. RotateMap swaps rows and columns, so it depends on the grid
		/// staying square.
		/// </summary>
		private void SetMapProperties(ref GamePacket packet)
		{
			iWidth = 10;
			iHeight = 10;

			// The face index comes first, then the row, then the column, matching the order that
			// LoadMapFace and the drawing loops use.
			iMap = new uint[6, iHeight, iWidth];
		}

		/// <summary>
		/// Walks every node of the level XML and dispatches on the element name. Nodes without
		/// attributes are skipped. Faces, objects, hints and flags are written into this map or
		/// into the packet as they appear, so the last duplicate element wins for single-valued
		/// data.
		/// </summary>
		private void ReadLevelViaXML(ref GamePacket packet, ref string sFile)
		{
			// Sets the thread culture before any parsing. The conversions below that take no
			// explicit culture then parse with en-US rules.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

			XmlTextReader xml = null;
			// The last two characters of the file name are the level number; for example, a name
			// ending in "07" gives 7. A name shorter than two characters or with non-digit endings
			// throws here.
			int iLevel = Convert.ToInt16(sFile.Substring(sFile.Length - 2));

			try
			{
				// Levels at or past STORY_LEVELS are read as plain XML from the user's Personal
				// folder. Earlier levels are first decrypted from the content folder into a fixed
				// file there.
				if (iLevel >= GameInfo.STORY_LEVELS)
					xml = new XmlTextReader(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "//MiviVia//Syletix Saint-Pierre Delacroix//level_" + iLevel + ".xml"); //Mod or sequel support w/o requiring content building or a re-install
				else
				{
					// Every story level decrypts to the same level.xml path, so it is overwritten
					// on each load before being read.
					packet.Encryption.Decrypt("Content//Levels//" + sFile, Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "//MiviVia//Syletix Saint-Pierre Delacroix//level.xml");
					xml = new XmlTextReader(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "//MiviVia//Syletix Saint-Pierre Delacroix//level.xml");
				}

				// Primes the reader onto the first node; the loop body advances it again at its
				// end.
				xml.Read();

				while (!xml.EOF)
				{
					//if a XML node has more than 0 attributes
					if (xml.AttributeCount > 0)
					{
						// The six face names map to face indexes 0–5 in the order Front, Right,
						// Back, Left, Top, Bottom.
						switch (xml.Name)
						{
							case "Cube":
								{
									// Par turns and target time go straight into the packet's
									// stats. Time is parsed with the invariant culture.
									packet.Stats.iTargetTurns = Convert.ToUInt16(xml.GetAttribute("Par"));
									packet.Stats.fTargetTime = (float)Convert.ToDouble(xml.GetAttribute("Time"), CultureInfo.InvariantCulture);

									break;
								}

							case "Front": // Face 0
								{
									LoadMapFace(ref packet, ref xml, 0);

									break;
								}


							case "Right": // Face 1
								{
									LoadMapFace(ref packet, ref xml, 1);

									break;
								}

							case "Back": // Face 2
								{
									LoadMapFace(ref packet, ref xml, 2);

									break;
								}

							case "Left": // Face 3
								{
									LoadMapFace(ref packet, ref xml, 3);

									break;
								}
							case "Top": // Face 4
								{
									LoadMapFace(ref packet, ref xml, 4);

									break;
								}

							case "Bottom": // Face 5
								{
									LoadMapFace(ref packet, ref xml, 5);

									break;
								}

							case "Door":
								{
									// The door, glow and lock textures load only when a Door
									// element is present.
									t2dDoor = packet.Content.Load<Texture2D>("Textures//door");
									t2dDoorGlow = packet.Content.Load<Texture2D>("Textures//door_glow");
									v2DoorGlowOrigin = new Vector2((float)t2dDoorGlow.Width / 2, (float)t2dDoorGlow.Height / 2);
									t2dLock = packet.Content.Load<Texture2D>("Textures//lock");

									iDoorQuad = Convert.ToInt16(xml.GetAttribute("Face"));
									// Positions in the file are in a 512-unit space, rescaled to
									// MAP_SIZE; for example, X = 256 becomes MAP_SIZE / 2.
									v2DoorPosition = new Vector2((float)Convert.ToDouble(xml.GetAttribute("X"), CultureInfo.InvariantCulture) / 512 * GameInfo.MAP_SIZE, (float)Convert.ToDouble(xml.GetAttribute("Y"), CultureInfo.InvariantCulture) / 512 * GameInfo.MAP_SIZE);
									fDoorRotation = MathHelper.ToRadians((float)Convert.ToDouble(xml.GetAttribute("Rotation"), CultureInfo.InvariantCulture));
									bDoorHasLock = Convert.ToBoolean(xml.GetAttribute("Locked"));
									// The same Rotation attribute is kept here in degrees, while
									// fDoorRotation above holds it in radians.
									fInitialLockRotation = (float)Convert.ToDouble(xml.GetAttribute("Rotation"), CultureInfo.InvariantCulture);

									break;
								}

							case "PushBlock":
								{
									// Face and coordinates are parsed like the door's, so
									// push-block positions are also rescaled from the 512-unit
									// space.
									pushblock.Add(new PushBlock(ref packet, Convert.ToInt16(xml.GetAttribute("Face")), (float)Convert.ToDouble(xml.GetAttribute("X"), CultureInfo.InvariantCulture) / 512 * GameInfo.MAP_SIZE, (float)Convert.ToDouble(xml.GetAttribute("Y"), CultureInfo.InvariantCulture) / 512 * GameInfo.MAP_SIZE));

									break;
								}

							case "Spider":
								{
									spider.Add(new Spider(ref packet, Convert.ToInt16(xml.GetAttribute("Face")), (float)Convert.ToDouble(xml.GetAttribute("X"), CultureInfo.InvariantCulture) / 512 * GameInfo.MAP_SIZE, (float)Convert.ToDouble(xml.GetAttribute("Y"), CultureInfo.InvariantCulture) / 512 * GameInfo.MAP_SIZE));
									// Spider sound starts playing at zero volume as soon as a
									// spider is loaded.
									packet.Audio.SpiderVolume(ref packet, 0.0f);
									packet.Audio.PlaySpider(ref packet);

									break;
								}

							case "TileRotation":
								{
									// Indexes are taken in the order Face, Y, X to match
									// fRotationMap's [face, row, column] layout; the angle is
									// converted from degrees.
									fRotationMap[Convert.ToInt16(xml.GetAttribute("Face")), Convert.ToInt16(xml.GetAttribute("Y")), Convert.ToInt16(xml.GetAttribute("X"))] = MathHelper.ToRadians((float)Convert.ToDouble(xml.GetAttribute("Angle"), CultureInfo.InvariantCulture));

									break;
								}

							case "SpawnPoint":
								{
									// Unlike door and object positions, the spawn point is stored
									// as written, without the 512-unit rescale.
									packet.v2SpawnPosition = new Vector2((float)Convert.ToDouble(xml.GetAttribute("X"), CultureInfo.InvariantCulture), (float)Convert.ToDouble(xml.GetAttribute("Y"), CultureInfo.InvariantCulture));

									break;
								}

							case "Hint":
								{
									// The hint font loads here, and the hint starts invisible with
									// state -1, so UpdateHints begins it on the next update.
									bHint = true;

									// Hints
									sHint = xml.GetAttribute("Text");
									font_hint = packet.Content.Load<SpriteFont>("Fonts//hint");
									fHintAlpha = 0.0f;
									clrWhite.A = (byte)(255 * fHintAlpha);
									clrBlack.A = (byte)(255 * fHintAlpha);
									iHintState = -1;

									// The English text in the file acts as a key into the
									// localized string table. Any text not listed falls to the
									// default branch and disables the hint.
									switch (sHint)
									{
										case "Find the exit.":
											sHint = packet.LocalizedText.Strings[(int)GameString.HINT_FIND_EXIT];
											break;

										case "Rotate the room by pressing Q or E.":
											sHint = packet.LocalizedText.Strings[(int)GameString.HINT_ROTATE_ROOM];
											break;

										case "Fall through the floor to reach rooms beneath you.":
											sHint = packet.LocalizedText.Strings[(int)GameString.HINT_FALL_THROUGH_FLOOR];
											break;

										case "If you get stuck, press Escape and select Restart.":
											sHint = packet.LocalizedText.Strings[(int)GameString.HINT_RESTART];
											break;

										case "Put the block in its cradle.":
											sHint = packet.LocalizedText.Strings[(int)GameString.HINT_MOVE_BLOCK];
											break;

										case "Blocks may move from room to room.":
											sHint = packet.LocalizedText.Strings[(int)GameString.HINT_BLOCKS_TRAVEL];
											break;

										case "Avoid landing on the spikes!":
											sHint = packet.LocalizedText.Strings[(int)GameString.HINT_SPIKES];
											break;

										case "Climb through the ceiling to access rooms above you.":
											sHint = packet.LocalizedText.Strings[(int)GameString.HINT_CLIMB];
											break;

										case "Do not get caught by spiders!":
											sHint = packet.LocalizedText.Strings[(int)GameString.HINT_SPIDERS];
											break;

										default:
											{
												sHint = string.Empty;
												bHint = false;
												break;
											}
									}

									// Centres the text at x = 400 and places it below y = 600 by
									// half its height plus 20; for example, a 200×30 string lands
									// at (300, 635).
									if (bHint) v2HintPosition = new Vector2(400 - font_hint.MeasureString(sHint).X / 2, 600 + font_hint.MeasureString(sHint).Y / 2 + 20);

									break;
								}

							case "Classmate":
								{
									// Classmate coordinates are passed through without the
									// 512-unit rescale that push blocks and spiders get.
									int face = Convert.ToInt16(xml.GetAttribute("Face"));
									float x = (float)Convert.ToDouble(xml.GetAttribute("X"), CultureInfo.InvariantCulture);
									float y = (float)Convert.ToDouble(xml.GetAttribute("Y"), CultureInfo.InvariantCulture);
									bool male = Convert.ToBoolean(xml.GetAttribute("Male"));

									classmate = new Classmate(ref packet, face, x, y, male);

									break;
								}

							case "RustyGears":
								{
									// The flag is reset to false in LoadMap before parsing, so
									// only levels containing this element keep turning disabled.
									packet.bTurningDisabled = true;
									break;
								}
						}
					}

					// Advances to the next node whether or not the current one was handled, ending
					// when the reader reaches EOF.
					xml.Read();
				}
			}
			catch
			{
				// Errors propagate unchanged to the caller; the finally block still closes the
				// reader.
				throw;
			}
			finally
			{
				// The reader is null only if its construction, or the decryption before it, threw.
				if (xml != null)
					xml.Close();
			}
		}

		/// <summary>
		/// Textures and the empty grid must exist before parsing, because LoadMapFace fills iMap
		/// and the switch loads further content.
		/// </summary>
		private void LoadMap(ref GamePacket packet, ref string sFile)
		{
			LoadTileTextures(ref packet);
			LoadControlIcons(ref packet);
			SetMapProperties(ref packet);

			// Cleared before parsing so that a RustyGears flag from a previous level does not
			// carry over.
			packet.bTurningDisabled = false;

			ReadLevelViaXML(ref packet, ref sFile);

			// Calculate background texture offset
			v2BackgroundOrigin = new Vector2((float)t2dBackground[0].Width / 2, (float)t2dBackground[0].Height / 2);
			// Reads face 0's background, so a level without a Front element throws here.
			fBackgroundScale = GameInfo.MAP_SIZE / t2dBackground[0].Width;
		}

		/// <summary>
		/// Fills one face's grid from attributes Row0 to Row9, one character per column, and loads
		/// the face's background from its Image attribute.
		/// </summary>
		private void LoadMapFace(ref GamePacket packet, ref XmlTextReader xml, int i)
		{
			string sRow;

			for (uint j = 0; j < iHeight; j++)
			{
				// A missing Row attribute or a row shorter than iWidth throws during the
				// conversion below. Each character becomes one tile code 0–9, but only codes 0–7
				// are drawn with a texture.
				sRow = xml.GetAttribute("Row" + j); //e.g. "1111011101" on Row0 (same for Row1-10)

				for (uint k = 0; k < iWidth; k++)
					iMap[i, j, k] = Convert.ToUInt16(sRow.Substring((int)k, 1)); //e.g. [0, "1111011101", 1er char] [0, "1111011101", 2do char] [0, "1111011101", 3er char]...
			}

			// Texture names are resolved under the Textures content folder.
			t2dBackground[i] = packet.Content.Load<Texture2D>("Textures//" + xml.GetAttribute("Image"));
		}
		#endregion

		#region Graphics

		/// <summary>
		/// Re-renders at most the faces the player can currently see: the player's face, the side
		/// neighbour on whichever half the player stands, and the top or bottom face depending on
		/// the player's vertical half. Each chosen face gets its own shadow offset before it is
		/// assembled.
		/// </summary>
		public void Draw(ref GamePacket packet)
		{
			// Shadows move up to 5 pixels, scaled by the player's distance from the face centre at
			// 192.
			float fShadowLength = 5.0f;

			for (int i = 0; i < 6; i++)
			{
				// A frozen face (mid-rotation, set by RotateMap) is not re-rendered, so its last
				// snapshot in t2dMap is shown.
				if (packet.Scene.level.cube.quad[i].bFreeze)
					continue;

				// Shadow offset follows the player's distance from the face centre
				float fOffsetX = (packet.Scene.level.player.v2Position.X - 192.0f) / 192.0f * fShadowLength;
				// For example, a player at (288, 96) gives offsets of 2.5 and −2.5.
				float fOffsetY = (packet.Scene.level.player.v2Position.Y - 192.0f) / 192.0f * fShadowLength;

				if (i == iLeft && packet.Scene.level.player.v2Position.X < 192.0f)
				{
					// On the neighbouring side faces the horizontal shadow offset is mirrored
					// relative to the player's own face.
					v2ShadowOrigin = new Vector2(-fOffsetX, fOffsetY);
					AssembleTexture(ref packet, i);
				}
				else if (i == iRight && packet.Scene.level.player.v2Position.X >= 192.0f)
				{
					v2ShadowOrigin = new Vector2(-fOffsetX, fOffsetY);
					AssembleTexture(ref packet, i);
				}
				else if (i == 5 && packet.Scene.level.player.v2Position.Y >= 192.0f) // Bottom
				{
					// The bottom face is seen from a different orientation for each side face the
					// player stands on, so the two offsets are swapped or negated per side face
					// 0–3.
					switch (packet.Scene.level.player.iQuad)
					{
						case 0:
							v2ShadowOrigin = new Vector2(fOffsetX, -fOffsetY);
							break;

						case 1:
							v2ShadowOrigin = new Vector2(fOffsetY, fOffsetX);
							break;

						case 2:
							v2ShadowOrigin = new Vector2(-fOffsetX, fOffsetY);
							break;

						case 3:
							v2ShadowOrigin = new Vector2(-fOffsetY, -fOffsetX);
							break;
					}

					AssembleTexture(ref packet, i);
				}
				else if (i == 4 && packet.Scene.level.player.v2Position.Y < 192.0f) // Top
				{
					v2ShadowOrigin = new Vector2(fOffsetX, -fOffsetY);
					AssembleTexture(ref packet, i);
				}
				else if (i == packet.Scene.level.player.iQuad)
				{
					// This branch comes last, so the player's own face gets the unmirrored offset
					// only when none of the neighbour conditions matched it first.
					v2ShadowOrigin = new Vector2(fOffsetX, fOffsetY);
					AssembleTexture(ref packet, i);
				}
			}
		}

		/// <summary>
		/// Renders one face into its target in the order background, shadow layer, then sprite
		/// layer. All sprites use the same layer depth in a batch begun with only a blend mode, so
		/// later draws cover earlier ones.
		/// </summary>
		private void AssembleTexture(ref GamePacket packet, int i)
		{
			packet.Graphics.SetRenderTarget(0, target[i]);
			packet.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

			// The background is centred in the target and turned by the face's net rotation.
			packet.SpriteBatch.Draw(t2dBackground[i], v2HalfBuffer, r, Color.White, -fRotation[i] + fBackgroundRotation[i], v2BackgroundOrigin, fBackgroundScale, SpriteEffects.None, 1.0f);

			DrawBottomLayer(ref packet, i);
			DrawTopLayer(ref packet, i);

			packet.SpriteBatch.End();

			// Switches back to the back buffer before reading the target, so GetTexture returns
			// the finished face.
			packet.Graphics.SetRenderTarget(0, null);
			t2dMap[i] = target[i].GetTexture();
		}

		/// <summary>
		/// Draws translucent black copies of tiles, spiders, door, classmate, push blocks and
		/// player, offset by v2ShadowOrigin, underneath the coloured sprites.
		/// </summary>
		private void DrawBottomLayer(ref GamePacket packet, int i)
		{
			Color clrAlpha = Color.Black;

			// The base shadow alpha of 92 shrinks while lightning is active; for example, a strike
			// value of 0.5 gives alpha 46.
			if (packet.Scene.level.effect != null)
				clrAlpha.A = (byte)(92 * (1.0f - packet.Scene.level.effect.fLightningStrike));
			else
				clrAlpha.A = 92;

			for (y = 0; y < iHeight; y++)
			{
				for (x = 0; x < iWidth; x++)
				{
					// Code 0 is empty, and every other code draws the texture at index code − 1.
					if (iMap[i, y, x] != 0)
					{
						v2TilePosition.X = x * fTileScale + fTileOffset;
						v2TilePosition.Y = y * fTileScale + fTileOffset;

						if (iMap[i, y, x] == 4)
						{
							Color clrTransp;
							clrTransp = clrAlpha;

							// The shadow loses as much alpha as the obstacle itself has lost; for
							// example, an obstacle alpha of 200 gives 92 − 55 = 37. Any obstacle
							// alpha below 163 clamps the shadow to 0.
							int iObstacleAlpha = clrTransp.A - (255 - clrObstacle[i].A);

							if (iObstacleAlpha > 255) iObstacleAlpha = 255;
							if (iObstacleAlpha < 0) iObstacleAlpha = 0;

							clrTransp.A = (byte)iObstacleAlpha;

							packet.SpriteBatch.Draw(t2dTexture[iMap[i, y, x] - 1], v2TilePosition + v2ShadowOrigin, r, clrTransp, fRotationMap[i, y, x] - fRotation[i] + fBackgroundRotation[i], v2TileOrigin, fTileScaleOpt, SpriteEffects.None, 1.0f);
						}
						else if (iMap[i, y, x] == 6)
							packet.SpriteBatch.Draw(t2dTexture[iMap[i, y, x] - 1], v2TilePosition + v2ShadowOrigin, r, clrAlpha, fRotationMap[i, y, x] - fRotation[i] + fBackgroundRotation[i] + fKeyRotation, v2TileOrigin, fTileScaleOpt, SpriteEffects.None, 1.0f);
						else
							packet.SpriteBatch.Draw(t2dTexture[iMap[i, y, x] - 1], v2TilePosition + v2ShadowOrigin, r, clrAlpha, fRotationMap[i, y, x] - fRotation[i] + fBackgroundRotation[i], v2TileOrigin, fTileScaleOpt, SpriteEffects.None, 1.0f);
					}
				}
			}

			// Spiders
			if (packet.Scene.level.spiders != null)
			{
				// A spider is drawn on its main face and again on its alternate face, so one
				// crossing a face boundary shows on both. Spiders are turned an extra 90 degrees
				// and flipped.
				for (int j = 0; j < packet.Scene.level.spiders.Count; j++)
				{
					if (packet.Scene.level.spiders[j].iQuad == i)
						packet.SpriteBatch.Draw(packet.Scene.level.spiders[j].t2dImage[packet.Scene.level.spiders[j].iCurrentFrame], packet.Scene.level.spiders[j].v2Position + v2ShadowOrigin, r, clrAlpha, packet.Scene.level.spiders[j].fRotation + MathHelper.ToRadians(90.0f), packet.Scene.level.spiders[j].v2Origin, fPlayerScale, SpriteEffects.FlipHorizontally, 1.0f);

					if (packet.Scene.level.spiders[j].iAltQuad == i)
						packet.SpriteBatch.Draw(packet.Scene.level.spiders[j].t2dImage[packet.Scene.level.spiders[j].iCurrentFrame], packet.Scene.level.spiders[j].v2AltPosition + v2ShadowOrigin, r, clrAlpha, packet.Scene.level.spiders[j].fRotation + MathHelper.ToRadians(90.0f), packet.Scene.level.spiders[j].v2Origin, fPlayerScale, SpriteEffects.FlipHorizontally, 1.0f);
				}
			}

			// Door
			if (iDoorQuad == i)
				packet.SpriteBatch.Draw(t2dDoor, v2DoorPosition + v2ShadowOrigin, r, clrAlpha, fDoorRotation, v2DoorOrigin, fPlayerScale, SpriteEffects.None, 1.0f);

			// Classmate
			if (packet.Scene.level.classmate != null)
			{
				// Classmate and player shadows add the same (2, 2) that their top-layer sprites
				// use, so only v2ShadowOrigin separates a shadow from its sprite.
				if (packet.Scene.level.classmate.iQuad == i)
					packet.SpriteBatch.Draw(packet.Scene.level.classmate.t2dImage[packet.Scene.level.classmate.iCurrentFrame], packet.Scene.level.classmate.v2Position + v2ShadowOrigin + new Vector2(2, 2), r, clrAlpha, packet.Scene.level.classmate.fRotation, packet.Scene.level.classmate.v2Origin, fPlayerScale, packet.Scene.level.classmate.horz, 1.0f);

				if (packet.Scene.level.classmate.iAltQuad == i)
					packet.SpriteBatch.Draw(packet.Scene.level.classmate.t2dImage[packet.Scene.level.classmate.iCurrentFrame], packet.Scene.level.classmate.v2AltPosition + v2ShadowOrigin + new Vector2(2, 2), r, clrAlpha, 0.0f + packet.Scene.level.classmate.fAltRotation, packet.Scene.level.classmate.v2Origin, fPlayerScale, packet.Scene.level.classmate.horz, 1.0f);
			}

			// Pushblocks
			if (packet.Scene.level.pushblocks != null)
			{
				// Push-block scale is the cell size divided by the push-block texture width, so a
				// block fills one cell. Inactive blocks cast no shadow.
				for (int j = 0; j < packet.Scene.level.pushblocks.Count; j++)
				{
					if (packet.Scene.level.pushblocks[j].iQuad == i)
					{
						if (packet.Scene.level.pushblocks[j].bActive)
							packet.SpriteBatch.Draw(packet.Scene.level.pushblocks[j].t2dImage, packet.Scene.level.pushblocks[j].v2Position + v2ShadowOrigin, r, clrAlpha, packet.Scene.level.pushblocks[j].fRotation, packet.Scene.level.pushblocks[j].v2Origin, ((GameInfo.MAP_SIZE / iWidth) / t2dTexture[1].Width), SpriteEffects.None, 1.0f);
					}
				}

			}

			// Player
			if (packet.Scene.level.player != null)
			{
				if (packet.Scene.level.player.iQuad == i)
					packet.SpriteBatch.Draw(packet.Scene.level.player.t2dImage[packet.Scene.level.player.iCurrentFrame], packet.Scene.level.player.v2Position + v2ShadowOrigin + new Vector2(2, 2), r, clrAlpha, packet.Scene.level.player.fRotation, packet.Scene.level.player.v2Origin, fPlayerScale, packet.Scene.level.player.horz, 1.0f);

				if (packet.Scene.level.player.iAltQuad == i)
					packet.SpriteBatch.Draw(packet.Scene.level.player.t2dImage[packet.Scene.level.player.iCurrentFrame], packet.Scene.level.player.v2AltPosition + v2ShadowOrigin + new Vector2(2, 2), r, clrAlpha, 0.0f + packet.Scene.level.player.fAltRotation, packet.Scene.level.player.v2Origin, fPlayerScale, packet.Scene.level.player.horz, 1.0f);
			}
		}

		/// <summary>
		/// Draws the sprites in their final colours in this order: door with glow and lock,
		/// spiders, tiles, push blocks, player with control prompts, then classmate, so later ones
		/// cover earlier ones. The success fades advance here, once per assembly of the face that
		/// holds the door or the player.
		/// </summary>
		private void DrawTopLayer(ref GamePacket packet, int i)
		{
			// Door
			if (iDoorQuad == i)
			{
				// While the level is won, the door fades by 10% and the glow closes 15% of its gap
				// to full opacity each time this face is assembled.
				if (packet.Scene.level.bLevelSuccess)
				{
					fDoorAlpha *= 0.9f;
					clrDoor.A = (byte)(fDoorAlpha * 255);

					fDoorGlowAlpha += (1.0f - fDoorGlowAlpha) * 0.15f;
					clrDoorGlow.A = (byte)(fDoorGlowAlpha * 255);
					fDoorGlowRotation += 0.1f;
				}

				// The glow sits 40 units from the door's pivot along the door's facing. At
				// rotation 0 that is straight up, at (x, y − 40).
				v2DoorGlowPosition.X = v2DoorPosition.X + (float)(Math.Sin(fDoorRotation)) * 40.0f;
				v2DoorGlowPosition.Y = v2DoorPosition.Y - (float)(Math.Cos(fDoorRotation)) * 40.0f;
				// Glow scale grows by 3 × (1 − fDoorAlpha) on top of its base; for example, a
				// half-faded door adds 1.5.
				packet.SpriteBatch.Draw(t2dDoorGlow, v2DoorGlowPosition, r, clrDoorGlow, fDoorGlowRotation, v2DoorGlowOrigin, fDoorGlowScale * fPlayerScale + (3.0f - fDoorAlpha * 3), SpriteEffects.None, 1.0f);

				packet.SpriteBatch.Draw(t2dDoor, v2DoorPosition, r, clrDoor, fDoorRotation, v2DoorOrigin, fPlayerScale, SpriteEffects.None, 1.0f);

				// The lock's position and wobble come from Update. The lock draws in full white
				// regardless of the door fade.
				if (bDoorHasLock)
					packet.SpriteBatch.Draw(t2dLock, v2LockPosition, r, Color.White, fDoorRotation + fLockRotation, v2LockOrigin, fPlayerScale, SpriteEffects.None, 1.0f);
			}

			// Spiders
			if (packet.Scene.level.spiders != null)
			{
				for (int j = 0; j < packet.Scene.level.spiders.Count; j++)
				{
					if (packet.Scene.level.spiders[j].iQuad == i)
						packet.SpriteBatch.Draw(packet.Scene.level.spiders[j].t2dImage[packet.Scene.level.spiders[j].iCurrentFrame], packet.Scene.level.spiders[j].v2Position, r, Color.White, packet.Scene.level.spiders[j].fRotation + MathHelper.ToRadians(90.0f), packet.Scene.level.spiders[j].v2Origin, fPlayerScale, SpriteEffects.FlipHorizontally, 1.0f);

					if (packet.Scene.level.spiders[j].iAltQuad == i)
						packet.SpriteBatch.Draw(packet.Scene.level.spiders[j].t2dImage[packet.Scene.level.spiders[j].iCurrentFrame], packet.Scene.level.spiders[j].v2AltPosition, r, Color.White, packet.Scene.level.spiders[j].fRotation + MathHelper.ToRadians(90.0f), packet.Scene.level.spiders[j].v2Origin, fPlayerScale, SpriteEffects.FlipHorizontally, 1.0f);
				}
			}

			// Spiders are drawn before this loop, so tiles such as webs cover them.
			for (y = 0; y < iHeight; y++)
			{
				for (x = 0; x < iWidth; x++)
				{
					if (iMap[i, y, x] != 0)
					{
						v2TilePosition.X = x * fTileScale + fTileOffset;
						v2TilePosition.Y = y * fTileScale + fTileOffset;

						if (iMap[i, y, x] == 3) // Target
							packet.SpriteBatch.Draw(t2dTexture[iMap[i, y, x] - 1], v2TilePosition, r, clrTarget, fRotationMap[i, y, x] - fRotation[i] + fBackgroundRotation[i], v2TileOrigin, fTileScaleOpt, SpriteEffects.None, 1.0f); // Draws targets	
						else if (iMap[i, y, x] == 4) // Obstacle
							packet.SpriteBatch.Draw(t2dTexture[iMap[i, y, x] - 1], v2TilePosition, r, clrObstacle[i], fRotationMap[i, y, x] - fRotation[i] + fBackgroundRotation[i], v2TileOrigin, fTileScaleOpt, SpriteEffects.None, 1.0f);
						else if (iMap[i, y, x] == 6) // Key
						{
							// The shared key spin advances only when the face is unfrozen. Turning
							// a face therefore pauses its keys, and a null cube stops the spin.
							if (packet.Scene.level.cube != null)
								if (!packet.Scene.level.cube.quad[i].bFreeze)
									fKeyRotation += 0.01f;

							packet.SpriteBatch.Draw(t2dTexture[iMap[i, y, x] - 1], v2TilePosition, r, Color.White, fRotationMap[i, y, x] - fRotation[i] + fBackgroundRotation[i] + fKeyRotation, v2TileOrigin, fTileScaleOpt, SpriteEffects.None, 1.0f);
						}
						else if (iMap[i, y, x] == 7) // Spider web
							packet.SpriteBatch.Draw(t2dTexture[iMap[i, y, x] - 1], v2TilePosition, r, Color.White, fRotationMap[i, y, x] - fRotation[i] + fBackgroundRotation[i], v2TileOrigin, fTileScaleOpt, SpriteEffects.None, 1.0f);
						else
							packet.SpriteBatch.Draw(t2dTexture[iMap[i, y, x] - 1], v2TilePosition, r, Color.White, fRotationMap[i, y, x] - fRotation[i] + fBackgroundRotation[i], v2TileOrigin, fTileScaleOpt, SpriteEffects.None, 1.0f);
					}
				}
			}

			// Pushblocks
			if (packet.Scene.level.pushblocks != null)
			{
				for (int j = 0; j < packet.Scene.level.pushblocks.Count; j++)
				{
					if (packet.Scene.level.pushblocks[j].iQuad == i)
					{
						if (packet.Scene.level.pushblocks[j].bActive)
							packet.SpriteBatch.Draw(packet.Scene.level.pushblocks[j].t2dImage, packet.Scene.level.pushblocks[j].v2Position, r, Color.White, packet.Scene.level.pushblocks[j].fRotation, packet.Scene.level.pushblocks[j].v2Origin, ((GameInfo.MAP_SIZE / iWidth) / t2dTexture[1].Width), SpriteEffects.None, 1.0f);
					}
				}

			}

			// On success the player darkens rather than turning transparent: RGB follow fAlpha,
			// which shrinks by 10% per assembly, while the colour's alpha is left as it is.
			if (packet.Scene.level.player != null)
			{
				if (packet.Scene.level.bLevelSuccess && packet.Scene.level.player.iQuad == i)
				{
					packet.Scene.level.player.fAlpha *= 0.9f;
					packet.Scene.level.player.clr.R = packet.Scene.level.player.clr.G = packet.Scene.level.player.clr.B = (byte)(packet.Scene.level.player.fAlpha * 255);
				}

				if (packet.Scene.level.player.iQuad == i)
				{
					packet.SpriteBatch.Draw(packet.Scene.level.player.t2dImage[packet.Scene.level.player.iCurrentFrame], packet.Scene.level.player.v2Position + new Vector2(2, 2), r, packet.Scene.level.player.clr, packet.Scene.level.player.fRotation, packet.Scene.level.player.v2Origin, fPlayerScale, packet.Scene.level.player.horz, 1.0f);

					// Prompt icons are drawn only on the player's face when captions are enabled,
					// at three quarters of their animated scale.
					if (packet.GameData.data.bCaptions)
						for (int j = 0; j < 4; j++)
							packet.SpriteBatch.Draw(packet.Scene.level.cube.map.control[j].t2dImage, packet.Scene.level.cube.map.control[j].v2Position, null, packet.Scene.level.cube.map.control[j].clr, 0.0f, packet.Scene.level.cube.map.control[j].v2Origin, packet.Scene.level.cube.map.control[j].fScale * 0.75f, SpriteEffects.None, 1.0f);
				}

				if (packet.Scene.level.player.iAltQuad == i)
					packet.SpriteBatch.Draw(packet.Scene.level.player.t2dImage[packet.Scene.level.player.iCurrentFrame], packet.Scene.level.player.v2AltPosition + new Vector2(2, 2), r, Color.White, 0.0f + packet.Scene.level.player.fAltRotation, packet.Scene.level.player.v2Origin, fPlayerScale, packet.Scene.level.player.horz, 1.0f);
			}

			// Classmate
			if (packet.Scene.level.classmate != null)
			{
				// The classmate is tinted with the player's colour, so it darkens together with
				// the player on success.
				if (packet.Scene.level.classmate.iQuad == i)
					packet.SpriteBatch.Draw(packet.Scene.level.classmate.t2dImage[packet.Scene.level.classmate.iCurrentFrame], packet.Scene.level.classmate.v2Position + new Vector2(2, 2), r, packet.Scene.level.player.clr, packet.Scene.level.classmate.fRotation, packet.Scene.level.classmate.v2Origin, fPlayerScale, packet.Scene.level.classmate.horz, 1.0f);

				if (packet.Scene.level.classmate.iAltQuad == i)
					packet.SpriteBatch.Draw(packet.Scene.level.classmate.t2dImage[packet.Scene.level.classmate.iCurrentFrame], packet.Scene.level.classmate.v2AltPosition + new Vector2(2, 2), r, packet.Scene.level.player.clr, 0.0f + packet.Scene.level.classmate.fAltRotation, packet.Scene.level.classmate.v2Origin, fPlayerScale, packet.Scene.level.classmate.horz, 1.0f);
			}
		}

		#endregion Graphics

		#region World

		/// <summary>
		/// Turns one face's tile and tile-angle grids a quarter turn, updates that face's rotation,
		/// and moves the objects on it to match. When bInstant is false the face's cube quad gets a
		/// new target angle and is frozen; when it is true the face is unfrozen at once.
		/// </summary>
		public void RotateMap(ref GamePacket packet, ref int iQuad, bool bCCW, bool bInstant, bool bActive)
		{
			// A temporary grid is required: writing in place would overwrite cells that later
			// iterations still need to read.
			uint[,] iTmpMap = new uint[iHeight, iWidth];
			float[,] fTmpRotationMap = new float[iHeight, iWidth];

			if (bCCW)
			{
				for (y = 0; y < iWidth; y++)
				{
					for (x = 0; x < iHeight; x++)
					{
						// For example, with 10 columns, tmp[0,0] takes the old [0,9], so the
						// top-right cell becomes top-left and the right edge moves to the top. The
						// push-block rotation with bCCW true moves positions the same way.
						iTmpMap[y, x] = iMap[iQuad, x, iWidth - y - 1];
						fTmpRotationMap[y, x] = fRotationMap[iQuad, x, iWidth - y - 1];
					}
				}

				if (!bInstant)
				{
					fRotation[iQuad] += MathHelper.ToRadians(90);
					packet.Scene.level.cube.quad[iQuad].fTargetRotation += MathHelper.ToRadians(90);
					packet.Scene.level.cube.quad[iQuad].bFreeze = true;
				}
				else
				{
					fRotation[iQuad] += MathHelper.ToRadians(90);
					packet.Scene.level.cube.quad[iQuad].bFreeze = false;
				}

				// Every object rotation receives the same direction flag as the grid, so objects
				// stay in step with the tiles.
				RotatePushBlocks(ref packet, iQuad, true, bActive);
				RotateSpiders(ref packet, iQuad, true, bActive);
				RotateClassmate(ref packet, iQuad, true, bActive);

				// Door lock
				if (iDoorQuad == iQuad) // If the map we rotated has the door..
					if (iQuad != packet.Scene.level.player.iQuad) // ..and we didn't move, just because we moved we are in another face, so if one doesn't rotate the door doesn't need to be re-rotated.
						if (bDoorHasLock) // The door has a locked, we need to rotate the lock with the door.
							fInitialLockRotation += 90;
			}
			else
			{
				// Clockwise: tmp[0,0] takes the old [9,0], moving the bottom-left cell to the
				// top-left.
				for (y = 0; y < iWidth; y++)
				{
					for (x = 0; x < iHeight; x++)
					{
						iTmpMap[y, x] = iMap[iQuad, iHeight - x - 1, y];
						fTmpRotationMap[y, x] = fRotationMap[iQuad, iHeight - x - 1, y];
					}
				}

				if (!bInstant)
				{
					fRotation[iQuad] -= MathHelper.ToRadians(90);
					packet.Scene.level.cube.quad[iQuad].fTargetRotation -= MathHelper.ToRadians(90);
					packet.Scene.level.cube.quad[iQuad].bFreeze = true;
				}
				else
				{
					fRotation[iQuad] -= MathHelper.ToRadians(90);
					packet.Scene.level.cube.quad[iQuad].bFreeze = false;
				}

				RotatePushBlocks(ref packet, iQuad, false, bActive);
				RotateSpiders(ref packet, iQuad, false, bActive);
				RotateClassmate(ref packet, iQuad, false, bActive);

				// Door lock
				if (iDoorQuad == iQuad) // If the map we rotated has the door..
					if (iQuad != packet.Scene.level.player.iQuad) // ..and we didn't move, just because we moved we are in another face, so if one doesn't rotate the door doesn't need to be re-rotated.
						if (bDoorHasLock) // The door has a locked, we need to rotate the lock with the door.
							fInitialLockRotation -= 90;
			}

			// Loops run to iWidth for rows and iHeight for columns; this works because
			// SetMapProperties keeps the grid square.
			for (y = 0; y < iWidth; y++)
			{
				for (x = 0; x < iHeight; x++)
				{
					iMap[iQuad, y, x] = iTmpMap[y, x];
					fRotationMap[iQuad, y, x] = fTmpRotationMap[y, x];
				}
			}
		}

		/// <summary>
		/// Moves the door a quarter turn around the map centre, keeping its distance, and turns it
		/// by 90 degrees. It is not called from RotateMap.
		/// </summary>
		public void RotateDoor(ref GamePacket packet, bool bCCW)
		{
			float fDoorRotationRadians;
			float fOldDistance;
			float fOriginOffset;

			if (!bCCW)
			{
				fOriginOffset = GameInfo.MAP_SIZE / 2;

				// Converts the door's offset from the centre into an angle θ; the rewrite below
				// turns that offset from (dx, dy) into (−dy, dx). For example, a door 100 units
				// right of centre moves to 100 units below it.
				fDoorRotationRadians = (float)(Math.Atan2((v2DoorPosition.Y - fOriginOffset), (v2DoorPosition.X - fOriginOffset)));

				Vector2 v2Origin = new Vector2(fOriginOffset, fOriginOffset);
				Vector2.Distance(ref v2DoorPosition, ref v2Origin, out fOldDistance);

				v2DoorPosition.X = fOriginOffset - (float)(Math.Sin(fDoorRotationRadians)) * fOldDistance;
				v2DoorPosition.Y = fOriginOffset + (float)(Math.Cos(fDoorRotationRadians)) * fOldDistance;

				fDoorRotation += MathHelper.ToRadians(90);
			}
			else
			{
				fOriginOffset = GameInfo.MAP_SIZE / 2;

				fDoorRotationRadians = (float)(Math.Atan2((v2DoorPosition.Y - fOriginOffset), (v2DoorPosition.X - fOriginOffset)));

				Vector2 v2Origin = new Vector2(fOriginOffset, fOriginOffset);
				Vector2.Distance(ref v2DoorPosition, ref v2Origin, out fOldDistance);

				// This direction maps (dx, dy) to (dy, −dx): a door 100 units right of centre
				// moves to 100 units above it.
				v2DoorPosition.X = fOriginOffset + (float)(Math.Sin(fDoorRotationRadians)) * fOldDistance;
				v2DoorPosition.Y = fOriginOffset - (float)(Math.Cos(fDoorRotationRadians)) * fOldDistance;

				fDoorRotation -= MathHelper.ToRadians(90);
			}
		}

		/// <summary>
		/// Rotates every push block on the given face about the map centre. It also sets each
		/// block's bActive and lets the block re-check its position on the new grid.
		/// </summary>
		public void RotatePushBlocks(ref GamePacket packet, int iQuad, bool bCCW, bool bActive)
		{
			if (!bCCW)
			{
				for (int i = 0; i < packet.Scene.level.pushblocks.Count; i++)
				{
					if (packet.Scene.level.pushblocks[i].iQuad == iQuad)
					{
						float fOriginOffset = GameInfo.MAP_SIZE / 2;

						float fOldDistance;
						float fRotationRadians = (float)(Math.Atan2((packet.Scene.level.pushblocks[i].v2Position.Y - fOriginOffset), (packet.Scene.level.pushblocks[i].v2Position.X - fOriginOffset)));
						Vector2 v2Origin = new Vector2(fOriginOffset, fOriginOffset);
						Vector2.Distance(ref packet.Scene.level.pushblocks[i].v2Position, ref v2Origin, out fOldDistance);

						// The sine and cosine rewrite maps the offset (dx, dy) to (−dy, dx), the
						// same quarter turn that RotateDoor applies.
						packet.Scene.level.pushblocks[i].v2Position.X = fOriginOffset - (float)(Math.Sin(fRotationRadians)) * fOldDistance;
						packet.Scene.level.pushblocks[i].v2Position.Y = fOriginOffset + (float)(Math.Cos(fRotationRadians)) * fOldDistance;
						packet.Scene.level.pushblocks[i].fRotation += MathHelper.ToRadians(90);
						packet.Scene.level.pushblocks[i].bActive = bActive;

						// Runs after the move and the bActive change, so the block's check sees
						// its final position.
						packet.Scene.level.pushblocks[i].CheckMapPosition(ref packet);
					}
				}
			}
			else
			{
				for (int i = 0; i < packet.Scene.level.pushblocks.Count; i++)
				{
					if (packet.Scene.level.pushblocks[i].iQuad == iQuad)
					{
						float fOriginOffset = GameInfo.MAP_SIZE / 2;

						float fOldDistance;
						float fRotationRadians = (float)(Math.Atan2((packet.Scene.level.pushblocks[i].v2Position.Y - fOriginOffset), (packet.Scene.level.pushblocks[i].v2Position.X - fOriginOffset)));
						Vector2 v2Origin = new Vector2(fOriginOffset, fOriginOffset);
						Vector2.Distance(ref packet.Scene.level.pushblocks[i].v2Position, ref v2Origin, out fOldDistance);

						// With bCCW true the offset maps to (dy, −dx), so a block on the right
						// edge moves to the top edge, matching RotateMap's counter-clockwise grid
						// copy.
						packet.Scene.level.pushblocks[i].v2Position.X = fOriginOffset + (float)(Math.Sin(fRotationRadians)) * fOldDistance;
						packet.Scene.level.pushblocks[i].v2Position.Y = fOriginOffset - (float)(Math.Cos(fRotationRadians)) * fOldDistance;
						packet.Scene.level.pushblocks[i].fRotation -= MathHelper.ToRadians(90);
						packet.Scene.level.pushblocks[i].bActive = bActive;

						packet.Scene.level.pushblocks[i].CheckMapPosition(ref packet);
					}
				}
			}
		}

		/// <summary>
		/// Moves the classmate on the given face a quarter turn about the centre, then shifts it by
		/// fSize. Its facing angle is not changed.
		/// </summary>
		public void RotateClassmate(ref GamePacket packet, int iQuad, bool bCCW, bool bActive)
		{
			if (!bCCW)
			{
				if (packet.Scene.level.classmate != null)
				{
					if (packet.Scene.level.classmate.iQuad == iQuad)
					{
						float fOriginOffset = GameInfo.MAP_SIZE / 2;
						// fSize comes from the cell size, MAP_SIZE / iHeight, scaled by 128/256.
						float fSize = ((GameInfo.MAP_SIZE / packet.Scene.level.cube.map.iHeight) / 256) * 128;

						float fOldDistance;
						float fRotationRadians = (float)(Math.Atan2((packet.Scene.level.classmate.v2Position.Y - fOriginOffset), (packet.Scene.level.classmate.v2Position.X - fOriginOffset)));
						Vector2 v2Origin = new Vector2(fOriginOffset, fOriginOffset);
						Vector2.Distance(ref packet.Scene.level.classmate.v2Position, ref v2Origin, out fOldDistance);

						// This direction adds +fSize to both coordinates after the (dx, dy) →
						// (−dy, dx) turn.
						packet.Scene.level.classmate.v2Position.X = fOriginOffset - (float)(Math.Sin(fRotationRadians)) * fOldDistance + fSize;
						packet.Scene.level.classmate.v2Position.Y = fOriginOffset + (float)(Math.Cos(fRotationRadians)) * fOldDistance + fSize;
					}
				}
			}
			else
			{
				if (packet.Scene.level.classmate != null)
				{
					if (packet.Scene.level.classmate.iQuad == iQuad)
					{
						float fOriginOffset = GameInfo.MAP_SIZE / 2;
						float fSize = ((GameInfo.MAP_SIZE / packet.Scene.level.cube.map.iHeight) / 256) * 128;

						float fOldDistance;
						float fRotationRadians = (float)(Math.Atan2((packet.Scene.level.classmate.v2Position.Y - fOriginOffset), (packet.Scene.level.classmate.v2Position.X - fOriginOffset)));
						Vector2 v2Origin = new Vector2(fOriginOffset, fOriginOffset);
						Vector2.Distance(ref packet.Scene.level.classmate.v2Position, ref v2Origin, out fOldDistance);

						// This direction subtracts fSize from X but adds it to Y after the (dx,
						// dy) → (dy, −dx) turn.
						packet.Scene.level.classmate.v2Position.X = fOriginOffset + (float)(Math.Sin(fRotationRadians)) * fOldDistance - fSize;
						packet.Scene.level.classmate.v2Position.Y = fOriginOffset - (float)(Math.Cos(fRotationRadians)) * fOldDistance + fSize;
					}
				}
			}
		}

		/// <summary>
		/// Rotates each spider on the given face about the centre, moving its main position,
		/// alternate position and descending origin by the same quarter turn.
		/// </summary>
		public void RotateSpiders(ref GamePacket packet, int iQuad, bool bCCW, bool bActive)
		{
			if (!bCCW)
			{
				for (int i = 0; i < packet.Scene.level.spiders.Count; i++)
				{
					if (packet.Scene.level.spiders[i].iQuad == iQuad)
					{
						float fOriginOffset = GameInfo.MAP_SIZE / 2;

						float fOldDistance;
						float fRotationRadians = (float)(Math.Atan2((packet.Scene.level.spiders[i].v2Position.Y - fOriginOffset), (packet.Scene.level.spiders[i].v2Position.X - fOriginOffset)));
						Vector2 v2Origin = new Vector2(fOriginOffset, fOriginOffset);
						Vector2.Distance(ref packet.Scene.level.spiders[i].v2Position, ref v2Origin, out fOldDistance);

						packet.Scene.level.spiders[i].v2Position.X = fOriginOffset - (float)(Math.Sin(fRotationRadians)) * fOldDistance;
						packet.Scene.level.spiders[i].v2Position.Y = fOriginOffset + (float)(Math.Cos(fRotationRadians)) * fOldDistance;
						packet.Scene.level.spiders[i].fRotation += MathHelper.ToRadians(90);
						// The last good position is reset to the rotated spot, so it does not
						// point at a pre-rotation location.
						packet.Scene.level.spiders[i].v2LastGoodPosition = packet.Scene.level.spiders[i].v2Position;

						// The alternate and descending points are each turned from their own angle
						// and distance to the centre.
						fRotationRadians = (float)(Math.Atan2((packet.Scene.level.spiders[i].v2AltPosition.Y - fOriginOffset), (packet.Scene.level.spiders[i].v2AltPosition.X - fOriginOffset)));
						Vector2.Distance(ref packet.Scene.level.spiders[i].v2AltPosition, ref v2Origin, out fOldDistance);

						packet.Scene.level.spiders[i].v2AltPosition.X = fOriginOffset - (float)(Math.Sin(fRotationRadians)) * fOldDistance;
						packet.Scene.level.spiders[i].v2AltPosition.Y = fOriginOffset + (float)(Math.Cos(fRotationRadians)) * fOldDistance;

						fRotationRadians = (float)(Math.Atan2((packet.Scene.level.spiders[i].v2DescendingOrigin.Y - fOriginOffset), (packet.Scene.level.spiders[i].v2DescendingOrigin.X - fOriginOffset)));
						Vector2.Distance(ref packet.Scene.level.spiders[i].v2DescendingOrigin, ref v2Origin, out fOldDistance);

						packet.Scene.level.spiders[i].v2DescendingOrigin.X = fOriginOffset - (float)(Math.Sin(fRotationRadians)) * fOldDistance;
						packet.Scene.level.spiders[i].v2DescendingOrigin.Y = fOriginOffset + (float)(Math.Cos(fRotationRadians)) * fOldDistance;
					}
				}
			}
			else
			{
				for (int i = 0; i < packet.Scene.level.spiders.Count; i++)
				{
					if (packet.Scene.level.spiders[i].iQuad == iQuad)
					{
						float fOriginOffset = GameInfo.MAP_SIZE / 2;

						float fOldDistance;
						float fRotationRadians = (float)(Math.Atan2((packet.Scene.level.spiders[i].v2Position.Y - fOriginOffset), (packet.Scene.level.spiders[i].v2Position.X - fOriginOffset)));
						Vector2 v2Origin = new Vector2(fOriginOffset, fOriginOffset);
						Vector2.Distance(ref packet.Scene.level.spiders[i].v2Position, ref v2Origin, out fOldDistance);

						packet.Scene.level.spiders[i].v2Position.X = fOriginOffset + (float)(Math.Sin(fRotationRadians)) * fOldDistance;
						packet.Scene.level.spiders[i].v2Position.Y = fOriginOffset - (float)(Math.Cos(fRotationRadians)) * fOldDistance;
						packet.Scene.level.spiders[i].fRotation -= MathHelper.ToRadians(90);
						packet.Scene.level.spiders[i].v2LastGoodPosition = packet.Scene.level.spiders[i].v2Position;

						fRotationRadians = (float)(Math.Atan2((packet.Scene.level.spiders[i].v2AltPosition.Y - fOriginOffset), (packet.Scene.level.spiders[i].v2AltPosition.X - fOriginOffset)));
						Vector2.Distance(ref packet.Scene.level.spiders[i].v2AltPosition, ref v2Origin, out fOldDistance);

						packet.Scene.level.spiders[i].v2AltPosition.X = fOriginOffset + (float)(Math.Sin(fRotationRadians)) * fOldDistance;
						packet.Scene.level.spiders[i].v2AltPosition.Y = fOriginOffset - (float)(Math.Cos(fRotationRadians)) * fOldDistance;

						fRotationRadians = (float)(Math.Atan2((packet.Scene.level.spiders[i].v2DescendingOrigin.Y - fOriginOffset), (packet.Scene.level.spiders[i].v2DescendingOrigin.X - fOriginOffset)));
						Vector2.Distance(ref packet.Scene.level.spiders[i].v2DescendingOrigin, ref v2Origin, out fOldDistance);

						packet.Scene.level.spiders[i].v2DescendingOrigin.X = fOriginOffset + (float)(Math.Sin(fRotationRadians)) * fOldDistance;
						packet.Scene.level.spiders[i].v2DescendingOrigin.Y = fOriginOffset - (float)(Math.Cos(fRotationRadians)) * fOldDistance;
					}
				}
			}
		}

		#endregion World

		#region Updating

		/// <summary>
		/// Advances the per-frame map animations and sets iLeft and iRight, which Draw reads. It
		/// must run before Draw for the neighbour checks to match the player's current face.
		/// </summary>
		public void Update(ref GamePacket packet)
		{
			// At 5% decay per call, the target pulse falls below 0.1 after 45 updates and restarts
			// at full brightness.
			fTargetAlpha *= 0.95f;

			if (fTargetAlpha < 0.1f)
				fTargetAlpha = 1.0f;

			// RGB are dimmed along with alpha, so target tiles fade toward black as well as toward
			// transparency.
			clrTarget.A = (byte)(fTargetAlpha * 255);
			clrTarget.R = clrTarget.G = clrTarget.B = (byte)(255 * fTargetAlpha);

			UpdateControlIcons(ref packet);
			UpdateDoorGlow(ref packet);

			// The lock swings at most ±0.1 radians, scaled by a percentage that loses 2.5% per
			// update.
			fLockStep += 0.5f;
			fLockRotation = (float)(Math.Sin(fLockStep)) * 0.1f * fLockRotationPercentage;
			fLockRotationPercentage *= 0.975f;
			// The lock sits 45 units from the door on the side opposite its sine and cosine, at
			// angle fRotation[iDoorQuad] − fInitialLockRotation. At angle 0 that is (door.X,
			// door.Y − 45).
			v2LockPosition.X = v2DoorPosition.X + (float)(Math.Sin(fRotation[iDoorQuad] - MathHelper.ToRadians(fInitialLockRotation))) * (-45.0f);
			v2LockPosition.Y = v2DoorPosition.Y + (float)(Math.Cos(fRotation[iDoorQuad] - MathHelper.ToRadians(fInitialLockRotation))) * (-45.0f);

			// Left and right wrap within the four side faces; for example, face 0 has left 3 and
			// right 1, and face 3 has left 2 and right 0.
			iLeft = packet.Scene.level.player.iQuad - 1;

			if (iLeft < 0)
				iLeft = 3;

			iRight = packet.Scene.level.player.iQuad + 1;

			if (iRight > 3)
				iRight = 0;

			UpdateHints(ref packet);
		}

		/// <summary>
		/// Decays each prompt's alpha by 5% per update and snaps it to 0 below 0.005, about 104
		/// updates from full. Scale falls with alpha from 1 to 0.5, and each prompt is placed 67.5
		/// units above its anchor.
		/// </summary>
		private void UpdateControlIcons(ref GamePacket packet)
		{
			if (control[1].fAlpha > 0.005f)
			{
				control[1].fAlpha *= 0.950f;
				control[1].fScale = 0.5f + (0.5f * control[1].fAlpha);
			}
			else
				control[1].fAlpha = 0.0f;

			control[1].clr.A = (byte)(255 * control[1].fAlpha);
			// The door prompt follows the door in every level.
			control[1].v2Position = v2DoorPosition;
			control[1].v2Position.Y -= 67.5f;

			// Level 0 shows one prompt above the player. Level 1 shows two prompts 20 units to
			// either side of the player.
			if (packet.Scene.level.iLevel == 0)
			{
				if (control[0].fAlpha > 0.005f)
				{
					control[0].fAlpha *= 0.950f;
					control[0].fScale = 0.5f + (0.5f * control[0].fAlpha);
				}
				else
					control[0].fAlpha = 0.0f;

				control[0].clr.A = (byte)(255 * control[0].fAlpha);
				control[0].v2Position = packet.Scene.level.player.v2Position;
				control[0].v2Position.Y -= 67.5f;
			}

			if (packet.Scene.level.iLevel == 1)
			{
				if (control[3].fAlpha > 0.005f)
				{
					control[3].fAlpha *= 0.950f;
					control[3].fScale = 0.5f + (0.5f * control[3].fAlpha);
				}
				else
					control[3].fAlpha = 0.0f;

				control[3].clr.A = (byte)(255 * control[3].fAlpha);
				control[3].v2Position = packet.Scene.level.player.v2Position;
				control[3].v2Position.Y -= 67.5f;
				control[3].v2Position.X += 20.0f;

				if (control[2].fAlpha > 0.005f)
				{
					control[2].fAlpha *= 0.950f;
					control[2].fScale = 0.5f + (0.5f * control[2].fAlpha);
				}
				else
					control[2].fAlpha = 0.0f;

				control[2].clr.A = (byte)(255 * control[2].fAlpha);
				control[2].v2Position = packet.Scene.level.player.v2Position;
				control[2].v2Position.Y -= 67.5f;
				control[2].v2Position.X -= 20.0f;
			}
		}

		/// <summary>
		/// Pulses the door glow's alpha and scale with two sine waves while the door's face is
		/// unfrozen, so rotating that face pauses the glow.
		/// </summary>
		private void UpdateDoorGlow(ref GamePacket packet)
		{
			if (!packet.Scene.level.cube.quad[iDoorQuad].bFreeze)
			{
				fDoorGlowStep += 0.05f;
				// While the door is opaque, alpha swings from 0 to 1. As the door fades, the (1 −
				// fDoorAlpha) term lifts it, and the cap holds it at 1.
				fDoorGlowAlpha = 0.5f + (float)(Math.Sin(fDoorGlowStep)) * 0.5f + (1.0f - fDoorAlpha);

				if (fDoorGlowAlpha > 1.0f)
					fDoorGlowAlpha = 1.0f;

				clrDoorGlow.A = (byte)(255 * fDoorGlowAlpha);
				fDoorGlowScaleStep += 0.02f;
				// Each update this overwrites the success easing that DrawTopLayer applies to the
				// glow, as long as the face is unfrozen.
				fDoorGlowScale = 0.75f + (float)(Math.Sin(fDoorGlowScaleStep)) * 0.15f + (1.0f - fDoorAlpha);
				fDoorGlowRotation += 0.01f;
				v2DoorGlowPosition.X = v2DoorPosition.X + (float)(Math.Sin(fDoorRotation)) * 40.0f;
				v2DoorGlowPosition.Y = v2DoorPosition.Y - (float)(Math.Cos(fDoorRotation)) * 40.0f;
			}
		}


		/// <summary>
		/// Drives the hint's text colours through a two-step state. The hint starts on the first
		/// update and then keeps pulsing for as long as bHint is set.
		/// </summary>
		private void UpdateHints(ref GamePacket packet)
		{
			if (bHint)
			{
				switch (iHintState)
				{
					case -1: // In
						{
							iHintState++;
							// The timer is set to 7.5 seconds past the current time.
							dHintTimer = packet.TotalMS() + 7500;
							break;
						}
					case 0: // Visible
						{
							// Alpha starts at 0, so the first visible update snaps it to 1. After
							// that it decays by 1% per update to below 0.4, about 92 updates, and
							// snaps back, so the hint pulses without ever going below 0.4.
							fHintAlpha *= 0.99f;

							if (fHintAlpha < 0.4f)
								fHintAlpha = 1.0f;

							clrWhite.A = (byte)(255 * fHintAlpha);
							clrBlack.A = (byte)(255 * fHintAlpha);
							break;
						}
				}
			}
		}

		#endregion Updating

		#endregion Initialization & Implementation
	}
}
