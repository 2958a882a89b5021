/*
 * Exercises the level-building path, from an empty project saved to disk through capture, sheet
 * creation, placing, editing and mode switching. A glyph grid is captured through the native
 * bridge or built by hand, turned into a sheet, placed, moved, edited, converted between Stamp and
 * Glyph mode, and deleted, and the built tiles are checked at each step. GroundStrip and Process
 * supply the usual inputs: a 6x5 grid with ground along its bottom row, and a Sheet built straight
 * from a GlyphSheet without any project. File checks build paths under the Worlds folder.
 */
using System;
using System.IO;
using OBTEDOR;
using UnityEngine;
using Xunit;

/// <summary>Jobs L1-L6: a project is made, a sheet captured, made, placed, edited and re-moded.</summary>
public class LevelBuildingTests : Scene
{
    /// <summary>
    /// Values written into grid blocks. Top, Bottom, Left and Right are combined with | as edge
    /// flags in glyph mode, as in Top | Bottom | Left for the left end of a strip.
    /// </summary>
    const int GroundStamp = 4080, LavaStamp = 4032, PlatformStamp = 4064, Checkpoint = 224, Top = 4, Bottom = 8, Left = 1, Right = 2;

    /// <summary>
    /// A project's files live under Worlds + ProjectID() + "/", so the file checks below build
    /// their paths from this root.
    /// </summary>
    static string Worlds { get { return Application.persistentDataPath + "/Worlds/"; } }

    /// <summary>
    /// Six columns by five rows with GroundStamp in every column of row 4, the bottom row. Built
    /// into tiles, it gives a left cap at column 0 and horizontal ground in the middle.
    /// </summary>
    static GlyphGrid GroundStrip()
    {
        GlyphGrid grid = new GlyphGrid(6, 5);
        for (int c = 0; c < 6; c++) grid.stampInsideBlockAt(c, 4, GroundStamp);
        return grid;
    }

    /// <summary>
    /// Builds tiles without a project. The grid is wrapped in a GlyphSheet with 7 as its third
    /// argument and handed to ProcessGlyphs, which fills the Sheet passed by ref.
    /// </summary>
    static Sheet Process(GlyphGrid grid, SheetMode mode)
    {
        Sheet sheet = new Sheet();
        OBTEDORProcessing.ProcessGlyphs(new GlyphSheet(grid, mode, 7), ref sheet);
        return sheet;
    }

    [Fact]
    public void EmptyProjectIsSavedWithItsMetaData()
    {
        OBTEDORProject project = OBTEDORProject.EmptyProject();
        // EmptyProject has already written meta.json when it returns, with no explicit save.
        Assert.True(File.Exists(Worlds + project.ProjectID() + "/meta.json"));
    }

    [Fact]
    public void EditorCaptureDeliversTheFaceGridAfterOneSecond()
    {
        // The capture goes through an OBTEDORNativeInterface component, so one is put in the scene
        // before the request.
        new GameObject("bridge").AddComponent<OBTEDORNativeInterface>();
        OBTEDORProject project = new OBTEDORProject(false);
        GlyphGrid captured = null;
        project.CaptureSheetGrid(default(SheetType), grid => captured = grid);
        // For 49 frames the callback has not run, and the 50th frame delivers the grid. The test
        // name ties this to one second.
        Host.RunFrames(49);
        Assert.Null(captured);
        Host.RunFrames(1);
        // The editor capture gives a 20-column grid whose block at (4,4), masked with 4080, is
        // 144, the value ProjectTests names Plus.
        Assert.Equal(20, captured.columns());
        Assert.Equal(144, captured.blockAt(4, 4) & 4080);
    }

    [Fact]
    public void CaptureThatIsNotAGridGivesNull()
    {
        OBTEDORNativeInterface bridge = new GameObject("bridge").AddComponent<OBTEDORNativeInterface>();
        // Seeded with a non-null grid, so the null assertion proves the callback ran and passed
        // null rather than never running.
        GlyphGrid captured = new GlyphGrid(1, 1);
        new OBTEDORProject(false).CaptureSheetGrid(default(SheetType), grid => captured = grid);
        // A single base64-encoded byte is not a grid. The completion hands the callback null, and
        // gridFromBytes on the same byte returns a grid that reports invalid rather than throwing.
        bridge.HANU__glyphCaptureCompleted(Convert.ToBase64String(new byte[] { 1 }));
        Assert.Null(captured);
        Assert.True(GlyphGrid.gridFromBytes(new byte[] { 1 }).isInvalid());
    }

