/*
 * Holds one rectangular page of a tile-based level: a grid of still tiles and lists of placed
 * features inside stillFeatures, optional moving land masses, theme choices, an origin in world
 * coordinates and identity fields. A Sheet is read from a BinaryReader, created blank, or built as
 * one of four hand-laid standard sheets, and saveData writes its fields in the same order the
 * reading constructor consumes them. Editing helpers add features, convert one feature kind into
 * another and choose autotile shapes from neighbor bit masks. Query helpers look features up by
 * cell, check portal and hero set-up against a World, and search for safe start and end cells.
 * Because Sheet is a struct, changes made through one copy touch only that copy's value fields,
 * while the lists it holds stay shared references.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace OBTEDOR { 
	/*
	 * A Sheet has:
	 * 	origin [set by world]
	 * 	size [stored in the LandMass]
	 * 	a 2D LandMass array of Tiles
	 * 	options for several theme-related details. These take effect when the Sheet should be displayed. Themes can include: sky, land, decoration, one-ways,
	 *		villain, coin, power-up, portal(s), sound effects, music
	 */
	public struct Sheet {
		
		/// <summary>
		/// These six integers are the first six Int32 values of a saved sheet and are read in this
		/// order by the stream constructor; saveData overwrites them with 5, 5 and four zeros
		/// before writing, so stored values never survive a save.
		/// </summary>
		public int		minimumCompatibleVersion, creatorVersion, future0, future1, future2, future3;
		/// <summary>
		/// The blank-size constructor sets -1 and the standard-sheet constructor stores its
		/// standard number here. hasDefinedAllPortals pairs this ID with each portal ID to look
		/// portals up in a World.
		/// </summary>
		public int		sheetID; 		// position of this Sheet in the sheets array of a World
		/// <summary>
		/// Set only by a constructor, either from Utilities.CreateUUID or from the stream, and read
		/// back only through sheetUUID; Compare does not look at it.
		/// </summary>
		string			UUID;				// Unique identifier assigned at creation
		
		public GridLocation 
				origin;								// The lower-left corner of the sheet in world coordinates
		
		public StyleChoices
				themeChoices;						// Choices from a unified theme that you want the game to use when displaying the sheet
		
		public LandMass 
				stillFeatures;						// All the stuff that doesn't move: ground walls and platforms, treadmills, portals, keys & locks, supercoin, hero pick-ups, weapon-related physical environment, etc.
		
		public List <MovingLandMass>
				movingLandMasses;					// All the moving blocks. The presence or absence of moving blocks determine whether the sheet is dynamic or static (!= nil -> dynamic)
		
		/// <summary>
		/// No constructor sets this; Save logs an error and returns false until the owner assigns
		/// it.
		/// </summary>
		public SheetSaveProxy			sheetSaveDelegate;		// Whenever you make changes to a Sheet, make sure to use the [referring] Sheet object to update the [stored] Sheet object.
		
		/// <summary>
		/// Reads in exactly the order saveData writes: six Int32 header values, sheetID, origin,
		/// the UUID string, theme choices, the still LandMass, then a count followed by that many
		/// moving land masses. minimumCompatibleVersion is read first so it can be handed to the
		/// LandMass and MovingLandMass readers. The reader is taken by ref but never reassigned;
		/// each read just advances the shared stream.
		/// </summary>
		public Sheet (ref BinaryReader reader) {
			minimumCompatibleVersion = reader.ReadInt32();
			creatorVersion = reader.ReadInt32();
			future0 = reader.ReadInt32();
			future1 = reader.ReadInt32();
			future2 = reader.ReadInt32();
			future3 = reader.ReadInt32();
			sheetID = reader.ReadInt32();
			origin = new GridLocation(ref reader);
			UUID = reader.ReadString();
			// The save delegate is runtime wiring rather than stored data, so a freshly loaded
			// sheet starts without one.
			sheetSaveDelegate = null;
			themeChoices = new StyleChoices(ref reader);
			stillFeatures = new LandMass (ref reader, minimumCompatibleVersion);
			int movingLandMassesCount = reader.ReadInt32();
			// A zero or negative count gives an empty list, not null; the other constructors leave
			// null instead, and Compare, isEmpty and saveData treat null and empty the same way.
			if (movingLandMassesCount > 0) {
				// The list is sized to the stored count up front so adding the masses does not
				// need to grow it.
				movingLandMasses = new List<MovingLandMass>(movingLandMassesCount);
				for (int mlmp = 0; mlmp < movingLandMassesCount; mlmp++) {
					MovingLandMass mlm = new MovingLandMass(ref reader, minimumCompatibleVersion);
					movingLandMasses.Add(mlm);
				}
			}
			else {
				movingLandMasses = new List<MovingLandMass>();
			}
		}
		/// <summary>
		/// Builds a blank sheet of the given size at origin (0,0) with sheetID -1, every theme and
		/// choice set to 0 and no moving land masses. defaultTile is passed on to the LandMass
		/// constructor, which fills the grid with it.
		/// </summary>
		public Sheet (int columns, int rows, Tile defaultTile = Tile.Empty) {
			movingLandMasses = null;
			sheetID = -1;
			// A new identifier comes from Utilities.CreateUUID for each sheet built this way.
			UUID = Utilities.CreateUUID();
			origin.column = 0;
			origin.row = 0;
			// Version fields start at 5, the same values saveData writes, so a blank sheet already
			// carries the header it will be saved with.
			minimumCompatibleVersion = 5;
			creatorVersion = 5; 
			future0 = 0;
			future1 = 0;
			future2 = 0;
			future3 = 0;
			sheetSaveDelegate = null;
			themeChoices.backgroundTheme.theme = 0;
			themeChoices.backgroundTheme.choice = 0;
			themeChoices.goalTheme.theme = 0;
			themeChoices.goalTheme.choice = 0;
			themeChoices.hazardTheme.theme = 0;
			themeChoices.hazardTheme.choice = 0;
			themeChoices.itemsTheme.theme = 0;
			themeChoices.itemsTheme.choice = 0;
			themeChoices.landTheme.theme = 0;
			themeChoices.landTheme.choice = 0;
			themeChoices.music.theme = 0;
			themeChoices.music.choice = 0;
			themeChoices.soundEffects.theme = 0;
			themeChoices.soundEffects.choice = 0;
			stillFeatures = new LandMass(columns, rows, defaultTile);
			// The single waving snail and the single super-coin are marked absent so a blank sheet
			// starts with neither.
			stillFeatures.wavingSnail.present = Present.NOT_PRESENT;
			stillFeatures.superCoin.present = Present.NOT_PRESENT;
		}
		/// <summary>
		/// Builds a built-in sheet. Every one is 20 by 20 except number 3, which is 60 columns
		/// wide; numbers 0 to 3 get hand-placed content and an origin, while a negative number or
		/// any number above 3 yields a blank 20-by-20 sheet whose sheetID is that number. The
		/// origins put sheets 0, 1 and 2 side by side at columns 0, 20 and 40 of row 0, and sheet 3
		/// at row 20 spanning columns 0 to 59, the combined width of the other three.
		/// </summary>
		public Sheet (int standardSheetNumber) {
			movingLandMasses = null;
			sheetID = standardSheetNumber;
			UUID = Utilities.CreateUUID();
			origin.column = 0;
			origin.row = 0;
			minimumCompatibleVersion = 5;
			creatorVersion = 5; 
			future0 = 0;
			future1 = 0;
			future2 = 0;
			future3 = 0;
			sheetSaveDelegate = null;
			themeChoices.backgroundTheme.theme = 0;
			themeChoices.backgroundTheme.choice = 0;
			themeChoices.goalTheme.theme = 0;
			themeChoices.goalTheme.choice = 0;
			themeChoices.hazardTheme.theme = 0;
			themeChoices.hazardTheme.choice = 0;
			themeChoices.itemsTheme.theme = 0;
			themeChoices.itemsTheme.choice = 0;
			themeChoices.landTheme.theme = 0;
			themeChoices.landTheme.choice = 0;
			themeChoices.music.theme = 0;
			themeChoices.music.choice = 0;
			themeChoices.soundEffects.theme = 0;
			themeChoices.soundEffects.choice = 0;
			int columns;
			int rows;
			// Chained assignment sets both dimensions to 20 before the one wider case is applied.
			columns = rows = 20;
			if (standardSheetNumber == 3) {
				columns = 60;
			}
			stillFeatures = new LandMass(columns, rows, Tile.Empty);
			stillFeatures.wavingSnail.present = Present.NOT_PRESENT;
			stillFeatures.superCoin.present = Present.NOT_PRESENT;
			
			// Returning here keeps the blank grid built above, with origin (0,0) and no features.
			if (standardSheetNumber < 0) {
				return;
			}
			else if (standardSheetNumber == 0) {
				origin.column = 0;
				origin.row = 0;
				
				// Each small cluster in sheet 0 uses matching cap, edge and corner tiles so the
				// ground pieces join up; for example column 1 stacks TopCap at row 1, Left at row
				// 2 and BottomCap at row 3.
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopCap, 1, 1);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Left, 1, 2);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_RightCap, 2, 2);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_BottomCap, 1, 3);
				
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopLeft, 5, 1);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopRight, 6, 1);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_LeftCap, 4, 2);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Center, 5, 2);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_BottomRight, 6, 2);
				
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopCap, 9, 1);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_LeftCap, 8, 2);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Right, 9, 2);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_BottomCap, 9, 3);
				
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Point, 3, 3);
				
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopLeft, 5, 4);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Top, 6, 4);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopRight, 7, 4);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Left, 5, 5);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Center, 6, 5);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Right, 7, 5);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_BottomLeft, 5, 6);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Bottom, 6, 6);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_BottomRight, 7, 6);
				
				stillFeatures.SetTileAtColumnRow(Tile.Platform_Point, 1, 6);
				
				stillFeatures.SetTileAtColumnRow(Tile.Ground_LeftCap, 9, 6);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Horizontal, 10, 6);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_RightCap, 11, 6);
				
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopCap, 2, 7);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Vertical, 2, 8);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Bottom, 2, 9);
				
				stillFeatures.SetTileAtColumnRow(Tile.Ground_RightCap, 3, 9);
				
				stillFeatures.SetTileAtColumnRow(Tile.Platform_Left, 1, 10);
				stillFeatures.SetTileAtColumnRow(Tile.Platform_Middle, 2, 10);
				stillFeatures.SetTileAtColumnRow(Tile.Platform_Right, 3, 10);
				
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopCap, 5, 9);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_LeftCap, 4, 10);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Center, 5, 10);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_RightCap, 6, 10);
				
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopCap, 8, 8);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_LeftCap, 7, 9);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Bottom, 8, 9);
				
				// Walls
				int c;
				
				// Floor band on rows 17 to 19: column 0 takes the left corner and edge pieces,
				// columns 1 to 18 the middle pieces, and column 19 the right pieces, so the band
				// covers all 20 columns.
				c = 0;
				
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopLeft, c, 17);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Left, c, 18);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_BottomLeft, c, 19);
				
				// The loop stops at column 18 so column 19 is left for the right-hand corner
				// pieces set just after it.
				for (c = 1; c < 19; c++) {
					stillFeatures.SetTileAtColumnRow(Tile.Ground_Top, c, 17);
					stillFeatures.SetTileAtColumnRow(Tile.Ground_Center, c, 18);
					stillFeatures.SetTileAtColumnRow(Tile.Ground_Bottom, c, 19);
				}
				
				c = 19;
				
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopRight, c, 17);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Right, c, 18);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_BottomRight, c, 19);
				
				
			}
			else if (standardSheetNumber == 1) {
				// Sheet 1 sits immediately right of sheet 0, whose 20 columns end at world column
				// 19.
				origin.column = 20;
				origin.row = 0;
				// Solo Tutorial
				movingLandMasses = null; // No moving platforms!
				
				// Every list this sheet fills is created here before it is used; lists this branch
				// does not touch keep whatever the LandMass constructor gave them.
				stillFeatures.treadmills = new List<Treadmill>();
				stillFeatures.portals = new List<Portal>();
				stillFeatures.checkpoints = new List<GridLocation>();
				stillFeatures.switchButtons = new List<SwitchButton>();
				stillFeatures.minorKeys = new List<GridLocation>();
				stillFeatures.majorKeys = new List<GridLocation>();
				stillFeatures.heroPickupItems = new List<HeroPickupItem>();
				stillFeatures.pushBlocks = new List<GridLocation>();
				stillFeatures.springLaunchers = new List<SpringLauncher>();
				stillFeatures.treasureChests = new List<TreasureChest>();
				
				Treadmill tm;
				
				// Each treadmill starts from new Treadmill() before its fields are set, so nothing
				// carries over from the one added before it. Two rows of treadmills are laid: rows
				// 17 and 15, running right and left respectively.
				tm = new Treadmill ();
				tm.location.column = 1;
				tm.location.row = 17;
				tm.width = 4;
				tm.direction = Direction.Direction_Right;
				stillFeatures.treadmills.Add(tm);
				
				tm = new Treadmill ();
				tm.location.column = 6;
				tm.location.row = 17;
				tm.width = 2;
				tm.direction = Direction.Direction_Right;
				stillFeatures.treadmills.Add(tm);
				
				tm = new Treadmill ();
				tm.location.column = 1;
				tm.location.row = 15;
				tm.width = 2;
				tm.direction = Direction.Direction_Left;
				stillFeatures.treadmills.Add(tm);
				
				tm = new Treadmill ();
				tm.location.column = 4;
				tm.location.row = 15;
				tm.width = 4;
				tm.direction = Direction.Direction_Left;
				stillFeatures.treadmills.Add(tm);
				
				Portal p;
				
				// Portal 1 of this sheet starts locked with the minor lock state; its world
				// destination is resolved elsewhere through sheetID and portalID.
				p = new Portal();
				p.location.column = 1;
				p.location.row = 14;
				p.portalID = 1;
				p.locked = LockState.LockedMinor;
				stillFeatures.portals.Add(p);
				
				// Single-row floor on row 19: LeftCap at column 0, Horizontal across columns 1 to
				// 18 and RightCap at column 19, so every feature placed on row 18 stands directly
				// on it.
				stillFeatures.SetTileAtColumnRow(Tile.Ground_LeftCap, 0, 19);
				for (int c = 1; c < 19; c++) {
					stillFeatures.SetTileAtColumnRow(Tile.Ground_Horizontal, c, 19);
				}
				stillFeatures.SetTileAtColumnRow(Tile.Ground_RightCap, 19, 19);
				
				stillFeatures.checkpoints.Add(new GridLocation (0, 18));
				
				
				SwitchButton sb;
				
				// The button sits at (1,18) and points its target at (0,16); it reacts to touch
				// rather than another press type.
				sb = new SwitchButton ();
				sb.targetLocation.column = 0;
				sb.targetLocation.row = 16;
				sb.buttonPressType = SwitchButtonPressType.Touch;
				sb.location.column = 1;
				sb.location.row = 18;
				stillFeatures.switchButtons.Add(sb);
				
				// Treasure chests take different third arguments across this sheet (a number, a
				// TreasurePrizeType, a PowerUpType), so TreasureChest offers several constructor
				// forms for the prize.
				stillFeatures.treasureChests.Add(new TreasureChest (2, 18, LockState.LockedMinor, 3));
				
				stillFeatures.minorKeys.Add(new GridLocation (3, 18));
				stillFeatures.minorKeys.Add(new GridLocation (5, 18));
				
				stillFeatures.majorKeys.Add(new GridLocation (4, 18));
				stillFeatures.majorKeys.Add(new GridLocation (6, 18));
				
				stillFeatures.heroPickupItems.Add(new HeroPickupItem (9, 17, HeroType.Jake));
				
				// The push block at (8,16) rests on the Ground_Center tile placed one row below it
				// at (8,17).
				stillFeatures.pushBlocks.Add(new GridLocation (8, 16));
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Center, 8, 17);
				
				stillFeatures.springLaunchers.Add(new SpringLauncher (7, 17, Direction.Direction_Up, 5));
				
				// This overrides the NOT_PRESENT set earlier in the constructor, placing the
				// single waving snail at (10,18).
				stillFeatures.wavingSnail.present = Present.PRESENT;
				stillFeatures.wavingSnail.location.column = 10;
				stillFeatures.wavingSnail.location.row = 18;
				
				stillFeatures.treasureChests.Add(new TreasureChest (11, 18, LockState.LockedMajor, TreasurePrizeType.SuperCoin));
				
				stillFeatures.treasureChests.Add(new TreasureChest (12, 18, LockState.LockedMinor, PowerUpType.JetPack));
				
				
			}
			else if (standardSheetNumber == 2) { // second single-player level
				// Sheet 2 continues the row of sheets at column 40, right after sheet 1's columns
				// 20 to 39.
				origin.column = 40;
				origin.row = 0;
				movingLandMasses = null; // No moving platforms!
				
				// Only the lists this branch fills are created here; the block lists are lists of
				// groups, each inner list holding the cells of one group.
				stillFeatures.switchableBlocks = new List<List<GridLocation>>();
				stillFeatures.minorLockedBlocks = new List<List<GridLocation>>();
				stillFeatures.majorLockedBlocks = new List<List<GridLocation>>();
				stillFeatures.portals = new List<Portal>();
				stillFeatures.checkpoints = new List<GridLocation>();
				stillFeatures.enemies = new List<Enemy>();
				
				// One switchable group of 19 cells, column 0 from row 0 to row 18, stops just
				// above the floor on row 19. The capacity of 19 matches the number of cells added.
				List<GridLocation> blocks = new List<GridLocation>(19);
				for (int i = 0; i < 19; i++) {
					blocks.Add(new GridLocation(0, i));
				}
				
				stillFeatures.switchableBlocks.Add ( blocks );

				
				Portal p;
				
				p = new Portal();
				p.location.column = 1;
				p.location.row = 17;
				p.portalID = 1;
				// Unlike the portal in sheet 1, this one is explicitly unlocked.
				p.locked = LockState.Unlocked;
				stillFeatures.portals.Add(p);
				
				stillFeatures.checkpoints.Add(new GridLocation (9, 18));
				
				stillFeatures.SetTileAtColumnRow(Tile.Ground_LeftCap, 0, 19);
				for (int c = 1; c < 19; c++) {
					stillFeatures.SetTileAtColumnRow(Tile.Ground_Horizontal, c, 19);
				}
				stillFeatures.SetTileAtColumnRow(Tile.Ground_RightCap, 19, 19);
				
			}
			else if (standardSheetNumber == 3) { // Level 1-5: The Shifting Sands
				// Sheet 3 sits below the other three, at row 20, and its 60 columns match their
				// combined width.
				origin.column = 0;
				origin.row = 20;
				
				
				// Setup all the special features before the normal floor
				
				// Moving platforms
				
				movingLandMasses = new List<MovingLandMass>();
				
				MovingLandMass MLM;
				
				// Each moving land mass owns a small LandMass whose cells are relative to
				// (MLM.column, MLM.row); this 2-by-1 platform starts at column 28, row 10 and
				// travels 7 cells up.
				MLM = new MovingLandMass ();
				MLM.column = 28;
				MLM.row = 10;
				MLM.movementDirection = Direction.Direction_Up;
				MLM.movementDistance = 7;
				// Every moving LandMass also marks its own snail and super-coin absent, the same
				// defaults the sheet's still LandMass gets.
				MLM.landMass = new LandMass (2, 1, Tile.Empty);
				MLM.landMass.wavingSnail.present = Present.NOT_PRESENT;
				MLM.landMass.superCoin.present = Present.NOT_PRESENT;
				MLM.landMass.SetTileAtColumnRow(Tile.Ground_LeftCap, 0, 0);
				MLM.landMass.SetTileAtColumnRow(Tile.Ground_RightCap, 1, 0);
				movingLandMasses.Add(MLM);
				
				MLM = new MovingLandMass ();
				MLM.column = 30;
				MLM.row = 2;
				MLM.movementDirection = Direction.Direction_Right;
				MLM.movementDistance = 3;
				MLM.landMass = new LandMass (1, 2, Tile.Empty);
				MLM.landMass.wavingSnail.present = Present.NOT_PRESENT;
				MLM.landMass.superCoin.present = Present.NOT_PRESENT;
				MLM.landMass.SetTileAtColumnRow(Tile.Ground_TopCap, 0, 0);
				MLM.landMass.SetTileAtColumnRow(Tile.Ground_BottomCap, 0, 1);
				movingLandMasses.Add(MLM);
				
				MLM = new MovingLandMass ();
				MLM.column = 38;
				MLM.row = 2;
				MLM.movementDirection = Direction.Direction_Left;
				MLM.movementDistance = 4;
				MLM.landMass = new LandMass (2, 2, Tile.Empty);
				MLM.landMass.wavingSnail.present = Present.NOT_PRESENT;
				MLM.landMass.superCoin.present = Present.NOT_PRESENT;
				MLM.landMass.SetTileAtColumnRow(Tile.Ground_TopLeft, 0, 0);
				MLM.landMass.SetTileAtColumnRow(Tile.Ground_TopRight, 1, 0);
				MLM.landMass.SetTileAtColumnRow(Tile.Ground_BottomLeft, 0, 1);
				MLM.landMass.SetTileAtColumnRow(Tile.Ground_BottomRight, 1, 1);
				movingLandMasses.Add(MLM);
				
				MLM = new MovingLandMass ();
				MLM.column = 41;
				MLM.row = 2;
				MLM.movementDirection = Direction.Direction_Down;
				MLM.movementDistance = 6;
				MLM.landMass = new LandMass (1, 1, Tile.Empty);
				MLM.landMass.wavingSnail.present = Present.NOT_PRESENT;
				MLM.landMass.superCoin.present = Present.NOT_PRESENT;
				MLM.landMass.SetTileAtColumnRow(Tile.Ground_Point, 0, 0);
				movingLandMasses.Add(MLM);
				
				MLM = new MovingLandMass ();
				MLM.column = 30;
				MLM.row = 5;
				MLM.movementDirection = Direction.Direction_Right;
				MLM.movementDistance = 7;
				// A 4-by-5 block whose ground core fills columns 1 and 2, rows 1 to 3, with spike
				// tiles on every side: two above the core in row 0, three to its left in column 0,
				// three to its right in column 3 and two below it in row 4.
				MLM.landMass = new LandMass (4, 5, Tile.Empty);
				MLM.landMass.wavingSnail.present = Present.NOT_PRESENT;
				MLM.landMass.superCoin.present = Present.NOT_PRESENT;
				MLM.landMass.SetTileAtColumnRow(Tile.Spike_WallBelow, 1, 0);
				MLM.landMass.SetTileAtColumnRow(Tile.Spike_WallBelow, 2, 0);
				MLM.landMass.SetTileAtColumnRow(Tile.Spike_WallRight, 0, 1);
				MLM.landMass.SetTileAtColumnRow(Tile.Ground_TopLeft, 1, 1);
				MLM.landMass.SetTileAtColumnRow(Tile.Ground_TopRight, 2, 1);
				MLM.landMass.SetTileAtColumnRow(Tile.Spike_WallLeft, 3, 1);
				MLM.landMass.SetTileAtColumnRow(Tile.Spike_WallRight, 0, 2);
				MLM.landMass.SetTileAtColumnRow(Tile.Ground_Left, 1, 2);
				MLM.landMass.SetTileAtColumnRow(Tile.Ground_Right, 2, 2);
				MLM.landMass.SetTileAtColumnRow(Tile.Spike_WallLeft, 3, 2);
				MLM.landMass.SetTileAtColumnRow(Tile.Spike_WallRight, 0, 3);
				MLM.landMass.SetTileAtColumnRow(Tile.Ground_BottomLeft, 1, 3);
				MLM.landMass.SetTileAtColumnRow(Tile.Ground_BottomRight, 2, 3);
				MLM.landMass.SetTileAtColumnRow(Tile.Spike_WallLeft, 3, 3);
				MLM.landMass.SetTileAtColumnRow(Tile.Spike_WallAbove, 1, 4);
				MLM.landMass.SetTileAtColumnRow(Tile.Spike_WallAbove, 2, 4);
				movingLandMasses.Add(MLM);
				
				// Still land masses
				
				stillFeatures.coins = new List<GridLocation>();
				// Only the feature lists this sheet uses are created; the moving masses above were
				// already stored in their own list.
				stillFeatures.powerups = new List<PowerUp>();
				stillFeatures.fallingBlocks = new List<GridLocation>();
				stillFeatures.fireballEmitters = new List<HazardEmitter>();
				stillFeatures.fireSpikeEmitters = new List<HazardEmitter>();
				stillFeatures.explodingBlocks = new List<List<GridLocation>>();
				stillFeatures.portals = new List<Portal>();
				stillFeatures.enemies = new List<Enemy>();
					
				// The super-coin goes at (41,0) at the top of column 41, the same column as the
				// 1-by-1 platform at row 2 that moves 6 cells down.
				stillFeatures.superCoin.present = Present.PRESENT;
				stillFeatures.superCoin.location.column = 41;
				stillFeatures.superCoin.location.row = 0;
				
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Horizontal, 0, 9);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Horizontal, 1, 9);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Horizontal, 2, 9);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_RightCap, 3, 9);
				stillFeatures.SetTileAtColumnRow(Tile.MonkeyBar_Left, 0, 10);
				stillFeatures.SetTileAtColumnRow(Tile.MonkeyBar_Center, 1, 10);
				stillFeatures.SetTileAtColumnRow(Tile.MonkeyBar_Center, 2, 10);
				stillFeatures.SetTileAtColumnRow(Tile.MonkeyBar_Right, 3, 10);
				
				// A single Ground_Point at (6,9) is ringed by one spike on each of its four sides,
				// each spike tile named for the side the wall lies on.
				stillFeatures.SetTileAtColumnRow(Tile.Spike_WallBelow, 6, 8);
				stillFeatures.SetTileAtColumnRow(Tile.Spike_WallRight, 5, 9);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Point, 6, 9);
				stillFeatures.SetTileAtColumnRow(Tile.Spike_WallLeft, 7, 9);
				stillFeatures.SetTileAtColumnRow(Tile.Spike_WallAbove, 6, 10);
				
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopLeft, 3, 14);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Top, 4, 14);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopRight, 5, 14);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopLeft, 7, 13);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Top, 8, 13);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopRight, 9, 13);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Left, 7, 14);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Center, 8, 14);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Right, 9, 14);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_BottomLeft, 3, 15);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Bottom, 4, 15);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_BottomRight, 5, 15);
				// A column of three coins at (11,7) to (11,9), beside the waving snail at (12,8)
				// and a bombs power-up at (13,9).
				stillFeatures.coins.Add(new GridLocation(11, 7));
				stillFeatures.coins.Add(new GridLocation(11, 8));
				stillFeatures.coins.Add(new GridLocation(11, 9));
				stillFeatures.wavingSnail.present = Present.PRESENT;
				stillFeatures.wavingSnail.location.column = 12;
				stillFeatures.wavingSnail.location.row = 8;
				stillFeatures.powerups.Add(new PowerUp(13, 9, PowerUpType.Bombs));
				
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopLeft, 11, 11);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Top, 12, 11);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopRight, 13, 11);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Left, 11, 12);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Center, 12, 12);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Right, 13, 12);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_BottomLeft, 11, 13);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Bottom, 12, 13);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_BottomRight, 13, 13);
				stillFeatures.SetTileAtColumnRow(Tile.Spike_WallAbove, 11, 14);
				stillFeatures.SetTileAtColumnRow(Tile.Spike_WallAbove, 12, 14);
				stillFeatures.SetTileAtColumnRow(Tile.Spike_Point, 11, 5);
				stillFeatures.SetTileAtColumnRow(Tile.Spike_Point, 12, 6);
				stillFeatures.SetTileAtColumnRow(Tile.Spike_Point, 13, 7);
				// Four falling blocks on row 11, columns 14 to 17, sit directly above the 4-by-3
				// fire pit that fills rows 12 to 14 of the same columns.
				stillFeatures.fallingBlocks.Add(new GridLocation(14, 11));
				stillFeatures.fallingBlocks.Add(new GridLocation(15, 11));
				stillFeatures.fallingBlocks.Add(new GridLocation(16, 11));
				stillFeatures.fallingBlocks.Add(new GridLocation(17, 11));
				stillFeatures.SetTileAtColumnRow(Tile.Fire_TopLeft, 14, 12);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_Top, 15, 12);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_Top, 16, 12);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_TopRight, 17, 12);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_Left, 14, 13);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_Center, 15, 13);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_Center, 16, 13);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_Right, 17, 13);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_BottomLeft, 14, 14);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_Bottom, 15, 14);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_Bottom, 16, 14);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_BottomRight, 17, 14);
				// The three emitters sit on the fire pit's top row at columns 15, 16 and 17 and
				// all fire upward, with different distances.
				stillFeatures.fireballEmitters.Add(new HazardEmitter(15, 12, Direction.Direction_Up, 4));
				stillFeatures.fireballEmitters.Add(new HazardEmitter(16, 12, Direction.Direction_Up, 2));
				stillFeatures.fireSpikeEmitters.Add(new HazardEmitter(17, 12, Direction.Direction_Up, 6));
				// All twelve cells are stored as one exploding group: column 19 rows 7 to 14 and
				// column 20 rows 11 to 14.
				List<GridLocation> explodingBlockGrid = new List<GridLocation>();
				explodingBlockGrid.Add(new GridLocation(19, 7));
				explodingBlockGrid.Add(new GridLocation(19, 8));
				explodingBlockGrid.Add(new GridLocation(19, 9));
				explodingBlockGrid.Add(new GridLocation(19, 10));
				explodingBlockGrid.Add(new GridLocation(19, 11));
				explodingBlockGrid.Add(new GridLocation(19, 12));
				explodingBlockGrid.Add(new GridLocation(19, 13));
				explodingBlockGrid.Add(new GridLocation(19, 14));
				explodingBlockGrid.Add(new GridLocation(20, 11));
				explodingBlockGrid.Add(new GridLocation(20, 12));
				explodingBlockGrid.Add(new GridLocation(20, 13));
				explodingBlockGrid.Add(new GridLocation(20, 14));
				stillFeatures.explodingBlocks.Add(explodingBlockGrid);
				Portal p;
				// This portal's locked field is left at its default value, unlike sheets 1 and 2
				// where it is set explicitly.
				p = new Portal();
				p.location.column = 22;
				p.location.row = 14;
				p.portalID = 1;
				stillFeatures.portals.Add(p);
				// Ground directly under the portal; BlockIsClearSkyAtColumnRow also refuses the
				// cell just below a portal, so that cell never becomes an automatic start or end.
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Center, 22, 15);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopCap, 24, 11);
				// A pillar from row 12 down to the last row separates portals 1 and 2; the floor
				// written at the end of this branch replaces its rows 17 to 19 with floor tiles.
				for (int r = 12; r < rows; r++) {
					stillFeatures.SetTileAtColumnRow(Tile.Ground_Vertical, 24, r);
				}
				p = new Portal();
				p.location.column = 26;
				p.location.row = 14;
				p.portalID = 2;
				stillFeatures.portals.Add(p);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Center, 26, 15);
				// Six power-ups on row 12, every second column from 28 to 38, each of a different
				// type.
				stillFeatures.powerups.Add(new PowerUp(28, 12, PowerUpType.Bombs));
				stillFeatures.powerups.Add(new PowerUp(30, 12, PowerUpType.Armor));
				stillFeatures.powerups.Add(new PowerUp(32, 12, PowerUpType.Gun));
				stillFeatures.powerups.Add(new PowerUp(34, 12, PowerUpType.JetPack));
				stillFeatures.powerups.Add(new PowerUp(36, 12, PowerUpType.Robot));
				stillFeatures.powerups.Add(new PowerUp(38, 12, PowerUpType.Health));
				
				// Ladders are built from Top, Center and Bottom tiles, or a single Ladder_Point at
				// (49,2) between two short ground ledges.
				stillFeatures.SetTileAtColumnRow(Tile.Ladder_Top, 43, 11);
				stillFeatures.SetTileAtColumnRow(Tile.Ladder_Center, 43, 12);
				stillFeatures.SetTileAtColumnRow(Tile.Ladder_Center, 43, 13);
				stillFeatures.SetTileAtColumnRow(Tile.Ladder_Bottom, 43, 14);
				stillFeatures.SetTileAtColumnRow(Tile.Ladder_Top, 45, 5);
				stillFeatures.SetTileAtColumnRow(Tile.Ladder_Center, 45, 6);
				stillFeatures.SetTileAtColumnRow(Tile.Ladder_Center, 45, 7);
				stillFeatures.SetTileAtColumnRow(Tile.Ladder_Top, 46, 5);
				stillFeatures.SetTileAtColumnRow(Tile.Ladder_Center, 46, 6);
				stillFeatures.SetTileAtColumnRow(Tile.Ladder_Bottom, 46, 7);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_LeftCap, 47, 2);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_RightCap, 48, 2);
				stillFeatures.SetTileAtColumnRow(Tile.Ladder_Point, 49, 2);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_LeftCap, 50, 2);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_RightCap, 51, 2);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopLeft, 47, 5);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Horizontal, 48, 5);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Horizontal, 49, 5);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Horizontal, 50, 5);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopRight, 51, 5);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Vertical, 47, 6);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_TopLeft, 48, 6);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_Top, 49, 6);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_TopRight, 50, 6);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Vertical, 51, 6);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_BottomCap, 47, 7);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_BottomLeft, 48, 7);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_Bottom, 49, 7);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_BottomRight, 50, 7);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_BottomCap, 51, 7);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopLeft, 44, 11);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Horizontal, 45, 11);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_RightCap, 46, 11);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Vertical, 44, 12);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_TopLeft, 45, 12);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_TopRight, 46, 12);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Vertical, 44, 13);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_BottomLeft, 45, 13);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_BottomRight, 46, 13);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Left, 44, 14);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Top, 45, 14);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopRight, 46, 14);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_LeftCap, 52, 11);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Horizontal, 53, 11);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopRight, 54, 11);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_TopLeft, 52, 12);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_TopRight, 53, 12);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Vertical, 54, 12);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_BottomLeft, 52, 13);
				stillFeatures.SetTileAtColumnRow(Tile.Fire_BottomRight, 53, 13);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Vertical, 54, 13);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopLeft, 52, 14);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Top, 53, 14);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Right, 54, 14);
				
				// Each pair of emitters fires from the edge of a fire pocket into it: from column
				// 46 to the right, from column 52 to the left, and from row 7 downward.
				stillFeatures.fireSpikeEmitters.Add(new HazardEmitter(46, 13, Direction.Direction_Right, 2));
				stillFeatures.fireballEmitters.Add(new HazardEmitter(46, 12, Direction.Direction_Right, 2));
				stillFeatures.fireSpikeEmitters.Add(new HazardEmitter(52, 12, Direction.Direction_Left, 2));
				stillFeatures.fireballEmitters.Add(new HazardEmitter(52, 13, Direction.Direction_Left, 2));
				stillFeatures.fireSpikeEmitters.Add(new HazardEmitter(49, 7, Direction.Direction_Down, 3));
				stillFeatures.fireballEmitters.Add(new HazardEmitter(50, 7, Direction.Direction_Down, 2));
				
				// Walls
				int c;
				// The final floor band covers all 60 columns with the same edge-and-middle layout
				// as sheet 0; because it is written last, it replaces anything placed earlier in
				// rows 17 to 19.
				c = 0;
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopLeft, c, 17);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Left, c, 18);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_BottomLeft, c, 19);
				// The loop stops at column 58 so column 59 can take the right-hand corner pieces.
				for (c = 1; c < 59; c++) {
					stillFeatures.SetTileAtColumnRow(Tile.Ground_Top, c, 17);
					stillFeatures.SetTileAtColumnRow(Tile.Ground_Center, c, 18);
					stillFeatures.SetTileAtColumnRow(Tile.Ground_Bottom, c, 19);
				}
				c = 59;
				stillFeatures.SetTileAtColumnRow(Tile.Ground_TopRight, c, 17);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_Right, c, 18);
				stillFeatures.SetTileAtColumnRow(Tile.Ground_BottomRight, c, 19);
				
			}
		}
		
		/// <summary>
		/// Size comes from the still LandMass grid; moving land masses do not change it.
		/// </summary>
		public GridSize size () {
			return stillFeatures.size();
		}

		/// <summary>
		/// Takes row before column, unlike most methods here, and tests world coordinates against a
		/// half-open box. With origin column 20 and 20 columns, column 39 is inside and column 40
		/// is not.
		/// </summary>
		public bool containsCoordinate (int row, int column) {
			GridSize size = stillFeatures.size();
			if (origin.column <= column
			   	    && column < origin.column + size.columns
				&& origin.row <= row
				    && row < origin.row + size.rows) {
				return true;
			}
			return false;
		}


		/// <summary>
		/// The identifier is fixed once the sheet is built, because UUID is private and only a
		/// constructor sets it.
		/// </summary>
		public string sheetUUID () {
			return UUID;
		}
		
		/// <summary>
		/// Coordinates are local to the sheet, not world coordinates; containsCoordinate is the
		/// only method here that applies origin.
		/// </summary>
		public void SetTileAtColumnRow (Tile tile, int column, int row) {
			stillFeatures.SetTileAtColumnRow (tile, column, row);
		}
		
		/// <summary>
		/// Passes straight through to the LandMass, which decides how a platform tile is combined
		/// with what is already in the cell.
		/// </summary>
		public void AddPlatformTileAtColumnRow (Tile tile, int column, int row) {
			stillFeatures.AddPlatformTileAtColumnRow (tile, column, row);
		}
		 
		/// <summary>
		/// Writes each theme category as theme-choice, for example "    music:      0-0" on a blank
		/// sheet, then has the LandMass print itself with a two-space indent.
		/// </summary>
		public void Print(ref StringWriter writer) {
			writer.WriteLine ("  THEME CHOICES:");
			writer.WriteLine ("    background: " + themeChoices.backgroundTheme.theme + "-" + themeChoices.backgroundTheme.choice);
			writer.WriteLine ("    goal:       " + themeChoices.goalTheme.theme + "-" + themeChoices.goalTheme.choice);
			writer.WriteLine ("    hazard:     " + themeChoices.hazardTheme.theme + "-" + themeChoices.hazardTheme.choice);
			writer.WriteLine ("    items:      " + themeChoices.itemsTheme.theme + "-" + themeChoices.itemsTheme.choice);
			writer.WriteLine ("    land:       " + themeChoices.landTheme.theme + "-" + themeChoices.landTheme.choice);
			writer.WriteLine ("    music:      " + themeChoices.music.theme + "-" + themeChoices.music.choice);
			writer.WriteLine ("    sound FX:   " + themeChoices.soundEffects.theme + "-" + themeChoices.soundEffects.choice);
			stillFeatures.Print (ref writer, "  ");
		}
		
		/// <summary>
		/// Releases the still features and each moving mass, then drops the moving list, so a
		/// second call skips the moving-mass loop.
		/// </summary>
		public void free () {
			stillFeatures.free();
			if (movingLandMasses != null) {
				for (int i = 0; i < movingLandMasses.Count; i++) {
					movingLandMasses[i].free();
				}
				movingLandMasses = null;
			}
		}
		/// <summary>
		/// Returns true on every call, whatever has changed.
		/// </summary>
		public bool needsToSave () {
			return true;
		}
		
		/// <summary>
		/// Instance form of the static Compare, with this sheet as the first argument.
		/// </summary>
		public bool Compare(Sheet sheet2) {
			return Compare(this, sheet2);
		}
		/// <summary>
		/// Equality as used for saved content: all fourteen theme and choice values, the
		/// moving-mass count with null treated like an empty list, the still LandMass, and then
		/// each moving mass in order. UUID, sheetID, origin and the version fields are not
		/// compared, so two sheets differing only in those compare equal.
		/// </summary>
		public static bool Compare (Sheet sheet1, Sheet sheet2) {
			if (sheet1.themeChoices.backgroundTheme.theme != sheet2.themeChoices.backgroundTheme.theme
			    || sheet1.themeChoices.backgroundTheme.choice != sheet2.themeChoices.backgroundTheme.choice
			    || sheet1.themeChoices.goalTheme.theme != sheet2.themeChoices.goalTheme.theme
			    || sheet1.themeChoices.goalTheme.choice != sheet2.themeChoices.goalTheme.choice
			    || sheet1.themeChoices.hazardTheme.theme != sheet2.themeChoices.hazardTheme.theme
			    || sheet1.themeChoices.hazardTheme.choice != sheet2.themeChoices.hazardTheme.choice
			    || sheet1.themeChoices.itemsTheme.theme != sheet2.themeChoices.itemsTheme.theme
			    || sheet1.themeChoices.itemsTheme.choice != sheet2.themeChoices.itemsTheme.choice
			    || sheet1.themeChoices.landTheme.theme != sheet2.themeChoices.landTheme.theme
			    || sheet1.themeChoices.landTheme.choice != sheet2.themeChoices.landTheme.choice
			    || sheet1.themeChoices.music.theme != sheet2.themeChoices.music.theme
			    || sheet1.themeChoices.music.choice != sheet2.themeChoices.music.choice
			    || sheet1.themeChoices.soundEffects.theme != sheet2.themeChoices.soundEffects.theme
			    || sheet1.themeChoices.soundEffects.choice != sheet2.themeChoices.soundEffects.choice) {
				return false;
			}
			// Null and empty are treated alike: a null list matches another null list or an empty
			// one, and only a non-empty list on the other side makes the sheets differ.
			if (sheet1.movingLandMasses == null) {
				if (sheet2.movingLandMasses != null && sheet2.movingLandMasses.Count > 0) {
					return false;
				}
			}
			else if (sheet2.movingLandMasses == null) {
				if (sheet1.movingLandMasses.Count > 0) {
					return false;
				}
			}
			else if (sheet1.movingLandMasses.Count != sheet2.movingLandMasses.Count) {
				return false;
			}
			// The still LandMass is compared before the per-mass loop, so a grid difference
			// returns false without looking at any moving mass.
			if (!LandMass.Compare (sheet1.stillFeatures, sheet2.stillFeatures)) {
				return false;
			}
			// When both lists exist their counts already matched above, so the same index is valid
			// in both. Masses are compared by position, so the same masses listed in a different
			// order make the sheets differ.
			if (sheet1.movingLandMasses != null && sheet2.movingLandMasses != null) {
				for (int mlmp = 0; mlmp < sheet1.movingLandMasses.Count; mlmp++) {
					if (sheet1.movingLandMasses[mlmp].column != sheet2.movingLandMasses[mlmp].column
					 || sheet1.movingLandMasses[mlmp].row != sheet2.movingLandMasses[mlmp].row
					 || sheet1.movingLandMasses[mlmp].movementDirection != sheet2.movingLandMasses[mlmp].movementDirection
					 || sheet1.movingLandMasses[mlmp].movementDistance != sheet2.movingLandMasses[mlmp].movementDistance) {
						return false;
					}
					if (!LandMass.Compare (sheet1.movingLandMasses[mlmp].landMass, sheet2.movingLandMasses[mlmp].landMass)) {
						return false;
					}
				}
			}
			return true;
		}
		
		
		/// <summary>
		/// Reads from the still grid only, in sheet-local coordinates; tiles inside moving land
		/// masses are not seen here.
		/// </summary>
		public Tile TileAtColumnRow (int column, int row) {
			Tile thetile = Tile.UNKNOWN;
			thetile = stillFeatures.TileAtColumnRow (column, row);
			return thetile;
		}
		
		/// <summary>
		/// Returns the first fireball emitter at the cell; when none matches it returns a new
		/// emitter at (-1,-1), which callers can test for since no grid cell has a negative column.
		/// </summary>
		public HazardEmitter FireballEmitterAt (int column, int row) {
			int i;
			for (i = 0; i < stillFeatures.fireballEmitters.Count; i++) {
				if (stillFeatures.fireballEmitters[i].location.column == column
					  &&  stillFeatures.fireballEmitters[i].location.row == row) {
					return stillFeatures.fireballEmitters[i];
				}
			}
			GridLocation location;
			location = new GridLocation (-1, -1);
			return new HazardEmitter(location);
		}
		/// <summary>
		/// Same lookup as FireballEmitterAt but over the fire spike list, with the same (-1,-1)
		/// emitter returned when nothing is there.
		/// </summary>
		public HazardEmitter FireSpikeEmitterAt (int column, int row) {
			int i;
			for (i = 0; i < stillFeatures.fireSpikeEmitters.Count; i++) {
				if (stillFeatures.fireSpikeEmitters[i].location.column == column
					  &&  stillFeatures.fireSpikeEmitters[i].location.row == row) {
					return stillFeatures.fireSpikeEmitters[i];
				}
			}
			GridLocation location;
			location = new GridLocation (-1, -1);
			return new HazardEmitter(location);
		}
		/// <summary>
		/// Linear scan of the coin list; duplicates do not matter since the first match returns.
		/// </summary>
		public bool HasCoinAt(int column, int row) {
			foreach (GridLocation location in stillFeatures.coins) {
				if (location.column == column
				    && location.row == row) {
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Returns the first power-up at the cell, or a PowerUp built with true when none matches;
		/// CopyDesignChoicesFrom compares the returned location to tell the two apart.
		/// </summary>
		public PowerUp PowerUpAt (int column, int row) {
			for (int i = 0; i < stillFeatures.powerups.Count; i++) {
					if (stillFeatures.powerups[i].location.column == column
					    && stillFeatures.powerups[i].location.row == row) {
						return stillFeatures.powerups[i];
					}
			}
			return new PowerUp(true);
		}
		/// <summary>
		/// Returns the first portal at the cell, or a Portal built with true when none is there.
		/// </summary>
		public Portal PortalAt (int column, int row) {
			for (int i = 0; i < stillFeatures.portals.Count; i++) {
				if (stillFeatures.portals[i].location.column == column
				    && stillFeatures.portals[i].location.row == row) {
					return stillFeatures.portals[i];
				}
			}
			return new Portal(true);
		}
		
		/// <summary>
		/// A cell counts if it belongs to any switchable group; groups are searched in list order
		/// and the first hit returns.
		/// </summary>
		public bool HasSwitchableBlockAt (int column, int row) {
			foreach (List<GridLocation> locationList in stillFeatures.switchableBlocks) {
				foreach (GridLocation location in locationList) {
					if (location.column == column
					    && location.row == row) {
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Same group search as HasSwitchableBlockAt, over the exploding groups.
		/// </summary>
		public bool HasExplodingBlockAt (int column, int row) {
			foreach (List<GridLocation> locationList in stillFeatures.explodingBlocks) {
				foreach (GridLocation location in locationList) {
					if (location.column == column
					    && location.row == row) {
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Falling blocks are single cells, not groups, so one flat list is scanned.
		/// </summary>
		public bool HasFallingBlockAt (int column, int row) {
			foreach (GridLocation location in stillFeatures.fallingBlocks) {
				if (location.column == column
				    && location.row == row) {
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Returns the first enemy at the cell, or an Enemy built with true when none is there.
		/// </summary>
		public Enemy EnemyAt (int column, int row) {
			for (int i = 0; i < stillFeatures.enemies.Count; i++) {
				if (stillFeatures.enemies[i].location.column == column
				    && stillFeatures.enemies[i].location.row == row) {
					return stillFeatures.enemies[i];
				}
			}
			return new Enemy(true);
		}
		
		/// <summary>
		/// The sheet is empty only if the moving list and every feature list checked here are null
		/// or empty, neither the snail nor the super-coin is present, and the LandMass itself
		/// reports empty. The else-if chain stops at the first non-empty item, which can only set
		/// the result to false.
		/// </summary>
		public bool isEmpty () {
			bool empty = true;

			if (movingLandMasses != null && movingLandMasses.Count > 0) {
				empty = false;
			}
			else if (stillFeatures.explodingBlocks != null && stillFeatures.explodingBlocks.Count > 0) {
				empty = false;
			}
			else if (stillFeatures.fallingBlocks != null && stillFeatures.fallingBlocks.Count > 0) {
				empty = false;
			}
			else if (stillFeatures.enemies != null && stillFeatures.enemies.Count > 0) {
				empty = false;
			}
			else if (stillFeatures.fireballEmitters != null && stillFeatures.fireballEmitters.Count > 0) {
				empty = false;
			}
			else if (stillFeatures.fireSpikeEmitters != null && stillFeatures.fireSpikeEmitters.Count > 0) {
				empty = false;
			}
			else if (stillFeatures.portals != null && stillFeatures.portals.Count > 0) {
				empty = false;
			}
			else if (stillFeatures.powerups != null && stillFeatures.powerups.Count > 0) {
				empty = false;
			}
			else if (stillFeatures.coins != null && stillFeatures.coins.Count > 0) {
				empty = false;
			}
			else if (stillFeatures.landSpikes != null && stillFeatures.landSpikes.Count > 0) {
				empty = false;
			}
			else if (stillFeatures.wavingSnail.present == Present.PRESENT) {
				empty = false;
			}
			else if (stillFeatures.superCoin.present == Present.PRESENT) {
				empty = false;
			}
			else if (!stillFeatures.isEmpty()) {
				empty = false;
			}
			
			return empty;
		}
		
		/// <summary>
		/// Takes the still features and the moving-mass list from another sheet of identical size;
		/// any size mismatch returns without changing anything. Theme choices, UUID, origin and
		/// sheetID stay as they are.
		/// </summary>
		public void updateFromSheet (Sheet fromSheet) {
			GridSize fromSize = fromSheet.size();
			GridSize thisSize = size();
			if (fromSize.columns != thisSize.columns
			 || fromSize.rows != thisSize.rows) {
				return;
			}
			
			stillFeatures.updateFromLandMass (fromSheet.stillFeatures);
			// This assigns the other sheet's list reference, so both sheets now share one list and
			// a later Add on either is seen by both.
			movingLandMasses = fromSheet.movingLandMasses;
		}
		
		
		
		/// <summary>
		/// Copies theme choices and the enemy list reference from another sheet, then updates each
		/// existing power-up's type from the other sheet's power-up at the same cell. Power-ups are
		/// neither added nor removed; only their type can change.
		/// </summary>
		public void CopyDesignChoicesFrom (Sheet fromSheet) {
			themeChoices = fromSheet.themeChoices;
			stillFeatures.enemies = fromSheet.stillFeatures.enemies;
			for (int i = 0; i < stillFeatures.powerups.Count; i++) {
				PowerUp fromPU = fromSheet.PowerUpAt (stillFeatures.powerups[i].location.column, stillFeatures.powerups[i].location.row);
				// A match is judged here by column alone, which is enough to tell a found power-up
				// from the not-found PowerUp that PowerUpAt returns.
				if (fromPU.location.column == stillFeatures.powerups[i].location.column) {
					// PowerUp values come out of the list as copies, so setPower is applied to a
					// local copy that is then stored back at the same index.
					PowerUp updated = stillFeatures.powerups[i];
					updated.setPower (fromPU.power);
					stillFeatures.powerups[i] = updated;
				}
			}
		}
		
		
		/*
		 * A Sheet contains a minimum-compatible version code. Prior versions of APEX must quit when attempting to open a Sheet with a minimum-compatible version code
		 * 	more than their current version code.
		 * Note that the minimum-compatible version code is set to the value of the current version code at the time of each save.
		 * 	It should be the global version constant value unless the new version is backwards-compatible.
		 */
		
		public bool Save () {
			// Asks the delegate for a writer for this sheet, writes through saveData and closes
			// the writer. It returns true only when saveData reports more than zero bytes; a
			// missing delegate logs an error, and a null writer returns false without anything to
			// close.
			if (sheetSaveDelegate != null) {
				// this is a struct, so the delegate receives a copy of the sheet's current values
				// rather than a reference to the caller's variable.
				BinaryWriter writer = sheetSaveDelegate.writerForSheet(this);
				if (writer != null) {
					// The writer is closed on both the success and the zero-byte path so the
					// stream is released either way.
					if (saveData(ref writer) > 0) {
						writer.Close();
						return true;
					}
					else {
						writer.Close();
					}
				}
			}
			else {
				Debug.LogError ("Sheet save attempted without a SaveDelegate (not properly added to a World?)");
			}
			return false;
		}
		
		
		
		/// <summary>
		/// Writes the sheet in the order the stream constructor reads it: six header Int32 values,
		/// sheetID, origin, UUID, theme choices, the still LandMass, then the moving-mass count and
		/// each mass. The returned tally adds 4 for most fixed Int32 writes plus what nested
		/// saveData calls report, and Save only checks that it is positive.
		/// </summary>
		public int saveData (ref BinaryWriter writer) {
			int bytesWritten = 0;
			
			// Forces the header to the current format before writing, so saving also changes these
			// fields on this copy of the sheet.
			minimumCompatibleVersion = 5;
			creatorVersion = 5;
			future0 = 0;
			future1 = 0;
			future2 = 0;
			future3 = 0;
			
			writer.Write(minimumCompatibleVersion);
			bytesWritten += 4;
			writer.Write(creatorVersion);
			bytesWritten += 4;
			writer.Write(future0);
			bytesWritten += 4;
			writer.Write(future1);
			bytesWritten += 4;
			writer.Write(future2);
			bytesWritten += 4;
			writer.Write(future3);
			bytesWritten += 4;
			writer.Write(sheetID);
			// Origin and UUID are written between sheetID and the theme choices, matching the
			// reading order; any reordering here breaks loading of every saved sheet.
			origin.saveData(ref writer);
			writer.Write(UUID);
			
			bytesWritten += themeChoices.saveData (ref writer);
			bytesWritten += stillFeatures.saveData (ref writer);
			
			// A null list is written as a count of 0, the same bytes an empty list produces, so
			// null versus empty is not preserved across a save and load.
			if (movingLandMasses != null) {
				int movingLandMassesCount = movingLandMasses.Count;
				writer.Write(movingLandMassesCount);
				bytesWritten += 4;
				foreach (MovingLandMass mlm in movingLandMasses) {
					bytesWritten += mlm.saveData(ref writer);
				}
			}
			else {
				int movingLandMassesCount = 0;
				writer.Write(movingLandMassesCount);
			}
			
			return bytesWritten;
		}
		
		/// <summary>
		/// Picks a start cell in three passes, scanning columns left to right and, within each
		/// column, rows from the bottom upward. Pass one wants a safe sky cell directly above a
		/// tile that Utilities.Tile_IsGroundOrPlatformWithTop accepts, pass two takes any safe sky
		/// cell, and pass three takes any clear sky cell. If all fail it returns (-1,-1).
		/// </summary>
		public GridLocation AutomaticStartingPosition() {
			// First, look for a good starting position that is immediately above the ground
			GridLocation position = new GridLocation (-1, -1);
			Tile belowTile;
			
			for (int c = 0; c < stillFeatures.size().columns; c++) {
				// Starting at rows - 2 keeps r + 1 inside the grid; in a 20-row sheet the pass
				// checks rows 18 down to 0 against the tiles on rows 19 down to 1.
				for (int r = stillFeatures.size().rows - 2; r >= 0; r--) {
					belowTile = stillFeatures.TileAtColumnRow(c, r + 1);
					if (Utilities.Tile_IsGroundOrPlatformWithTop(belowTile)) {
						bool isSafeBlock = BlockIsSafeSkyAtColumnRow (c, r);
						if (isSafeBlock) {
							position.column = c;
							position.row = r;
							return position;
						}
					}
				}
			}
			
			// If no safe sky spots were found near the ground, look for a safe sky spot anywhere
			for (int c = 0; c < stillFeatures.size().columns; c++) {
				// The second pass starts at the last row because it no longer reads the tile
				// below.
				for (int r = stillFeatures.size().rows - 1; r >= 0; r--) {
					bool isSafeBlock = BlockIsSafeSkyAtColumnRow (c, r);
					if (isSafeBlock) {
						position.column = c;
						position.row = r;
						return position;
					}
				}
			}
			
			// If no safe sky spots were found, look for any clear sky spot
			for (int c = 0; c < stillFeatures.size().columns; c++) {
				for (int r = stillFeatures.size().rows - 1; r >= 0; r--) {
					bool isClearBlock = BlockIsClearSkyAtColumnRow (c, r);
					if (isClearBlock) {
						position.column = c;
						position.row = r;
						return position;
					}
				}
			}
			
			// Failed to find any sky blocks.
			position.column = -1;
			position.row = -1;
			return position;
			
		} // End AutomaticStartingPosition()
		
		
		/// <summary>
		/// Picks an end cell in two passes, scanning columns right to left and rows bottom upward.
		/// Pass one wants a clear sky cell whose tile directly below passes
		/// Utilities.Tile_IsGround; pass two takes any clear sky cell. Failing both, it returns the
		/// bottom-right cell of the grid, so a 20-by-20 sheet gives (19,19) and only a zero-sized
		/// grid gives negative values.
		/// </summary>
		public GridLocation AutomaticEndingPosition() {
			// First, look for a good ending position that is immediately above the ground
			GridLocation position = new GridLocation (-1, -1);
			Tile belowTile;
			bool isClearBlock;
			
			for (int c = stillFeatures.size().columns - 1; c >= 0 ; c--) {
				for (int r = stillFeatures.size().rows - 1; r >= 0; r--) {
					isClearBlock = BlockIsClearSkyAtColumnRow (c, r);
					if (isClearBlock) {
						// Find out what is below the clear block
						if ((r + 1) < stillFeatures.size().rows) {
							belowTile = stillFeatures.TileAtColumnRow(c, r + 1);
						}
						else {
							belowTile = Tile.Empty;
						}
						if (Utilities.Tile_IsGround(belowTile)) {
							position.column = c;
							position.row = r;
							return position;
						}
					}
				}
			}
			
			// If no clear sky spots were found near the ground, look for a clear sky spot anywhere
			for (int c = stillFeatures.size().columns  - 1; c >= 0; c--) {
				for (int r = stillFeatures.size().rows - 1; r >= 0; r--) {
					isClearBlock = BlockIsClearSkyAtColumnRow (c, r);
					if (isClearBlock) {
						position.column = c;
						position.row = r;
						return position;
					}
				}
			}
			
			// If no clear sky spots were found, fall back to the bottom-right corner
			position.column = stillFeatures.size().columns - 1;
			position.row = stillFeatures.size().rows - 1;
			return position;
		} // End AutomaticEndingPosition()
	
		
		/*
		 * Convert all negative tiles to empty tiles.
		 */
		public void SetNegativeTilesToEmpty () {
			// Passes through to the LandMass, which changes each negative tile value in the grid
			// to Empty.
			stillFeatures.SetNegativeTilesToEmpty ();
		}
		
		/*
		 *	Generate a string full of characters representing tiles. Useful for mapping tile placement. 
		 */
		public override string ToString() {
			// Builds a text map of the still grid, one line per row with the row number padded to
			// two characters, then a footer line of column numbers. Each cell is written three
			// characters wide: a space, one legend character, and a space.
			GridSize size = stillFeatures.size();
			StringWriter sWriter = new StringWriter();
			Tile tile;
			// In this loop c walks rows and r walks columns, so TileAtColumnRow(r, c) still
			// receives column first.
			for (int c = 0; c < size.rows; c++) {
				if (c < 10) {
					sWriter.Write(" ");
				}
				sWriter.Write (c);
				sWriter.Write (": ");
				for (int r = 0; r < size.columns; r++) {
					tile = stillFeatures.TileAtColumnRow (r, c);
					sWriter.Write (" ");
					// The checks run in order, so a tile that matches more than one Utilities test
					// is drawn with the first matching character; ground tiles that
					// Tile_IsPlatform accepts are drawn as p, other ground as g, and anything
					// unmatched as a question mark.
					if (tile == Tile.Empty) {
						sWriter.Write (" ");
					}
					else if (Utilities.Tile_IsFireHazard(tile)) {
						sWriter.Write ("/");
					}
					else if (Utilities.Tile_IsGround(tile)) {
						if (Utilities.Tile_IsPlatform(tile)) {
							sWriter.Write ("p");
						}
						else {
							sWriter.Write ("g");
						}
					}
					else if (Utilities.Tile_IsHidden(tile)) {
						sWriter.Write ("h");
					}
					else if (Utilities.Tile_IsLadder(tile)) {
						sWriter.Write ("-");
					}
					else if (Utilities.Tile_IsMonkeyBar(tile)) {
						sWriter.Write ("=");
					}
					else if (Utilities.Tile_IsSpike(tile)) {
						sWriter.Write ("x");
					}
					else if (tile == Tile.MovingPlatform) {
						sWriter.Write ("~");
					}
					else {
						sWriter.Write ("?");
					}
					sWriter.Write (" ");
				}
				sWriter.WriteLine ();
			}
			// Footer: multiples of ten are printed in full, for example 10 then a space, while
			// other columns print a space, their last digit and a space, so 13 shows as " 3 ".
			sWriter.Write ("  :  ");
			for (int c = 0; c < size.columns; c++) {
				if (c % 10 == 0) {
					sWriter.Write (c);
				}
				else {
					sWriter.Write (" ");
					sWriter.Write (c % 10);
				}
				sWriter.Write (" ");
			}
			sWriter.WriteLine ();
			return sWriter.ToString();
		}
		
	/* CONSTANTS */
		
		public const int NEIGHBOR_NONE = 0;
		/// <summary>
		/// Bit flags for neighbor masks, each a distinct power of two so they can be OR-ed
		/// together; for example left and right neighbors give 1 | 2 = 3. The set*BasedOnNeighbors
		/// methods read these flags, and subdefineBlock reuses NEIGHBOR_TOP_LEFT as a marker value
		/// in its bitmap.
		/// </summary>
		public const int NEIGHBOR_LEFT = 1;
		public const int NEIGHBOR_RIGHT = 2;
		public const int NEIGHBOR_TOP = 4;
		public const int NEIGHBOR_BOTTOM = 8;
		public const int NEIGHBOR_TOP_LEFT = 16;
		public const int NEIGHBOR_TOP_RIGHT = 32;
		public const int NEIGHBOR_BOTTOM_LEFT = 64;
		public const int NEIGHBOR_BOTTOM_RIGHT = 128;

		
	/*
	 * A sky block is considered "safe" if it is empty and:
	 * - it is not a fireball or fire spike emitter
	 * - it is not part of an exploding, switchable, minor-locked or major-locked block group
	 * - it is not a falling block
	 * - no enemy is placed there
	 * - no land spike can reach it
	 * - no moving land mass can pass through it
	 */
		
		public bool BlockIsSafeSkyAtColumnRow (int column, int row) {
			// Starts as safe and drops to false at the first failing rule; every later check is
			// guarded by result, so once it fails no more lists are scanned. Every feature list
			// read here must be non-null, since only movingLandMasses is tested for null before
			// use.
			bool result = true;
			Tile tile;
			tile = TileAtColumnRow (column, row);
			if (tile != Tile.Empty) {
				result = false;
			}
			else {
				int i;

				if (result) {
					for (i = 0; i < stillFeatures.fireballEmitters.Count; i++) {
						if (stillFeatures.fireballEmitters[i].location.column == column
						    &&  stillFeatures.fireballEmitters[i].location.row == row) {
							result = false;
							break;
						}
					}
				}
				
				if (result) {
					for (i = 0; i < stillFeatures.fireSpikeEmitters.Count; i++) {
						if (stillFeatures.fireSpikeEmitters[i].location.column == column
						    &&  stillFeatures.fireSpikeEmitters[i].location.row == row) {
							result = false;
							break;
						}
					}
				}
				
				// If the block is part of an exploding block group, it is illegal
				if (result) {
					foreach (List<GridLocation> explodingBlocks in stillFeatures.explodingBlocks) {
						foreach (GridLocation explodeblock in explodingBlocks) {
							if (explodeblock.column == column && explodeblock.row == row) {
								result = false;
								// The break only leaves the inner loop over one group's cells; the
								// check on result just after it leaves the outer loop over groups
								// as well.
								break;
							}
						}
						if (!result) {
							break;
						}
					}
				}
				
				// If the block is part of a switchable block group, it is illegal
				if (result) {
					foreach (List<GridLocation> switchableBlocks in stillFeatures.switchableBlocks) {
						foreach (GridLocation switchableBlock in switchableBlocks) {
							if (switchableBlock.column == column && switchableBlock.row == row) {
								result = false;
								break;
							}
						}
						if (!result) {
							break;
						}
					}
				}
				
				// If the block is part of a minor-locked block group, it is illegal
				if (result) {
					foreach (List<GridLocation> minorLockedBlocks in stillFeatures.minorLockedBlocks) {
						foreach (GridLocation minorLockedBlock in minorLockedBlocks) {
							if (minorLockedBlock.column == column && minorLockedBlock.row == row) {
								result = false;
								break;
							}
						}
						if (!result) {
							break;
						}
					}
				}

				// If the block is part of a major-locked block group, it is illegal
				if (result) {
					foreach (List<GridLocation> majorLockedBlocks in stillFeatures.majorLockedBlocks) {
						foreach (GridLocation majorLockedBlock in majorLockedBlocks) {
							if (majorLockedBlock.column == column && majorLockedBlock.row == row) {
								result = false;
								break;
							}
						}
						if (!result) {
							break;
						}
					}
				}
				
				// Check falling blocks
				if (result) {
					for (i = 0; i < stillFeatures.fallingBlocks.Count; i++) {
						if (stillFeatures.fallingBlocks[i].column == column
						    && stillFeatures.fallingBlocks[i].row == row) {
							result = false;
							break;
						}
					}
				}
				
				// Check enemies
				if (result) {
					for (i = 0; i < stillFeatures.enemies.Count; i++) {
						if (stillFeatures.enemies[i].location.column == column
						    && stillFeatures.enemies[i].location.row == row) {
							result = false;
							break;
						}
					}
				}

				// Check land spikes
				if (result) {
					LandSpike landSpike;
					int lsLeft;
					int lsRight;
					int lsTop;
					int lsBottom;
					for (i = 0; i < stillFeatures.landSpikes.Count; i++) {
						landSpike = stillFeatures.landSpikes[i];
						lsLeft = landSpike.topLeft.column;
						lsRight = landSpike.bottomRight.column;
						lsTop = landSpike.topLeft.row;
						lsBottom = landSpike.bottomRight.row;
						// A land spike's reach is its own rectangle stretched in its emit
						// direction by emitMaxDistance. For example a spike from (4,10) to (6,10)
						// emitting up with a maximum of 3 covers columns 4 to 6 and rows 7 to 10,
						// all of which count as unsafe.
						if (stillFeatures.landSpikes[i].emitDirection == Direction.Direction_Up) {
							lsTop -= stillFeatures.landSpikes[i].emitMaxDistance;
						}
						if (stillFeatures.landSpikes[i].emitDirection == Direction.Direction_Down) {
							lsBottom += stillFeatures.landSpikes[i].emitMaxDistance;
						}
						if (stillFeatures.landSpikes[i].emitDirection == Direction.Direction_Left) {
							lsLeft -= stillFeatures.landSpikes[i].emitMaxDistance;
						}
						if (stillFeatures.landSpikes[i].emitDirection == Direction.Direction_Right) {
							lsRight += stillFeatures.landSpikes[i].emitMaxDistance;
						}
						// Bounds are inclusive on all four sides.
						if (lsLeft <= column && column <= lsRight
						    && lsTop <= row && row <= lsBottom) {
							result = false;
							break;
						}
					}
				}

				// Check moving land masses
				if (result && movingLandMasses != null) {
					// A moving mass blocks the box from its starting cell out to its size,
					// stretched by movementDistance in its direction. Sheet 3's first platform, at
					// column 28, row 10, 2 by 1, moving up 7, gives left 28, right 30, top 3 and
					// bottom 11, so every cell with column 28 to 30 and row 3 to 11 is treated as
					// unsafe.
					int lmLeft;
					int lmTop;
					int lmRight;
					int lmBottom;
					MovingLandMass movingLandMass;
					GridSize movingLandMassSize;
					for (i = 0; i < movingLandMasses.Count; i++) {
						movingLandMass = movingLandMasses[i];
						movingLandMassSize = movingLandMass.landMass.size();
						lmLeft = movingLandMasses[i].column;
						lmRight = lmLeft + movingLandMassSize.columns;
						lmTop = movingLandMasses[i].row;
						lmBottom = lmTop + movingLandMassSize.rows;
						// The else-if chain here and the separate ifs in
						// BlockIsClearSkyAtColumnRow give the same bounds, since a mass has only
						// one direction.
						if (movingLandMasses[i].movementDirection == Direction.Direction_Up) {
							lmTop -= movingLandMasses[i].movementDistance;
						}
						else if (movingLandMasses[i].movementDirection == Direction.Direction_Down) {
							lmBottom += movingLandMasses[i].movementDistance;
						}
						else if (movingLandMasses[i].movementDirection == Direction.Direction_Left) {
							lmLeft -= movingLandMasses[i].movementDistance;
						}
						else if (movingLandMasses[i].movementDirection == Direction.Direction_Right) {
							lmRight += movingLandMasses[i].movementDistance;
						}
						if (lmLeft <= column && column <= lmRight
						    && lmTop <= row && row <= lmBottom) {
							result = false;
							break;
						}
					}
				}
				
			}
			return result;
		} // End BlockIsSafeSkyAtColumnRow()
		
		
	/*
	 * A sky block is considered "clear" if it is empty and:
	 * - it does not hold the waving snail or the super-coin
	 * - it does not hold a coin or a power-up
	 * - it is not a portal or the block right below a portal
	 * - it is not a fireball or fire spike emitter
	 * - it is not part of an exploding, switchable, minor-locked or major-locked block group
	 * - it is not a falling block
	 * - no enemy is placed there
	 * - no land spike can reach it
	 * - no moving land mass can pass through it
	 */
		
		public bool BlockIsClearSkyAtColumnRow (int column, int row) {
			// Applies every rule of BlockIsSafeSkyAtColumnRow and also refuses the snail, the
			// super-coin, coins, power-ups, portals and the cell directly below each portal, so a
			// clear cell is also a safe one. As there, each check runs only while result is still
			// true, and the feature lists must be non-null.
			bool result = true;
			Tile tile;
			tile = TileAtColumnRow (column, row);
			if (tile != Tile.Empty) {
				result = false;
			}
			else {
				// The snail and the super-coin are single features, so their present flag is
				// checked before their location is compared.
				if (result && stillFeatures.wavingSnail.present == Present.PRESENT
				    && stillFeatures.wavingSnail.location.column == column
				    && stillFeatures.wavingSnail.location.row == row) {
					result = false;
				}
				if (result && stillFeatures.superCoin.present == Present.PRESENT
				    && stillFeatures.superCoin.location.column == column
				    && stillFeatures.superCoin.location.row == row) {
					result = false;
				}
			
				// Check coins
				if (result) {
					foreach (GridLocation coin in stillFeatures.coins) {
						if (coin.column == column
						    && coin.row == row) {
							result = false;
							break;
						}
					}
				}
				
				// Check powerups
				if (result) {
					foreach (PowerUp powerup in stillFeatures.powerups) {
						if (powerup.location.column == column
						    && powerup.location.row == row) {
							result = false;
							break;
						}
					}
				}
				
				// Check portals
				if (result) {
					// Row numbers grow downward, so portal.location.row == row - 1 matches the
					// cell just below the portal; a portal at (22,14) blocks both (22,14) and
					// (22,15).
					foreach (Portal portal in stillFeatures.portals) {
						if (portal.location.column == column
						    && (portal.location.row == row || portal.location.row == row - 1)) {
							result = false;
							break;
						}
					}
				}
				
				// Check fireball emitters
				if (result) {
					foreach (HazardEmitter hazardEmitter in stillFeatures.fireballEmitters) {
						if (hazardEmitter.location.column == column
						    && hazardEmitter.location.row == row) {
							result = false;
							break;
						}
					}
				}
				
				// Check fire spike emitters
				if (result) {
					foreach (HazardEmitter hazardEmitter in stillFeatures.fireSpikeEmitters) {
						if (hazardEmitter.location.column == column
						    && hazardEmitter.location.row == row) {
							result = false;
							break;
						}
					}
				}
			
				// If the block is part of an exploding block group, it is illegal
				if (result) {
					foreach (List<GridLocation> explodingBlocks in stillFeatures.explodingBlocks) {
						foreach (GridLocation explodeblock in explodingBlocks) {
							if (explodeblock.column == column && explodeblock.row == row) {
								result = false;
								break;
							}
						}
						if (!result) {
							break;
						}
					}
				}
				
				// If the block is part of a switchable block group, it is illegal
				if (result) {
					foreach (List<GridLocation> switchableBlocks in stillFeatures.switchableBlocks) {
						foreach (GridLocation switchableBlock in switchableBlocks) {
							if (switchableBlock.column == column && switchableBlock.row == row) {
								result = false;
								break;
							}
						}
						if (!result) {
							break;
						}
					}
				}
				
				// If the block is part of a minor-locked block group, it is illegal
				if (result) {
					foreach (List<GridLocation> minorLockedBlocks in stillFeatures.minorLockedBlocks) {
						foreach (GridLocation minorLockedBlock in minorLockedBlocks) {
							if (minorLockedBlock.column == column && minorLockedBlock.row == row) {
								result = false;
								break;
							}
						}
						if (!result) {
							break;
						}
					}
				}

				// If the block is part of a major-locked block group, it is illegal
				if (result) {
					foreach (List<GridLocation> majorLockedBlocks in stillFeatures.majorLockedBlocks) {
						foreach (GridLocation majorLockedBlock in majorLockedBlocks) {
							if (majorLockedBlock.column == column && majorLockedBlock.row == row) {
								result = false;
								break;
							}
						}
						if (!result) {
							break;
						}
					}
				}
				
				// Check falling blocks
				if (result) {
					foreach (GridLocation fallingBlock in stillFeatures.fallingBlocks) {
						if (fallingBlock.column == column
						    && fallingBlock.row == row) {
							result = false;
							break;
						}
					}
				}
				
				// Check enemies
				if (result) {
					foreach (Enemy enemy in stillFeatures.enemies) {
						if (enemy.location.column == column
						    && enemy.location.row == row) {
							result = false;
							break;
						}
					}
				}
				
				// Check land spikes
				if (result) {
					LandSpike landSpike;
					int lsLeft;
					int lsRight;
					int lsTop;
					int lsBottom;
					// Reach is the same stretched-rectangle rule used in
					// BlockIsSafeSkyAtColumnRow, written with a foreach over the land spikes.
					foreach (LandSpike ls in stillFeatures.landSpikes) {
						landSpike = ls;
						lsLeft = landSpike.topLeft.column;
						lsRight = landSpike.bottomRight.column;
						lsTop = landSpike.topLeft.row;
						lsBottom = landSpike.bottomRight.row;
						if (landSpike.emitDirection == Direction.Direction_Up) {
							lsTop -= landSpike.emitMaxDistance;
						}
						if (landSpike.emitDirection == Direction.Direction_Down) {
							lsBottom += landSpike.emitMaxDistance;
						}
						if (landSpike.emitDirection == Direction.Direction_Left) {
							lsLeft -= landSpike.emitMaxDistance;
						}
						if (landSpike.emitDirection == Direction.Direction_Right) {
							lsRight += landSpike.emitMaxDistance;
						}
						if (lsLeft <= column && column <= lsRight
						    && lsTop <= row && row <= lsBottom) {
							result = false;
							break;
						}
					}
				}
				
				// Check moving land masses
				if (result && movingLandMasses != null) {
					int lmLeft;
					int lmRight;
					int lmTop;
					int lmBottom;
					MovingLandMass movingLandMass;
					GridSize movingLandMassSize;
					// Same moving-mass box as in BlockIsSafeSkyAtColumnRow, so a cell on any part
					// of a mass's path fails both tests.
					foreach (MovingLandMass mlm in movingLandMasses) {
						movingLandMass = mlm;
						movingLandMassSize = movingLandMass.landMass.size();
						lmLeft = movingLandMass.column;
						lmRight = lmLeft + movingLandMassSize.columns;
						lmTop = movingLandMass.row;
						lmBottom = lmTop + movingLandMassSize.rows;
						if (movingLandMass.movementDirection == Direction.Direction_Up) {
							lmTop -= movingLandMass.movementDistance;
						}
						if (movingLandMass.movementDirection == Direction.Direction_Down) {
							lmBottom += movingLandMass.movementDistance;
						}
						if (movingLandMass.movementDirection == Direction.Direction_Left) {
							lmLeft -= movingLandMass.movementDistance;
						}
						if (movingLandMass.movementDirection == Direction.Direction_Right) {
							lmRight += movingLandMass.movementDistance;
						}
						if (lmLeft <= column && column <= lmRight
						    && lmTop <= row && row <= lmBottom) {
							result = false;
							break;
						}
					}
				}
				
			}
			return result;
		} // End BlockIsClearSkyAtColumnRow()
		
		/*
	 	 * Sub-define methods overwrite theme-defined elements with level-design-defined elements
	 	 */
		
		public bool subdefinePowerUp (PowerUpType toType, int column, int row) {
			// Changes the type of the first power-up found at the cell and returns true, or
			// returns false when no power-up is there; locations are matched with GridLocation's
			// == operator.
			GridLocation location = new GridLocation (column, row);
			// PowerUp is a struct, so the edited copy is written back by index.
			int i = stillFeatures.powerups.FindIndex (delegate(PowerUp q) { return location == q.location; });
			if (i >= 0) {
				PowerUp p = stillFeatures.powerups[i];
				p.power = toType;
				stillFeatures.powerups[i] = p;
				return true;
			}
			return false;
		}
		
		public bool subdefineSuperCoin (int column, int row) {
			// Puts the super-coin at the cell, taking the place of any treasure chests there. If
			// no chest was removed and the super-coin is not already at this cell, nothing changes
			// and the result is false. When the super-coin already sits at this cell, the result
			// is true and its position is written again unchanged.
			GridLocation location = new GridLocation (column, row);
			// RemoveAll takes out every chest at the cell, so duplicates at one location are
			// cleared together and count tells how many went.
			int count = stillFeatures.treasureChests.RemoveAll (delegate(TreasureChest q) { return location == q.location; });
			if (count <= 0) {
				if (stillFeatures.superCoin.present != Present.PRESENT
				    || stillFeatures.superCoin.location != location) {
					return false;
				}
			}
			// When we remove our treasure chest, something else gets moved to that location:
			// The super-coin. So we have to add a new treasure chest in its place, first
			if (stillFeatures.superCoin.present == Present.PRESENT
			    && stillFeatures.superCoin.location != location) {
				// Example: with a chest at (5,3) and the super-coin at (9,2), calling this for
				// (5,3) removes that chest, adds an unlocked chest at (9,2), and moves the
				// super-coin to (5,3).
				TreasureChest chest = new TreasureChest ();
				chest.location = stillFeatures.superCoin.location;
				chest.locked = LockState.Unlocked;
				stillFeatures.treasureChests.Add (chest);
			}
			stillFeatures.superCoin.present = Present.PRESENT;
			stillFeatures.superCoin.location = location;
			return true;
		}
		
		public bool subdefineTreasureChest (LockState type, int column, int row) {
			// Turns the cell into a treasure chest with the given lock state. If the super-coin is
			// there it is removed and replaced by a new chest; otherwise an existing chest at the
			// cell has its lock changed. With neither at the cell it returns false.
			GridLocation location = new GridLocation (column, row);
			if (stillFeatures.superCoin.present == Present.PRESENT
			    && column == stillFeatures.superCoin.location.column
			    && row == stillFeatures.superCoin.location.row) {
				stillFeatures.superCoin.present = Present.NOT_PRESENT;
				TreasureChest chest = new TreasureChest ();
				chest.location = location;
				chest.locked = type;
				stillFeatures.treasureChests.Add (chest);
			}
			else {
				// List.Find returns the type's default value when nothing matches, so the location
				// is compared again before the chest is treated as found.
				TreasureChest t = stillFeatures.treasureChests.Find (delegate(TreasureChest q) { return location == q.location; });
				if (t.location == location) {
					// TreasureChest comes out of Find as a copy, so the old entry is removed and
					// the edited copy added; this moves the chest to the end of the list.
					stillFeatures.treasureChests.Remove (t);
					t.locked = type;
					stillFeatures.treasureChests.Add (t);
				}
				else {
					return false;
				}
			}
			return true;
		}
		
		public bool subdefineSwitchButton (int column, int row) {
			// Turns a block cell into a switch button. The kinds are searched in order exploding,
			// switchable, minor-locked, major-locked, and only the first group holding the cell is
			// changed: a one-cell group is removed whole, a larger group just loses that cell. A
			// button is added only when a cell was taken from a group; otherwise the result is
			// false.
			bool blockConverted = false;
			GridLocation location = new GridLocation (column, row);
			foreach (List<GridLocation> group in stillFeatures.explodingBlocks) {
				if (group.Contains (location)) {
					if (group.Count == 1) {
						// Leaving the foreach straight after changing the list being enumerated
						// matters, because List enumerators throw once their list has been
						// modified.
						stillFeatures.explodingBlocks.Remove (group);
						blockConverted = true;
						break;
					}
					// List == compares references, so this finds the index of the same group
					// object found by the foreach.
					int groupIndex = stillFeatures.explodingBlocks.FindIndex (delegate(List<GridLocation> otherGroup) { return group == otherGroup; } );
					if (groupIndex >= 0) {
						stillFeatures.explodingBlocks[groupIndex].Remove (location);
						blockConverted = true;
						break;
					}
					return false;
				}
			}
			if (!blockConverted) {
				foreach (List<GridLocation> group in stillFeatures.switchableBlocks) {
					if (group.Contains (location)) {
						if (group.Count == 1) {
							stillFeatures.switchableBlocks.Remove (group);
							blockConverted = true;
							break;
						}
						int groupIndex = stillFeatures.switchableBlocks.FindIndex (delegate(List<GridLocation> otherGroup) { return group == otherGroup; } );
						if (groupIndex >= 0) {
							stillFeatures.switchableBlocks[groupIndex].Remove (location);
							blockConverted = true;
							break;
						}
						return false;
					}
				}
			}
			if (!blockConverted) {
				foreach (List<GridLocation> group in stillFeatures.minorLockedBlocks) {
					if (group.Contains (location)) {
						if (group.Count == 1) {
							stillFeatures.minorLockedBlocks.Remove (group);
							blockConverted = true;
							break;
						}
						int groupIndex = stillFeatures.minorLockedBlocks.FindIndex (delegate(List<GridLocation> otherGroup) { return group == otherGroup; } );
						if (groupIndex >= 0) {
							stillFeatures.minorLockedBlocks[groupIndex].Remove (location);
							blockConverted = true;
							break;
						}
						return false;
					}
				}
			}
			if (!blockConverted) {
				foreach (List<GridLocation> group in stillFeatures.majorLockedBlocks) {
					if (group.Contains (location)) {
						if (group.Count == 1) {
							stillFeatures.majorLockedBlocks.Remove (group);
							blockConverted = true;
							break;
						}
						int groupIndex = stillFeatures.majorLockedBlocks.FindIndex (delegate(List<GridLocation> otherGroup) { return group == otherGroup; } );
						if (groupIndex >= 0) {
							stillFeatures.majorLockedBlocks[groupIndex].Remove (location);
							blockConverted = true;
							break;
						}
						return false;
					}
				}
			}
			if (blockConverted) {
				// The new button gets target (-1,-1) from addSwitchButton, so it has no target
				// until one is set elsewhere.
				addSwitchButton (column, row);
				return true;
			}
			return false;
		}
		
		public bool subdefineBlock (BlockType toType, int column, int row) {
			// Converts the block at a cell to another block kind, or turns a switch button there
			// into a one-cell group of that kind. For block cells, the group holding the cell and
			// every group of the same original kind linked to it through four-direction adjacency,
			// directly or through other groups, move together into the target kind's list. Returns
			// false when the cell is neither a button nor in any block group, and true without
			// changes when the kinds already match.
			GridLocation location = new GridLocation (column, row);
			bool switchButtonConverted = false;
			// The loop stops right after Remove so the enumerator is not advanced over a modified
			// list.
			foreach (SwitchButton sb in stillFeatures.switchButtons) {
				if (sb.location == location) {
					stillFeatures.switchButtons.Remove (sb);
					switchButtonConverted = true;
					break;
				}
			}
			if (switchButtonConverted) {
				List<GridLocation> group = new List<GridLocation>();
				group.Add (location);
				switch (toType) {
					case BlockType.Exploding:
						stillFeatures.explodingBlocks.Add (group);
						break;
					case BlockType.Switchable:
						stillFeatures.switchableBlocks.Add (group);
						break;
					case BlockType.LockedMinor:
						stillFeatures.minorLockedBlocks.Add (group);
						break;
					case BlockType.LockedMajor:
						stillFeatures.majorLockedBlocks.Add (group);
						break;
					default:
						return false;
				}
				return true;
			}
			// The original kind is the first of the four group lists, in exploding, switchable,
			// minor-locked, major-locked order, that holds the cell.
			BlockType originalType = BlockType.UnknownBlockType;
			foreach (List<GridLocation> group in stillFeatures.explodingBlocks) {
				if (group.Contains (location)) {
					originalType = BlockType.Exploding;
					break;
				}
			}
			if (originalType == BlockType.UnknownBlockType) {
				foreach (List<GridLocation> group in stillFeatures.switchableBlocks) {
					if (group.Contains (location)) {
						originalType = BlockType.Switchable;
						break;
					}
				}
			}
			if (originalType == BlockType.UnknownBlockType) {
				foreach (List<GridLocation> group in stillFeatures.minorLockedBlocks) {
					if (group.Contains (location)) {
						originalType = BlockType.LockedMinor;
						break;
					}
				}
			}
			if (originalType == BlockType.UnknownBlockType) {
				foreach (List<GridLocation> group in stillFeatures.majorLockedBlocks) {
					if (group.Contains (location)) {
						originalType = BlockType.LockedMajor;
						break;
					}
				}
			}
			if (originalType == BlockType.UnknownBlockType) {
				return false;
			}
			if (originalType == toType) {
				return true;
			}

			// fromGroups and toGroups refer to the same lists held by stillFeatures, so the moves
			// below change those lists directly.
			List<List<GridLocation>> fromGroups;
			switch (originalType) {
				case BlockType.Exploding:
					fromGroups = stillFeatures.explodingBlocks;
					break;
				case BlockType.Switchable:
					fromGroups = stillFeatures.switchableBlocks;
					break;
				case BlockType.LockedMinor:
					fromGroups = stillFeatures.minorLockedBlocks;
					break;
				case BlockType.LockedMajor:
					fromGroups = stillFeatures.majorLockedBlocks;
					break;
				default:
					return false;
			}
			List<List<GridLocation>> toGroups;
			switch (toType) {
				case BlockType.Exploding:
					toGroups = stillFeatures.explodingBlocks;
					break;
				case BlockType.Switchable:
					toGroups = stillFeatures.switchableBlocks;
					break;
				case BlockType.LockedMinor:
					toGroups = stillFeatures.minorLockedBlocks;
					break;
				case BlockType.LockedMajor:
					toGroups = stillFeatures.majorLockedBlocks;
					break;
				default:
					return false;
			}

			// Step 1) Get all of the blocks of the appropriate group; put them into a bitmap with only 4-direction connectivity
			// Simultaneously, determine if the first group member connects to any other groups; remove connected groups (sequence count dependent)
			int[,] bitmap = new int[stillFeatures.size().columns + 2, stillFeatures.size().rows + 2];
			for (int mx = 0; mx < bitmap.GetLength (0); mx++) {
				for (int my = 0; my < bitmap.GetLength (1); my++) {
					bitmap[mx,my] = 0;
				}
			}
			for (int g = 0; g < fromGroups.Count; g++) {
				List<GridLocation> group = fromGroups[g];
				if (group.Contains (location)) {
					toGroups.Add (group);
					fromGroups.Remove (group);
					foreach (GridLocation member in group) {
						// A member cell gets bit 1 and each of its four direct neighbors gets
						// NEIGHBOR_TOP_LEFT, which here serves as a to-visit marker rather than a
						// diagonal direction. A cell that is both member and neighbor holds both
						// bits, so it no longer equals the marker alone.
						bitmap[member.column + 1, member.row + 1] |= 1;
						bitmap[member.column, member.row + 1] |= NEIGHBOR_TOP_LEFT;
						bitmap[member.column + 2, member.row + 1] |= NEIGHBOR_TOP_LEFT;
						bitmap[member.column + 1, member.row] |= NEIGHBOR_TOP_LEFT;
						bitmap[member.column + 1, member.row + 2] |= NEIGHBOR_TOP_LEFT;
					}
					break;
				}
			} // End step 1
			

			// Step 3) Repeat until you can't find any blocks
			bool found = true;
			// Worked example: exploding groups A = {(2,2)}, B = {(3,2),(4,2)} and C = {(8,8)};
			// converting (2,2) to switchable moves A, marks (3,2), finds and moves B, then marks
			// (5,2), which lies in no group. C is never adjacent, so only A and B become
			// switchable.
			while (found) {
				found = false;
				for (int mx = 1; mx < bitmap.GetLength (0) - 1; mx++) {
					for (int my = 1; my < bitmap.GetLength (1) - 1; my++) {
						// Only a cell equal to the marker exactly is examined: a neighbor that is
						// not yet a member and has not already been checked.
						if (bitmap[mx,my] == NEIGHBOR_TOP_LEFT) {
							GridLocation added = new GridLocation(mx - 1, my - 1);
							// Find a group for this block
							for (int g = 0; g < fromGroups.Count; g++) {
								if (fromGroups[g].Contains (added)) {
									// Remove the group from the old list
									// Add it to the new list
									List<GridLocation> group = fromGroups[g];
									toGroups.Add(group);
									fromGroups.Remove (group);
									// Affect as many bitmap blocks as are available
									foreach (GridLocation member in group) {
										bitmap[member.column + 1, member.row + 1] |= 1;
										bitmap[member.column, member.row + 1] |= NEIGHBOR_TOP_LEFT;
										bitmap[member.column + 2, member.row + 1] |= NEIGHBOR_TOP_LEFT;
										bitmap[member.column + 1, member.row] |= NEIGHBOR_TOP_LEFT;
										bitmap[member.column + 1, member.row + 2] |= NEIGHBOR_TOP_LEFT;
									}
									found = true;
									// Continue looking at other blocks
								}
							}
							// A marked cell that belongs to no group gets extra bits OR-ed in so
							// it no longer equals the marker and is not examined again.
							if (!found) {
								bitmap[mx,my] |= 273;
							}
							else {
								// After a group is moved the scan breaks out of both loops and
								// restarts from the top on the next pass, picking up cells marked
								// by the new members.
								break;
							}
						}
					}
					if (found) {
						break;
					}
				}
			} // End step 3
			
			// These reassign the same list objects to their fields, keeping stillFeatures pointing
			// at the updated lists.
			switch (originalType) {
				case BlockType.Exploding:
					stillFeatures.explodingBlocks = fromGroups;
					break;
				case BlockType.Switchable:
					stillFeatures.switchableBlocks = fromGroups;
					break;
				case BlockType.LockedMinor:
					stillFeatures.minorLockedBlocks = fromGroups;
					break;
				case BlockType.LockedMajor:
					stillFeatures.majorLockedBlocks = fromGroups;
					break;
			}
			switch (toType) {
				case BlockType.Exploding:
					stillFeatures.explodingBlocks = toGroups;
					break;
				case BlockType.Switchable:
					stillFeatures.switchableBlocks = toGroups;
					break;
				case BlockType.LockedMinor:
					stillFeatures.minorLockedBlocks = toGroups;
					break;
				case BlockType.LockedMajor:
					stillFeatures.majorLockedBlocks = toGroups;
					break;
			}

			return true;
		} // End subdefineBlock()
		
		public void addSuperCoin(int c, int r) {
			// Only one super-coin exists, so a second call moves it rather than adding another.
			stillFeatures.superCoin.present = Present.PRESENT;
			stillFeatures.superCoin.location.column = c;
			stillFeatures.superCoin.location.row = r;
		}
		
		/// <summary>
		/// Coins are appended without a duplicate check, so the same cell can be added twice.
		/// </summary>
		public void addCoin(int c, int r) {
			stillFeatures.coins.Add(new GridLocation(c, r));
		}

		public void addPortal (int c, int r, int portalID) {
			stillFeatures.portals.Add(new Portal(portalID, new GridLocation(c, r), LockState.Unlocked));
		}
		
		public void addPowerUp(int c, int r) {
			// New power-ups start as PowerUpType.None; subdefinePowerUp or CopyDesignChoicesFrom
			// can set the actual type later.
			stillFeatures.powerups.Add(new PowerUp(c, r, PowerUpType.None));
		}
		
		public void addMinorKey(int c, int r) {
			stillFeatures.minorKeys.Add(new GridLocation (c, r));
		}
		
		public void addCheckpoint(int c, int r) {
			stillFeatures.checkpoints.Add (new GridLocation (c, r));
		}
		
		public void addFallingBlock(int c, int r) {
			stillFeatures.fallingBlocks.Add(new GridLocation (c, r));
		}
		
		
		public void addLandSpike(int left, int top, int right, int bottom, Direction direction, int minDistance, int maxDistance) {
			stillFeatures.landSpikes.Add (new LandSpike (left, top, right, bottom, direction, minDistance, maxDistance));
		}
		
		public void addMovingPlatform(MovingLandMass platform) {
			// Blank and standard sheets may hold a null moving list, so it is created on first use
			// here.
			if (movingLandMasses == null) {
				movingLandMasses = new List<MovingLandMass>();
			}
			movingLandMasses.Add(platform);
		}
		
		public void addFireTower (int column, int row, int endColumn, int endRow) {
			// Skips adding when an emitter equal to this one under HazardEmitter's == is already
			// in the fire spike list, so repeated calls with the same arguments keep one entry.
			HazardEmitter tmpfs = new HazardEmitter(column, row, endColumn, endRow); // to allow use of equality tests
			foreach (HazardEmitter fs in stillFeatures.fireSpikeEmitters) {
				if (fs == tmpfs) {
					return;
				}
			}
			stillFeatures.fireSpikeEmitters.Add(tmpfs);
		}
		
		public void addFireball (int column, int row, int endColumn, int endRow) {
			// Same duplicate check as addFireTower, applied to the fireball list.
			HazardEmitter tmpfs = new HazardEmitter(column, row, endColumn, endRow); // to allow use of equality tests
			foreach (HazardEmitter fs in stillFeatures.fireballEmitters) {
				if (fs == tmpfs) {
					return;
				}
			}
			stillFeatures.fireballEmitters.Add(tmpfs);
		}
		
		public void addHeroPickup (int column, int row) {
			// Starts with HeroType.NONE, which hasDefinedAllHeroPickups counts as not yet defined.
			stillFeatures.heroPickupItems.Add(new HeroPickupItem (column, row, HeroType.NONE));
		}
		
		public void addSpringLauncher (int column, int row, Direction direction, int distance) {
			stillFeatures.springLaunchers.Add (new SpringLauncher (column, row, direction, distance));
		}
		
		public void addSwitchButton (int column, int row) {
			// Touch-pressed button with target (-1,-1); subdefineSwitchButton relies on this for
			// the buttons it creates.
			stillFeatures.switchButtons.Add(new SwitchButton (column, row, -1, -1, SwitchButtonPressType.Touch));
		}
		
		public void addTreadmill (int left, int row, int width, Direction direction) {
			stillFeatures.treadmills.Add (new Treadmill (left, row, width, direction));
		}
		
		public void addTreasureChest (int column, int row) {
			// New chests start unlocked with no prize; subdefineTreasureChest can change the lock
			// later.
			stillFeatures.treasureChests.Add (new TreasureChest (column, row, LockState.Unlocked, TreasurePrizeType.NONE));
		}
		
		public void addWavingSnail (int column, int row) {
			stillFeatures.wavingSnail.present = Present.PRESENT;
			stillFeatures.wavingSnail.location.column = column;
			stillFeatures.wavingSnail.location.row = row;
		}
		
		public void AddExplodingBlocksForBoolGrid(GridRectangle boundingBox, bool[,] boolGrid) {
			// boolGrid is offset by one in each direction, so cell (c, r) is read at [c + 1, r +
			// 1]. Every true cell inside the bounding box joins one new exploding group; for a box
			// at (4,6) of size 2 by 1, with [5,7] true and [6,7] false, the group is {(4,6)}.
			List<GridLocation> locationList = new List<GridLocation>();
			for (int r = boundingBox.origin.row; r < boundingBox.origin.row + boundingBox.size.rows; r++) {
				for (int c = boundingBox.origin.column; c < boundingBox.origin.column + boundingBox.size.columns; c++) {
					if (boolGrid[c + 1, r + 1]) {
						locationList.Add(new GridLocation (c, r));
					}
				}
			}
			stillFeatures.explodingBlocks.Add (locationList);
		}
		
		public void AddTunnelsForBoolGrid(GridRectangle boundingBox, bool[,] boolGrid) {
			// Slides a three-cell window along each row of the box: inside the loop thisBlock
			// holds the cell to the left, previousBlock the cell at c, and nextBlock the cell to
			// the right, all read through the one-cell offset of boolGrid. Only set cells get a
			// tile, chosen from their left and right neighbors.
			bool thisBlock, previousBlock, nextBlock;
			for (int r = boundingBox.origin.row; r < boundingBox.origin.row + boundingBox.size.rows; r++) {
				// Before the first column, the window is seeded with the cell left of the box
				// (index origin.column) and the first box cell (index origin.column + 1).
				previousBlock = boolGrid [boundingBox.origin.column, r + 1];
				nextBlock = boolGrid [boundingBox.origin.column + 1, r + 1];
				for (int c = boundingBox.origin.column; c < boundingBox.origin.column + boundingBox.size.columns; c++) {
					thisBlock = previousBlock;
					previousBlock = nextBlock;
					nextBlock = boolGrid [c + 2, r + 1];
					// For a run of three set cells at columns 4 to 6: column 4 has no left
					// neighbor and becomes Tunnel_Left, column 5 becomes Tunnel_Center, and column
					// 6 becomes Tunnel_Right. A lone cell becomes Tunnel_Point.
					if (previousBlock) {
						if (thisBlock) {
							if (nextBlock) {
								SetTileAtColumnRow(Tile.Tunnel_Center, c, r);
							}
							else {
								SetTileAtColumnRow(Tile.Tunnel_Right, c, r);
							}
						}
						else {
							if (nextBlock) {
								SetTileAtColumnRow(Tile.Tunnel_Left, c, r);
							}
							else {
								SetTileAtColumnRow(Tile.Tunnel_Point, c, r);
							}
						}
					}
				}
			}
		}
		
		public void AddLadderForBoolGrid(GridRectangle boundingBox, bool[,] boolGrid) {
			// Draws the ladder down the box's first column. A box four rows tall from row 11 gives
			// Top at 11, Center at 12 and 13 and Bottom at 14, the same shape as the ladder at
			// column 43 in standard sheet 3.
			if (boundingBox.size.rows == 1) {
				SetTileAtColumnRow (Tile.Ladder_Point, boundingBox.origin.column, boundingBox.origin.row);
			}
			else {
				SetTileAtColumnRow (Tile.Ladder_Top, boundingBox.origin.column, boundingBox.origin.row);
				for (int r = boundingBox.origin.row + 1; r < boundingBox.origin.row + boundingBox.size.rows - 1; r++) {
					SetTileAtColumnRow (Tile.Ladder_Center, boundingBox.origin.column, r);
				}
				SetTileAtColumnRow (Tile.Ladder_Bottom, boundingBox.origin.column, boundingBox.origin.row + boundingBox.size.rows - 1);
			}
		}
		
		public void AddMonkeyBarsForBoolGrid(GridRectangle boundingBox, bool[,] boolGrid) {
			// Draws one row of bars from the box's left column to its right column. With a width
			// of 1 the Right tile overwrites the Left tile in the single cell; a width of 4 from
			// column 0 gives Left, Center, Center, Right.
			SetTileAtColumnRow (Tile.MonkeyBar_Left, boundingBox.origin.column, boundingBox.origin.row);
			for (int c = boundingBox.origin.column + 1; c < boundingBox.origin.column + boundingBox.size.columns - 1; c++) {
				SetTileAtColumnRow (Tile.MonkeyBar_Center, c, boundingBox.origin.row);
			}
			SetTileAtColumnRow (Tile.MonkeyBar_Right, boundingBox.origin.column + boundingBox.size.columns - 1, boundingBox.origin.row);
		}
		
		public void AddVineWallForBoolGrid(GridRectangle boundingBox, bool[,] boolGrid) {
			// Picks a vine-wall tile for each set cell in the box from its four direct neighbors
			// in the padded boolGrid: [c, r+1] left, [c+2, r+1] right, [c+1, r] above and [c+1,
			// r+2] below. For example a cell with left and right neighbors but none above or below
			// becomes VineWall_Horizontal.
			Tile tile;
			
			for (int r = boundingBox.origin.row; r < boundingBox.origin.row + boundingBox.size.rows; r++) {
				for (int c = boundingBox.origin.column; c < boundingBox.origin.column + boundingBox.size.columns; c++) {
					// Four of the neighbor tests must be evaluated in this order to avoid getting busted results.
					if (boolGrid[c+1,r+1]) {
						if (! boolGrid[c,r+1]) {
							// left
							if (! boolGrid[c+2,r+1]) {
								// right
								if (! boolGrid[c+1,r]) {
									// top
									if (! boolGrid[c+1,r+2]) {
										// bottom
										tile = Tile.VineWall_TopCap;
									}
									else {
										tile = Tile.VineWall_TopCap;
									}
								}
								else if (! boolGrid[c+1,r+2]) {
									// bottom
									tile = Tile.VineWall_BottomCap;
								}
								else {
									// not top or bottom
									tile = Tile.VineWall_Vertical;
								}
							}
							else if (! boolGrid[c+1,r]) {
								// top
								if (! boolGrid[c+1,r+2]) {
									// bottom
									tile = Tile.VineWall_LeftCap;
								}
								else {
									// not bottom
									tile = Tile.VineWall_TopLeft;
								}
							}
							else if (! boolGrid[c+1,r+2]) {
								tile = Tile.VineWall_BottomLeft;
							}
							else {
								tile = Tile.VineWall_Left;
							}
						}
						else if (! boolGrid[c+2,r+1]) {
							// right
							if (! boolGrid[c+1,r]) {
								// top
								if (! boolGrid[c+1,r+2]) {
									// bottom
									tile = Tile.VineWall_RightCap;
								}
								else {
									// not bottom
									tile = Tile.VineWall_TopRight;
								}
							}
							else if (! boolGrid[c+1,r+2]) {
								tile = Tile.VineWall_BottomRight;
							}
							else {
								tile = Tile.VineWall_Right;
							}
						}
						else if (! boolGrid[c+1,r]) {
							// top
							if (! boolGrid[c+1,r+2]) {
								// bottom
								tile = Tile.VineWall_Horizontal;
							}
							else {
								// not bottom
								tile = Tile.VineWall_Top;
							}
						}
						else if (! boolGrid[c+1,r+2]) {
							tile = Tile.VineWall_Bottom;
						}
						else {
							tile = Tile.VineWall_Center;
						}
						// Only set cells are written; cells that are false in boolGrid keep their
						// existing tile.
						SetTileAtColumnRow (tile, c, r);
					}
				}
			}
		}
		
		/// <summary>
		/// Receives each fireball's direction and the cell it reaches.
		/// </summary>
		public delegate void FireballCallback (Direction fireballDirection, int column, int row);
		
		/// <summary>
		/// Calls action once per fireball emitter with the cell emitDistance away in its direction;
		/// an emitter at (15,12) with emitDistance 4 going up reports (15,8). A null action or a
		/// null emitter list returns without calling anything, and other directions report the
		/// emitter's own cell.
		/// </summary>
		public void enumerateAllFireballs (FireballCallback action) {
			if (action == null || stillFeatures.fireballEmitters == null) {
				return;
			}
			for (int i = 0; i < stillFeatures.fireballEmitters.Count; i++) {
				// fbcell is a local copy of the location, so moving it does not change the stored
				// emitter.
				GridLocation fbcell = stillFeatures.fireballEmitters[i].location;
				switch (stillFeatures.fireballEmitters[i].emitDirection) {
				case Direction.Direction_Up:
					fbcell.row -= stillFeatures.fireballEmitters[i].emitDistance;
					break;
				case Direction.Direction_Down:
					fbcell.row += stillFeatures.fireballEmitters[i].emitDistance;
					break;
				case Direction.Direction_Left:
					fbcell.column -= stillFeatures.fireballEmitters[i].emitDistance;
					break;
				case Direction.Direction_Right:
					fbcell.column += stillFeatures.fireballEmitters[i].emitDistance;
					break;
				}
				action (stillFeatures.fireballEmitters[i].emitDirection, fbcell.column, fbcell.row);
			}
		}
		
		/// <summary>
		/// Chooses one of sixteen fire shapes from the four direct neighbor flags; the diagonal
		/// flags are not read. Example: TOP | BOTTOM (4 + 8 = 12) reaches Fire_Vertical, and a mask
		/// of 0 gives Fire_Point.
		/// </summary>
		public void setFireBasedOnNeighbors (int neighbors, int c, int r) {
			Tile tile;
			if ((neighbors & NEIGHBOR_TOP) == NEIGHBOR_TOP) {
				if ((neighbors & NEIGHBOR_LEFT) == NEIGHBOR_LEFT) {
					if ((neighbors & NEIGHBOR_BOTTOM) == NEIGHBOR_BOTTOM) {
						if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
							tile = Tile.Fire_Center;
						}
						else {
							tile = Tile.Fire_Right;
						}
					}
					else if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
						tile = Tile.Fire_Bottom;
					}
					else {
						tile = Tile.Fire_BottomRight;
					}
				}
				else if ((neighbors & NEIGHBOR_BOTTOM) == NEIGHBOR_BOTTOM) {
					if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
						tile = Tile.Fire_Left;
					}
					else {
						tile = Tile.Fire_Vertical;
					}
				}
				else if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
					tile = Tile.Fire_BottomLeft;
				}
				else {
					tile = Tile.Fire_BottomCap;
				}
			}
			else if ((neighbors & NEIGHBOR_LEFT) == NEIGHBOR_LEFT) {
				if ((neighbors & NEIGHBOR_BOTTOM) == NEIGHBOR_BOTTOM) {
					if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
						tile = Tile.Fire_Top;
					}
					else {
						tile = Tile.Fire_TopRight;
					}
				}
				else if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
					tile = Tile.Fire_Horizontal;
				}
				else {
					tile = Tile.Fire_RightCap;
				}
			}
			else if ((neighbors & NEIGHBOR_BOTTOM) == NEIGHBOR_BOTTOM) {
				if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
					tile = Tile.Fire_TopLeft;
				}
				else {
					tile = Tile.Fire_TopCap;
				}
			}
			else if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
				tile = Tile.Fire_LeftCap;
			}
			else {
				tile = Tile.Fire_Point;
			}
			SetTileAtColumnRow (tile, c, r);
		}
		
		/// <summary>
		/// True only for the sixteen fire shapes listed, which are exactly the tiles
		/// setFireBasedOnNeighbors can write, so any cell set by it reads back as lava.
		/// </summary>
		public bool hasLavaAt(int c, int r) {
			switch (stillFeatures.TileAtColumnRow(c, r)) {
			case Tile.Fire_Top:
			case Tile.Fire_TopLeft:
			case Tile.Fire_TopRight:
			case Tile.Fire_Center:
			case Tile.Fire_Right:
			case Tile.Fire_Left:
			case Tile.Fire_Bottom:
			case Tile.Fire_TopCap:
			case Tile.Fire_Vertical:
			case Tile.Fire_BottomCap:
			case Tile.Fire_LeftCap:
			case Tile.Fire_Horizontal:
			case Tile.Fire_RightCap:
			case Tile.Fire_BottomLeft:
			case Tile.Fire_BottomRight:
			case Tile.Fire_Point:
				return true;
			default:
				return false;
			}
		}
		
		/// <summary>
		/// Same decision tree as setFireBasedOnNeighbors, giving spike shapes instead; for example
		/// a mask of 0 gives Spike_Point and LEFT | RIGHT gives Spike_Horizontal.
		/// </summary>
		public void setSpikeBasedOnNeighbors (int neighbors, int c, int r) {
			Tile tile;
			if ((neighbors & NEIGHBOR_TOP) == NEIGHBOR_TOP) {
				if ((neighbors & NEIGHBOR_LEFT) == NEIGHBOR_LEFT) {
					if ((neighbors & NEIGHBOR_BOTTOM) == NEIGHBOR_BOTTOM) {
						if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
							tile = Tile.Spike_Center;
						}
						else {
							tile = Tile.Spike_Right;
						}
					}
					else if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
						tile = Tile.Spike_Bottom;
					}
					else {
						tile = Tile.Spike_BottomRight;
					}
				}
				else if ((neighbors & NEIGHBOR_BOTTOM) == NEIGHBOR_BOTTOM) {
					if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
						tile = Tile.Spike_Left;
					}
					else {
						tile = Tile.Spike_Vertical;
					}
				}
				else if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
					tile = Tile.Spike_BottomLeft;
				}
				else {
					tile = Tile.Spike_BottomCap;
				}
			}
			else if ((neighbors & NEIGHBOR_LEFT) == NEIGHBOR_LEFT) {
				if ((neighbors & NEIGHBOR_BOTTOM) == NEIGHBOR_BOTTOM) {
					if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
						tile = Tile.Spike_Top;
					}
					else {
						tile = Tile.Spike_TopRight;
					}
				}
				else if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
					tile = Tile.Spike_Horizontal;
				}
				else {
					tile = Tile.Spike_RightCap;
				}
			}
			else if ((neighbors & NEIGHBOR_BOTTOM) == NEIGHBOR_BOTTOM) {
				if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
					tile = Tile.Spike_TopLeft;
				}
				else {
					tile = Tile.Spike_TopCap;
				}
			}
			else if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
				tile = Tile.Spike_LeftCap;
			}
			else {
				tile = Tile.Spike_Point;
			}
			SetTileAtColumnRow (tile, c, r);
		}
		
		/// <summary>
		/// Like the ground version, it reads the diagonal TOP_LEFT and TOP_RIGHT flags only when no
		/// neighbor is above, choosing overlap variants for the exposed top edge. Example: LEFT |
		/// RIGHT | BOTTOM | TOP_LEFT (1 + 2 + 8 + 16 = 27) gives HiddenWall_Top_OverlapLeft.
		/// </summary>
		public void setHiddenBasedOnNeighbors (int neighbors, int c, int r) {
			Tile tile;
			if ((neighbors & NEIGHBOR_TOP) == NEIGHBOR_TOP) {
				 if ((neighbors & NEIGHBOR_LEFT) == NEIGHBOR_LEFT) {
					if ((neighbors & NEIGHBOR_BOTTOM) == NEIGHBOR_BOTTOM) {
						 if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
							 tile = Tile.HiddenWall_Center;
						 }
						 else {
							 tile = Tile.HiddenWall_Right;
						 }
					 }
					else if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
						 tile = Tile.HiddenWall_Bottom;
					}
					else {
						 tile = Tile.HiddenWall_BottomRight;
					}
				}
				else if ((neighbors & NEIGHBOR_BOTTOM) == NEIGHBOR_BOTTOM) {
					 if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
						tile = Tile.HiddenWall_Left;
					}
					else {
						 tile = Tile.HiddenWall_Vertical;
					}
				}
				else if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
					 tile = Tile.HiddenWall_BottomLeft;
				}
				else {
					 tile = Tile.HiddenWall_BottomCap;
				}
			}
			else if ((neighbors & NEIGHBOR_LEFT) == NEIGHBOR_LEFT) {
				 if ((neighbors & NEIGHBOR_BOTTOM) == NEIGHBOR_BOTTOM) {
					 if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
						 if ((neighbors & NEIGHBOR_TOP_LEFT) == NEIGHBOR_TOP_LEFT) {
							 if ((neighbors & NEIGHBOR_TOP_RIGHT) == NEIGHBOR_TOP_RIGHT) {
								 tile = Tile.HiddenWall_Top_OverlapBoth;
							 }
							 else {
								 tile = Tile.HiddenWall_Top_OverlapLeft;
							 }
						 }
						 else if ((neighbors & NEIGHBOR_TOP_RIGHT) == NEIGHBOR_TOP_RIGHT) {
							 tile = Tile.HiddenWall_Top_OverlapRight;
						 }
						 else {
							 tile = Tile.HiddenWall_Top;
						 }
					 }
					 else if ((neighbors & NEIGHBOR_TOP_LEFT) == NEIGHBOR_TOP_LEFT) {
						 tile = Tile.HiddenWall_TopRight_OverlapLeft;
					 }
					 else {
						 tile = Tile.HiddenWall_TopRight;
					 }
				 }
				 else if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
					 if ((neighbors & NEIGHBOR_TOP_LEFT) == NEIGHBOR_TOP_LEFT) {
						 if ((neighbors & NEIGHBOR_TOP_RIGHT) == NEIGHBOR_TOP_RIGHT) {
							 tile = Tile.HiddenWall_Horizontal_OverlapBoth;
						 }
						 else {
							 tile = Tile.HiddenWall_Horizontal_OverlapLeft;
						 }
					 }
					 else if ((neighbors & NEIGHBOR_TOP_RIGHT) == NEIGHBOR_TOP_RIGHT) {
						 tile = Tile.HiddenWall_Horizontal_OverlapRight;
					 }
					 else {
						 tile = Tile.HiddenWall_Horizontal;
					 }
				 }
				 else if ((neighbors & NEIGHBOR_TOP_LEFT) == NEIGHBOR_TOP_LEFT) {
					 tile = Tile.HiddenWall_RightCap_OverlapLeft;
				 }
				 else {
					 tile = Tile.HiddenWall_RightCap;
				 }
			}
			else if ((neighbors & NEIGHBOR_BOTTOM) == NEIGHBOR_BOTTOM) {
				 if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
					 if ((neighbors & NEIGHBOR_TOP_RIGHT) == NEIGHBOR_TOP_RIGHT) {
						 tile = Tile.HiddenWall_TopLeft_OverlapRight;
					 }
					 else {
						 tile = Tile.HiddenWall_TopLeft;
					 }
				 }
				 else {
					 tile = Tile.HiddenWall_TopCap;
				 }
			}
			else if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
				 if ((neighbors & NEIGHBOR_TOP_RIGHT) == NEIGHBOR_TOP_RIGHT) {
					 tile = Tile.HiddenWall_LeftCap_OverlapRight;
				 }
				 else {
					 tile = Tile.HiddenWall_LeftCap;
				 }
			}
			else {
				 tile = Tile.HiddenWall_Point;
			}
			SetTileAtColumnRow (tile, c, r);
		}
		
		/// <summary>
		/// Chooses a ground shape from the neighbor mask; the diagonal flags are consulted only
		/// when TOP is clear, to pick overlap variants for an exposed top edge. Example: LEFT |
		/// RIGHT (3) has no top, left, no bottom, right and no diagonals, so it gives
		/// Ground_Horizontal; adding TOP_RIGHT (35) gives Ground_Horizontal_OverlapRight.
		/// </summary>
		public void setGroundBasedOnNeighbors (int neighbors, int c, int r) {
			Tile tile;
			if ((neighbors & NEIGHBOR_TOP) == NEIGHBOR_TOP) {
				if ((neighbors & NEIGHBOR_LEFT) == NEIGHBOR_LEFT) {
					if ((neighbors & NEIGHBOR_BOTTOM) == NEIGHBOR_BOTTOM) {
						if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
							tile = Tile.Ground_Center;
						}
						else {
							tile = Tile.Ground_Right;
						}
					}
					else if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
						tile = Tile.Ground_Bottom;
					}
					else {
						tile = Tile.Ground_BottomRight;
					}
				}
				else if ((neighbors & NEIGHBOR_BOTTOM) == NEIGHBOR_BOTTOM) {
					if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
						tile = Tile.Ground_Left;
					}
					else {
						tile = Tile.Ground_Vertical;
					}
				}
				else if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
					tile = Tile.Ground_BottomLeft;
				}
				else {
					tile = Tile.Ground_BottomCap;
				}
			}
			else if ((neighbors & NEIGHBOR_LEFT) == NEIGHBOR_LEFT) {
				if ((neighbors & NEIGHBOR_BOTTOM) == NEIGHBOR_BOTTOM) {
					if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
						if ((neighbors & NEIGHBOR_TOP_LEFT) == NEIGHBOR_TOP_LEFT) {
							if ((neighbors & NEIGHBOR_TOP_RIGHT) == NEIGHBOR_TOP_RIGHT) {
								tile = Tile.Ground_Top_OverlapBoth;
								
							}
							else {
								tile = Tile.Ground_Top_OverlapLeft;
								
							}
						}
						else if ((neighbors & NEIGHBOR_TOP_RIGHT) == NEIGHBOR_TOP_RIGHT) {
							tile = Tile.Ground_Top_OverlapRight;
							
						}
						else {
							tile = Tile.Ground_Top;
							
						}
					}
					else if ((neighbors & NEIGHBOR_TOP_LEFT) == NEIGHBOR_TOP_LEFT) {
						tile = Tile.Ground_TopRight_OverlapLeft;
					}
					else {
						tile = Tile.Ground_TopRight;
					}
				}
				else if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
					if ((neighbors & NEIGHBOR_TOP_LEFT) == NEIGHBOR_TOP_LEFT) {
						if ((neighbors & NEIGHBOR_TOP_RIGHT) == NEIGHBOR_TOP_RIGHT) {
							tile = Tile.Ground_Horizontal_OverlapBoth;
						}
						else {
							tile = Tile.Ground_Horizontal_OverlapLeft;
						}
					}
					else if ((neighbors & NEIGHBOR_TOP_RIGHT) == NEIGHBOR_TOP_RIGHT) {
						tile = Tile.Ground_Horizontal_OverlapRight;
					}
					else {
						tile = Tile.Ground_Horizontal;
					}
				}
				else if ((neighbors & NEIGHBOR_TOP_LEFT) == NEIGHBOR_TOP_LEFT) {
					tile = Tile.Ground_RightCap_OverlapLeft;
				}
				else {
					tile = Tile.Ground_RightCap;
				}
			}
			else if ((neighbors & NEIGHBOR_BOTTOM) == NEIGHBOR_BOTTOM) {
				if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
					if ((neighbors & NEIGHBOR_TOP_RIGHT) == NEIGHBOR_TOP_RIGHT) {
						tile = Tile.Ground_TopLeft_OverlapRight;
					}
					else {
						tile = Tile.Ground_TopLeft;
					}
				}
				else {
					tile = Tile.Ground_TopCap;
				}
			}
			else if ((neighbors & NEIGHBOR_RIGHT) == NEIGHBOR_RIGHT) {
				if ((neighbors & NEIGHBOR_TOP_RIGHT) == NEIGHBOR_TOP_RIGHT) {
					tile = Tile.Ground_LeftCap_OverlapRight;
				}
				else {
					tile = Tile.Ground_LeftCap;
				}
			}
			else {
				tile = Tile.Ground_Point;
			}
			SetTileAtColumnRow (tile, c, r);
		}
		
		
		/// <summary>
		/// A null checkpoint list simply means no checkpoints, so the result is false rather than
		/// an error.
		/// </summary>
		public bool hasCheckpointAt (GridLocation location) {
			if (stillFeatures.checkpoints != null) {
				for (int i = 0; i < stillFeatures.checkpoints.Count; i++) {
					if (stillFeatures.checkpoints[i].column == location.column
					    && stillFeatures.checkpoints[i].row == location.row) {
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// True when the portal list exists and holds at least one portal.
		/// </summary>
		public bool hasSomePortals () {
			if (stillFeatures.portals != null && stillFeatures.portals.Count > 0) {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Every portal on this sheet must have a destination whose sheetID is not -1 and which the
		/// World holds, and at least one source portal the World holds. The first portal that fails
		/// returns false; a null or empty portal list passes. The lookups use this sheet's sheetID,
		/// so a sheet still at -1 is looked up under that ID.
		/// </summary>
		public bool hasDefinedAllPortals(World theWorld) {
			if (stillFeatures.portals != null) {
				for (int i = 0; i < stillFeatures.portals.Count; i++) {
					int thePortalID = stillFeatures.portals[i].portalID;
					WorldPortalID thisTWID = new WorldPortalID(sheetID, thePortalID);
					WorldPortalID destWPID;
					destWPID = theWorld.destinationForPortalWithID(thisTWID);
					if (destWPID.sheetID == -1 || !theWorld.hasPortalWithWorldID(destWPID)) {
						return false;
					}
					List<WorldPortalID> sources = theWorld.sourcePortalsForPortalWithID(thisTWID);
					if (sources.Count == 0) {
						return false;
					}
					bool sourceFound = false;
					for (int s = 0; s < sources.Count; s++) {
						if (theWorld.hasPortalWithWorldID(sources[s])) {
							sourceFound = true;
							break;
						}
					}
					if (!sourceFound) {
						return false;
					}
				}
			}
			return true;
		}
		
		/// <summary>
		/// True when the pickup list exists and holds at least one item.
		/// </summary>
		public bool hasHeroPickups () {
			if (stillFeatures.heroPickupItems != null && stillFeatures.heroPickupItems.Count > 0) {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// A pickup still at HeroType.NONE, as addHeroPickup creates it, counts as undefined; a
		/// null or empty list passes.
		/// </summary>
		public bool hasDefinedAllHeroPickups () {
			if (stillFeatures.heroPickupItems != null) {
				for (int i = 0; i < stillFeatures.heroPickupItems.Count; i++) {
					if (stillFeatures.heroPickupItems[i].hero == HeroType.NONE) {
						return false;
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Matches on portalID alone, so the first portal with that ID returns true whatever its
		/// location.
		/// </summary>
		public bool hasPortalWithID(int portalID) {
			if (stillFeatures.portals != null) {
				for (int i = 0; i < stillFeatures.portals.Count; i++) {
					if (stillFeatures.portals[i].portalID == portalID) {
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Adds the LandMass's own lava count to the number of fireball and fire spike emitters, so
		/// each emitter counts once toward the total.
		/// </summary>
		public int lavaCount () {
			int lavaCount = 0;
			lavaCount += stillFeatures.lavaCount();
			if (stillFeatures.fireballEmitters != null) {
				lavaCount += stillFeatures.fireballEmitters.Count;
			}
			if (stillFeatures.fireSpikeEmitters != null) {
				lavaCount += stillFeatures.fireSpikeEmitters.Count;
			}
			return lavaCount;
		}
		
	} // End Sheet struct
} // End namespace
