/*
 * Runs a play session in a block world. CommonInit builds the camera, terrain, pig and TNT
 * managers, renderers and input method in dependency order, either from a seed or from a saved
 * world file. The keyboard, mouse and touch handlers drive Movement, the texture-selection overlay
 * and DoDigOrPut, which edits blocks and entities at the face picked by the landscape renderer.
 * Draw updates the camera and managers, refreshes the picked block from the screen centre on PC or
 * from the touch point, then draws the landscape with depth testing and the HUD without it.
 * Dispose saves terrain, entities and camera position under the world's slot number.
 */
namespace SteinkraftXNA.States
{
	using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	using SteinkraftXNA.Framework;
	using SteinkraftXNA.Framework.Math;
    using SteinkraftXNA.Framework.Rendering;
    using SteinkraftXNA.Managers;
    using SteinkraftXNA.Rendering;
    using SteinkraftXNA.Rendering.Meshes;
    using SteinkraftXNA.Rendering.Voxelrenderer;
	using System;

	public class LandscapeScene : State
	{
		const bool FlyMode = false;
		const int Kmovf = 15;
		const int Krotf = 10;
		/// <summary>
		/// This is shared by all scenes and is set by DetPosFilename before each read or write of
		/// the position file.
		/// </summary>
		static string posFilename;
		/// <summary>
		/// This static latch fires an action only on the first call after a release, so holding a
		/// button digs or places just once.
		/// </summary>
		static bool mouseWasReleased;
		public bool DigMode;
		public bool HighlightSelBlock;
		public byte SelectedTexture;
        public bool TexSelOverlayActive;
        public bool TexSelOverlayFinished;
		PerspectiveCamera cam;
		bool flyKeyWasDown;
		HudRenderer hudRenderer;
        InputMethod im;
		LandscapeRenderer landscapeRenderer;
		Vector3 lastCamNormal;
		Vector3 lastCamPos;
		Movement mvmt;
		bool nearBlocksDirty;
		PigManager pigManager;
		/// <summary>
		/// sx and sy stay -1 until SetSxSy supplies a touch point; Draw picks with them only when
		/// both differ from -1.
		/// </summary>
		int sx;
		int sy;
		Terrain terrain;
		TntManager tntManager;
		int worldNum;
		readonly List<BlockPos> blocksNearCam = new List<BlockPos>();
		/// <summary>
		/// Holds a loaded or saved camera position; a -1 in any slot means no position was read.
		/// </summary>
		readonly int[] posArray = new int[3];
		bool paused;

		public LandscapeScene(MainGame g, string filename)
			: base(g)
		{
			CommonInit(0, filename, TerrainSource.File);
		}

        public LandscapeScene(MainGame g, int seed, TerrainSource tsource)
			: base(g)
		{
            CommonInit(seed, null, tsource);
		}

		public static void DetPosFilename(string filename)
		{
			// For example, World3.dump gives World3.dump.spawnpos.
			posFilename = filename + ".spawnpos";
		}

		void SaveWorld()
		{
			// worldNum 3 yields World3.dump, which is the base name for the terrain, entity and
			// position files.
			var worldFilename = string.Format("World{0}.dump", worldNum);
			terrain.SaveTerrainToFile(worldFilename);
			terrain.SaveEntitiesToFile(worldFilename);
			SavePosToFile(worldFilename);
		}

