/*
 * Keeps one level-editing project on disk under Application.persistentDataPath/Worlds/<UUID>/,
 * made of three linked parts: a glyph world of placed glyph sheets, a list of glyph sheets not yet
 * placed, and a playable world whose sheets are built from glyphs by
 * OBTEDORProcessing.ProcessGlyphs. The project is the save proxy for the glyph world, the world
 * and their sheets, so they call back into it for BinaryReader and BinaryWriter objects on fixed
 * file names inside the project folder, while metadata goes to meta.json. Glyph edits flow through
 * processGlyphsForSheet, which rebuilds the matching world sheet, and most edits clear the
 * persisted "tested" flag, so hasUserCompletedWorld fails until the world is played through again.
 * Static members keep three plain-text list files (one ID per line) of own, downloaded and
 * published worlds, reloading the cached lists from disk each time they are read or changed.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

using ICSharpCode.SharpZipLib.Zip;

/// <summary>
/// Implements both save-proxy interfaces, so the same instance answers file requests for the world,
/// the glyph world and each glyph sheet.
/// </summary>
public class OBTEDORProject : OBTEDOR.WorldSaveProxy, OBTEDOR.GlyphWorldSaveProxy {
    private const string myWorldsListFileName = "MyWorlds.list";
    private const string myDownloadedWorldsListFileName = "MyDownloadedWorlds.list";
    private const string myPublishedWorldsListFileName = "MyPublishedWorlds.list";
    /// <summary>
    /// Name of the project folder under baseStoragePath; worldTypeForID treats any value containing
    /// '-' as a local project, so published IDs must not contain one.
    /// </summary>
    private string UUID;
    private OBTEDOR.GlyphWorld glyphWorld;
    /// <summary>
    /// Glyph sheets created from captured grids but not yet placed in glyphWorld; their IDs, in
    /// list order, are persisted to unpositioned.ppgsheets and each sheet's data to
    /// &lt;sheetID&gt;.ppgsheet.
    /// </summary>
    private List<OBTEDOR.GlyphSheet> unpositionedSheets;
    /// <summary>
    /// Created lazily: most accessors call CreateMetaData when this is null, and LoadProject fills
    /// it from meta.json.
    /// </summary>
    private OBTEDORProjectMetaData metaData;
    private OBTEDOR.World world;
    /// <summary>
    /// Set only by SaveProjectInBackground and used again by ImagesCreatedInBackground, so that
    /// method must be called first.
    /// </summary>
    private OBTEDORProjectBackgroundSave saveInBackgroundCallback;

    [HideInInspector]
    public bool shouldSaveThumbnail = false;

    /// <summary>
    /// Per-instance counter that changes the nose glyph on each fake capture; it cycles through 16,
    /// 32, ... 224.
    /// </summary>
    private int noseMark = 0;

    /// <summary>
    /// Builds an empty project with a fresh UUID; with saveNow true it at once creates the folder
    /// and writes meta.json through doLocalSave.
    /// </summary>
    public OBTEDORProject(bool saveNow = true) {
        UUID = OBTEDOR.Utilities.CreateUUID();
        glyphWorld = null;
        unpositionedSheets = new List<OBTEDOR.GlyphSheet>();
        world = new OBTEDOR.World(true);
        world.SetWorldSaveDelegate(this);

        if (saveNow) {
            SaveProject();
        }
    }
    /// <summary>
    /// Used when loading: keeps the given ID and saves nothing, so LoadProject can replace the
    /// empty world and glyph world with data read from disk.
    /// </summary>
    public OBTEDORProject(string anUUID) {
        UUID = anUUID;
        glyphWorld = null;
        unpositionedSheets = new List<OBTEDOR.GlyphSheet>();
        world = new OBTEDOR.World(true);
        world.SetWorldSaveDelegate(this);
    }

    /// <summary>
    /// Builds an empty project with a fresh UUID and saves it at once, like the default
    /// constructor.
    /// </summary>
    public OBTEDORProject(byte[] imageData) {
        UUID = OBTEDOR.Utilities.CreateUUID();
        glyphWorld = null;
        unpositionedSheets = new List<OBTEDOR.GlyphSheet>();
        world = new OBTEDOR.World(true);
        world.SetWorldSaveDelegate(this);

        SaveProject();
    }

    /// <summary>
    /// SaveProject runs before the sheet's own save because doLocalSave creates the project folder
    /// and writes the unpositioned list; only then is the sheet given this project as its delegate
    /// and told to write its .ppgsheet file.
    /// </summary>
    public OBTEDORProject(OBTEDOR.GlyphSheet aSheet) {
        UUID = OBTEDOR.Utilities.CreateUUID();
        glyphWorld = new OBTEDOR.GlyphWorld();
        glyphWorld.SetWorldSaveDelegate(this);
        unpositionedSheets = new List<OBTEDOR.GlyphSheet>();
        unpositionedSheets.Add(aSheet);
        world = new OBTEDOR.World(true);
        world.SetWorldSaveDelegate(this);

        SaveProject();
        aSheet.SetSaveDelegate(this);
        aSheet.Save();
    }

    private delegate void CreationCallback(string directoryPath);

    /// <summary>
    /// Total of placed and unplaced glyph sheets; either part counts as zero when absent.
    /// </summary>
    public int NumberOfSheetsInProject() {
        int sheetCount = 0;
        if (unpositionedSheets != null) {
            sheetCount += unpositionedSheets.Count;
        }
        if (glyphWorld != null) {
            sheetCount += glyphWorld.numberOfSheets();
        }
        return sheetCount;
    }

    /// <summary>
    /// Applies the mode to every unplaced sheet and to the glyph world, creating the world if
    /// needed; gridChanged is overwritten per sheet while wasChanged keeps any true, and any change
    /// clears the tested flag.
    /// </summary>
    public bool setSheetMode(OBTEDOR.SheetMode newMode) {
        bool wasChanged = false;
        bool gridChanged = false;
        foreach (OBTEDOR.GlyphSheet glyphSheet in unpositionedSheets) {
            gridChanged = glyphSheet.setSheetMode(newMode);
            if (gridChanged) {
                wasChanged = true;
            }
        }
        if (glyphWorld == null) {
            glyphWorld = new OBTEDOR.GlyphWorld();
        }
        glyphWorld.SetWorldSaveDelegate(this);
        gridChanged = glyphWorld.setSheetMode(newMode);
        if (gridChanged) {
            wasChanged = true;
        }
        if (wasChanged) {
            resetUserTestedWorld();
        }
        return wasChanged;
    }

    /// <summary>
    /// Feature counts below are read straight from the playable world, so they only reflect glyph
    /// sheets that have been processed into it.
    /// </summary>
    public int numberOfCoins() {
        return world.numberOfCoins();
    }
    public int numberOfSuperCoins() {
        return world.numberOfSuperCoins();
    }
    public int numberOfWavingSnails() {
        return world.numberOfWavingSnails();
    }
    public int numberOfUnmappedPortals() {
        return world.numberOfUnmappedPortals();
    }
    public int numberOfCheckpoints() {
        return world.numberOfCheckpoints();
    }
    public int numberOfTreasureChests() {
        return world.numberOfTreasureChests();
    }

    /// <summary>
    /// Same result as hasUserCompletedWorld.
    /// </summary>
    public bool isComplete() {
        return hasUserCompletedWorld();
    }
    /// <summary>
    /// Checks run in a fixed order and stop at the first failure; portal and hero-pickup
    /// completeness are required only when the world has any, so a world with neither only needs
    /// start, end, themes and a finished test run.
    /// </summary>
    public bool hasUserCompletedWorld() {
        if (!hasUserDefinedStartPoint()) {
            return false;
        }
        if (!hasUserDefinedEndPoint()) {
            return false;
        }
        if (!hasUserDefinedThemeForAllSheets()) {
            return false;
        }
        if (hasUserAddedPortals()) {
            if (!hasUserDefinedAllPortalConnections()) {
                return false;
            }
        }
        if (hasUserAddedHeroPickups()) {
            if (!hasUserDefinedAllHeroPickups()) {
                return false;
            }
        }
        if (!hasUserCompletedTestingTheWorld()) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Creates metadata if needed and persists the flag to meta.json at once.
    /// </summary>
    public void setUserHasCompletedTestingTheWorld() {
        if (metaData == null) {
            CreateMetaData();
        }
        if (metaData != null) {
            metaData.didCompleteTheWorld = true;
            SaveMetaData();
        }
    }
    /// <summary>
    /// Reading may create metadata as a side effect; it is not written to disk here.
    /// </summary>
    public bool hasUserCompletedTestingTheWorld() {
        if (metaData == null) {
            CreateMetaData();
        }
        if (metaData != null) {
            return metaData.didCompleteTheWorld;
        }
        return false;
    }
    /// <summary>
    /// Called by nearly every editing method; it writes meta.json on each call, even when the flag
    /// was already false.
    /// </summary>
    public void resetUserTestedWorld() {
        if (metaData == null) {
            CreateMetaData();
        }
        if (metaData != null) {
            metaData.didCompleteTheWorld = false;
            SaveMetaData();
        }
    }
    /// <summary>
    /// Persisted right away, like the tested flag.
    /// </summary>
    public void setDeniedByModeration() {
        if (metaData == null) {
            CreateMetaData();
        }
        if (metaData != null) {
            metaData.deniedByModeration = true;
            SaveMetaData();
        }
    }

    /// <summary>
    /// Creates metadata on first use, so a project without meta.json reads as not denied.
    /// </summary>
    public bool wasDeniedByModeration() {
        if (metaData == null) {
            CreateMetaData();
        }
        if (metaData != null) {
            return metaData.deniedByModeration;
        }
        return false;
    }
    /// <summary>
    /// A start point counts as defined only when the sheet named by the starting location has a
    /// checkpoint at that exact sheet location.
    /// </summary>
    public bool hasUserDefinedStartPoint() {
        OBTEDOR.Sheet startSheet = world.sheetWithID(world.startingLocation.sheetID);
        if (startSheet.hasCheckpointAt(world.startingLocation.sheetLocation)) {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Mirrors hasUserDefinedStartPoint using the ending location.
    /// </summary>
    public bool hasUserDefinedEndPoint() {
        OBTEDOR.Sheet endSheet = world.sheetWithID(world.endingLocation.sheetID);
        if (endSheet.hasCheckpointAt(world.endingLocation.sheetLocation)) {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Every sheet needs a nonzero land theme and a nonzero choice; allThemed starts true, so a
    /// world with no sheets passes.
    /// </summary>
    public bool hasUserDefinedThemeForAllSheets() {
        bool allThemed = true;
        world.EnumerateAllSheets((ref OBTEDOR.Sheet theSheet) => {
            if (theSheet.themeChoices.landTheme.theme == 0 || theSheet.themeChoices.landTheme.choice == 0) {
                allThemed = false;
            }
        });
        return allThemed;
    }
    /// <summary>
    /// True as soon as any sheet reports portals; an empty world gives false.
    /// </summary>
    public bool hasUserAddedPortals() {
        bool hasPortals = false;
        world.EnumerateAllSheets((ref OBTEDOR.Sheet theSheet) => {
            if (theSheet.hasSomePortals()) {
                hasPortals = true;
            }
        });
        return hasPortals;
    }
    /// <summary>
    /// Each sheet checks its portals against the whole world, since a connection can lead to
    /// another sheet.
    /// </summary>
    public bool hasUserDefinedAllPortalConnections() {
        bool definedAllPortals = true;
        world.EnumerateAllSheets((ref OBTEDOR.Sheet theSheet) => {
            if (!theSheet.hasDefinedAllPortals(world)) {
                definedAllPortals = false;
            }
        });
        return definedAllPortals;
    }
    public bool hasUserAddedHeroPickups() {
        bool hasPickups = false;
        world.EnumerateAllSheets((ref OBTEDOR.Sheet theSheet) => {
            if (theSheet.hasHeroPickups()) {
                hasPickups = true;
            }
        });
        return hasPickups;
    }
    /// <summary>
    /// Starts true, so this passes when there are no sheets; hasUserCompletedWorld only calls it
    /// after hasUserAddedHeroPickups.
    /// </summary>
    public bool hasUserDefinedAllHeroPickups() {
        bool definedAllPickups = true;
        world.EnumerateAllSheets((ref OBTEDOR.Sheet theSheet) => {
            if (!theSheet.hasDefinedAllHeroPickups()) {
                definedAllPickups = false;
            }
        });
        return definedAllPickups;
    }
    public string ProjectID() {
        return UUID;
    }
    public ProjectWorldType worldType() {
        return worldTypeForID(UUID);
    }

    /// <summary>
    /// Any ID containing a hyphen is a local project, and every other ID is a published world; a
    /// null ID throws from string.Contains.
    /// </summary>
    public static ProjectWorldType worldTypeForID(string uuid) {
        if (uuid.Contains("-")) {
            return ProjectWorldType.LocalProject;
        } else {
            return ProjectWorldType.PublishedWorld;
        }
    }
    
    /// <summary>
    /// Static caches shared by all instances; LoadList replaces each with a new list read from its
    /// file, so they never hold edits that were not saved.
    /// </summary>
    private static List<string> myWorldsList = null;

    private static List<string> myDownloadedWorldsList = null;
    private static List<string> myPublishedWorldsList = null;

    /// <summary>
    /// First tries to remove the whole Worlds folder recursively; if that throws, it falls back to
    /// deleting only MyWorlds.list and clearing its cache, and reports that result.
    /// </summary>
    public static bool DeleteAllLocalProjects() {
        bool deleted = false;
        string basePath = baseStoragePath();
        try {
            Directory.Delete(basePath, true);
            deleted = true;
        } catch {
            deleted = false;
        }

        if (!deleted) {
            deleted = DeleteList(ref myWorldsList, myWorldsListFileName);
        }
        return deleted;
    }

    public delegate void GlyphGridCallback(OBTEDOR.GlyphGrid grid);
    /// <summary>
    /// The native layer returns the captured glyphs as Base64 text; a null or empty result, or a
    /// grid with negative columns or rows, gives the callback a null grid. The callback is reached
    /// on every path except when the text is not valid Base64, because Convert.FromBase64String
    /// then throws inside the lambda.
    /// </summary>
    public void CaptureSheetGrid(OBTEDOR.SheetType sheetType, GlyphGridCallback callback) {
        OBTEDORNativeInterface.CaptureGlyphsForSheet(sheetType, (string glyphs) => {
            OBTEDOR.GlyphGrid newGrid = null;
            if (glyphs != null && glyphs.Length > 0) {
                byte[] glyphData = Convert.FromBase64String(glyphs);
                newGrid = OBTEDOR.GlyphGrid.gridFromBytes(glyphData);
                if (newGrid.columns() < 0 || newGrid.rows() < 0) {
                    // "FAKE" is itself valid Base64, so it decodes without throwing and reaches
                    // this dimension check, where it is replaced by a 20 by 20 placeholder face.
                    if (glyphs.Length == 4 && glyphs.Equals("FAKE")) {
                        newGrid = new OBTEDOR.GlyphGrid(20, 20);

                        // Draw some eyes!
                        newGrid.stampInsideBlockAt(4, 4, 144);
                        newGrid.stampInsideBlockAt(15, 4, 144);

                        // Draw some nose marks
                        noseMark += 16;
                        // Trace: the first fake capture raises noseMark from 0 to 16; after 224
                        // the next step gives 240, which wraps back to 16.
                        if (noseMark > 224) {
                            noseMark = 16;
                        }
                        newGrid.stampInsideBlockAt(9, 9, noseMark);
                        newGrid.stampInsideBlockAt(10, 9, noseMark);
                        newGrid.stampInsideBlockAt(9, 10, noseMark);
                        newGrid.stampInsideBlockAt(10, 10, noseMark);

                        // Draw a mouth using directional markers
                        newGrid.addEdgeAt(4, 15, 13, true);
                        for (int x = 5; x < 15; x++) {
                            newGrid.addEdgeAt(x, 15, 12, true);
                        }
                        newGrid.addEdgeAt(15, 15, 14, true);
                    } else {
                        Debug.Log("Some problem reading back the glyph grid!");
                        newGrid = null;
                    }
                }
            }

            callback(newGrid);
        });
    }

    /// <summary>
    /// Does nothing when the list is null; the action receives the stored sheet objects themselves.
    /// </summary>
    public void EnumerateUnpositionedSheets(OBTEDOR.GlyphWorld.GlyphSheetCallback action) {
        if (unpositionedSheets != null) {
            foreach (OBTEDOR.GlyphSheet glyphSheet in unpositionedSheets) {
                action(glyphSheet);
            }
        }
    }
    /// <summary>
    /// Each sheet is passed through a local variable, so assigning a new sheet to the ref parameter
    /// only replaces that local and not the world's entry; use ModifySheetWithID or ModifyAllSheets
    /// for stored changes.
    /// </summary>
    public void EnumerateAllSheets(OBTEDOR.World.SheetCallback action) {
        List<OBTEDOR.Sheet> sheets = world.getAllSheets();
        foreach(OBTEDOR.Sheet sh in sheets) {
            OBTEDOR.Sheet sheetCopy = sh;
            action(ref sheetCopy);
        }
    }

    public List<int> getAllSheetIDs() {
    	return world.getAllSheetIDs();
    }
    /// <summary>
    /// Placed glyph sheets only; use EnumerateUnpositionedSheets for the rest.
    /// </summary>
    public void EnumerateAllGlyphSheets(OBTEDOR.GlyphWorld.GlyphSheetCallback action) {
        if (glyphWorld != null) {
            glyphWorld.EnumerateAllGlyphSheets(action);
        }
    }
    /// <summary>
    /// Counts only sheets already placed in the glyph world.
    /// </summary>
    public int numberOfPositionedSheets() {
        int count = 0;
        if (glyphWorld != null) {
            count = glyphWorld.numberOfSheets();
        }
        OBTEDOR.D.Log("numberOfPositionedSheets() " + count);
        return count;
    }

    /// <summary>
    /// Same local-copy handling as EnumerateAllSheets, limited to the world's neighbours of
    /// originalSheet.
    /// </summary>
    public void EnumerateSheetsNeighboringSheet(OBTEDOR.Sheet originalSheet, OBTEDOR.World.SheetCallback action) {
        List<OBTEDOR.Sheet> sheets = world.getSheetsNeighboringSheet(originalSheet);
        foreach(OBTEDOR.Sheet sh in sheets) {
            OBTEDOR.Sheet sheetCopy = sh;
            action(ref sheetCopy);
        }
    }

    /// <summary>
    /// Writes meta.json right away; metaData must already exist here, since this method does not
    /// create it.
    /// </summary>
    public void setWorldTitle(string worldTitle) {
        metaData.worldTitle = worldTitle;

        SaveMetaData();
    }

	/// <summary>
	/// Placed sheets come back with a wrapped post-action that first runs the glyph world's own
	/// step and then rebuilds the world sheet. An unplaced sheet is returned with
	/// postModificationAction left null, so callers must check it before calling.
	/// </summary>
	public bool GetGlyphSheetForModificationWithID(int sheetID, out OBTEDOR.GlyphSheet theSheet, out OBTEDOR.GlyphWorld.GlyphSheetCallback postModificationAction) {
        bool result = false;
        theSheet = null;
        postModificationAction = null;
		if (glyphWorld != null) {
            OBTEDOR.GlyphWorld.GlyphSheetCallback glyphWorldAction;
			result = glyphWorld.GlyphSheetForModificationWithID(sheetID, out theSheet, out glyphWorldAction);
            if (result) {
                postModificationAction = (OBTEDOR.GlyphSheet theModifiedGlyphSheet) => {
                    // first, perform the postAction created by GlyphWorld
                    glyphWorldAction(theModifiedGlyphSheet);
                    // finally, do our own processing
                    processGlyphsForSheet(sheetID);
                };
            }
		}
		if (result == false) {
			theSheet = unpositionedSheets.Find((OBTEDOR.GlyphSheet t) => { return t.sheetID() == sheetID; });
			if (theSheet != null) {
				result = true;
			}
		}

        return result;
	}

	/// <summary>
	/// For a placed sheet the glyph world applies the action and the world sheet is rebuilt; for an
	/// unplaced sheet the action runs directly, and nothing here saves or processes that sheet.
	/// </summary>
	public bool ModifyGlyphSheetWithID(int sheetID, OBTEDOR.GlyphWorld.GlyphSheetCallback action) {
        OBTEDOR.D.Log("ModifyGlyphSheetWithID("+sheetID+") start");
		bool result = false;

		OBTEDOR.GlyphSheet theSheet = null;
		if (glyphWorld != null) {
			result = glyphWorld.updateGlyphSheetWithID(sheetID, action);
			if (result) {
				processGlyphsForSheet(sheetID);
			}
		} 
		if (result == false) {
			theSheet = unpositionedSheets.Find((OBTEDOR.GlyphSheet t) => { return t.sheetID() == sheetID; });
			if (theSheet != null) {
				action(theSheet);
				result = true;
			}
		}

        OBTEDOR.D.Log("ModifyGlyphSheetWithID("+sheetID+") finish");
		return result;
	}

    /// <summary>
    /// Clears the tested flag by default; pass resetTestedFlag false only for changes that must not
    /// force a replay.
    /// </summary>
    public void ModifySheetWithID(int sheetID, OBTEDOR.World.SheetCallback action, bool resetTestedFlag = true) {
        OBTEDOR.D.Log("ModifySheetWithID("+sheetID+") start");
        world.updateSheetWithID(sheetID, action);

        if (resetTestedFlag) {
            resetUserTestedWorld();
        }

        OBTEDOR.D.Log("ModifySheetWithID("+sheetID+") finish");
    }
    /// <summary>
    /// Always clears the tested flag after the update.
    /// </summary>
    public void ModifyAllSheets(OBTEDOR.World.SheetCallback action) {
        OBTEDOR.D.Log("ModifyAllSheets() start");
        world.updateAllSheets(action);

        resetUserTestedWorld();

        OBTEDOR.D.Log("ModifyAllSheets() finish");
    }

    /// <summary>
    /// Unlike the location setters, changing the starting character does not clear the tested flag.
    /// </summary>
    public void SetStartingCharacter(OBTEDOR.DesignChoice newStartingCharacter) {
        world.SetStartingCharacter(newStartingCharacter);
    }
    public void SetStartingCharacter(uint theme, uint choice) {
        SetStartingCharacter(new OBTEDOR.DesignChoice(theme, choice));
    }

    /// <summary>
    /// Every pickup at the matching column and row gets the new hero; the changed item is assigned
    /// back to index i, and the tested flag is cleared only when some hero actually changed.
    /// </summary>
    public void SetHeroPickup(int sheetID, OBTEDOR.GridLocation location, OBTEDOR.HeroType hero) {
        bool didUpdate = false;
        world.updateSheetWithID(sheetID, (ref OBTEDOR.Sheet targetSheet) => {
            for (int i = 0; i < targetSheet.stillFeatures.heroPickupItems.Count; i++) {
                OBTEDOR.HeroPickupItem item = targetSheet.stillFeatures.heroPickupItems[i];
                if (item.location.column == location.column && item.location.row == location.row) {
                    if (item.hero != hero) {
                        didUpdate = true;
                        item.hero = hero;
                        targetSheet.stillFeatures.heroPickupItems[i] = item;
                    }
                }
            }
        });

        if (didUpdate) {
            resetUserTestedWorld();
        }
    }
    /// <summary>
    /// Only the choice is converted to a HeroType; the theme part of the design choice is ignored.
    /// </summary>
    public OBTEDOR.HeroType GetStartingCharacter() {
        return (OBTEDOR.HeroType)((int)world.startingCharacter.choice);
    }
    /// <summary>
    /// Delegates to the world, which may give a different location than the stored startingLocation
    /// returned by StartingLocation.
    /// </summary>
    public OBTEDOR.WorldLocation StartingLocationForGameplay() {
        return world.StartingLocationForGameplay();
    }
    public OBTEDOR.WorldLocation StartingLocation() {
        OBTEDOR.D.Log("StartingLocation() " + world.startingLocation.ToString());
        return world.startingLocation;
    }
    public OBTEDOR.WorldLocation EndingLocation() {
        OBTEDOR.D.Log("EndingLocation() " + world.endingLocation.ToString());
        return world.endingLocation;
    }

    public void SetStartingLocation(OBTEDOR.WorldLocation newStartingLocation) {
        OBTEDOR.D.Log("SetStartingLocation("+newStartingLocation.ToString()+") start");

        world.SetStartingLocation(newStartingLocation);
        resetUserTestedWorld();

        OBTEDOR.D.Log("SetStartingLocation("+newStartingLocation.ToString()+") finish");
    }
    /// <summary>
    /// Clearing stores WorldLocation.InvalidLocation and, like setting a location, clears the
    /// tested flag.
    /// </summary>
    public void ClearStartingLocation() {
        OBTEDOR.D.Log("ClearStartingLocation() start");

        world.SetStartingLocation(OBTEDOR.WorldLocation.InvalidLocation());
        resetUserTestedWorld();

        OBTEDOR.D.Log("ClearStartingLocation() finish");
    }
    public void SetEndingLocation(OBTEDOR.WorldLocation newEndingLocation) {
        OBTEDOR.D.Log("SetEndingLocation("+newEndingLocation.ToString()+") start");

        world.SetEndingLocation(newEndingLocation);
        resetUserTestedWorld();

        OBTEDOR.D.Log("SetEndingLocation("+newEndingLocation.ToString()+") finish");
    }
    public void ClearEndingLocation() {
        OBTEDOR.D.Log("ClearEndingLocation() start");

        world.SetEndingLocation(OBTEDOR.WorldLocation.InvalidLocation());
        resetUserTestedWorld();

        OBTEDOR.D.Log("ClearEndingLocation() finish");
    }
    public OBTEDOR.Sheet StartingSheet() {
        OBTEDOR.D.Log("StartingSheet()");
        return world.StartingSheet();
    }
    public OBTEDOR.Sheet SheetWithID(int sheetID) {
        OBTEDOR.D.Log("SheetWithID("+sheetID+") start");
        OBTEDOR.Sheet theSheet = world.sheetWithID(sheetID);
        OBTEDOR.D.Log("SheetWithID("+theSheet+") finish");
        return theSheet;
    }

    /// <summary>
    /// The new sheet always starts unpositioned and takes the glyph world's mode, even if a
    /// different sheetMode was passed in. A world with no mode yet adopts the mode passed in.
    /// </summary>
    public OBTEDOR.GlyphSheet CreateSheetFromGrid(OBTEDOR.GlyphGrid grid, OBTEDOR.SheetMode sheetMode) {
        OBTEDOR.D.Log("CreateSheetFromGrid() start");

        if (glyphWorld == null) {
            glyphWorld = new OBTEDOR.GlyphWorld();
        }
        glyphWorld.SetWorldSaveDelegate(this);
        // An existing world mode is never overridden here; only a world still in UNKNOWN mode
        // takes the caller's mode.
        if (glyphWorld.sheetMode() == OBTEDOR.SheetMode.UNKNOWN && sheetMode != OBTEDOR.SheetMode.UNKNOWN) {
            glyphWorld.setSheetMode(sheetMode);
        }

        OBTEDOR.GlyphSheet glyphSheet = glyphWorld.createGlyphSheetFromGrid(grid, sheetMode);
        // Forces the new sheet to match the world mode, because createGlyphSheetFromGrid was given
        // the caller's mode, which may differ.
        glyphSheet.setSheetMode(glyphWorld.sheetMode());

        if (unpositionedSheets == null) {
            unpositionedSheets = new List<OBTEDOR.GlyphSheet>();
        }

        unpositionedSheets.Add(glyphSheet);

        // Rewrites unpositioned.ppgsheets with every current ID so a reload can find the new
        // sheet.
        SaveUnpositionedSheets();

        // The first unplaced sheet registers the project in MyWorlds.list; the count can reach 1
        // again later, but AddToList is called with unique true, so the ID is not added twice.
        if (unpositionedSheets.Count == 1) {
            AddProjectToMyWorldsList(ProjectID());
        }

        OBTEDOR.D.Log("CreateSheetFromGrid("+glyphSheet.sheetID()+") finish");
        return glyphSheet;
    }
    /// <summary>
    /// The GridLocation constructor takes column before row, the reverse of this method's
    /// parameters. An unplaced sheet is moved into the glyph world, dropped from the list, the list
    /// file is rewritten and the sheet is processed into a world sheet; a sheet that is already
    /// placed just gets its origin updated in both worlds.
    /// </summary>
    public void PositionGlyphSheet(int sheetID, int topLeftRow, int topLeftColumn) {
        OBTEDOR.D.Log("PositionGlyphSheet("+sheetID+", "+topLeftRow+", "+topLeftColumn+") start");

        if (glyphWorld == null) {
            glyphWorld = new OBTEDOR.GlyphWorld();
        }
        glyphWorld.SetWorldSaveDelegate(this);
        OBTEDOR.GridLocation origin = new OBTEDOR.GridLocation(topLeftColumn, topLeftRow);
        foreach(OBTEDOR.GlyphSheet sheet in unpositionedSheets) {
            if (sheet.sheetID() == sheetID) {
                glyphWorld.addSheet(sheet, origin);
                // The method returns right after this Remove because continuing the foreach over a
                // changed List would throw on the next step; this early return also skips the
                // finish log.
                unpositionedSheets.Remove(sheet);

                SaveUnpositionedSheets();

                processGlyphSheet(sheet);
                return;
            }
        }

        glyphWorld.positionSheet(sheetID, origin);
        world.updateSheetWithID(sheetID, (ref OBTEDOR.Sheet sheet) => { sheet.origin = origin; });

        OBTEDOR.D.Log("PositionGlyphSheet("+sheetID+", "+topLeftRow+", "+topLeftColumn+") finish");
    }

    /// <summary>
    /// Moves a placed sheet back to the unplaced list and removes its world sheet; IDs not found in
    /// the glyph world are ignored.
    /// </summary>
    public void UnpositionGlyphSheet(int sheetID) {
        OBTEDOR.D.Log("UnpositionGlyphSheet("+sheetID+") start");
        if (glyphWorld != null) {
            OBTEDOR.GlyphSheet targetSheet = glyphWorld.sheetWithID(sheetID);
            if (targetSheet != null) {
                unpositionedSheets.Add(targetSheet);
                glyphWorld.removeSheet(targetSheet);
                world.removeSheetWithID(sheetID);

                SaveUnpositionedSheets();
            }
        }
        OBTEDOR.D.Log("UnpositionGlyphSheet("+sheetID+") finish");
    }
    /// <summary>
    /// A placed sheet is only removed from the glyph world; an unplaced one also loses its
    /// .ppgsheet file and the list file is rewritten. The world sheet is removed in both cases, and
    /// nothing happens when glyphWorld is null, even for unplaced sheets.
    /// </summary>
    public void DeleteGlyphSheet(int sheetID) {
        OBTEDOR.D.Log("DeleteGlyphSheet("+sheetID+") start");
        if (glyphWorld != null) {
            OBTEDOR.GlyphSheet targetGlyphSheet = glyphWorld.sheetWithID(sheetID);
            if (targetGlyphSheet != null) {
                glyphWorld.removeSheet(targetGlyphSheet);
            } else {
                foreach(OBTEDOR.GlyphSheet sheet in unpositionedSheets) {
                    if (sheet.sheetID() == sheetID) {
                        unpositionedSheets.Remove(sheet);
                        DeleteUnpositionedSheet(sheet);

                        SaveUnpositionedSheets();
                        // break is needed because the list was just changed inside its own
                        // foreach.
                        break;
                    }
                }
            }
            world.removeSheetWithID(sheetID, true);
        }
        OBTEDOR.D.Log("DeleteGlyphSheet("+sheetID+") finish");
    }

    /// <summary>
    /// Placed sheets are searched first, then the unplaced list; null when neither holds the ID.
    /// </summary>
    public OBTEDOR.GlyphSheet GlyphSheetWithID(int sheetID) {
        if (glyphWorld != null) {
            OBTEDOR.GlyphSheet result = glyphWorld.sheetWithID(sheetID);
            if (result != null) {
                return result;
            }
        }
        for(int i = 0; i < unpositionedSheets.Count; i++) {
            if (unpositionedSheets[i].sheetID() == sheetID) {
                return unpositionedSheets[i];
            }
        }
        return null;
    }
    /// <summary>
    /// Gives 0 for an unknown sheet ID, so callers cannot tell a missing sheet from a block value
    /// of 0.
    /// </summary>
    public int glyphBlockAt(int sheetID, int column, int row) {
        OBTEDOR.GlyphSheet sheet = GlyphSheetWithID(sheetID);
        if (sheet != null) {
            return sheet.grid().blockAt(column, row);
        } else {
            return 0;
        }
    }

    /// <summary>
    /// False when either ID is null; otherwise an ordinal string comparison.
    /// </summary>
    public bool hasProjectID(string projectID) {
        bool gotIt = false;
        if (projectID != null && UUID != null) {
            if (UUID.Equals(projectID)) {
                gotIt = true;
            }
        }
        return gotIt;
    }

    /// <summary>
    /// Always returns an object, even when meta.json was missing, because the load flag is
    /// discarded here.
    /// </summary>
    public static OBTEDORProjectMetaData MetaDataForProjectID(string projectID) {
        OBTEDORProjectMetaData metaData;
        int loaded = 0;
        metaData = LoadMetaData(projectID, ref loaded);
        return metaData;
    }

    /// <summary>
    /// Falls back to the project ID itself when meta.json could not be read.
    /// </summary>
    public static string TitleForProjectID(string projectID) {
        OBTEDORProjectMetaData metaData;
        int loaded = 0;
        metaData = LoadMetaData(projectID, ref loaded);
        if (loaded > 0) {
            return metaData.worldTitle;
        }

        return projectID;
    }

    /// <summary>
    /// Creates the AllSheetThumbnails folder as a side effect. The .jpg path is used when that file
    /// exists, otherwise the .png path, which may not exist; for name "thumb" and sheet 3 the
    /// result ends in "AllSheetThumbnails/thumb_3.jpg" or "thumb_3.png".
    /// </summary>
    public static string thumbFilePathForMod(string projectID, string name, int sheetID) {
        string baseDir = baseStoragePath() + projectID + "/" + "AllSheetThumbnails";
        if (!Directory.Exists(baseDir)) {
            Directory.CreateDirectory(baseDir);
        }
        string path = baseDir + "/" + name + "_" + sheetID;

        if (File.Exists(path + ".jpg")) {
            path += ".jpg";
        } else {
            path += ".png";
        }
        return path;
    }

    /// <summary>
    /// Same jpg-then-png rule in the Screenshots folder; cols 20 and rows 16 give a file name
    /// ending in "_20x16".
    /// </summary>
    public static string worldImageThumbFilePath(string projectID, string name, int cols, int rows) {
        string baseDir = baseStoragePath() + projectID + "/" + "Screenshots";
        if (!Directory.Exists(baseDir)) {
            Directory.CreateDirectory(baseDir);
        }
        string path = baseDir + "/" + name + "_" + cols + "x" + rows;

        if (File.Exists(path + ".jpg")) {
            path += ".jpg";
        } else {
            path += ".png";
        }
        return path;
    }

    /// <summary>
    /// Uses the same name worldImageThumbFilePath builds for "thumbnail" with 20 by 16, but does
    /// not create the folder.
    /// </summary>
    public static string GetWorldThumb(string projectID) {
        string path = baseStoragePath() + projectID + "/Screenshots";
        path += "/" + "thumbnail_20x16";

        if (File.Exists(path + ".jpg")) {
            path += ".jpg";
        } else {
            path += ".png";
        }
        return path;
    }

    /// <summary>
    /// Same naming rule for "banner" with 20 by 8.
    /// </summary>
    public static string GetWorldBanner(string projectID) {
        string path = baseStoragePath() + projectID + "/Screenshots";
        path += "/" + "banner_20x8";

        if (File.Exists(path + ".jpg")) {
            path += ".jpg";
        } else {
            path += ".png";
        }
        return path;
    }

    /// <summary>
    /// If the stored character theme is 0, it is filled from the world's starting character before
    /// the string is built; that update stays in memory and is not saved here.
    /// </summary>
    public string characterString() {
        if (metaData == null) {
            CreateMetaData();
        }
        string result;
        if (metaData != null) {
            // for backward compatibility!
            if (metaData.worldCharacterTheme == 0) {
                metaData.worldCharacterTheme = (int)world.startingCharacter.theme;
                metaData.worldCharacterChoice = (int)world.startingCharacter.choice;
            }
            result = metaData.CharacterString();
        } else {
            result = OBTEDORProjectMetaData.CharacterStringForChoice(0, 0);
        }
        return result;
    }

    /// <summary>
    /// Returns "Untitled" when metadata or its title is null, without creating metadata.
    /// </summary>
    public string worldTitle() {
        string title = "Untitled";
        if (metaData != null) {
			if (metaData.worldTitle != null) {
	            title = metaData.worldTitle;
			}
        }
        return title;
    }

    /// <summary>
    /// A world counts as local only when its world.ppworld file exists.
    /// </summary>
    public static bool IsWorldAvailableLocally(string worldID) {
        string path = baseStoragePath() + worldID + "/world.ppworld";
        bool exists = File.Exists(path);
        return exists;
    }

    /// <summary>
    /// Builds the folder path with a trailing slash and loads it; null is passed back when loading
    /// fails.
    /// </summary>
    public static OBTEDORProject ProjectWithID(string worldID) {
        string path = baseStoragePath() + worldID + "/";

        OBTEDORProject project = LoadProject(path, worldID);
        if (project != null) {
            project.UUID = worldID;
        }
        return project;
    }

	/// <summary>
	/// Copies the cached list after reloading it from disk; an empty array when the list could not
	/// be loaded.
	/// </summary>
	public static string[] MyLocalProjectIDs() {
		string[] result = null;
		if (LoadMyWorldsList()) {
			result = new string[myWorldsList.Count];
			for (int i = 0; i < myWorldsList.Count; i++) {
				result[i] = myWorldsList[i];
			}
		} else {
			result = new string[0];
		}
		return result;
    }
    public static string[] MyLocalPublishedWorlds() {
		string[] result = null;
		if (LoadMyPublishedWorldsList()) {
			result = new string[myPublishedWorldsList.Count];
			for (int i = 0; i < myPublishedWorldsList.Count; i++) {
				result[i] = myPublishedWorldsList[i];
			}
		} else {
			result = new string[0];
		}
		return result;
    }
    public static string[] DownloadedWorldIDs() {
		string[] result = null;
		if (LoadMyDownloadedWorldsList()) {
			result = new string[myDownloadedWorldsList.Count];
			for (int i = 0; i < myDownloadedWorldsList.Count; i++) {
				result[i] = myDownloadedWorldsList[i];
			}
		} else {
			result = new string[0];
		}
		return result;
    }

    /// <summary>
    /// Adds the ID at most once and writes the whole file.
    /// </summary>
    public static bool AddToDownloadedWorldsList(string worldID) {
        return AddToList(ref myDownloadedWorldsList, myDownloadedWorldsListFileName, worldID, true);
    }

    /// <summary>
    /// The cache is cleared even when the delete throws; File.Delete does not throw for a file that
    /// is missing, so a missing file counts as success.
    /// </summary>
    private static bool DeleteList(ref List<string> theList, string fileName) {
        bool success = true;
        string path = baseStoragePath() + fileName;
        try {
            File.Delete(path);
        } catch {
            success = false;
        }
        if (theList != null) {
            theList.Clear();
        }
        return success;
    }

    /// <summary>
    /// IDs containing '/' are rejected. The folder is deleted only after the ID was removed from
    /// MyWorlds.list; an error during the recursive delete gives false.
    /// </summary>
    public static bool DeleteLocalWorld(string projectID) {
        if (projectID.Contains("/")) {
            return false;
        }
        bool success = RemoveProjectFromMyWorldsList(projectID);
        if (success) {
	        try {
		        string basePath = baseStoragePath() + projectID + "/"; 
		        Directory.Delete(basePath, true);
	        } catch {
	            success = false;
	        }
	    }
        return success;
    }

    /// <summary>
    /// Wrappers below tie each list to its cache field and file name; adds are always unique.
    /// </summary>
    private static bool AddProjectToMyWorldsList(string projectID) {
        bool success = AddToList(ref myWorldsList, myWorldsListFileName, projectID, true);
        return success;
    }
    private static bool AddProjectToMyWorldsList(OBTEDORProject project) {
        return AddProjectToMyWorldsList(project.UUID);
    }
    private static bool RemoveProjectFromMyWorldsList(string uuidString) {
        bool success = RemoveFromList(ref myWorldsList, myWorldsListFileName, uuidString);
        return success;
    }
    private static bool AddWorldToMyPublishedWorldsList(string worldID) {
        bool success = AddToList(ref myPublishedWorldsList, myPublishedWorldsListFileName, worldID, true);
        return success;
    }
    private static bool RemoveWorldFromMyPublishedWorldsList(string worldID) {
        bool success = RemoveFromList(ref myPublishedWorldsList, myPublishedWorldsListFileName, worldID);
        return success;
    }
    private static bool RemoveProjectFromMyWorldsList(OBTEDORProject project) {
        bool success = RemoveProjectFromMyWorldsList(project.UUID);
        return success;
    }

    /// <summary>
    /// No creation callback, so a missing file gives success with an empty list.
    /// </summary>
    private static bool LoadMyDownloadedWorldsList() {
        return LoadList(ref myDownloadedWorldsList, myDownloadedWorldsListFileName, null);
    }
    private static bool LoadMyPublishedWorldsList() {
        return LoadList(ref myPublishedWorldsList, myPublishedWorldsListFileName, null);
    }

    /// <summary>
    /// Ends with '/', so callers append an ID or file name directly.
    /// </summary>
    private static string baseStoragePath() {
        string rootPath = Application.persistentDataPath + "/" + "Worlds/";
        return rootPath;
    }

    /// <summary>
    /// Writes each file entry under outFolder at its stored relative path, creating folders as
    /// needed and skipping directory entries. A SystemException is only logged; setting
    /// IsStreamOwner before Close also closes the FileStream opened above.
    /// </summary>
    private static void Extract(string pathToZipFile, string outFolder) {
        ZipFile zf = null;
        try {
            FileStream fs = File.OpenRead(pathToZipFile);
            zf = new ZipFile(fs);
            foreach (ZipEntry zipEntry in zf) {
                if (!zipEntry.IsFile) {
                    continue;           // Ignore directories
                }
                    String entryFileName = zipEntry.Name;
    
                    byte[] buffer = new byte[4096];
                    Stream zipStream = zf.GetInputStream(zipEntry);
    
                    String fullZipToPath = Path.Combine(outFolder, entryFileName);
                    string directoryName = Path.GetDirectoryName(fullZipToPath);
                    if (directoryName.Length > 0) {
                        Directory.CreateDirectory(directoryName);
                    }

                    using (FileStream streamWriter = File.Create(fullZipToPath)) {
                        ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(zipStream, streamWriter, buffer);
                    }
            }
        } catch (SystemException e) {
            Debug.LogError("Exception extracting file: " + e);
        } finally {
            if (zf != null) {
                zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                zf.Close(); // Ensure we release resources
            }
        }
    }

    /// <summary>
    /// On the first run, when MyWorlds.list is missing, the bundled default world archive is
    /// extracted into the Worlds folder; loading succeeds only if that archive supplies
    /// MyWorlds.list.
    /// </summary>
    private static bool LoadMyWorldsList() {
        bool success = LoadList(ref myWorldsList, myWorldsListFileName, (string directoryPath) => {
            Debug.Log("First time, looking for demo file to place in: " + directoryPath);
            string demoFilePath = OBTEDORNativeInterface.PathToDefaultWorldFile();
            Debug.Log("Demo file should be here: " + demoFilePath);
            if (demoFilePath != null) {
                if (File.Exists(demoFilePath)) {
                    Debug.Log("Found file to extract: " + demoFilePath);
                    Extract(demoFilePath, directoryPath);
                } else {
                    Debug.Log("Demo file does not exist: " + demoFilePath);
                }
            }
        });
        return success;
    }
    /// <summary>
    /// Always replaces outList with a new list. If the file is missing and there is no callback,
    /// the result is true with an empty list; with a callback, the result is false when the
    /// callback did not create the file. Lines are trimmed and blank ones skipped; a read error
    /// keeps the lines read so far and still reports success.
    /// </summary>
    private static bool LoadList(ref List<string> outList, string fileName, CreationCallback creationAction = null) {
        bool success = false;
        bool listExists = true;

        string filePath = baseStoragePath() + fileName;

        outList = new List<string>();

        if (!File.Exists(filePath)) {
            Directory.CreateDirectory(OBTEDORProject.baseStoragePath());
            if (creationAction != null) {
                creationAction(OBTEDORProject.baseStoragePath());
                listExists = File.Exists(filePath);
                if (listExists) {
                    Debug.Log("LoadList creation callback WORKED, YAY!");
                } else {
                    Debug.Log("LoadList creation callback didn't make the file, BOO!");
                }
            } else {
                success = true;
                listExists = false;
            }
        }
        if (listExists) {
            StreamReader sr = new StreamReader(File.OpenRead(filePath));
            try {
                while (!sr.EndOfStream) {
                    string readLine = sr.ReadLine().Trim();
                    if (readLine.Length > 0) {
                        outList.Add(readLine);
                    }
                }
            } catch {
            } finally {
                if (sr != null) {
                    sr.Close();
                }
            }
            success = true;
        }

        return success;
    }
    /// <summary>
    /// Overwrites the whole file, one ID per line in list order; an exception from File.Create is
    /// not caught here.
    /// </summary>
    private static bool SaveList(ref List<string> theList, string fileName) {
        bool success = true;
        string filePath = baseStoragePath() + fileName;

        StreamWriter sw = new StreamWriter(File.Create(filePath));
        if (sw != null) {
            foreach(string line in theList) {
                sw.Write(line);
                sw.WriteLine();
            }
            sw.Close();
        } else {
            success = false;
        }
        return success;
    }

    /// <summary>
    /// Reloads from disk before changing, so the file and cache agree. An ID already present counts
    /// as success without a write, and unique false allows duplicates.
    /// </summary>
    private static bool AddToList(ref List<string> theList, string fileName, string worldID, bool unique = true) {
        bool success = false;
        if (LoadList(ref theList, fileName)) {
            if (!unique || !theList.Contains(worldID)) {
                theList.Add(worldID);
                if (SaveList(ref theList, fileName)) {
                    success = true;
                    Debug.Log("Saved world "+worldID);
                    foreach(string id in theList) {
                        Debug.Log("World ID: "+id);
                    }
                }
            } else {
                success = true;
            }
        }
        return success;
    }

    /// <summary>
    /// Removes every copy of the ID, so duplicates added with unique false are all cleared; the
    /// file is rewritten only when something was removed.
    /// </summary>
    private static bool RemoveFromList(ref List<string> theList, string filePath, string worldID) {
        bool success = false;
        if (LoadList(ref theList, filePath)) {
            bool foundAndRemoved = false;
            while (theList.Contains(worldID)) {
                theList.Remove(worldID);
                foundAndRemoved = true;
            }
            if (foundAndRemoved) {
                if (SaveList(ref theList, filePath)) {
                    success = true;
                }
            } else {
                success = true; // It's already not there, so job done!
            }
        }
        return success;
    }

    public delegate void ProjectMetaDataCallback(ref OBTEDORProjectMetaData metaData);
    /// <summary>
    /// The action gets the field by ref, so it may change or replace the metadata object; the
    /// result is written to meta.json afterwards.
    /// </summary>
    public void ModifyMetaData(ProjectMetaDataCallback action) {
        if (metaData == null) {
            CreateMetaData();
        }
        if (metaData != null) {
            action(ref metaData);
            SaveMetaData();
        }
    }

    /// <summary>
    /// Passes the action straight to the world's own enumeration, unlike EnumerateAllSheets above,
    /// which goes through getAllSheets and local copies.
    /// </summary>
    public void EnumerateAllWorldSheets(OBTEDOR.World.SheetCallback action) {
        world.EnumerateAllSheets(action);
    }

    /// <summary>
    /// Changes the title in memory only; WorldWasUnpublished calls SaveProject afterwards to write
    /// it.
    /// </summary>
    public bool SetWorldTitle(string worldTitle) {
        if (metaData == null) {
            CreateMetaData();
        }
        if (metaData == null) {
            return false;
        } else {
            metaData.worldTitle = worldTitle;
        }
        return true;
    }
    public bool SaveProjectToMyWorlds() {
        return AddProjectToMyWorldsList(this);
    }
    /// <summary>
    /// Same steps as DeleteLocalWorld for this instance's UUID, without the '/' check.
    /// </summary>
    public bool DeleteProject() {
        bool success = RemoveProjectFromMyWorldsList(this);
        if (success) {
	        try {
		        string basePath = baseStoragePath() + UUID + "/"; 
		        Directory.Delete(basePath, true);
	        } catch {
	            success = false;
	        }
	    }
        return success;
    }

		/// <summary>
		/// Removes the project from MyWorlds.list, renames its folder to the published world ID,
		/// then adds that ID to the published list, in that order.
		/// </summary>
		public static void ProjectWasPublishedAsWorld(string projectID, string worldID) {
			string rootPath = baseStoragePath();
			string fromPath = rootPath + projectID;
			string toPath = rootPath + worldID;
			Debug.Log("FROM -> "+fromPath);
			Debug.Log("TO -> "+toPath);
			RemoveProjectFromMyWorldsList(projectID);
			Directory.Move(fromPath, toPath);
			AddWorldToMyPublishedWorldsList(worldID);
		}

    /// <summary>
    /// Gives the unpublished world a new local UUID and folder, loads it, sets the title, saves so
    /// meta.json holds the title, and registers it in MyWorlds.list.
    /// </summary>
    public static void WorldWasUnpublished(string worldID, string worldTitle) {
        string newUUID = OBTEDOR.Utilities.CreateUUID();
        string rootPath = baseStoragePath();
        string fromPath = rootPath + "/" + worldID;
        string toPath = rootPath + "/" + newUUID;

        RemoveWorldFromMyPublishedWorldsList(worldID);
        Directory.Move(fromPath, toPath);
        OBTEDORProject project = ProjectWithID(newUUID);
        project.SetWorldTitle(worldTitle);
        project.SaveProject();

        AddProjectToMyWorldsList(newUUID);
    }

    /// <summary>
    /// The new metadata is not written; callers that need it on disk call SaveMetaData.
    /// </summary>
    private void CreateMetaData() {
        metaData = new OBTEDORProjectMetaData();
        metaData.projectID = UUID;
        metaData.worldCharacterTheme = (int)world.startingCharacter.theme;
        metaData.worldCharacterChoice = (int)world.startingCharacter.choice;
    }
    /// <summary>
    /// Keeps the stored character in step with the world before each full save.
    /// </summary>
    private void RefreshMetaData() {
        metaData.worldCharacterTheme = (int)world.startingCharacter.theme;
        metaData.worldCharacterChoice = (int)world.startingCharacter.choice;
    }

    /// <summary>
    /// The reader and writer methods below all return null after logging when the file cannot be
    /// opened or created; callers must check for null and close what they get.
    /// </summary>
    public BinaryReader readerForGlyphWorld() {
        BinaryReader reader = null;
        string projectPath = baseStoragePath() + UUID;
        string filePath = projectPath  + "/" + "glyphs.ppgworld";

        try {
            reader = new BinaryReader(File.OpenRead(filePath));
        } catch (Exception e) {
            Debug.Log("Could not open ("+filePath+"): " + e);
        }
        return reader;
    }
    public BinaryReader readerForGlyphSheet(int sheetID) {
        BinaryReader reader = null;
        string projectPath = baseStoragePath() + UUID;
        string filePath = projectPath  + "/" + sheetID + ".ppgsheet";

        try {
            reader = new BinaryReader(File.OpenRead(filePath));
        } catch (Exception e) {
            Debug.Log("Could not open ("+filePath+"): " + e);
        }
        return reader;
    }

    public BinaryWriter writerForGlyphWorld(OBTEDOR.GlyphWorld theWorld) {
        BinaryWriter writer = null;
        string projectPath = baseStoragePath() + UUID;
        string filePath = projectPath  + "/" + "glyphs.ppgworld";

        try {
            writer = new BinaryWriter(File.Create(filePath));
        } catch (Exception e) {
            Debug.LogError("Could not create ("+filePath+"): " + e);
        }
        return writer;
    }

    /// <summary>
    /// Glyph sheets are stored by numeric sheet ID, while world sheets use the sheet's UUID and the
    /// .ppsheet extension.
    /// </summary>
    public BinaryWriter writerForGlyphSheet(OBTEDOR.GlyphSheet theSheet) {
        BinaryWriter writer = null;
        string projectPath = baseStoragePath() + UUID;
        int sheetID = theSheet.sheetID();
        string filePath = projectPath  + "/" + sheetID + ".ppgsheet";

        try {
            writer = new BinaryWriter(File.Create(filePath));
        } catch (Exception e) {
            Debug.LogError("Could not create ("+filePath+"): " + e);
        }
        return writer;
    }

    public bool deleteGlyphSheetFile(OBTEDOR.GlyphSheet theSheet) {
        bool result = true;
        string projectPath = baseStoragePath() + UUID;
        int sheetID = theSheet.sheetID();
        string filePath = projectPath  + "/" + sheetID + ".ppgsheet";
        result = deleteFilePath(filePath);
        return result;
    }
    public bool deleteGlyphWorldFile(OBTEDOR.GlyphWorld theWorld) {
        bool result = true;
        string projectPath = baseStoragePath() + UUID;
        string filePath = projectPath  + "/" + "glyphs.ppgworld";
        result = deleteFilePath(filePath);
        return result;
    }

    public BinaryReader readerForWorld(OBTEDOR.World theWorld) {
        BinaryReader reader = null;
        string projectPath = baseStoragePath() + UUID;
        string filePath = projectPath  + "/" + "world.ppworld";

        try {
            reader = new BinaryReader(File.OpenRead(filePath));
        } catch (Exception e) {
            Debug.Log("Could not open ("+filePath+"): " + e);
        }
        Debug.Log("No world file");
        return reader;
    }

    public BinaryReader readerForWorldSheet(OBTEDOR.World theWorld, string sheetUUID) {
        BinaryReader reader = null;
        string projectPath = baseStoragePath() + UUID;
        string filePath = projectPath  + "/" + sheetUUID + ".ppsheet";

        try {
            reader = new BinaryReader(File.OpenRead(filePath));
        } catch (Exception e) {
            Debug.Log("Could not open ("+filePath+"): " + e);
        }
        return reader;
    }

    /// <summary>
    /// A missing file counts as success; only an exception gives false.
    /// </summary>
    private static bool deleteFilePath(string filePath) {
        bool result = true;
        try {
            if (File.Exists(filePath)) {
                File.Delete(filePath);
            }
        } catch {
            result = false;
        }
        return result;
    }

    public bool deleteWorldFile(OBTEDOR.World theWorld) {
        bool result = true;
        string projectPath = baseStoragePath() + UUID;
        string filePath = projectPath  + "/" + "world.ppworld";
        result = deleteFilePath(filePath);
        return result;
    }
    public bool deleteWorldSheetFile(OBTEDOR.World theWorld, OBTEDOR.Sheet theSheet) {
        bool result = true;
        string projectPath = baseStoragePath() + UUID;
        string sheetUUID = theSheet.sheetUUID();
        string filePath = projectPath  + "/" + sheetUUID + ".ppsheet";
        result = deleteFilePath(filePath);
        return result;
    }

    public BinaryWriter writerForWorld(OBTEDOR.World theWorld) {
        BinaryWriter writer = null;
        string projectPath = baseStoragePath() + UUID;
        string filePath = projectPath  + "/" + "world.ppworld";

        try {
            writer = new BinaryWriter(File.Create(filePath));
        } catch (Exception e) {
            Debug.LogError("Could not create ("+filePath+"): " + e);
        }
        return writer;
    }

    public BinaryWriter writerForWorldSheet(OBTEDOR.World theWorld, OBTEDOR.Sheet theSheet) {
        BinaryWriter writer = null;
        string projectPath = baseStoragePath() + UUID;
        string sheetUUID = theSheet.sheetUUID();
        string filePath = projectPath  + "/" + sheetUUID + ".ppsheet";

        try {
            writer = new BinaryWriter(File.Create(filePath));
        } catch (Exception e) {
            Debug.LogError("Could not create ("+filePath+"): " + e);
        }
        return writer;
    }

    /// <summary>
    /// metaData must be non-null; every caller creates it first.
    /// </summary>
    private bool SaveMetaData() {
        bool success = true;
        string projectPath = baseStoragePath() + UUID;
        string filePath = projectPath + "/" + "meta.json";

        success = metaData.SaveToFile(filePath);
        return success;
    }
    /// <summary>
    /// Order: folder, glyph world, world, unplaced list, then metadata, so later files have a
    /// folder to go into. Empty glyph worlds and worlds are skipped, and the result is false only
    /// when the folder cannot be created.
    /// </summary>
    private bool doLocalSave() {
        bool success = true;
        string projectPath = baseStoragePath() + UUID;

        try {
            Directory.CreateDirectory(projectPath);
        } catch (Exception e) {
            Debug.LogError("Could not create project directory: " + e);
            success = false;
        }
        if (success == false) {
            return false;
        }

        if (glyphWorld != null && !glyphWorld.isEmpty()) {
            glyphWorld.Save();
        } else {
            Debug.Log("No glyphs to save for this project (" + UUID + ")");
        }

        if (!world.isEmpty()) {
            world.Save(false);
        } else {
            Debug.Log("No world data to save for this project (" + UUID + ")");
        }

        if (unpositionedSheets != null) {
            SaveUnpositionedSheets();
        } else {
            Debug.Log("No unpositioned sheets to save for this project (" + UUID + ")");
        }

        if (metaData == null) {
            CreateMetaData();
        } else {
            RefreshMetaData();
        }
        if (metaData != null) {
            SaveMetaData();
        } else {
            Debug.Log("No meta data to save for this project (" + UUID + ")");
        }
        return success;
    }
    /// <summary>
    /// Errors, including a missing file, are ignored.
    /// </summary>
    private void DeleteUnpositionedSheet(OBTEDOR.GlyphSheet sheet) {
        string projectPath = baseStoragePath() + UUID;
        string filePath = projectPath + "/" + sheet.sheetID() + ".ppgsheet";
        try {
            File.Delete(filePath);
        } catch (Exception) {

        }
    }
    /// <summary>
    /// Format: an Int32 count followed by one Int32 sheet ID per unplaced sheet, little-endian as
    /// BinaryWriter always writes; sheets 5 and 9 give 12 bytes holding 2, 5, 9. LoadProject reads
    /// the same layout.
    /// </summary>
    private void SaveUnpositionedSheets() {
        BinaryWriter writer = null;
        string projectPath = baseStoragePath() + UUID;
        string filePath = projectPath  + "/" + "unpositioned.ppgsheets";

        try {
            writer = new BinaryWriter(File.Create(filePath));
        } catch (Exception e) {
            Debug.LogError("Could not create ("+filePath+"): " + e);
        }
        if (writer != null) {
            int count = unpositionedSheets.Count;
            writer.Write(count);
            foreach (OBTEDOR.GlyphSheet sheet in unpositionedSheets) {
                int sheetID = sheet.sheetID();
                writer.Write(sheetID);
            }
            writer.Close();
        }
    }

    /// <summary>
    /// Saves synchronously and reports at once; the callback is kept so ImagesCreatedInBackground
    /// can report again later.
    /// </summary>
    public void SaveProjectInBackground(OBTEDORProjectBackgroundSave callback) {
        saveInBackgroundCallback = callback;
        bool success = doLocalSave();
        callback.didFinishSave(success);
    }

    /// <summary>
    /// Requires an earlier SaveProjectInBackground, which set the callback.
    /// </summary>
    public void ImagesCreatedInBackground(bool successful) {
        saveInBackgroundCallback.didFinishSave(successful);
    }

    public bool SaveProject() {
        bool success = doLocalSave();
        return success;
    }

    /// <summary>
    /// Starts from the ID-only constructor, then replaces the glyph world and world with loading
    /// versions; if either throws, the earlier value stays (null glyph world, empty world). A
    /// missing unplaced list is caught by the outer try, while a list that cannot be read back
    /// returns null.
    /// </summary>
    public static OBTEDORProject LoadProject(string projectFolderPath, string projectID) {
        OBTEDORProject project = new OBTEDORProject(projectID);

        try {
            project.glyphWorld = new OBTEDOR.GlyphWorld(project);
        } catch {
        }
        try {
            project.world = new OBTEDOR.World(project);
        } catch {
        }
        // May or may not have unpositioned sheets!
        try {
            string unpositionedPath = projectFolderPath + "/" + "unpositioned.ppgsheets";
            BinaryReader reader = new BinaryReader(File.OpenRead(unpositionedPath));
            try {
                int count = reader.ReadInt32();
                if (count > 0) {
                    project.unpositionedSheets = new List<OBTEDOR.GlyphSheet>(count);
                    for(int i=0; i<count; i++) {
                        int unpositionedID = reader.ReadInt32();
                        string sheetPath = projectFolderPath + "/" + unpositionedID + ".ppgsheet";
                        OBTEDOR.GlyphSheet glyphSheet = new OBTEDOR.GlyphSheet(sheetPath);
                        if (glyphSheet != null) {
                            // Each reloaded sheet gets this project as its save delegate so later
                            // saves write into this project's folder.
                            glyphSheet.SetSaveDelegate(project);
                            project.unpositionedSheets.Add(glyphSheet);
                        }
                    }
                } else {
                    project.unpositionedSheets = new List<OBTEDOR.GlyphSheet>();
                }
            } catch {
                return null;
            } finally {
                if (reader != null) {
                    reader.Close();
                }
            }
        } catch {
        }

        int loaded = 0;
        project.metaData = LoadMetaData(projectID, ref loaded);
        if (loaded < 0) {
            return null;
        }
        return project;
    }
    /// <summary>
    /// loaded is 1 when meta.json was read and 0 otherwise. The metadata object is read from the
    /// path with its projectID overwritten.
    /// </summary>
    public static OBTEDORProjectMetaData LoadMetaData(string projectID, ref int loaded) {
        string path = baseStoragePath() + projectID + "/" + "meta.json";

        OBTEDORProjectMetaData metaData = new OBTEDORProjectMetaData(){projectID = projectID};
        loaded = metaData.LoadFromFile(path) ? 1 : 0;
        return metaData;
    }
    /// <summary>
    /// The new project has a fresh UUID and is saved at once.
    /// </summary>
    public static OBTEDORProject EmptyProject() {
        OBTEDORProject aProject = new OBTEDORProject();
        return aProject;
    }
    /// <summary>
    /// Empty only when the glyph world is absent or empty, no sheets are unplaced and the world is
    /// empty; unpositionedSheets must be non-null here.
    /// </summary>
    public bool isEmpty() {
        if ((glyphWorld != null && !glyphWorld.isEmpty()) || unpositionedSheets.Count > 0 || !world.isEmpty()) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The mode is applied only when this call creates the glyph world and the mode is not UNKNOWN.
    /// The tested flag is cleared before the glyphs change.
    /// </summary>
    public void setGlyphsForSheet(OBTEDOR.GlyphGrid glyphs, OBTEDOR.SheetMode sheetMode, int sheetID) {
        if (glyphWorld == null) {
            glyphWorld = new OBTEDOR.GlyphWorld();
            glyphWorld.SetWorldSaveDelegate(this);
            if (sheetMode != OBTEDOR.SheetMode.UNKNOWN) {
                glyphWorld.setSheetMode(sheetMode);
            }
        }
        resetUserTestedWorld();
        glyphWorld.setGlyphsForSheetID(glyphs, sheetMode, sheetID);

        // Rebuilds the world sheet from the new glyphs, which may clear the tested flag a second
        // time.
        processGlyphsForSheet(sheetID);
    }

    /// <summary>
    /// Builds a fresh empty world sheet sized like the glyph sheet, tags it with the sheet ID and
    /// the world as save delegate, and stores it only when ProcessGlyphs reports a change; the
    /// result is then what world.updateSheet returns.
    /// </summary>
    private bool processGlyphSheet(OBTEDOR.GlyphSheet glyphSheet) {
        bool changed = false;
        OBTEDOR.Sheet data = new OBTEDOR.Sheet(glyphSheet.size().columns, glyphSheet.size().rows, OBTEDOR.Tile.Empty); 

        data.sheetID = glyphSheet.sheetID();
        data.sheetSaveDelegate = world;
        changed = OBTEDORProcessing.ProcessGlyphs(glyphSheet, ref data);
        if (changed) {
            changed = world.updateSheet(data);
        }
        return changed;
    }

    /// <summary>
    /// Works only for sheets placed in the glyph world. The world sheet is read before and after
    /// processing, and the tested flag is cleared only when they compare different.
    /// </summary>
    public bool processGlyphsForSheet(int sheetID) {
        bool changed = false;

        if (glyphWorld != null) {
            OBTEDOR.Sheet originalSheet = world.sheetWithID(sheetID);
            OBTEDOR.GlyphSheet glyphSheet = glyphWorld.sheetWithID(sheetID);
            if (glyphSheet != null) {
               
                changed = processGlyphSheet(glyphSheet);

                if (changed) {
                    OBTEDOR.Sheet newSheet = world.sheetWithID(sheetID);
                    if (!originalSheet.Compare(newSheet)) {
                        resetUserTestedWorld();
                    }
                }
            }
        }
        return changed;
    }

    /// <summary>
    /// For a placed sheet, the stored world sheet is returned only when processing reported a
    /// change. An unplaced sheet is processed into a temporary sheet that is returned without being
    /// stored, and a default Sheet comes back when neither case applies.
    /// </summary>
    public OBTEDOR.Sheet sheetFromGlyphSheetWithID(int sheetID) {
        bool success = processGlyphsForSheet(sheetID);
        if (success) {
            return world.sheetWithID(sheetID);
        } 

        if (unpositionedSheets != null) {
            for(int i = 0; i < unpositionedSheets.Count; i++) {
                if (unpositionedSheets[i].sheetID() == sheetID) {
                    OBTEDOR.Sheet data = new OBTEDOR.Sheet(unpositionedSheets[i].size().columns, unpositionedSheets[i].size().rows, OBTEDOR.Tile.Empty); 
                    data.sheetID = unpositionedSheets[i].sheetID();
                    success = OBTEDORProcessing.ProcessGlyphs(unpositionedSheets[i], ref data);
                    if (success) {
                        return data;
                    }
                }
            }
        }
        return new OBTEDOR.Sheet();
    }

    // Destructor
    ~OBTEDORProject() {
        glyphWorld = null;
        unpositionedSheets = null;
        world = new OBTEDOR.World(true);
    }

    /// <summary>
    /// Loads the project with the given ID, resets it to an empty world, adds an empty 20 by 20
    /// glyph grid as sheet 1, then stores world sheet 1 with a waving snail at column 3, row 3,
    /// saves and registers the project.
    /// </summary>
    public static void createTestProject(string id) {
        OBTEDORProject project = OBTEDORProject.ProjectWithID(id);

        project.world = new OBTEDOR.World(true);
        project.world.SetWorldSaveDelegate(project);
        project.SaveProject();

        project.glyphWorld = new OBTEDOR.GlyphWorld();
        project.glyphWorld.SetWorldSaveDelegate(project);
            
        OBTEDOR.GlyphGrid testGrid = new OBTEDOR.GlyphGrid(20,20);
        project.setGlyphsForSheet(testGrid, OBTEDOR.SheetMode.Glyph, 1);

        OBTEDOR.Sheet newSheet;

        newSheet = new OBTEDOR.Sheet(20, 20);
        newSheet.sheetID = 1;

        newSheet.stillFeatures.wavingSnail.present = OBTEDOR.Present.PRESENT;
        newSheet.stillFeatures.wavingSnail.location.column = 3;
        newSheet.stillFeatures.wavingSnail.location.row = 3;

        project.world.addSheet(newSheet);
    
        project.SaveProject();
        project.SaveProjectToMyWorlds();
    }

    public void PrintPortals() {
        world.PrintPortals();
    }
    /// <summary>
    /// Changing a portal's destination clears the tested flag, because a different route needs a
    /// new play-through.
    /// </summary>
    public void SetDestinationForPortalWithID(OBTEDOR.WorldPortalID portalID, OBTEDOR.WorldPortalID destinationPortalID) {
        world.setDestinationForPortalWithID(portalID, destinationPortalID);
        resetUserTestedWorld();
    }
    public List<OBTEDOR.WorldPortalID> sourcePortalsForPortalWithID(OBTEDOR.WorldPortalID portalID) {
        return world.sourcePortalsForPortalWithID(portalID);
    }
    public OBTEDOR.WorldPortalID destinationForPortalWithID(OBTEDOR.WorldPortalID portalID) {
        return world.destinationForPortalWithID(portalID);
    }
}
