/*
 * These are xUnit tests that boot the game through Play and drive it with text commands, then
 * check what it reports back. Play.Run takes one or more commands and runs them in order. The
 * commands are "console ..." game-console lines, "frames N" to advance time, and "hold Key" to
 * keep a key down, where a bare "hold" releases it. Play.Run returns the console's reply, which
 * the asserts compare as strings such as "True" or "Loading Room...". Play.Printed gathers logged
 * text lines. Results are also read from static state such as LevelBuildLogic.level_name and
 * PT2.gale_interacter.stats.
 */
using UnityEngine;
using Xunit;

public class WorldTests
{
    [Fact]
    public void GisChainStopsAtAbortIf()
    {
        // Every test boots first, so none depends on state left in the static fields by an earlier
        // test.
        Play.Boot();
        // Steps of a GIS chain are split by '|' and run left to right; mark 110 is already true
        // when ABORT_IF checks it, so the third step never sets 111.
        Play.Run("console gis FILE_MARK_SI,110,true|ABORT_IF,SI_TRUE,110|FILE_MARK_SI,111,true");
        Assert.Equal("True", Play.Run("console ql SI_TRUE,110"));
        Assert.Equal("False", Play.Run("console ql SI_TRUE,111"));
    }

    [Fact]
    public void ObjectCodesClearButPersistentOnesStay()
    {
        Play.Boot();
        // Both an object code and a persistent object code are set in one chain.
        Play.Run("console gis FILE_MARK_OC,test_oc|FILE_MARK_POC,test_poc");
        // In a ql query, '&' requires both conditions, so a single "True" covers the two codes at
        // once.
        Assert.Equal("True", Play.Run("console ql OC_PRESENT,test_oc&POC_PRESENT,test_poc"));
        // A plain clear drops object codes but keeps persistent ones, and "clear all" then drops
        // the persistent code as well.
        Play.Run("console clear");
        Assert.Equal("True", Play.Run("console ql OC_ABSENT,test_oc&POC_PRESENT,test_poc"));
        Play.Run("console clear all");
        Assert.Equal("True", Play.Run("console ql POC_ABSENT,test_poc"));
    }

    [Fact]
    public void ConsoleAnswersHelpAndRejectsUnknownRooms()
    {
        Play.Boot();
        // Each reply is matched by substring only, so a reworded message breaks the matching
        // assert.
        Assert.Contains("hit [switch ids", Play.Run("console help"));
        Assert.Contains("does not exist", Play.Run("console load no_such_room"));
        Assert.Contains("nothing spawned", Play.Run("console gis SPAWN_enemy,EnemySlime,name(gale)+vec3(3/0/0)")); // a prefab, no class
        Assert.Contains("not spawned", Play.Run("console gis SPAWN_enemy,MineLogic,name(gale)+vec3(1/0/0)"));     // no set-up
        // The frames let any spawn settle before the checks; Gale's hp staying at 100 shows that
        // neither spawn attempt hurt her.
        Play.Run("frames 60");
        Assert.Contains("not found", Play.Run("show SlimeLogic(Clone)"));
        Assert.Contains("active=False", Play.Run("show MineLogic(Clone)"));
        Assert.Equal(100, PT2.gale_interacter.stats.hp);
    }

    [Fact]
    public void DelayedGisRunsOnlyAfterItsDelay()
    {
        Play.Boot();
        // After 20 frames the delayed mark is still unset, and after 80 frames in total it is set,
        // which pins when DELAY,1 fires.
        Play.Run("console gis DELAY,1|FILE_MARK_SI,112,true");
        Play.Run("frames 20");
        Assert.Equal("False", Play.Run("console ql SI_TRUE,112"));
        Play.Run("frames 60");
        Assert.Equal("True", Play.Run("console ql SI_TRUE,112"));
    }

    [Fact]
    public void WalkingUpToAnNpcShowsTheTalkPrompt()
    {
        Play.Boot();
        // Gale is placed 3 units left of the NPC named atai so the prompt starts hidden; the next
        // steps walk her right into range.
        Play.Run("console load p2_garden 0", "frames 120", "console gis put,gale,name(atai)+vec3(-3/0/0)", "frames 30");
        SpriteRenderer sign = Play.Find("Sign").GetComponent<SpriteRenderer>();
        Assert.False(sign.enabled);
        Play.Run("hold RightArrow", "frames 40");
        Assert.True(sign.enabled);
    }