		public override void ProcessKeyboardInput(KeyboardState keyState, long delta)
		{
			if (keyState.IsKeyDown(Keys.A))
			{
				// Movement amounts scale with frame time: moves use delta times Kmovf and turns
				// use delta times Krotf.
				mvmt.StrafeLeft(delta * Kmovf, cam.U, false);
			}
			if (keyState.IsKeyDown(Keys.D))
			{
				mvmt.StrafeRight(delta * Kmovf, cam.U, false);
			}
			if (keyState.IsKeyDown(Keys.W) || keyState.IsKeyDown(Keys.Up))
			{
				mvmt.MoveForward(delta * Kmovf, false);
			}
			if (keyState.IsKeyDown(Keys.S) || keyState.IsKeyDown(Keys.Down))
			{
				mvmt.MoveBackward(delta * Kmovf, false);
			}
			if (keyState.IsKeyDown(Keys.Left))
			{
				mvmt.RotateLeft(delta * Krotf);
			}
			if (keyState.IsKeyDown(Keys.Right))
			{
				mvmt.RotateRight(delta * Krotf);
			}
			if (keyState.IsKeyDown(Keys.O) || keyState.IsKeyDown(Keys.P))
			{
				// Opening the menu returns at once, so jump, the fly toggle and the Movement
				// update are skipped for this call.
				G.State = new MenuState(G, true);
				return;
			}
            if (keyState.IsKeyDown(Keys.Enter))
            {
                // Entering the overlay also returns early and switches to mouse mode, so clicks go
                // to texture selection.
                TexSelOverlayActive = true;
                TexSelOverlayFinished = false;
                Utils.StartMouseMode();
                return;
            }
			if (keyState.IsKeyDown(Keys.Space))
			{
				mvmt.Jump(false);
			}
			// flyKeyWasDown makes F toggle only on the press, not on every frame it is held.
			if (keyState.IsKeyDown(Keys.F) && !flyKeyWasDown)
			{
				mvmt.ToggleFlyMode();
			}
			flyKeyWasDown = keyState.IsKeyDown(Keys.F);
			// While paused, the key handlers above still run, but Movement.Update is not called.
			if (!paused)
			{
				mvmt.Update(delta, false);
			}
		}

		public override void ProcessMouseInput(int dX, int dY, MouseBtns mb, long delta)
		{
            if (TexSelOverlayActive && !TexSelOverlayFinished)
            {
                // In the overlay, left clicks go to the input method at the absolute mouse
                // position, and mouse look is suspended.
                if (mb.Lmb) {
                    var mouseState = Mouse.GetState();
                    int x = mouseState.X;
                    int y = Mouse.GetState().Y;
                    im.TexSelectClickTouch(x, y);

                    mouseWasReleased = false;
                } else {
                    mouseWasReleased = true;
                }
            }
            else
            {
				if (mb.Lmb || mb.Rmb)
				{
					if (mouseWasReleased)
					{
						// The left button digs and the right button places; with both held, Lmb
						// wins and it digs.
						DigMode = mb.Lmb;
						DoDigOrPut();
						mouseWasReleased = false;
					}
				}
				else
				{
					mouseWasReleased = true;
				}
                mvmt.MouseLook(dX, dY, delta);
            }
            // The overlay closes one call after the input method marks it finished.
            if (TexSelOverlayFinished && TexSelOverlayActive) {
                TexSelOverlayActive = false;
            }
		}

        public override void ProcessTouch(int tX, int tY, long delta)
        {
			if (paused)
			{
				return;
			}
            // Touch Y is flipped to a bottom-left origin, e.g. with ScrH 480 a touch at 100
            // becomes 380.
            tY = Globals.ScrH - tY;
            im.ProcessTouch(tX, tY, delta);
        }

        public override void ProcessNoTouch()
        {
            im.ProcessNoTouch();
        }

		public override void Draw(long delta)
		{
			// The camera is updated and applied first so that picking and drawing use this frame's
			// view. The managers update before drawing so their changes show in the same frame.
			Utils.ClearBlue();
			cam.Update();
			cam.Apply(G.BasicEffect);
			tntManager.Update();
			pigManager.Update(delta);
			if (Globals.ActiveInputMethod == InputMethodType.Pc)
			{
				RefreshBlocksNearCam();
				// On PC the pick point is the screen centre, with Y flipped like touch input; with
				// ScrH 480 it stays 240.
				int scrXPointing = (int)(Globals.ScrW / 2f);
				int scrYPointing = (int)(Globals.ScrH / 2f);
				scrYPointing = Globals.ScrH - scrYPointing;
				landscapeRenderer.UpdateSelectedBlock(blocksNearCam, scrXPointing, scrYPointing);
			}
			else if(sx != -1 && sy != -1)
			{
				RefreshBlocksNearCam();
				landscapeRenderer.UpdateSelectedBlock(blocksNearCam, sx, sy);
				HighlightSelBlock = true;
			}
			Utils.EnableDepthTest();
            landscapeRenderer.Render(HighlightSelBlock);
			Utils.DisableDepthTest();
			hudRenderer.Render(DigMode, TexSelOverlayActive, paused);
		}

		public override bool ProcessBackButton()
		{
			paused = !paused;
			return false;
		}

