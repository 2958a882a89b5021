/*
 * Runs the platformer components together on GameObjects and steps them through Host frames. The
 * tests cover falling and landing, walls, one-sided platforms, authored jumps, damage with
 * knockback and stun, climbing, movement particles and a spinning cube. Box makes static colliders
 * on named layers, and Player assembles a body while it is inactive. RunUntil steps frames until a
 * condition holds, failing after 400 frames. Results are read from the States flags, the
 * Transform2D velocity and the child animation controller's clip.
 */
using System;
using System.Linq;
using ArabicSupport;
using UnityEngine;
using Xunit;

/// <summary>Jobs P1-P10: the platformer components joined on GameObjects, run by the frame loop.</summary>
public class PlayTests : Scene
{
    static GameObject Box(string name, string layer, Vector3 position, Vector2 size, string tag = "Untagged")
    {
        // The layer is looked up by name, and the tag defaults to Untagged. The one-sided ledge
        // passes "OneSided".
        GameObject box = new GameObject(name) { layer = LayerMask.NameToLayer(layer), tag = tag };
        box.transform.position = position;
        box.AddComponent<BoxCollider2D>().size = size;
        return box;
    }

    /// <summary>A 1x2 player at (x, y), built inactive so the scene's values are in place before Awake.</summary>
    static GameObject Player(float x, float y, params JumpVariables[] jumps)
    {
        GameObject player = new GameObject("player");
        player.SetActive(false);
        player.transform.position = new Vector3(x, y, 0);
        // The animation controller sits on a child, which the tests reach with
        // GetComponentInChildren.
        GameObject art = new GameObject("art");
        art.transform.parent = player.transform;
        art.AddComponent<AEAnimationControllerTk2d>();
        player.AddComponent<States>();
        player.AddComponent<BoxCollider2D>().size = new Vector2(1, 2);
        // Host.SetField writes serialized fields directly. The body starts enabled and uses "idle"
        // as its idle clip, which the landing test reads back.
        Host.SetField(player.AddComponent<Transform2D>(), "startEnabled", true);
        Host.SetField(player.GetComponent<Transform2D>(), "idleAnimation", "idle");
        player.AddComponent<CollisionResolver>();
        Gravity gravity = player.AddComponent<Gravity>();
        // Strength 30 and terminal velocity 10 shape every fall in these tests.
        Host.SetField(gravity, "strength", 30f);
        Host.SetField(gravity, "terminalVelocity", 10f);
        // Jump is added only when jump settings are given, so a body without them cannot jump.
        if (jumps.Length > 0)
        {
            Jump jump = player.AddComponent<Jump>();
            Host.SetField(jump, "jumpVariables", jumps);
        }
        player.SetActive(true);
        return player;
    }

    static JumpVariables JumpOf(float velocity, string clip)
    {
        // Each jump carries its own velocity and clip. The sound is named clip + "-sound", which
        // the jump test looks for in the console output.
        return new JumpVariables { Velocity = velocity, GravityDelay = 0.1f, GravityScale = 0.5f, Animation = clip, SoundEffect = new AudioClip { name = clip + "-sound" } };
    }

    static void Arrows()
    {
        // The climber tests look these objects up by name and assert whether their renderers are
        // enabled.
        foreach (string arrowName in new[] { "UpArrow", "DownArrow" })
        {
            GameObject arrow = new GameObject(arrowName);
            arrow.AddComponent<Renderer>();
            arrow.AddComponent<Collider>();
            arrow.AddComponent<tk2dSprite>();
        }
    }

    static bool Has(GameObject player, StateFlags flag) { return player.GetComponent<States>().CurrentHas(flag); }

    /// <summary>
    /// Stops as soon as done holds, then asserts done, so a condition that is never met fails the
    /// test instead of ending the loop silently.
    /// </summary>
    static void RunUntil(Func<bool> done, int maxFrames = 400)
    {
        for (int i = 0; i < maxFrames && !done(); i++) Host.RunFrame();
        Assert.True(done());
    }

    [Fact]
    public void BodyFallsLandsOnTheGroundAndIdles()
    {
        // The ground is centred at the origin and one unit high, so its top is at y 0.5. With half
        // the body height 1 on top, contact would be at 1.5, and the body rests at 1.575, 0.075
        // above it.
        Box("ground", "Ground", Vector3.zero, new Vector2(20, 1));
        GameObject player = Player(0, 5);
        RunUntil(() => Has(player, StateFlags.Landed));
        Assert.Equal(1.575f, player.transform.position.y, 3);
        Assert.True(Has(player, StateFlags.OnGround));
        // Landed clears within two more frames, and the body is then Idle with the idle clip
        // playing.
        Host.RunFrames(2);
        Assert.False(Has(player, StateFlags.Landed));
        Assert.True(Has(player, StateFlags.Idle));
        Assert.Equal("idle", player.GetComponentInChildren<AEAnimationControllerTk2d>().CurrentClip);
    }

