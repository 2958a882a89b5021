/*
 * Holds a game world as a set of sheets keyed by ID, plus the starting character, start and end
 * locations, and a map from source portals to destination portals. The constructor taking a
 * WorldSaveProxy gets a header reader from it, then one reader per sheet UUID listed in that
 * header. Save writes the same header layout back through the proxy and, unless asked for the
 * world only, saves every sheet that reports it needs saving. Editing methods change the in-memory
 * state, drop the cached statistics of the sheets they touch, and then save. Because World is a
 * struct, its copies share the dictionaries but not plain fields such as the locations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace OBTEDOR
{
	// world file header
	// uuids for each sheet file (origin + uuid)
	public struct World : SheetSaveProxy
	{
		/// <summary>
		/// Header version fields. Both constructors and saveWorldData set them to 5, while the
		/// loading constructor replaces them with whatever the file holds.
		/// </summary>
		int minimumCompatibleVersion;
		int creatorVersion;
		
		/// <summary>
		/// Four reserved header ints. They are read from the file on load, and saveWorldData always
		/// writes them as 0, so the header keeps its fixed layout.
		/// </summary>
		int future0;
		int future1;
		int future2;
		int future3;

		/// <summary>
		/// The update methods store the sheet back into the dictionary after the callback returns,
		/// so a callback may change or replace it.
		/// </summary>
		public delegate void SheetCallback (ref Sheet sheet);
		
		/// <summary>
		/// Keyed by sheetID. free sets this to null, and several methods index it without a null
		/// check.
		/// </summary>
		Dictionary<int, Sheet> sheets;
		public DesignChoice startingCharacter;
		public WorldLocation startingLocation;
		public WorldLocation endingLocation;
		/// <summary>
		/// Several sources may point at the same destination, so sourcePortalsForPortalWithID has
		/// to search by value.
		/// </summary>
		Dictionary<WorldPortalID, WorldPortalID> portalMappings;
		/// <summary>
		/// Supplies readers, writers and file deletion. When it is null, Save returns false and
		/// writerForSheet returns null.
		/// </summary>
		WorldSaveProxy worldSaveDelegate;

		/// <summary>
		/// Counts are gathered once from a sheet's still features. Coins include those inside
		/// treasure chests. Super coins add one for a present standalone super coin, plus one per
		/// chest whose prize is a super coin. Example: 3 loose coins and one chest holding 5 coins
		/// with a super coin prize, with no standalone super coin, gives coins 8 and superCoins 1.
		/// </summary>
		private class SheetStatistics
		{
			public int coins;
			public int superCoins;
			public int wavingSnails;
			public int checkpoints;
			public int treasureChests;

			public SheetStatistics(Sheet aSheet)
			{
				coins = aSheet.stillFeatures.coins.Count;
				superCoins = ((aSheet.stillFeatures.superCoin.present == Present.PRESENT) ? 1 : 0);
				wavingSnails = ((aSheet.stillFeatures.wavingSnail.present == Present.PRESENT) ? 1 : 0);
				checkpoints = aSheet.stillFeatures.checkpoints.Count;
				treasureChests = aSheet.stillFeatures.treasureChests.Count;
				for (int i = 0; i < treasureChests; i++)
				{
					coins += aSheet.stillFeatures.treasureChests[i].numberOfCoins();
					if (aSheet.stillFeatures.treasureChests[i].prize() == TreasurePrizeType.SuperCoin)
					{
						superCoins++;
					}
				}
			}
		}

		/// <summary>
		/// Filled lazily by the numberOf methods. Entries are dropped by the update and remove
		/// methods so that the next count rebuilds them from the current sheet.
		/// </summary>
		private Dictionary<int, SheetStatistics> statisticsPerSheet;

		/// <summary>
		/// Every field gets a default first, so the struct is fully assigned even when reading
		/// fails; the reader then overwrites them. Header order: two version ints, four reserved
		/// ints, starting character, start and end locations, a mapping count with that many
		/// from/to pairs, then a sheet count with row, column and UUID per sheet. If the header
		/// read fails part way, the fields read so far are kept and the rest stay at their
		/// defaults.
		/// </summary>
		public World (WorldSaveProxy aDelegate)
		{
			worldSaveDelegate = aDelegate;
			minimumCompatibleVersion = 5;
			creatorVersion = 5;
			
			future0 = 0;
			future1 = 0;
			future2 = 0;
			future3 = 0;
			
			sheets = new Dictionary<int, Sheet>();
			startingCharacter = new DesignChoice (0, 0);
			startingLocation = new WorldLocation (WorldLocation.INVALID_SHEET_ID, new GridLocation ());
			endingLocation = new WorldLocation (WorldLocation.INVALID_SHEET_ID, new GridLocation ());

			portalMappings = new Dictionary<WorldPortalID, WorldPortalID> (0);

			statisticsPerSheet = new Dictionary<int, SheetStatistics> ();
			
			// With no reader the world keeps the defaults above: no sheets, no portals and invalid
			// locations.
			BinaryReader pReader = worldSaveDelegate.readerForWorld (this);
			if (pReader == null) {
				Debug.LogError ("Null reader for this world!");
				return;
			}
			try {
				minimumCompatibleVersion = pReader.ReadInt32 ();
				creatorVersion = pReader.ReadInt32 ();
				future0 = pReader.ReadInt32 ();
				future1 = pReader.ReadInt32 ();
				future2 = pReader.ReadInt32 ();
				future3 = pReader.ReadInt32 ();
				
				startingCharacter = new DesignChoice (ref pReader);
				startingLocation = new WorldLocation (ref pReader);
				endingLocation = new WorldLocation (ref pReader);
				
				int mappingCount = pReader.ReadInt32 ();
				// A zero or negative count gives an empty map.
				if (mappingCount > 0) {
					portalMappings = new Dictionary<WorldPortalID, WorldPortalID> (mappingCount);
					for (int mappingIdx = 0; mappingIdx < mappingCount; mappingIdx++) {
						WorldPortalID fromID = new WorldPortalID (ref pReader);
						WorldPortalID toID = new WorldPortalID (ref pReader);
						// A repeated source ID makes Add throw. The outer catch then ends the
						// whole read, so no sheets are loaded.
						portalMappings.Add (fromID, toID);
					}
				} else {
					portalMappings = new Dictionary<WorldPortalID, WorldPortalID> (0);
				}
				
				int count = pReader.ReadInt32 (); 
				if (count > 0) {
					sheets = new Dictionary<int, Sheet> (count);
					for (int i = 0; i < count; i++) {
						// The origin comes from the world file, and assigning it after the sheet
						// is built overrides anything the sheet data held.
						GridLocation origin = new GridLocation ();
						origin.row = pReader.ReadInt32 ();
						origin.column = pReader.ReadInt32 ();
						String uuid = pReader.ReadString ();
						
						BinaryReader sheetReader = worldSaveDelegate.readerForWorldSheet (this, uuid);
						try {
							Sheet nuSheet = new Sheet (ref sheetReader);
							nuSheet.origin = origin;
							// The sheet gets a copy of this struct as it stands at this moment,
							// including the save delegate.
							nuSheet.sheetSaveDelegate = this;
							// A sheet that fails to read, or whose ID is already present, is
							// logged and skipped, and loading goes on with the next UUID.
							sheets.Add (nuSheet.sheetID, nuSheet);
						} catch (Exception e) {
							Debug.LogError (e.Message);
						} finally {
							if (sheetReader != null) {
								sheetReader.Close ();
							}
						}
					}
				} else {
					sheets = new Dictionary<int, Sheet> ();
				}
			} catch (Exception e) {
				Debug.Log ("Reader failed for world! " + e.ToString ());
			} finally {
				if (pReader != null) {
					pReader.Close ();
				}
			}
		}


		
		/// <summary>
		/// The : this() call zeroes every field first. With empty set to true there are no sheets
		/// and both locations are invalid. Otherwise four sheets with IDs 0 to 3 are created, each
		/// given this struct as its save delegate.
		/// </summary>
		public World (bool empty) : this ()
		{ 
			minimumCompatibleVersion = 5;
			creatorVersion = 5;
			
			future0 = 0;
			future1 = 0;
			future2 = 0;
			future3 = 0;
			
			sheets = new Dictionary<int, Sheet> ();
			statisticsPerSheet = new Dictionary<int, SheetStatistics> ();
			
			if (empty) {
				startingLocation = new WorldLocation (WorldLocation.INVALID_SHEET_ID, new GridLocation ());
				endingLocation = new WorldLocation (WorldLocation.INVALID_SHEET_ID, new GridLocation ());
				portalMappings = new Dictionary<WorldPortalID, WorldPortalID> (0);
			} else {
				Sheet nuSheet;
				
				nuSheet = new Sheet (0);
				nuSheet.sheetSaveDelegate = this;
				sheets.Add (0, nuSheet);
				
				nuSheet = new Sheet (1);
				nuSheet.sheetSaveDelegate = this;
				sheets.Add (1, nuSheet);
				
				nuSheet = new Sheet (2);
				nuSheet.sheetSaveDelegate = this;
				sheets.Add (2, nuSheet);
				
				nuSheet = new Sheet (3);
				nuSheet.sheetSaveDelegate = this;
				sheets.Add (3, nuSheet);
				
				// Both locations take the grid position of sheet 1's first checkpoint; the end
				// pairs that position with sheet ID 2.
				startingLocation = new WorldLocation (1, sheets [1].stillFeatures.checkpoints [0]);
				

				endingLocation = new WorldLocation (2, sheets [1].stillFeatures.checkpoints [0]);

				portalMappings = new Dictionary<WorldPortalID, WorldPortalID> (4);
				// Assuming sheet-then-portal arguments as in numberOfUnmappedPortals, portal 1 and
				// portal 2 on sheet 1 lead to each other. Portal 3 on sheet 1 leads to portal 1 on
				// sheet 2, which returns to portal 1 on sheet 1.
				portalMappings.Add (new WorldPortalID (1, 1), new WorldPortalID (1, 2));
				portalMappings.Add (new WorldPortalID (1, 2), new WorldPortalID (1, 1));
				portalMappings.Add (new WorldPortalID (1, 3), new WorldPortalID (2, 1));
				portalMappings.Add (new WorldPortalID (2, 1), new WorldPortalID (1, 1));
			}

			// A world built this way saves nothing until SetWorldSaveDelegate is called.
			worldSaveDelegate = null;
			startingCharacter.theme = 0;
			startingCharacter.choice = 0;
		}

		/// <summary>
		/// If no sheet has the chosen ID, sheetWithID returns a default Sheet instead of null.
		/// </summary>
		public Sheet StartingSheet ()
		{
			int sheetID = StartingLocationForGameplay().sheetID;
			return sheetWithID(sheetID);
		}

		/// <summary>
		/// Picks where play begins, in this order. First, the stored start, if its sheet exists.
		/// Second, a single checkpoint chosen from the sheets, as the loop below describes. Third,
		/// the first sheet in ascending ID order whose AutomaticStartingPosition has a non-negative
		/// row and column. Last, cell (0,0) of the lowest sheet ID. It returns InvalidLocation only
		/// when there are no sheets.
		/// </summary>
		public WorldLocation StartingLocationForGameplay()
		{
			List<int> sheetIDs = getAllSheetIDs();
			if (sheetIDs.Count == 0)
			{
				return WorldLocation.InvalidLocation();
			}

			if (sheetIDs.Contains(startingLocation.sheetID))
			{
				return startingLocation;
			}

			bool multipleOptions = false;
			WorldLocation autoLoc = WorldLocation.InvalidLocation();

			foreach (Sheet aSheet in sheets.Values)
			{
				if (aSheet.stillFeatures.checkpoints==null)
					continue;
			
				// A sheet qualifies only when it has exactly one checkpoint, it is not the ending
				// sheet, and that checkpoint's grid position differs from the end's position.
				// Sheets with no checkpoints match neither branch and are passed over.
				if ((aSheet.stillFeatures.checkpoints.Count==1) && endingLocation.sheetID!=aSheet.sheetID && endingLocation.sheetLocation!=aSheet.stillFeatures.checkpoints[0])
				{
					// multipleOptions turns true once a candidate has been taken. A second
					// candidate therefore clears the choice and stops the search.
					if (multipleOptions)
					{
						autoLoc = WorldLocation.InvalidLocation();
						break;
					}
					else
					{
						autoLoc.sheetID=aSheet.sheetID;
						autoLoc.sheetLocation=aSheet.stillFeatures.checkpoints[0];
						multipleOptions = true;
					}
				}
				else if (aSheet.stillFeatures.checkpoints.Count>1)
				{
					// Any sheet with more than one checkpoint rules out this automatic choice
					// entirely.
					autoLoc = WorldLocation.InvalidLocation();
					break;
				}
			}
			// Example: if sheets 0 and 3 each have one qualifying checkpoint, the choice is
			// cleared and the position scan below decides instead.
			if (autoLoc.sheetID>=0)
			{
				return autoLoc;
			}
			
			// Sorting makes both the scan and the final fallback favour the lowest sheet ID.
			sheetIDs.Sort();
			foreach (int sheetID in sheetIDs)
			{
				Sheet aSheet = sheetWithID(sheetID);
				GridLocation autoPos = aSheet.AutomaticStartingPosition();
				if (autoPos.column>=0 && autoPos.row>=0)
				{
					return new WorldLocation(sheetID,autoPos);
				}
			}
			return new WorldLocation(sheetIDs[0],new GridLocation(0,0));
		} // StartingLocationForGameplay
		
		/// <summary>
		/// Returns the key of the first sheet, in dictionary enumeration order, whose area contains
		/// the cell, or -1 when none does.
		/// </summary>
		public int SheetIDContainingCoordinate (int row, int column)
		{
			foreach (KeyValuePair<int, Sheet>sheetPair in sheets)
			{
				Sheet aSheet = sheetPair.Value;
				if (aSheet.containsCoordinate (row, column))
				{
					return sheetPair.Key;
				}
			}
			return -1;
		} // SheetIDContainingCoordinate
		
		/// <summary>
		/// Returns a new Sheet(-1) rather than null when no sheet contains the cell.
		/// </summary>
		public Sheet SheetContainingCoordinate (int row, int column)
		{
			int sheetID = SheetIDContainingCoordinate (row, column);
			if (sheetID >= 0)
			{
				return sheets [sheetID];
			}
			return new Sheet (-1);
		}

		/// <summary>
		/// Unlike updateAllSheets, the variable passed by ref is not written back, so replacing the
		/// sheet inside the callback leaves the dictionary unchanged.
		/// </summary>
		public void EnumerateAllSheets (SheetCallback action)
		{
			foreach (int sheetKey in sheets.Keys)
			{
				Sheet aSheet = sheets [sheetKey];
				action.Invoke (ref aSheet);
			}
		}
		
		/// <summary>
		/// Both list methods return new lists, so callers may change them without touching the
		/// dictionary.
		/// </summary>
		public List<Sheet> getAllSheets ()
		{
			List<Sheet> aList = new List<Sheet> ();
			foreach (KeyValuePair<int, Sheet>sheetPair in sheets)
			{
				aList.Add (sheetPair.Value);
			}
			return aList;
		}

		public List<int> getAllSheetIDs ()
		{
			List<int> identifiers = new List<int> (sheets.Keys);
			return identifiers;
		}

	    /// <summary>
	    /// Neighbours must touch an edge exactly and overlap along it by a margin of 20 cells; the
	    /// upper of two sheets' row count decides whether they touch.
	    /// </summary>
	    public List<Sheet> getSheetsNeighboringSheet(Sheet sheet) {
	        List<Sheet> aList = new List<Sheet>();
	        int firstCol = sheet.origin.column;
	        int lastCol = firstCol + sheet.size().columns - 1;
	        int firstRow = sheet.origin.row;
	        int lastRow = firstRow + sheet.size().rows - 1;
	        if (sheets != null) {
	            foreach (KeyValuePair<int, Sheet>sheetPair in sheets) {
	                Sheet aSheet = sheetPair.Value;
					
					// The sheet is recognised by ID and skipped, so it never lists itself.
					if (sheet.sheetID==aSheet.sheetID)
					{
						continue;
					}
	                // The else-if chain tests each other sheet against one edge only: left, then
	                // right, above, below. Left example: the sheet is at row 0 with 50 rows, and
	                // the other sheet has 50 rows. The first test needs the other origin row to be
	                // at most 0 - 20 + 50 = 30. The second needs it to be at least 0 - 50 + 20 =
	                // -30. Any row in -30..30 leaves at least 20 shared rows.
	                if (aSheet.origin.column + aSheet.size().columns == sheet.origin.column)
		            {
		                // left
		                if (sheet.origin.row-20 + aSheet.size().rows >= aSheet.origin.row)
		                {
		                    if ((sheet.origin.row-sheet.size().rows+20) <= aSheet.origin.row)
		                    {
		                        aList.Add(aSheet);
		                    }
		                }
		            }
		            else if (aSheet.origin.column == sheet.origin.column + sheet.size().columns)
		            {
		                // right
		                if (sheet.origin.row-20 + aSheet.size().rows >= aSheet.origin.row)
		                {
		                    if ((sheet.origin.row-sheet.size().rows+20) <= aSheet.origin.row)
		                    {
		                        aList.Add(aSheet);
		                    }
		                }
		            }
		            else if (aSheet.origin.row + aSheet.size().rows == sheet.origin.row)
		            {
		                // up
		                if (sheet.origin.column+20 - aSheet.size().columns <= aSheet.origin.column)
		                {
		                    // Up and down example: the sheet is at column 0 with 40 columns, and
		                    // the other sheet has 40 columns. The two tests accept origin columns
		                    // from 0 + 20 - 40 = -20 to 0 + 40 - 20 = 20, so at least 20 columns
		                    // are shared.
		                    if ((sheet.origin.column+sheet.size().columns-20) >= aSheet.origin.column)
		                    {
		                        aList.Add(aSheet);
		                    }
		                }
		            }
		            else if (aSheet.origin.row - sheet.size().rows == sheet.origin.row)
		            {
		                // down
		                if (sheet.origin.column+20 - aSheet.size().columns <= aSheet.origin.column)
		                {
		                    if ((sheet.origin.column+sheet.size().columns-20) >= aSheet.origin.column)
		                    {
		                        aList.Add(aSheet);
		                    }
		                }
		            }
	            }
	        }
	        return aList;
	    } // getSheetsNeighboringSheet

        /// <summary>
        /// Unlike getSheetsNeighboringSheet, any contact along the chosen edge counts, with no
        /// minimum overlap. Because the far edge is tested with &gt;=, a sheet that only meets at a
        /// corner on the start side also passes. Example: for a sheet at row 0, a right-hand sheet
        /// at row -10 with 10 rows passes, since -10 + 10 &gt;= 0. A direction outside the four
        /// gives an empty list.
        /// </summary>
        public List<Sheet> getSheetsRelativeTo(Sheet sheet, Direction direction)
        {
            List<Sheet> aList = new List<Sheet>();
            if (sheets != null)
            {
                int firstCol = sheet.origin.column;
                int lastCol = firstCol + sheet.size().columns - 1;
                int firstRow = sheet.origin.row;
                int lastRow = firstRow + sheet.size().rows - 1;
                if (direction == Direction.Direction_Right)
                {
                    foreach (KeyValuePair<int, Sheet> sheetPair in sheets)
                    {
                        Sheet aSheet = sheetPair.Value;
                        if (aSheet.origin.column == lastCol+1
                            && aSheet.origin.row <= lastRow)
                        {
                            if (aSheet.origin.row + aSheet.size().rows >= firstRow)
                                aList.Add(aSheet);
                        }
                    }
                }
                else if (direction == Direction.Direction_Left)
                {
                    foreach (KeyValuePair<int, Sheet> sheetPair in sheets)
                    {
                        Sheet aSheet = sheetPair.Value;
                        if (aSheet.origin.column + aSheet.size().columns == firstCol
                            && aSheet.origin.row <= lastRow)
                        {
                            if (aSheet.origin.row + aSheet.size().rows >= firstRow)
                                aList.Add(aSheet);
                        }
                    }
                }
                else if (direction == Direction.Direction_Up)
                {
                    foreach (KeyValuePair<int, Sheet> sheetPair in sheets)
                    {
                        Sheet aSheet = sheetPair.Value;
                        if (aSheet.origin.row + aSheet.size().rows == firstRow
                            && aSheet.origin.column <= lastCol)
                        {
                            if (aSheet.origin.column + aSheet.size().columns >= firstCol)
                                aList.Add(aSheet);
                        }
                    }
                }
                else if (direction == Direction.Direction_Down)
                {
                    foreach (KeyValuePair<int, Sheet> sheetPair in sheets)
                    {
                        Sheet aSheet = sheetPair.Value;
                        if (aSheet.origin.row == lastRow+1
                            && aSheet.origin.column <= lastCol)
                        {
                            if (aSheet.origin.column + aSheet.size().columns >= firstCol)
                                aList.Add(aSheet);
                        }
                    }
                }
            }
            return aList;
        } // getSheetsRelativeTo

		public void PrintPortals ()
		{
			foreach (KeyValuePair<WorldPortalID, WorldPortalID>portalPair in portalMappings)
			{
				Debug.Log ("Portal: [" + portalPair.Key + "] -> [" + portalPair.Value + "]");
			}
		}

		/// <summary>
		/// Adds or overwrites the mapping for the source portal, then saves only the world header
		/// and index. Sheet files are not rewritten.
		/// </summary>
		public void setDestinationForPortalWithID (WorldPortalID portalID, WorldPortalID destinationPortalID)
		{
			if (portalMappings == null)
			{
				portalMappings = new Dictionary<WorldPortalID, WorldPortalID> ();
			}

			if (portalMappings.ContainsKey (portalID))
			{
				portalMappings [portalID] = destinationPortalID;
			}
			else
			{
				portalMappings.Add (portalID, destinationPortalID);
			}

			Save (true);
		}

		/// <summary>
		/// Scans every mapping and returns each source whose destination equals portalID. The list
		/// is empty when there are none or the map is null.
		/// </summary>
		public List<WorldPortalID> sourcePortalsForPortalWithID (WorldPortalID portalID)
		{
			List<WorldPortalID> sourceList = new List<WorldPortalID> ();
			if (portalMappings != null)
			{
				foreach (KeyValuePair<WorldPortalID, WorldPortalID>theMapping in portalMappings)
				{
					if (theMapping.Value == portalID)
					{
						sourceList.Add (theMapping.Key);
					}
				}
			}
			return sourceList;
		}

		/// <summary>
		/// Returns WorldPortalID(-1, -1) when the portal has no mapping.
		/// </summary>
		public WorldPortalID destinationForPortalWithID (WorldPortalID portalID)
		{
			WorldPortalID destinationID = new WorldPortalID (-1, -1);
			if (portalMappings != null)
			{
				if (portalMappings.ContainsKey (portalID))
				{
					destinationID = portalMappings [portalID];
				}
			}
			return destinationID;
		}

		public bool portalHasDestination (WorldPortalID portalID)
		{
			if (portalMappings != null)
			{
				if (portalMappings.ContainsKey (portalID))
				{
					return true;
				}
			}
			return false;
		}

		public int numberOfSheets()
		{
			if (sheets != null) {
				return  sheets.Count;
			} else {
				return 0;
			}
		}

        public void Print()
        {
            StringWriter stringWriter = new StringWriter();
            if (sheets != null)
            {
				stringWriter.WriteLine ("World: " + sheets.Count + " sheets");
                foreach (Sheet aSheet in sheets.Values)
                {
                    aSheet.Print(ref stringWriter);
                }
            }
            Debug.Log(stringWriter.ToString());
        }

        public bool Compare(ref World world2)
        {
            return World.Compare(ref this, ref world2);
        }
        /// <summary>
        /// Two worlds are equal when their isEmpty results match, they hold the same number of
        /// sheets, and each key of the first maps to an equal sheet in the second. A key missing
        /// from the second throws inside the try and yields false. Portal mappings, locations and
        /// the starting character are not compared.
        /// </summary>
        public static bool Compare(ref World world1, ref World world2)
        {
			if (world1.isEmpty() != world2.isEmpty())
			{
				return false;
			}

			if (world1.sheets.Count != world2.sheets.Count)
			{
				return false;
			}

			try {
				Dictionary<int, Sheet>.KeyCollection keysEnum = world1.sheets.Keys;
				foreach (int key in keysEnum)
				{
					if (! Sheet.Compare(world1.sheets[key],world2.sheets[key]))
					{
						return false;
					}
				}
			} catch {
				return false;
			}

			return true;
        }

		/// <summary>
		/// Only this copy of the struct loses its dictionary reference; other copies still hold the
		/// same dictionary. Afterwards, only methods that check for null, such as isEmpty and
		/// numberOfSheets, still work.
		/// </summary>
		public void free ()
		{
			if (sheets != null) {
				foreach (Sheet aSheet in sheets.Values)
				{
					aSheet.free();
				}
			}
			sheets = null;
		}

		
		/// <summary>
		/// A null dictionary, no sheets, or only empty sheets all count as empty.
		/// </summary>
		public bool isEmpty ()
		{
			if (sheets != null)
			{
				foreach (KeyValuePair<int, Sheet>sheetPair in sheets)
				{
					Sheet aSheet = sheetPair.Value;
					if (!aSheet.isEmpty ())
					{
						return false;
					}
				}
			}
			return true;
		}
		

	    public bool hasSheetWithID (int sheetID)
	    {
			return sheets.ContainsKey(sheetID);
	    }

	    /// <summary>
	    /// The sheet comes from sheetWithID, so an unknown sheet ID queries a default Sheet.
	    /// </summary>
	    public bool hasPortalWithWorldID (WorldPortalID worldPortalID)
	    {
			if (sheetWithID(worldPortalID.sheetID).hasPortalWithID(worldPortalID.portalID))
			{
				return true;
			}
			return false;
	    }

		/// <summary>
		/// Returns a default Sheet instead of null for an unknown ID.
		/// </summary>
		public Sheet sheetWithID (int sheetID)
		{
			if (sheets.ContainsKey(sheetID))
			{
				return sheets[sheetID];
			}
			return new Sheet();
		}

		/// <summary>
		/// Changes the delegate on this copy only. World values handed to sheets earlier as their
		/// save delegate keep the delegate they had.
		/// </summary>
		public void SetWorldSaveDelegate (WorldSaveProxy aDelegate)
		{
			worldSaveDelegate = aDelegate;
		}

		/// <summary>
		/// Serves the SheetSaveProxy role by passing the request to the world's save delegate.
		/// </summary>
		public BinaryWriter writerForSheet (Sheet theSheet)
		{
			BinaryWriter writer = null;
			if (worldSaveDelegate != null)
			{
				writer = worldSaveDelegate.writerForWorldSheet (this, theSheet);
			}
			return writer;
		}
		
		/// <summary>
		/// Writes the header and sheet index through the delegate's writer and closes that writer
		/// on every path once it is obtained. With worldOnly false, it then saves each sheet that
		/// needs saving while the writer is still open. The result is true only if the header tally
		/// is positive and, when sheets are saved, every sheet save succeeded. Any exception gives
		/// false.
		/// </summary>
		public bool Save (bool worldOnly = false)
		{
			bool result = false;
			if (worldSaveDelegate != null)
			{
				BinaryWriter writer = worldSaveDelegate.writerForWorld (this);
				if (writer != null)
				{
					try {
						if (saveWorldData (ref writer) > 0) {
							if (worldOnly || saveSheetData ()) {
								result = true;
							}
						}
					} catch {
						result = false;
					} finally {
						writer.Close ();
					}
				} else {
					Debug.Log ("NULL writer returned for this world");
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Versions are reset to 5 and reserved fields to 0 before writing, so a saved file always
		/// carries version 5 whatever was loaded. The write order must match the loading
		/// constructor's read order field for field. The returned tally counts 4 per header int,
		/// the sizes returned by the nested saveData calls, and each UUID's character length. The
		/// portal and sheet counts, portal IDs and origins are written but not counted.
		/// </summary>
		private int saveWorldData (ref BinaryWriter writer)
		{
			if (writer == null)
			{
				return -1;
			}
			
			int result = 0;
			this.minimumCompatibleVersion = 5;
			this.creatorVersion = 5;
			this.future0 = 0;
			this.future1 = 0;
			this.future2 = 0;
			this.future3 = 0;

			writer.Write (minimumCompatibleVersion);
			result += 4;
			writer.Write (creatorVersion);
			result += 4;
			writer.Write (future0);
			result += 4;
			writer.Write (future1);
			result += 4;
			writer.Write (future2);
			result += 4;
			writer.Write (future3);
			result += 4;

			result += startingCharacter.saveData (ref writer);
			result +=  startingLocation.saveData (ref writer);
			result +=  endingLocation.saveData (ref writer);

			writer.Write (portalMappings.Count);
			foreach (KeyValuePair<WorldPortalID, WorldPortalID>thePortalPair in portalMappings)
			{
				thePortalPair.Key.saveData (ref writer);
				thePortalPair.Value.saveData (ref writer);
			}
			writer.Write (sheets.Count); // #sheets
			
			Sheet aSheet;
			foreach (Sheet sheet in this.sheets.Values)
			{
				aSheet = sheet;
				writer.Write (aSheet.origin.row);
				writer.Write (aSheet.origin.column);
				string sheetUUID = aSheet.sheetUUID ();
				writer.Write (sheetUUID);
				// This adds characters, not bytes. BinaryWriter writes a length prefix and UTF-8
				// bytes, so the bytes on disk can differ from this count.
				result += sheetUUID.Length;
			}
			return result;
		}

		/// <summary>
		/// Keeps saving the remaining sheets after one fails, and returns false if any save
		/// returned false.
		/// </summary>
		public bool saveSheetData ()
		{
			bool result = true;
			foreach (Sheet sheet in this.sheets.Values)
			{
				if (sheet.needsToSave ())
				{
					bool sheetResult = sheet.Save ();
					if (! sheetResult)
					{
						result = false;
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// Sums cached statistics, building and caching the entry for any sheet that lacks one. A
		/// cached entry reflects the sheet at the time it was built until an update or remove
		/// method drops it. The four other numberOf methods that use statistics follow the same
		/// pattern.
		/// </summary>
		public int numberOfCoins ()
		{
			int numCoins = 0;
			List<int> sheetIDs = new List<int> (sheets.Keys);
			foreach (int sheetID in sheetIDs) {
				SheetStatistics stats = null;
				if (!statisticsPerSheet.TryGetValue (sheetID, out stats)) {
					stats = new SheetStatistics (sheets [sheetID]);
					statisticsPerSheet [sheetID] = stats;
				}
				numCoins += stats.coins;
			}
			return numCoins;
		}

		public int numberOfSuperCoins ()
		{
			int numSuperCoins = 0;
			List<int> sheetIDs = new List<int> (sheets.Keys);
			foreach (int sheetID in sheetIDs) {
				SheetStatistics stats = null;
				if (!statisticsPerSheet.TryGetValue (sheetID, out stats)) {
					stats = new SheetStatistics (sheets [sheetID]);
					statisticsPerSheet [sheetID] = stats;
				}
				numSuperCoins += stats.superCoins;
			}

			return numSuperCoins;
		}

		public int numberOfWavingSnails ()
		{
			int numWavingSnails = 0;
			List<int> sheetIDs = new List<int> (sheets.Keys);
			foreach (int sheetID in sheetIDs) {
				SheetStatistics stats = null;
				if (!statisticsPerSheet.TryGetValue (sheetID, out stats)) {
					stats = new SheetStatistics (sheets [sheetID]);
					statisticsPerSheet [sheetID] = stats;
				}
				numWavingSnails += stats.wavingSnails;
			}
			
			return numWavingSnails;
		}

		/// <summary>
		/// Counts each sheet's portals whose (sheet ID, portal ID) pair has no destination entry.
		/// Being the target of another portal does not make a portal mapped.
		/// </summary>
		public int numberOfUnmappedPortals ()
		{
			int result = 0;
			Sheet aSheet;
			foreach (Sheet thisSheet in sheets.Values)
			{
				aSheet = thisSheet;
				int sheetID = aSheet.sheetID;
				foreach (Portal aPortal in aSheet.stillFeatures.portals)
				{
					WorldPortalID sourceID = new WorldPortalID (sheetID, aPortal.portalID);
					if (!portalMappings.ContainsKey (sourceID) && !portalMappings.ContainsKey (sourceID))
					{
						result++;
					}
				}
			}
			return result;
		}

		public int numberOfCheckpoints ()
		{
			int numCheckpoints = 0;
			List<int> sheetIDs = new List<int> (sheets.Keys);
			foreach (int sheetID in sheetIDs) {
				SheetStatistics stats = null;
				if (!statisticsPerSheet.TryGetValue (sheetID, out stats)) {
					stats = new SheetStatistics (sheets [sheetID]);
					statisticsPerSheet [sheetID] = stats;
				}
				numCheckpoints += stats.checkpoints;
			}
			return numCheckpoints;
		}

		public int numberOfTreasureChests ()
		{
			int numChests = 0;
			List<int> sheetIDs = new List<int> (sheets.Keys);
			foreach (int sheetID in sheetIDs) {
				SheetStatistics stats = null;
				if (!statisticsPerSheet.TryGetValue (sheetID, out stats)) {
					stats = new SheetStatistics (sheets [sheetID]);
					statisticsPerSheet [sheetID] = stats;
				}
				numChests += stats.treasureChests;
			}
			return numChests;
		}

		/// <summary>
		/// Merges s into the stored sheet with the same ID through updateFromSheet, or takes s as a
		/// new sheet, then saves that sheet. Only after a successful save is the sheet stored, its
		/// statistics dropped, and the start and end checked. Either location that points at this
		/// sheet but no longer matches one of its checkpoints is reset to invalid. The world header
		/// is saved again when the sheet is new or a location was reset.
		/// </summary>
		public bool updateSheet (Sheet s)
		{
			if (sheets == null)
			{
				sheets = new Dictionary<int, Sheet>();
			}

			bool checkboard = false;
			Sheet newSheet;
			if (sheets.ContainsKey (s.sheetID))
			{
				Sheet currentSheet = sheets [s.sheetID];
				currentSheet.updateFromSheet (s);
				newSheet = currentSheet;
			}
			else
			{
				checkboard = true;
				newSheet = s;
			}
			
			newSheet.sheetSaveDelegate = this;
			bool success = newSheet.Save ();
			if (success)
			{
				// A new sheet enters the dictionary only after its save succeeds.
				sheets [newSheet.sheetID] = newSheet;
				statisticsPerSheet.Remove(newSheet.sheetID);

				if (startingLocation.sheetID==newSheet.sheetID)
				{
					bool found=false;
					foreach (GridLocation loc in newSheet.stillFeatures.checkpoints)
					{
						if (loc==startingLocation.sheetLocation)
						{
							found=true;
							break;
						}
					}
					if (!found)
					{
						startingLocation = WorldLocation.InvalidLocation();
						checkboard = true;
					}
				}

				if (endingLocation.sheetID==newSheet.sheetID)
				{
					bool found=false;
					foreach (GridLocation loc in newSheet.stillFeatures.checkpoints)
					{
						if (loc==endingLocation.sheetLocation)
						{
							found=true;
							break;
						}
					}
					if (!found)
					{
						endingLocation = WorldLocation.InvalidLocation();
						checkboard = true;
					}
				}

				if (checkboard)
				{
					Save(true);
				}
			}
			// The message, including the ToString walk over every sheet, is built before the call
			// even though D.Log ignores it.
			D.Log("World after updateSheet["+s.sheetID+"] ("+this.ToString()+")");

			return success;
		}
		
		/// <summary>
		/// Saves only the sheet, not the world header, and stores it only when that save succeeds.
		/// A sheet with an existing ID is replaced outright.
		/// </summary>
		public bool addSheet (Sheet s)
		{
			if (sheets == null)
			{
				sheets = new Dictionary<int, Sheet> ();
			}
			s.sheetSaveDelegate = this;
			bool success = s.Save ();
			if (success)
			{
				sheets [s.sheetID] = s;
			}

			D.Log("World after addSheet["+s.sheetID+"] ("+this.ToString()+")");
			return success;
		}
			
		/// <summary>
		/// Does nothing for an unknown ID. The sheet is stored back and its statistics dropped
		/// before saving. Any exception from the callback or the save is caught and discarded, and
		/// the save result is not reported.
		/// </summary>
		public void updateSheetWithID (int sheetID, SheetCallback callback)
		{
 			try {
				if (sheets.ContainsKey (sheetID))
				{
					Sheet sheet = sheets [sheetID];
					callback.Invoke (ref sheet);
					sheets [sheetID] = sheet;
	                statisticsPerSheet.Remove(sheetID);
					sheet.Save ();
				}
			} catch {
			}
			D.Log("World after updateSheet["+sheetID+"] ("+this.ToString()+")");
		}

        /// <summary>
        /// Runs the callback on each sheet that getSheetsNeighboringSheet reports, storing and
        /// saving each one; the center sheet itself is not changed.
        /// </summary>
        public void updateSheetsNeighboringSheet(Sheet centerSheet, SheetCallback callback)
        {
            List<Sheet> neighbors = getSheetsNeighboringSheet(centerSheet);
            foreach (Sheet neighborSheet in neighbors)
            {
                Sheet theSheet = neighborSheet;
                callback.Invoke(ref theSheet);
                sheets[neighborSheet.sheetID] = theSheet;
                statisticsPerSheet.Remove(neighborSheet.sheetID);
                theSheet.Save();
            }
			D.Log("World after updateSheetsNeighboring["+centerSheet.sheetID+"] ("+this.ToString()+")");
        }
		
		public void updateAllSheets (SheetCallback callback)
		{
			// The key list is copied so the loop does not enumerate the same dictionary it writes
			// to.
			List<int> sheetIDs = new List<int> (sheets.Keys);
			foreach (int i in sheetIDs) {
				Sheet sheet = sheets [i];
				callback.Invoke (ref sheet);
				sheets [i] = sheet;
	            statisticsPerSheet.Remove(i);
				sheet.Save ();
			}
			D.Log("World after updateAllSheets ("+this.ToString()+")");
		}
		
		/// <summary>
		/// The sheet's file is deleted through the delegate before the sheet leaves the dictionary.
		/// If deletion throws, the error is logged and the sheet stays. When deletingForever is
		/// true, start or end locations on that ID are cleared even if no such sheet existed. The
		/// header is saved whenever a sheet was removed or a location was cleared.
		/// </summary>
		public void removeSheetWithID (int sheetID, bool deletingForever = false)
		{
			bool checkboard=false;
			if (sheets.ContainsKey (sheetID)) {
				try {
					Sheet sheet = sheets [sheetID];
					worldSaveDelegate.deleteWorldSheetFile (this, sheet);
					sheets.Remove (sheetID);
	                statisticsPerSheet.Remove(sheetID);
					checkboard=true;
				} catch (Exception e) {
					Debug.LogError("Error removing sheet: "+e.ToString());
				}
			}

			if (deletingForever)
			{
				if (startingLocation.sheetID==sheetID)
				{
					startingLocation = WorldLocation.InvalidLocation();
					checkboard=true;
				}
				if (endingLocation.sheetID==sheetID)
				{
					endingLocation = WorldLocation.InvalidLocation();
					checkboard=true;
				}
			}
			
			if (checkboard)
			{
				Save(true);
			}
			D.Log("World after removeSheet["+sheetID+"] ("+this.ToString()+")");
		}

		public void SetStartingCharacter(DesignChoice newStartingCharacter)
		{
			startingCharacter = newStartingCharacter;
			Save(true);
		}

		/// <summary>
		/// If the new start equals the current end, the end is reset to INVALID_SHEET_ID at
		/// (-1,-1), so the two never coincide. Only the header is saved. SetEndingLocation does the
		/// same in the other direction.
		/// </summary>
		public void SetStartingLocation(WorldLocation newStartingLocation)
		{
			startingLocation = newStartingLocation;
			if (endingLocation==startingLocation)
			{
				endingLocation = new WorldLocation(WorldLocation.INVALID_SHEET_ID,new GridLocation(-1,-1));
			}
			Save(true);
			D.Log("World after SetStartingLocation["+newStartingLocation+"] ("+this.ToString()+")");
		}

		public void SetEndingLocation(WorldLocation newEndingLocation)
		{
			endingLocation = newEndingLocation;
			if (startingLocation==endingLocation)
			{
				startingLocation = new WorldLocation(WorldLocation.INVALID_SHEET_ID,new GridLocation(-1,-1));
			}
			Save(true);
			D.Log("World after SetEndingLocation["+newEndingLocation+"] ("+this.ToString()+")");
		}

		/// <summary>
		/// Lists the sheet count and each sheet's ID, origin and size.
		/// </summary>
		public override string ToString()
		{
			StringWriter result = new StringWriter ();
			result.WriteLine ("[World " + " " + numberOfSheets () + " sheet(s)]:");

			foreach (Sheet sheet in sheets.Values)
			{
				result.WriteLine ("  Sheet["+sheet.sheetID+"]: "+sheet.origin+" "+(sheet.size()));
			}
			return result.ToString ();
		}
	}
}
