namespace SteinkraftXNA.Rendering.Meshes
{
	public class TexCell
	{
		/// <summary>
		/// An entry into the texture array
		/// </summary>
		public int Col;

		public int Row;

		public TexCell() : this(0, 0)
		{
		}

		/// <summary>
		/// Row comes before col here, the reverse of the field order.
		/// </summary>
		public TexCell(int row, int col)
		{
			Row = row;
			Col = col;
		}
	}
}
