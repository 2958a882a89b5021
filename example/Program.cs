// The host's part: builds what a scene would hold, adds the components, sets the values a scene
// would hold, and runs frames, printing what happens.
using System;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        BuildALevel();
    }

    /// <summary>Level-building side: capture a sheet, make it part of a project, place it and print
    /// the tiles the glyphs became.</summary>
    static void BuildALevel()
    {
        GameObject bridge = new GameObject("OBTEDORNativeInterface");
        bridge.AddComponent<OBTEDORNativeInterface>();

        OBTEDORProject project = OBTEDORProject.EmptyProject();
        OBTEDOR.GlyphGrid captured = null;
        project.CaptureSheetGrid(default(OBTEDOR.SheetType), grid => captured = grid);
        for (int frame = 0; frame < 120 && captured == null; frame++) {
            Host.RunFrame(1f / 60f);
        }
        if (captured == null) {
            Console.WriteLine("No glyphs were captured.");
            return;
        }
        Console.WriteLine("Captured a " + captured.columns() + "x" + captured.rows() + " glyph grid after " + Time.time.ToString("F2") + " s");

        OBTEDOR.GlyphSheet glyphSheet = project.CreateSheetFromGrid(captured, OBTEDOR.SheetMode.Glyph);
        project.PositionGlyphSheet(glyphSheet.sheetID(), 0, 0);
        OBTEDOR.Sheet sheet = project.SheetWithID(glyphSheet.sheetID());
        Console.WriteLine("World sheet " + sheet.sheetID + ":");
        Console.WriteLine(sheet.ToString());
        Console.WriteLine("Project " + project.ProjectID() + " saved in " + Application.persistentDataPath + "/Worlds/" + project.ProjectID());
    }
}
