/*
 * Holds one rectangular grid of glyph values with its sheet mode, numeric ID and top-left
 * placement, and stores them as a small versioned binary record. A sheet can be built from a file
 * path, from a reader already positioned at a record, or from a grid in memory. Every setter that
 * changes the grid, mode or origin calls Save at once. Save asks the save delegate for a writer,
 * so SetSaveDelegate has to run before any setter on a sheet built from a grid.
 * enumerateAllCaratGlyphs scans the grid and reports cells whose masked bits match one of four
 * carat values.
 */
using System;
using System.IO;
using System.IO.Compression;
using OBTEDOR;
using UnityEngine;

namespace OBTEDOR
{
	public class GlyphSheet
	{
		/// <summary>
		/// The low four bits hold the glyph type; a cell whose low four bits are all set (0x0f) is
		/// passed over by enumerateAllCaratGlyphs.
		/// </summary>
		const int BLOCK_OUTSIDE = 0x0f;
		/// <summary>
		/// Bits 4 through 11 hold the value that is compared with the four carat constants below.
		/// </summary>
		const int BLOCK_INSIDE = 0xff0;
		const int BLOCK_CARAT_UP = 0xa0;
		const int BLOCK_CARAT_RIGHT = 0xd0;
		const int BLOCK_CARAT_LEFT = 0xc0;
		const int BLOCK_CARAT_DOWN = 0xb0;

		public delegate void CaratGlyphCallback(int carat, int column, int row);

		private SheetMode sheetMode_;
		private int sheetID_;
		private GridLocation origin_; 
		private GlyphGrid grid_;
        private GlyphWorldSaveProxy saveDelegate_;

		public GlyphSheet(string filePath)
		{
			// The reader is closed in the finally block even when loadData throws, and the
			// exception still reaches the caller.
			BinaryReader reader = new BinaryReader(File.OpenRead(filePath));

			try
			{
				loadData(ref reader);
			}
			finally
			{
				reader.Close();
			}
		}

		public GlyphSheet(GlyphGrid grid, SheetMode sheetMode, int sheetID)
        {
            // A sheet made from a grid starts at (-1, -1) and has no save delegate until its owner
            // sets one.
            origin_ = new GridLocation(-1, -1);
			grid_ = grid;
			sheetID_ = sheetID;
			sheetMode_ = sheetMode;
            saveDelegate_ = null;
        }

        public GlyphSheet(ref BinaryReader reader)
        {
            loadData(ref reader);
        }

		public int sheetID()
		{
			return sheetID_;
		}

		public GridLocation origin()
		{
			return origin_;
		}

		public GlyphGrid grid()
		{
			return grid_;
		}

		public SheetMode sheetMode()
		{
			return sheetMode_;
		}

		public bool setSheetMode(SheetMode newMode)
		{
			if (sheetMode_ != newMode)
			{
                // A converted grid with no columns is treated as a failed conversion: the old grid
                // stays, nothing is saved and false is returned.
                GlyphGrid newGlyphs = OBTEDORProcessing.convertedGridFromModeToMode(grid_, sheetMode_, newMode);
                sheetMode_ = newMode;
                if (newGlyphs.columns() > 0)
                {
                    grid_ = newGlyphs;
                    sheetMode_ = newMode;
                    Save();
                    return true;
                }
            }

			return false;
		}

        public bool containsLocation(GridLocation location)
        {
            // Both upper bounds are exclusive, as in GlyphSheetPlacement.ContainsLocation. A
            // 3-column sheet at column 2 matches columns 2 through 4.
            if(	origin_.column <= location.column &&
				location.column < (origin_.column + grid_.columns()) &&
				origin_.row <= location.row &&
				location.row < (origin_.row + grid_.rows())
				)
            {
                return true;
            }
            return false;
        }
		
        public GridSize size()
        {
            return new GridSize(grid_.columns(), grid_.rows());
        }

        public void setOrigin(GridLocation newOrigin)
        {
            origin_ = newOrigin;
            Save();
        }

        public void setGlyphs(GlyphGrid newGrid, SheetMode newMode)
        {
            // Passing UNKNOWN keeps the current mode, so a caller can replace only the glyphs.
            if (newMode != SheetMode.UNKNOWN)
            {
                sheetMode_ = newMode;
            }
            grid_ = newGrid;
            Save();
        }