    [Fact]
    public void ConsoleLoadAndUpAtADoorOpenTheirRooms()
    {
        Play.Boot();
        // The load reply comes back at once, but level_name stays "tutorial" after 10 frames and
        // changes only by 120 frames.
        Assert.Equal("Loading Room...", Play.Run("console load p2_lab"));
        Play.Run("frames 10");
        Assert.Equal("tutorial", LevelBuildLogic.level_name);
        Play.Run("frames 110");
        Assert.Equal("p2_lab", LevelBuildLogic.level_name);

        // the lab's door 0 leads back to the tutorial's door 4 (x=32): stand at it and press Up
        Play.Run("console gis put,gale,tmx(4/118.5)", "frames 10", "hold UpArrow", "frames 5", "hold", "frames 150");
        Assert.Equal("tutorial", LevelBuildLogic.level_name);
        Assert.Equal(32f, Play.Find("Gale").transform.position.x, 0.5f);

        // set up as an orbital city back door, door 4 walks Gale in to its middle
        Physics2D.OverlapPoint(new Vector2(32f, 7.5f), 1 << LayerMask.NameToLayer("Interactive")).GetComponent<FunnelStart>().InitializeFunnelStart(
            FunnelStart.DOOR_PROFILE.ORBITAL_CITY_BACK_DOOR, 1f, 2f, "p2_lab", 0, null, null, null, 1f, Vector3.zero, false, 0f, null, null);
        Play.Run("console gis put,gale,tmx(32.4/119.5)", "frames 10", "hold UpArrow", "frames 5", "hold", "frames 20");
        Assert.Equal(32f, Play.Find("Gale").transform.position.x, 0.05f);
    }

    [Fact]
    public void DyingAfterASaveReopensTheSavedRoomWithFullHearts()
    {
        // With p1 set, Boot returns the hero object, whose position is read directly below.
        GameObject hero = Play.Boot(p1: true);
        Play.Run("console load p1_village 0", "frames 120", "console gis SAVE", "frames 10");
        Assert.Contains("[text] DialogueText: Game saved.", Play.Printed());
        Play.Run("console load tutorial", "frames 120");
        Assert.Equal("tutorial", LevelBuildLogic.level_name);
        Vector3 p = hero.transform.position;
        // The hit is placed at the hero's own position, so the gale_mine damage lands on her and
        // takes hp to 0.
        Play.Run("console gis HIT,vec3(" + p.x + "/" + p.y + "/0),gale_mine", "frames 30");
        Assert.Equal(0, PT2.gale_interacter.stats.hp);
        // The printed lines are cleared first, so the HPDisplay line checked below can only come
        // from the respawn.
        Play.Printed(true);
        Play.Run("frames 150");
        Assert.Equal("p1_village", LevelBuildLogic.level_name);
        Assert.Equal(60f, hero.transform.position.x, 0.5f);   // the village's checkpoint entrance 9000
        // Full hearts after reopening the room means hp 30 in this mode, not the 100 seen in the
        // other boot.
        Assert.Equal(30, PT2.gale_interacter.stats.hp);
        Assert.Contains("[text] HPDisplay: 30", Play.Printed());
    }

