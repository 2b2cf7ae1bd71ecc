/*
 * Keeps up to ten pigs, updates and renders them, and draws each one with a single shared textured
 * cube mesh. The constructor gives the terrain to every Pig through the static Pig.T and builds
 * the mesh. Update passes the camera's block position to each pig's own update and then turns
 * apart any two pigs closer than two units. The render methods place the mesh either at a stored
 * pig or at a given pose.
 */
namespace SteinkraftXNA.Managers
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using SteinkraftXNA.Framework;
    using SteinkraftXNA.Framework.Rendering;
    using SteinkraftXNA.Rendering.Meshes;

    public class PigManager : IDisposable
    {
		public const long RotChgFreq = 10000; 
		public const float StopDist = 1f;
		public const float PigSpeed = 0.00025f;
		public const float RotAdaptionSpeed = 2f;
		public const float PigFallAccel = 0.000981f;
		public const float MaxFspeedPerTick = -0.9999f;
		public const int PigTexIndex = 63;
		public const int MaxPigs = 10;
		public const float PigScale = 0.5f;
		public const float PigScaleh = 0.25f;
		readonly List<Pig> pigs = new List<Pig>();
		PerspectiveCamera cam;
		Mesh pigMesh;

		public PigManager(PerspectiveCamera cam, Terrain terrain)
		{
			// Pig.T is static, so every pig shares the terrain of the most recently constructed
			// manager.
			Pig.T = terrain;
			this.cam = cam;
			SetupPigMesh();
		}

		public void Dispose()
		{
			Utils.SafeDispose(ref pigMesh);
		}

		void SetupPigMesh()
		{
			var vertices = new float[324];
			var faceMappings = new TexCell[6];
			faceMappings[0] = new TexCell(7, 7);
			faceMappings[1] = new TexCell(1, 9);
			// Face 0 and face 1 each get their own texture cell, and faces 2 to 5 all share one
			// cell.
			faceMappings[2] = faceMappings[3] = faceMappings[4] = faceMappings[5] = new TexCell(0, 9);
			CubeVertices.GenPosTxCoordCubeVertices(faceMappings, 6, vertices, 0.5f, true);
			pigMesh = new Mesh();
			pigMesh.SetData(vertices);
		}

		void RenderPig(Pig p)
		{
			Utils.GlPushMatrix();
			// The mesh is lowered by PigScaleh, so it sits a quarter unit below the pig's stored
			// Y. Push and pop keep this transform out of later draws.
			Utils.GlTranslatef(p.X, p.Y - PigScaleh, p.Z);
			Utils.GlRotatef(p.Rot, 0f, 1f, 0f);
			pigMesh.Render();
			Utils.GlPopMatrix();
		}

		public void Update(long delta)
		{
			var camXi = (int)cam.Pos.X;
			var camYi = (int)cam.Pos.Y;
			var camZi = (int)cam.Pos.Z;
			foreach (var p in pigs)
			{
				p.Update(camXi, camYi, camZi, delta);
				foreach (var p2 in pigs)
				{
					// Every ordered pair is checked, so a close pair is handled twice per update.
					// Each time, the outer pig turns +90 from its current Rot and the inner pig
					// turns -90, and both rotation-change timestamps are reset.
					if (p != p2 && Utils.EuclideanDistance(p.X, p.Y, p.Z, p2.X, p2.Y, p2.Z) < 2f)
					{
						p.DestRot = p.Rot + 90f;
						p2.DestRot = p2.Rot - 90f;
						p.LastDestRotChange = p2.LastDestRotChange = Utils.GetTicks();
					}
				}
			}
		}

		public void AddPigAtPos(float x, float y, float z)
		{
			// Once MaxPigs (10) pigs exist, further requests are dropped without notice.
			if (pigs.Count < MaxPigs)
			{
				pigs.Add(new Pig(x, y, z));
			}
		}

		public void RenderPigsInChk(int cmx, int cmz)
		{
			foreach (var p in pigs)
			{
				if (p.InChk(cmx, cmz))
				{
					RenderPig(p);
				}
			}
		}

		public void RenderPigAtPos(float x, float y, float z, float yaw)
		{
			Utils.GlPushMatrix();
			Utils.GlTranslatef(x, y - PigScaleh, z);
			// The yaw arrives in radians and is converted to degrees before the rotation about the
			// Y axis.
			Utils.GlRotatef(MathHelper.ToDegrees(yaw), 0f, 1f, 0f);
			pigMesh.Render();
			Utils.GlPopMatrix();
		}
    }
}
