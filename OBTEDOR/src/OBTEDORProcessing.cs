/*
 * Turns a hand-drawn glyph grid into an OBTEDOR.Sheet of tiles and level features, and converts
 * grids between stamp form and glyph form. In glyph form each cell packs its drawn edges into the
 * low four bits and an inside mark above them. InterpretGlyphs runs a fixed sequence of passes
 * over a copy of the grid. InterpretGroundAndSky mirrors edges and classifies every cell into an
 * int[] ground array (index c + r * columns) using recursive flood fills and row and column
 * patterns; HiddenToGround, Hazards, Moving and HazardDirections then read and update that array,
 * the sheet and the glyph copy in turn, so their order matters. A padded bool grid is shared
 * scratch for region fills, and consumed spring and arrow markers are cleared on the glyph copy
 * with stampInsideBlockAt. Stamp grids are rebuilt as glyph grids by convertedGridFromModeToMode,
 * InterpretGlyphsForStampConversion goes the other way, and the TEST methods log pass or fail
 * through Debug.
 */
using UnityEngine;
using System;
using System.IO;

public class OBTEDORProcessing
{
	/// <summary>
	/// This is the spring launch distance used when no matching end marker is found.
	/// </summary>
	private const int DEFAULT_SPRING_LAUNCHER_DISTANCE = 10;

	/// <summary>
	/// Bits for the masks passed to setGroundBasedOnNeighbors and setHiddenBasedOnNeighbors. The
	/// four orthogonal values equal BLOCK_LEFT, BLOCK_RIGHT, BLOCK_TOP and BLOCK_BOTTOM, so
	/// InterpretGlyphs_Hazards ORs BLOCK_* side bits and NEIGHBOR_* corner bits into a single mask.
	/// The corner bits sit above the side bits, which keeps all eight apart.
	/// </summary>
	private const int NEIGHBOR_NONE = 0;
	private const int NEIGHBOR_LEFT = 1;
	private const int NEIGHBOR_RIGHT = 2;
	private const int NEIGHBOR_TOP = 4;
	private const int NEIGHBOR_BOTTOM = 8;
	private const int NEIGHBOR_TOP_LEFT = 16;
	private const int NEIGHBOR_TOP_RIGHT = 32;
	private const int NEIGHBOR_BOTTOM_LEFT = 64;
	private const int NEIGHBOR_BOTTOM_RIGHT = 128;

	/// <summary>
	/// These are the cell states kept in the int[] ground arrays.
	/// </summary>
	private const int GROUND_UNKNOWN = 0;
	/// <summary>
	/// UNKNOWN (0) is the value InterpretGroundAndSky resets every cell to. Every flood fill enters
	/// only UNKNOWN cells, so this value also serves as the not-yet-visited mark. The values are
	/// powers of two, but each cell holds exactly one state and the code compares it with ==, never
	/// as flags.
	/// </summary>
	private const int GROUND_AIR = 1;
	private const int GROUND_GROUND = 2;
	private const int GROUND_HAZARD = 4;
	/// <summary>
	/// The two TEMPORARILY states mark cells claimed by a feature: hidden walls, exploding blocks,
	/// springs and falling blocks as ground, or ladders, tunnels, items and vacated moving areas as
	/// air. They are neither UNKNOWN nor plain GROUND or AIR, so the flood fills and the ground
	/// inference leave them alone.
	/// </summary>
	private const int GROUND_GROUND_TEMPORARILY = 8;
	private const int GROUND_AIR_TEMPORARILY = 16;

	/// <summary>
	/// The low four bits are the edges drawn on a cell's sides (BLOCK_OUTSIDE). From 16 upward, in
	/// steps of 16, come values of the inside field, which are not flags: BACKSLASH (48) contains
	/// the bits of SOLID and SLASH. The code therefore reads marks as (block &amp; BLOCK_INSIDE)
	/// and compares them with ==.
	/// </summary>
	private const int BLOCK_NONE = 0;
	private const int BLOCK_LEFT = 1;
	private const int BLOCK_RIGHT = 2;
	private const int BLOCK_TOP = 4;
	private const int BLOCK_BOTTOM = 8;
	private const int BLOCK_SOLID = 16;
	private const int BLOCK_SLASH = 32;
	private const int BLOCK_BACKSLASH = 48;
	private const int BLOCK_X = 64;
	private const int BLOCK_VERTICAL_MIDDLE = 80;
	private const int BLOCK_DOUBLE_VERTICAL = 96;
	private const int BLOCK_HORIZONTAL_MIDDLE = 112;
	private const int BLOCK_TINY_TUNNEL = 128;
	private const int BLOCK_PLUS = 144;
	private const int BLOCK_CARAT_UP = 160;
	private const int BLOCK_CARAT_DOWN = 176;
	private const int BLOCK_CARAT_LEFT = 192;
	private const int BLOCK_CARAT_RIGHT = 208;
	private const int BLOCK_CHECKPOINT = 224;
	/// <summary>
	/// The four stamp values sit at the top of the inside field. GROUND_STAMP equals INSIDE, so
	/// (block &amp; BLOCK_INSIDE) == BLOCK_GROUND_STAMP means "ground stamp". INSIDE and OUTSIDE
	/// are the two field masks; OUTLINED is the full outline.
	/// </summary>
	private const int BLOCK_PLATFORM_SPIKE = 4048;
	private const int BLOCK_PLATFORM_STAMP = 4064;
	private const int BLOCK_GROUND_STAMP = 4080;
	private const int BLOCK_LAVA_STAMP = 4032;
	private const int BLOCK_OUTSIDE = 15;
	private const int BLOCK_INSIDE = 4080;
	/// <summary>
	/// Several marks mean a different item when the cell is fully outlined: chest instead of coin,
	/// snail instead of checkpoint, spring instead of a plain arrow. The converters strip one to
	/// three edges and keep only none or all four.
	/// </summary>
	private const int BLOCK_OUTLINED = 15;

	public OBTEDORProcessing()
	{
	}
	
	/// <summary>
	/// Entry point. A sheet not in glyph form is first converted, and the result is interpreted
	/// into a new Sheet that replaces whatever the ref parameter held. The return value is always
	/// true. For a mode other than Stamp, the converter returns an empty 0x0 grid, since it fills a
	/// result only for the Stamp-to-Glyph pair.
	/// </summary>
	public static bool ProcessGlyphs(OBTEDOR.GlyphSheet glyphSheet, ref OBTEDOR.Sheet sheet)
	{
		if (glyphSheet.sheetMode() != OBTEDOR.SheetMode.Glyph)
		{
			OBTEDOR.GlyphGrid convertedGrid = convertedGridFromModeToMode(glyphSheet.grid(), glyphSheet.sheetMode(), OBTEDOR.SheetMode.Glyph);
			sheet = InterpretGlyphs(convertedGrid);
		}
		else
			sheet = InterpretGlyphs(glyphSheet.grid());
		
		// The id and origin are copied afterwards because InterpretGlyphs builds a fresh Sheet
		// that carries nothing from the source.
		sheet.sheetID = glyphSheet.sheetID();
		sheet.origin = glyphSheet.origin();
		
		return true;
	}
	
	/// <summary>
	/// Expects grid in stamp form: it is converted to glyph form and lava is counted on the result.
	/// </summary>
	public static int lavaCountForStampModeSheet(OBTEDOR.GlyphGrid grid)
	{
		OBTEDOR.GlyphGrid convertedGrid = convertedGridFromModeToMode(grid, OBTEDOR.SheetMode.Stamp, OBTEDOR.SheetMode.Glyph);
		return lavaCountForGlyphModeGrid(convertedGrid);
	}

	/// <summary>
	/// Runs the passes up to and including hazard directions, skipping InterpretGlyphs_Moving and
	/// the final SetNegativeTilesToEmpty, and returns the sheet's lavaCount. Unlike
	/// InterpretGlyphs, no copy of glyphs is made first; the passes work on the grid as it was
	/// passed in.
	/// </summary>
	public static int lavaCountForGlyphModeGrid(OBTEDOR.GlyphGrid glyphs)
	{
		int columns = glyphs.columns();
		int rows = glyphs.rows();
		
		OBTEDOR.Sheet sheet = new OBTEDOR.Sheet(columns, rows, OBTEDOR.Tile.Empty);
		int[] ground = new int[columns * rows];
		// Padded by one cell on every side; the region fills index it as [c + 1, r + 1].
		bool[,] boolGrid = new bool[columns+2, rows+2];
		
		InterpretGroundAndSky(ref glyphs, ref ground, ref sheet, ref boolGrid, columns, rows);
		InterpretGlyphs_HiddenToGround(ref glyphs, ref sheet, ref ground, columns, rows);
		InterpretGlyphs_Hazards(ref glyphs, ref sheet, ref ground, columns, rows);
		InterpretGlyphs_HazardDirections(ref glyphs, ref sheet, ref ground, columns, rows);
		
		int lavaCount = sheet.lavaCount();
		return lavaCount;
	}
	
	/// <summary>
	/// Stamp-form variant: converts to glyph form, then asks the glyph-form question.
	/// </summary>
	public static bool topLeftCornerOfStampModeSheetWouldBeGround(OBTEDOR.GlyphGrid grid)
	{
		OBTEDOR.GlyphGrid convertedGrid = convertedGridFromModeToMode(grid, OBTEDOR.SheetMode.Stamp, OBTEDOR.SheetMode.Glyph);
		return topLeftCornerOfGlyphModeGridWouldBeGround(convertedGrid);
	}
	
	/// <summary>
	/// Runs InterpretGroundAndSky alone and reports whether cell (0,0) ended as GROUND_GROUND.
	/// GROUND_GROUND_TEMPORARILY, or any other state, gives false.
	/// </summary>
	public static bool topLeftCornerOfGlyphModeGridWouldBeGround(OBTEDOR.GlyphGrid glyphs)
	{
		int columns = glyphs.columns();
		int rows = glyphs.rows();

		// The sheet starts filled with Tile.UNKNOWN rather than Empty; only the ground array is
		// read afterwards.
		OBTEDOR.Sheet sheet = new OBTEDOR.Sheet(columns, rows, OBTEDOR.Tile.UNKNOWN);
		int[] ground = new int[columns * rows];
		bool[,] boolGrid = new bool[columns+2, rows+2];

		InterpretGroundAndSky(ref glyphs, ref ground, ref sheet, ref boolGrid, columns, rows);
		
		if (ground[0] == GROUND_GROUND)
			return true;
		return false;
	}
	
	/// <summary>
	/// Depth-first flood fill that marks cells GROUND_AIR. From each cell it steps to a neighbour
	/// only when three things hold: the current cell has no edge on that side, the neighbour is
	/// still UNKNOWN, and the neighbour's mark is not SOLID, HORIZONTAL_MIDDLE or VERTICAL_MIDDLE.
	/// Only the current cell's edge is tested, so the fill relies on InterpretGroundAndSky having
	/// mirrored each edge onto both cells. Recursion depth grows with the size of the open region.
	/// </summary>
	protected static void cascadeAirRecurse(ref OBTEDOR.GlyphGrid glyphs, ref int[] ground, int origC, int origR, int block, int columns, int rows)
	{
		// Marking before recursing is what keeps the fill from coming back here, because
		// neighbours recurse only into UNKNOWN cells.
		ground[origC + origR * columns] = GROUND_AIR;

		if (origR > 0)
		{
			if ((block & BLOCK_TOP) == 0 && ground[origC + (origR-1) * columns] == GROUND_UNKNOWN)
			{
				// The blocking marks are tested on the neighbour before the call. Such a cell
				// stays UNKNOWN and a later pass can still claim it.
				int newBlock = glyphs.blockAt(origC, origR-1, true);
				int newInsideMark = (newBlock & BLOCK_INSIDE);
				if (newInsideMark != BLOCK_SOLID && newInsideMark != BLOCK_HORIZONTAL_MIDDLE && newInsideMark != BLOCK_VERTICAL_MIDDLE)
					cascadeAirRecurse(ref glyphs, ref ground, origC, origR-1, newBlock, columns, rows);
			}
		}
		if (origC > 0)
		{
			if ((block & BLOCK_LEFT) == 0 && ground[origC-1 + origR * columns] == GROUND_UNKNOWN)
			{
				int newBlock = glyphs.blockAt(origC-1, origR, true);
				int newInsideMark = (newBlock & BLOCK_INSIDE);
				if (newInsideMark != BLOCK_SOLID && newInsideMark != BLOCK_HORIZONTAL_MIDDLE && newInsideMark != BLOCK_VERTICAL_MIDDLE)
					cascadeAirRecurse(ref glyphs, ref ground, origC-1, origR, newBlock, columns, rows);
			}
		}
		if (origR+1 < rows)
		{
			if ((block & BLOCK_BOTTOM) == 0 && ground[origC + (origR+1) * columns] == GROUND_UNKNOWN)
			{
				int newBlock = glyphs.blockAt(origC, origR+1, true);
				int newInsideMark = (newBlock & BLOCK_INSIDE);
				if (newInsideMark != BLOCK_SOLID && newInsideMark != BLOCK_HORIZONTAL_MIDDLE && newInsideMark != BLOCK_VERTICAL_MIDDLE)
					cascadeAirRecurse(ref glyphs, ref ground, origC, origR+1, newBlock, columns, rows);
			}
		}
		if (origC+1 < columns) 
		{
			if ((block & BLOCK_RIGHT) == 0 && ground[origC+1 + origR * columns] == GROUND_UNKNOWN)
			{
				int newBlock = glyphs.blockAt(origC+1, origR, true);
				int newInsideMark = (newBlock & BLOCK_INSIDE);
				if (newInsideMark != BLOCK_SOLID && newInsideMark != BLOCK_HORIZONTAL_MIDDLE && newInsideMark != BLOCK_VERTICAL_MIDDLE)
					cascadeAirRecurse(ref glyphs, ref ground, origC+1, origR, newBlock, columns, rows);
			}
		}
	}

