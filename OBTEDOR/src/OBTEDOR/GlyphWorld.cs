/*
 * Keeps the glyph sheets placed on a shared grid, each behind a GlyphSheetPlacement that stores
 * the sheet's ID, origin and size. Placements read from the world record load their sheet's own
 * file only when the sheet is first needed. The world record holds the version, the next free
 * sheet ID and the placement records. It is read by the delegate constructor and rewritten by
 * SaveWorld after adds, removals, moves and mode changes. Sheet contents are saved through each
 * sheet's own Save. A world-wide sheet mode is pushed into every sheet and used to convert glyphs
 * that arrive in other modes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using OBTEDOR;
using UnityEngine;

namespace OBTEDOR
{
    public class GlyphWorld
    {
        public delegate void GlyphSheetCallback(GlyphSheet sheet);
        private SheetMode sheetMode_;
        private int nextSheetID;
        private List<GlyphSheetPlacement> sheets;
        private GlyphWorldSaveProxy worldSaveDelegate;

        /// <summary>
        /// With no reader, or with a version outside 3 to 5, the world starts empty and hands out
        /// IDs from 1. A read exception is swallowed, and any placements read before it stay in the
        /// list.
        /// </summary>
        public GlyphWorld(GlyphWorldSaveProxy saveDelegate)
        {
            nextSheetID = 1;
            sheets = new List<GlyphSheetPlacement>();

            worldSaveDelegate = saveDelegate;

            BinaryReader reader = worldSaveDelegate.readerForGlyphWorld();
            if(reader != null)
            {
                try
                {
                    int fileVersion = reader.ReadInt32();
                    if(3 <= fileVersion && fileVersion <= currentFileVersion)
                    {
                        nextSheetID = reader.ReadInt32();
                        // Each placement record is five Int32 values: ID, origin column, origin
                        // row, size columns, size rows. The sheets themselves are not opened here.
                        int numberOfSheets = reader.ReadInt32();
                        for(int i = 0; i < numberOfSheets; i++)
                        {
                            GlyphSheetPlacement newSheet = new GlyphSheetPlacement(ref reader);
                            // The placement needs the delegate so it can load its sheet file
                            // later, on demand.
                            newSheet.worldSaveDelegate = worldSaveDelegate;
                            sheets.Add(newSheet);
                        }
                    }
                } catch 
                {
                    //It's okay if there is an exception, as long as we just use an empty world
                } finally
                {
                    reader.Close();
                }
            }
        }
		
		/// <summary>
		/// A world built this way has no save delegate, so SaveWorld only logs an error until
		/// SetWorldSaveDelegate is called.
		/// </summary>
		public GlyphWorld()
		{
			nextSheetID = 1;
			sheets = new List<GlyphSheetPlacement>();
			
			sheetMode_ = SheetMode.Stamp;
		}

        public int numberOfSheets()
        {
            return sheets.Count;
        }

        /// <summary>
        /// Calling sheet() on each placement loads any sheet not yet read, so one pass can open
        /// every sheet file. A sheet whose reader cannot be obtained is passed to action as null.
        /// </summary>
        public void EnumerateAllGlyphSheets(GlyphSheetCallback action)
        {
            D.Log("GlyphWorld EnumerateAllGlyphSheets() start");
            if (sheets != null)
            {
                IEnumerator<GlyphSheetPlacement> sheetPlacements = sheets.GetEnumerator();
                while(sheetPlacements.MoveNext())
                {
                    GlyphSheetPlacement aSheetPlacement = sheetPlacements.Current;
                    action(aSheetPlacement.sheet());
                }
            }
            D.Log("GlyphWorld EnumerateAllGlyphSheets() finish");
        }

        /// <summary>
        /// Returns true whenever a placement with the ID exists, even if its sheet then fails to
        /// load and theSheet is null. The caller runs postModificationAction on the sheet after
        /// changing it, so that the change is written.
        /// </summary>
        public bool GlyphSheetForModificationWithID(int sheetID, out GlyphSheet theSheet, out GlyphSheetCallback postModificationAction)
        {
            theSheet = null;
            GlyphSheetPlacement sheetToModify = sheets.Find(delegate(GlyphSheetPlacement t)
            {
                return t.sheetID() == sheetID;
            });
            if (sheetToModify != null)
            {
                theSheet = sheetToModify.sheet();
                postModificationAction = delegate(GlyphSheet theModifiedSheet)
                {
                    theModifiedSheet.Save();
                };
                return true;
            } else
            {
                postModificationAction = null;
                return false;
            }
        }

        /// <summary>
        /// The action runs on the loaded sheet, which is then saved; the world record itself is not
        /// rewritten. A missing ID or an unloadable sheet returns false without calling action.
        /// </summary>
        public bool updateGlyphSheetWithID(int sheetID, GlyphSheetCallback action)
        {
            bool changedWorld = false;
            if(sheets != null)
            {
                GlyphSheetPlacement sheetToModify = sheets.Find(delegate(GlyphSheetPlacement t) {
                    return t.sheetID() == sheetID;
                });
                if(sheetToModify != null && sheetToModify.sheet() != null)
                {
                    action(sheetToModify.sheet());
                    sheetToModify.sheet().Save();
                    changedWorld = true;
                }
            }
            return changedWorld;
        }
		
		public GlyphSheet createGlyphSheetFromGrid(GlyphGrid grid, SheetMode sheetMode)
        {
			// The counter is advanced and the world saved before the sheet exists, so the ID is
			// not handed out again even if the caller never adds the sheet. The sheet joins the
			// world only through addSheet.
			int sheetID = nextSheetID;
			++nextSheetID;
            
            SaveWorld();

			// The sheet starts at origin (-1, -1) and is written once its save delegate has been
			// set.
			GlyphSheet glyphSheet = new GlyphSheet(grid, sheetMode, sheetID);
			if(glyphSheet != null)
			{
				glyphSheet.SetSaveDelegate(worldSaveDelegate);
				glyphSheet.Save();
			}
			
			D.Log("GlyphWorld after createGlyphSheet["+ sheetID + "] (" + ToString() + ")");
			
			return glyphSheet;
		}
		
		public void addSheet(GlyphSheet sheet, GridLocation topLeft)
        {
			D.Log("GlyphWorld before addSheet["+ sheet.sheetID() + "] (" + ToString() + ")");
			
			// The delegate has to be set before setOrigin, because setOrigin saves the sheet
			// through it.
			sheet.SetSaveDelegate(worldSaveDelegate);
			sheet.setOrigin(topLeft); //And save it automatically
			
            // The placement copies origin and size from the sheet, so it is built after setOrigin
            // to capture the new position.
            GlyphSheetPlacement aGSP = new GlyphSheetPlacement(sheet);
            aGSP.worldSaveDelegate = worldSaveDelegate;
            sheets.Add(aGSP);
			
			SaveWorld();
			
			D.Log("GlyphWorld after addSheet["+ sheet.sheetID() + "] (" + ToString() + ")");
        }

        public void positionSheet(int sheetID, GridLocation topLeft)
        {
			D.Log("GlyphWorld positionSheet("+sheetID+", " + topLeft.ToString() + ") start");
			
            bool changed = false;
            // Every placement with the ID is moved, and the world is rewritten only if at least
            // one matched.
            foreach (GlyphSheetPlacement sheetPlacement in sheets)
            {
                if (sheetPlacement.sheetID() == sheetID)
                {
                    sheetPlacement.setOrigin(topLeft);
                    changed = true;
                }
            }

            if (changed)
			{
				SaveWorld();
			}

			D.Log("GlyphWorld after positionSheet (" + ToString() + ")");
        }

		public SheetMode sheetMode()
		{
			return sheetMode_;
		}

		public bool setSheetMode(SheetMode newMode)
		{
			bool changed = false;
			// The world mode is updated before the sheets are converted, and the world is saved
			// whether or not any sheet changed.
			sheetMode_ = newMode;
			
			// convert contained sheets
			foreach (GlyphSheetPlacement sheetPlacement in sheets)
			{
				// Every sheet is converted even after one has reported a change, because
				// setSheetMode is called before the || operator. A sheet that could not be
				// loaded is skipped.
				if(sheetPlacement.sheet() != null)
					changed = sheetPlacement.sheet().setSheetMode(newMode) || changed;
			}
			
			SaveWorld();
			
			return changed;
		}

        public override string ToString()
        {
            StringWriter outputWriter = new StringWriter();
			
			outputWriter.WriteLine("[GlyphWorld  " + numberOfSheets().ToString() + " sheet(s)]:");

            foreach (GlyphSheetPlacement sheetPlacement in sheets)
            {
                outputWriter.WriteLine("  Sheet["+sheetPlacement.sheetID()+"]: "+sheetPlacement.origin()+" " + sheetPlacement.size());
            }
			
			return outputWriter.ToString();
        }
		
		/// <summary>
		/// Placements are tested against their stored origin and size, so only the matching sheet
		/// gets loaded. Where sheets overlap, the one earlier in the list wins.
		/// </summary>
		public GlyphSheet getSheetAt(GridLocation location)
		{
			foreach (GlyphSheetPlacement sheetPlacement in sheets)
			{
                if (sheetPlacement.ContainsLocation(location))
				{
					return sheetPlacement.sheet();
				}
			}
			return null;
		}

        public GlyphSheet sheetWithID(int sheetID)
        {
            foreach (GlyphSheetPlacement sheetPlacement in sheets)
            {
                if (sheetPlacement.sheetID() == sheetID)
                {
                    return sheetPlacement.sheet();
                }
            }
            return null;
        }

		public void removeSheetWithID(int sheetID)
		{
            bool changed = false;
            // Only the first match is removed, and the break leaves the foreach before the altered
            // list would be enumerated again. The sheet's own file is not deleted here.
            foreach (GlyphSheetPlacement sheetPlacement in sheets)
            {
                if (sheetPlacement.sheetID() == sheetID)
                {
                    sheets.Remove(sheetPlacement);
                    changed = true;
                    break;
                }
            }
            if (changed)
            {
				SaveWorld();
            }
			
			D.Log("GlyphWorld after removeSheet["+sheetID+"] (" + ToString() + ")");
		}
		
		public void removeSheet(GlyphSheet sheet)
		{
            removeSheetWithID(sheet.sheetID());
		}

		public void setGlyphsForSheetID(GlyphGrid glyphs, SheetMode sheetMode, int sheetID)
        {
			// A world with no mode yet adopts the first known incoming mode, converting any
			// existing sheets before the new glyphs are stored.
			if(sheetMode_ == SheetMode.UNKNOWN && sheetMode != SheetMode.UNKNOWN){
				setSheetMode(sheetMode);
			}
			
			bool found = false;
			bool changed = false;
			
			for(int i = 0; i < sheets.Count; ++i)
			{
				if(sheets[i].sheetID() == sheetID)
				{
					found = true;
					// The glyphs are stored in the incoming mode first and converted to the world
					// mode afterwards if the two differ, so the sheet ends up in the world mode.
					changed = sheets[i].SetSheetGlyphs(
						glyphs,
						sheetMode
					);
					
					if(sheetMode != sheetMode_ && sheets[i].sheet() != null)
					{
						sheets[i].sheet().setSheetMode(sheetMode_);
						changed = true;
					}
				}
			}
			
			if(!found)
			{
				// An unmatched ID gets a new sheet under that same ID at (-1, -1). addSheet saves
				// both the sheet and the world, so this branch needs no separate SaveWorld.
				GlyphSheet sheet = new GlyphSheet(
						glyphs,
						sheetMode,
						sheetID
					);
					
					sheet.SetSaveDelegate(worldSaveDelegate);
					if(sheetMode != sheetMode_)
					{
						sheet.setSheetMode(sheetMode_);
					}
					
					addSheet(sheet, new GridLocation(-1,-1));
			} else if(changed)
			{
				SaveWorld();
			}
			
			D.Log("GlyphWorld after setGlyphs[" + sheetID + "] (" + ToString() + ")");
		}

        public bool isEmpty()
        {
            // True only when there are no sheets and the ID counter is still 1, so a world whose
            // sheets were all removed does not count as empty.
            if(sheets.Count == 0 && nextSheetID == 1)
            {
                return true;
            }
            return false;
        }

        public bool Save()
        {
            return SaveWorld();
        }

        #region Load/Save

        private const int currentFileVersion = 5;
		
		private bool SaveWorld()
        {
			bool success = false;
            if(worldSaveDelegate != null)
            {
                BinaryWriter outWriter = worldSaveDelegate.writerForGlyphWorld(this);
                if(outWriter != null)
                {
                    try
                    {
                        // success starts as true and is cleared by a failing placement or an
                        // exception. A failing placement also stops the loop, leaving the
                        // remaining records unwritten.
                        success = true;
                        int fileVersion = currentFileVersion;
                        outWriter.Write(fileVersion);

                        outWriter.Write(nextSheetID);
                        // The count comes before the records, so a reader expects exactly this
                        // many five-integer records. For example, two sheets give 12 header bytes
                        // plus 40 record bytes, 52 bytes in all.
                        int numberOfSheets = sheets.Count;
                        outWriter.Write(numberOfSheets);
                        IEnumerator<GlyphSheetPlacement> placements = sheets.GetEnumerator();
                        while(placements.MoveNext())
                        {
                            bool sheetSaved = placements.Current.SaveData(ref outWriter);
                            if(!sheetSaved)
                            {
                                outWriter.Close();
                                success = false;
                                break;
                            }
                        }
                    }
                    catch(Exception)
                    {
                        Debug.LogError("Failed to write GlyphWorld");
                        success = false;
                    } finally
                    {
                        outWriter.Close();
                    }
                }
            } else
            {
                Debug.LogError("ERROR: OBTEDORGlyphWorld.SaveWorld() called without any worldSaveDelegate");
            }

			return success;
        }

        public void SetWorldSaveDelegate(GlyphWorldSaveProxy aDelegate)
        {
            worldSaveDelegate = aDelegate;
        }

        #endregion
		
		/// <summary>
		/// Stands in for one sheet in the world. It keeps the sheet's ID, origin and size so that
		/// hit tests and world saves need no sheet file, and it holds the sheet itself once loaded.
		/// </summary>
		public class GlyphSheetPlacement
		{
            public GlyphWorldSaveProxy worldSaveDelegate;
            private GridLocation _origin;
            private GridSize _size;
            private int _sheetID;
            private GlyphSheet _sheet;
            /// <summary>
            /// Stays true until the sheet has been loaded or supplied. It remains true after a
            /// failed load, so the next access tries again.
            /// </summary>
            private bool _sheetNeedsLoading = true;

			public GlyphSheetPlacement(GlyphSheet aSheet)
            {
                _sheet = aSheet;
                _sheetID = aSheet.sheetID();
                _sheetNeedsLoading = false;
                _origin = aSheet.origin();
                _size = aSheet.size();
            }
            
            /// <summary>
            /// Only the placement record is read here; the sheet file waits for the first call that
            /// needs it.
            /// </summary>
            public GlyphSheetPlacement(ref BinaryReader reader)
            {
                LoadData(ref reader);

                _sheet = null;
                _sheetNeedsLoading = true;
            }

            public GlyphSheet sheet()
            {
                if(_sheetNeedsLoading)
                {
                    LoadSheet();
                }
                return _sheet;
            }
            public GridLocation origin()
            {
                return _origin;
            }
            public GridSize size()
            {
                return _size;
            }
            public int sheetID()
            {
                return _sheetID;
            }
            public void setOrigin(GridLocation anOrigin)
            {
                if(_sheetNeedsLoading)
                {
                    LoadSheet();
                }
                // A sheet whose file could not be loaded moves by its placement record alone.
                if(_sheet == null)
                {
                    _origin = anOrigin;
                    return;
                }
                _sheet.setOrigin(anOrigin);
                // The cached origin is read back from the sheet after the sheet has saved, keeping
                // the two in step.
                _origin = _sheet.origin();
            }

            public bool ContainsLocation(GridLocation location)
            {
                bool containsLocation = true;
                // Upper bounds are exclusive. For example, origin column 2, row 5 with 3 columns
                // and 2 rows contains columns 2 to 4 and rows 5 to 6. The cached size is used, so
                // this works before the sheet is loaded.
                if (location.column < _origin.column || location.row < _origin.row || location.column >= (_origin.column + _size.columns) || location.row >= (_origin.row + _size.rows))
                {
                    containsLocation = false;
                }
                return containsLocation;
            }

            public bool SaveData(ref BinaryWriter writer)
            {
                // success becomes true only after all five values are written; an exception is
                // logged and reported as false.
                bool success = false;
                if (writer != null)
                {
                    try
                    {
                        writer.Write(_sheetID);
                        int originColumn = _origin.column;
                        int originRow = _origin.row;
                        writer.Write(originColumn);
                        writer.Write(originRow);
                        int sizeColumns = _size.columns;
                        int sizeRows = _size.rows;
                        writer.Write(sizeColumns);
                        writer.Write(sizeRows);

                        success = true;
                    }
                    catch
                    {
                        Debug.LogError("Failed to write GlyphPlacement for GlyphWorld");
                    }
                }

                return success;
            }
            private bool LoadData(ref BinaryReader reader)
            {
                // With no reader, the fields keep their defaults and false is returned, though the
                // constructor does not look at the result.
                if (reader == null)
                {
                    return false;
                }

                _sheetID = reader.ReadInt32();
                _origin.column = reader.ReadInt32();
                _origin.row = reader.ReadInt32();
                _size.columns = reader.ReadInt32();
                _size.rows = reader.ReadInt32();

                return true;
            }

            private void LoadSheet()
            {
                if (worldSaveDelegate != null)
                {
                    // The sheet file is found by ID alone. If the delegate returns no reader,
                    // nothing changes and the load is retried on the next access.
                    BinaryReader reader = worldSaveDelegate.readerForGlyphSheet(_sheetID);
                    if(reader != null)
                    {
                        try
                        {
                            // On success, origin and size are refreshed from the sheet file,
                            // replacing the values read from the world record. An exception while
                            // reading is not caught here; it reaches the caller after the reader
                            // is closed.
                            _sheet = new GlyphSheet(ref reader);
                            if (_sheet != null)
                            {
                                _origin = _sheet.origin();
                                _size = _sheet.size();
                                _sheetNeedsLoading = false;
                                _sheet.SetSaveDelegate(worldSaveDelegate);
                            }
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }
                }
                else
                {
                    Debug.LogError("ERROR: OBTEDORGlyphWorld.LoadSheet() called without any worldSaveDelegate");
                }
            }

			public bool SetSheetGlyphs(GlyphGrid grid, SheetMode sheetMode)
			{
				bool changed = false;
				
				if(_sheetNeedsLoading)
				{
					LoadSheet();
					// If a load is still needed, the file could not be read, so nothing is changed
					// and false is returned.
					if(_sheetNeedsLoading)
					{
						return false;
					}
				}
				
				_sheet.setGlyphs(grid, sheetMode);
				
				GridSize newSize = _sheet.size();
				// Only a size change counts as a change to the world record, since setGlyphs
				// leaves the origin alone. For example, replacing a 3 by 2 grid with a 4 by 2 grid
				// returns true.
				if(newSize.columns != _size.columns || newSize.rows != _size.rows)
				{
					_size = newSize;
					changed = true;
				}
				
				return changed;
			}
		}
	}
}