		public override void Dispose()
		{
			hudRenderer.Dispose();
			SaveWorld();
			landscapeRenderer.Dispose();
		}

		public void DoDigOrPut()
		{
			var selBlockPos = landscapeRenderer.GetSelectedBlock();
			var viz = landscapeRenderer.GetSelectedFace();
			// With no selected block nothing happens, and the nearby blocks are not marked dirty.
			if (selBlockPos != null)
			{
				int selX = selBlockPos.X;
				int selY = selBlockPos.Y;
				int selZ = selBlockPos.Z;

				// The target cell for placing is the neighbour across the selected face, e.g.
				// block (4, 10, 7) with Top gives (4, 11, 7). None keeps the block itself.
				switch (viz)
				{
					case CubeFace.Back:
						selZ--;
						break;
					case CubeFace.Bottom:
						selY--;
						break;
					case CubeFace.Front:
						selZ++;
						break;
					case CubeFace.Left:
						selX--;
						break;
					case CubeFace.Right:
						selX++;
						break;
					case CubeFace.Top:
						selY++;
						break;
				}

				if (!DigMode && terrain.IsValidIndex(selX, selY, selZ))
				{
					int camXi = (int) cam.Pos.X;
					int camYBelow = (int) cam.Pos.Y - 1;
					int camZi = (int) cam.Pos.Z;
					// Clicking a block that holds InvisDoor toggles that door rather than placing
					// something new.
					bool placedOnDoor = terrain.Get(selBlockPos.X, selBlockPos.Y, selBlockPos.Z) == Terrain.InvisDoor;
					// Placement only goes into an empty cell (value 0).
					if (terrain.Get(selX, selY, selZ) == 0)
					{
                        // This handles a target in the camera's column with a block texture or 65
                        // to 68. If the target is the cell below the eye, the camera lifts one
                        // unit when the cell above is free, otherwise it aborts. If the target is
                        // the eye cell, it aborts.
                        if (camXi == selX && camZi == selZ)
						{
							if (SelectedTexture < 64 || SelectedTexture == 66 || SelectedTexture == 67 || SelectedTexture == 68 ||
								SelectedTexture == 65)
							{
								if (camYBelow == selY)
								{
									if (terrain.IsEmptyPos(camXi, (int) (cam.Pos.Y + 1f), camZi))
									{
										cam.Pos = cam.Pos + new Vector3(0f, 1f, 0f);
									}
									else
									{
										return;
									}
								}
								else if (camYBelow == selY - 1)
								{
									return;
								}
							}
						}
						// Clicking a door forces texture 69, and SelectedTexture keeps that value
						// afterwards.
						if (placedOnDoor)
						{
							SelectedTexture = 69;
						}
						// Textures 64 to 69 place entities. Textures 64 to 68 map to an EntityType
						// by subtracting 64, and 69 is a door.
						if (SelectedTexture >= 64 && SelectedTexture < 70)
						{
							var etype = EntityType.Ladder;
							bool isDoor = false;
							if (SelectedTexture != 69)
							{
								etype = (EntityType) (SelectedTexture - 64);
							}
							else
							{
								if (!placedOnDoor)
								{
									// A new door's orientation follows the larger horizontal
									// camera-to-target distance. For example, camera x 10, z 3 and
									// target x 7, z 4 give 3 > 1, so DoorX.
									etype = Utils.Abs(camXi - selX) > Utils.Abs(camZi - selZ) ? EntityType.DoorX : EntityType.DoorZ;
								}
								else
								{
									// A toggle scans the clicked cell and then the cell below for
									// a door. The first door found in each cell flips open or
									// closed, and a door found below overrides the clicked cell's
									// result.
									var onEntitys = terrain.GetEntitiesAtPos(selBlockPos.X, selBlockPos.Y, selBlockPos.Z);
									var belowEntitys = terrain.GetEntitiesAtPos(selBlockPos.X, selBlockPos.Y - 1, selBlockPos.Z);
									bool calcAdjUp = true;
									foreach (Entity e2 in onEntitys)
									{
										var newDoorOrFound = true;
										switch (e2.Type)
										{
											case EntityType.DoorX:
												etype = EntityType.DoorXOpen;
												break;
											case EntityType.DoorZ:
												etype = EntityType.DoorZOpen;
												break;
											case EntityType.DoorXOpen:
												etype = EntityType.DoorX;
												break;
											case EntityType.DoorZOpen:
												etype = EntityType.DoorZ;
												break;
											default:
												newDoorOrFound = false;
												break;
										}
										if (newDoorOrFound)
										{
											calcAdjUp = false;
											break;
										}
									}
									foreach (Entity e3 in belowEntitys)
									{
										var newDoorOrFound = true;
										switch (e3.Type)
										{
											case EntityType.DoorX:
												etype = EntityType.DoorXOpen;
												break;
											case EntityType.DoorZ:
												etype = EntityType.DoorZOpen;
												break;
											case EntityType.DoorXOpen:
												etype = EntityType.DoorX;
												break;
											case EntityType.DoorZOpen:
												etype = EntityType.DoorZ;
												break;
											default:
												newDoorOrFound = false;
												break;
										}
										if (newDoorOrFound)
										{
											break;
										}
									}
									// If no door was found in the clicked cell, the door is taken
									// to sit one cell lower. Its old entity is removed there so
									// the toggled one replaces it.
									if (calcAdjUp)
									{
										selBlockPos.Y--;
									}
									terrain.RemoveEntityAt(selBlockPos.X, selBlockPos.Y, selBlockPos.Z);
								}
								isDoor = true;
							}
							// Ladders need a side face. Flowers, mushrooms and new doors need the
							// Top face. Torches cannot go on the Bottom face.
							if (etype == EntityType.Ladder)
							{
								if (viz == CubeFace.Top || viz == CubeFace.Bottom)
								{
									return;
								}
							}
							if (etype == EntityType.Flower || etype == EntityType.Mushroom || (isDoor && !placedOnDoor))
							{
								if (viz != CubeFace.Top)
								{
									return;
								}
							}
							if (etype == EntityType.Torch &&
								viz == CubeFace.Bottom)
							{
								return;
							}
							int x, y, z;
							// Standing entities occupy the empty target cell. The others, such as
							// a ladder or a side torch, attach to the clicked block with the face
							// recorded.
							if (IsStandingEntity(etype, isDoor, placedOnDoor, viz))
							{
								x = selX;
								y = selY;
								z = selZ;
							}
							else
							{
								x = selBlockPos.X;
								y = selBlockPos.Y;
								z = selBlockPos.Z;
							}
						   // A failed AddEntity aborts with no animation or sound.
						   if (!terrain.AddEntity(new Entity(x, y, z, etype, viz)))
							{
								return;
							}
							// A door toggle stops here because its InvisDoor cells already exist.
							if (placedOnDoor) return;
							if (isDoor)
							{
								// A new door reserves two cells as InvisDoor, the target and the
								// one above it, while a standing entity reserves its cell as
								// InvisSolid.
								terrain.Set(selX, selY, selZ, Terrain.InvisDoor);
								terrain.Set(selX, selY + 1, selZ, Terrain.InvisDoor);
							}
							else if (IsStandingEntity(etype, false, false, viz))
							{
								terrain.Set(selX, selY, selZ, Terrain.InvisSolid);
							}
						}
						else if (SelectedTexture == TntManager.FireTexIndex)
						{
							// Fire shows an explosion animation at the target and hands the cell
							// to the TNT manager.
							var blockBelowY = terrain.GetYOfBlockBelow(selX, selY, selZ);
							landscapeRenderer.AddExplAt(selX, selY, selZ, TntManager.FireTexIndex, blockBelowY);
							tntManager.FireAt(selX, selY, selZ);
						}
						else if (SelectedTexture == PigManager.PigTexIndex)
						{
							// Pigs spawn at the centre of the target cell, e.g. (4.5, 11.5, 7.5).
							pigManager.AddPigAtPos(selX + 0.5f, selY + 0.5f, selZ + 0.5f);
						}
						else
						{
							// Stored block values are the texture index plus one, because 0 means
							// empty: texture 3 stores block 4, and digging subtracts one again.
							terrain.Set(selX, selY, selZ, (byte) (SelectedTexture + 1));
						}
						hudRenderer.StartPutAnim();
						Utils.PlaySound(SoundsType.Put);
					}
				}
				else if (DigMode && terrain.IsValidIndex(selBlockPos.X, selBlockPos.Y, selBlockPos.Z))
				{
					// Blocks with value 48 cannot be dug.
					if (terrain.Get(selBlockPos.X, selBlockPos.Y, selBlockPos.Z) == 48)
					{
						return;
					}
					hudRenderer.StartDigAnim();
					// Blocks at Y 0 are never removed, though the dig animation still plays.
					if (selBlockPos.Y > 0)
					{
						int cmDigX = selBlockPos.X;
						int cmDigY = selBlockPos.Y;
						int cmDigZ = selBlockPos.Z;
						int digTexIndex = terrain.Get(cmDigX, cmDigY, cmDigZ) - 1;
						var blockBelowY = terrain.GetYOfBlockBelow(cmDigX, cmDigY, cmDigZ);
						switch (digTexIndex + 1)
						{
							case Terrain.InvisDoor:
								// A door spans two InvisDoor cells. If the cell below is also
								// InvisDoor, the other half is below, otherwise it is above. That
								// half loses its entity, shows an explosion and is cleared.
								int yDiff = terrain.Get(cmDigX, cmDigY - 1, cmDigZ) == Terrain.InvisDoor ? -1 : 1;
								terrain.RemoveEntityAt(cmDigX, cmDigY + yDiff, cmDigZ);
								// Invisible door and solid cells have no texture of their own, so
								// their explosion uses texture index 6.
								digTexIndex = 6;
								landscapeRenderer.AddExplAt(cmDigX, cmDigY + yDiff, cmDigZ, digTexIndex, blockBelowY);
								terrain.Set(cmDigX, cmDigY + yDiff, cmDigZ, 0);
								break;
							case Terrain.InvisSolid:
								digTexIndex = 6;
								break;
						}
						terrain.RemoveEntityAt(cmDigX, cmDigY, cmDigZ);
						landscapeRenderer.AddExplAt(cmDigX, cmDigY, cmDigZ, digTexIndex, blockBelowY);
						terrain.Set(cmDigX, cmDigY, cmDigZ, 0);
						Utils.PlaySound(SoundsType.Dig);
					}
				}
				// Any edit attempt marks the nearby blocks dirty, so the next pick rebuilds its
				// triangles.
				nearBlocksDirty = true;
			}
		}