    [Fact]
    public void WallStopsSidewaysMotion()
    {
        Box("ground", "Ground", Vector3.zero, new Vector2(20, 1));
        // The wall is 1 wide and centred at x 3, so its left face is at 2.5. The body's half width
        // is 0.5, and it stops at 2.5 - 0.575, the same 0.075 gap as on the floor.
        Box("wall", "Wall", new Vector3(3, 2, 0), new Vector2(1, 2));
        GameObject player = Player(0, 1.575f);
        // Three frames let the body settle before sideways velocity is set.
        Host.RunFrames(3);
        Transform2D body = player.GetComponent<Transform2D>();
        body.CurrentVelocity = new Vector2(5, body.CurrentVelocity.y);
        Host.RunFrames(60);
        Assert.Equal(2.5f - 0.575f, player.transform.position.x, 3);
        Assert.Equal(0, body.CurrentVelocity.x);
    }

    [Fact]
    public void OneSidedPlatformIsPassedFromBelowAndLandedOnFromAbove()
    {
        Box("ground", "Ground", Vector3.zero, new Vector2(20, 1));
        // The ledge is 0.5 high and centred at y 3.5, so its top is at 3.75. The body rises
        // through it and rests at 3.75 + 1.075, that is half its height plus 0.075.
        Box("ledge", "Ground", new Vector3(0, 3.5f, 0), new Vector2(4, 0.5f), "OneSided");
        GameObject player = Player(0, 1.575f, JumpOf(14, "jump"));
        Host.RunFrames(3);
        player.GetComponent<Jump>().JumpStart();
        // Requiring y above 4.5 together with OnGround skips the ground contact at the start. Only
        // standing on the ledge meets both.
        RunUntil(() => player.transform.position.y > 4.5f && Has(player, StateFlags.OnGround));
        Assert.Equal(3.75f + 1.075f, player.transform.position.y, 3);
    }

    [Fact]
    public void JumpsStepThroughTheAuthoredJumpsAndRefillOnLanding()
    {
        Box("ground", "Ground", Vector3.zero, new Vector2(40, 1));
        GameObject player = Player(0, 1.575f, JumpOf(8, "jump1"), JumpOf(6, "jump2"));
        Host.RunFrames(3);
        Jump jump = player.GetComponent<Jump>();
        Transform2D body = player.GetComponent<Transform2D>();
        AEAnimationControllerTk2d animator = player.GetComponentInChildren<AEAnimationControllerTk2d>();

        // Console captures what JumpStart prints, and the first jump's sound name must appear in
        // it.
        string sound = Console(() => jump.JumpStart());
        Assert.Contains("jump1-sound", sound);
        Assert.Equal(8, body.CurrentVelocity.y);
        Assert.Equal("jump1", animator.CurrentClip);
        Assert.True(Has(player, StateFlags.Jumping));
        // A jump in the air takes the next authored velocity, 6, and the count reaches 2.
        Host.RunFrames(3);
        jump.JumpStart();
        Assert.Equal(6, body.CurrentVelocity.y);
        Assert.Equal(2, jump.CurrentJumpCount);
        Host.RunFrame();
        // With both authored jumps used, a third attempt leaves the count at 2.
        jump.JumpStart();
        Assert.Equal(2, jump.CurrentJumpCount);
        // Releasing cuts the upward velocity to 0. Two frames later it must be -0.3 to three
        // decimals.
        jump.JumpRelease();
        Assert.Equal(0, body.CurrentVelocity.y);
        Host.RunFrames(2);
        Assert.Equal(-0.3f, body.CurrentVelocity.y, 3);

        // One more frame is run after landing before the count is checked to be back at 0.
        RunUntil(() => Has(player, StateFlags.OnGround) && !Has(player, StateFlags.Jumping));
        Host.RunFrame();
        Assert.Equal(0, jump.CurrentJumpCount);

        // AddNewJump appends to the two authored jumps. RemoveJump(0) shifts jump2 to the front,
        // and index 5, past the end, throws.
        jump.AddNewJump();
        Assert.Equal(3, jump.JumpVariables.Length);
        jump.RemoveJump(0);
        Assert.Equal("jump2", jump.JumpVariables[0].Animation);
        Assert.Throws<ArgumentOutOfRangeException>(() => jump.RemoveJump(5));
    }