	/// <summary>
	/// Starts an air fill at one cell. If the cell is already classified or carries a SOLID,
	/// HORIZONTAL_MIDDLE or VERTICAL_MIDDLE mark, it returns false and changes nothing. Otherwise
	/// it fills the open region and returns true, which callers use to tell whether anything
	/// changed.
	/// </summary>
	protected static bool cascadeAir(ref OBTEDOR.GlyphGrid glyphs, ref int[] ground, int origC, int origR, int columns, int rows)
	{
		if (ground[origC + origR * columns] == GROUND_UNKNOWN)
		{
			int block = glyphs.blockAt(origC, origR, true);
			int insideMark = (block & BLOCK_INSIDE);
			if (insideMark == BLOCK_SOLID || insideMark == BLOCK_HORIZONTAL_MIDDLE || insideMark == BLOCK_VERTICAL_MIDDLE)
				return false;
			
			cascadeAirRecurse(ref glyphs, ref ground, origC, origR, block, columns, rows);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Flood fill that marks GROUND_GROUND across open sides, starting at an UNKNOWN cell. Unlike
	/// the air fill, it stops only at SOLID marks, and the test is made by the recursive call on
	/// entry rather than before it. It returns true when the start cell was claimed. Example: a
	/// strip closed by top and bottom edges but open between its own cells is claimed whole from
	/// any one of them.
	/// </summary>
	protected static bool cascadeGround(ref OBTEDOR.GlyphGrid glyphs, ref int[] ground, int origC, int origR, int columns, int rows)
	{
		if (ground[origC + origR * columns] == GROUND_UNKNOWN)
		{
			int block = glyphs.blockAt(origC, origR, true);
			if ((block & BLOCK_INSIDE) == BLOCK_SOLID)
				return false;

			ground[origC + origR * columns] = GROUND_GROUND;

			if (origR > 0)
			{
				if ((block & BLOCK_TOP) == 0)
					cascadeGround(ref glyphs, ref ground, origC, origR-1, columns, rows);
			}
			if (origC > 0)
			{
				if ((block & BLOCK_LEFT) == 0)
					cascadeGround(ref glyphs, ref ground, origC-1, origR, columns, rows);
			}
			if (origR+1 < rows)
			{
				if ((block & BLOCK_BOTTOM) == 0)
					cascadeGround(ref glyphs, ref ground, origC, origR+1, columns, rows);
			}
			if (origC+1 < columns) 
			{
				if ((block & BLOCK_RIGHT) == 0)
					cascadeGround(ref glyphs, ref ground, origC+1, origR, columns, rows);
			}
			
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Spreads one hazard tile (always Fire_Point in this file) over the open region around a cell
	/// and sets ground to GROUND_HAZARD there. A cell that already holds that tile ends the
	/// recursion, so the tile doubles as the visited mark. The ground state of a reached cell is
	/// not checked, so whatever state it had is overwritten.
	/// </summary>
	protected static void cascadeHazard(ref OBTEDOR.GlyphGrid glyphs, ref int[] ground, ref OBTEDOR.Sheet tiles, OBTEDOR.Tile hazard, int origC, int origR, int columns, int rows)
	{
		OBTEDOR.Tile tile = tiles.TileAtColumnRow(origC, origR);
		if (tile != hazard)
		{
			ground[origC + origR * columns] = GROUND_HAZARD;
			
			int block = glyphs.blockAt(origC, origR, true);
			int insideMark = (block & BLOCK_INSIDE);
			// A blocking mark still receives GROUND_HAZARD above, but it keeps its tile and the
			// hazard does not spread past it.
			if (insideMark == BLOCK_SOLID || insideMark == BLOCK_HORIZONTAL_MIDDLE || insideMark == BLOCK_VERTICAL_MIDDLE)
				return;

			tiles.SetTileAtColumnRow(hazard, origC, origR);
			
			if (origR > 0)
			{
				if ((block & BLOCK_TOP) == 0)
					cascadeHazard(ref glyphs, ref ground, ref tiles, hazard, origC, origR-1, columns, rows);
			}
			if (origC > 0)
			{
				if ((block & BLOCK_LEFT) == 0)
					cascadeHazard(ref glyphs, ref ground, ref tiles, hazard, origC-1, origR, columns, rows);
			}
			if (origR+1 < rows)
			{
				if ((block & BLOCK_BOTTOM) == 0)
					cascadeHazard(ref glyphs, ref ground, ref tiles, hazard, origC, origR+1, columns, rows);
			}
			if (origC+1 < columns) 
			{
				if ((block & BLOCK_RIGHT) == 0)
					cascadeHazard(ref glyphs, ref ground, ref tiles, hazard, origC+1, origR, columns, rows);
			}
		}
	}
	
	/// <summary>
	/// Lifts a connected ground shape out of the sheet into land.landMass at the same column and
	/// row, leaving Tile.MovingPlatform behind. It also widens the left/top/right/bottom box to
	/// cover every cell it took. From each ground tile it moves on to a neighbour, except on a side
	/// where the tile kind has an outer face. On such a side, a neighbouring spike that points
	/// away, or a Spike_Point, is moved along as the wall-attached spike and its sheet cell is
	/// emptied.
	/// </summary>
	protected static void cascadeMovingPlatform(ref OBTEDOR.Sheet tiles, ref OBTEDOR.MovingLandMass land, int origC, int origR, int minC, int minR, int maxC, int maxR, ref int left, ref int top, ref int right, ref int bottom)
	{
		// minC and minR are inclusive and maxC and maxR exclusive, so callers pass the last column
		// or row + 1. The caller's scan area therefore bounds the shape.
		if (minC > origC || origC >= maxC || minR > origR || origR >= maxR)
			return;
		
		OBTEDOR.Tile tile = tiles.TileAtColumnRow(origC, origR);
		// The sheet tile is replaced before any recursion, so a neighbour that reaches back here
		// reads MovingPlatform instead of the ground tile.
		if (OBTEDOR.Utilities.Tile_IsGround(tile))
		{
			land.landMass.SetTileAtColumnRow(tile, origC, origR);
			tiles.SetTileAtColumnRow(OBTEDOR.Tile.MovingPlatform, origC, origR);
			if (origC < left)
				left = origC;
			if (origC > right)
				right = origC;
			if (origR < top)
				top = origR;
			if (origR > bottom)
				bottom = origR;
			
			// The tiles listed here have an outer face on top, so the shape is not followed upward
			// from them; any other ground tile continues into the cell above.
			if (!(tile == OBTEDOR.Tile.Ground_TopLeft || tile == OBTEDOR.Tile.Ground_TopLeft_OverlapRight || tile == OBTEDOR.Tile.Ground_TopRight_OverlapLeft || tile == OBTEDOR.Tile.Ground_Top_OverlapLeft || tile == OBTEDOR.Tile.Ground_Top_OverlapRight || tile == OBTEDOR.Tile.Ground_Horizontal_OverlapLeft || tile == OBTEDOR.Tile.Ground_Horizontal_OverlapRight || tile == OBTEDOR.Tile.Ground_Top_OverlapBoth || tile == OBTEDOR.Tile.Ground_Horizontal_OverlapBoth || tile == OBTEDOR.Tile.Ground_RightCap_OverlapLeft || tile == OBTEDOR.Tile.Ground_LeftCap_OverlapRight || tile == OBTEDOR.Tile.Ground_Top || tile == OBTEDOR.Tile.Ground_TopRight || tile == OBTEDOR.Tile.Ground_Point || tile == OBTEDOR.Tile.Ground_Horizontal || tile == OBTEDOR.Tile.Ground_TopCap || tile == OBTEDOR.Tile.Ground_RightCap || tile == OBTEDOR.Tile.Ground_LeftCap))
				cascadeMovingPlatform(ref tiles, ref land, origC, origR-1, minC, minR, maxC, maxR, ref left, ref top, ref right, ref bottom);
			else
			{
				// A spike standing on top of the shape is carried along as Spike_WallBelow, and
				// the box grows upward to include it.
				OBTEDOR.Tile aboveTile = tiles.TileAtColumnRow(origC, origR-1);
				if (aboveTile == OBTEDOR.Tile.Spike_WallBelow || aboveTile == OBTEDOR.Tile.Spike_Point)
				{
					land.landMass.SetTileAtColumnRow(OBTEDOR.Tile.Spike_WallBelow, origC, origR-1);
					tiles.SetTileAtColumnRow(OBTEDOR.Tile.Empty, origC, origR-1);
					if (top > origR-1)
						top = origR-1;
				}
			}
			
			// The tiles listed here have an outer face on the left; the others continue into the
			// cell to the left.
			if (!(tile == OBTEDOR.Tile.Ground_TopLeft || tile == OBTEDOR.Tile.Ground_TopLeft_OverlapRight || tile == OBTEDOR.Tile.Ground_LeftCap_OverlapRight || tile == OBTEDOR.Tile.Ground_Left || tile == OBTEDOR.Tile.Ground_BottomLeft || tile == OBTEDOR.Tile.Ground_Point || tile == OBTEDOR.Tile.Ground_Vertical || tile == OBTEDOR.Tile.Ground_TopCap || tile == OBTEDOR.Tile.Ground_LeftCap || tile == OBTEDOR.Tile.Ground_BottomCap))
				cascadeMovingPlatform(ref tiles, ref land, origC-1, origR, minC, minR, maxC, maxR, ref left, ref top, ref right, ref bottom);
			else
			{
				// A spike stuck to the left face is carried along as Spike_WallRight, and the box
				// grows left to include it.
				OBTEDOR.Tile leftTile = tiles.TileAtColumnRow(origC-1, origR);
				if (leftTile == OBTEDOR.Tile.Spike_WallRight || leftTile == OBTEDOR.Tile.Spike_Point)
				{
					land.landMass.SetTileAtColumnRow(OBTEDOR.Tile.Spike_WallRight, origC-1, origR);
					tiles.SetTileAtColumnRow(OBTEDOR.Tile.Empty, origC-1, origR);
					if (left > origC-1)
						left = origC-1;
				}
			}
			
			// The tiles listed here have an outer face underneath; the others continue into the
			// cell below.
			if (!(tile == OBTEDOR.Tile.Ground_BottomLeft || tile == OBTEDOR.Tile.Ground_Horizontal_OverlapLeft || tile == OBTEDOR.Tile.Ground_Horizontal_OverlapRight || tile == OBTEDOR.Tile.Ground_Horizontal_OverlapBoth || tile == OBTEDOR.Tile.Ground_RightCap_OverlapLeft || tile == OBTEDOR.Tile.Ground_LeftCap_OverlapRight || tile == OBTEDOR.Tile.Ground_Bottom || tile == OBTEDOR.Tile.Ground_BottomRight || tile == OBTEDOR.Tile.Ground_Point || tile == OBTEDOR.Tile.Ground_Horizontal || tile == OBTEDOR.Tile.Ground_RightCap || tile == OBTEDOR.Tile.Ground_LeftCap || tile == OBTEDOR.Tile.Ground_BottomCap))
				cascadeMovingPlatform(ref tiles, ref land, origC, origR+1, minC, minR, maxC, maxR, ref left, ref top, ref right, ref bottom);
			else
			{
				// A spike hanging under the shape is carried along as Spike_WallAbove, and the box
				// grows downward.
				OBTEDOR.Tile belowTile = tiles.TileAtColumnRow(origC, origR+1);
				if (belowTile == OBTEDOR.Tile.Spike_WallAbove || belowTile == OBTEDOR.Tile.Spike_Point)
				{
					land.landMass.SetTileAtColumnRow(OBTEDOR.Tile.Spike_WallAbove, origC, origR+1);
					tiles.SetTileAtColumnRow(OBTEDOR.Tile.Empty, origC, origR+1);
					if (bottom < origR+1)
						bottom = origR+1;
				}
			}
			
			// The tiles listed here have an outer face on the right; the others continue into the
			// cell to the right.
			if (!(tile == OBTEDOR.Tile.Ground_TopRight || tile == OBTEDOR.Tile.Ground_TopRight_OverlapLeft || tile == OBTEDOR.Tile.Ground_RightCap_OverlapLeft || tile == OBTEDOR.Tile.Ground_Right || tile == OBTEDOR.Tile.Ground_BottomRight || tile == OBTEDOR.Tile.Ground_Point || tile == OBTEDOR.Tile.Ground_Vertical || tile == OBTEDOR.Tile.Ground_TopCap || tile == OBTEDOR.Tile.Ground_RightCap || tile == OBTEDOR.Tile.Ground_BottomCap))
				cascadeMovingPlatform(ref tiles, ref land, origC+1, origR, minC, minR, maxC, maxR, ref left, ref top, ref right, ref bottom);
			else
			{
				// A spike stuck to the right face is carried along as Spike_WallLeft, and the box
				// grows right.
				OBTEDOR.Tile rightTile = tiles.TileAtColumnRow(origC+1, origR);
				if (rightTile == OBTEDOR.Tile.Spike_WallLeft || rightTile == OBTEDOR.Tile.Spike_Point)
				{
					land.landMass.SetTileAtColumnRow(OBTEDOR.Tile.Spike_WallLeft, origC+1, origR);
					tiles.SetTileAtColumnRow(OBTEDOR.Tile.Empty, origC+1, origR);
					if (right < origC+1)
						right = origC+1;
				}
			}
		}
	}

	/// <summary>
	/// Crops a full-sheet land mass to the box found by cascadeMovingPlatform and moves its
	/// position to the box's corner. Example: left 3, top 5, right 6, bottom 5 gives a 4x1 land;
	/// the tile at (4,5) lands at (1,0), and column and row go from 0,0 to 3,5. Cells that were
	/// never written still hold the UNKNOWN fill from MovingLandMass_createDirectionDistance, and
	/// because they are not Empty they are copied too.
	/// </summary>
	protected static void MovingLandMass_shrink(ref OBTEDOR.MovingLandMass movingLand, int left, int top, int right, int bottom)
	{
		// The box bounds are inclusive, hence the + 1 on each size.
		OBTEDOR.LandMass newLand = new OBTEDOR.LandMass(right - left + 1, bottom - top + 1, OBTEDOR.Tile.Empty);

		for (int r = top; r <= bottom; r++)
		for (int c = left; c <= right; c++)
		{
			if (movingLand.landMass.TileAtColumnRow(c, r) != OBTEDOR.Tile.Empty)
				newLand.SetTileAtColumnRow(movingLand.landMass.TileAtColumnRow(c, r), c - left, r - top);
			else
				movingLand.landMass.SetTileAtColumnRow(OBTEDOR.Tile.Empty, c, r);
		}

		movingLand.landMass = newLand;
		movingLand.column += left;
		movingLand.row += top;
	}
	
	/// <summary>
	/// Copies every tile of fromLand into toLand at the same coordinates and appends fromLand's
	/// feature lists to toLand's. The lists are appended, not replaced, so entries already in
	/// toLand remain. toLand must be at least as large as fromLand in both directions.
	/// </summary>
	protected static void LandMass_copyFromTo(ref OBTEDOR.LandMass fromLand, ref OBTEDOR.LandMass toLand)
	{
		OBTEDOR.GridSize size = fromLand.size();
		for (int i = 0; i < size.rows; i++)
		for (int j = 0; j < size.columns; j++)
			toLand.SetTileAtColumnRow(fromLand.TileAtColumnRow(j, i), j, i);
		
		// The snail is copied only when present, so an existing snail in toLand is kept when
		// fromLand has none.
		if (fromLand.wavingSnail.present == OBTEDOR.Present.PRESENT)
		{
			toLand.wavingSnail.present = OBTEDOR.Present.PRESENT;
			toLand.wavingSnail.location = fromLand.wavingSnail.location;
		}

		for (int i = 0; i < fromLand.minorKeys.Count; i++)
			toLand.minorKeys.Add(fromLand.minorKeys[i]);
		for (int i = 0; i < fromLand.majorKeys.Count; i++)
			toLand.majorKeys.Add(fromLand.majorKeys[i]);
		for (int i = 0; i < fromLand.coins.Count; i++)
			toLand.coins.Add(fromLand.coins[i]);
		for (int i = 0; i < fromLand.powerups.Count; i++)
			toLand.powerups.Add(fromLand.powerups[i]);
		for (int i = 0; i < fromLand.portals.Count; i++)
			toLand.portals.Add(fromLand.portals[i]);
		for (int i = 0; i < fromLand.fireballEmitters.Count; i++)
			toLand.fireballEmitters.Add(fromLand.fireballEmitters[i]);
		for (int i = 0; i < fromLand.fireSpikeEmitters.Count; i++)
			toLand.fireSpikeEmitters.Add(fromLand.fireSpikeEmitters[i]);
		for (int i = 0; i < fromLand.explodingBlocks.Count; i++)
			toLand.explodingBlocks.Add(fromLand.explodingBlocks[i]);
		for (int i = 0; i < fromLand.fallingBlocks.Count; i++)
			toLand.fallingBlocks.Add(fromLand.fallingBlocks[i]);
	}
	
	/// <summary>
	/// Copies position and movement fields, then the land contents through LandMass_copyFromTo;
	/// toLand.landMass must already exist.
	/// </summary>
	protected static void MovingLandMass_copyFromTo(ref OBTEDOR.MovingLandMass fromLand, ref OBTEDOR.MovingLandMass toLand)
	{
		toLand.column = fromLand.column;
		toLand.row = fromLand.row;
		toLand.movementDirection = fromLand.movementDirection;
		toLand.movementDistance = fromLand.movementDistance;
		LandMass_copyFromTo(ref fromLand.landMass, ref toLand.landMass);
	}
	
	/// <summary>
	/// Builds a land mass the size of the whole sheet at (0,0), filled with Tile.UNKNOWN.
	/// cascadeMovingPlatform can then write tiles at sheet coordinates before MovingLandMass_shrink
	/// crops the result.
	/// </summary>
	protected static OBTEDOR.MovingLandMass MovingLandMass_createDirectionDistance(int columns, int rows, OBTEDOR.Direction direction, int distance)
	{
		OBTEDOR.MovingLandMass newLand = new OBTEDOR.MovingLandMass();
		
		newLand.landMass = new OBTEDOR.LandMass(columns, rows, OBTEDOR.Tile.UNKNOWN);
		newLand.column = 0;
		newLand.row = 0;
		newLand.movementDirection = direction;
		newLand.movementDistance = distance;
		
		return newLand;
	}
	
	/// <summary>
	/// Chooses the direction from the sign of the single non-zero difference and uses its magnitude
	/// as the distance. Example: columnDiff 0 and rowDiff -4 give Direction_Up with distance 4.
	/// When both differences are non-zero, or both are zero, the default MovingLandMass from the
	/// first line is returned with no land mass assigned.
	/// </summary>
	protected static OBTEDOR.MovingLandMass MovingLandMass_create(int columns, int rows, int columnDiff, int rowDiff)
	{
		OBTEDOR.MovingLandMass newLand = new OBTEDOR.MovingLandMass();
		
		if (columnDiff == 0)
		{
			if (rowDiff > 0)
				newLand = MovingLandMass_createDirectionDistance(columns, rows, OBTEDOR.Direction.Direction_Down, Mathf.Abs(rowDiff));
			else if (rowDiff < 0)
				newLand = MovingLandMass_createDirectionDistance(columns, rows, OBTEDOR.Direction.Direction_Up, Mathf.Abs(rowDiff));
		}
		else if (rowDiff == 0)
		{
			if (columnDiff > 0)
				newLand = MovingLandMass_createDirectionDistance(columns, rows, OBTEDOR.Direction.Direction_Right, Mathf.Abs(columnDiff));
			else if (columnDiff < 0)
				newLand = MovingLandMass_createDirectionDistance(columns, rows, OBTEDOR.Direction.Direction_Left, Mathf.Abs(columnDiff));
		}
		
		return newLand;
	}
	
	/// <summary>
	/// State of one ray cast from a SLASH or BACKSLASH air cell in
	/// InterpretGlyphs_HazardDirections; each call to scanFireball advances it by one cell.
	/// </summary>
	public struct PPFireballScanner
	{
		/// <summary>
		/// Unit step of the ray: one of the two deltas is 0 and the other is +1 or -1.
		/// </summary>
		public int c_delta;
		public int r_delta;
		/// <summary>
		/// Cell of the fire tile the ray hit; meaningful only when foundOrigin is set.
		/// </summary>
		public OBTEDOR.GridLocation origin;
		/// <summary>
		/// The far end of the marked cells on the side of the start cell facing away from the fire.
		/// It stays at the start cell unless the backward walk in scanFireball moves it.
		/// </summary>
		public OBTEDOR.GridLocation endPoint;
		/// <summary>
		/// Cleared at the sheet border, at a GROUND cell, when fire is found, or when the
		/// marked/unmarked pattern along the ray changes.
		/// </summary>
		public bool stillScanning;
		public bool foundOrigin;
		/// <summary>
		/// The first non-fire cell on the ray fixes this value: 1 when that cell carries the
		/// scanned mark, -1 when it does not.
		/// </summary>
		public int foundFirewall;		// 0: none, 1: firewall, -1 no firewall
	}
	
	/// <summary>
	/// Examines the cell radius steps from (c, r) along the scanner's ray; the caller calls it with
	/// radius 1, 2, 3 and so on for all four rays. The first non-fire cell decides whether the path
	/// is marked, and a later cell that differs stops the ray without an origin. When fire is found
	/// and the path was marked, or the fire was adjacent, the scan walks the other way from (c, r)
	/// to stretch endPoint over the marked cells there, skipping fire tiles.
	/// </summary>
	protected static void scanFireball(ref OBTEDOR.GlyphGrid glyphs, ref OBTEDOR.Sheet tiles, ref int[] ground, int blockMark, int c, int r, int radius, ref PPFireballScanner scanner, int columns, int rows)
	{
		if (scanner.stillScanning)
		{
			// Example: c 4, r 6, an upward ray (0, -1) and radius 3 test cell (4, 3).
			int tryC = c + scanner.c_delta * radius;
			int tryR = r + scanner.r_delta * radius;
			if (tryC < 0 || tryR < 0 || tryC >= columns || tryR >= rows)
			{
				scanner.stillScanning = false;
				return;
			}
			
			OBTEDOR.Tile tile = tiles.TileAtColumnRow(tryC, tryR);
			if (OBTEDOR.Utilities.Tile_IsFireHazard(tile))
			{
				scanner.foundOrigin = true;
				scanner.origin.column = tryC;
				scanner.origin.row = tryR;
				scanner.stillScanning = false;
			}
			else
			{
				// Solid ground blocks the ray before any fire behind it can be seen.
				if (ground[tryC + tryR * columns] == GROUND_GROUND)
				{
					scanner.stillScanning = false;
					return;
				}
			
				// This is a bit test rather than an equality on the inside field, so with
				// blockMark SLASH (32) a BACKSLASH cell (48) also passes.
				int block = glyphs.blockAt(tryC, tryR, false);
				if ((block & blockMark) == blockMark)
				{
					if (scanner.foundFirewall == 0)
						scanner.foundFirewall = 1;
					else if (scanner.foundFirewall == -1)
					{
						scanner.stillScanning = false;
						return;
					}
				}
				else
				{
					if (scanner.foundFirewall == 0)
						scanner.foundFirewall = -1;
					else if (scanner.foundFirewall == 1)
					{
						scanner.stillScanning = false;
						return;
					}
				}
			}
			
			if (scanner.foundOrigin)
			{
				// At radius 1 there are no cells in between, so foundFirewall is forced to 1 and
				// adjacent fire is treated like a marked path.
				if (radius == 1 || scanner.foundFirewall == 1)
				{
					// The walk starts at (c, r) itself: a marked start cell sets endPoint to
					// itself, and the walk continues away from the origin until an unmarked
					// non-fire cell or the border.
					tryC = c - scanner.c_delta;
					tryR = r - scanner.r_delta;
					scanner.foundFirewall = 1;
					while (tryC >= 0 && tryC < columns && tryR >= 0 && tryR < rows)
					{
						tile = tiles.TileAtColumnRow(tryC, tryR);
						if (!OBTEDOR.Utilities.Tile_IsFireHazard(tile))
						{
							int block = glyphs.blockAt(tryC, tryR, false);
							if ((block & blockMark) == blockMark)
							{
								scanner.endPoint.column = tryC;
								scanner.endPoint.row = tryR;
							}
							else
								break;
						}
						tryC -= scanner.c_delta;
						tryR -= scanner.r_delta;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Clears the first columns x rows entries. Callers pass columns + 2 and rows + 2 to clear the
	/// whole padded grid. This must happen before each region fill, because scanForSurroundedMark
	/// treats any set cell as already visited.
	/// </summary>
	private static void clearBoolGrid(ref bool[,] grid, int columns, int rows)
	{
		for (int c = 0; c < columns; c++)
		for (int r = 0; r < rows; r++)
			grid[c, r] = false;
	}
	
	/// <summary>
	/// Writes groundType into every cell flagged in boolGrid within boundingBox; the + 1 on the
	/// bool indices matches the grid's padding.
	/// </summary>
	private static void SetGroundTypeForBoolGrid(ref OBTEDOR.GlyphGrid glyphs, ref int[] ground, int groundType, OBTEDOR.GridRectangle boundingBox, bool[,] boolGrid, int columns)
	{
		for (int r = boundingBox.origin.row; r < boundingBox.origin.row + boundingBox.size.rows; r++)
			for (int c = boundingBox.origin.column; c < boundingBox.origin.column + boundingBox.size.columns; c++)
				if (boolGrid[c+1, r+1])
					ground[c + r * columns] = groundType;
	}
	
	/// <summary>
	/// Flood fills the region of cells whose inside mark equals mark, flagging them in boolGrid and
	/// growing boundingBox. In normal mode it crosses only sides without an edge and returns false
	/// as soon as such a side leads to a cell with another mark. True therefore means the region is
	/// closed off by drawn edges or the sheet border. If the first cell is fully outlined, the fill
	/// instead joins every orthogonally adjacent same-mark cell that is also fully outlined,
	/// ignoring edges, and a neighbour never makes it fail.
	/// </summary>
	private static bool scanForSurroundedMark(int mark, int column, int row, int columns, int rows, ref bool[,] boolGrid, ref OBTEDOR.GlyphGrid glyphs, ref OBTEDOR.GridRectangle boundingBox, bool combiningOutlinedBlocks = false, bool firstTime = true)
	{
		// A cell already in the region counts as success, so loops inside the region end here. On
		// a false result, boolGrid and boundingBox hold only part of the region, and callers use
		// them only when the result is true.
		if (boolGrid[column+1, row+1])
			return true;
		
		int block = glyphs.blockAt(column, row, true);
		if ((block & BLOCK_INSIDE) != mark)
			return false;

		// In combining mode, a same-mark cell that is not fully outlined is not joined.
		if (combiningOutlinedBlocks && (block & BLOCK_OUTSIDE) != BLOCK_OUTLINED)
			return false;
		
		// Only the first call can switch combining mode on, and it is then passed down to every
		// recursive call.
		if (firstTime && (block & BLOCK_OUTSIDE) == BLOCK_OUTLINED)
			combiningOutlinedBlocks = true;

		boolGrid[column+1, row+1] = true;
		// Example of box growth: a box at column 3 with width 1, on visiting column 1, becomes
		// origin 1 with width 3; visiting column 5 after that sets the width to 5 - 1 + 1 = 5.
		if (column < boundingBox.origin.column)
		{
			boundingBox.size.columns += (boundingBox.origin.column - column);
			boundingBox.origin.column = column;
		}
		else if (column > boundingBox.origin.column + boundingBox.size.columns - 1)
			boundingBox.size.columns = column - boundingBox.origin.column + 1;

		if (row < boundingBox.origin.row)
		{
			boundingBox.size.rows += (boundingBox.origin.row - row);
			boundingBox.origin.row = row;
		}
		else if (row > boundingBox.origin.row + boundingBox.size.rows - 1)
			boundingBox.size.rows = row - boundingBox.origin.row + 1;

		if (row > 0)
		{
			if (combiningOutlinedBlocks || (block & BLOCK_TOP) == 0)
			{
				// A failing neighbour aborts only in normal mode; in combining mode it is simply
				// left out of the region.
				bool couldBeCentered = scanForSurroundedMark(mark, column, row-1, columns, rows, ref boolGrid, ref glyphs, ref boundingBox, combiningOutlinedBlocks, false);
				if (!couldBeCentered && !combiningOutlinedBlocks)
					return false;
			}
		}
		if (column > 0)
		{
			if (combiningOutlinedBlocks || (block & BLOCK_LEFT) == 0)
			{
				bool couldBeCentered = scanForSurroundedMark(mark, column-1, row, columns, rows, ref boolGrid, ref glyphs, ref boundingBox, combiningOutlinedBlocks, false);
				if (!couldBeCentered && !combiningOutlinedBlocks)
					return false;
			}
		}
		if (row+1 < rows)
		{
			if (combiningOutlinedBlocks || (block & BLOCK_BOTTOM) == 0)
			{
				bool couldBeCentered = scanForSurroundedMark(mark, column, row+1, columns, rows, ref boolGrid, ref glyphs, ref boundingBox, combiningOutlinedBlocks, false);
				if (!couldBeCentered && !combiningOutlinedBlocks)
					return false;
			}
		}
		if (column+1 < columns) 
		{
			if (combiningOutlinedBlocks || (block & BLOCK_RIGHT) == 0)
			{
				bool couldBeCentered = scanForSurroundedMark(mark, column+1, row, columns, rows, ref boolGrid, ref glyphs, ref boundingBox, combiningOutlinedBlocks, false);
				if (!couldBeCentered && !combiningOutlinedBlocks)
					return false;
			}
		}

		return true;
	}
	
	/// <summary>
	/// Used after an outlined item (chest or snail) has set its own cell to GROUND_AIR_TEMPORARILY.
	/// cascadeAir no longer accepts that cell, so the fill starts from a neighbour instead. Each
	/// diagonal neighbour is tested for the two edges that run along this cell's corner; if any is
	/// drawn, no fill happens and the surroundings stay UNKNOWN for the ground inference. Example:
	/// a bottom edge on (c-1, r-1) lies along the top of (c-1, r) and touches this cell's top-left
	/// corner.
	/// </summary>
	protected static void cascadeAirAroundIfPossible(ref OBTEDOR.GlyphGrid glyphs, ref int[] ground, int c, int r, int columns, int rows)
	{
		bool keepGrounded = false;
		
		if (r > 0)
		{
			if (c > 0)
			{
				int check = glyphs.blockAt(c-1, r-1, false);
				if ((check & (BLOCK_BOTTOM|BLOCK_RIGHT)) != 0)
					keepGrounded = true;
			}
			
			if (c + 1 < columns)
			{
				int check = glyphs.blockAt(c+1, r-1, false);
				if ((check & (BLOCK_BOTTOM|BLOCK_LEFT)) != 0)
					keepGrounded = true;
			}
		}
		
		if (r + 1 < rows)
		{
			if (c > 0)
			{
				int check = glyphs.blockAt(c-1, r+1, false);
				if ((check & (BLOCK_TOP|BLOCK_RIGHT)) != 0)
					keepGrounded = true;
			}
			
			if (c + 1 < columns)
			{
				int check = glyphs.blockAt(c+1, r+1, false);
				if ((check & (BLOCK_TOP|BLOCK_LEFT)) != 0)
					keepGrounded = true;
			}
		}
		
		if (!keepGrounded)
		{
			// The fill starts at the left neighbour, or at the cell above in column 0, or at the
			// right neighbour for cell (0,0).
			if (c > 0)
				cascadeAir(ref glyphs, ref ground, c-1, r, columns, rows);
			else if (r > 0)
				cascadeAir(ref glyphs, ref ground, c, r-1, columns, rows);
			else
				cascadeAir(ref glyphs, ref ground, c+1, r, columns, rows);
		}
	}
	
	/// <summary>
	/// Converts a grid between stamp form, where a cell holds one whole-cell stamp value, and glyph
	/// form, where a cell holds edges plus an inside mark. For the same mode it returns rawGlyphs
	/// itself, not a copy. Stamp to glyph is done cell by cell in row-major order below. Glyph to
	/// stamp runs the ground interpretation through InterpretGlyphsForStampConversion.
	/// </summary>
	public static OBTEDOR.GlyphGrid convertedGridFromModeToMode(OBTEDOR.GlyphGrid rawGlyphs, OBTEDOR.SheetMode fromMode, OBTEDOR.SheetMode toMode)
	{
		if (fromMode == toMode)
			return rawGlyphs;
		
		OBTEDOR.GlyphGrid resultGrid = new OBTEDOR.GlyphGrid(0,0);
		if (fromMode == OBTEDOR.SheetMode.Stamp)
		{
			if (toMode == OBTEDOR.SheetMode.Glyph)
			{
				int columns = rawGlyphs.columns();
				int rows = rawGlyphs.rows();
				resultGrid = new OBTEDOR.GlyphGrid(columns, rows);
				
				for (int r = 0; r < rows; r++)
				for (int c = 0; c < columns; c++)
				{
					int block = rawGlyphs.blockAt(c, r, false);
					switch (block & BLOCK_INSIDE)
					{
						// A platform becomes a single edge along the cell's top.
						case BLOCK_PLATFORM_STAMP:
							block = BLOCK_TOP;
							break;
						// A platform spike becomes that top edge plus the X spike mark;
						// TEST_PLATFORM_SPIKE_733 checks the round trip.
						case BLOCK_PLATFORM_SPIKE:
							block = BLOCK_TOP + BLOCK_X;
							break;
						// Lava becomes a SLASH mark with an edge on each side whose neighbour is
						// not lava, which outlines the pool. These neighbour reads have no bounds
						// check and ask blockAt for cells outside the grid at the border. Example:
						// of two lava cells side by side in open space, the left one gets SLASH +
						// TOP + BOTTOM + LEFT = 32 + 4 + 8 + 1 = 45.
						case BLOCK_LAVA_STAMP:
							int above = rawGlyphs.blockAt(c, r-1, false);
							int below = rawGlyphs.blockAt(c, r+1, false);
							int left = rawGlyphs.blockAt(c-1, r, false);
							int right = rawGlyphs.blockAt(c+1, r, false);
							int newBlock = BLOCK_SLASH;
							if ((above & BLOCK_INSIDE) != BLOCK_LAVA_STAMP)
								newBlock += BLOCK_TOP;
							if ((below & BLOCK_INSIDE) != BLOCK_LAVA_STAMP)
								newBlock += BLOCK_BOTTOM;
							if ((left & BLOCK_INSIDE) != BLOCK_LAVA_STAMP)
								newBlock += BLOCK_LEFT;
							if ((right & BLOCK_INSIDE) != BLOCK_LAVA_STAMP)
								newBlock += BLOCK_RIGHT;
							// A lone lava cell would be fully outlined; it becomes a bare SLASH
							// mark instead.
							if (newBlock == BLOCK_SLASH + BLOCK_BOTTOM + BLOCK_TOP + BLOCK_RIGHT + BLOCK_LEFT)
								newBlock = BLOCK_SLASH;
							block = newBlock;
							break;
						// Ground stamps lose their mark and keep an edge only where the neighbour
						// is not ground, so a ground area becomes its outline. Example: a strip
						// one row high, away from the sheet border, gets TOP and BOTTOM on every
						// cell, plus LEFT on its first cell and RIGHT on its last.
						case BLOCK_GROUND_STAMP:
							int groundAbove = rawGlyphs.blockAt(c, r-1, false);
							int groundBelow = rawGlyphs.blockAt(c, r+1, false);
							int groundLeft = rawGlyphs.blockAt(c-1, r, false);
							int groundRight = rawGlyphs.blockAt(c+1, r, false);
							
							int groundNewBlock = 0;
							if ((groundAbove & BLOCK_INSIDE) != BLOCK_GROUND_STAMP)
								groundNewBlock += BLOCK_TOP;
							if ((groundBelow & BLOCK_INSIDE) != BLOCK_GROUND_STAMP)
								groundNewBlock += BLOCK_BOTTOM;
							if ((groundLeft & BLOCK_INSIDE) != BLOCK_GROUND_STAMP)
								groundNewBlock += BLOCK_LEFT;
							if ((groundRight & BLOCK_INSIDE) != BLOCK_GROUND_STAMP)
								groundNewBlock += BLOCK_RIGHT;
							
							block = groundNewBlock;
							break;
						default:
							// Other stamps keep their mark, and their edges survive only when all
							// four or none are drawn.
							if ((block & BLOCK_OUTSIDE) != BLOCK_OUTLINED && (block & BLOCK_OUTSIDE) != 0)
								block &= BLOCK_INSIDE;
							break;
					}
					
					// Edge mirroring with cells already written: the left and upper neighbours
					// were set earlier in this row-major loop, so an edge drawn on either side of
					// a shared border ends up on both cells.
					if (c > 0)
					{
						int found = resultGrid.blockAt(c-1, r, false);
						if ((block & BLOCK_LEFT) == BLOCK_LEFT)
							resultGrid.setBlockAt(c-1, r, found | BLOCK_RIGHT);
						else if ((found & BLOCK_RIGHT) == BLOCK_RIGHT)
							block |= BLOCK_LEFT;
					}
					if (r > 0)
					{
						int found = resultGrid.blockAt(c, r-1, false);
						if ((block & BLOCK_TOP) == BLOCK_TOP)
							resultGrid.setBlockAt(c, r-1, found | BLOCK_BOTTOM);
						else if ((found & BLOCK_BOTTOM) == BLOCK_BOTTOM)
							block |= BLOCK_TOP;
					}
					resultGrid.setBlockAt(c, r, block);
				}
			}			
		}
		else if (fromMode == OBTEDOR.SheetMode.Glyph)
		{
			if (toMode == OBTEDOR.SheetMode.Stamp)
			{
				resultGrid = InterpretGlyphsForStampConversion(rawGlyphs);
			}
		}
		
		return resultGrid;
	}
	
	/// <summary>
	/// Classifies every cell of the ground array and places the features marked inside cells onto
	/// the sheet. It mirrors edges, handles each inside mark in column-major order, then turns
	/// still-unknown slash regions into fire. Without stamps it infers ground from drawn edges
	/// through rounds of fills and row or column patterns; with stamps every remaining unknown cell
	/// becomes air. Returns whether any ground, lava, platform or platform-spike stamp was seen.
	/// </summary>
	protected static bool InterpretGroundAndSky(ref OBTEDOR.GlyphGrid glyphs, ref int[] ground, ref OBTEDOR.Sheet tiles, ref bool[,] boolGrid, int columns, int rows)
	{
        // Set by four stamp kinds only: ground, lava, platform and platform spike.
        bool hasPlatformStampsOrLava = false;

		for (int c = 0; c < columns; c++)
		for (int r = 0; r < rows; r++)
		{
			// Every cell is reset here, so callers may pass a freshly allocated array.
			ground[c + r * columns] = GROUND_UNKNOWN;
			
			// Every pair of orthogonal neighbours contains exactly one cell with an odd c + r, so
			// visiting only those cells covers each shared border once. Example: (2,3) handles its
			// borders with (1,3), (3,3), (2,2) and (2,4), whose sums are all even. These reads
			// have no bounds check and ask blockAt for cells outside the grid at the border.
			if ((c + r) % 2 == 1)
			{
				int block = glyphs.blockAt(c, r, false);
				int blockLeft = glyphs.blockAt(c-1, r, false);
				int blockRight = glyphs.blockAt(c+1, r, false);
				int blockUp = glyphs.blockAt(c, r-1, false);
				int blockDown = glyphs.blockAt(c, r+1, false);
				
				// Whichever side of the border holds the edge, the other side gets it too; the
				// cascade code later tests only the cell it stands on.
				if ((block & BLOCK_RIGHT) == BLOCK_RIGHT)
				{
					if ((blockRight & BLOCK_LEFT) != BLOCK_LEFT)
						glyphs.addEdgeAt(c+1, r, BLOCK_LEFT, false);
				}
				else
				{
					if ((blockRight & BLOCK_LEFT) == BLOCK_LEFT)
						glyphs.addEdgeAt(c, r, BLOCK_RIGHT, false);
				}

				if ((block & BLOCK_LEFT) == BLOCK_LEFT)
				{
					if ((blockLeft & BLOCK_RIGHT) != BLOCK_RIGHT)
						glyphs.addEdgeAt(c-1, r, BLOCK_RIGHT, false);
				}
				else
				{
					if ((blockLeft & BLOCK_RIGHT) == BLOCK_RIGHT)
						glyphs.addEdgeAt(c, r, BLOCK_LEFT, false);
				}
				
				if ((block & BLOCK_BOTTOM) == BLOCK_BOTTOM)
				{
					if ((blockDown & BLOCK_TOP) != BLOCK_TOP)
						glyphs.addEdgeAt(c, r+1, BLOCK_TOP, false);
				}
				else
				{
					if ((blockDown & BLOCK_TOP) == BLOCK_TOP)
						glyphs.addEdgeAt(c, r, BLOCK_BOTTOM, false);
				}
				
				if ((block & BLOCK_TOP) == BLOCK_TOP)
				{
					if ((blockUp & BLOCK_BOTTOM) != BLOCK_BOTTOM)
						glyphs.addEdgeAt(c, r-1, BLOCK_BOTTOM, false);
				}
				else
				{
					if ((blockUp & BLOCK_BOTTOM) == BLOCK_BOTTOM)
						glyphs.addEdgeAt(c, r, BLOCK_TOP, false);
				}
			}
		}

		// Column is the outer loop and row the inner. When a cell is reached, every cell of
		// earlier columns and the cells above it in its own column have already been handled. The
		// spring searches and the portal pair below depend on this.
		for (int c = 0; c < columns; c++)
		for (int r = 0; r < rows; r++)
		{
			int block = glyphs.blockAt(c, r, true);
			int insideMark = block & BLOCK_INSIDE;
			int outlines = block & BLOCK_OUTSIDE;
			
			// The cell is left UNKNOWN here; the inference below, or the final fill to air,
			// decides it.
			if (insideMark == 0)			// definitely air
				continue;
			else if (insideMark == BLOCK_GROUND_STAMP)
			{
                hasPlatformStampsOrLava = true;
				// Stamped ground is final, because the presence of a stamp switches off the
				// edge-based inference.
				ground[c + r * columns] = GROUND_GROUND;
			}
			else if (insideMark == BLOCK_LAVA_STAMP)
			{
                hasPlatformStampsOrLava = true;
			}
			else if (insideMark == BLOCK_PLATFORM_STAMP)
			{
                hasPlatformStampsOrLava = true;
				// The tile kind depends only on whether the left and right neighbours are platform
				// or platform-spike stamps. The cell's ground state stays UNKNOWN and becomes air
				// at the end.
				int left = glyphs.blockAt(c-1, r, false);
				int right = glyphs.blockAt(c+1, r, false);
				if ((left & BLOCK_INSIDE) == BLOCK_PLATFORM_SPIKE || (left & BLOCK_INSIDE) == BLOCK_PLATFORM_STAMP)
				{
					if ((right & BLOCK_INSIDE) == BLOCK_PLATFORM_SPIKE || (right & BLOCK_INSIDE) == BLOCK_PLATFORM_STAMP)
						tiles.SetTileAtColumnRow(OBTEDOR.Tile.Platform_Middle, c, r);
					else
						tiles.SetTileAtColumnRow(OBTEDOR.Tile.Platform_Left, c, r);
				}
				else
				{
					if ((right & BLOCK_INSIDE) == BLOCK_PLATFORM_SPIKE || (right & BLOCK_INSIDE) == BLOCK_PLATFORM_STAMP)
						tiles.SetTileAtColumnRow(OBTEDOR.Tile.Platform_Right, c, r);
					else
						tiles.SetTileAtColumnRow(OBTEDOR.Tile.Platform_Point, c, r);
				}
			}
			else if (insideMark == BLOCK_PLATFORM_SPIKE)
			{
                hasPlatformStampsOrLava = true;
				// Same choice as for platforms, using the SpikeBelow tile variants.
				int left = glyphs.blockAt(c-1, r, false);
				int right = glyphs.blockAt(c+1, r, false);
				if ((left & BLOCK_INSIDE) == BLOCK_PLATFORM_SPIKE || (left & BLOCK_INSIDE) == BLOCK_PLATFORM_STAMP)
				{
					if ((right & BLOCK_INSIDE) == BLOCK_PLATFORM_SPIKE || (right & BLOCK_INSIDE) == BLOCK_PLATFORM_STAMP)
						tiles.SetTileAtColumnRow(OBTEDOR.Tile.Platform_Middle_SpikeBelow, c, r);
					else
						tiles.SetTileAtColumnRow(OBTEDOR.Tile.Platform_Left_SpikeBelow, c, r);
				}
				else
				{
					if ((right & BLOCK_INSIDE) == BLOCK_PLATFORM_SPIKE || (right & BLOCK_INSIDE) == BLOCK_PLATFORM_STAMP)
						tiles.SetTileAtColumnRow(OBTEDOR.Tile.Platform_Right_SpikeBelow, c, r);
					else
						tiles.SetTileAtColumnRow(OBTEDOR.Tile.Platform_Point_SpikeBelow, c, r);
				}
			}
			else if (insideMark == BLOCK_DOUBLE_VERTICAL)		// temporarily solid
			{
				// A DOUBLE_VERTICAL region closed off by edges becomes hidden wall tiles counted
				// as temporary ground. An open one turns this cell into a minor key and spreads
				// air from it. A cell that an earlier fill already made air just gets a minor key.
				if (ground[c + r * columns] == GROUND_UNKNOWN)
				{
					clearBoolGrid(ref boolGrid, columns+2, rows+2);
					OBTEDOR.GridRectangle boundingBox = new OBTEDOR.GridRectangle(c, r, 1, 1);
					bool centered = scanForSurroundedMark(BLOCK_DOUBLE_VERTICAL, c, r, columns, rows, ref boolGrid, ref glyphs, ref boundingBox);
					if (centered)
					{
						for (int y = boundingBox.origin.row; y < boundingBox.origin.row + boundingBox.size.rows; y++)
						for (int x = boundingBox.origin.column; x < boundingBox.origin.column + boundingBox.size.columns; x++)
						{
							if (boolGrid[x+1, y+1])
							{
								tiles.SetTileAtColumnRow(OBTEDOR.Tile.HiddenWall_Center, x, y);
								ground[x + y * columns] = GROUND_GROUND_TEMPORARILY;
							}
						}
					}
					else
					{
						tiles.addMinorKey(c, r);
						cascadeAir(ref glyphs, ref ground, c, r, columns, rows);
					}
				}
				else if (ground[c + r * columns] == GROUND_AIR)
					tiles.addMinorKey(c, r);
			}
			else if (insideMark == BLOCK_X)	// hazard spike
			{
				// A closed X region becomes exploding blocks counted as temporary ground. An open
				// X cell becomes a Spike_Point in air, oriented later by
				// InterpretGlyphs_HazardDirections.
				if (ground[c + r * columns] == GROUND_UNKNOWN)
				{
					clearBoolGrid(ref boolGrid, columns+2, rows+2);
					OBTEDOR.GridRectangle boundingBox = new OBTEDOR.GridRectangle(c, r, 1, 1);
					bool centered = scanForSurroundedMark(BLOCK_X, c, r, columns, rows, ref boolGrid, ref glyphs, ref boundingBox);
					if (centered)
					{
						tiles.AddExplodingBlocksForBoolGrid(boundingBox, boolGrid);
						SetGroundTypeForBoolGrid(ref glyphs, ref ground, GROUND_GROUND_TEMPORARILY, boundingBox, boolGrid, columns);
					}
					else
					{
						tiles.SetTileAtColumnRow(OBTEDOR.Tile.Spike_Point, c, r);
						cascadeAir(ref glyphs, ref ground, c, r, columns, rows);
					}
				}
				else if (ground[c + r * columns] == GROUND_AIR)
				{
					// An X cell already reached by an air fill becomes a spike unless an earlier
					// branch already gave it one.
					OBTEDOR.Tile currentTile = tiles.TileAtColumnRow(c, r);
					if (!OBTEDOR.Utilities.Tile_IsSpike(currentTile))
						tiles.SetTileAtColumnRow(OBTEDOR.Tile.Spike_Point, c, r);
				}
			}
			else if (insideMark == BLOCK_HORIZONTAL_MIDDLE)		// temporarily air
			{			
				// A closed region one column wide becomes a ladder, one row tall becomes monkey
				// bars, and anything larger a vine wall. A 1x1 region counts as one column wide
				// and gives a ladder.
				if (ground[c + r * columns] == GROUND_UNKNOWN)
				{
					clearBoolGrid(ref boolGrid, columns+2, rows+2);
					OBTEDOR.GridRectangle boundingBox = new OBTEDOR.GridRectangle(c, r, 1, 1);
					bool centered = scanForSurroundedMark(BLOCK_HORIZONTAL_MIDDLE, c, r, columns, rows, ref boolGrid, ref glyphs, ref boundingBox);
					if (centered)
					{
						if (boundingBox.size.columns == 1)
							tiles.AddLadderForBoolGrid(boundingBox, boolGrid);
						else if (boundingBox.size.rows == 1)
							tiles.AddMonkeyBarsForBoolGrid(boundingBox, boolGrid);
						else
							tiles.AddVineWallForBoolGrid(boundingBox, boolGrid);

						SetGroundTypeForBoolGrid(ref glyphs, ref ground, GROUND_AIR_TEMPORARILY, boundingBox, boolGrid, columns);
					}
					else
					{
						// An open cell becomes a single Ladder_Point without spreading air;
						// HORIZONTAL_MIDDLE also blocks cascadeAirRecurse.
						tiles.SetTileAtColumnRow(OBTEDOR.Tile.Ladder_Point, c, r);
						ground[c + r * columns] = GROUND_AIR_TEMPORARILY;
					}
				}
				else if (ground[c + r * columns] == GROUND_AIR)
				{
					// A cell already made air by a fill gets a Ladder_Point and becomes temporary
					// air, unless it already holds a ladder tile.
					OBTEDOR.Tile currentTile = tiles.TileAtColumnRow(c, r);
					if (!OBTEDOR.Utilities.Tile_IsLadder(currentTile))
					{
						tiles.SetTileAtColumnRow(OBTEDOR.Tile.Ladder_Point, c, r);
						ground[c + r * columns] = GROUND_AIR_TEMPORARILY;
					}
				}
			}
			else if (insideMark == BLOCK_PLUS)
			{
				if (outlines == BLOCK_OUTLINED)		// treasure chest
				{
					// The chest cell is marked temporary air, which keeps later fills out of it.
					tiles.addTreasureChest(c, r);
					ground[c + r * columns] = GROUND_AIR_TEMPORARILY;
					cascadeAirAroundIfPossible(ref glyphs, ref ground, c, r, columns, rows);
				}
				else				// coin
				{
					// A coin sits in open air, so air spreads from its cell.
					tiles.addCoin(c, r);
					cascadeAir(ref glyphs, ref ground, c, r, columns, rows);
				}
			}
			else if (insideMark == BLOCK_SOLID)
			{
				// A SOLID cell is a pickup: a 2x2 block gives a hero pickup, a vertical pair a
				// portal, and a single cell a power-up. The cell becomes temporary air at once, so
				// only the first visit claims it.
				if (ground[c + r * columns] == GROUND_UNKNOWN)
				{
					ground[c + r * columns] = GROUND_AIR_TEMPORARILY;
					
					// Rows are the inner loop, so the top cell of a pair is reached first. The
					// lower cell, by then temporary air, is skipped when its turn comes.
					int blockBelow = glyphs.blockAt(c, r+1, false);
					if ((blockBelow & BLOCK_INSIDE) == BLOCK_SOLID)
					{
						bool largePortal = false;
						int blockRight = glyphs.blockAt(c+1, r, false);
						if ((blockRight & BLOCK_INSIDE) == BLOCK_SOLID)
						{
							int blockRightBelow = glyphs.blockAt(c+1, r+1, false);
							if ((blockRightBelow & BLOCK_INSIDE) == BLOCK_SOLID)
								largePortal = true;
						}

						if (largePortal)
						{
							ground[c + r * columns] = GROUND_AIR_TEMPORARILY;
							ground[c + (r+1) * columns] = GROUND_AIR_TEMPORARILY;
							ground[c+1 + r * columns] = GROUND_AIR_TEMPORARILY;
							ground[c+1 + (r+1) * columns] = GROUND_AIR_TEMPORARILY;
							// Example: solids at (3,4), (4,4), (3,5) and (4,5) mark all four cells
							// and give one hero pickup at (3,5).
							tiles.addHeroPickup(c, r+1);
						}
						else
						{
							ground[c + (r+1) * columns] = GROUND_AIR_TEMPORARILY;
							// The portal goes on the lower cell, and the third argument is the
							// upper cell's array index; (3,4) on a 10-column sheet gives 3 + 4 *
							// 10 = 43.
							tiles.addPortal(c, r+1, c + r * columns);
						}
					}
					else
						tiles.addPowerUp(c, r);
				}
			}
			else if (insideMark == BLOCK_TINY_TUNNEL)
			{
				// Closed tunnel regions and open single cells both become temporary air without
				// spreading air around them.
				if (ground[c + r * columns] == GROUND_UNKNOWN)
				{
					clearBoolGrid(ref boolGrid, columns+2, rows+2);
					OBTEDOR.GridRectangle boundingBox = new OBTEDOR.GridRectangle(c, r, 1, 1);
					bool centered = scanForSurroundedMark(BLOCK_TINY_TUNNEL, c, r, columns, rows, ref boolGrid, ref glyphs, ref boundingBox);
					if (centered)
					{
						tiles.AddTunnelsForBoolGrid(boundingBox, boolGrid);
						SetGroundTypeForBoolGrid(ref glyphs, ref ground, GROUND_AIR_TEMPORARILY, boundingBox, boolGrid, columns);
					}
					else
					{
						tiles.SetTileAtColumnRow(OBTEDOR.Tile.Tunnel_Point, c, r);
						ground[c + r * columns] = GROUND_AIR_TEMPORARILY;
					}
				}
			}
			else if (insideMark == BLOCK_CHECKPOINT)
			{
				if (outlines == BLOCK_OUTLINED)		// snail
				{
					// As with the chest, the snail cell is taken out of the fills, and air spreads
					// from a neighbour only when no edge touches its corners.
					tiles.addWavingSnail(c, r);
					ground[c + r * columns] = GROUND_AIR_TEMPORARILY;
					cascadeAirAroundIfPossible(ref glyphs, ref ground, c, r, columns, rows);
				}
				else				// checkpoint
				{
					// A checkpoint sits in open air, so air spreads from its cell.
					tiles.addCheckpoint(c, r);
					cascadeAir(ref glyphs, ref ground, c, r, columns, rows);
				}
			}
			else if (insideMark == BLOCK_VERTICAL_MIDDLE)	// falling block
			{
				// There is no UNKNOWN check here: a falling block claims its cell even if an
				// earlier fill already classified it.
				ground[c + r * columns] = GROUND_GROUND_TEMPORARILY;
				tiles.SetTileAtColumnRow(OBTEDOR.Tile.Empty, c, r);
				tiles.addFallingBlock(c, r);
			}
			else if (insideMark == BLOCK_CARAT_UP || insideMark == BLOCK_CARAT_DOWN)
			{
				if (outlines == BLOCK_OUTLINED)			// jump-trigger spring
				{
					// An outlined up or down arrow is a spring launcher. It searches its column
					// for an arrow of the same kind that is not fully outlined. That cell's
					// distance becomes the launch distance, and its marker is cleared so
					// InterpretGlyphs_Moving does not read it. Without such an end marker the
					// distance stays DEFAULT_SPRING_LAUNCHER_DISTANCE.
					ground[c + r * columns] = GROUND_GROUND_TEMPORARILY;
					
					OBTEDOR.Direction dir = OBTEDOR.Direction.Direction_Up;
					int distance = DEFAULT_SPRING_LAUNCHER_DISTANCE;
					switch (insideMark)
					{
						case BLOCK_CARAT_UP:
						{
							dir = OBTEDOR.Direction.Direction_Up;
							// The upward search also stops at UNKNOWN cells, because the cells
							// above in this column were visited earlier. Example: an outlined
							// arrow at (5,8) and a plain up arrow at (5,3), with air between, give
							// distance 8 - 3 = 5.
							for (int i = r-1; i >= 0; i--)
							{
								int b = glyphs.blockAt(c, i, false);
								if ((b & BLOCK_INSIDE) == insideMark)
								{
									if ((b & BLOCK_OUTSIDE) != BLOCK_OUTLINED)
									{
										distance = r - i;
										glyphs.stampInsideBlockAt(c, i, 0);
									}
									break;
								}
								else if (ground[c + i*columns] == GROUND_GROUND || ground[c + i*columns] == GROUND_UNKNOWN)
									break;
							}
							break;
						}
						case BLOCK_CARAT_DOWN:
						{
							dir = OBTEDOR.Direction.Direction_Down;
							// The cells below have not been visited yet and are mostly still
							// UNKNOWN, so only GROUND stops this search.
							for (int i = r+1; i < rows; i++)
							{
								int b = glyphs.blockAt(c, i, false);
								if ((b & BLOCK_INSIDE) == insideMark)
								{
									if ((b & BLOCK_OUTSIDE) != BLOCK_OUTLINED)
									{
										distance = i - r;
										glyphs.stampInsideBlockAt(c, i, 0);
									}
									break;
								}
								else if (ground[c + i*columns] == GROUND_GROUND)
									break;
							}
							break;
						}
					}
					
					tiles.addSpringLauncher(c, r, dir, distance);
					// Clearing the spring's own marker keeps InterpretGlyphs_Moving from reading
					// it as a moving-platform arrow.
					glyphs.stampInsideBlockAt(c, r, 0);
				}
				else
					cascadeAir(ref glyphs, ref ground, c, r, columns, rows);
			}
			else if (insideMark == BLOCK_CARAT_LEFT || insideMark == BLOCK_CARAT_RIGHT)
			{
				// Left and right arrows are grouped into regions. A region one column wide is a
				// spring when outlined, and otherwise plain air. A wider region is split row by
				// row into runs of flagged cells; each run becomes a treadmill, or a spring if it
				// is one cell long.
				if (ground[c + r * columns] == GROUND_UNKNOWN)
				{
					clearBoolGrid(ref boolGrid, columns+2, rows+2);
					OBTEDOR.GridRectangle boundingBox = new OBTEDOR.GridRectangle(c, r, 1, 1);
					// The arrow value itself is the mark, so left and right arrows never join one
					// region.
					bool centered = scanForSurroundedMark(insideMark, c, r, columns, rows, ref boolGrid, ref glyphs, ref boundingBox);
					if (centered)
					{
						if (boundingBox.size.columns == 1)
						{
							if (outlines == BLOCK_OUTLINED)			// jump-trigger spring
							{
								ground[c + r * columns] = GROUND_GROUND_TEMPORARILY;
								
								OBTEDOR.Direction dir = OBTEDOR.Direction.Direction_Up;
								int distance = DEFAULT_SPRING_LAUNCHER_DISTANCE;
								switch (insideMark)
								{
									case BLOCK_CARAT_LEFT:
									{
										dir = OBTEDOR.Direction.Direction_Left;
										// Cells to the left were handled earlier in the loop, so
										// UNKNOWN stops this search. Cells to the right are mostly
										// unvisited, and only GROUND stops the rightward search.
										for (int i = c-1; i >= 0; i--)
										{
											int b = glyphs.blockAt(i, r, false);
											if ((b & BLOCK_INSIDE) == insideMark)
											{
												if ((b & BLOCK_OUTSIDE) != BLOCK_OUTLINED)
												{
													distance = c - i;
													glyphs.stampInsideBlockAt(i, r, 0);
												}
												break;
											}
											else if (ground[i + r*columns] == GROUND_GROUND || ground[i + r*columns] == GROUND_UNKNOWN)
												break;
										}
										break;
									}
									case BLOCK_CARAT_RIGHT:
									{
										dir = OBTEDOR.Direction.Direction_Right;
										for (int i = c+1; i < columns; i++)
										{
											int b = glyphs.blockAt(i, r, false);
											if ((b & BLOCK_INSIDE) == insideMark)
											{
												if ((b & BLOCK_OUTSIDE) != BLOCK_OUTLINED)
												{
													glyphs.stampInsideBlockAt(i, r, 0);
													distance = i - c;
												}
												break;
											}
											else if (ground[i + r*columns] == GROUND_GROUND)
												break;
										}
										break;
									}
								}
								
								tiles.addSpringLauncher(c, r, dir, distance);
								glyphs.stampInsideBlockAt(c, r, 0);
							}
							else
								cascadeAir(ref glyphs, ref ground, c, r, columns, rows);
						}
						else
						{
							// Each flagged cell loses its marker and becomes temporary ground. A
							// run ends at an unflagged cell or at the right side of the box.
							OBTEDOR.Direction treadmillMove = (insideMark == BLOCK_CARAT_LEFT) ? OBTEDOR.Direction.Direction_Left : OBTEDOR.Direction.Direction_Right;
							for (int rr = boundingBox.origin.row; rr < boundingBox.origin.row + boundingBox.size.rows; rr++)
							{
								int start = -1;
								int end = -1;
								for (int cc = boundingBox.origin.column; cc < boundingBox.origin.column + boundingBox.size.columns; cc++)
								{
									if (boolGrid[cc+1, rr+1])
									{
										end = cc;
										if (start == -1)
											start = cc;
										glyphs.stampInsideBlockAt(cc, rr, 0);
										ground[cc + rr * columns] = GROUND_GROUND_TEMPORARILY;
									}
									else if (start >= 0)
									{
										// A run of one cell is a spring at that column; a longer
										// run is a treadmill of length end - start + 1. Example:
										// cells 2..5 give a treadmill of 4 starting at column 2.
										if (start == end)
										{
											OBTEDOR.Direction dir = OBTEDOR.Direction.Direction_Up;
											int distance = DEFAULT_SPRING_LAUNCHER_DISTANCE;
											switch (insideMark)
											{
												case BLOCK_CARAT_LEFT:
												{
													dir = OBTEDOR.Direction.Direction_Left;
													for (int i = start-1; i >= 0; i--)
													{
														int b = glyphs.blockAt(i, r, false);
														if ((b & BLOCK_INSIDE) == insideMark)
														{
															if ((b & BLOCK_OUTSIDE) != BLOCK_OUTLINED)
															{
																distance = c - i;
																glyphs.stampInsideBlockAt(i, r, 0);
															}
															break;
														}
														else if (ground[i + r*columns] == GROUND_GROUND || ground[i + r*columns] == GROUND_UNKNOWN)
															break;
													}
													break;
												}
												case BLOCK_CARAT_RIGHT:
												{
													dir = OBTEDOR.Direction.Direction_Right;
													for (int i = start+1; i < columns; i++)
													{
														int b = glyphs.blockAt(i, r, false);
														if ((b & BLOCK_INSIDE) == insideMark)
														{
															if ((b & BLOCK_OUTSIDE) != BLOCK_OUTLINED)
															{
																distance = i - c;
																glyphs.stampInsideBlockAt(i, r, 0);
															}
															break;
														}
														else if (ground[i + r*columns] == GROUND_GROUND)
															break;
													}
													break;
												}
											}
											
											tiles.addSpringLauncher(start, rr, dir, distance);
											glyphs.stampInsideBlockAt(c, r, 0);
										}
										else
											tiles.addTreadmill(start, rr, end - start + 1, treadmillMove);
										// Reset so the next flagged cell in this row starts a new
										// run.
										start = -1;
									}
								}
								// Closes a run that reaches the right side of the box.
								if (start >= 0)
								{
									if (start == end)
									{
										OBTEDOR.Direction dir = OBTEDOR.Direction.Direction_Up;
										int distance = DEFAULT_SPRING_LAUNCHER_DISTANCE;
										switch (insideMark)
										{
											case BLOCK_CARAT_LEFT:
											{
												dir = OBTEDOR.Direction.Direction_Left;
												for (int i = start-1; i >= 0; i--)
												{
													int b = glyphs.blockAt(i, r, false);
													if ((b & BLOCK_INSIDE) == insideMark)
													{
														if ((b & BLOCK_OUTSIDE) != BLOCK_OUTLINED)
														{
															distance = c - i;
															glyphs.stampInsideBlockAt(i, r, 0);
														}
														break;
													}
													else if (ground[i + r*columns] == GROUND_GROUND || ground[i + r*columns] == GROUND_UNKNOWN)
														break;
												}
												break;
											}
											case BLOCK_CARAT_RIGHT:
											{
												dir = OBTEDOR.Direction.Direction_Right;
												for (int i = start+1; i < columns; i++)
												{
													int b = glyphs.blockAt(i, r, false);
													if ((b & BLOCK_INSIDE) == insideMark)
													{
														if ((b & BLOCK_OUTSIDE) != BLOCK_OUTLINED)
														{
															distance = i - c;
															glyphs.stampInsideBlockAt(i, r, 0);
														}
														break;
													}
													else if (ground[i + r*columns] == GROUND_GROUND)
														break;
												}
												break;
											}
										}
										
										tiles.addSpringLauncher(start, rr, dir, distance);
									}
									else
										tiles.addTreadmill(start, rr, end - start + 1, treadmillMove);
									start = -1;
								}
							}
						}
					}
					else
					{
						// An open horizontal arrow spreads air, and its marker stays for
						// InterpretGlyphs_Moving.
						cascadeAir(ref glyphs, ref ground, c, r, columns, rows);
					}
				}
				else if (outlines == BLOCK_OUTLINED)			// jump-trigger spring
				{
					// The cell was already classified, so only an outlined arrow matters here; it
					// becomes a spring as in the branches above. A plain arrow keeps its marker
					// for InterpretGlyphs_Moving.
					ground[c + r * columns] = GROUND_GROUND_TEMPORARILY;
					
					OBTEDOR.Direction dir = OBTEDOR.Direction.Direction_Up;
					int distance = DEFAULT_SPRING_LAUNCHER_DISTANCE;
					switch (insideMark)
					{
						case BLOCK_CARAT_LEFT:
						{
							dir = OBTEDOR.Direction.Direction_Left;
							for (int i = c-1; i >= 0; i--)
							{
								int b = glyphs.blockAt(i, r, false);
								if ((b & BLOCK_INSIDE) == insideMark)
								{
									if ((b & BLOCK_OUTSIDE) != BLOCK_OUTLINED)
									{
										distance = c - i;
										glyphs.stampInsideBlockAt(i, r, 0);
									}
									break;
								}
								else if (ground[i + r*columns] == GROUND_GROUND || ground[i + r*columns] == GROUND_UNKNOWN)
									break;
							}
							break;
						}
						case BLOCK_CARAT_RIGHT:
						{
							dir = OBTEDOR.Direction.Direction_Right;
							for (int i = c+1; i < columns; i++)
							{
								int b = glyphs.blockAt(i, r, false);
								if ((b & BLOCK_INSIDE) == insideMark)
								{
									if ((b & BLOCK_OUTSIDE) != BLOCK_OUTLINED)
									{
										distance = i - c;
										glyphs.stampInsideBlockAt(i, r, 0);
									}
									break;
								}
								else if (ground[i + r*columns] == GROUND_GROUND)
									break;
							}
							break;
						}
					}
					
					tiles.addSpringLauncher(c, r, dir, distance);
					glyphs.stampInsideBlockAt(c, r, 0);
				}
			}
			else if (ground[c + r * columns] == GROUND_UNKNOWN && outlines == 0 && (insideMark == BLOCK_SLASH || insideMark == BLOCK_BACKSLASH))
			{
				// A lone SLASH or BACKSLASH, with no edges and no neighbour carrying the same
				// mark, marks open sky: the cell becomes air and air spreads into its four
				// neighbours. A cell with a same-mark neighbour is skipped and left for the fire
				// pass below.
				if (insideMark == BLOCK_SLASH || insideMark == BLOCK_BACKSLASH)
				{
					int spikeCheck = glyphs.blockAt(c-1, r, false);
					if ((spikeCheck & BLOCK_INSIDE) == insideMark)
						continue;
					
					spikeCheck = glyphs.blockAt(c+1, r, false);
					if ((spikeCheck & BLOCK_INSIDE) == insideMark)
						continue;
					
					spikeCheck = glyphs.blockAt(c, r-1, false);
					if ((spikeCheck & BLOCK_INSIDE) == insideMark)
						continue;
					
					spikeCheck = glyphs.blockAt(c, r+1, false);
					if ((spikeCheck & BLOCK_INSIDE) == insideMark)
						continue;
				}
				
				// The cell itself is set directly and the fill starts from each neighbour; with no
				// edges, all four sides are open.
				ground[c + r * columns] = GROUND_AIR;
				
				if (c > 0)
					cascadeAir(ref glyphs, ref ground, c-1, r, columns, rows);
				if (c+1 < columns)
					cascadeAir(ref glyphs, ref ground, c+1, r, columns, rows);
				if (r > 0)
					cascadeAir(ref glyphs, ref ground, c, r-1, columns, rows);
				if (r+1 < rows)
					cascadeAir(ref glyphs, ref ground, c, r+1, columns, rows);
			}
		}
		
		// Fire pass: a SLASH or BACKSLASH cell still UNKNOWN after the mark pass starts an air
		// fill, then a Fire_Point fill over the same open region, which sets those cells to
		// GROUND_HAZARD.
		for (int c = 0; c < columns; c++)
		for (int r = 0; r < rows; r++)
		{
			if (ground[c + r * columns] == GROUND_UNKNOWN)
			{
				int block = glyphs.blockAt(c, r, false);
				int insideMark = (block & BLOCK_INSIDE);
				if (insideMark == BLOCK_SLASH || insideMark == BLOCK_BACKSLASH)
				{
					cascadeAir(ref glyphs, ref ground, c, r, columns, rows);
					cascadeHazard(ref glyphs, ref ground, ref tiles, OBTEDOR.Tile.Fire_Point, c, r, columns, rows);
				}
			}
		}

        // Ground inference for glyph-only sheets. Each round seeds ground from edges that face
        // known air, tries fallback row and column patterns when nothing was seeded, then spreads
        // air back across edges that face ground. The loop ends when progress, the count of
        // UNKNOWN cells not used as seeds, is 0 or equals the previous round's count.
        if (!hasPlatformStampsOrLava)
        {
            // flood fill ground bits
            bool stillProgressing = false;
            int previousProgress = -1;
            int progress = 0;
            // previousProgress starts at -1, so the first round always runs.
            while (previousProgress != progress)
            {
                previousProgress = progress;
                progress = 0;
            
                bool cascadedGround = false;
                for (int r = 0; r < rows; r++)
                for (int c = 0; c < columns; c++)
                {
                    // Only left and right edges against air seed ground here. A top edge under air
                    // is not a seed; CheckForPlatformAbove later reads such edges as platforms.
                    if (ground[c + r * columns] == GROUND_UNKNOWN)
                    {
                        int block = glyphs.blockAt(c, r, true);
            
                        if ((block & BLOCK_LEFT) == BLOCK_LEFT && c > 0 && ground[c-1 + r * columns] == GROUND_AIR)
                            cascadedGround |= cascadeGround(ref glyphs, ref ground, c, r, columns, rows);
                        else if ((block & BLOCK_RIGHT) == BLOCK_RIGHT && c+1 < columns && ground[c+1 + r * columns] == GROUND_AIR)
                            cascadedGround |= cascadeGround(ref glyphs, ref ground, c, r, columns, rows);
                        else
                            progress++;
                        
                        if (cascadedGround)
                            stillProgressing = true;
                    }
                }
            
                // Fallback 1 takes the first row, other than the top and bottom rows, in which
                // every cell is UNKNOWN, has a top edge and has air above, and fills it as ground
                // from column 0.
                if (!cascadedGround)
                {
                    bool cascadedLeft = false;
                    for (int r = 1; r < rows-1 && !cascadedLeft; r++)
                    {
                        bool possibleLeftWall = true;
                        for (int c = 0; c < columns; c++)
                        {
                            if (ground[c + r * columns] != GROUND_UNKNOWN || ground[c + (r-1) * columns] != GROUND_AIR || (glyphs.blockAt(c, r, false) & BLOCK_TOP) != BLOCK_TOP)
                            {
                                possibleLeftWall = false;
                                break;
                            }
                        }
                        
                        if (possibleLeftWall)
                        {
                            cascadedGround |= cascadeGround(ref glyphs, ref ground, 0, r, columns, rows);
                            break;
                        }
                    }
                    
                    if (cascadedGround)
                        stillProgressing = true;
                }
                
                // Fallback 2 looks for a horizontal band. A candidate row is all UNKNOWN, each
                // cell's only side or top edge is TOP (end cells may add their outer side), and
                // every cell or no cell has a bottom edge. If every cell does, that row alone is
                // ground. Otherwise later rows are read until one whose cells all have bottom
                // edges, and rows firstR..r1 become ground. Example (TEST6): top edges on row 4
                // and bottom edges on row 6 of a 10x10 sheet make rows 4 to 6 ground.
                if (!cascadedGround)
                {
                    bool cascadedVerticalWall = false;
                    for (int r = 1; r < rows-1 && !cascadedVerticalWall; r++)
                    {
                        bool isHorizontalGround = true;
                        bool isVerticalWall = true;
                        bool hasLeftRight = false;
                        bool allLeftRight = true;
                        for (int c = 0; c < columns; c++)
                        {
                            if (ground[c + r * columns] != GROUND_UNKNOWN)
                            {
                                isHorizontalGround = false;
                                break;
                            }
                            
                            int block = glyphs.blockAt(c, r, true) & BLOCK_OUTSIDE;
                            // block & 7 keeps LEFT, RIGHT and TOP; the block & 11 test further
                            // down keeps LEFT, RIGHT and BOTTOM.
                            if ((block & 7) != BLOCK_TOP && (!(c == 0 && (block & 7) == (BLOCK_TOP|BLOCK_LEFT))) && (!(c == columns-1 && (block & 7) == (BLOCK_TOP|BLOCK_RIGHT))))
                            {
                                allLeftRight = false;
                                break;
                            }
                            
                            if ((block & BLOCK_BOTTOM) != BLOCK_BOTTOM)
                                isVerticalWall = false;
                            else
                                hasLeftRight = true;
                        }
                        
                        if (isHorizontalGround && allLeftRight && isVerticalWall == hasLeftRight)
                        {
                            int firstR = r;
                            if (isVerticalWall)
                            {
                                for (int c = 0; c < columns; c++)
                                    ground[c + r * columns] = GROUND_GROUND;
        
                                cascadedVerticalWall = true;
                                break;
                            }
                            else
                            {
                                for (int r1 = firstR + 1; r1 < rows-1; r1++)
                                {
                                    isVerticalWall = true;
                                    isHorizontalGround = true;
                                    
                                    for (int c = 0; c < columns; c++)
                                    {
                                        if (ground[c + r1 * columns] != GROUND_UNKNOWN)
                                        {
                                            isHorizontalGround = false;
                                            break;
                                        }

                                        int block = glyphs.blockAt(c, r1, true) & BLOCK_OUTSIDE;
                                        // A bare cell, or one with only its outer side edge at the
                                        // sheet border, is an inner-row cell of the band and keeps
                                        // the band open.
                                        if (block == 0 || (c == 0 && block == 1) || (c == columns-1 && block == 2))
                                            isVerticalWall = false;
                                        else if ((block & 11) != BLOCK_BOTTOM)
                                        {
                                            if (!(c == 0 && (block & 11) == (BLOCK_BOTTOM|BLOCK_LEFT)) && !(c == columns-1 && (block & 11) == (BLOCK_BOTTOM|BLOCK_RIGHT)))
                                            {
                                                isHorizontalGround = false;
                                                break;
                                            }
                                        }
                                    }
                                    
                                    if (!isHorizontalGround)
                                        break;
                                        
                                    if (isVerticalWall)
                                    {
                                        for (int rr = firstR; rr <= r1; rr++)
                                        for (int c = 0; c < columns; c++)
                                            ground[c + rr * columns] = GROUND_GROUND;
                                            
                                        cascadedVerticalWall = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    
                    // Fallback 3: the last row has no row below to carry a bottom edge. A bottom
                    // row in which every cell has a top edge, plus at most its outer side edge at
                    // the borders, is taken as ground.
                    if (!cascadedVerticalWall)
                    {
                        int r = rows-1;
                        {
                            bool isHorizontalGround = true;
                            for (int c = 0; c < columns; c++)
                            {
                                if (ground[c + r * columns] != GROUND_UNKNOWN)
                                {
                                    isHorizontalGround = false;
                                    break;
                                }
                                
                                int block = glyphs.blockAt(c, r, true) & BLOCK_OUTSIDE;
                                if (block == 0 || (c == 0 && block == 1) || (c == columns-1 && block == 2))
                                {
                                    isHorizontalGround = false;
                                    break;
                                }
                                else if ((block & 7) != BLOCK_TOP)
                                {
                                    if (!(c == 0 && (block & 7) == (BLOCK_TOP|BLOCK_LEFT)) && !(c == columns-1 && (block & 7) == (BLOCK_TOP|BLOCK_RIGHT)))
                                    {
                                        isHorizontalGround = false;
                                        break;
                                    }
                                }
                            }
                            
                            if (isHorizontalGround)
                            {
                                for (int c = 0; c < columns; c++)
                                    ground[c + r * columns] = GROUND_GROUND;
                                  
                                cascadedVerticalWall = true;
                            }
                        }
                    }
                    
                    // A filled band counts as progress, so the round is not mistaken for a stalled
                    // one.
                    if (cascadedVerticalWall)
                    {
                        stillProgressing = true;
                        cascadedGround = true;
                        progress++;
                    }
                    
                    // Fallback 4: a block of UNKNOWN cells, closed by a top edge on its first row
                    // and a bottom edge on its last, becomes ground when it lies between hazard or
                    // hidden-wall cells on the left and on the right.
                    if (!cascadedVerticalWall)
                    {
                        bool cascadedMiddleVertical = false;
                     
                        for (int c = 1; c < columns-1 && !cascadedMiddleVertical; c++)
                        {
                            int startR = -1;
                            int endR = -1;
                            for (int r = 0; r < rows; r++)
                            {
                                if (ground[c + r * columns] == GROUND_UNKNOWN)
                                {
                                    // The left bound is GROUND_HAZARD or a hidden wall, meaning
                                    // temporary ground with a HiddenWall_Center tile. startR takes
                                    // the first such row with a top edge, and endR the first row
                                    // from there on with a bottom edge.
                                    if (ground[c-1 + r * columns] == GROUND_HAZARD || (ground[c-1 + r * columns] == GROUND_GROUND_TEMPORARILY && tiles.TileAtColumnRow(c-1, r) == OBTEDOR.Tile.HiddenWall_Center))
                                    {
                                        int block = glyphs.blockAt(c, r, true);
                                    
                                        if (startR == -1 && (block & BLOCK_TOP) == BLOCK_TOP)
                                            startR = r;
                                        if (startR != -1 && (block & BLOCK_BOTTOM) == BLOCK_BOTTOM)
                                            endR = r;
                                    }
                                }
                                else
                                {
                                    startR = -1;
                                    endR = -1;
                                }
                                    
                                if (endR != -1)
                                {
                                    // The scan runs right from c + 1. Cells must be UNKNOWN with
                                    // the expected top and bottom edges, and newColumnEnd stops at
                                    // the first column whose right neighbour on row startR is a
                                    // hazard or hidden wall. A bound found first on another row,
                                    // or a missing bound at that column, aborts the scan.
                                    int newColumnEnd = columns-2;
                                    bool abortRightScan = false;
                                    for (int columnScanLoc = c+1; columnScanLoc <= newColumnEnd; columnScanLoc++)
                                    {
                                        for (int rowScanLoc = startR; rowScanLoc <= endR; rowScanLoc++)
                                        {
                                            if (ground[columnScanLoc + rowScanLoc * columns] == GROUND_UNKNOWN)
                                            {
                                                int blockScan = glyphs.blockAt(columnScanLoc, rowScanLoc, true);
                                                
                                                if (rowScanLoc == startR && (blockScan & BLOCK_TOP) != BLOCK_TOP)
                                                    abortRightScan = true;
                                                if (rowScanLoc == endR && (blockScan & BLOCK_BOTTOM) != BLOCK_BOTTOM)
                                                    abortRightScan = true;
                                                if (rowScanLoc != startR && rowScanLoc != endR && (blockScan & (BLOCK_TOP|BLOCK_BOTTOM)) != 0)
                                                    abortRightScan = true;
                                            
                                                if (ground[columnScanLoc+1 + rowScanLoc * columns] == GROUND_HAZARD || (ground[columnScanLoc+1 + rowScanLoc * columns] == GROUND_GROUND_TEMPORARILY && tiles.TileAtColumnRow(columnScanLoc+1, rowScanLoc) == OBTEDOR.Tile.HiddenWall_Center))
                                                {
                                                    if (newColumnEnd != columnScanLoc)
                                                    {
                                                        if (rowScanLoc == startR)
                                                            newColumnEnd = columnScanLoc;
                                                        else
                                                            abortRightScan = true;
                                                    }
                                                }
                                                else if (newColumnEnd == columnScanLoc)
                                                    abortRightScan = true;
                                            }
                                            else
                                                abortRightScan = true;
                                            
                                            if (abortRightScan)
                                                break;
                                        }
                                        
                                        if (abortRightScan)
                                            break;
                                    }
                                    
                                    if (abortRightScan)
                                    {
                                        startR = -1;
                                        endR = -1;
                                        newColumnEnd = -1;
                                    }
                                    else if (newColumnEnd != -1)
                                    {
                                        // Example: on a 5-column sheet with lava in columns 0 and
                                        // 4, and cells 1..3 of rows 2..3 edged on top and bottom,
                                        // columns 1 to 3 of both rows become ground.
                                        for (int columnScanLoc = c; columnScanLoc <= newColumnEnd; columnScanLoc++)
                                            for (int rowScanLoc = startR; rowScanLoc <= endR; rowScanLoc++)
                                            ground[columnScanLoc + rowScanLoc * columns] = GROUND_GROUND;
        
        
                                        cascadedMiddleVertical = true;
                                        cascadedGround = true;
                                        break;
                                    }
                                }
                                
                                if (cascadedMiddleVertical)
                                    break;
                            }
                            
                            if (cascadedMiddleVertical)
                                break;
                        }
                    }
                }
                
                // Air pass: an UNKNOWN cell with an edge facing a GROUND neighbour seeds an air
                // fill; the sides are tried in the order top, left, bottom, right.
                for (int r = 0; r < rows; r++)
                for (int c = 0; c < columns; c++)
                {
                    if (ground[c + r * columns] == GROUND_UNKNOWN)
                    {
                        int block = glyphs.blockAt(c, r, true);
            
                        if ((block & BLOCK_TOP) == BLOCK_TOP && r > 0 && ground[c + (r-1) * columns] == GROUND_GROUND)
                            cascadedGround |= cascadeAir(ref glyphs, ref ground, c, r, columns, rows);
                        else if ((block & BLOCK_LEFT) == BLOCK_LEFT && c > 0 && ground[c-1 + r * columns] == GROUND_GROUND)
                            cascadedGround |= cascadeAir(ref glyphs, ref ground, c, r, columns, rows);
                        else if ((block & BLOCK_BOTTOM) == BLOCK_BOTTOM && r+1 < rows && ground[c + (r+1) * columns] == GROUND_GROUND)
                            cascadedGround |= cascadeAir(ref glyphs, ref ground, c, r, columns, rows);
                        else if ((block & BLOCK_RIGHT) == BLOCK_RIGHT && c+1 < columns && ground[c+1 + r * columns] == GROUND_GROUND)
                            cascadedGround |= cascadeAir(ref glyphs, ref ground, c, r, columns, rows);
                        else
                            progress++;
                    }
                }
                
                if (cascadedGround)
                    stillProgressing = true;
                
                // No UNKNOWN cell is left apart from those that seeded fills, so the inference
                // stops.
                if (progress == 0)
                    break;
                
                // Stalled round: the first UNKNOWN cell in row-major order gets an air fill, and
                // progress is raised by one so the round counts as changed.
                if (previousProgress == progress)
                {
                    bool stillCascading = false;
                    for (int r = 0; r < rows; r++)
                    for (int c = 0; c < columns && !stillCascading; c++)
                        if (ground[c + r * columns] == GROUND_UNKNOWN)
                        {
                            cascadeAir(ref glyphs, ref ground, c, r, columns, rows);
                            progress++;
                            stillCascading = true;
                            stillProgressing = true;
                        }
                }
            }
            
            // Final fallback, used when no round changed anything: a band read from the bottom up.
            // A candidate row is all UNKNOWN with bottom edges, at most an outer side edge at the
            // borders, and a top edge on every cell or on none. With top edges on all cells it
            // becomes ground alone. Otherwise rows above are read until one with top edges on
            // every cell, and the rows between become ground.
            if (!stillProgressing)
            {
                bool cascadedRight = false;
                for (int r = rows-1; r > 0 && !cascadedRight; r--)
                {
                    bool possibleRightWall = true;
                    bool isHorizontalGround = true;
                    bool hasRight = false;
                    bool allRight = true;
                    for (int c = 0; c < columns; c++)
                    {
                        if (ground[c + r * columns] != GROUND_UNKNOWN)
                        {
                            possibleRightWall = false;
                            break;
                        }
                        int block = glyphs.blockAt(c, r, true) & BLOCK_OUTSIDE;
                        if ((block & 11) != BLOCK_BOTTOM && !(c == 0 && (block & 11) == (BLOCK_BOTTOM|BLOCK_LEFT)) && !(c == columns-1 && (block & 11) == (BLOCK_BOTTOM|BLOCK_RIGHT)))
                        {
                            allRight = false;
                            break;
                        }
                        if ((block & BLOCK_TOP) != BLOCK_TOP)
                            isHorizontalGround = false;
                        else
                            hasRight = true;
                    }
                    
                    if (possibleRightWall && allRight && isHorizontalGround == hasRight)
                    {
                        int firstR = r;
                        if (hasRight)
                        {
                            for (int c = 0; c < columns; c++)
                                ground[c + r * columns] = GROUND_GROUND;
    
                            cascadedRight = true;
                            break;
                        }
                        else
                        {
                            for (int r1 = firstR - 1; r1 > 0; r1--)
                            {
                                hasRight = true;
                                possibleRightWall = true;
                                for (int c = 0; c < columns; c++)
                                {
                                    if (ground[c + r1 * columns] != GROUND_UNKNOWN)
                                    {
                                        possibleRightWall = false;
                                        break;
                                    }
                                    int block = glyphs.blockAt(c, r1, true) & BLOCK_OUTSIDE;
                                    if (block == 0 || (c == 0 && block == 1) || (c == columns-1 && block == 2))
                                        hasRight = false;
                                    else if ((block & 7) != BLOCK_TOP)
                                    {
                                        if (!(c == 0 && (block & 7) == (BLOCK_TOP|BLOCK_LEFT)) && !(c == columns-1 && (block & 7) == (BLOCK_TOP|BLOCK_RIGHT)))
                                        {
                                            possibleRightWall = false;
                                            break;
                                        }
                                    }
                                }
                                
                                if (!possibleRightWall)
                                    break;
                                    
                                if (hasRight)
                                {
                                    for (int rr = r1; rr <= firstR; rr++)
                                    for (int c = 0; c < columns; c++)
                                        ground[c + rr * columns] = GROUND_GROUND;
                                        
                                    cascadedRight = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                
                if (cascadedRight)
                {
                    stillProgressing = true;
                    progress++;
                }
            }
        }
        else
        {
            // With stamps, edges are not used to infer ground: whatever no stamp or feature
            // claimed becomes air.
            for (int r = 0; r < rows; r++)
	        for (int c = 0; c < columns; c++)
            {
                if (ground[c + r * columns] == GROUND_UNKNOWN)
                    ground[c + r * columns] = GROUND_AIR;
            }
        }
		
		return hasPlatformStampsOrLava;
	}
	
	/// <summary>
	/// Glyph-to-stamp conversion. It runs the ground pass on a copy of the grid, then writes a
	/// stamp value into each cell of that copy from what the pass found. Ground becomes
	/// GROUND_STAMP, platforms and platform spikes found by CheckForPlatformAbove get their stamps,
	/// fire becomes LAVA_STAMP, and other cells keep their raw mark with partial edges removed.
	/// TEST2 expects a lone top edge at (1,1) in open air to come back as PLATFORM_STAMP.
	/// </summary>
	protected static OBTEDOR.GlyphGrid InterpretGlyphsForStampConversion(OBTEDOR.GlyphGrid rawGlyphs)
	{
		OBTEDOR.GlyphGrid glyphs = new OBTEDOR.GlyphGrid(rawGlyphs);
		
		int columns = rawGlyphs.columns();
		int rows = rawGlyphs.rows();

		OBTEDOR.Sheet sheet = new OBTEDOR.Sheet(columns, rows, OBTEDOR.Tile.Empty);
		int[] ground = new int[columns * rows];
		bool[,] boolGrid = new bool[columns+2, rows+2];

        // Glyph input is not expected to contain stamps; if the pass reports one, it is only
        // logged and the conversion continues.
        if (InterpretGroundAndSky(ref glyphs, ref ground, ref sheet, ref boolGrid, columns, rows))
            Debug.LogError("Converting Glyphs from GlyphMode to StampMode, but found a STAMP, eek!!");

		for (int r = 0; r < rows; r++)
		for (int c = 0; c < columns; c++)
		{
			// Empty tiles over GROUND get Ground_Point, because the final loop decides stamps from
			// tile kinds rather than from ground states.
			if (sheet.TileAtColumnRow(c, r) == OBTEDOR.Tile.Empty)
			{
				if (ground[c + r * columns] == GROUND_GROUND)
					sheet.SetTileAtColumnRow(OBTEDOR.Tile.Ground_Point, c, r);
				else
					sheet.SetTileAtColumnRow(OBTEDOR.Tile.Empty, c, r);
			}
		}
		
		for (int r = 0; r < rows; r++)
		for (int c = 0; c < columns; c++)
		{
			OBTEDOR.Tile tile = sheet.TileAtColumnRow(c, r);
			// Same spike orientation and platform detection as in
			// InterpretGlyphs_HazardDirections, so the stamps chosen in the last loop can see
			// platform tiles.
			if (tile == OBTEDOR.Tile.Spike_Point)
			{
				int block = glyphs.blockAt(c, r, true);
				
				bool hasPlatformAbove = false;
				if (r > 0)
					hasPlatformAbove = CheckForPlatformAbove(ref glyphs, ref ground, ref sheet, c, r, columns, rows);
				
				if (!hasPlatformAbove)
				{
					bool betweenSpikes = false;
					OBTEDOR.Tile newTile = OBTEDOR.Tile.Empty;
					
					if (r+1 == rows || ((block & BLOCK_BOTTOM) == BLOCK_BOTTOM && ground[c + (r+1) * columns] == GROUND_GROUND))
						newTile = OBTEDOR.Tile.Spike_WallBelow;
						
					if (r == 0 || ((block & BLOCK_TOP) == BLOCK_TOP && ground[c + (r-1) * columns] == GROUND_GROUND))
					{
						if (newTile == OBTEDOR.Tile.Empty)
							newTile = OBTEDOR.Tile.Spike_WallAbove;
						else
							betweenSpikes = true;
					}
					
					if (c == 0 || ((block & BLOCK_LEFT) == BLOCK_LEFT && ground[c-1 + r * columns] == GROUND_GROUND))
					{
						if (newTile == OBTEDOR.Tile.Empty)
							newTile = OBTEDOR.Tile.Spike_WallLeft;
						else
							betweenSpikes = true;
					}
					
					if (c+1 == columns || ((block & BLOCK_RIGHT) == BLOCK_RIGHT && ground[c+1 + r * columns] == GROUND_GROUND))
					{
						if (newTile == OBTEDOR.Tile.Empty)
							newTile = OBTEDOR.Tile.Spike_WallRight;
						else
							betweenSpikes = true;
					}
					
					if (newTile == OBTEDOR.Tile.Empty)
					{
						int spikes = 0;
						if (r > 0 && OBTEDOR.Utilities.Tile_IsSpike(sheet.TileAtColumnRow(c, r-1)))
							spikes = spikes | BLOCK_TOP;
						if (c > 0 && OBTEDOR.Utilities.Tile_IsSpike(sheet.TileAtColumnRow(c-1, r)))
							spikes = spikes | BLOCK_LEFT;
						if (c+1 < columns && OBTEDOR.Utilities.Tile_IsSpike(sheet.TileAtColumnRow(c+1, r)))
							spikes = spikes | BLOCK_RIGHT;
						if (r+1 < rows && OBTEDOR.Utilities.Tile_IsSpike(sheet.TileAtColumnRow(c, r+1)))
							spikes = spikes | BLOCK_BOTTOM;
						sheet.setSpikeBasedOnNeighbors(spikes, c, r);
					}
					else if (!betweenSpikes)
						sheet.SetTileAtColumnRow(newTile, c, r);
				}
			}
			else if (tile == OBTEDOR.Tile.Empty && ground[c + r * columns] == GROUND_AIR)
			{
				int block = glyphs.blockAt(c, r, true);
				int insideMark = block & BLOCK_INSIDE;
				// SLASH or BACKSLASH cells that ended as plain air get LAVA_STAMP; the final loop
				// reaches the same value from rawGlyphs.
				if (insideMark == BLOCK_SLASH)
				{
					glyphs.setBlockAt(c, r, BLOCK_LAVA_STAMP);
				}
				else if (insideMark == BLOCK_BACKSLASH)
				{
					glyphs.setBlockAt(c, r, BLOCK_LAVA_STAMP);
				}
				else if (r > 0)
				{
					CheckForPlatformAbove(ref glyphs, ref ground, ref sheet, c, r, columns, rows);
				}
			}
		}
		
		// The order of the tests matters where tile kinds overlap: a tile that passes both the
		// platform-spike and the platform test gets PLATFORM_SPIKE.
		for (int r = 0; r < rows; r++)
		for (int c = 0; c < columns; c++)
		{
			OBTEDOR.Tile tile = sheet.TileAtColumnRow(c, r);
			if (OBTEDOR.Utilities.Tile_IsGround(tile))
				glyphs.setBlockAt(c, r, BLOCK_GROUND_STAMP);
			else if (OBTEDOR.Utilities.Tile_IsPlatformSpike(tile))
				glyphs.setBlockAt(c, r, BLOCK_PLATFORM_SPIKE);
			else if (OBTEDOR.Utilities.Tile_IsPlatform(tile))
				glyphs.setBlockAt(c, r, BLOCK_PLATFORM_STAMP);
			else if (OBTEDOR.Utilities.Tile_IsFireHazard(tile))
				glyphs.setBlockAt(c, r, BLOCK_LAVA_STAMP);
			else
			{
				// Reads from rawGlyphs rather than the working copy, so markers the ground pass
				// cleared, such as spring arrows, are kept.
				int block = rawGlyphs.blockAt(c, r, false);
				if ((block & BLOCK_INSIDE) == BLOCK_SLASH || (block & BLOCK_INSIDE) == BLOCK_BACKSLASH)
					block = BLOCK_LAVA_STAMP;
				else if ((block & BLOCK_OUTSIDE) != BLOCK_OUTLINED && (block & BLOCK_OUTSIDE) != 0)
					block &= BLOCK_INSIDE;
				glyphs.setBlockAt(c, r, block);
			}
		}

		return glyphs;
	}
	
	/// <summary>
	/// Turns each hidden wall tile into GROUND, so that the tiling in InterpretGlyphs_Hazards
	/// treats it as a ground neighbour. It must run after InterpretGroundAndSky, which left those
	/// cells as GROUND_GROUND_TEMPORARILY.
	/// </summary>
	protected static void InterpretGlyphs_HiddenToGround(ref OBTEDOR.GlyphGrid glyphs, ref OBTEDOR.Sheet tiles, ref int[] ground, int columns, int rows)
	{
		for (int r = 0; r < rows; r++)
		for (int c = 0; c < columns; c++)
		{
			OBTEDOR.Tile tile = tiles.TileAtColumnRow(c, r);
			if (tile == OBTEDOR.Tile.HiddenWall_Center)
				ground[c + r * columns] = GROUND_GROUND;
		}
	}
	
	/// <summary>
	/// Gives each Empty GROUND cell its final ground tile from a neighbour mask, spreads fire from
	/// GROUND cells marked SLASH or BACKSLASH, and tiles the hidden walls. Cells are visited in
	/// row-major order, so cells reached by a fire fill started here no longer hold Empty when
	/// their turn comes and are skipped.
	/// </summary>
	protected static void InterpretGlyphs_Hazards(ref OBTEDOR.GlyphGrid glyphs, ref OBTEDOR.Sheet tiles, ref int[] ground, int columns, int rows)
	{
		for (int r = 0; r < rows; r++)
		for (int c = 0; c < columns; c++)
		{
			OBTEDOR.Tile tile = tiles.TileAtColumnRow(c, r);
			if (tile == OBTEDOR.Tile.Empty)
			{
				// The three non-ground states only write Empty over Empty.
				if (ground[c + r * columns] == GROUND_AIR)				// air
					tiles.SetTileAtColumnRow(OBTEDOR.Tile.Empty, c, r);
				else if (ground[c + r * columns] == GROUND_AIR_TEMPORARILY)			// temporarily air
					tiles.SetTileAtColumnRow(OBTEDOR.Tile.Empty, c, r);
				else if (ground[c + r * columns] == GROUND_GROUND_TEMPORARILY)			// temporarily ground
					tiles.SetTileAtColumnRow(OBTEDOR.Tile.Empty, c, r);
				else if (ground[c + r * columns] == GROUND_GROUND)
				{
					int block = glyphs.blockAt(c, r, true);
					int insideMark = (block & BLOCK_INSIDE);
					// A marked ground cell is lava: Fire_Point spreads across its open region, and
					// that region's ground becomes GROUND_HAZARD.
					if (insideMark == BLOCK_SLASH)
						cascadeHazard(ref glyphs, ref ground, ref tiles, OBTEDOR.Tile.Fire_Point, c, r, columns, rows);
					else if (insideMark == BLOCK_BACKSLASH)
						cascadeHazard(ref glyphs, ref ground, ref tiles, OBTEDOR.Tile.Fire_Point, c, r, columns, rows);
					else
					{
						// The mask combines orthogonal BLOCK_* bits and diagonal NEIGHBOR_* bits
						// and goes to setGroundBasedOnNeighbors. Example: a middle cell of the top
						// row of a three-row band with open sides gives LEFT | RIGHT | BOTTOM |
						// BOTTOM_LEFT | BOTTOM_RIGHT = 1 + 2 + 8 + 64 + 128 = 203, where TEST6
						// expects Ground_Top.
						int tileCheck = 0;
						// A DOUBLE_VERTICAL cell that ended as plain ground counts every ground
						// neighbour, whatever edges are drawn.
						if (insideMark == BLOCK_DOUBLE_VERTICAL)
						{
							if (c > 0 && ground[c-1 + r * columns] == GROUND_GROUND)
							{
								tileCheck = tileCheck | BLOCK_LEFT;
								if (r > 0 && ground[c-1 + (r-1) * columns] == GROUND_GROUND)
									tileCheck = tileCheck | NEIGHBOR_TOP_LEFT;
								if (r+1 < rows && ground[c-1 + (r+1) * columns] == GROUND_GROUND)
									tileCheck = tileCheck | NEIGHBOR_BOTTOM_LEFT;
							}
							if (c+1 < columns && ground[c+1 + r * columns] == GROUND_GROUND)
							{
								tileCheck = tileCheck | BLOCK_RIGHT;
								if (r > 0 && ground[c+1 + (r-1) * columns] == GROUND_GROUND)
									tileCheck = tileCheck | NEIGHBOR_TOP_RIGHT;
								if (r+1 < rows && ground[c+1 + (r+1) * columns] == GROUND_GROUND)
									tileCheck = tileCheck | NEIGHBOR_BOTTOM_RIGHT;
							}
							if (r > 0 && ground[c + (r-1) * columns] == GROUND_GROUND)
							{
								tileCheck = tileCheck | BLOCK_TOP;
								if (c > 0 && ground[c-1 + (r-1) * columns] == GROUND_GROUND)
									tileCheck = tileCheck | NEIGHBOR_TOP_LEFT;
								if (c+1 < columns && ground[c+1 + (r-1) * columns] == GROUND_GROUND)
									tileCheck = tileCheck | NEIGHBOR_TOP_RIGHT;
							}
							if (r+1 < rows && ground[c + (r+1) * columns] == GROUND_GROUND)
							{
								tileCheck = tileCheck | BLOCK_BOTTOM;
								if (c > 0 && ground[c-1 + (r+1) * columns] == GROUND_GROUND)
									tileCheck = tileCheck | NEIGHBOR_BOTTOM_LEFT;
								if (c+1 < columns && ground[c+1 + (r+1) * columns] == GROUND_GROUND)
									tileCheck = tileCheck | NEIGHBOR_BOTTOM_RIGHT;
							}
						}
						else
						{
							// Other cells count a ground neighbour only across a side without an
							// edge, or when that neighbour is hidden. A diagonal counts when its
							// orthogonal neighbour counts, the diagonal is ground, and the
							// neighbour is hidden or has no edge facing the diagonal. Two ground
							// areas drawn side by side with an edge between them therefore stay
							// separate shapes.
							if (c > 0 && ground[c-1 + r * columns] == GROUND_GROUND)
							{
								if ((block & BLOCK_LEFT) != BLOCK_LEFT || OBTEDOR.Utilities.Tile_IsHidden(tiles.TileAtColumnRow(c-1, r)))
								{
									tileCheck = tileCheck | BLOCK_LEFT;
									if (OBTEDOR.Utilities.Tile_IsHidden(tiles.TileAtColumnRow(c-1, r)))
									{
										if (r > 0 && ground[c-1 + (r-1) * columns] == GROUND_GROUND)
											tileCheck = tileCheck | NEIGHBOR_TOP_LEFT;
										if (r+1 < rows && ground[c-1 + (r+1) * columns] == GROUND_GROUND)
											tileCheck = tileCheck | NEIGHBOR_BOTTOM_LEFT;
									}
									else
									{
										int blockL = glyphs.blockAt(c-1, r, true);
										if (r > 0 && ground[c-1 + (r-1) * columns] == GROUND_GROUND)
										{
											if ((blockL & BLOCK_TOP) != BLOCK_TOP || OBTEDOR.Utilities.Tile_IsHidden(tiles.TileAtColumnRow(c-1, r-1)))
												tileCheck = tileCheck | NEIGHBOR_TOP_LEFT;
										}
										if (r+1 < rows && ground[c-1 + (r+1) * columns] == GROUND_GROUND)
										{
											if ((blockL & BLOCK_BOTTOM) != BLOCK_BOTTOM || OBTEDOR.Utilities.Tile_IsHidden(tiles.TileAtColumnRow(c-1, r+1)))
												tileCheck = tileCheck | NEIGHBOR_BOTTOM_LEFT;
										}
									}
								}
							}
							if (c+1 < columns && ground[c+1 + r * columns] == GROUND_GROUND)
							{
								if ((block & BLOCK_RIGHT) != BLOCK_RIGHT || OBTEDOR.Utilities.Tile_IsHidden(tiles.TileAtColumnRow(c+1, r)))
								{
									tileCheck = tileCheck | BLOCK_RIGHT;
									if (OBTEDOR.Utilities.Tile_IsHidden(tiles.TileAtColumnRow(c+1, r)))
									{
										if (r > 0 && ground[c+1 + (r-1) * columns] == GROUND_GROUND)
											tileCheck = tileCheck | NEIGHBOR_TOP_RIGHT;
										if (r+1 < rows && ground[c+1 + (r+1) * columns] == GROUND_GROUND)
											tileCheck = tileCheck | NEIGHBOR_BOTTOM_RIGHT;
									}
									else
									{
										int blockR = glyphs.blockAt(c+1, r, true);
										if (r > 0 && ground[c+1 + (r-1) * columns] == GROUND_GROUND)
										{
											if ((blockR & BLOCK_TOP) != BLOCK_TOP || OBTEDOR.Utilities.Tile_IsHidden(tiles.TileAtColumnRow(c+1, r-1)))
												tileCheck = tileCheck | NEIGHBOR_TOP_RIGHT;
										}
										if (r+1 < rows && ground[c+1 + (r+1) * columns] == GROUND_GROUND)
										{
											if ((blockR & BLOCK_BOTTOM) != BLOCK_BOTTOM || OBTEDOR.Utilities.Tile_IsHidden(tiles.TileAtColumnRow(c+1, r+1)))
												tileCheck = tileCheck | NEIGHBOR_BOTTOM_RIGHT;
										}
									}
								}
							}
							if (r > 0 && ground[c + (r-1) * columns] == GROUND_GROUND)
							{
								if ((block & BLOCK_TOP) != BLOCK_TOP || OBTEDOR.Utilities.Tile_IsHidden(tiles.TileAtColumnRow(c, r-1)))
								{
									tileCheck = tileCheck | BLOCK_TOP;
									if (OBTEDOR.Utilities.Tile_IsHidden(tiles.TileAtColumnRow(c, r-1)))
									{
										if (c > 0 && ground[c-1 + (r-1) * columns] == GROUND_GROUND)
											tileCheck = tileCheck | NEIGHBOR_TOP_LEFT;
										if (c+1 < columns && ground[c+1 + (r-1) * columns] == GROUND_GROUND)
											tileCheck = tileCheck | NEIGHBOR_TOP_RIGHT;
									}
									else
									{
										int blockU = glyphs.blockAt(c, r-1, true);
										if (c > 0 && ground[c-1 + (r-1) * columns] == GROUND_GROUND)
										{
											if ((blockU & BLOCK_LEFT) != BLOCK_LEFT || OBTEDOR.Utilities.Tile_IsHidden(tiles.TileAtColumnRow(c-1, r-1)))
												tileCheck = tileCheck | NEIGHBOR_TOP_LEFT;
										}
										if (c+1 < columns && ground[c+1 + (r-1) * columns] == GROUND_GROUND)
										{
											if ((blockU & BLOCK_RIGHT) != BLOCK_RIGHT || OBTEDOR.Utilities.Tile_IsHidden(tiles.TileAtColumnRow(c+1, r-1)))
												tileCheck = tileCheck | NEIGHBOR_TOP_RIGHT;
										}
									}
								}
							}
							if (r+1 < rows && ground[c + (r+1) * columns] == GROUND_GROUND)
							{
								if ((block & BLOCK_BOTTOM) != BLOCK_BOTTOM || OBTEDOR.Utilities.Tile_IsHidden(tiles.TileAtColumnRow(c, r+1)))
								{
									tileCheck = tileCheck | BLOCK_BOTTOM;
									if (OBTEDOR.Utilities.Tile_IsHidden(tiles.TileAtColumnRow(c, r+1)))
									{
										if (c > 0 && ground[c-1 + (r+1) * columns] == GROUND_GROUND)
											tileCheck = tileCheck | NEIGHBOR_BOTTOM_LEFT;
										if (c+1 < columns && ground[c+1 + (r+1) * columns] == GROUND_GROUND)
											tileCheck = tileCheck | NEIGHBOR_BOTTOM_RIGHT;
									}
									else
									{
										int blockD = glyphs.blockAt(c, r+1, true);
										if (c > 0 && ground[c-1 + (r+1) * columns] == GROUND_GROUND)
										{
											if ((blockD & BLOCK_LEFT) != BLOCK_LEFT || OBTEDOR.Utilities.Tile_IsHidden(tiles.TileAtColumnRow(c-1, r+1)))
												tileCheck = tileCheck | NEIGHBOR_BOTTOM_LEFT;
										}
										if (c+1 < columns && ground[c+1 + (r+1) * columns] == GROUND_GROUND)
										{
											if ((blockD & BLOCK_RIGHT) != BLOCK_RIGHT || OBTEDOR.Utilities.Tile_IsHidden(tiles.TileAtColumnRow(c+1, r+1)))
												tileCheck = tileCheck | NEIGHBOR_BOTTOM_RIGHT;
										}
									}
								}
							}
						}
						// The tile shape for the cell is chosen from the finished mask.
						tiles.setGroundBasedOnNeighbors(tileCheck, c, r);
					}
				}
			}
			else if (tile == OBTEDOR.Tile.HiddenWall_Center)
			{
				// Hidden walls count every ground neighbour regardless of edges, and a diagonal
				// counts whenever both its orthogonal neighbour and the diagonal cell are ground.
				int block = glyphs.blockAt(c, r, true);
				int tileCheck = 0;
				
				if (c > 0 && ground[c-1 + r * columns] == GROUND_GROUND)
				{
					tileCheck = tileCheck | BLOCK_LEFT;
					if (OBTEDOR.Utilities.Tile_IsHidden(tiles.TileAtColumnRow(c-1, r)))
					{
						if (r > 0 && ground[c-1 + (r-1) * columns] == GROUND_GROUND)
							tileCheck = tileCheck | NEIGHBOR_TOP_LEFT;
						if (r+1 < rows && ground[c-1 + (r+1) * columns] == GROUND_GROUND)
							tileCheck = tileCheck | NEIGHBOR_BOTTOM_LEFT;
					}
					else
					{
						int blockL = glyphs.blockAt(c-1, r, true);
						if (r > 0 && ground[c-1 + (r-1) * columns] == GROUND_GROUND)
							tileCheck = tileCheck | NEIGHBOR_TOP_LEFT;
						if (r+1 < rows && ground[c-1 + (r+1) * columns] == GROUND_GROUND)
							tileCheck = tileCheck | NEIGHBOR_BOTTOM_LEFT;
					}
				}
				if (c+1 < columns && ground[c+1 + r * columns] == GROUND_GROUND)
				{
					tileCheck = tileCheck | BLOCK_RIGHT;
					if (OBTEDOR.Utilities.Tile_IsHidden(tiles.TileAtColumnRow(c+1, r)))
					{
						if (r > 0 && ground[c+1 + (r-1) * columns] == GROUND_GROUND)
							tileCheck = tileCheck | NEIGHBOR_TOP_RIGHT;
						if (r+1 < rows && ground[c+1 + (r+1) * columns] == GROUND_GROUND)
							tileCheck = tileCheck | NEIGHBOR_BOTTOM_RIGHT;
					}
					else
					{
						int blockR = glyphs.blockAt(c+1, r, true);
						if (r > 0 && ground[c+1 + (r-1) * columns] == GROUND_GROUND)
							tileCheck = tileCheck | NEIGHBOR_TOP_RIGHT;
						if (r+1 < rows && ground[c+1 + (r+1) * columns] == GROUND_GROUND)
							tileCheck = tileCheck | NEIGHBOR_BOTTOM_RIGHT;
					}
				}
				if (r > 0 && ground[c + (r-1) * columns] == GROUND_GROUND)
				{
					tileCheck = tileCheck | BLOCK_TOP;
					if (OBTEDOR.Utilities.Tile_IsHidden(tiles.TileAtColumnRow(c, r-1)))
					{
						if (c > 0 && ground[c-1 + (r-1) * columns] == GROUND_GROUND)
							tileCheck = tileCheck | NEIGHBOR_TOP_LEFT;
						if (c+1 < columns && ground[c+1 + (r-1) * columns] == GROUND_GROUND)
							tileCheck = tileCheck | NEIGHBOR_TOP_RIGHT;
					}
					else
					{
						int blockU = glyphs.blockAt(c, r-1, true);
						if (c > 0 && ground[c-1 + (r-1) * columns] == GROUND_GROUND)
							tileCheck = tileCheck | NEIGHBOR_TOP_LEFT;
						if (c+1 < columns && ground[c+1 + (r-1) * columns] == GROUND_GROUND)
							tileCheck = tileCheck | NEIGHBOR_TOP_RIGHT;
					}
				}
				if (r+1 < rows && ground[c + (r+1) * columns] == GROUND_GROUND)
				{
					tileCheck = tileCheck | BLOCK_BOTTOM;
					if (OBTEDOR.Utilities.Tile_IsHidden(tiles.TileAtColumnRow(c, r+1)))
					{
						if (c > 0 && ground[c-1 + (r+1) * columns] == GROUND_GROUND)
							tileCheck = tileCheck | NEIGHBOR_BOTTOM_LEFT;
						if (c+1 < columns && ground[c+1 + (r+1) * columns] == GROUND_GROUND)
							tileCheck = tileCheck | NEIGHBOR_BOTTOM_RIGHT;
					}
					else
					{
						int blockD = glyphs.blockAt(c, r+1, true);
						if (c > 0 && ground[c-1 + (r+1) * columns] == GROUND_GROUND)
							tileCheck = tileCheck | NEIGHBOR_BOTTOM_LEFT;
						if (c+1 < columns && ground[c+1 + (r+1) * columns] == GROUND_GROUND)
							tileCheck = tileCheck | NEIGHBOR_BOTTOM_RIGHT;
					}
				}
				tiles.setHiddenBasedOnNeighbors(tileCheck, c, r);
			}
		}
	}
	
	/// <summary>
	/// Turns the arrow runs still in the glyph copy into moving platforms or land spikes. From the
	/// first cell of a run, it walks away from the run, against the arrow's direction, looking for
	/// a ground block that fits the run exactly. The block needs an edged near side, side edges
	/// only at the run's ends, and a far row or column with every cell edged. A fit is lifted out
	/// as a MovingLandMass that moves toward the arrows by the gap. A fit or a land spike clears
	/// the arrow markers; a failed search leaves them.
	/// </summary>
	protected static void InterpretGlyphs_Moving(ref OBTEDOR.GlyphGrid glyphs, ref OBTEDOR.Sheet tiles, ref int[] ground, int columns, int rows)
	{
		for (int r = 0; r < rows; r++)
		for (int c = 0; c < columns; c++)
		{
			int block = glyphs.blockAt(c, r, true);
			int insideMark = block & BLOCK_INSIDE;
			
			// Only the leftmost cell of a horizontal run starts the search; largestLeft becomes
			// the run's last column.
			if (insideMark == BLOCK_CARAT_UP)
			{
				int blockLeft = glyphs.blockAt(c-1, r, true);
				if ((blockLeft & BLOCK_INSIDE) == BLOCK_CARAT_UP)
					continue;

				// Example: up arrows in columns 2..4 of row 1, followed by something else in
				// column 5, give largestLeft 4.
				int largestLeft = columns - 1;
				for (int i = c+1; i < columns; i++)
				{
					int testBlock = glyphs.blockAt(i, r, false);
					if ((testBlock & BLOCK_INSIDE) != BLOCK_CARAT_UP)
					{
						largestLeft = i - 1;
						break;
					}
				}
				
				bool isPlatform = true;
				int firstFloor = -1;
				int lastFloor = -1;
				// Rows below are scanned in order. Rows with no ground in columns c..largestLeft
				// are passed over until the block starts, and such a row after the block has
				// started rejects the shape.
				for (int rr = r+1; rr < rows; rr++)
				{
					bool allPossible = true;
					bool hasGround = false;
					bool pastGround = false;
					// allTop stays true while every ground cell of the row has a BOTTOM edge,
					// which marks the block's last row; hasBottom records whether any cell has
					// one.
					bool allTop = true;
					bool hasBottom = false;
					for (int cc = c; cc <= largestLeft; cc++)
					{
						// Ground met after a gap in the same row cuts the run just before it. On
						// the first ground row each cell needs a TOP edge, its near side; on later
						// rows a TOP edge rejects the shape.
						if (ground[cc + rr*columns] == GROUND_GROUND)
						{
							if (pastGround)
							{
								largestLeft = cc-1;
								break;
							}
						
							hasGround = true;
							int blockGround = glyphs.blockAt(cc, rr, true);
							if (firstFloor == -1)
							{
								if ((blockGround & BLOCK_TOP) != BLOCK_TOP)
								{
									allPossible = false;
									isPlatform = false;
									break;
								}
							}
							else if ((blockGround & BLOCK_TOP) == BLOCK_TOP)
							{
								isPlatform = false;
								break;
							}
							
							// Side-edge rules: a one-column run needs both side edges on its
							// ground cell. Otherwise the first column needs a left edge, the last
							// column a right edge and inner cells neither, except that a right
							// edge met on the first ground row narrows the run to that column.
							if (c == largestLeft)
							{
								if ((blockGround & BLOCK_LEFT) != BLOCK_LEFT || (blockGround & BLOCK_RIGHT) != BLOCK_RIGHT)
								{
									isPlatform = false;
									break;
								}
							}
							else if (cc == c)
							{
								if ((blockGround & BLOCK_LEFT) != BLOCK_LEFT)
								{
									isPlatform = false;
									break;
								}
								if ((blockGround & BLOCK_RIGHT) == BLOCK_RIGHT)
									largestLeft = cc;
							}
							else if (cc == largestLeft)
							{
								if ((blockGround & BLOCK_LEFT) == BLOCK_LEFT || (blockGround & BLOCK_RIGHT) != BLOCK_RIGHT)
								{
									isPlatform = false;
									break;
								}
							}
							else
							{
								if ((blockGround & BLOCK_LEFT) == BLOCK_LEFT)
								{
									isPlatform = false;
									break;
								}
								if ((blockGround & BLOCK_RIGHT) == BLOCK_RIGHT)
								{
									if (firstFloor == -1)
										largestLeft = cc;
									else
									{
										isPlatform = false;
										break;
									}
								}
							}

							if ((blockGround & BLOCK_BOTTOM) != BLOCK_BOTTOM)
								allTop = false;
							else
								hasBottom = true;
						}
						else
						{
							// A non-ground cell after ground sets largestLeft to itself, which
							// ends this row's loop. One met before any ground sets pastGround.
							if (hasGround && !pastGround)
								largestLeft = cc;
							else
								pastGround = true;
						}
					}
					
					if (!isPlatform)
					{
						// Land spike fallback: the first ground row failed the shape test, but
						// every cell c..largestLeft in it is ground with a top edge. That row gets
						// an upward land spike at distance firstFloor - r, and the arrows are
						// cleared.
						if (allPossible && firstFloor == -1)
						{
							int leftBound = Math.Max(0, c);
							int rightBound = Math.Min(columns-1, largestLeft);
							for (int cc = leftBound; cc <= rightBound; cc++)
							{
								if (ground[cc + rr*columns] == GROUND_GROUND)
								{
									int blockGround = glyphs.blockAt(cc, rr, true);
									if ((blockGround & BLOCK_TOP) != BLOCK_TOP)
									{
										allPossible = false;
										break;
									}
								}
								else
								{
									allPossible = false;
									break;
								}
							}
							
							if (allPossible)
							{
								firstFloor = rr;
								lastFloor = rr;
								tiles.addLandSpike(c, lastFloor, largestLeft, lastFloor, OBTEDOR.Direction.Direction_Up, 0, firstFloor-r);
								for (int cc = c; cc <= largestLeft; cc++)
									glyphs.stampInsideBlockAt(cc, r, 0);
							}
						}

						break;
					}
					else
					{
						// The row fits. The first row with ground sets firstFloor, and a row where
						// every ground cell has a bottom edge is the last. A row with only some
						// bottom edges, or ground following a gap in the row, rejects the shape.
						if (hasGround)
						{
							if (pastGround)
							{
								isPlatform = false;
								break;
							}
						
							if (firstFloor < 0)
								firstFloor = rr;
							if (allTop)
							{
								lastFloor = rr;
								break;
							}
							else if (hasBottom)
							{
								isPlatform = false;
								break;
							}
						}
						else
						{
							if (firstFloor >= 0)
							{
								isPlatform = false;
								break;
							}
						}
					}
				}
				
				if (isPlatform)
				{
					// Example: arrows on row 1 and a block on rows 5..6 give heightMove 1 - 5 =
					// -4, which MovingLandMass_create turns into a move up by 4. When no ground
					// was found, lastFloor is still -1 and only the markers are cleared.
					int heightMove = r - firstFloor;
					if (lastFloor >= 0 && lastFloor < rows)
					{
						OBTEDOR.MovingLandMass land = MovingLandMass_create(columns, rows, 0, heightMove);
						
						int outLeft = 10000;
						int outTop = 10000;
						int outRight = -1;
						int outBottom = -1;
						
						// The high bounds are exclusive, so the lift is limited to columns
						// c..largestLeft and rows firstFloor..lastFloor.
						cascadeMovingPlatform(ref tiles, ref land, c, firstFloor, c, firstFloor, largestLeft+1, lastFloor+1, ref outLeft, ref outTop, ref outRight, ref outBottom);
						
						// outRight stays -1 when no ground tile was lifted, and then no platform
						// is added.
						if (outRight >= 0)
						{
							MovingLandMass_shrink(ref land, outLeft, outTop, outRight, outBottom);
							tiles.addMovingPlatform(land);
						}

						// The vacated area becomes temporary air, so later checks for GROUND or
						// GROUND_AIR no longer see it.
						for (int cc = c; cc <= largestLeft; cc++)
						for (int rr = firstFloor; rr <= lastFloor; rr++)
							ground[cc + rr * columns] = GROUND_AIR_TEMPORARILY;
					}
					
					for (int cc = c; cc <= largestLeft; cc++)
						glyphs.stampInsideBlockAt(cc, r, 0);
				}
			}
			else if (insideMark == BLOCK_CARAT_DOWN)
			{
				// Mirror of the up case: rows above are scanned, the near side is BOTTOM and the
				// far side TOP, and the block moves down by r - firstFloor.
				int blockLeft = glyphs.blockAt(c-1, r, false);
				if ((blockLeft & BLOCK_INSIDE) == BLOCK_CARAT_DOWN)
					continue;

				int largestLeft = columns - 1;
				for (int i = c+1; i < columns; i++)
				{
					int testBlock = glyphs.blockAt(i, r, false);
					if ((testBlock & BLOCK_INSIDE) != BLOCK_CARAT_DOWN)
					{
						largestLeft = i - 1;
						break;
					}
				}
				
				bool isPlatform = true;
				int firstFloor = -1;
				int lastFloor = -1;
				for (int rr = r-1; rr >= 0; rr--)
				{
					bool allPossible = true;
					bool hasGround = false;
					bool pastGround = false;
					bool allTop = true;
					bool hasBottom = false;
					for (int cc = c; cc <= largestLeft; cc++)
					{
						if (ground[cc + rr*columns] == GROUND_GROUND)
						{
							if (pastGround)
							{
								largestLeft = cc-1;
								break;
							}
							
							hasGround = true;
							int blockGround = glyphs.blockAt(cc, rr, true);
							if (firstFloor == -1)
							{
								if ((blockGround & BLOCK_BOTTOM) != BLOCK_BOTTOM)
								{
									allPossible = false;
									isPlatform = false;
									break;
								}
							}
							else if ((blockGround & BLOCK_BOTTOM) == BLOCK_BOTTOM)
							{
								isPlatform = false;
								break;
							}

							if (c == largestLeft)
							{
								if ((blockGround & BLOCK_LEFT) != BLOCK_LEFT || (blockGround & BLOCK_RIGHT) != BLOCK_RIGHT)
								{
									isPlatform = false;
									break;
								}
							}
							else if (cc == c)
							{
								if ((blockGround & BLOCK_LEFT) != BLOCK_LEFT)
								{
									isPlatform = false;
									break;
								}
								if ((blockGround & BLOCK_RIGHT) == BLOCK_RIGHT)
									largestLeft = cc;
							}
							else if (cc == largestLeft)
							{
								if ((blockGround & BLOCK_LEFT) == BLOCK_LEFT || (blockGround & BLOCK_RIGHT) != BLOCK_RIGHT)
								{
									isPlatform = false;
									break;
								}
							}
							else
							{
								if ((blockGround & BLOCK_LEFT) == BLOCK_LEFT)
								{
									isPlatform = false;
									break;
								}
								if ((blockGround & BLOCK_RIGHT) == BLOCK_RIGHT)
								{
									if (firstFloor == -1)
										largestLeft = cc;
									else
									{
										isPlatform = false;
										break;
									}
								}
							}
							
							if ((blockGround & BLOCK_TOP) != BLOCK_TOP)
								allTop = false;
							else
								hasBottom = true;
						}
						else
						{
							if (hasGround && !pastGround)
								largestLeft = cc;
							else
								pastGround = true;
						}
					}
					
					if (!isPlatform)
					{
						if (allPossible && firstFloor == -1)
						{
							int leftBound = Math.Max(0, c);
							int rightBound = Math.Min(columns-1, largestLeft);
							for (int cc = leftBound; cc <= rightBound; cc++)
							{
								if (ground[cc + rr*columns] == GROUND_GROUND)
								{
									int blockGround = glyphs.blockAt(cc, rr, true);
									if ((blockGround & BLOCK_BOTTOM) != BLOCK_BOTTOM)
									{
										allPossible = false;
										break;
									}
								}
								else
								{
									allPossible = false;
									break;
								}
							}
							
							if (allPossible)
							{
								firstFloor = rr;
								lastFloor = rr;
								tiles.addLandSpike(c, lastFloor, largestLeft, lastFloor, OBTEDOR.Direction.Direction_Down, 0, r - firstFloor);
								for (int cc = c; cc <= largestLeft; cc++)
									glyphs.stampInsideBlockAt(cc, r, 0);
							}
						}
						
						break;
					}
					else
					{
						if (hasGround)
						{
							if (pastGround)
							{
								isPlatform = false;
								break;
							}
							
							if (firstFloor < 0)
								firstFloor = rr;
							if (allTop)
							{
								lastFloor = rr;
								break;
							}
							else if (hasBottom)
							{
								isPlatform = false;
								break;
							}
						}
						else
						{
							if (firstFloor >= 0)
							{
								isPlatform = false;
								break;
							}
						}
					}
				}
				
				if (isPlatform)
				{
					int heightMove = r - firstFloor;
					if (lastFloor >= 0)
					{
						OBTEDOR.MovingLandMass land = MovingLandMass_create(columns, rows, 0, heightMove);
						
						int outLeft = 10000;
						int outTop = 10000;
						int outRight = -1;
						int outBottom = -1;
						
						// Here firstFloor is the lower row and lastFloor the upper one, so the
						// bounds run from lastFloor to firstFloor + 1.
						cascadeMovingPlatform(ref tiles, ref land, c, lastFloor, c, lastFloor, largestLeft+1, firstFloor+1, ref outLeft, ref outTop, ref outRight, ref outBottom);
						
						if (outRight >= 0)
						{
							MovingLandMass_shrink(ref land, outLeft, outTop, outRight, outBottom);
							tiles.addMovingPlatform(land);
						}

						for (int cc = c; cc <= largestLeft; cc++)
						for (int rr = lastFloor; rr <= firstFloor; rr++)
							ground[cc + rr * columns] = GROUND_AIR_TEMPORARILY;
					}
					
					for (int cc = c; cc <= largestLeft; cc++)
						glyphs.stampInsideBlockAt(cc, r, 0);
				}
			}
			else if (insideMark == BLOCK_CARAT_LEFT)
			{
				// Left arrows form vertical runs started from their topmost cell, and lowestUp is
				// the run's last row. Columns to the right are scanned with LEFT as the near side
				// and RIGHT as the far side, and the block moves left by firstFloor - c.
				int blockUpper = glyphs.blockAt(c, r-1, true);
				if ((blockUpper & BLOCK_INSIDE) == BLOCK_CARAT_LEFT)
					continue;

				int lowestUp = rows - 1;
				for (int i = r+1; i < rows; i++)
				{
					int testBlock = glyphs.blockAt(c, i, false);
					if ((testBlock & BLOCK_INSIDE) != BLOCK_CARAT_LEFT)
					{
						lowestUp = i - 1;
						break;
					}
				}
				
				bool isPlatform = true;
				int firstFloor = -1;
				int lastFloor = -1;
				for (int cc = c+1; cc < columns; cc++)
				{
					bool allPossible = true;
					bool hasGround = false;
					bool pastGround = false;
					bool allLeft = true;
					bool hasRight = false;
					for (int rr = r; rr <= lowestUp; rr++)
					{
						if (ground[cc + rr*columns] == GROUND_GROUND)
						{
							if (pastGround)
							{
								lowestUp = rr-1;
								break;
							}
						
							hasGround = true;
							int blockGround = glyphs.blockAt(cc, rr, true);
							if (firstFloor == -1)
							{
								if ((blockGround & BLOCK_LEFT) != BLOCK_LEFT)
								{
									allPossible = false;
									isPlatform = false;
									break;
								}
							}
							else if ((blockGround & BLOCK_LEFT) == BLOCK_LEFT)
							{
								isPlatform = false;
								break;
							}
							
							if (r == lowestUp)
							{
								if ((blockGround & BLOCK_TOP) != BLOCK_TOP || (blockGround & BLOCK_BOTTOM) != BLOCK_BOTTOM)
								{
									isPlatform = false;
									break;
								}
							}
							else if (rr == r)
							{
								if ((blockGround & BLOCK_TOP) != BLOCK_TOP)
								{
									isPlatform = false;
									break;
								}
								if ((blockGround & BLOCK_BOTTOM) == BLOCK_BOTTOM)
									lowestUp = rr;
							}
							else if (rr == lowestUp)
							{
								if ((blockGround & BLOCK_TOP) == BLOCK_TOP || (blockGround & BLOCK_BOTTOM) != BLOCK_BOTTOM)
								{
									isPlatform = false;
									break;
								}
							}
							else
							{
								if ((blockGround & BLOCK_TOP) == BLOCK_TOP)
								{
									isPlatform = false;
									break;
								}
								if ((blockGround & BLOCK_BOTTOM) == BLOCK_BOTTOM)
								{
									if (firstFloor == -1)
										lowestUp = rr;
									else
									{
										isPlatform = false;
										break;
									}
								}
							}

							if ((blockGround & BLOCK_RIGHT) != BLOCK_RIGHT)
								allLeft = false;
							else
								hasRight = true;
						}
						else
						{
							if (hasGround && !pastGround)
								lowestUp = rr;
							else
								pastGround = true;
						}
					}
					
					if (!isPlatform)
					{
						if (allPossible && firstFloor == -1)
						{
							int leftBound = Math.Max(0, r);
							int rightBound = Math.Min(rows-1, lowestUp);
							for (int rr = leftBound; rr <= rightBound; rr++)
							{
								if (ground[cc + rr*columns] == GROUND_GROUND)
								{
									int blockGround = glyphs.blockAt(cc, rr, true);
									if ((blockGround & BLOCK_LEFT) != BLOCK_LEFT)
									{
										allPossible = false;
										break;
									}
								}
								else
								{
									allPossible = false;
									break;
								}
							}
							
							if (allPossible)
							{
								firstFloor = cc;
								lastFloor = cc;
								tiles.addLandSpike(lastFloor, r, lastFloor, lowestUp, OBTEDOR.Direction.Direction_Left, 0, firstFloor-c);
								for (int rr = r; rr <= lowestUp; rr++)
									glyphs.stampInsideBlockAt(c, rr, 0);
							}
						}
						
						break;
					}
					else
					{
						if (hasGround)
						{
							if (pastGround)
							{
								isPlatform = false;
								break;
							}
							
							if (firstFloor < 0)
								firstFloor = cc;
							if (allLeft)
							{
								lastFloor = cc;
								break;
							}
							else if (hasRight)
							{
								isPlatform = false;
								break;
							}
						}
						else
						{
							if (firstFloor >= 0)
							{
								isPlatform = false;
								break;
							}
						}
					}
				}
				
				if (isPlatform)
				{
					// Example: arrows in column 2 and a block in columns 6..7 give widthMove 2 - 6
					// = -4, a move left by 4.
					if (lastFloor >= 0 && lastFloor <= columns)
					{
						int widthMove = c - firstFloor;
						OBTEDOR.MovingLandMass land = MovingLandMass_create(columns, rows, widthMove, 0);
						
						int outLeft = 10000;
						int outTop = 10000;
						int outRight = -1;
						int outBottom = -1;
						
						cascadeMovingPlatform(ref tiles, ref land, firstFloor, r, firstFloor, r, lastFloor+1, lowestUp+1, ref outLeft, ref outTop, ref outRight, ref outBottom);
						
						if (outRight >= 0)
						{
							MovingLandMass_shrink(ref land, outLeft, outTop, outRight, outBottom);
							tiles.addMovingPlatform(land);
						}

						for (int cc = firstFloor; cc <= lastFloor; cc++)
						for (int rr = r; rr <= lowestUp; rr++)
							ground[cc + rr * columns] = GROUND_AIR_TEMPORARILY;
					}
					
					for (int rr = r; rr <= lowestUp; rr++)
						glyphs.stampInsideBlockAt(c, rr, 0);
				}
			}
			else if (insideMark == BLOCK_CARAT_RIGHT)
			{
				// Mirror of the left case: columns to the left are scanned, the near side is RIGHT
				// and the far side LEFT. firstFloor is the nearer, larger column, so the bounds
				// start at lastFloor and the move is right by c - firstFloor.
				bool isPlatform = true;
				
				int blockUpper = 0;
					blockUpper = glyphs.blockAt(c, r-1, true);
					if ((blockUpper & BLOCK_INSIDE) == BLOCK_CARAT_RIGHT)
						continue;

				int lowestUp = rows - 1;
				for (int i = r+1; i < rows; i++)
				{
					int testBlock = glyphs.blockAt(c, i, false);
					if ((testBlock & BLOCK_INSIDE) != BLOCK_CARAT_RIGHT)
					{
						lowestUp = i - 1;
						break;
					}
				}
				
				int firstFloor = -1;
				int lastFloor = -1;
				for (int cc = c-1; cc >= 0; cc--)
				{
					bool allPossible = true;
					bool hasGround = false;
					bool pastGround = false;
					bool allRight = true;
					bool hasLeft = false;
					for (int rr = r; rr <= lowestUp; rr++)
					{
						if (ground[cc + rr*columns] == GROUND_GROUND)
						{
							if (pastGround)
							{
								lowestUp = rr-1;
								break;
							}
						
							hasGround = true;
							int blockGround = glyphs.blockAt(cc, rr, true);
							if (firstFloor == -1)
							{
								if ((blockGround & BLOCK_RIGHT) != BLOCK_RIGHT)
								{
									allPossible = false;
									isPlatform = false;
									break;
								}
							}
							else if ((blockGround & BLOCK_RIGHT) == BLOCK_RIGHT)
							{
								isPlatform = false;
								break;
							}
							
							if (r == lowestUp)
							{
								if ((blockGround & BLOCK_TOP) != BLOCK_TOP || (blockGround & BLOCK_BOTTOM) != BLOCK_BOTTOM)
								{
									isPlatform = false;
									break;
								}
							}
							else if (rr == r)
							{
								if ((blockGround & BLOCK_TOP) != BLOCK_TOP)
								{
									isPlatform = false;
									break;
								}
								if ((blockGround & BLOCK_BOTTOM) == BLOCK_BOTTOM)
									lowestUp = rr;
							}
							else if (rr == lowestUp)
							{
								if ((blockGround & BLOCK_TOP) == BLOCK_TOP || (blockGround & BLOCK_BOTTOM) != BLOCK_BOTTOM)
								{
									isPlatform = false;
									break;
								}
							}
							else
							{
								if ((blockGround & BLOCK_TOP) == BLOCK_TOP)
								{
									isPlatform = false;
									break;
								}
								if ((blockGround & BLOCK_BOTTOM) == BLOCK_BOTTOM)
								{
									if (firstFloor == -1)
										lowestUp = rr;
									else
									{
										isPlatform = false;
										break;
									}
								}
							}
							
							if ((blockGround & BLOCK_LEFT) != BLOCK_LEFT)
								allRight = false;
							else
								hasLeft = true;
						}
						else
						{
							if (hasGround && !pastGround)
								lowestUp = rr;
							else
								pastGround = true;
						}
					}
					
					if (!isPlatform)
					{
						if (allPossible && firstFloor == -1)
						{
							int leftBound = Math.Max(0, r);
							int rightBound = Math.Min(rows-1, lowestUp);
							for (int rr = leftBound; rr <= rightBound; rr++)
							{
								if (ground[cc + rr*columns] == GROUND_GROUND)
								{
									int blockGround = glyphs.blockAt(cc, rr, true);
									if ((blockGround & BLOCK_RIGHT) != BLOCK_RIGHT)
									{
										allPossible = false;
										break;
									}
								}
								else
								{
									allPossible = false;
									break;
								}
							}
							
							if (allPossible)
							{
								firstFloor = cc;
								lastFloor = cc;
								tiles.addLandSpike(lastFloor, r, lastFloor, lowestUp, OBTEDOR.Direction.Direction_Right, 0, c-lastFloor);
								for (int rr = r; rr <= lowestUp; rr++)
									glyphs.stampInsideBlockAt(c, rr, 0);
							}
						}
						
						break;
					}
					else
					{
						if (hasGround)
						{
							if (pastGround)
							{
								isPlatform = false;
								break;
							}
							
							if (firstFloor < 0)
								firstFloor = cc;
							if (allRight)
							{
								lastFloor = cc;
								break;
							}
							else if (hasLeft)
							{
								isPlatform = false;
								break;
							}
						}
						else
						{
							if (firstFloor >= 0)
							{
								isPlatform = false;
								break;
							}
						}
					}
				}
				
				if (isPlatform)
				{
					if (lastFloor >= 0)
					{
						int widthMove = c - firstFloor;
						OBTEDOR.MovingLandMass land = MovingLandMass_create(columns, rows, widthMove, 0);
						
						int outLeft = 10000;
						int outTop = 10000;
						int outRight = -1;
						int outBottom = -1;
						
						// Bounds run from the far column lastFloor up to, but not past, firstFloor
						// + 1.
						cascadeMovingPlatform(ref tiles, ref land, lastFloor, r, lastFloor, r, firstFloor+1, lowestUp+1, ref outLeft, ref outTop, ref outRight, ref outBottom);
						
						if (outRight >= 0)
						{
							MovingLandMass_shrink(ref land, outLeft, outTop, outRight, outBottom);
							tiles.addMovingPlatform(land);
						}

						for (int cc = lastFloor; cc <= firstFloor; cc++)
						for (int rr = r; rr <= lowestUp; rr++)
							ground[cc + rr * columns] = GROUND_AIR_TEMPORARILY;
					}
					
					for (int rr = r; rr <= lowestUp; rr++)
						glyphs.stampInsideBlockAt(c, rr, 0);
				}
			}
		}
	}
	
	/// <summary>
	/// Final hazard pass in row-major order. It orients each Spike_Point from the walls around it,
	/// picks fire tile shapes from adjacent fire, adds platforms under top edges in air, and turns
	/// SLASH or BACKSLASH air cells into fireballs or fire towers aimed at the nearest fire.
	/// </summary>
	protected static void InterpretGlyphs_HazardDirections(ref OBTEDOR.GlyphGrid glyphs, ref OBTEDOR.Sheet tiles, ref int[] ground, int columns, int rows)
	{
		for (int r = 0; r < rows; r++)
		for (int c = 0; c < columns; c++)
		{
			OBTEDOR.Tile tile = tiles.TileAtColumnRow(c, r);
			if (tile == OBTEDOR.Tile.Spike_Point)
			{
				int block = glyphs.blockAt(c, r, true);
				
				bool hasPlatformAbove = false;
				// A top edge with air above makes this row a platform, and such a spike keeps its
				// tile here.
				if (r > 0)
					hasPlatformAbove = CheckForPlatformAbove(ref glyphs, ref ground, ref tiles, c, r, columns, rows);
				
				if (!hasPlatformAbove)
				{
					bool betweenSpikes = false;
					OBTEDOR.Tile newTile = OBTEDOR.Tile.Empty;
					
					// The first wall found fixes the orientation, tested in the order below,
					// above, left, right, with the sheet border counting as a wall. A second wall
					// marks the spike as between walls, and it stays Spike_Point. Example: a
					// bottom edge over GROUND and nothing else gives Spike_WallBelow; a spike in
					// the bottom-left corner cell matches below and left and stays a point.
					if (r+1 == rows || ((block & BLOCK_BOTTOM) == BLOCK_BOTTOM && ground[c + (r+1) * columns] == GROUND_GROUND))
						newTile = OBTEDOR.Tile.Spike_WallBelow;
						
					if (r == 0 || ((block & BLOCK_TOP) == BLOCK_TOP && ground[c + (r-1) * columns] == GROUND_GROUND))
					{
						if (newTile == OBTEDOR.Tile.Empty)
							newTile = OBTEDOR.Tile.Spike_WallAbove;
						else
							betweenSpikes = true;
					}
					
					if (c == 0 || ((block & BLOCK_LEFT) == BLOCK_LEFT && ground[c-1 + r * columns] == GROUND_GROUND))
					{
						if (newTile == OBTEDOR.Tile.Empty)
							newTile = OBTEDOR.Tile.Spike_WallLeft;
						else
							betweenSpikes = true;
					}
					
					if (c+1 == columns || ((block & BLOCK_RIGHT) == BLOCK_RIGHT && ground[c+1 + r * columns] == GROUND_GROUND))
					{
						if (newTile == OBTEDOR.Tile.Empty)
							newTile = OBTEDOR.Tile.Spike_WallRight;
						else
							betweenSpikes = true;
					}
					
					// With no wall, the shape comes from which orthogonal neighbours are spikes,
					// passed as a BLOCK_* mask.
					if (newTile == OBTEDOR.Tile.Empty)
					{
						int spikes = 0;
						if (r > 0 && OBTEDOR.Utilities.Tile_IsSpike(tiles.TileAtColumnRow(c, r-1)))
							spikes = spikes | BLOCK_TOP;
						if (c > 0 && OBTEDOR.Utilities.Tile_IsSpike(tiles.TileAtColumnRow(c-1, r)))
							spikes = spikes | BLOCK_LEFT;
						if (c+1 < columns && OBTEDOR.Utilities.Tile_IsSpike(tiles.TileAtColumnRow(c+1, r)))
							spikes = spikes | BLOCK_RIGHT;
						if (r+1 < rows && OBTEDOR.Utilities.Tile_IsSpike(tiles.TileAtColumnRow(c, r+1)))
							spikes = spikes | BLOCK_BOTTOM;
						tiles.setSpikeBasedOnNeighbors(spikes, c, r);
					}
					else if (!betweenSpikes)
						tiles.SetTileAtColumnRow(newTile, c, r);
				}
			}
			else if (tile == OBTEDOR.Tile.Fire_Point)
			{
				// The fire shape comes from a mask of adjacent fire tiles; fire on the left and
				// the right gives LEFT | RIGHT = 3.
				int fires = 0;
				if (r > 0 && OBTEDOR.Utilities.Tile_IsFireHazard(tiles.TileAtColumnRow(c, r-1)))
					fires = fires | BLOCK_TOP;
				if (c > 0 && OBTEDOR.Utilities.Tile_IsFireHazard(tiles.TileAtColumnRow(c-1, r)))
					fires = fires | BLOCK_LEFT;
				if (c+1 < columns && OBTEDOR.Utilities.Tile_IsFireHazard(tiles.TileAtColumnRow(c+1, r)))
					fires = fires | BLOCK_RIGHT;
				if (r+1 < rows && OBTEDOR.Utilities.Tile_IsFireHazard(tiles.TileAtColumnRow(c, r+1)))
					fires = fires | BLOCK_BOTTOM;
        		tiles.setFireBasedOnNeighbors(fires, c, r);
			}
			else if (tile == OBTEDOR.Tile.Empty && ground[c + r * columns] == GROUND_AIR)
			{
				int block = glyphs.blockAt(c, r, true);
				int insideMark = block & BLOCK_INSIDE;
				
				int blockMark = 0;
				if (insideMark == BLOCK_SLASH)
					blockMark = BLOCK_SLASH;
				else if (insideMark == BLOCK_BACKSLASH)
					blockMark = BLOCK_BACKSLASH;
				else if (r > 0)
				{
					// Other air cells may sit under a top edge that forms a platform.
					CheckForPlatformAbove(ref glyphs, ref ground, ref tiles, c, r, columns, rows);
				}
				
				if (blockMark != 0)
				{
					// One scanner per direction: index 0 up, 1 down, 2 left, 3 right.
					PPFireballScanner[] scanners = new PPFireballScanner[4];
					for (int i = 0; i < scanners.Length; i++)
					{
						scanners[i].origin.column = c;
						scanners[i].origin.row = r;
						scanners[i].endPoint.column = c;
						scanners[i].endPoint.row = r;
						scanners[i].foundFirewall = 0;
						scanners[i].foundOrigin = false;
						scanners[i].stillScanning = true;
						switch (i)
						{
							case 0:
							{
								scanners[i].c_delta = 0;
								scanners[i].r_delta = -1;
								break;
							}
							case 1:
							{
								scanners[i].c_delta = 0;
								scanners[i].r_delta = 1;
								break;
							}
							case 2:
							{
								scanners[i].c_delta = -1;
								scanners[i].r_delta = 0;
								break;
							}
							case 3:
							{
								scanners[i].c_delta = 1;
								scanners[i].r_delta = 0;
								break;
							}
						}
					}
					
					// The four rays advance together, one cell per round, until every one has
					// stopped; the sheet border stops each of them at the latest.
					int radiusCheck = 1;
					while (scanners[0].stillScanning || scanners[1].stillScanning || scanners[2].stillScanning || scanners[3].stillScanning)
					{
						scanFireball(ref glyphs, ref tiles, ref ground, blockMark, c, r, radiusCheck, ref scanners[0], columns, rows);
						scanFireball(ref glyphs, ref tiles, ref ground, blockMark, c, r, radiusCheck, ref scanners[1], columns, rows);
						scanFireball(ref glyphs, ref tiles, ref ground, blockMark, c, r, radiusCheck, ref scanners[2], columns, rows);
						scanFireball(ref glyphs, ref tiles, ref ground, blockMark, c, r, radiusCheck, ref scanners[3], columns, rows);
						
						radiusCheck++;
					}
					
					// foundCounter counts the rays that hit fire, and foundFirewall the rays among
					// them with a marked path; the last such index is kept.
					int foundCounter = 0;
					int foundFirewall = 0;
					int foundOrigin = -1;
					int foundFirewallIndex = -1;
					for (int i = 0; i < 4; i++)
					{
						if (scanners[i].foundOrigin)
						{
							foundOrigin = i;
							foundCounter++;
							if (scanners[i].foundFirewall == 1)
							{
								foundFirewallIndex = i;
								foundFirewall++;
							}
						}
					}
					
					// Exactly one marked path gives a fire tower from the far end of the marked
					// cells to the fire. With several, the cell is ambiguous and gets nothing.
					if (foundFirewall == 1)
						tiles.addFireTower(scanners[foundFirewallIndex].endPoint.column, scanners[foundFirewallIndex].endPoint.row, scanners[foundFirewallIndex].origin.column, scanners[foundFirewallIndex].origin.row);
					else if (foundFirewall > 1)
						continue;
					else
					{
						// With no marked path, a single fire gives a fireball from it to this
						// cell, and several give the one at the smallest Manhattan distance.
						// Example: fire 3 cells above and 5 cells to the left picks the upward
						// ray, distance 3.
						if (foundCounter == 1)
							tiles.addFireball(scanners[foundOrigin].origin.column, scanners[foundOrigin].origin.row, scanners[foundOrigin].endPoint.column, scanners[foundOrigin].endPoint.row);
						else if (foundCounter > 1)
						{
							int closestDist = 1000;
							int closestIndex = -1;
							bool stillTied = true;
							for (int i = 0; i < 4; i++)
							{
								if (scanners[i].foundOrigin)
								{
									int dist = Mathf.Abs(scanners[i].origin.column - scanners[i].endPoint.column) + Mathf.Abs(scanners[i].origin.row - scanners[i].endPoint.row);
									if (dist < closestDist)
									{
										closestDist = dist;
										closestIndex = i;
										stillTied = false;
									}
									else if (dist == closestDist)
										stillTied = true;
								}
							}
							
							// On a tie both branches do the same thing: closestIndex holds the
							// first ray, in up, down, left, right order, that reached the smallest
							// distance.
							if (!stillTied)
							{
								foundOrigin = closestIndex;
								tiles.addFireball(scanners[foundOrigin].origin.column, scanners[foundOrigin].origin.row, scanners[foundOrigin].endPoint.column, scanners[foundOrigin].endPoint.row);
							}
							else
							{
								foundOrigin = closestIndex;
								tiles.addFireball(scanners[foundOrigin].origin.column, scanners[foundOrigin].origin.row, scanners[foundOrigin].endPoint.column, scanners[foundOrigin].endPoint.row);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs the passes on a copy of rawGlyphs in a fixed order: ground and sky, hidden walls to
	/// ground, ground and fire tiling, moving platforms, then hazard directions. The order carries
	/// data between passes. Hazards needs hidden walls as ground, Moving lifts the ground tiles
	/// that Hazards placed, and HazardDirections orients spikes against the final ground and
	/// platform tiles.
	/// </summary>
	protected static OBTEDOR.Sheet InterpretGlyphs(OBTEDOR.GlyphGrid rawGlyphs)
	{
		OBTEDOR.GlyphGrid glyphs = new OBTEDOR.GlyphGrid(rawGlyphs);
		
		int columns = rawGlyphs.columns();
		int rows = rawGlyphs.rows();

		OBTEDOR.Sheet sheet = new OBTEDOR.Sheet(columns, rows, OBTEDOR.Tile.Empty);
		int[] ground = new int[columns * rows];
		bool[,] boolGrid = new bool[columns+2, rows+2];

		InterpretGroundAndSky(ref glyphs, ref ground, ref sheet, ref boolGrid, columns, rows);

		InterpretGlyphs_HiddenToGround(ref glyphs, ref sheet, ref ground, columns, rows);

		InterpretGlyphs_Hazards(ref glyphs, ref sheet, ref ground, columns, rows);

		InterpretGlyphs_Moving(ref glyphs, ref sheet, ref ground, columns, rows);

		InterpretGlyphs_HazardDirections(ref glyphs, ref sheet, ref ground, columns, rows);

        sheet.SetNegativeTilesToEmpty();

		return sheet;
	}

	/// <summary>
	/// Detects a platform along the top edge of (c, r). The cell needs a top edge, and the tile
	/// above must be Empty, a spike or a platform. The cell above must be plain air without both
	/// side edges, or a chest cell. The platform extends right over air cells that are Empty or
	/// spikes, have a top edge and have the same kind of tile above. Example: top edges on (2,5),
	/// (3,5) and (4,5) under open air give Left, Middle and Right.
	/// </summary>
	private static bool CheckForPlatformAbove(ref OBTEDOR.GlyphGrid glyphs, ref int[] ground, ref OBTEDOR.Sheet tiles, int c, int r, int columns, int rows)
	{
		bool platformsWereAdded = false;
		
		int block = glyphs.blockAt(c, r, true);
		if ((block & BLOCK_TOP) == BLOCK_TOP)
		{
			OBTEDOR.Tile tileAbove = tiles.TileAtColumnRow(c, r-1);
			if (tileAbove == OBTEDOR.Tile.Empty || OBTEDOR.Utilities.Tile_IsSpikeOrPlatform(tileAbove))
			{
				int groundCheck = ground[c + (r-1) * columns];
				int blockAbove = glyphs.blockAt(c, r-1, true);
				// 1 and 16 are GROUND_AIR and GROUND_AIR_TEMPORARILY; 2+1 is BLOCK_RIGHT |
				// BLOCK_LEFT, and BLOCK_PLUS + BLOCK_OUTLINED is the outlined plus of a chest.
				if ((groundCheck == 1 && (blockAbove & (2+1)) != (2+1)) || (groundCheck == 16 && blockAbove == BLOCK_PLUS + BLOCK_OUTLINED))
				{
					int rightMostC = c;
					for (int i = c+1; i < columns; i++)
					{
						OBTEDOR.Tile tileCheck = tiles.TileAtColumnRow(i, r);
						if (ground[i + r * columns] != GROUND_AIR || (tileCheck != OBTEDOR.Tile.Empty && !OBTEDOR.Utilities.Tile_IsSpike(tileCheck)))
							break;
						
						int blockCheck = glyphs.blockAt(i, r, false);
						if ((blockCheck & BLOCK_TOP) != BLOCK_TOP)
							break;
						
						OBTEDOR.Tile tileAboveCheck = tiles.TileAtColumnRow(i, r-1);
						if (tileAboveCheck != OBTEDOR.Tile.Empty && !OBTEDOR.Utilities.Tile_IsSpikeOrPlatform(tileAboveCheck))
							break;
						
						rightMostC = i;
					}
					
					// Under a chest, a single cell becomes a platform only when ground lies beside
					// it, and the method returns true either way. Later cells of a laid run are no
					// longer Empty, so the callers' row-major loops do not start a new run inside
					// it.
					if (c == rightMostC)
					{
						if (groundCheck == 1)
							tiles.AddPlatformTileAtColumnRow(OBTEDOR.Tile.Platform_Point, c, r);
						else
						{
							if (c > 0 && ground[c - 1 + r * columns] == GROUND_GROUND || c < columns-1 && ground[c + 1 + r * columns] == GROUND_GROUND)
								tiles.AddPlatformTileAtColumnRow(OBTEDOR.Tile.Platform_Point, c, r);
						}
					}
					else
					{
						tiles.AddPlatformTileAtColumnRow(OBTEDOR.Tile.Platform_Left, c, r);
						for (int i = c+1; i < rightMostC; i++)
							tiles.AddPlatformTileAtColumnRow(OBTEDOR.Tile.Platform_Middle, i, r);
						tiles.AddPlatformTileAtColumnRow(OBTEDOR.Tile.Platform_Right, rightMostC, r);
					}
					
					platformsWereAdded = true;
				}
			}
		}
		
		return platformsWereAdded;
	}
	
	/// <summary>
	/// Debug dump of a ground array, one line per row with the row number padded to two characters:
	/// ? unknown, a air, g ground, h hazard, x temporary ground, . temporary air, + anything else.
	/// </summary>
	private static void printGround(OBTEDOR.GlyphGrid glyphs, int[] ground)
	{
		int columns = glyphs.columns();
		int rows = glyphs.rows();
		System.IO.StringWriter writer = new StringWriter();
		for (int r = 0; r < rows; r++)
		{
			if (r < 10)
				writer.Write(" ");
			writer.Write(r);
			writer.Write(": ");
			for (int c = 0; c < columns; c++)
			{
				int block = ground[c + r * columns];
				switch (block)
				{
				case GROUND_UNKNOWN:
					writer.Write("? ");
					break;
				case GROUND_AIR:
					writer.Write("a ");
					break;
				case GROUND_GROUND:
					writer.Write("g ");
					break;
				case GROUND_HAZARD:
					writer.Write("h ");
					break;
				case GROUND_GROUND_TEMPORARILY:
					writer.Write("x ");
					break;
				case GROUND_AIR_TEMPORARILY:
					writer.Write(". ");
					break;
				default:
					writer.Write("+ ");
				break;
				}
			}
			writer.WriteLine();
		}
		
		Debug.Log(writer.ToString());
	}
	
	/// <summary>
	/// Logs each check: failures as errors and passes as warnings, both under a fixed prefix that
	/// makes them easy to filter.
	/// </summary>
	private static void TEST_CHECK(bool pass, string description)
	{
		if (!pass)
			Debug.LogError("QZX: FAIL -- " + description);
		else
			Debug.LogWarning("QZX: PASS -- " + description);
	}
	
	/// <summary>
	/// Compares the tile in sheet.stillFeatures at (c, r) with the expected tile and reports both
	/// values in the message.
	/// </summary>
	private static void TEST_CHECK_SHEET_TILE(OBTEDOR.Sheet sheet, int c, int r, OBTEDOR.Tile targetTile, string message)
	{
		TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(c, r) == targetTile, "tile at [" + c + "][" + r + "] " + message + ": " + targetTile + " != " + sheet.stillFeatures.TileAtColumnRow(c, r));
	}

	/// <summary>
	/// Runs the regression set; TEST_LAVA_839_2 runs only from TEST.
	/// </summary>
	private static void TEST_REGRESSION()
	{
		TEST1();
        TEST2();
		TEST3();
		TEST5();
		TEST6();
		TEST7();
		TEST8();

        TEST_PLATFORM_SPIKE_733();
        TEST_PLATFORM_BOTTOM_ROW_840();
        TEST_PLATFORM_UNDER_CHEST_878();
        TEST_GROUND_BETWEEN_LAVA_839();
        TEST_GROUND_BETWEEN_HIDDEN_864();
	}

	/// <summary>
	/// Runs the two lava checks.
	/// </summary>
	public static void TEST()
	{
        TEST_GROUND_BETWEEN_LAVA_839();

        TEST_LAVA_839_2();
	}

    /// <summary>
    /// A stamp sheet with a lava block over columns 0..2 and rows 1..4, with (1,2) and (1,3)
    /// cleared. It expects a ring of fire tiles around the empty middle and empty cells beside the
    /// block.
    /// </summary>
    private static void TEST_LAVA_839_2()
    {   
        OBTEDOR.GlyphGrid stampGrid = new OBTEDOR.GlyphGrid(6, 6);
        for (int r = 1; r <= 4; r++)
        {
            for (int c = 0; c < 3; c++)
            {
                stampGrid.stampInsideBlockAt(c, r, BLOCK_LAVA_STAMP);
            }
        }
        stampGrid.stampInsideBlockAt(1, 2, 0);
        stampGrid.stampInsideBlockAt(1, 3, 0);
        
        OBTEDOR.GlyphSheet stampSheet = new OBTEDOR.GlyphSheet(stampGrid, OBTEDOR.SheetMode.Stamp, 666);
        OBTEDOR.Sheet sheet = new OBTEDOR.Sheet();
        
        OBTEDORProcessing.ProcessGlyphs(stampSheet, ref sheet);
        
        TEST_CHECK_SHEET_TILE(sheet, 0, 1, OBTEDOR.Tile.Fire_TopLeft, "is not FIRE");
        TEST_CHECK_SHEET_TILE(sheet, 1, 1, OBTEDOR.Tile.Fire_Horizontal, "is not FIRE");
        TEST_CHECK_SHEET_TILE(sheet, 2, 1, OBTEDOR.Tile.Fire_TopRight, "is not FIRE");
        TEST_CHECK_SHEET_TILE(sheet, 0, 2, OBTEDOR.Tile.Fire_Vertical, "is not FIRE");
        TEST_CHECK_SHEET_TILE(sheet, 1, 2, OBTEDOR.Tile.Empty, "is not EMPTY");
        TEST_CHECK_SHEET_TILE(sheet, 2, 2, OBTEDOR.Tile.Fire_Vertical, "is not FIRE");
        TEST_CHECK_SHEET_TILE(sheet, 0, 3, OBTEDOR.Tile.Fire_Vertical, "is not FIRE");
        TEST_CHECK_SHEET_TILE(sheet, 1, 3, OBTEDOR.Tile.Empty, "is not EMPTY");
        TEST_CHECK_SHEET_TILE(sheet, 2, 3, OBTEDOR.Tile.Fire_Vertical, "is not FIRE");
        TEST_CHECK_SHEET_TILE(sheet, 0, 4, OBTEDOR.Tile.Fire_BottomLeft, "is not FIRE");
        TEST_CHECK_SHEET_TILE(sheet, 1, 4, OBTEDOR.Tile.Fire_Horizontal, "is not FIRE");
        TEST_CHECK_SHEET_TILE(sheet, 2, 4, OBTEDOR.Tile.Fire_BottomRight, "is not FIRE");
        
        TEST_CHECK_SHEET_TILE(sheet, 3, 2, OBTEDOR.Tile.Empty, "is not EMPTY");
        TEST_CHECK_SHEET_TILE(sheet, 4, 2, OBTEDOR.Tile.Empty, "is not EMPTY");
        TEST_CHECK_SHEET_TILE(sheet, 5, 2, OBTEDOR.Tile.Empty, "is not EMPTY");
        TEST_CHECK_SHEET_TILE(sheet, 3, 3, OBTEDOR.Tile.Empty, "is not EMPTY");
        TEST_CHECK_SHEET_TILE(sheet, 4, 3, OBTEDOR.Tile.Empty, "is not EMPTY");
        TEST_CHECK_SHEET_TILE(sheet, 5, 3, OBTEDOR.Tile.Empty, "is not EMPTY");
    }

    /// <summary>
    /// A chest (outlined PLUS) at (2,1) over various stamps on row 2. It expects the chest cell
    /// Empty with exactly one treasure chest recorded, and platform stamps tiled Left, Middle and
    /// Right. A lone platform stamp under the chest should stay Empty, and a gap beside ground
    /// stamps should become Platform_Point.
    /// </summary>
    private static void TEST_PLATFORM_UNDER_CHEST_878()
    {
        OBTEDOR.GlyphGrid stampGrid = new OBTEDOR.GlyphGrid(5, 5);
        
        int r = 2;
        stampGrid.stampInsideBlockAt(2, r-1, BLOCK_PLUS);
        stampGrid.addEdgeAt(2, r-1, BLOCK_OUTLINED, true);
        for (int c = 0; c < 5; c++)
            stampGrid.stampInsideBlockAt(c, r, BLOCK_PLATFORM_STAMP);

        OBTEDOR.GlyphSheet stampSheet = new OBTEDOR.GlyphSheet(stampGrid, OBTEDOR.SheetMode.Stamp, 666);
        OBTEDOR.Sheet sheet = new OBTEDOR.Sheet();
        
        OBTEDORProcessing.ProcessGlyphs(stampSheet, ref sheet);
        
        TEST_CHECK_SHEET_TILE(sheet, 2, r-1, OBTEDOR.Tile.Empty, "is Empty (for Treasure Chest)");
        TEST_CHECK(sheet.stillFeatures.treasureChests.Count == 1, "has treasure chest");
        TEST_CHECK(sheet.stillFeatures.treasureChests[0].location == new OBTEDOR.GridLocation(2, r-1), "has treasure chest at [2][" + (r-1) + "]");
        
        TEST_CHECK_SHEET_TILE(sheet, 0, r, OBTEDOR.Tile.Platform_Left, "is PLATFORM");
        TEST_CHECK_SHEET_TILE(sheet, 1, r, OBTEDOR.Tile.Platform_Middle, "is PLATFORM");
        TEST_CHECK_SHEET_TILE(sheet, 2, r, OBTEDOR.Tile.Platform_Middle, "is PLATFORM");
        TEST_CHECK_SHEET_TILE(sheet, 3, r, OBTEDOR.Tile.Platform_Middle, "is PLATFORM");
        TEST_CHECK_SHEET_TILE(sheet, 4, r, OBTEDOR.Tile.Platform_Right, "is PLATFORM");

        OBTEDOR.GlyphGrid stampGrid2 = new OBTEDOR.GlyphGrid(5, 5);
        
        r = 2;
        stampGrid2.stampInsideBlockAt(2, r-1, BLOCK_PLUS);
        stampGrid2.addEdgeAt(2, r-1, BLOCK_OUTLINED, true);
        for (int c = 0; c < 3; c++)
            stampGrid2.stampInsideBlockAt(c, r, BLOCK_PLATFORM_STAMP);

        OBTEDOR.GlyphSheet stampSheet2 = new OBTEDOR.GlyphSheet(stampGrid2, OBTEDOR.SheetMode.Stamp, 666);
        OBTEDOR.Sheet sheet2 = new OBTEDOR.Sheet();
        
        OBTEDORProcessing.ProcessGlyphs(stampSheet2, ref sheet2);
        
        TEST_CHECK_SHEET_TILE(sheet2, 2, r-1, OBTEDOR.Tile.Empty, "is Empty (for Treasure Chest)");
        TEST_CHECK(sheet2.stillFeatures.treasureChests.Count == 1, "has treasure chest");
        TEST_CHECK(sheet2.stillFeatures.treasureChests[0].location == new OBTEDOR.GridLocation(2, r-1), "has treasure chest at [2][" + (r-1) + "]");
        
        TEST_CHECK_SHEET_TILE(sheet2, 0, r, OBTEDOR.Tile.Platform_Left, "is PLATFORM");
        TEST_CHECK_SHEET_TILE(sheet2, 1, r, OBTEDOR.Tile.Platform_Middle, "is PLATFORM");
        TEST_CHECK_SHEET_TILE(sheet2, 2, r, OBTEDOR.Tile.Platform_Right, "is PLATFORM");

        OBTEDOR.GlyphGrid stampGrid3 = new OBTEDOR.GlyphGrid(5, 5);
        
        r = 2;
        stampGrid3.stampInsideBlockAt(2, r-1, BLOCK_PLUS);
        stampGrid3.addEdgeAt(2, r-1, BLOCK_OUTLINED, true);
        for (int c = 2; c < 5; c++)
            stampGrid3.stampInsideBlockAt(c, r, BLOCK_PLATFORM_STAMP);

        OBTEDOR.GlyphSheet stampSheet3 = new OBTEDOR.GlyphSheet(stampGrid3, OBTEDOR.SheetMode.Stamp, 666);
        OBTEDOR.Sheet sheet3 = new OBTEDOR.Sheet();
        
        OBTEDORProcessing.ProcessGlyphs(stampSheet3, ref sheet3);
        
        TEST_CHECK_SHEET_TILE(sheet3, 2, r-1, OBTEDOR.Tile.Empty, "is Empty (for Treasure Chest)");
        TEST_CHECK(sheet3.stillFeatures.treasureChests.Count == 1, "has treasure chest");
        TEST_CHECK(sheet3.stillFeatures.treasureChests[0].location == new OBTEDOR.GridLocation(2, r-1), "has treasure chest at [2][" + (r-1) + "]");
        
        TEST_CHECK_SHEET_TILE(sheet3, 2, r, OBTEDOR.Tile.Platform_Left, "is PLATFORM");
        TEST_CHECK_SHEET_TILE(sheet3, 3, r, OBTEDOR.Tile.Platform_Middle, "is PLATFORM");
        TEST_CHECK_SHEET_TILE(sheet3, 4, r, OBTEDOR.Tile.Platform_Right, "is PLATFORM");

        OBTEDOR.GlyphGrid stampGrid4 = new OBTEDOR.GlyphGrid(5, 5);
        
        r = 2;
        stampGrid4.stampInsideBlockAt(2, r-1, BLOCK_PLUS);
        stampGrid4.addEdgeAt(2, r-1, BLOCK_OUTLINED, true);
        stampGrid4.stampInsideBlockAt(2, r, BLOCK_PLATFORM_STAMP);

        OBTEDOR.GlyphSheet stampSheet4 = new OBTEDOR.GlyphSheet(stampGrid4, OBTEDOR.SheetMode.Stamp, 666);
        OBTEDOR.Sheet sheet4 = new OBTEDOR.Sheet();
        
        OBTEDORProcessing.ProcessGlyphs(stampSheet4, ref sheet4);
        
        TEST_CHECK_SHEET_TILE(sheet4, 2, r-1, OBTEDOR.Tile.Empty, "is Empty (for Treasure Chest)");
        TEST_CHECK(sheet4.stillFeatures.treasureChests.Count == 1, "has treasure chest");
        TEST_CHECK(sheet4.stillFeatures.treasureChests[0].location == new OBTEDOR.GridLocation(2, r-1), "has treasure chest at [2][" + (r-1) + "]");
        TEST_CHECK_SHEET_TILE(sheet4, 2, r, OBTEDOR.Tile.Empty, "is EMPTY");
        
        OBTEDOR.GlyphGrid stampGrid5 = new OBTEDOR.GlyphGrid(5, 5);
        
        r = 2;
        stampGrid5.stampInsideBlockAt(2, r-1, BLOCK_PLUS);
        stampGrid5.addEdgeAt(2, r-1, BLOCK_OUTLINED, true);
        for (int c = 0; c < 2; c++)
            stampGrid5.stampInsideBlockAt(c, r, BLOCK_GROUND_STAMP);

        OBTEDOR.GlyphSheet stampSheet5 = new OBTEDOR.GlyphSheet(stampGrid5, OBTEDOR.SheetMode.Stamp, 666);
        OBTEDOR.Sheet sheet5 = new OBTEDOR.Sheet();
        
        OBTEDORProcessing.ProcessGlyphs(stampSheet5, ref sheet5);
        
        TEST_CHECK_SHEET_TILE(sheet5, 2, r-1, OBTEDOR.Tile.Empty, "is Empty (for Treasure Chest)");
        TEST_CHECK(sheet5.stillFeatures.treasureChests.Count == 1, "has treasure chest");
        TEST_CHECK(sheet5.stillFeatures.treasureChests[0].location == new OBTEDOR.GridLocation(2, r-1), "has treasure chest at [2][" + (r-1) + "]");
        
        TEST_CHECK_SHEET_TILE(sheet5, 0, r, OBTEDOR.Tile.Ground_LeftCap, "is GROUND");
        TEST_CHECK_SHEET_TILE(sheet5, 1, r, OBTEDOR.Tile.Ground_RightCap, "is GROUND");
        TEST_CHECK_SHEET_TILE(sheet5, 2, r, OBTEDOR.Tile.Platform_Point, "is PLATFORM");
        
        OBTEDOR.GlyphGrid stampGrid6 = new OBTEDOR.GlyphGrid(5, 5);
        
        r = 2;
        stampGrid6.stampInsideBlockAt(2, r-1, BLOCK_PLUS);
        stampGrid6.addEdgeAt(2, r-1, BLOCK_OUTLINED, true);
        for (int c = 3; c < 5; c++)
            stampGrid6.stampInsideBlockAt(c, r, BLOCK_GROUND_STAMP);

        OBTEDOR.GlyphSheet stampSheet6 = new OBTEDOR.GlyphSheet(stampGrid6, OBTEDOR.SheetMode.Stamp, 666);
        OBTEDOR.Sheet sheet6 = new OBTEDOR.Sheet();
        
        OBTEDORProcessing.ProcessGlyphs(stampSheet6, ref sheet6);
        
        TEST_CHECK_SHEET_TILE(sheet6, 2, r-1, OBTEDOR.Tile.Empty, "is Empty (for Treasure Chest)");
        TEST_CHECK(sheet6.stillFeatures.treasureChests.Count == 1, "has treasure chest");
        TEST_CHECK(sheet6.stillFeatures.treasureChests[0].location == new OBTEDOR.GridLocation(2, r-1), "has treasure chest at [2][" + (r-1) + "]");
        
        TEST_CHECK_SHEET_TILE(sheet6, 2, r, OBTEDOR.Tile.Platform_Point, "is PLATFORM");
        TEST_CHECK_SHEET_TILE(sheet6, 3, r, OBTEDOR.Tile.Ground_LeftCap, "is GROUND");
        TEST_CHECK_SHEET_TILE(sheet6, 4, r, OBTEDOR.Tile.Ground_RightCap, "is GROUND");
        
        OBTEDOR.GlyphGrid stampGrid7 = new OBTEDOR.GlyphGrid(5, 5);
        
        r = 2;
        stampGrid7.stampInsideBlockAt(2, r-1, BLOCK_PLUS);
        stampGrid7.addEdgeAt(2, r-1, BLOCK_OUTLINED, true);
        for (int c = 0; c < 2; c++)
            stampGrid7.stampInsideBlockAt(c, r, BLOCK_GROUND_STAMP);
        for (int c = 3; c < 5; c++)
            stampGrid7.stampInsideBlockAt(c, r, BLOCK_GROUND_STAMP);

        OBTEDOR.GlyphSheet stampSheet7 = new OBTEDOR.GlyphSheet(stampGrid7, OBTEDOR.SheetMode.Stamp, 666);
        OBTEDOR.Sheet sheet7 = new OBTEDOR.Sheet();
        
        OBTEDORProcessing.ProcessGlyphs(stampSheet7, ref sheet7);
        
        TEST_CHECK_SHEET_TILE(sheet7, 2, r-1, OBTEDOR.Tile.Empty, "is Empty (for Treasure Chest)");
        TEST_CHECK(sheet7.stillFeatures.treasureChests.Count == 1, "has treasure chest");
        TEST_CHECK(sheet7.stillFeatures.treasureChests[0].location == new OBTEDOR.GridLocation(2, r-1), "has treasure chest at [2][" + (r-1) + "]");
        
        TEST_CHECK_SHEET_TILE(sheet7, 0, r, OBTEDOR.Tile.Ground_LeftCap, "is GROUND");
        TEST_CHECK_SHEET_TILE(sheet7, 1, r, OBTEDOR.Tile.Ground_RightCap, "is GROUND");
        TEST_CHECK_SHEET_TILE(sheet7, 2, r, OBTEDOR.Tile.Platform_Point, "is PLATFORM");
        TEST_CHECK_SHEET_TILE(sheet7, 3, r, OBTEDOR.Tile.Ground_LeftCap, "is GROUND");
        TEST_CHECK_SHEET_TILE(sheet7, 4, r, OBTEDOR.Tile.Ground_RightCap, "is GROUND");
    }

    /// <summary>
    /// Ground strips with outlined DOUBLE_VERTICAL end cells, one row and then two rows tall. It
    /// expects hidden-wall caps or corners in columns 0 and 4 and ground tiles between them.
    /// </summary>
    private static void TEST_GROUND_BETWEEN_HIDDEN_864()
    {
        OBTEDOR.GlyphGrid stampGrid = new OBTEDOR.GlyphGrid(5, 5);
        
        int r = 2;
        for (int c = 0; c < 5; c++)
            stampGrid.stampInsideBlockAt(c, r, BLOCK_GROUND_STAMP);
        stampGrid.stampInsideBlockAt(0, r, BLOCK_DOUBLE_VERTICAL);
        stampGrid.addEdgeAt(0, r, BLOCK_OUTLINED, true);
        stampGrid.stampInsideBlockAt(4, r, BLOCK_DOUBLE_VERTICAL);
        stampGrid.addEdgeAt(4, r, BLOCK_OUTLINED, true);

        OBTEDOR.GlyphSheet stampSheet = new OBTEDOR.GlyphSheet(stampGrid, OBTEDOR.SheetMode.Stamp, 666);
        OBTEDOR.Sheet sheet = new OBTEDOR.Sheet();
        
        OBTEDORProcessing.ProcessGlyphs(stampSheet, ref sheet);
        
        TEST_CHECK_SHEET_TILE(sheet, 0, r, OBTEDOR.Tile.HiddenWall_LeftCap, "is HIDDEN");
        TEST_CHECK_SHEET_TILE(sheet, 1, r, OBTEDOR.Tile.Ground_Horizontal, "is GROUND");
        TEST_CHECK_SHEET_TILE(sheet, 2, r, OBTEDOR.Tile.Ground_Horizontal, "is GROUND");
        TEST_CHECK_SHEET_TILE(sheet, 3, r, OBTEDOR.Tile.Ground_Horizontal, "is GROUND");
        TEST_CHECK_SHEET_TILE(sheet, 4, r, OBTEDOR.Tile.HiddenWall_RightCap, "is HIDDEN");

        OBTEDOR.GlyphGrid stampGrid2 = new OBTEDOR.GlyphGrid(5, 5);
        
        for (r = 2; r <= 3; r++)
        {
            for (int c = 0; c < 5; c++)
                stampGrid2.stampInsideBlockAt(c, r, BLOCK_GROUND_STAMP);
            stampGrid2.stampInsideBlockAt(0, r, BLOCK_DOUBLE_VERTICAL);
            stampGrid2.addEdgeAt(0, r, BLOCK_OUTLINED, true);
            stampGrid2.stampInsideBlockAt(4, r, BLOCK_DOUBLE_VERTICAL);
            stampGrid2.addEdgeAt(4, r, BLOCK_OUTLINED, true);
        }

        OBTEDOR.GlyphSheet stampSheet2 = new OBTEDOR.GlyphSheet(stampGrid2, OBTEDOR.SheetMode.Stamp, 666);
        OBTEDOR.Sheet sheet2 = new OBTEDOR.Sheet();
        
        OBTEDORProcessing.ProcessGlyphs(stampSheet2, ref sheet2);
        
        TEST_CHECK_SHEET_TILE(sheet2, 0, 2, OBTEDOR.Tile.HiddenWall_TopLeft, "is HIDDEN");
        TEST_CHECK_SHEET_TILE(sheet2, 1, 2, OBTEDOR.Tile.Ground_Top, "is GROUND");
        TEST_CHECK_SHEET_TILE(sheet2, 2, 2, OBTEDOR.Tile.Ground_Top, "is GROUND");
        TEST_CHECK_SHEET_TILE(sheet2, 3, 2, OBTEDOR.Tile.Ground_Top, "is GROUND");
        TEST_CHECK_SHEET_TILE(sheet2, 4, 2, OBTEDOR.Tile.HiddenWall_TopRight, "is HIDDEN");
        TEST_CHECK_SHEET_TILE(sheet2, 0, 3, OBTEDOR.Tile.HiddenWall_BottomLeft, "is HIDDEN");
        TEST_CHECK_SHEET_TILE(sheet2, 1, 3, OBTEDOR.Tile.Ground_Bottom, "is GROUND");
        TEST_CHECK_SHEET_TILE(sheet2, 2, 3, OBTEDOR.Tile.Ground_Bottom, "is GROUND");
        TEST_CHECK_SHEET_TILE(sheet2, 3, 3, OBTEDOR.Tile.Ground_Bottom, "is GROUND");
        TEST_CHECK_SHEET_TILE(sheet2, 4, 3, OBTEDOR.Tile.HiddenWall_BottomRight, "is HIDDEN");
    }

    /// <summary>
    /// Ground strips with lava at both ends, one row and then two rows tall. It expects fire tiles
    /// in columns 0 and 4 and ground shapes between them.
    /// </summary>
    public static void TEST_GROUND_BETWEEN_LAVA_839()
    {
        OBTEDOR.GlyphGrid stampGrid = new OBTEDOR.GlyphGrid(5, 5);
        
        for (int c = 0; c < 5; c++)
            stampGrid.stampInsideBlockAt(c, 2, BLOCK_GROUND_STAMP);
        stampGrid.stampInsideBlockAt(0, 2, BLOCK_LAVA_STAMP);
        stampGrid.stampInsideBlockAt(4, 2, BLOCK_LAVA_STAMP);

        OBTEDOR.GlyphSheet stampSheet = new OBTEDOR.GlyphSheet(stampGrid, OBTEDOR.SheetMode.Stamp, 666);
        OBTEDOR.Sheet sheet;
        sheet = new OBTEDOR.Sheet();
        
        OBTEDORProcessing.ProcessGlyphs(stampSheet, ref sheet);
        
        TEST_CHECK_SHEET_TILE(sheet, 0, 2, OBTEDOR.Tile.Fire_Vertical, "is not FIRE");
        TEST_CHECK_SHEET_TILE(sheet, 1, 2, OBTEDOR.Tile.Ground_LeftCap, "is not GROUND");
        TEST_CHECK_SHEET_TILE(sheet, 2, 2, OBTEDOR.Tile.Ground_Horizontal, "is not GROUND");
        TEST_CHECK_SHEET_TILE(sheet, 3, 2, OBTEDOR.Tile.Ground_RightCap, "is not GROUND");
        TEST_CHECK_SHEET_TILE(sheet, 4, 2, OBTEDOR.Tile.Fire_Vertical, "is not FIRE");
        
        OBTEDOR.GlyphGrid stampGrid2 = new OBTEDOR.GlyphGrid(5, 6);
        
        for (int c = 0; c < 5; c++)
        {
            stampGrid2.stampInsideBlockAt(c, 2, BLOCK_GROUND_STAMP);
            stampGrid2.stampInsideBlockAt(c, 3, BLOCK_GROUND_STAMP);
        }
        stampGrid2.stampInsideBlockAt(0, 2, BLOCK_LAVA_STAMP);
        stampGrid2.stampInsideBlockAt(4, 2, BLOCK_LAVA_STAMP);
        stampGrid2.stampInsideBlockAt(0, 3, BLOCK_LAVA_STAMP);
        stampGrid2.stampInsideBlockAt(4, 3, BLOCK_LAVA_STAMP);

        OBTEDOR.GlyphSheet stampSheet2 = new OBTEDOR.GlyphSheet(stampGrid2, OBTEDOR.SheetMode.Stamp, 666);
        OBTEDOR.Sheet sheet2;
        sheet2 = new OBTEDOR.Sheet();
        
        OBTEDORProcessing.ProcessGlyphs(stampSheet2, ref sheet2);
        
        TEST_CHECK_SHEET_TILE(sheet2, 0, 2, OBTEDOR.Tile.Fire_TopCap, "is not FIRE");
        TEST_CHECK_SHEET_TILE(sheet2, 1, 2, OBTEDOR.Tile.Ground_TopLeft, "is not GROUND");
        TEST_CHECK_SHEET_TILE(sheet2, 2, 2, OBTEDOR.Tile.Ground_Top, "is not GROUND");
        TEST_CHECK_SHEET_TILE(sheet2, 3, 2, OBTEDOR.Tile.Ground_TopRight, "is not GROUND");
        TEST_CHECK_SHEET_TILE(sheet2, 4, 2, OBTEDOR.Tile.Fire_TopCap, "is not FIRE");
        TEST_CHECK_SHEET_TILE(sheet2, 0, 3, OBTEDOR.Tile.Fire_BottomCap, "is not FIRE");
        TEST_CHECK_SHEET_TILE(sheet2, 1, 3, OBTEDOR.Tile.Ground_BottomLeft, "is not GROUND");
        TEST_CHECK_SHEET_TILE(sheet2, 2, 3, OBTEDOR.Tile.Ground_Bottom, "is not GROUND");
        TEST_CHECK_SHEET_TILE(sheet2, 3, 3, OBTEDOR.Tile.Ground_BottomRight, "is not GROUND");
        TEST_CHECK_SHEET_TILE(sheet2, 4, 3, OBTEDOR.Tile.Fire_BottomCap, "is not FIRE");
    }

    /// <summary>
    /// A ground stamp strip on the bottom row; it expects caps at the ends and Ground_Horizontal
    /// between them.
    /// </summary>
    public static void TEST_PLATFORM_BOTTOM_ROW_840()
    {
        OBTEDOR.GlyphGrid stampGrid = new OBTEDOR.GlyphGrid(5, 5);
        
        for (int c = 0; c < 5; c++)
            stampGrid.stampInsideBlockAt(c, 4, BLOCK_GROUND_STAMP);

        OBTEDOR.GlyphSheet stampSheet = new OBTEDOR.GlyphSheet(stampGrid, OBTEDOR.SheetMode.Stamp, 666);
        OBTEDOR.Sheet sheet;
        sheet = new OBTEDOR.Sheet();
        
        OBTEDORProcessing.ProcessGlyphs(stampSheet, ref sheet);
        
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(0, 4) == OBTEDOR.Tile.Ground_LeftCap, "tile at [0][4] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(0, 4));
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(1, 4) == OBTEDOR.Tile.Ground_Horizontal, "tile at [1][4] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(1, 4));
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(2, 4) == OBTEDOR.Tile.Ground_Horizontal, "tile at [2][4] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(2, 4));
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(3, 4) == OBTEDOR.Tile.Ground_Horizontal, "tile at [3][4] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(3, 4));
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(4, 4) == OBTEDOR.Tile.Ground_RightCap, "tile at [4][4] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(4, 4));
    }

    /// <summary>
    /// Round trip of a platform spike stamp. The glyph form should hold TOP + X at (2,2) and a
    /// mirrored BOTTOM edge at (2,1), and converting back should give the same stamp.
    /// </summary>
    public static void TEST_PLATFORM_SPIKE_733()
    {
        OBTEDOR.GlyphGrid stampGrid = new OBTEDOR.GlyphGrid(5, 5);
        stampGrid.stampInsideBlockAt(2, 2, BLOCK_PLATFORM_SPIKE);
        
        OBTEDOR.GlyphGrid grid = convertedGridFromModeToMode(stampGrid, OBTEDOR.SheetMode.Stamp, OBTEDOR.SheetMode.Glyph);
        
        TEST_CHECK(grid.blockAt(2, 1, false) == BLOCK_BOTTOM, "glyph at [2][1] is BLOCK_BOTTOM: " + grid.blockAt(2, 1, false));
        TEST_CHECK(grid.blockAt(2, 2, false) == BLOCK_TOP + BLOCK_X, "glyph at [2][2] is platform spike: " + grid.blockAt(2, 2, false));
        
        OBTEDOR.GlyphGrid newStampGrid = convertedGridFromModeToMode(grid, OBTEDOR.SheetMode.Glyph, OBTEDOR.SheetMode.Stamp);
        
        TEST_CHECK(stampGrid.blockAt(2, 2, false) == newStampGrid.blockAt(2, 2, false), "stamp at [2][2] is preserved: " + stampGrid.blockAt(2, 2, false) + " vs " + newStampGrid.blockAt(2, 2, false));
    }

    /// <summary>
    /// Stamp version of TEST7: a three-row block on rows 4..6 and a strip on row 8 of a 10x10
    /// sheet.
    /// </summary>
    public static void TEST8()
    {
        OBTEDOR.GlyphGrid stampGrid = new OBTEDOR.GlyphGrid(10, 10);
        
        for (int c = 0; c < 10; c++)
        {
            stampGrid.stampInsideBlockAt(c, 4, BLOCK_GROUND_STAMP);
            stampGrid.stampInsideBlockAt(c, 5, BLOCK_GROUND_STAMP);
            stampGrid.stampInsideBlockAt(c, 6, BLOCK_GROUND_STAMP);

            stampGrid.stampInsideBlockAt(c, 8, BLOCK_GROUND_STAMP);
        }

        OBTEDOR.GlyphSheet stampSheet = new OBTEDOR.GlyphSheet(stampGrid, OBTEDOR.SheetMode.Stamp, 666);
        OBTEDOR.Sheet sheet;
        sheet = new OBTEDOR.Sheet();
        
        OBTEDORProcessing.ProcessGlyphs(stampSheet, ref sheet);
        
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(0, 4) == OBTEDOR.Tile.Ground_TopLeft, "tile at [0][4] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(0, 4));
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(0, 5) == OBTEDOR.Tile.Ground_Left, "tile at [0][5] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(0, 5));
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(0, 6) == OBTEDOR.Tile.Ground_BottomLeft, "tile at [0][6] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(0, 6));
        for (int i = 1; i < 9; i++)
        {
            TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(i, 4) == OBTEDOR.Tile.Ground_Top, "tile at [" + i + "][4] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(i, 4));
            TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(i, 5) == OBTEDOR.Tile.Ground_Center, "tile at [" + i + "][5] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(i, 5));
            TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(i, 6) == OBTEDOR.Tile.Ground_Bottom, "tile at [" + i + "][6] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(i, 6));
        }
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(9, 4) == OBTEDOR.Tile.Ground_TopRight, "tile at [9][4] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(9, 4));
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(9, 5) == OBTEDOR.Tile.Ground_Right, "tile at [9][5] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(9, 5));
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(9, 6) == OBTEDOR.Tile.Ground_BottomRight, "tile at [9][6] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(9, 6));

        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(0, 8) == OBTEDOR.Tile.Ground_LeftCap, "tile at [0][8] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(0, 8));
        for (int i = 1; i < 9; i++)
        {
            TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(i, 8) == OBTEDOR.Tile.Ground_Horizontal, "tile at [" + i + "][8] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(i, 8));
        }
        
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(9, 8) == OBTEDOR.Tile.Ground_RightCap, "tile at [9][8] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(9, 8));
    }

    /// <summary>
    /// Glyph version of TEST8, with edges drawn on rows 4, 6 and 8; it expects the same tiles.
    /// </summary>
    public static void TEST7()
    {
        OBTEDOR.GlyphGrid stampGrid = new OBTEDOR.GlyphGrid(10, 10);
        
        for (int c = 0; c < 10; c++)
        {
            stampGrid.addEdgeAt(c, 4, BLOCK_TOP, true);
            stampGrid.addEdgeAt(c, 6, BLOCK_BOTTOM, true);
            
            stampGrid.addEdgeAt(c, 8, BLOCK_TOP+BLOCK_BOTTOM, true);
        }
        
        OBTEDOR.GlyphSheet stampSheet = new OBTEDOR.GlyphSheet(stampGrid, OBTEDOR.SheetMode.Glyph, 666);
        OBTEDOR.Sheet sheet;
        sheet = new OBTEDOR.Sheet();
        
        OBTEDORProcessing.ProcessGlyphs(stampSheet, ref sheet);
        
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(0, 4) == OBTEDOR.Tile.Ground_TopLeft, "tile at [0][4] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(0, 4));
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(0, 5) == OBTEDOR.Tile.Ground_Left, "tile at [0][5] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(0, 5));
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(0, 6) == OBTEDOR.Tile.Ground_BottomLeft, "tile at [0][6] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(0, 6));
        for (int i = 1; i < 9; i++)
        {
            TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(i, 4) == OBTEDOR.Tile.Ground_Top, "tile at [" + i + "][4] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(i, 4));
            TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(i, 5) == OBTEDOR.Tile.Ground_Center, "tile at [" + i + "][5] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(i, 5));
            TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(i, 6) == OBTEDOR.Tile.Ground_Bottom, "tile at [" + i + "][6] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(i, 6));
        }
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(9, 4) == OBTEDOR.Tile.Ground_TopRight, "tile at [9][4] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(9, 4));
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(9, 5) == OBTEDOR.Tile.Ground_Right, "tile at [9][5] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(9, 5));
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(9, 6) == OBTEDOR.Tile.Ground_BottomRight, "tile at [9][6] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(9, 6));
        
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(0, 8) == OBTEDOR.Tile.Ground_LeftCap, "tile at [0][8] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(0, 8));
        for (int i = 1; i < 9; i++)
        {
            TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(i, 8) == OBTEDOR.Tile.Ground_Horizontal, "tile at [" + i + "][8] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(i, 8));
        }
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(9, 8) == OBTEDOR.Tile.Ground_RightCap, "tile at [9][8] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(9, 8));
    }

    /// <summary>
    /// A three-row band from a top edge on row 4 and a bottom edge on row 6, found by the band
    /// fallback in InterpretGroundAndSky.
    /// </summary>
    public static void TEST6()
    {
        OBTEDOR.GlyphGrid stampGrid = new OBTEDOR.GlyphGrid(10, 10);
        
        for (int c = 0; c < 10; c++)
        {
            stampGrid.addEdgeAt(c, 4, BLOCK_TOP, true);
            stampGrid.addEdgeAt(c, 6, BLOCK_BOTTOM, true);
        }
        
        OBTEDOR.GlyphSheet stampSheet = new OBTEDOR.GlyphSheet(stampGrid, OBTEDOR.SheetMode.Glyph, 666);
        OBTEDOR.Sheet sheet;
        sheet = new OBTEDOR.Sheet();
        
        OBTEDORProcessing.ProcessGlyphs(stampSheet, ref sheet);
        
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(0, 4) == OBTEDOR.Tile.Ground_TopLeft, "tile at [0][4] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(0, 4));
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(0, 5) == OBTEDOR.Tile.Ground_Left, "tile at [0][5] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(0, 5));
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(0, 6) == OBTEDOR.Tile.Ground_BottomLeft, "tile at [0][6] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(0, 6));
        for (int i = 1; i < 9; i++)
        {
            TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(i, 4) == OBTEDOR.Tile.Ground_Top, "tile at [" + i + "][4] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(i, 4));
            TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(i, 5) == OBTEDOR.Tile.Ground_Center, "tile at [" + i + "][5] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(i, 5));
            TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(i, 6) == OBTEDOR.Tile.Ground_Bottom, "tile at [" + i + "][6] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(i, 6));
        }
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(9, 4) == OBTEDOR.Tile.Ground_TopRight, "tile at [9][4] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(9, 4));
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(9, 5) == OBTEDOR.Tile.Ground_Right, "tile at [9][5] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(9, 5));
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(9, 6) == OBTEDOR.Tile.Ground_BottomRight, "tile at [9][6] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(9, 6));
    }

    /// <summary>
    /// A two-row band from a top edge on row 4 and a bottom edge on row 5.
    /// </summary>
    public static void TEST5()
    {
        OBTEDOR.GlyphGrid stampGrid = new OBTEDOR.GlyphGrid(10, 10);
        
        for (int c = 0; c < 10; c++)
        {
            stampGrid.addEdgeAt(c, 4, BLOCK_TOP, true);
            stampGrid.addEdgeAt(c, 5, BLOCK_BOTTOM, true);
        }
        
        OBTEDOR.GlyphSheet stampSheet = new OBTEDOR.GlyphSheet(stampGrid, OBTEDOR.SheetMode.Glyph, 666);
        OBTEDOR.Sheet sheet;
        sheet = new OBTEDOR.Sheet();
        
        OBTEDORProcessing.ProcessGlyphs(stampSheet, ref sheet);

        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(0, 4) == OBTEDOR.Tile.Ground_TopLeft, "tile at [0][4] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(0, 4));
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(0, 5) == OBTEDOR.Tile.Ground_BottomLeft, "tile at [0][5] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(0, 5));
        for (int i = 1; i < 9; i++)
        {
            TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(i, 4) == OBTEDOR.Tile.Ground_Top, "tile at [" + i + "][4] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(i, 4));
            TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(i, 5) == OBTEDOR.Tile.Ground_Bottom, "tile at [" + i + "][5] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(i, 5));
        }
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(9, 4) == OBTEDOR.Tile.Ground_TopRight, "tile at [9][4] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(9, 4));
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(9, 5) == OBTEDOR.Tile.Ground_BottomRight, "tile at [9][5] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(9, 5));
    }

    /// <summary>
    /// A single-row strip with top and bottom edges on row 5; it expects caps at the ends and
    /// Ground_Horizontal between them.
    /// </summary>
    public static void TEST3()
    {
        OBTEDOR.GlyphGrid stampGrid = new OBTEDOR.GlyphGrid(10, 10);
        
        for (int c = 0; c < 10; c++)
            stampGrid.addEdgeAt(c, 5, BLOCK_TOP+BLOCK_BOTTOM, true);
        
        OBTEDOR.GlyphSheet stampSheet = new OBTEDOR.GlyphSheet(stampGrid, OBTEDOR.SheetMode.Glyph, 666);
        OBTEDOR.Sheet sheet;
        sheet = new OBTEDOR.Sheet();
        
        OBTEDORProcessing.ProcessGlyphs(stampSheet, ref sheet);
        
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(0, 5) == OBTEDOR.Tile.Ground_LeftCap, "tile at [0][5] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(0, 5));
        for (int i = 1; i < 9; i++)
        {
            TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(i, 5) == OBTEDOR.Tile.Ground_Horizontal, "tile at [" + i + "][5] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(i, 5));
        }
        TEST_CHECK(sheet.stillFeatures.TileAtColumnRow(9, 5) == OBTEDOR.Tile.Ground_RightCap, "tile at [9][5] is not GROUND: " + sheet.stillFeatures.TileAtColumnRow(9, 5));
    }

    /// <summary>
    /// Glyph to stamp: outlined cells at (2,2) and (4,2) are expected to become GROUND_STAMP, while
    /// the up arrow and the PLUS coin keep their marks.
    /// </summary>
    public static void TEST1()
    {
        OBTEDOR.GlyphGrid glyphGrid = new OBTEDOR.GlyphGrid(10, 10);
        
        glyphGrid.stampInsideBlockAt(2, 0, BLOCK_CARAT_UP);
        
        glyphGrid.stampInsideBlockAt(3, 1, BLOCK_PLUS);
        
        glyphGrid.addEdgeAt(2, 2, BLOCK_OUTLINED, true);
        glyphGrid.addEdgeAt(4, 2, BLOCK_OUTLINED, true);
        
        OBTEDOR.GlyphGrid stampGrid = convertedGridFromModeToMode(glyphGrid, OBTEDOR.SheetMode.Glyph, OBTEDOR.SheetMode.Stamp);
        
        TEST_CHECK(stampGrid.blockAt(2, 2, false) == BLOCK_GROUND_STAMP, "block at [2][2] is a GROUND stamp");
        TEST_CHECK(stampGrid.blockAt(4, 2, false) == BLOCK_GROUND_STAMP, "block at [4][2] is a GROUND stamp");
        
        TEST_CHECK(stampGrid.blockAt(2, 0, false) == BLOCK_CARAT_UP, "block at [2][0] is a caret up");
        TEST_CHECK(stampGrid.blockAt(3, 1, false) == BLOCK_PLUS, "block at [3][1] is a PLUS coin");
	}

	/// <summary>
	/// Top edges at (1,1) and (4,1) and a top-edged X at (2,1). It checks that glyph to stamp to
	/// glyph to stamp keeps the platform and platform-spike values at each step.
	/// </summary>
	public static void TEST2()
	{
		OBTEDOR.GlyphGrid grid = new OBTEDOR.GlyphGrid(6, 3);
		
		grid.addEdgeAt(1, 1, BLOCK_TOP, true);
		grid.stampInsideBlockAt(2, 1, BLOCK_X);
		grid.addEdgeAt(2, 1, BLOCK_TOP, true);
		grid.addEdgeAt(4, 1, BLOCK_TOP, true);
		
		OBTEDOR.GlyphGrid stampGrid = convertedGridFromModeToMode(grid, OBTEDOR.SheetMode.Glyph, OBTEDOR.SheetMode.Stamp);
		TEST_CHECK(stampGrid.blockAt(1, 1, false) == BLOCK_PLATFORM_STAMP, "block at [1][1] is a platform stamp");
		TEST_CHECK(stampGrid.blockAt(2, 1, false) == BLOCK_PLATFORM_SPIKE, "block at [2][1] is a platform spike");
		TEST_CHECK(stampGrid.blockAt(4, 1, false) == BLOCK_PLATFORM_STAMP, "block at [4][1] is a platform stamp");
		
		OBTEDOR.GlyphGrid glyphGrid = convertedGridFromModeToMode(stampGrid, OBTEDOR.SheetMode.Stamp, OBTEDOR.SheetMode.Glyph);
		
		TEST_CHECK(glyphGrid.blockAt(1, 1, false) == BLOCK_TOP, "block at [1][1] is a platform stamp");
		TEST_CHECK(glyphGrid.blockAt(2, 1, false) == BLOCK_TOP + BLOCK_X, "block at [2][1] is a platform spike");
		TEST_CHECK(glyphGrid.blockAt(4, 1, false) == BLOCK_TOP, "block at [4][1] is a platform stamp");

		OBTEDOR.GlyphGrid stampGrid2 = convertedGridFromModeToMode(glyphGrid, OBTEDOR.SheetMode.Glyph, OBTEDOR.SheetMode.Stamp);

		TEST_CHECK(stampGrid2.blockAt(1, 1, false) == BLOCK_PLATFORM_STAMP, "block at [1][1] is a platform stamp");
		TEST_CHECK(stampGrid2.blockAt(2, 1, false) == BLOCK_PLATFORM_SPIKE, "block at [2][1] is a platform spike");
		TEST_CHECK(stampGrid2.blockAt(4, 1, false) == BLOCK_PLATFORM_STAMP, "block at [4][1] is a platform stamp");
	}
}