        public void enumerateAllCaratGlyphs(CaratGlyphCallback action)
        {
            if(action == null)
            {
                return;
            }

            // Rows form the outer loop, so callbacks arrive in row-major order. For example, value
            // 0xa3 has type 0x3 and direction 0xa0, so it is reported as carat up at (j, i). Value
            // 0xaf is skipped because of its type bits.
            for (int i = 0; i < grid_.rows(); ++i)
            {
                for (int j = 0; j < grid_.columns(); ++j)
                {
                    int glyphValue = grid_.blockAt(j, i, false);
                    int glyphType = glyphValue & BLOCK_OUTSIDE;
                    if (glyphType != BLOCK_OUTSIDE)
                    {
                        int glyphDirection = glyphValue & BLOCK_INSIDE;
                        if (glyphDirection == BLOCK_CARAT_UP ||
                            glyphDirection == BLOCK_CARAT_RIGHT ||
                            glyphDirection == BLOCK_CARAT_LEFT ||
                            glyphDirection == BLOCK_CARAT_DOWN)
                        {
                            action(glyphDirection, j, i);
                        }
                    }

                }
            }
        }
		
		#region Save/Load
		
		const int currentFileVersion = 5;
		
		private void loadData(ref BinaryReader reader)
		{
			int fileVersion = reader.ReadInt32();
			
			// Only versions 3 to 5 are read, and versions 3 and 4 carry no mode field, so they
			// load as Glyph. Any other version logs an error and leaves the sheet with ID -1,
			// UNKNOWN mode and a (-1, -1) grid, without throwing.
			if(3 <= fileVersion && fileVersion <= currentFileVersion)
			{
				if(fileVersion < 5)
				{
					sheetMode_ = SheetMode.Glyph;
				} else 
				{
					sheetMode_ = (SheetMode) reader.ReadInt32();	
				}
				sheetID_ = reader.ReadInt32();
				origin_ = new GridLocation(ref reader);
				grid_ = new GlyphGrid(ref reader);
			}
			else
			{
				Debug.LogError("incompatible file version when reading GlyphSheet");
				
				sheetMode_ = SheetMode.UNKNOWN;
				sheetID_ = -1;
				origin_ = new GridLocation(-1, -1);
				grid_ = new GlyphGrid(-1,-1);	
			}
		}
		
		public bool Save()
		{
			bool success = false;
            BinaryWriter outWriter = saveDelegate_.writerForGlyphSheet(this);
			if (outWriter != null)
			{
				try
				{
                    // success starts as true and each failing part clears it, but the later parts
                    // are still written.
                    success = true;

                    // The record order is version, mode, ID, origin, grid, which matches what
                    // loadData reads for version 5.
                    int fileVersion = currentFileVersion;
                    outWriter.Write(fileVersion);

                    outWriter.Write((int)sheetMode_);
                    outWriter.Write(sheetID_);

                    int origin_saveResult = origin_.saveData(ref outWriter);
                    if (origin_saveResult < 0)
                    {
                        Debug.LogError("Problem writing origin for GlyphSheet with ID: " + sheetID_);
                        success = false;
                    }

                    bool grid_saveResult = grid_.saveData(ref outWriter);
                    if (!grid_saveResult)
                    {
                        Debug.LogError("Problem writing grid for GlyphSheet with ID: " + sheetID_);
                        success = false;
                    }
                }
				catch(Exception e)
                {
                    Debug.LogError("Problem saving GlyphSheet with ID: " + sheetID_ + " [" + e.ToString() + "]");
                    success = false;
				}
				finally
				{
					// Once a writer has been obtained, it is closed on every path, including after
					// an exception.
					outWriter.Close();
				}
			}
			else
			{
                Debug.LogError("No writer trying to save GlyphSheet with ID: " + sheetID_);
            }

            return success;
		}

        public bool DeleteFile()
        {
            return saveDelegate_.deleteGlyphSheetFile(this);
        }

        public void SetSaveDelegate(GlyphWorldSaveProxy aDelegate)
        {
            saveDelegate_ = aDelegate;
        }

        #endregion
    }
}