    [Fact]
    public void HitKnocksBackStunsAndIsReportedToReactors()
    {
        Box("ground", "Ground", Vector3.zero, new Vector2(40, 1));
        GameObject player = Player(0, 1.575f, JumpOf(8, "jump"));
        // The player is deactivated again so Health, Knockback and the damage reactor are attached
        // before the components wake.
        player.SetActive(false);
        player.AddComponent<Health>();
        Knockback knockback = player.AddComponent<Knockback>();
        // The extra velocities add to the hit's own. Horizontal 4 + 1 = 5, sent the way of
        // AttackDirection -1, gives -5, and vertical 5 + 2 = 7.
        knockback.ExtraHorizontalVelocity = 1;
        knockback.ExtraVerticallVelocity = 2;
        player.AddComponent<TestReactToDamage>();
        player.SetActive(true);
        Host.RunFrames(3);

        DamageEventArgs hit = new DamageEventArgs { DamageAmount = 3, AttackDirection = -1, HorizontalVelocity = 4, VerticalVelocity = 5, StunDuration = 0.5f };
        // TestReactToDamage prints the reaction, including the stun duration, so the log is
        // captured and searched.
        string log = Console(() => player.GetComponent<Health>().TakeDamage(hit));
        Assert.Contains("REACT TO DAMAGE", log);
        Assert.Contains("Stun Dur: 0.5", log);
        Assert.Equal(new Vector2(-5, 7), player.GetComponent<Transform2D>().CurrentVelocity);
        Assert.True(Has(player, StateFlags.Stunned));
        Assert.True(Has(player, StateFlags.KnockedBack));
        // A jump attempt while stunned is refused, so Jumping stays off.
        player.GetComponent<Jump>().JumpStart();
        Assert.False(Has(player, StateFlags.Jumping));

        // Twenty frames in, the stun still holds. After it ends, knockback ends, and the body is
        // back on the ground.
        Host.RunFrames(20);
        Assert.True(Has(player, StateFlags.Stunned));
        RunUntil(() => !Has(player, StateFlags.Stunned));
        RunUntil(() => !Has(player, StateFlags.KnockedBack));
        Assert.True(Has(player, StateFlags.OnGround));

        // Knocked up into a ceiling: the stun runs on, and the body falls back to the ground.
        Box("ceiling", "Ground", new Vector3(0, 4, 0), new Vector2(40, 1));
        // The ceiling's underside is at 3.5, and the body's top is at y + 1. Rising past y 2.4
        // brings it near the ceiling. Two frames later the stun still holds, and the body then
        // falls back to 1.575.
        player.GetComponent<Health>().TakeDamage(new DamageEventArgs { AttackDirection = 1, VerticalVelocity = 5, StunDuration = 0.5f });
        RunUntil(() => player.transform.position.y > 2.4f);
        Host.RunFrames(2);
        Assert.True(Has(player, StateFlags.Stunned));
        RunUntil(() => Has(player, StateFlags.OnGround));
        Assert.Equal(1.575f, player.transform.position.y, 3);
    }

    [Fact]
    public void ClimberMovesOnVinesAndLeavesThemCancelled()
    {
        Box("ground", "Ground", Vector3.zero, new Vector2(40, 1));
        // The vine is 1 wide, centred at x 0.5 and 8 high, and it overlaps the player's column
        // from the ground up.
        Box("vine", "Climbable", new Vector3(0.5f, 5, 0), new Vector2(1, 8));
        Arrows();
        GameObject player = Player(0, 1.575f);
        player.SetActive(false);
        Climber climber = player.AddComponent<Climber>();
        climber.climbingSpeed = 2;
        climber.climbingAnimation = "climb";
        climber.latchOnDelay = 0.2f;
        // CanJump is added by hand, since the climb test below shows climbing clearing it and
        // giving it back.
        player.GetComponent<States>().Add(StateFlags.CanJump);
        player.SetActive(true);
        Host.RunFrames(3);
        // UpArrow is already shown after three frames on the vine. DownArrow shows once climbing
        // starts.
        Assert.True(GameObject.Find("UpArrow").renderer.enabled);

        climber.StartClimbing();
        Assert.True(GameObject.Find("DownArrow").renderer.enabled);
        // Direction is in degrees. At 45 the x and y components are equal and their length is the
        // climbing speed 2. Gravity is off while climbing.
        climber.SetDirection(45);
        Host.RunFrames(2);
        Vector2 velocity = player.GetComponent<Transform2D>().CurrentVelocity;
        Assert.Equal(2f, velocity.magnitude, 3);
        Assert.Equal(velocity.x, velocity.y, 3);
        Assert.False(player.GetComponent<Gravity>().IsGravityEnabled);

        climber.SetDirection(90);
        float y = player.transform.position.y;
        Host.RunFrames(10);
        Assert.True(player.transform.position.y > y);

        // Direction 0 points along x, off the side of the vine. Climbing then ends, which clears
        // the Climbing state and hides DownArrow.
        climber.SetDirection(0);
        RunUntil(() => !climber.Climbing);
        Assert.False(Has(player, StateFlags.Climbing));
        Assert.False(GameObject.Find("DownArrow").renderer.enabled);
    }

