/*
 * Checks a designed world from layout to publishing. Designed builds one placed 20x20 stamp sheet
 * with ground, checkpoints, a coin and, optionally, the shapes that give a portal and a hero
 * pickup. Finish then sets start, end and a land theme. Tests read counts, walk the completion
 * rules in order, save and reopen, and write and read meta.json. They also add, publish, unpublish
 * and delete worlds in the local lists, with file checks made under the Worlds folder.
 */
using System.IO;
using System.Linq;
using OBTEDOR;
using UnityEngine;
using Xunit;

/// <summary>Jobs L7-L11, L14, L15: design, completion, save and reopen, metadata, world lists.</summary>
public class ProjectTests : Scene
{
    /// <summary>
    /// Stamp values for grid blocks. A Plus counts as a coin, and the Solid shapes Designed draws
    /// give the portals and the hero pickup.
    /// </summary>
    const int GroundStamp = 4080, Checkpoint = 224, Plus = 144, Solid = 16;

    static string Worlds { get { return Application.persistentDataPath + "/Worlds/"; } }

    /// <summary>
    /// Counts didFinishSave calls and keeps the last result. The save test expects two calls.
    /// </summary>
    class SaveListener : OBTEDORProjectBackgroundSave
    {
        public int calls;
        public bool last;
        public void didFinishSave(bool successful) { calls++; last = successful; }
    }

    /// <summary>One placed sheet: ground, two checkpoints, a coin, a portal pair and a hero pickup.</summary>
    static OBTEDORProject Designed(out int sheetID, bool withPortalAndHero = true)
    {
        OBTEDORProject project = OBTEDORProject.EmptyProject();
        project.setSheetMode(SheetMode.Stamp);
        GlyphGrid grid = new GlyphGrid(20, 20);
        // Rows 18 and 19 are ground, so row 17 is the standing row for the checkpoints at columns
        // 2 and 17 and the Plus at column 5.
        for (int c = 0; c < 20; c++) { grid.stampInsideBlockAt(c, 18, GroundStamp); grid.stampInsideBlockAt(c, 19, GroundStamp); }
        grid.stampInsideBlockAt(2, 17, Checkpoint);
        grid.stampInsideBlockAt(17, 17, Checkpoint);
        grid.stampInsideBlockAt(5, 17, Plus);
        if (withPortalAndHero)
        {
            // A 1x2 column at column 8 and a 2x2 square at columns 12 and 13, both resting on the
            // ground.
            grid.stampInsideBlockAt(8, 16, Solid); grid.stampInsideBlockAt(8, 17, Solid);
            grid.stampInsideBlockAt(12, 16, Solid); grid.stampInsideBlockAt(13, 16, Solid);
            grid.stampInsideBlockAt(12, 17, Solid); grid.stampInsideBlockAt(13, 17, Solid);
        }
        sheetID = project.CreateSheetFromGrid(grid, SheetMode.Stamp).sheetID();
        project.PositionGlyphSheet(sheetID, 0, 0);
        return project;
    }

    static void Finish(OBTEDORProject project, int id)
    {
        // Start and end sit on the two checkpoints. StartOffACheckpointDoesNotCount shows that
        // moving the start off one breaks completion.
        project.SetStartingLocation(new WorldLocation(id, new GridLocation(2, 17)));
        project.SetEndingLocation(new WorldLocation(id, new GridLocation(17, 17)));
        // Each sheet gets land theme (1,1), which hasUserDefinedThemeForAllSheets checks for.
        project.ModifyAllSheets((ref Sheet s) => { s.themeChoices.landTheme = new DesignChoice(1, 1); });
    }

    [Fact]
    public void DesignedWorldHasItsPointsCharacterAndCounts()
    {
        int id;
        OBTEDORProject project = Designed(out id);
        Finish(project, id);
        Assert.Equal(new WorldLocation(id, new GridLocation(2, 17)), project.StartingLocationForGameplay());
        Assert.Equal(id, project.StartingSheet().sheetID);
        Assert.Equal(2, project.numberOfCheckpoints());
        Assert.Equal(1, project.numberOfCoins());
        Assert.Equal(0, project.numberOfTreasureChests());

        // The choice (3, 2) reads back as "003-002", each number padded to three digits, and as
        // HeroType.Jake.
        project.SetStartingCharacter(3, 2);
        Assert.Equal("003-002", project.characterString());
        Assert.Equal(HeroType.Jake, project.GetStartingCharacter());

        Sheet sheet = project.SheetWithID(id);
        HeroPickupItem pickup = sheet.stillFeatures.heroPickupItems.Single();
        // The single pickup the build produced is given a hero by its location.
        project.SetHeroPickup(id, pickup.location, HeroType.Jake);
        Assert.Equal(HeroType.Jake, project.SheetWithID(id).stillFeatures.heroPickupItems[0].hero);

        WorldPortalID portal = new WorldPortalID(id, sheet.stillFeatures.portals[0].portalID);
        Assert.Equal(1, project.numberOfUnmappedPortals());
        // The portal is mapped to itself. That leaves no unmapped portal, and the portal becomes
        // its own single source.
        project.SetDestinationForPortalWithID(portal, portal);
        Assert.Equal(portal.portalID, project.destinationForPortalWithID(portal).portalID);
        Assert.Single(project.sourcePortalsForPortalWithID(portal));
        Assert.Equal(0, project.numberOfUnmappedPortals());
        project.PrintPortals();

        project.ClearStartingLocation();
        Assert.False(project.hasUserDefinedStartPoint());
    }

