/*
 * Declares the menu screen kinds and fixed texture index constants for entities and tools.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using SteinkraftXNA.Framework;
using SteinkraftXNA.Framework.Rendering;

namespace SteinkraftXNA.States
{
	public enum MenuScreenType
	{
		Main,
		NewWorld,
		LoadWorld,
		Settings,
		Connect,
		NewWorldMode
	}

	/// <summary>
	/// Entity indices run 64 to 69 and tool indices 128 to 131, so the two ranges never overlap.
	/// </summary>
	public enum EntityTexIndices
	{
		Ladder = 64,
		Torch = 65,
		Glass = 66,
		Flower = 67,
		Mushroom = 68,
		Door = 69,
	}
	public enum ToolTexIndices
	{
		Hand = 128,
		Shovel = 129,
		Pickaxe = 130,
		Axe = 131
	}
}
