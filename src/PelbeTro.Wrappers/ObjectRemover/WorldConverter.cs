namespace PelbeTro.ObjectRemover {
	/// <summary>
	/// Converts an absolute position into a position relative to a given
	/// starting point. (World Space)
	/// </summary>
	public class WorldConverter {
		/// <summary>
		/// Gets or sets the start of the converstion relative to world x.
		/// </summary>
		/// <value>The origin x.</value>
		public int OriginX { get; set; }
		/// <summary>
		/// Gets or sets the start of the converstion relative to world y.
		/// </summary>
		/// <value>The origin y.</value>
		public int OriginY { get; set; }
		/// <summary>
		/// Gets or sets the relative width to world x.
		/// </summary>
		/// <value>The width.</value>
		public int Width { get; set; }
		/// <summary>
		/// Gets or sets the relative height to world y.
		/// </summary>
		/// <value>The height.</value>
		public int Height { get; set; }
		/// <summary>
		/// Initializes a new instance of the <see
		/// cref="PelbeTro.ObjectRemover.WorldConverter"/> class.
		/// </summary>
		/// <param name="originX">Origin x.</param>
		/// <param name="originY">Origin y.</param>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		public WorldConverter(int originX, int originY, int width, int height) {
			OriginX = originX;
			OriginY = originY;
			Width = width;
			Height = height;
		}

		/// <summary>
		/// Converts a point (x,y) to world space as (worldX,worldY)
		/// </summary>
		/// <param name="x">pixel x</param>
		/// <param name="y">pixel y</param>
		/// <param name="worldX">world x</param>
		/// <param name="worldY">world y</param>
		public void ToWorld(int x, int y, out int worldX, out int worldY) {
			// ToWorld and FromWorld are exact inverses: with origin (100, 50), the local point (3,
			// 4) becomes world (103, 54) and converts back to (3, 4).
			worldX = x + OriginX;
			worldY = y + OriginY;
		}
		/// <summary>
		/// Converts a point from world space worldX, worldY to x,y
		/// </summary>
		/// <param name="x">X position on plane</param>
		/// <param name="y">Y position on plane</param>
		/// <param name="worldX">World x.</param>
		/// <param name="worldY">World y.</param>
		public void FromWorld(int worldX, int worldY, out int x, out int y) {
			// No bounds check against Width and Height is made, so the result can be negative or
			// past the region.
			x = worldX - OriginX;
			y = worldY - OriginY;
		}
	}
}