    [Fact]
    public void ClimbingStopsWhenStunnedAndWaitsOutTheLatchInTheAir()
    {
        // There is no ground here, so the body hangs at y 6 on a 20-high vine and the latch delay
        // is waited out in the air.
        Box("vine", "Climbable", new Vector3(0.5f, 5, 0), new Vector2(1, 20));
        Arrows();
        GameObject player = Player(0, 6);
        player.SetActive(false);
        Climber climber = player.AddComponent<Climber>();
        climber.climbingSpeed = 2;
        climber.latchOnDelay = 0.2f;
        player.GetComponent<States>().Add(StateFlags.CanJump);
        player.SetActive(true);
        Host.RunFrame();
        climber.StartClimbing();
        climber.SetDirection(90);
        // Climbing removes CanJump at once. Velocity stays zero for the first frames even though a
        // direction was set, and CanJump is back by frame 15.
        Assert.False(Has(player, StateFlags.CanJump));
        Host.RunFrames(5);
        Assert.Equal(Vector2.zero, player.GetComponent<Transform2D>().CurrentVelocity);
        Host.RunFrames(10);
        Assert.True(Has(player, StateFlags.CanJump));
        // The direction is set again after the latch, and it then shows as y velocity 2, the
        // climbing speed.
        climber.SetDirection(90);
        Host.RunFrames(2);
        Assert.Equal(2f, player.GetComponent<Transform2D>().CurrentVelocity.y, 3);

        // A Stunned state added from outside ends climbing within one frame and also withdraws
        // permission to climb.
        player.GetComponent<States>().Add(StateFlags.Stunned);
        Host.RunFrame();
        Assert.False(climber.Climbing);
        Assert.False(climber.AllowedToClimb);
    }

    [Fact]
    public void TrailEmitsWhileMovingAndTurnsToTheHeading()
    {
        GameObject player = Player(0, 5);
        player.SetActive(false);
        // The particle child is named InkParticles in both setups here.
        GameObject trail = new GameObject("InkParticles");
        trail.transform.parent = player.transform;
        trail.AddComponent<ParticleSystem>();
        trail.AddComponent<Renderer>();
        player.AddComponent<MovementParticleControl>();
        player.SetActive(true);
        ParticleSystem particles = trail.GetComponent<ParticleSystem>();
        // The particles' renderer is put on the "Player" sorting layer when the components wake.
        Assert.Equal("Player", particles.renderer.sortingLayerName);
        Host.RunFrames(2);
        // Falling from y 5 turns emission on and turns the trail to 270 degrees about z, with
        // startRotation set to minus that angle in radians.
        Assert.True(particles.enableEmission);
        Assert.Equal(270f, trail.transform.eulerAngles.z, 2);
        Assert.Equal(-270f * Mathf.Deg2Rad, particles.startRotation, 4);

        // A second body has movement particle control switched off through SetField. Emission that
        // starts on must be off after one frame.
        GameObject still = new GameObject("still");
        still.SetActive(false);
        GameObject art = new GameObject("art");
        art.transform.parent = still.transform;
        art.AddComponent<AEAnimationControllerTk2d>();
        GameObject ink = new GameObject("InkParticles");
        ink.transform.parent = still.transform;
        ink.AddComponent<ParticleSystem>().enableEmission = true;
        ink.AddComponent<Renderer>();
        still.AddComponent<States>();
        still.AddComponent<Transform2D>();
        Host.SetField(still.AddComponent<MovementParticleControl>(), "allowMovementParticleControl", false);
        still.SetActive(true);
        Host.RunFrame();
        Assert.False(ink.GetComponent<ParticleSystem>().enableEmission);
    }

    [Fact]
    public void CubeSpinsAboutItsOwnPosition()
    {
        GameObject parent = new GameObject("parent");
        parent.transform.position = new Vector3(5, 0, 0);
        GameObject cube = new GameObject("cube");
        cube.transform.parent = parent.transform;
        // The cube turns at 90 degrees a second about y. After 50 frames it faces 90 degrees,
        // while its world position stays at the parent's (5,0,0).
        cube.AddComponent<spinCube>().rotateSpeed = 90;
        Host.RunFrames(50);
        Assert.Equal(new Vector3(5, 0, 0), cube.transform.position);
        Assert.Equal(90f, cube.transform.eulerAngles.y, 2);
    }
}
