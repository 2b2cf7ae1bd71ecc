/*
 * Holds a 256×16×256 voxel grid as a flat byte array, where 0 is empty and other values are block
 * ids, plus a list of entities attached to block faces. The constructor fills the grid by loader
 * or generator according to TerrainSource. Set, AddEntity and RemoveEntityAt notify observers, who
 * read IsEntityUpdate, IsEntityDeletion and GetLastEntity during the callback to tell what
 * changed. QSet and the generators write without notifying. InvisSolid and InvisDoor mark cells
 * that are not drawn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using SteinkraftXNA.Framework;
using SteinkraftXNA.Framework.Math;

namespace SteinkraftXNA
{
	public class Terrain : Observable<BlockPos>
	{
		public const int ChunkSize = 8;
		public const int DefaultHeight = 8;
		public const int MaxRandHeight = 5;
		public const int MaxSmallStepDiff = 5;
		public const int TerrainSize = 256;
		public const int MaxX = 256;
		public const int MaxY = 16;
		public const int MaxZ = 256;
		public const int NumEntities = 6;
		public const int InvisSolid = 254;
		public const int InvisDoor = 255;

		private const int TmaxY = 16;
		private const byte NumOctaves = 5;
		private const byte TreeTopTex = 6;
		private const byte TreeBaseTex = 10;
		private static readonly byte[] FavTexIds = { 0, 3, 4, 9, 10, 11, 12, 13 };
		private const string DefaultFilename = "terrain.dump";

		/// <summary>
		/// Index is x*4096 + y*256 + z, so (1, 2, 3) lands at 4611; the array holds 1,048,576
		/// bytes.
		/// </summary>
		private readonly byte[] data = new byte[TerrainSize * MaxY * TerrainSize];
		/// <summary>
		/// Half-width of the cube BlocksNear scans: 4 for High detail, 6 for Low, 8 otherwise.
		/// </summary>
		private readonly int nearDist;
		private readonly List<Entity> entities = new List<Entity>();
		private readonly List<BlockPos> changedBlocks = new List<BlockPos>();
		/// <summary>
		/// One instance reused by Set for every notification, so its fields change on the next Set.
		/// </summary>
		private readonly BlockPos sbpos = new BlockPos(0, 0, 0);
		private readonly int seed;

		private bool deleteEntity;
		private bool entityUpdate;
		private Entity lastEntity;

		public Terrain(TerrainSource source, int seed)
		{
			this.seed = seed;
			if (Globals.VisualDetail == VisualDetailType.High)
				nearDist = 4;
			else if (Globals.VisualDetail == VisualDetailType.Low)
				nearDist = 6;
			else
				nearDist = 8;

			switch (source)
			{
				case TerrainSource.File:
					LoadTerrainFromFile();
					break;
				case TerrainSource.Sphere:
					GenerateSpherishTerrain();
					break;
				case TerrainSource.Pyramid:
					GeneratePyramidTerrain();
					break;
				case TerrainSource.Random:
					GenerateRandomTerrain(true);
					break;
				case TerrainSource.Flat:
					GenerateFlatTerrain();
					break;
				case TerrainSource.Perlin:
					GeneratePerlinTerrain();
					break;
				case TerrainSource.Empty:
					break;
			}
		}

		public void LoadTerrainFromFile() {LoadTerrainFromFile(DefaultFilename);}

		public void LoadTerrainFromFile(string filename)
		{
			using (FileStream stream = Utils.CreateFileStreamForRead(filename))
			{
				// With no stream the grid keeps its current contents.
				if (stream == null)
					return;
				stream.Read(data, 0, data.Length);
				stream.Close();
			}
		}

		public void SaveTerrainToFile() {SaveTerrainToFile(DefaultFilename);}

		public void SaveTerrainToFile(string filename)
		{
			using (FileStream stream = Utils.CreateFileStreamForWrite(filename))
			{
				if (stream == null)
					return;
				stream.Write(data, 0, data.Length);
				stream.Close();
			}
		}

		public void LoadEntitiesFromFile(string filename)
		{
			// The list is cleared before the file is opened, so a missing file leaves no entities.
			string sfilename = filename + ".entities";

			entities.Clear();
			using (StreamReader reader = Utils.CreateStreamReader(sfilename))
			{
				if (reader == null)
					return;
				while (true)
				{
					string line = reader.ReadLine();
					if (line == null)
						break;

					//Cface;X;Y;Z;Type
					string[] split = line.Split(';');

					// A malformed field makes Parse throw, leaving the entities read so far in the
					// list.
					int x = int.Parse(split[1]);
					int y = int.Parse(split[2]);
					int z = int.Parse(split[3]);
					CubeFace cface =
						(CubeFace) Enum.Parse(typeof (CubeFace), split[0]);
					EntityType type =
						(EntityType) Enum.Parse(typeof (EntityType), split[4]);

					entities.Add(new Entity(x, y, z, type, cface));
				}
			}
		}

		public void SaveEntitiesToFile(string filename)
		{
			// Writes one line per entity to the same .entities name that LoadEntitiesFromFile
			// reads.
			string sfilename = filename + ".entities";

			using (StreamWriter writer = Utils.CreateStreamWriter(sfilename))
			{
				if (writer == null)
					return;
				foreach (Entity entity in entities)
				{
					writer.WriteLine(entity.ToSimplifiedString());
				}
				writer.Close();
			}
		}

		public void BlocksNear(PerspectiveCamera cam, List<BlockPos> blocksNear)
		{
			Vector3 pos = cam.Pos;
			int cx = (int) pos.X, cy = (int) pos.Y, cz = (int) pos.Z;
			// Scans a cube of side 2*nearDist+1 around the truncated camera position, skipping
			// cells outside the grid and empty cells.
			for (int x = cx - nearDist; x <= cx + nearDist; x++)
				for (int y = cy - nearDist; y <= cy + nearDist; y++)
					for (int z = cz - nearDist; z <= cz + nearDist; z++)
					{
						if (x < 0 || y < 0 || z < 0 || x >= MaxX || y >= MaxY || z >= MaxZ)
							continue;
						if (Get(x, y, z) == 0)
							continue;

						Vector3 dpos = new Vector3(x + 0.5f, y + 0.5f, z + 0.5f);
						dpos -= pos;
						float angle = dpos.AngleBetweenNor(cam.Normal);
						// Blocks whose centre makes at least this angle with the camera normal are
						// left out.
						if (angle >= 1.5358897f)
							continue;
						blocksNear.Add(new BlockPos(x, y, z));
					}
		}

		public VisibleFaces DetermineVisibleFaces(int x, int y, int z)
		{
			// A face is visible at the grid edge or when the neighbour is empty or invisible; the
			// edge test comes first, so Get is never called out of range.
			VisibleFaces vf = new VisibleFaces
			{
				Front = z == MaxZ - 1 || IsEmptyOrGlass(x, y, z + 1),
				Back = z == 0 || IsEmptyOrGlass(x, y, z - 1),
				Left = x == 0 || IsEmptyOrGlass(x - 1, y, z),
				Right = x == MaxX - 1 || IsEmptyOrGlass(x + 1, y, z),
				Bottom = y == 0 || IsEmptyOrGlass(x, y - 1, z),
				Top = y == MaxY - 1 || IsEmptyOrGlass(x, y + 1, z)
			};

			return vf;
		}

		public bool IsValidIndex(int x, int y, int z)
		{
			return x >= 0 && y >= 0 && z >= 0 &&
			       x < MaxX && y < MaxY && z < MaxZ;
		}

		public byte Get(int x, int y, int z)
		{
			// No bounds check: z=256 at (0, 0, 256) reads index 256, the cell (0, 1, 0).
			return data[x*TerrainSize*MaxY + y*TerrainSize + z];
		}

		public byte GetValid(int x, int y, int z)
		{
			if (!IsValidIndex(x, y, z))
				return 0;
			return Get(x, y, z);
		}

		public byte[] GetDataPtr()
		{
			// Returns the live array, so writes through it skip observer notification.
			return data;
		}

		public void Set(int x, int y, int z, byte val)
		{
			QSet(x, y, z, val);
			sbpos.X = x;
			sbpos.Y = y;
			sbpos.Z = z;
			// A false entityUpdate tells observers that this notification is a block change.
			entityUpdate = false;
			NotifyObservers(sbpos);
		}

		public void QSet(int x, int y, int z, byte val)
		{
			data[x*TerrainSize*MaxY + y*TerrainSize + z] = val;
		}

		public void LazySet(int x, int y, int z, byte val)
		{
			// Set already notifies; the queued position is announced again by LazySetFlush.
			Set(x, y, z, val);

			BlockPos pos = new BlockPos(x, y, z);
			changedBlocks.Add(pos);
		}

		public void LazySetFlush()
		{
			// An empty queue returns without touching entityUpdate.
			if (changedBlocks.Count == 0)
				return;

			entityUpdate = false;
			foreach (BlockPos pos in changedBlocks)
				NotifyObservers(pos);
			changedBlocks.Clear();
		}

		public bool IsEmptyPos(int x, int y, int z)
		{
			if (!IsValidIndex(x, y, z))
				return true;
			// InvisDoor counts as empty only while an open door entity sits at this cell or the
			// one below.
			return Get(x, y, z) == 0 || (Get(x, y, z) == InvisDoor && OpenDoorAt(x, y, z));
		}

		public bool IsEmptyPos(float x, float y, float z)
		{
			// The casts truncate toward zero, so -0.5 becomes 0 and is treated as a grid cell.
			return IsEmptyPos((int) x, (int) y, (int) z);
		}

		public bool IsEmptyPos(Vector3 v)
		{
			return IsEmptyPos(v.X, v.Y, v.Z);
		}

		public int NumBlocksAbove(int x, int y, int z)
		{
			int num = 0;
			// Counts every non-empty, visible cell above y in the column; x and z are not
			// bounds-checked.
			for (int i = y + 1; i < MaxY; i++)
				if (Get(x, i, z) != 0 && !IsInvisible(Get(x, i, z)))
					num++;
			return num;
		}

		public bool IsBlockAbove(int x, int y, int z)
		{
			// Unlike NumBlocksAbove, coordinates outside the grid return false.
			if (x < 0 || y < 0 || z < 0 || x >= MaxX || y >= MaxY || z >= MaxZ)
				return false;
			for (int i = y + 1; i < MaxY; i++)
				if (Get(x, i, z) != 0 && !IsInvisible(Get(x, i, z)))
					return true;
			return false;
		}

		public int GetYOfBlockBelow(int x, int y, int z)
		{
			// Layer 0 is never tested, so a result of 0 does not tell whether that layer is solid.
			for (int i = y - 1; i > 0; i--)
				if (!IsEmptyPos(x, i, z))
					return i;
			return 0;
		}

		public float CalcDensityAroundPos(int x, int y, int z, int envSize)
		{
			float count = 0f;
			for (int ax = x - envSize; ax <= x + envSize; ax++)
				for (int ay = y - envSize; ay <= y + envSize; ay++)
					for (int az = z - envSize; az <= z + envSize; az++)
					{
						if (!IsEmptyPos(ax, ay, az))
							count++;
					}

			// Fraction of non-empty cells in the cube, with cells outside the grid counting as
			// empty; envSize 1 covers 27 cells, so 9 solid gives 0.333.
			count /= (envSize*2 + 1)*(envSize*2 + 1)*(envSize*2 + 1);
			return count;
		}

		public float DYtoSolidBelow(int sx, float sy, int sz)
		{
			int y = (int) sy;
			// Starts from the fractional part and adds one per empty cell; sy=5.3 with cells 5 and
			// 4 empty and 3 solid gives 2.3. The loop stops at y=0 without testing it.
			float offset = sy - y;
			for (; y > 0 && IsEmptyPos(sx, y, sz); y--)
				offset++;
			return offset;
		}

		public List<Entity> GetEntitiesPtr()
		{
			return entities;
		}

		public bool AddEntity(Entity entity)
		{
			// An entity equal to one already present is rejected and false is returned.
			bool doit = entities.All(ent => !ent.Equals(entity));

			if (doit)
			{
				entities.Add(entity);
				// Observers read this copy through GetLastEntity during the callback.
				lastEntity = new Entity(entity);
				entityUpdate = true;
				NotifyObservers(entity.Pos);
				// Torches notify a second time as a block change.
				if (entity.Type == EntityType.Torch)
				{
					entityUpdate = false;
					NotifyObservers(entity.Pos);
				}
			}

			return doit;
		}

		public List<Entity> GetEntitiesInArea(int minX, int maxX, int minZ, int maxZ,
		                                      ref int numGlass, ref int numStanding, ref int numDoors)
		{
			// Bounds are inclusive on X and Z, and Y is ignored; the counters are only
			// incremented, so callers zero them first.
			List<Entity> gettingEntities = new List<Entity>();

			foreach (Entity entity in entities)
			{
				BlockPos pos = entity.Pos;
				if (pos.X < minX || pos.X > maxX ||
				    pos.Z < minZ || pos.Z > maxZ)
					continue;

				gettingEntities.Add(entity);
				EntityType type = entity.Type;
				// && binds tighter than ||, so torches count as standing only on the top face,
				// while flowers and mushrooms count on any face.
				if (type == EntityType.Glass)
					numGlass++;
				else if (type == EntityType.Flower || type == EntityType.Mushroom ||
				         type == EntityType.Torch && entity.Cface == CubeFace.Top)
					numStanding++;
				else if (IsDoorIndex(type))
					numDoors++;
			}

			return gettingEntities;
		}

		public bool IsEntityUpdate()
		{
			return entityUpdate;
		}

		public bool RemoveEntityAt(int x, int y, int z)
		{
			return RemoveEntityAt(x, y, z, CubeFace.Any);
		}

		public bool RemoveEntityAt(int x, int y, int z, CubeFace cface)
		{
			bool doit = false;
			BlockPos pos = new BlockPos(x, y, z);

			// Walking backwards lets RemoveAt run without skipping entries; every entity at the
			// position with a matching face, or any face for CubeFace.Any, is removed.
			for (int i = entities.Count - 1; i >= 0; --i)
			{
				Entity entity = entities[i];
				if (entity.Pos != pos)
					continue;

				if (entity.Cface == cface || cface == CubeFace.Any)
				{
					doit = true;
					// deleteEntity is true only while observers run, and the entity is still in
					// the list during the callback.
					deleteEntity = true;
					lastEntity = new Entity(entity);
					entityUpdate = true;
					NotifyObservers(pos);

					if (entity.Type == EntityType.Torch)
					{
						entityUpdate = false;
						NotifyObservers(pos);
					}

					entities.RemoveAt(i);
					deleteEntity = false;
				}
			}

			return doit;
		}

		private float LDIST(BlockPos pos, float x, float y, float z)
		{
			// Manhattan distance: from (0, 0, 0) to a block at (1, 2, 3) it is 6.
			return Utils.Abs(pos.X - x) + Utils.Abs(pos.Y - y) + Utils.Abs(pos.Z - z);
		}

		public float DistToNearestLight(float x, float y, float z)
		{
			// A Left-face torch counts only for points with x at most its X, Right at least, Front
			// for z at least its Z, Back at most. The appended 256 caps the result and keeps Min
			// from throwing when no torch qualifies.
			return (from et in entities
			        where et.Type == EntityType.Torch
			              && (et.Cface != CubeFace.Left || x <= et.Pos.X)
			              && (et.Cface != CubeFace.Right || x >= et.Pos.X)
			              && (et.Cface != CubeFace.Front || z >= et.Pos.Z)
			              && (et.Cface != CubeFace.Back || z <= et.Pos.Z)
			        select LDIST(et.Pos, x, y, z)).Concat(new[] {256f}).Min();
		}

		public List<Entity> GetEntitiesAtPos(int x, int y, int z)
		{
			return GetEntitiesAtPos(x, y, z, EntityType.Any);
		}

		public List<Entity> GetEntitiesAtPos(int x, int y, int z, EntityType type)
		{
			BlockPos dpos = new BlockPos(x, y, z);
			return (from ent in entities where ent.Pos == dpos && (ent.Type == type || type == EntityType.Any) select ent).ToList();
		}

		public bool HasLadderOnFace(int x, int y, int z, CubeFace face)
		{
			BlockPos dpos = new BlockPos(x, y, z);
			return entities.Any(ent => ent.Pos == dpos && ent.Type == EntityType.Ladder && ent.Cface == face);
		}

		public bool HasEntities()
		{
			return entities.Count != 0;
		}

		public Entity GetLastEntity()
		{
			return lastEntity;
		}

		public bool IsEntityDeletion()
		{
			return deleteEntity;
		}

		public bool OpenDoorAt(int x, int y, int z)
		{
			List<Entity> entitiesHere = GetEntitiesAtPos(x, y, z);
			// The cell below is checked too, so an open door recorded one cell lower also opens
			// this cell.
			List<Entity> entitiesBelow = GetEntitiesAtPos(x, y - 1, z);

			return entitiesHere.Any(ent => ent.Type == EntityType.DoorXOpen || ent.Type == EntityType.DoorZOpen)
			       || entitiesBelow.Any(ent => ent.Type == EntityType.DoorXOpen || ent.Type == EntityType.DoorZOpen);
		}

		public bool IsEmptyOrGlass(int x, int y, int z)
		{
			return Get(x, y, z) == 0 || IsInvisible(Get(x, y, z));
		}

		public static bool IsInvisible(int x)
		{
			return x == InvisSolid || x == InvisDoor;
		}

		public static bool IsDoorIndex(EntityType x)
		{
			switch (x)
			{
				case EntityType.DoorX:
				case EntityType.DoorZ:
				case EntityType.DoorXOpen:
				case EntityType.DoorZOpen:
					return true;
				default:
					return false;
			}
		}

		private void ClearTerrain()
		{
			Array.Clear(data, 0, data.Length);
		}

		private void GenerateSpherishTerrain()
		{
			// The pivot is (128, 8, 128); cells between 6 and 8 units from it form a shell above a
			// solid floor at y=0.
			Vector3 pivot = new Vector3(TerrainSize/2f, TmaxY/2f, TerrainSize/2f);
			for (int x = 0; x < TerrainSize; x++)
				for (int y = 0; y < TmaxY; y++)
					for (int z = 0; z < TerrainSize; z++)
					{
						Vector3 pos = new Vector3(x, y, z);
						Vector3 subp = pos - pivot;
						float len = subp.Length();

						byte val = 0;
						// y/4 is at most 3 here, inside FavTexIds; ids are stored plus one because
						// 0 means empty.
						if (y == 0)
							val = 1;
						else if (len > 6f && len < 8f)
							val = (byte) (FavTexIds[y/4] + 1);
						QSet(x, y, z, val);
					}
		}

		private void GenerateRandomTerrain(bool smallSteps)
		{
			// Seeded from the clock, so each run differs, unlike the Perlin generator.
			Utils.Srand((int) Utils.Time());

			for (int x = 0; x < TerrainSize; x++)
				for (int z = 0; z < TerrainSize; z++)
				{
					int height;
					if (smallSteps)
					{
						// For a non-negative Rand this gives heights 7 to 11, then clamps into 0
						// to 15.
						height = DefaultHeight + (Utils.Rand()%MaxSmallStepDiff - 1);
						height = height >= TmaxY ? TmaxY - 1 : height;
						height = height < 0 ? 0 : height;
					}
					else
						height = Utils.Rand()%MaxRandHeight;

					for (int y = 0; y < TmaxY; y++)
						QSet(x, y, z, y <= height ? RandomlyChooseTexId() : (byte) 0);
				}
		}

		private void GeneratePerlinTerrain()
		{
			byte currentTexId = 0;
			float persistence = 0.7f;
			float zoom = 50f;

			ClearTerrain();
			// Seeding with the stored seed makes the same seed rebuild the same landscape.
			Utils.Srand(seed);

			int r = Utils.Rand();
			// zoom drops by up to 9 and persistence rises by up to 0.09, both from r, which is
			// also passed to the noise.
			zoom -= r%10;
			persistence += (r%10)*0.01f;

			for (int x = 0; x < TerrainSize; x++)
				for (int z = 0; z < TerrainSize; z++)
				{
					float total = 0;
					// Four octaves: frequency doubles each time and amplitude is persistence
					// raised to the octave index.
					for (int i = 0; i < 4; i++)
					{
						float frequency = Utils.Pow(2f, i);
						float amplitude = Utils.Pow(persistence, i);
						total += Noise.CalcNoise(x*frequency/zoom, z/zoom*frequency, r)*amplitude;
					}

					// total 0.5 gives 0.5*8 + 8 = 12; the result is clamped to 1 to 16, and at 16
					// every layer is filled.
					int height = (int) (total*TmaxY/2f + TmaxY/2);
					height = height > TmaxY ? TmaxY : height;
					height = height <= 0 ? 1 : height;

					for (int y = 0; y < TmaxY; y++)
					{
						if (y <= height)
						{
							currentTexId = ChooseTexForHeight(y, height);
							QSet(x, y, z, currentTexId);
							// One column top in twenty moves down a cell, overwriting the block
							// beneath and leaving a dip.
							if (Utils.Rand()%20 == 0 && y == height)
							{
								byte temp = Get(x, y, z);
								QSet(x, y, z, 0);
								QSet(x, y - 1, z, temp);
							}
						}
					}

					// Trees are tried on a 10-block grid, on columns at least 4 high whose last
					// chosen id is not 11.
					if (x%10 == 0 && z%10 == 0 && height >= 4f && currentTexId != 11)
						AddTree(x, height, z);
				}
		}

		private void GeneratePyramidTerrain()
		{
			GenerateFlatTerrain();

			// A 16×16 area at (128, 128) gets one block per column at the smaller distance to the
			// area's edges; x=3, z=10 takes the third branch, nx=3, nz=5, so y=3. The y loop
			// repeats the same write.
			for (int x = 0; x < 16; x++)
				for (int z = 0; z < 16; z++)
				{
					QSet(x + 128, 0, z + 128, 1);
					for (int y = 0; y < 16; y++)
					{
						if (x < 8 && z < 8)
						{
							int nx = x, nz = z;
							QSet(x + 128, nx < nz ? nx : nz, z + 128, 1);
						}
						else if (x >= 8 && z >= 8)
						{
							int nx = 15 - x, nz = 15 - z;
							QSet(x + 128, nx < nz ? nx : nz, z + 128, 1);
						}
						else if (x <= 8 && z >= 8)
						{
							int nx = x, nz = 15 - z;
							QSet(x + 128, nx < nz ? nx : nz, z + 128, 1);
						}
						else if (x >= 8 && z <= 8)
						{
							int nx = 15 - x, nz = z;
							QSet(x + 128, nx < nz ? nx : nz, z + 128, 1);
						}
					}
				}
		}

		private void GenerateFlatTerrain()
		{
			ClearTerrain();
			for (int x = 0; x < MaxX; x++)
				for (int z = 0; z < MaxZ; z++)
					QSet(x, 0, z, 1);
		}

		private byte RandomlyChooseTexId()
		{
			return (byte) ((Utils.Rand()%Globals.NumTextures) + 1);
		}

		private byte ChooseTexForHeight(int blockHeight, int colHeight)
		{
			// normHeight places the block within its column and picks the layer; percentage places
			// it within the world height and picks the band.
			float normHeight = ((float) blockHeight)/colHeight;
			float percentage = blockHeight/((float) MaxY);

			int ret;
			if (percentage >= 0.3) // land
			{
				if (normHeight <= 0.3)
					ret = Utils.Rand()%10 == 0 ? 35 : 12;
				else if (normHeight <= 0.45)
					ret = 25;
				else if (normHeight <= 0.75 + Utils.Rand()%8*0.01f)
					ret = Utils.Rand()%100 == 0 ? 20 : 19;
				else if (normHeight <= 0.9)
					ret = 1;
				else
					ret = (MaxY - colHeight) < 2 ? TreeTopTex : blockHeight == colHeight ? 0 : 1;
			}
			else // water
			{
				if (percentage <= 0.1 && colHeight <= 1)
					ret = 10;
				else if (percentage <= 0.2)
					ret = Utils.Rand()%10 == 0 ? 35 : 12;
				else
					ret = 25;
			}

			// Adds one so that no chosen id maps to 0, the empty value.
			return (byte) (ret + 1);
		}

		private void AddTree(int baseX, int baseY, int baseZ)
		{
			// The footprint and top must lie inside the grid, and baseY must be at most 7 so the
			// crown, reaching baseY+7, fits.
			if (!IsValidIndex(baseX - 1, baseY, baseZ - 1) || !IsValidIndex(baseX + 1, baseY + 5 + 3, baseZ + 1))
				return;
			if (baseY + 5 + 3 >= MaxY)
				return;

			// Trunk of 1 to 4 blocks for a non-negative Rand, then a crown: one block above, a
			// plus of five one layer higher, and one on top.
			int treeHeight = Utils.Rand()%4 + 1;
			for (int y = 1; y <= treeHeight; y++)
				QSet(baseX, baseY + y, baseZ, TreeBaseTex);

			QSet(baseX, baseY + 1 + treeHeight, baseZ, TreeTopTex);
			QSet(baseX - 1, baseY + 2 + treeHeight, baseZ, TreeTopTex);
			QSet(baseX, baseY + 2 + treeHeight, baseZ - 1, TreeTopTex);
			QSet(baseX, baseY + 2 + treeHeight, baseZ, TreeTopTex);
			QSet(baseX, baseY + 3 + treeHeight, baseZ, TreeTopTex);
			QSet(baseX, baseY + 2 + treeHeight, baseZ + 1, TreeTopTex);
			QSet(baseX + 1, baseY + 2 + treeHeight, baseZ, TreeTopTex);
		}
	}
}