    [Fact]
    public void SubdefinedPowerUpIsKeptOnTheSheet()
    {
        // Subdefining succeeds at (1,1), where addPowerUp placed a power-up, and fails at (2,2),
        // where there is none. CopyDesignChoicesFrom carries the Gun choice to a rebuilt sheet
        // with a power-up in the same place.
        Sheet sheet = new Sheet(5, 5);
        sheet.addPowerUp(1, 1);
        Assert.True(sheet.subdefinePowerUp(PowerUpType.Gun, 1, 1));
        Assert.Equal(PowerUpType.Gun, sheet.PowerUpAt(1, 1).power);
        Assert.False(sheet.subdefinePowerUp(PowerUpType.Gun, 2, 2));

        Sheet rebuilt = new Sheet(5, 5);
        rebuilt.addPowerUp(1, 1);
        rebuilt.CopyDesignChoicesFrom(sheet);
        Assert.Equal(PowerUpType.Gun, rebuilt.PowerUpAt(1, 1).power);
    }

    [Fact]
    public void CompletionWalksEveryRule()
    {
        int id;
        OBTEDORProject project = Designed(out id);
        // Each false result marks the next missing rule, and the following step supplies it:
        // start, end, theme, portal connections, hero pickups, then finished testing.
        Assert.False(project.isComplete());
        project.SetStartingLocation(new WorldLocation(id, new GridLocation(2, 17)));
        Assert.False(project.hasUserDefinedEndPoint());
        project.SetEndingLocation(new WorldLocation(id, new GridLocation(17, 17)));
        Assert.False(project.hasUserDefinedThemeForAllSheets());
        project.ModifyAllSheets((ref Sheet s) => { s.themeChoices.landTheme = new DesignChoice(1, 1); });
        Assert.True(project.hasUserAddedPortals());
        Assert.False(project.hasUserDefinedAllPortalConnections());
        WorldPortalID portal = new WorldPortalID(id, project.SheetWithID(id).stillFeatures.portals[0].portalID);
        project.SetDestinationForPortalWithID(portal, portal);
        Assert.True(project.hasUserDefinedAllPortalConnections());
        Assert.False(project.hasUserDefinedAllHeroPickups());
        project.SetHeroPickup(id, project.SheetWithID(id).stillFeatures.heroPickupItems[0].location, HeroType.Jake);
        Assert.False(project.hasUserCompletedWorld());
        project.setUserHasCompletedTestingTheWorld();
        Assert.True(project.hasUserCompletedWorld());

        // With false as the last argument the tested flag survives. The default call clears it.
        project.ModifySheetWithID(id, (ref Sheet s) => { }, false);
        Assert.True(project.isComplete());
        project.ModifySheetWithID(id, (ref Sheet s) => { });
        Assert.False(project.hasUserCompletedTestingTheWorld());

        // The moderation flag is set and read back on the project.
        project.setDeniedByModeration();
        Assert.True(project.wasDeniedByModeration());
    }

    [Fact]
    public void StartOffACheckpointDoesNotCount()
    {
        int id;
        // Without the portal and hero shapes, only start, end, theme and testing decide
        // completion.
        OBTEDORProject project = Designed(out id, false);
        Finish(project, id);
        project.setUserHasCompletedTestingTheWorld();
        Assert.True(project.isComplete());
        // Moving the start to (3,17), one column off the checkpoint, fails completion even after
        // testing is marked done again.
        project.SetStartingLocation(new WorldLocation(id, new GridLocation(3, 17)));
        project.setUserHasCompletedTestingTheWorld();
        Assert.False(project.isComplete());
    }