		public void SetSxSy(int psx, int psy)
		{
			sx = psx;
			sy = psy;
		}

		public LandscapeRenderer GetRenderer()
		{
			return landscapeRenderer;
		}

		public MainGame GetGame()
		{
			return G;
		}

		void RefreshBlocksNearCam()
		{
			// The list is rebuilt only when it is empty, when the camera has moved or turned, or
			// after an edit. Copies of the position and normal are kept for the next comparison.
			if (blocksNearCam.Count == 0 || !lastCamPos.Equals(cam.Pos) ||
				!lastCamNormal.Equals(cam.Normal) || nearBlocksDirty)
			{
				lastCamPos = new Vector3(cam.Pos.X, cam.Pos.Y, cam.Pos.Z);
				lastCamNormal = new Vector3(cam.Normal.X, cam.Normal.Y, cam.Normal.Z);
				blocksNearCam.Clear();
				terrain.BlocksNear(cam, blocksNearCam);
				if (nearBlocksDirty)
				{
					nearBlocksDirty = false;
				}
			}
		}

        void CommonInit(int seed, string filename, TerrainSource tsource)
        {
            // New scenes start at (128.5, 21, 128.5) facing +Z, and a saved position replaces this
            // for loaded worlds.
            cam = new PerspectiveCamera(
                        new Vector3(128.5f, 21f, 128.5f), // eyePos
                        new Vector3(0f, 0f, 1f), // normal
					    Vector3.Up, // upVec
						Globals.FovRad,
						G.GraphicsDevice.Viewport.AspectRatio // aspRatio
						);

            // A value of -1 marks no loaded position, no touch point and no world slot yet.
            posArray[0] = posArray[1] = posArray[2] = -1;
            sx = sy = worldNum = -1;
            lastCamPos = new Vector3(cam.Pos.X, cam.Pos.Y, cam.Pos.Z);
            lastCamNormal = new Vector3(cam.Normal.X, cam.Normal.Y, cam.Normal.Z);
            TexSelOverlayActive = TexSelOverlayFinished = false;
            DigMode = true;
            SelectedTexture = 0;

            // No filename means a fresh world generated from the seed and saved into the next free
            // menu slot.
            if (filename == null || filename.Equals(""))
            {
                terrain = new Terrain(tsource, seed);
                worldNum = MenuState.DetermineNextFreeSlot();
            }
            else
            {
                // A loaded world starts from an empty terrain and then reads its blocks and
                // entities from the file.
                terrain = new Terrain(TerrainSource.Empty, (int)Utils.Time());
                terrain.LoadTerrainFromFile(filename);
                terrain.LoadEntitiesFromFile(filename);
                // The slot number is the filename with letters and dots removed, e.g. World12.dump
                // gives 12. Any other leftover character makes int.Parse throw.
                worldNum = int.Parse(Regex.Replace(filename, @"[a-zA-Z.]", ""));
                if (TryLoadPosFromFile(filename)) 
				{
					cam.Pos = new Vector3(posArray[0], posArray[1], posArray[2]);
				}
            }
			// Creation order matters. The landscape renderer needs the pig manager, and the TNT
			// manager needs the renderer. The renderer is registered as a terrain observer so that
			// block changes reach its meshes.
			pigManager = new PigManager(cam, terrain);
            mvmt = new Movement(cam, terrain, false);
            landscapeRenderer = new LandscapeRenderer(terrain, cam, pigManager);
            terrain.AddObserver(landscapeRenderer);
            hudRenderer = new HudRenderer(terrain, cam);
            hudRenderer.UpdateTexPreview(SelectedTexture);
            nearBlocksDirty = true;
            tntManager = new TntManager(landscapeRenderer, terrain);
            HighlightSelBlock = Globals.ActiveInputMethod == InputMethodType.Pc;
            // The input method needs this scene, the HUD and Movement, and the HUD meshes need the
            // input method, so these two calls stay last.
            im = InputMethod.ChooseIm(Globals.ActiveInputMethod, this, hudRenderer, mvmt);
            hudRenderer.InitMeshes(im);
        }

