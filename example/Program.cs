// The host's part: builds what a scene would hold, adds the components, sets the values a scene
// would hold, and runs frames, printing what happens.
using System;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        // Level building runs first; PlayALevel then begins with its own Host.Reset call before it
        // makes any objects.
        BuildALevel();
        PlayALevel();
    }

    /// <summary>Play side: the title camera gives way to the game cameras, then a player falls onto
    /// the ground, jumps and is hit.</summary>
    static void PlayALevel()
    {
        Host.Reset();
        GameObject mainCamera = new GameObject("camera") { tag = "MainCamera" };
        new GameObject("ui camera") { tag = "UICamera" };
        new GameObject("titleScreen_camera");
        new GameObject("cameras").AddComponent<CameraRenderTest>();
        Host.RunFrame();
        // Messenger.Broadcast calls only the listeners already added under this exact name and
        // does nothing when there are none, so the line below reports the camera's state after
        // whatever listeners ran.
        Messenger.Broadcast("SwitchToGame");
        Console.WriteLine("Title done, game camera on: " + mainCamera.activeSelf);

        // LayerMask.NameToLayer gives 8 for "Ground" in this project's layer table, so a ray cast
        // with a mask holding bit 8 (value 256) can hit this box.
        GameObject ground = new GameObject("ground") { layer = LayerMask.NameToLayer("Ground") };
        // A 40 by 1 box around the origin; at unit scale its top face is at y 0.5.
        ground.AddComponent<BoxCollider2D>().size = new Vector2(40, 1);

        GameObject player = new GameObject("player");
        // The player stays inactive until every component is added and set, so by Unity's rules
        // none of them wakes before its fields hold these values.
        player.SetActive(false);
        // With the 1 by 2 box set below and unit scale, the player's bottom starts at y 3, which
        // is 2.5 above the ground's top.
        player.transform.position = new Vector3(0, 4, 0);
        GameObject art = new GameObject("art");
        art.transform.parent = player.transform;
        art.AddComponent<AEAnimationControllerTk2d>();
        player.AddComponent<States>();
        player.AddComponent<BoxCollider2D>().size = new Vector2(1, 2);
        Host.SetField(player.AddComponent<Transform2D>(), "startEnabled", true);
        player.AddComponent<CollisionResolver>();
        Gravity gravity = player.AddComponent<Gravity>();
        Host.SetField(gravity, "strength", 30f);
        Host.SetField(gravity, "terminalVelocity", 10f);
        Jump jump = player.AddComponent<Jump>();
        Host.SetField(jump, "jumpVariables", new[] { new JumpVariables { Velocity = 9, GravityDelay = 0.1f, Animation = "jump", SoundEffect = new AudioClip { name = "boing" } } });
        player.AddComponent<Health>();
        player.AddComponent<Knockback>();
        player.SetActive(true);

        States states = player.GetComponent<States>();
        // 120 frames of 0.02 s make 2.4 s of game time: the jump starts at frame 40 (0.8 s) and
        // the hit lands at frame 90 (1.8 s), each before that frame is run.
        for (int frame = 1; frame <= 120; frame++)
        {
            if (frame == 40) jump.JumpStart();
            // Health.TakeDamage passes this same object first to the OnTakeDamageEvent handlers,
            // then to every ReactToDamage component on the player; AttackDirection -1 gives the
            // side the hit came from.
            if (frame == 90) player.GetComponent<Health>().TakeDamage(new DamageEventArgs { AttackDirection = -1, HorizontalVelocity = 3, VerticalVelocity = 4, StunDuration = 0.3f });
            Host.RunFrame(0.02f);
            // Prints on every tenth frame, twelve lines in all; because StateFlags is a flags
            // enum, the set bits print as their names joined by commas.
            if (frame % 10 == 0) Console.WriteLine("frame " + frame + ": position " + player.transform.position + " flags " + states.Current);
        }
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
        // Waits at most 120 frames of 1/60 s, which is two seconds, and stops at the first check
        // after the callback has set captured.
        for (int frame = 0; frame < 120 && captured == null; frame++) {
            Host.RunFrame(1f / 60f);
        }
        // A null grid after the wait means no callback arrived, so nothing is made into a sheet.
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