    [Fact]
    public void SavedProjectReopensTheSame()
    {
        int id;
        OBTEDORProject project = Designed(out id, false);
        Finish(project, id);
        project.SetStartingCharacter(2, 1);
        project.setUserHasCompletedTestingTheWorld();
        // A blank unpositioned sheet is added before saving, and after reopening its glyphs can
        // still be edited.
        int unpositioned = project.CreateSheetFromGrid(new GlyphGrid(20, 20), SheetMode.Stamp).sheetID();
        SaveListener listener = new SaveListener();
        project.SaveProjectInBackground(listener);
        project.ImagesCreatedInBackground(true);
        // Two calls are expected once both the background save and the image report have run.
        Assert.Equal(2, listener.calls);

        Assert.True(OBTEDORProject.IsWorldAvailableLocally(project.ProjectID()));
        OBTEDORProject reopened = OBTEDORProject.ProjectWithID(project.ProjectID());
        // The reopened sheet must compare equal to the one in memory, and start, end and character
        // must match.
        Assert.True(project.SheetWithID(id).Compare(reopened.SheetWithID(id)));
        Assert.Equal(project.StartingLocation(), reopened.StartingLocation());
        Assert.Equal(project.EndingLocation(), reopened.EndingLocation());
        Assert.Equal("002-001", reopened.characterString());
        Assert.True(reopened.isComplete());
        Assert.False(reopened.isEmpty());
        Assert.True(reopened.ModifyGlyphSheetWithID(unpositioned, s => s.grid().stampInsideBlockAt(0, 0, GroundStamp)));
        // A project made with false, and an empty project reopened from disk, both report empty.
        Assert.True(new OBTEDORProject(false).isEmpty());
        Assert.True(OBTEDORProject.ProjectWithID(OBTEDORProject.EmptyProject().ProjectID()).isEmpty());
    }

    [Fact]
    public void ProjectMadeFromASheetReopens()
    {
        // The project made from this GlyphSheet reopens by ID straight away, with sheet 4 present.
        OBTEDORProject project = new OBTEDORProject(new GlyphSheet(new GlyphGrid(20, 20), SheetMode.Stamp, 4));
        OBTEDORProject reopened = OBTEDORProject.ProjectWithID(project.ProjectID());
        Assert.NotNull(reopened);
        Assert.NotNull(reopened.GlyphSheetWithID(4));
    }

    [Fact]
    public void MetaDataIsWrittenAndReadBack()
    {
        OBTEDORProject project = OBTEDORProject.EmptyProject();
        project.setWorldTitle("Caves");
        // worldCharacterTheme 4 reads back as "004-001".
        project.ModifyMetaData((ref OBTEDORProjectMetaData m) => { m.worldStatus = "published"; m.worldCharacterTheme = 4; m.deniedByModeration = true; });
        OBTEDORProjectMetaData read = OBTEDORProject.MetaDataForProjectID(project.ProjectID());
        Assert.Equal("Caves", read.worldTitle);
        Assert.Equal("published", read.worldStatus);
        Assert.Equal("004-001", read.CharacterString());
        Assert.True(read.deniedByModeration);
        Assert.Equal("Caves", OBTEDORProject.TitleForProjectID(project.ProjectID()));
        // An ID with no meta.json gives back the ID itself as the title.
        Assert.Equal("no-meta", OBTEDORProject.TitleForProjectID("no-meta"));
        // SetWorldTitle changes the title in memory while the file still reads Caves.
        Assert.True(project.SetWorldTitle("Later"));
        Assert.Equal("Later", project.worldTitle());
        Assert.Equal("Caves", OBTEDORProject.MetaDataForProjectID(project.ProjectID()).worldTitle);
        // CharacterStringForChoice(0, 5) gives "001-001", so both numbers come out as 1.
        Assert.Equal("001-001", OBTEDORProjectMetaData.CharacterStringForChoice(0, 5));
    }

    [Fact]
    public void MalformedMetaDataIsRefused()
    {
        string path = Path.Combine(dataFolder, "meta.json");
        // The JSON is cut off mid-string. LoadFromFile returns false, and the title stays the
        // default "My New World". A missing file also gives false.
        File.WriteAllText(path, "{\"worldTitle\": \"Broken");
        OBTEDORProjectMetaData meta = new OBTEDORProjectMetaData(path);
        Assert.False(meta.LoadFromFile(path));
        Assert.Equal("My New World", meta.worldTitle);
        Assert.False(meta.LoadFromFile(Path.Combine(dataFolder, "missing.json")));
    }

    [Fact]
    public void FirstRunUnpacksTheDemoWorlds()
    {
        // On a first run the local list holds exactly one world, a demo with one placed sheet.
        string[] ids = OBTEDORProject.MyLocalProjectIDs();
        Assert.Single(ids);
        OBTEDORProject demo = OBTEDORProject.ProjectWithID(ids[0]);
        Assert.Equal("Demo World", demo.worldTitle());
        Assert.Equal(1, demo.numberOfPositionedSheets());
    }