    [Fact]
    public void LoadingARoomBuildsItsGroundTilesWaterParallaxTriggersAndAIZones()
    {
        GameObject hero = Play.Boot(p1: true);
        Play.Run("console load p1_village 0", "frames 120");
        Assert.Equal(8.2f, hero.transform.position.y, 0.1f);    // standing on the ground at door 0
        // A Ground-layer collider at (25.5, 0.5) must carry TerrainLogic, which shows the pit
        // floor was built as terrain.
        Collider2D pit_floor = Physics2D.OverlapPoint(new Vector2(25.5f, 0.5f), 1 << LayerMask.NameToLayer("Ground"));
        Assert.NotNull(pit_floor.GetComponent<TerrainLogic>());
        GameObject water = Play.Find("village_water");
        Assert.Equal(LayerMask.NameToLayer("Water"), water.layer);
        Assert.Equal(new Vector3(25.5f, 4f, 0f), water.transform.position);
        Assert.Equal(new Vector2(12f, 5f), water.GetComponent<BoxCollider2D>().size);
        MeshRenderer[] tile_chunks = Play.Find("tiles_1").GetComponentsInChildren<MeshRenderer>();
        Assert.True(tile_chunks[0].enabled);     // columns 0-31 hold tiles
        Assert.False(tile_chunks[3].enabled);    // columns 96+ lie past the room
        MeshRenderer sky = PT2.level_builder.parallax_scrollers[0].GetComponent<MeshRenderer>();
        Assert.True(sky.enabled);
        Assert.Equal("village_sky", sky.sharedMaterial.mainTexture.name);

        // Up at the pipe stairs' node 0 carries Gale up to node 1 on the ledge, and Up there brings her back
        Play.Printed(true);
        // Gale walks right onto node 0, the key is released, and then a short Up tap starts the
        // climb. The 240 frames give the stairs time to finish.
        Play.Run("console gis put,gale,tmx(68/118)", "frames 20", "hold RightArrow", "frames 20", "hold", "frames 10",
                 "hold UpArrow", "frames 5", "hold", "frames 240");
        Assert.True(Vector3.Distance(new Vector3(75f, 18.22f, 0f), hero.transform.position) < 0.1f);
        Play.Run("hold UpArrow", "frames 5", "hold", "frames 240");
        Assert.True(Vector3.Distance(new Vector3(70f, 8.22f, 0f), hero.transform.position) < 0.1f);
        Assert.DoesNotContain("not found in memory", Play.Printed());      // the room holds the stairs' sound

        // the save point's trigger runs its GIS when Gale walks into it
        Play.Printed(true);
        Play.Run("console gis put,gale,tmx(55/118)", "hold RightArrow", "frames 40", "hold", "frames 10");
        Assert.Contains("[text] DialogueText: Game saved.", Play.Printed());

        // the cave's AI zones tell enemies where to turn
        Play.Run("console load p1_cave 0", "frames 120");
        // The cave zone at (133, 8) on the AI_Zone layer must answer GO_RIGHT.
        Collider2D zone = Physics2D.OverlapPoint(new Vector2(133f, 8f), 1 << LayerMask.NameToLayer("AI_Zone"));
        Assert.Equal(AIZone.AI_COMMAND.GO_RIGHT, zone.GetComponent<AIZone>().GetAIZCommand());
    }

    [Fact]
    public void StrikingASwitchOpensTheWallAndPuzzleMessagesLiftTheDoorAndFireTheTrap()
    {
        GameObject hero = Play.Boot(p1: true);
        Play.Run("console load p1_puzzle 0", "frames 120");
        Assert.True(Play.Find("wall1").GetComponent<BoxCollider2D>().enabled);

        // Gale jumps below switch 1 and swings her bat: the wall of puzzle 1 opens
        Play.Run("console gis put,gale,tmx(10.5/118)", "frames 10", "hold RightArrow", "frames 2", "hold S", "frames 8", "hold D", "frames 2", "hold", "frames 60");
        Assert.False(Play.Find("wall1").GetComponent<BoxCollider2D>().enabled);

        // the first hit on switch 2 lifts the door of puzzle 2 from y 9.5 to 13.5; `console hit 2` brings it back down
        Play.Run("console gis put,gale,tmx(20.5/118)", "frames 10", "hold RightArrow", "frames 2", "hold S", "frames 12", "hold D", "frames 2", "hold", "frames 90");
        Assert.Equal(13.5f, Play.Find("door2").transform.position.y, 0.01f);
        // The console hit reply is compared exactly, so it must stay "Activated switches".
        Assert.Equal("Activated switches", Play.Run("console hit 2"));
        Play.Run("frames 90");
        Assert.Equal(9.5f, Play.Find("door2").transform.position.y, 0.01f);

        // puzzle 3 switched on: the arrow plate (42, 11) shoots to the left
        Play.Run("console gis puzzle,id$3,msg$FLIP_ON", "frames 20");
        // The search box spans x 36 to 41, left of the plate at x 42, so a hit there only counts a
        // projectile fired leftward.
        Collider2D[] shots = Physics2D.OverlapAreaAll(new Vector2(36f, 8f), new Vector2(41f, 12f), 1 << LayerMask.NameToLayer("Hitbox"));
        Assert.Contains(shots, c => c.GetComponent<ProjectileLogic>() != null);
    }

    [Fact]
    public void GameBoardShowsTheTimerCountingDownAndTheScore()
    {
        Play.Boot();
        Play.Printed(true);
        // Setting the timer to 10 shows "00:10:00", and the score keeps its four digits as given.
        Play.Run("console gis GB_TIMER_SET,10|GB_SCORE_SET,0000", "frames 30");
        Assert.Contains("[text] Timer: 00:10:00", Play.Printed());
        Assert.Contains("[text] ScoreDisplay: 0000", Play.Printed());
        Play.Run("console gis GB_TIMER_START|GB_SCORE_ADD,50", "frames 60");
        Assert.Contains("[text] ScoreDisplay: 0050", Play.Printed());
        // Only the "00:09:0" prefix is checked, so any fraction within that second passes.
        Assert.Contains("[text] Timer: 00:09:0", Play.Printed());    // a second has passed
    }
}
