/*
 * Runs TNT chain reactions in the terrain. FireAt queues each not-yet-queued TNT block around a
 * point, stamped with a trigger time. Update explodes at most one queued TNT per call, and only
 * once that TNT has waited TriggerToFireDelay ticks and TimeBetweenExpl ticks have passed since
 * the last blast. A blast clears the TNT block, then randomly clears blocks in a cube around it;
 * any TNT it reaches goes back into the queue through FireAt. Block changes go through LazySet and
 * are committed once per Update by LazySetFlush.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SteinkraftXNA.Rendering;

namespace SteinkraftXNA.Managers
{
    public class TntManager
    {
        public const int FireTexIndex = 45;
        public const int TntTexIndex = 46;

        public const long TriggerToFireDelay = 1000L;
        public const int TimeBetweenExpl = 500;
        public const int ExplRadius = 4;
        private readonly LandscapeRenderer renderer;
        private readonly Terrain terrain;

        private long lastExplTime;
        private readonly List<TntEntity> triggeredTnts = new List<TntEntity>();

        public TntManager(LandscapeRenderer renderer, Terrain terrain)
        {
            this.renderer = renderer;
            this.terrain = terrain;
        }

        public void Update()
        {
            // Walks backwards so RemoveAt(i) does not shift entries not yet visited. TNT queued by
            // ExplodeAt lands past i and waits for a later Update.
            for (int i = triggeredTnts.Count - 1; i >= 0; i--)
            {
                TntEntity ent = triggeredTnts[i];

                // This global gap is checked inside the loop, and lastExplTime is reset after each
                // blast, so a second TNT in the same pass is skipped.
                if (Framework.Utils.GetTicks() - lastExplTime <= TimeBetweenExpl)
                {
                    continue;
                }
                if (Framework.Utils.GetTicks() - ent.TimeTriggered <= TriggerToFireDelay)
                {
                    continue;
                }
                int x = ent.X;
                int y = ent.Y;
                int z = ent.Z;

                terrain.LazySet(x, y, z, 0);
                renderer.AddExplAt(x, y, z, TntTexIndex, y - ExplRadius);
                terrain.RemoveEntityAt(x, y, z, CubeFace.Any);

                Framework.Utils.PlaySound(SoundsType.Dig);

                lastExplTime = Framework.Utils.GetTicks();

                triggeredTnts.RemoveAt(i);

                ExplodeAt(x, y, z);
            }

            terrain.LazySetFlush();
        }

        public void FireAt(int x, int y, int z)
        {
            // Scans the 3x3x3 cube around the point, the point itself included.
            for (int a = x - 1; a <= x + 1; a++)
            {
                for (int b = y - 1; b <= y + 1; b++)
                {
                    for (int c = z - 1; c <= z + 1; c++)
                    {
                        if (terrain.GetValid(a, b, c) == TntTexIndex + 1)
                        {
                            TntEntity tnt = new TntEntity
                                (
                                a, b, c
                                )
                            {
                                TimeTriggered = Framework.Utils.GetTicks()
                            };
                            
                            // Equality is by coordinates alone, so a TNT that is already queued
                            // keeps its first trigger time.
                            if (!AlreadyStored(tnt))
                            {
                                triggeredTnts.Add(tnt);
                            }
                        }
                    }
                }
            }
        }

        private void ExplodePos(int a, int b, int c, int y)
        {
            int blockVal = terrain.GetValid(a, b, c);

            // Empty cells and cells at b == 0 are left untouched.
            if (blockVal == 0 || b == 0)
            {
                return;
            }
            
            if (blockVal != TntTexIndex + 1)
            {
                terrain.LazySet(a, b, c, 0);
                renderer.AddExplAt(a, b, c, blockVal, y - ExplRadius);
                terrain.RemoveEntityAt(a, b, c, CubeFace.Any);
            }
            else
            {
                // TNT is not destroyed directly; it is queued and explodes later after its own
                // delay.
                FireAt(a, b, c);
            }
        }

        private void ExplodeAt(int x, int y, int z)
        {
            // With ExplRadius 4 this covers offsets -3 to 3, a 7x7x7 cube without its center,
            // which Update has already cleared.
            for (int a = x - ExplRadius + 1; a <= x + ExplRadius - 1; a++)
            {
                for (int b = y - ExplRadius + 1; b <= y + ExplRadius - 1; b++)
                {
                    for (int c = z - ExplRadius + 1; c <= z + ExplRadius - 1; c++)
                    {
                        if (a == x && b == y && c == z) continue;

                        // For non-negative Rand() values, three cells in four are hit.
                        if (Framework.Utils.Rand()%4 != 0)
                        {
                            ExplodePos(a, b, c, y);
                        }
                    }
                }
            }
        }

        private bool AlreadyStored(TntEntity tnt)
        {
            // The method group binds to Equals(BlockPos), which compares X, Y and Z.
            return triggeredTnts.Any(tnt.Equals);
        }
    }

    internal class TntEntity : BlockPos
    {
        /// <summary>
        /// Tick count from Utils.GetTicks at the moment FireAt queued this TNT.
        /// </summary>
        public long TimeTriggered;

        public TntEntity(int x, int y, int z)
            : base(x, y, z)
        {
        }
    }
}