    [Fact]
    public void SheetFromGridIsUnpositionedSavedAndListed()
    {
        OBTEDORProject project = OBTEDORProject.EmptyProject();
        // A new sheet is unpositioned. It is counted in the project and saved as <ID>.ppgsheet,
        // but it is not among the positioned sheets.
        GlyphSheet sheet = project.CreateSheetFromGrid(GroundStrip(), SheetMode.Stamp);
        Assert.Equal(1, project.NumberOfSheetsInProject());
        Assert.Equal(0, project.numberOfPositionedSheets());
        Assert.True(File.Exists(Worlds + project.ProjectID() + "/" + sheet.sheetID() + ".ppgsheet"));
        Assert.Contains(project.ProjectID(), OBTEDORProject.MyLocalProjectIDs());
        // Assert.Same shows that the lookup returns the very object CreateSheetFromGrid gave back.
        Assert.Same(sheet, project.GlyphSheetWithID(sheet.sheetID()));
        Assert.Equal(GroundStamp, project.glyphBlockAt(sheet.sheetID(), 0, 4) & 4080);
        // An unknown sheet ID reads as 0 instead of failing.
        Assert.Equal(0, project.glyphBlockAt(sheet.sheetID() + 1, 0, 4));
        int unpositioned = 0;
        project.EnumerateUnpositionedSheets(s => unpositioned++);
        Assert.Equal(1, unpositioned);
        // A 6x5 sheet at (-1,-1) covers columns -1 to 4 and rows -1 to 3.
        Assert.True(sheet.containsLocation(new GridLocation(4, 3)));
        // Column 5 and row 4 are each one past the sheet's edge.
        Assert.False(sheet.containsLocation(new GridLocation(5, 3)));
        Assert.False(sheet.containsLocation(new GridLocation(4, 4)));
    }

    [Fact]
    public void PlacedSheetIsBuiltIntoTilesAtItsRowAndColumn()
    {
        OBTEDORProject project = OBTEDORProject.EmptyProject();
        // The project mode is set to Stamp to match the sheet's mode before it is placed.
        project.setSheetMode(SheetMode.Stamp);
        int id = project.CreateSheetFromGrid(GroundStrip(), SheetMode.Stamp).sheetID();
        // Arguments are row, then column. (0, 20) gives origin row 0 and column 20, and the later
        // (20, 0) moves it to row 20.
        project.PositionGlyphSheet(id, 0, 20);

        Sheet sheet = project.SheetWithID(id);
        Assert.Equal(20, sheet.origin.column);
        Assert.Equal(0, sheet.origin.row);
        // Tile coordinates are local to the sheet. (0,4) is the strip's left end, (2,4) is its
        // middle, and (2,2) above the ground stays empty.
        Assert.Equal(Tile.Ground_LeftCap, sheet.TileAtColumnRow(0, 4));
        Assert.Equal(Tile.Ground_Horizontal, sheet.TileAtColumnRow(2, 4));
        Assert.Equal(Tile.Empty, sheet.TileAtColumnRow(2, 2));
        Assert.Equal(new[] { id }, project.getAllSheetIDs().ToArray());
        Assert.Equal(1, project.numberOfPositionedSheets());

        project.PositionGlyphSheet(id, 20, 0);
        Assert.Equal(20, project.SheetWithID(id).origin.row);

        // Unpositioning drops the sheet from the positioned count. sheetFromGlyphSheetWithID can
        // still build its tiles from the glyphs.
        project.UnpositionGlyphSheet(id);
        Assert.Equal(0, project.numberOfPositionedSheets());
        Assert.Equal(Tile.Ground_LeftCap, project.sheetFromGlyphSheetWithID(id).TileAtColumnRow(0, 4));
        // The sheet is placed again before deletion, so DeleteGlyphSheet is checked on a
        // positioned sheet and must empty both the count and the ID list.
        project.PositionGlyphSheet(id, 0, 0);
        project.DeleteGlyphSheet(id);
        Assert.Equal(0, project.NumberOfSheetsInProject());
        Assert.Empty(project.getAllSheetIDs());
    }

