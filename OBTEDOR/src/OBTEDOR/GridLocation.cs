/*
 * Holds a grid row and column with binary save and load, value equality and a list subset test;
 * save and load both go row then column, though the two-int constructor takes column first.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

namespace OBTEDOR
{
	public struct GridLocation
	{
		public GridLocation(int c, int r) {
			column = c;
			row = r;
		}
		public GridLocation(ref BinaryReader reader) {
			row = reader.ReadInt32();
			column = reader.ReadInt32();
		}
		public int row;
		public int column;
		public int saveData(ref BinaryWriter writer) {
			int bytesWritten = 0;
			
			writer.Write(row);
			bytesWritten += 4;
			
			writer.Write(column);
			bytesWritten += 4;
			
			return bytesWritten;
		}
		public override string ToString()
		{
			return ("[GridLocation: r="+row+" c="+column+"]");
		}
		/// <summary>
		/// True when each entry of the shorter list (a on a tie) is also in the longer one: marks
		/// go in a 40 by 40 grid and each hit clears one mark. Example: a = {(1,2)}, b =
		/// {(1,2),(3,4)} gives 1 == 1, true; an empty shorter list is true; coordinates outside 0
		/// to 39 throw.
		/// </summary>
		public static bool ListsContainOneOrAnother(List<GridLocation> a, List<GridLocation> b) {
			List<GridLocation> shorter, longer;
			if(b.Count < a.Count) {
				shorter = b;
				longer = a;
			} else {
				shorter = a;
				longer = b;
			}
			
			bool[,] aGrid = new bool[40,40];
			for(int r = 0; r < 40; r++) {
				for(int c = 0; c < 40; c++) {
					aGrid[c, r] = false;
				}
			}
			
			int aListTotal = 0;
			foreach(GridLocation aLocation in shorter) {
				aGrid[aLocation.column, aLocation.row] = true;
				aListTotal++;
			}
			
			int matchCount = 0;
			foreach(GridLocation bLocation in longer) {
				if(aGrid[bLocation.column, bLocation.row] == true) {
					aGrid[bLocation.column, bLocation.row] = false;
					matchCount++;
				}
			}
			return (aListTotal == matchCount);
		}
		public static bool operator ==(GridLocation left, GridLocation right) {
			return left.column == right.column && left.row == right.row;
		}
		
		public static bool operator !=(GridLocation left, GridLocation right) {
			return left.column != right.column || left.row != right.row;
		}
	}
}
