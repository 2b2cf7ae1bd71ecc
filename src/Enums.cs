/*
 * Declares shared enumerations for sounds, input schemes, detail levels, terrain sources, cube
 * faces and placeable entity kinds.
 */
namespace SteinkraftXNA
{
	public enum SoundsType
	{
		Put,
		Fall,
		Jump,
		Dig,
		Step1,
		Step2,
		Step3,
		Step4
	}

	public enum InputMethodType
	{
		Default,
		Opposed,
		Ripoff,
		Pc,
		RipoffDPAD,
		Keyboard
	}

	public enum VisualDetailType
	{
		VeryLow,
		Low,
		Medium,
		High,
		VeryHigh
	}

	public enum TerrainSource
	{
		Empty,
		File,
		Sphere,
		Pyramid,
		Random,
		Perlin,
		Flat
	}

	/// <summary>
	/// The six real faces take values 0 to 5; None and Any lie outside that range.
	/// </summary>
	public enum CubeFace
	{
		Front = 0,
		Back = 1,
		Left = 2,
		Right = 3,
		Bottom = 4,
		Top = 5,
		None = 6,
		Any = 23
	}

	public enum EntityType
	{
		Ladder,
		Torch,
		Glass,
		Flower,
		Mushroom,
		DoorX,
		DoorXOpen,
		DoorZ,
		DoorZOpen,
		Any
	}
}