    [Fact]
    public void SheetAddedToAReopenedProjectIsBuilt()
    {
        // The project is reopened from disk by ID before the sheet is added, so building is
        // checked on a loaded project.
        OBTEDORProject project = OBTEDORProject.ProjectWithID(OBTEDORProject.EmptyProject().ProjectID());
        int id = project.CreateSheetFromGrid(GroundStrip(), SheetMode.Stamp).sheetID();
        project.PositionGlyphSheet(id, 0, 0);
        Assert.Equal(Tile.Ground_LeftCap, project.SheetWithID(id).TileAtColumnRow(0, 4));

        // A placed sheet whose glyph file is gone still moves, and the mode still switches.
        project.SaveProject();
        // The file is removed only after SaveProject, so the reopened project knows the sheet's
        // placement but has no glyph file for it.
        File.Delete(Worlds + project.ProjectID() + "/" + id + ".ppgsheet");
        OBTEDORProject reopened = OBTEDORProject.ProjectWithID(project.ProjectID());
        reopened.PositionGlyphSheet(id, 20, 0);
        Assert.Equal(20, reopened.SheetWithID(id).origin.row);
        reopened.setSheetMode(SheetMode.Glyph);
    }

    [Fact]
    public void SheetsOfOtherHeightsAboveAndBelowAreNeighbours()
    {
        OBTEDORProject project = OBTEDORProject.EmptyProject();
        // Both sheets sit at column 0. The upper sheet is placed at row 10 with height 10, so it
        // covers rows 10 to 19. The lower sheet starts at row 20, so the two touch despite their
        // different heights.
        int lower = project.CreateSheetFromGrid(new GlyphGrid(20, 20), SheetMode.Stamp).sheetID();
        int upper = project.CreateSheetFromGrid(new GlyphGrid(20, 10), SheetMode.Stamp).sheetID();
        project.PositionGlyphSheet(lower, 20, 0);
        project.PositionGlyphSheet(upper, 10, 0);
        int found = -1;
        // The callback receives each neighbour by ref. With one neighbour on each side, the last
        // ID written to found is that neighbour.
        project.EnumerateSheetsNeighboringSheet(project.SheetWithID(lower), (ref Sheet s) => found = s.sheetID);
        Assert.Equal(upper, found);
        project.EnumerateSheetsNeighboringSheet(project.SheetWithID(upper), (ref Sheet s) => found = s.sheetID);
        Assert.Equal(lower, found);
    }

    [Fact]
    public void EditedGlyphsRebuildThePlacedSheet()
    {
        OBTEDORProject project = OBTEDORProject.EmptyProject();
        project.setSheetMode(SheetMode.Stamp);
        int id = project.CreateSheetFromGrid(GroundStrip(), SheetMode.Stamp).sheetID();
        project.PositionGlyphSheet(id, 0, 0);

        // Erasing the stamp at column 5 shortens the strip, and the placed sheet is rebuilt.
        // Column 4 turns from horizontal ground into a right cap, and column 5 becomes empty.
        // ModifyGlyphSheetWithID must also return true.
        Assert.True(project.ModifyGlyphSheetWithID(id, sheet => sheet.grid().stampMode_EraseBlockAt(5, 4)));
        Assert.Equal(Tile.Ground_RightCap, project.SheetWithID(id).TileAtColumnRow(4, 4));
        Assert.Equal(Tile.Empty, project.SheetWithID(id).TileAtColumnRow(5, 4));

        // The whole grid is replaced with a strip plus one block at (2,3). After the rebuild
        // through setGlyphsForSheet, that block carries a top cap.
        GlyphGrid redrawn = GroundStrip();
        redrawn.stampInsideBlockAt(2, 3, GroundStamp);
        project.setGlyphsForSheet(redrawn, SheetMode.Stamp, id);
        Assert.Equal(Tile.Ground_TopCap, project.SheetWithID(id).TileAtColumnRow(2, 3));
    }

