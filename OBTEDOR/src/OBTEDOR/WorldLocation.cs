/*
 * Places a grid cell on a numbered sheet, with binary save and load and value equality. The stream
 * form is 12 bytes: sheetID, then the GridLocation's row and column, the order the reader
 * constructor reads them.
 */
using System.IO;

namespace OBTEDOR
{
	// specifies a location in the overworld, consists of a GridLocation and a sheetID
	public struct WorldLocation
	{
		public static int INVALID_SHEET_ID = -1;

		/// <summary>
		/// Sentinel of sheet -1 at (-1, -1); test for it with ==, which checks the sheet and both
		/// coordinates.
		/// </summary>
		public static WorldLocation InvalidLocation() {
			return new WorldLocation(INVALID_SHEET_ID, new GridLocation(-1, -1));
		}

		public int sheetID;
		public GridLocation sheetLocation;

		public WorldLocation(int aSheetID, GridLocation aSheetLocation) {
			sheetID = aSheetID;
			sheetLocation = aSheetLocation;
		}

		public WorldLocation(ref BinaryReader reader) {
			sheetID = reader.ReadInt32();
			sheetLocation = new GridLocation(ref reader);
		}

		public int saveData(ref BinaryWriter writer) {
			int bytesWritten = 0;

			writer.Write(sheetID);
			bytesWritten += 4;

			bytesWritten += sheetLocation.saveData(ref writer);

			return bytesWritten;
		}

		public override string ToString ()
		{
			return "[WorldLocation: s="+sheetID+" r="+sheetLocation.row+" c="+sheetLocation.column+"]";
		}

		public static bool operator ==(WorldLocation left, WorldLocation right) {
			return left.sheetID == right.sheetID && left.sheetLocation == right.sheetLocation;
		}
		
		public static bool operator !=(WorldLocation left, WorldLocation right) {
			return left.sheetID != right.sheetID || left.sheetLocation != right.sheetLocation;
		}
	}
}