		bool TryLoadPosFromFile(string filename)
		{
			DetPosFilename(filename);
			if (Utils.FileExists(posFilename))
			{
				using (var reader = Utils.CreateStreamReader(posFilename))
				{
				    if (reader == null) 
	                {
				    	return false;
				    }
				    string line;
				    // Each line that splits into exactly three ';' fields overwrites the position,
				    // so the last such line wins. A non-numeric field makes int.Parse throw.
				    while ((line = reader.ReadLine()) != null)
				    {
				    	if (line.Length > 0)
				    	{
				    		string[] posAsStrings = line.Split(';');
				    		if (posAsStrings.Length == 3)
				    		{
				    			posArray[0] = int.Parse(posAsStrings[0]);
				    			posArray[1] = int.Parse(posAsStrings[1]);
				    			posArray[2] = int.Parse(posAsStrings[2]);
				    		}
				    	}
				    }
				}
			}
			// Success means no field is still -1, so a saved coordinate of -1 counts as missing.
			return posArray[0] != -1 && posArray[1] != -1 && posArray[2] != -1;
		}

		void SavePosToFile(string filename)
		{
			DetPosFilename(filename);
			// The position is truncated, e.g. (128.5, 21, 128.5) is written as 128;21;128 and
			// reloads at those integer coordinates.
			posArray[0] = (int)cam.Pos.X;
			posArray[1] = (int) cam.Pos.Y;
			posArray[2] = (int) cam.Pos.Z;
			using (var writer = Utils.CreateStreamWriter(posFilename))
			{
			    if (writer == null) 
	            {
			    	return;
			    }
			    writer.WriteLine(posArray[0] + ";" + posArray[1] + ";" + posArray[2]);
			}
		}

		static bool IsStandingEntity(EntityType etype, bool isDoor, bool selDoor, CubeFace selectedFace)
		{
			// Standing entities are glass, flowers, mushrooms, torches on a Top face and newly
			// placed doors.
			return
				etype == EntityType.Glass ||
				etype == EntityType.Flower ||
				(etype == EntityType.Torch && selectedFace == CubeFace.Top) ||
				etype == EntityType.Mushroom ||
				(isDoor && !selDoor);
		}

        public PerspectiveCamera GetCamera()
        {
            return cam;
        }
	}
}
