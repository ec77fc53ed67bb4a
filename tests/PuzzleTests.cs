/*
 * Drives the game through the Play helper to check that puzzle pieces and world props react to
 * Gale. Each test boots a game, opens a room with the console's load line, places Gale with gis
 * put lines, presses keys, then advances frames. It then asserts on puzzle messages, component
 * states, positions and Gale's hit points. Waits are counted in frames, so longer animations or
 * timers in the game can make an assert run before the effect it checks.
 */
using UnityEngine;
using Xunit;

public class PuzzleTests
{
    /// <summary>
    /// Reads whatever the level builder's static table holds for that puzzle id at this moment, so
    /// each assert sees the latest stored message, not a history of them.
    /// </summary>
    static PUZZLE_MSG Msg(int puzzle_id) { return LevelBuildLogic._last_puzzle_messages[puzzle_id]; }

    [Fact]
    public void WeightSwitchLaserBlockAndTripWireFireTheirPuzzles()
    {
        Play.Boot(p1: true);
        Play.Run("console load p1_puzzle 0", "frames 100");
        // Standing Gale on this tile should press puzzle 3's weight switch; 30 frames give the
        // switch time to send its message.
        Play.Run("console gis put,gale,tmx(34/118)", "frames 30");
        Assert.Equal(PUZZLE_MSG.FLIP_ON, Msg(3));
        // The new tile takes her off puzzle 3's switch and into the laser block's reach, so puzzle
        // 3 turns off and puzzle 4 turns on.
        Play.Run("console gis put,gale,tmx(50/118)", "frames 80");
        Assert.Equal(PUZZLE_MSG.FLIP_OFF, Msg(3));
        Assert.Equal(PUZZLE_MSG.FLIP_ON, Msg(4));
        SpriteRenderer beam = Play.Find("laser_block").GetComponentInChildren<SpriteRenderer>();
        // Steps one frame at a time until the beam's sprite is hidden, capped at 200 frames so the
        // loop ends even if the beam never goes off.
        for (int i = 0; i < 200 && beam.enabled; i++) Play.Run("frames 1");
        Play.Run("console gis put,gale,tmx(46/118)", "frames 150");     // she left while the beam was off: back on, it finds her gone
        Assert.Equal(PUZZLE_MSG.FLIP_OFF, Msg(4));
        Play.Run("console gis put,gale,tmx(66/118)", "frames 30");
        Assert.Equal(PUZZLE_MSG.ACTIVATE, Msg(5));
        // ql answers the condition as the text "True" or "False", and & requires both parts:
        // switch 102 set and the object code pz_tripwire present.
        Assert.Equal("True", Play.Run("console ql SI_TRUE,102&OC_PRESENT,pz_tripwire"));
        Assert.False(Play.Find("trip_wire").activeInHierarchy);

        // its object code keeps the fired trip wire gone when the room is opened again
        Play.Run("console load p1_puzzle 0", "frames 100");
        Assert.False(Play.Find("trip_wire").activeInHierarchy);
    }

    [Fact]
    public void StreamsTurnTheWheelToOpenTheWallSproutTheSeedAndFillTheBamboo()
    {
        Play.Boot();
        Play.Run("console load p2_garden 0", "frames 100");
        Transform wheel = Play.Find("wheel").transform, seed = Play.Find("seed").transform;
        Play.Run("frames 360");
        Assert.Equal(PUZZLE_MSG.ACTIVATE, Msg(6));
        // Any z angle other than 0 counts as a turned wheel.
        Assert.NotEqual(0f, wheel.eulerAngles.z);
        Assert.False(Play.Find("wall6").GetComponent<BoxCollider2D>().enabled);
        Assert.False(seed.GetComponent<BoxCollider2D>().enabled);
        // Searches a 0.5 radius, 5 units above the seed, on the Liftable layer only, for the
        // sprouted dandelion; an empty search returns null, so the next line throws instead of
        // failing its assert.
        Collider2D dandelion = Physics2D.OverlapCircle(seed.position + new Vector3(0f, 5f, 0f), 0.5f, 1 << LayerMask.NameToLayer("Liftable"));
        Assert.NotNull(dandelion.GetComponent<BoxLogic>());
        Transform pour = Play.Find("bamboo").GetComponentInChildren<WaterReleaseLogic>().transform;
        Assert.True(pour.GetComponent<SpriteRenderer>().enabled);
        // The pour's bottom edge is its y minus its y scale, and it must sit 0.25 above the leaf,
        // to two decimals.
        Assert.Equal(Play.Find("leaf").transform.position.y + 0.25f, pour.position.y - pour.localScale.y, 2);
    }

