/*
 * Grid dimensions, and a rectangle made of a top-left origin plus a size.
 */
using UnityEngine;

namespace OBTEDOR
{
	public struct GridSize
	{
		public int rows;
		public int columns;
		
		public GridSize(int someColumns, int someRows) {
			columns = someColumns;
			rows = someRows;
		}
		public override string ToString() {
			return ("[GridSize: r="+rows+" c="+columns+"]");
		}
	}

	public struct GridRectangle {
		public GridLocation origin;
		public GridSize size;

		/// <summary>
		/// left and top become origin column and row; width and height become columns and rows.
		/// </summary>
		public GridRectangle(int left, int top, int width, int height) {
			origin = new GridLocation(left, top);
			size = new GridSize(width, height);
		}
	}
}