    [Fact]
    public void WorldListsAddRemoveAndPublish()
    {
        string demo = OBTEDORProject.MyLocalProjectIDs().Single();
        OBTEDORProject project = OBTEDORProject.EmptyProject();
        // Saving twice succeeds both times without duplicating the entry. The list keeps the demo
        // first and the new project second.
        Assert.True(project.SaveProjectToMyWorlds());
        Assert.True(project.SaveProjectToMyWorlds());
        Assert.Equal(new[] { demo, project.ProjectID() }, OBTEDORProject.MyLocalProjectIDs());
        Assert.Equal(ProjectWorldType.LocalProject, project.worldType());

        Assert.True(OBTEDORProject.AddToDownloadedWorldsList("w1"));
        // Adding the same downloaded ID twice also succeeds but keeps one entry.
        Assert.True(OBTEDORProject.AddToDownloadedWorldsList("w1"));
        Assert.Equal(new[] { "w1" }, OBTEDORProject.DownloadedWorldIDs());

        // Publishing lists abc123 as a published world. Unpublishing with a title creates a local
        // project under a new ID with that title, found as the one ID that is not the demo.
        OBTEDORProject.ProjectWasPublishedAsWorld(project.ProjectID(), "abc123");
        Assert.Equal(new[] { "abc123" }, OBTEDORProject.MyLocalPublishedWorlds());
        Assert.Equal(ProjectWorldType.PublishedWorld, OBTEDORProject.worldTypeForID("abc123"));
        OBTEDORProject.WorldWasUnpublished("abc123", "Back");
        Assert.Empty(OBTEDORProject.MyLocalPublishedWorlds());
        string back = OBTEDORProject.MyLocalProjectIDs().Single(i => i != demo);
        Assert.Equal("Back", OBTEDORProject.MetaDataForProjectID(back).worldTitle);

        // A path containing .. and an unknown ID are both refused. Deleting a real world removes
        // its folder, and DeleteAllLocalProjects removes the whole Worlds folder.
        Assert.False(OBTEDORProject.DeleteLocalWorld("../x/y"));
        Assert.False(OBTEDORProject.DeleteLocalWorld("not-there"));
        Assert.True(OBTEDORProject.DeleteLocalWorld(back));
        Assert.False(Directory.Exists(Worlds + back));
        Assert.True(OBTEDORProject.DeleteAllLocalProjects());
        Assert.False(Directory.Exists(Worlds));
    }

    [Fact]
    public void ThumbnailPathsPreferAJpeg()
    {
        // With no jpg present the path ends in mod_3.png. Once a .jpg of the same name exists,
        // that path is returned instead. World images are named <name>_<w>x<h>.png under
        // Screenshots.
        string png = OBTEDORProject.thumbFilePathForMod("p1", "mod", 3);
        Assert.EndsWith("/p1/AllSheetThumbnails/mod_3.png", png);
        File.WriteAllText(png.Replace(".png", ".jpg"), "");
        Assert.EndsWith("mod_3.jpg", OBTEDORProject.thumbFilePathForMod("p1", "mod", 3));
        Assert.EndsWith("/p1/Screenshots/world_20x16.png", OBTEDORProject.worldImageThumbFilePath("p1", "world", 20, 16));
        Assert.EndsWith("/p1/Screenshots/thumbnail_20x16.png", OBTEDORProject.GetWorldThumb("p1"));
        Assert.EndsWith("/p1/Screenshots/banner_20x8.png", OBTEDORProject.GetWorldBanner("p1"));
    }

    [Fact]
    public void TestProjectReopensAndIsListed()
    {
        // The test project reopens with one placed sheet, ID 1, whose waving snail is present at
        // (3,3). The grid columns over all glyph sheets total 20.
        OBTEDORProject.createTestProject("test-project");
        Assert.Contains("test-project", OBTEDORProject.MyLocalProjectIDs());
        OBTEDORProject reopened = OBTEDORProject.ProjectWithID("test-project");
        Assert.Equal(1, reopened.numberOfPositionedSheets());
        Assert.Equal(Present.PRESENT, reopened.SheetWithID(1).stillFeatures.wavingSnail.present);
        Assert.Equal(new GridLocation(3, 3), reopened.SheetWithID(1).stillFeatures.wavingSnail.location);
        int grids = 0;
        reopened.EnumerateAllGlyphSheets(gs => grids += gs.grid().columns());
        Assert.Equal(20, grids);
    }
}