    [Fact]
    public void AStruckDuriFruitDropsAndItsSpikesHurtGale()
    {
        GameObject hero = Play.Boot(p1: true);
        Play.Run("console load p1_village 0", "frames 100");
        Transform fruit = Play.Find("duri").transform;
        // A key-less hold releases every key, so the swing lasts only two frames; the fruit then
        // gets 90 frames to fall.
        Play.Run("console gis put,gale,vec3(37.3/15/0)", "hold RightArrow", "frames 2", "hold RightArrow D", "frames 2", "hold", "frames 90");
        Assert.True(fruit.position.y < 8.5f && fruit.position.x > 38.5f, "fallen: " + fruit.position);
        // Any hp below 30 counts as hurt by the spikes.
        Assert.True(PT2.gale_interacter.stats.hp < 30);
    }

    [Fact]
    public void ABombBreaksTheWallAJavelinInAWallHoldsGaleAndTheBranchGivesWay()
    {
        GameObject hero = Play.Boot(p1: true);
        Play.Run("console item 49", "console load p1_puzzle 0", "frames 100");
        // One LeftArrow reaches the tools pane, and the item granted just before is equipped from
        // there.
        Play.EquipTool(1);
        Assert.Equal(49, PT2.save_file.tool_hud_ID);
        Play.Run("console gis put,gale,vec3(68.8/8.3/0)", "hold RightArrow", "frames 2", "hold", "frames 5");
        // F uses the bomb, and 280 frames let it go off before the wall is checked.
        Play.Run("hold F", "frames 2", "hold", "frames 20", "hold D", "frames 2", "hold", "frames 280");
        Assert.False(Play.Find("bomb_wall").activeInHierarchy);

        // Boots again, so the javelin part repeats the grant and equip steps with item 48.
        hero = Play.Boot(p1: true);
        Play.Run("console item 48", "console load p1_puzzle 0", "frames 100");
        Play.EquipTool(1);
        Assert.Equal(48, PT2.save_file.tool_hud_ID);
        Play.Run("console gis put,gale,vec3(6/8.3/0)", "hold F", "frames 20", "hold", "frames 60");
        Play.Run("console gis put,gale,vec3(16.8/10/0)", "frames 30");
        Assert.True(hero.transform.position.y > 9f, "on the javelin: " + hero.transform.position);

        Play.Run("console load p1_village 0", "frames 100", "console gis put,gale,vec3(25.5/14.5/0)", "frames 60");
        Assert.True(hero.transform.position.y > 14f, "on the branch: " + hero.transform.position);
        Play.Run("frames 60");
        Assert.Equal("True", Play.Run("console ql OC_PRESENT,vil_branch"));
        Assert.True(hero.transform.position.y < 9f, "fell: " + hero.transform.position);
    }

    [Fact]
    public void TutorialPropsSpinStandReadyAndVanishOnTouch()
    {
        GameObject hero = Play.Boot(p1: true);
        Transform spinner = Play.Find("spinner").transform;
        float angle = spinner.eulerAngles.z;
        Play.Run("frames 30");
        // Expects one degree per frame, wrapped at 360: starting at 350, 30 frames give 380 % 360
        // = 20.
        Assert.Equal((angle + 30f) % 360f, spinner.eulerAngles.z, 2);
        GameObject test_prop = Play.Find("test_script");
        Play.Run("console gis put,gale,vec3(50/4.5/0)", "hold RightArrow", "frames 30");
        // Unity's bool conversion on a GameObject is false once it is destroyed, so a destroyed
        // prop passes this check.
        Assert.False(test_prop);
        // The prop's collision message reaches the console writer that Printed reads, with the
        // prop's name joined directly onto the text.
        Assert.Contains("I've collided!test_script", Play.Printed());
    }
}