    [Fact]
    public void SwitchingModeConvertsTheSheetsGlyphs()
    {
        OBTEDORProject project = OBTEDORProject.EmptyProject();
        project.setSheetMode(SheetMode.Stamp);
        int id = project.CreateSheetFromGrid(GroundStrip(), SheetMode.Stamp).sheetID();
        // Switching to Glyph converts the stored stamps into edge flags. The strip's left end gets
        // Top | Bottom | Left but no Right, since column 1 continues the strip.
        Assert.True(project.setSheetMode(SheetMode.Glyph));
        Assert.Equal(Top | Bottom | Left, project.glyphBlockAt(id, 0, 4));
        project.SaveProject();
        // The converted glyphs are still there after a save and reopen.
        Assert.Equal(Top | Bottom | Left, OBTEDORProject.ProjectWithID(project.ProjectID()).glyphBlockAt(id, 0, 4));
        // Setting the mode already in force returns false. Switching back returns true and
        // restores GroundStamp in the masked bits.
        Assert.False(project.setSheetMode(SheetMode.Glyph));
        Assert.True(project.setSheetMode(SheetMode.Stamp));
        Assert.Equal(GroundStamp, project.glyphBlockAt(id, 0, 4) & 4080);
    }

    [Fact]
    public void LavaAndCornerQuestionsAnswerForBothModes()
    {
        // Lava overwrites the ground stamps at (0,4) and (1,4), so the count is 2. The plain strip
        // counts 0 lava.
        GlyphGrid stamp = GroundStrip();
        stamp.stampInsideBlockAt(0, 4, LavaStamp);
        stamp.stampInsideBlockAt(1, 4, LavaStamp);
        Assert.Equal(2, OBTEDORProcessing.lavaCountForStampModeSheet(stamp));
        Assert.False(OBTEDORProcessing.topLeftCornerOfStampModeSheetWouldBeGround(stamp));
        Assert.Equal(0, OBTEDORProcessing.lavaCountForStampModeSheet(GroundStrip()));
        // Lone lava stamps beside a lava column give a fireball; the quick count sees it as the full build does.
        GlyphGrid fireball = new GlyphGrid(3, 4);
        fireball.stampInsideBlockAt(0, 0, LavaStamp);
        fireball.stampInsideBlockAt(1, 1, LavaStamp);
        fireball.stampInsideBlockAt(0, 2, LavaStamp);
        fireball.stampInsideBlockAt(0, 3, LavaStamp);
        Assert.Equal(Process(new GlyphGrid(fireball), SheetMode.Stamp).lavaCount(), OBTEDORProcessing.lavaCountForStampModeSheet(fireball));
    }

    [Fact]
    public void GlyphOutlineOnTheBottomRowIsGround()
    {
        GlyphGrid glyphs = new GlyphGrid(6, 5);
        // In glyph mode each bottom-row cell carries only a Top edge. The build still makes it
        // horizontal ground, and the row above stays empty.
        for (int c = 0; c < 6; c++) glyphs.addEdgeAt(c, 4, Top, true);
        Sheet sheet = Process(glyphs, SheetMode.Glyph);
        Assert.Equal(Tile.Ground_Horizontal, sheet.TileAtColumnRow(2, 4));
        Assert.Equal(Tile.Empty, sheet.TileAtColumnRow(2, 3));
    }

    [Fact]
    public void PlatformAndCheckpointMarksBecomeTheirFeatures()
    {
        GlyphGrid grid = GroundStrip();
        // Platform stamps at columns 1 to 3 of row 1 become left, middle and right pieces. The
        // checkpoint at (5,3) sits just above the ground at (5,4).
        for (int c = 1; c < 4; c++) grid.stampInsideBlockAt(c, 1, PlatformStamp);
        grid.stampInsideBlockAt(5, 3, Checkpoint);
        Sheet sheet = Process(grid, SheetMode.Stamp);
        Assert.Equal(Tile.Platform_Left, sheet.TileAtColumnRow(1, 1));
        Assert.Equal(Tile.Platform_Middle, sheet.TileAtColumnRow(2, 1));
        Assert.Equal(Tile.Platform_Right, sheet.TileAtColumnRow(3, 1));
        Assert.True(sheet.hasCheckpointAt(new GridLocation(5, 3)));
    }

    [Fact]
    public void BlankGridBuildsAnEmptySheet()
    {
        GlyphGrid blank = new GlyphGrid(4, 4);
        // A fresh grid reports blank, and glyph processing gives Empty at all 16 cells.
        Assert.True(blank.isBlank());
        Sheet sheet = Process(blank, SheetMode.Glyph);
        for (int c = 0; c < 4; c++) for (int r = 0; r < 4; r++) Assert.Equal(Tile.Empty, sheet.TileAtColumnRow(c, r));
    }
}
