using System.Reflection;
using UnityEngine;
using Xunit;

public class EnemyTests
{
    /// <summary>Boots the game, loads the room and puts Gale dx tiles beside the named enemy; returns the enemy.</summary>
    static Transform Near(bool p1, string room, string name, float dx)
    {
        GameObject hero = Play.Boot(p1);
        // The 120 frames let the room load and fill name_transform_map before it is read.
        Play.Run("console load " + room + " 0", "frames 120");
        Transform t = PT2.director.name_transform_map[name];
        // Gale goes dx along x from the enemy, where a negative dx puts her to its left. She is
        // also placed 0.3 above her current height, so she settles onto the floor.
        Play.Run("console gis put,gale,vec3(" + (t.position.x + dx) + "/" + (hero.transform.position.y + 0.3f) + "/0)");
        return t;
    }

    /// <summary>
    /// In the checks below, full hp is 30 in p1 rooms and 100 in p2 rooms.
    /// </summary>
    static int Hp { get { return PT2.gale_interacter.stats.hp; } }

    [Fact]
    public void CaveSlugHurtsGaleTheBatDivesAtHerAndTheBeeOnItsRouteStingsHer()
    {
        Transform slug = Near(true, "p1_cave", "slug", -2f);
        Transform bee = PT2.director.name_transform_map["bee"], bat = PT2.director.name_transform_map["cave_bat"];
        float slug_x = slug.position.x, bee_x = bee.position.x;
        Play.Run("frames 150");
        Assert.True(Hp < 30);
        Assert.NotEqual(slug_x, slug.position.x);
        Assert.True(bee.position.x > bee_x + 1f);
        float bee_y = bee.position.y;   // a second bee dies near the first: the first is angered and rises to charge Gale
        Play.Run("console gis SPAWN_enemy,VarmintLogic,tmx(52/118.5),init$InitializeBee,movement_instructions$tmx(52/118.5)", "frames 10");
        // A FRIENDLY-oriented hit at the spawn point kills the bee just spawned there.
        Play.Run("console gis HIT,tmx(52/118.5),p1_slug,orientation$FRIENDLY", "frames 40");
        Assert.True(bee.position.y > bee_y + 0.5f, "bee at " + bee.position);
        int hp = Hp;
        Play.Run("console gis put,gale,tmx(22/118)", "hold RightArrow", "frames 240");   // she walks under the bat into the bee's route
        Assert.True(bat.position.y < 11f);
        Assert.True(Hp < hp);
    }

    [Fact]
    public void FlySentryHoversOverGale()
    {
        Transform sentry = Near(false, "p2_lab", "fly_sentry", -3f);
        float gale_x = PT2.gale_interacter.transform.position.x, far = Mathf.Abs(sentry.position.x - gale_x);
        Play.Run("frames 90");
        Assert.True(Mathf.Abs(sentry.position.x - gale_x) < far - 0.5f);
    }

    [Fact]
    public void KeeperGunnerPatrolsAndFallsToGalesCombo()
    {
        Transform gunner = Near(false, "p2_lab", "gunner", -3f);
        float x = gunner.position.x;
        Play.Run("frames 60");
        // Sixty frames of patrol carry it more than 2 units right, and it faces +x.
        Assert.True(gunner.position.x > x + 2f);
        Assert.Equal(1f, gunner.localScale.x);
        // Gale is put back 0.3 left of the gunner before every attack, so each press starts from
        // the same spot beside it.
        for (int i = 0; i < 5; i++) Play.Run("console gis put,gale,name(gunner)+vec3(-0.3/0/0)", "hold D", "frames 2", "hold", "frames 14");
        Assert.False(gunner.gameObject.activeSelf);   // two combos (35 + 10) take its 40 hp, and its death runs to the end
    }

    [Fact]
    public void SleepingZombotWakesAndStrikesGale()
    {
        Transform zombot = Near(true, "p1_cave", "zombot", -2f);
        Play.Run("frames 40");
        // Gale stands 2 to its left at 150, and the zombot has not left 152 yet.
        Assert.Equal(152f, zombot.position.x);          // still asleep
        Play.Run("frames 100");
        Assert.True(zombot.position.x < 151.5f);        // woke and stepped to her
        Assert.True(Hp < 30);
    }

    [Fact]
    public void ToadHopsOntoGale()
    {
        Transform toad = Near(true, "p1_cave", "toad", -3f);
        Play.Run("frames 100");
        Assert.True(Hp < 30);
        Assert.True(toad.position.x < 107f);
        // the lab toad that has lost sight of Gale (up on the ledge) gives her up
        Component lab_toad = Near(false, "p2_lab", "toad", -3f).GetComponent<GreenToadLogic>();
        // tmx(140/109) is up on the ledge, out of the toad's sight, and the 1200 frames give it
        // time to drop her.
        Play.Run("frames 90", "console gis put,gale,tmx(140/109)", "frames 1200");
        // The private _target, read by reflection, is null once the toad has given Gale up.
        Assert.Null(typeof(GreenToadLogic).GetField("_target", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lab_toad));
    }

    [Fact]
    public void SlimeCreepsToGaleAndHurtsHer()
    {
        Transform slime = Near(true, "p1_cave", "slime", -3f);
        Play.Run("frames 170");
        Assert.True(Hp < 30);
        Assert.True(slime.position.x < 123f);
    }

    [Fact]
    public void DrakeWhelpBurrowsToGaleAndBites()
    {
        Transform whelp = Near(true, "p1_cave", "whelp", -3f);
        Play.Run("frames 150");
        Assert.True(Hp < 30);
        Assert.True(whelp.position.x < 187f);
        Play.Run("frames 100");
        Assert.Equal(5, whelp.GetComponentInChildren<Animator>().GetInteger(GL.anim));  // on its AI zone, it burrows
    }

    [Fact]
    public void WebSpiderDropsOnItsThreadOntoGaleWalkingBelow()
    {
        Transform spider = Near(true, "p1_cave", "web_spider", -3f);
        Play.Run("hold RightArrow", "frames 30", "hold", "frames 60");
        Assert.True(spider.position.y < 9f);
        Assert.True(Hp < 30);
    }

    [Fact]
    public void FlyerMineSeesGaleWalkingUpSinksTowardHerAndExplodes()
    {
        Transform mine = Near(true, "p1_cave", "flyer_mine", -8f);
        Play.Run("hold RightArrow", "frames 30", "hold", "frames 180");
        Assert.True(mine.position.y < 10f);
        Assert.False(mine.gameObject.activeInHierarchy);
        Assert.True(Hp < 30);
    }

    [Fact]
    public void SpiderTurnsCrawlsToGaleAndBites()
    {
        Transform spider = Near(false, "p2_lab", "spider", -3f);
        Play.Run("frames 200");
        // With precision 0 the angles are rounded to whole degrees, so the spider must have turned
        // at least about a degree off 270.
        Assert.NotEqual(270f, spider.eulerAngles.z, 0);
        Assert.True(spider.position.x < 19f);
        Assert.True(Hp < 100);
    }

    [Fact]
    public void SecurityCamSweepsSpotsGaleAndZapsHer()
    {
        // A positive dx puts Gale 5 to the camera's right.
        Transform cam = Near(false, "p2_lab", "security_cam", 5f);
        float angle = cam.eulerAngles.z;
        Play.Run("frames 180");
        Assert.NotEqual(angle, cam.eulerAngles.z, 0);
        Assert.True(Hp < 100);
    }

    [Fact]
    public void BossToadWakesWhenGaleComesNear()
    {
        Transform toad = Near(true, "p1_boss_toad", "boss_toad", -30f);
        Play.Run("frames 30");
        // Flag 103 stays False while Gale is 30 away, and turns True once she is put 10 from the
        // toad.
        Assert.Equal("False", Play.Run("console ql SI_TRUE,103"));
        Play.Run("console gis put,gale,name(boss_toad)+vec3(-10/0/0)", "frames 30");
        Assert.Equal("True", Play.Run("console ql SI_TRUE,103"));
        Play.Run("hold RightArrow", "frames 120");
        Assert.True(PT2.gale_interacter.transform.position.x < toad.position.x - 2f); // the toad is a wall to her
        Play.Run("hold LeftArrow", "frames 90", "hold");
        Play.Run("frames 320"); // the wake-up roar lasts 250 fixed steps, then it crouches 1 s and leaps onto Gale
        Assert.True(toad.position.x < 57f);
        Assert.True(Hp < 30);
        Bounds fight = PT2.camera_control.camera_configs[1];        // the fight's camera stays in config 1
        // The camera's centre stays at least 11.8 inside config 1's vertical bounds.
        Assert.InRange(Play.Find("MainCam").transform.position.y, fight.min.y + 11.8f, fight.max.y - 11.8f);
        // Printed(true) is called first so the Unstuck check sees only what this leap prints.
        Play.Printed(true);
        Play.Run("console gis put,gale,tmx(79/44)", "hold RightArrow", "frames 420", "hold"); // it leaps onto her at the right wall
        Assert.Contains("Unstuck at iteration", Play.Printed());
        Assert.InRange(PT2.gale_interacter.transform.position.x, 31f, 80.5f); // she is freed inside the arena
        Assert.True(PT2.gale_interacter.transform.position.y > 81.5f);
    }

    [Fact]
    public void BossSlimeApproachesAndHurtsGale()
    {
        Transform slime = Near(true, "p1_boss_slime", "boss_slime", -6f);
        Play.Run("frames 400");
        Assert.True(Hp < 30);
        Assert.True(slime.position.x < 31f);
        // The private hp, read by reflection, is still 150 after 400 frames.
        Assert.Equal(150, (int)typeof(SlimeBossLogic).GetField("hp", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(slime.GetComponent<SlimeBossLogic>())); // its own spikes spare it
        // A second boss slime can still be spawned beside Gale while the first one lives.
        Assert.Equal("Executed Gis Cmd successfully!", Play.Run("console gis SPAWN_enemy,SlimeBossLogic,name(gale)+vec3(6/0/0)"));
    }

    [Fact]
    public void BossKoboldWakesAndDashesAcrossTheArena()
    {
        Transform kobold = Near(true, "p1_boss_kobold", "boss_kobold", -3f);
        Play.Run("frames 200");
        Assert.True(kobold.position.x < 24f);
    }

    [Fact]
    public void PeaceKeeperWakesFollowsAndWarnsGaleAndItsAngryTornadoHurtsHer()
    {
        Transform keeper = Near(false, "p2_boss", "peacekeeper", -4f);
        Play.Run("console gis uncommon_sfx,metal_sweetener_1", "frames 330");   // its defeat's sound is in the room's memory
        Assert.True(keeper.position.x < 39.5f);
        // Five attacks are made, each followed by 90 frames.
        for (int i = 0; i < 5; i++) Play.Run("hold D", "frames 1", "hold", "frames 90");
        Assert.Contains("[text] DialogueText: COMMENCING REMOVAL.", Play.Printed());
        Play.Run("console gis send_message,peacekeeper,1", "frames 400"); // angry: it walks at Gale and spins its tornado
        Assert.True(Hp < 100);
        Assert.DoesNotContain("not found in memory", Play.Printed());
    }

    [Fact]
    public void BossDrakeRisesForBainesFoodAsGaleWalksInRollsAndChompsHer()
    {
        GameObject hero = Play.Boot(true);
        Play.Run("console load p1_boss_drake 0", "frames 120", "console gis uncommon_sfx,p1_poison_creep");   // a landing lava rock's sound
        Transform drake = PT2.director.name_transform_map["boss_drake"];
        Play.Run("hold RightArrow", "frames 360", "hold", "frames 60");   // as she comes in Baine tosses his food; the drake comes up for it before she takes it
        float x = drake.position.x;
        Assert.NotEqual(40f, x);
        Play.Run("frames 800");
        Assert.True(Mathf.Abs(drake.position.x - x) > 2f);   // and rolls
        BoxCollider2D back = System.Array.Find(drake.GetComponentsInChildren<BoxCollider2D>(), b => b.name == "HurtboxBack");
        Assert.True(back.transform.localPosition.x + back.offset.x > 1.5f);   // behind it: +x, its face on -x at localScale one
        Play.Run("frames 1000");   // it bounces and quakes, and Baine tosses food for its chomp
        Collider2D food = null;
        // The floor strip from x 5 to 59 and y 7.5 to 8.5 is checked before any frames pass and
        // then every 5 frames. The loop stops at the first loot collider, or after at most 160
        // checks (800 frames).
        for (int i = 0; i < 160 && food == null; i++, Play.Run("frames 5")) food = Physics2D.OverlapArea(new Vector2(5f, 7.5f), new Vector2(59f, 8.5f), GL.mask_LOOT);
        int hp = Hp;
        // Gale is put at the food's x, 8.3 high, so she picks it up.
        Play.Run("console gis put,gale,vec3(" + food.transform.position.x + "/8.3/0)", "frames 300");   // Gale takes the food: the drake chomps her
        Assert.True(Hp < hp);
        // Both values are rounded to one decimal, so any height that rounds to 8.2 passes.
        Assert.Equal(8.22f, hero.transform.position.y, 1);   // and she stands on the floor afterwards
        Assert.DoesNotContain("not found in memory", Play.Printed());
    }

    [Fact]
    public void TrapShootersFireAtGaleWhenSheStepsOnTheWeightSwitch()
    {
        Near(true, "p1_puzzle", "snake_statue", -10f);
        Play.Run("frames 60");
        Assert.True(Hp < 30);
        Play.Run("frames 180", "console gis put,gale,name(arrow_plate)+vec3(-1.5/0/0)");
        int hp = Hp;
        Play.Run("console gis puzzle,id$3,msg$ON", "frames 10");
        Assert.Equal(hp - 4, Hp);   // the plate's arrow (4) leaves the plate and hits Gale before the statue's darts (3)
    }

    [Fact]
    public void RockMimicWakesWhenGaleStepsBesideItAndAttacks()
    {
        Transform mimic = Near(false, "p2_lab", "rock_mimic", -0.8f);
        Play.Run("frames 300");
        // Rounded to one decimal, the mimic stands at y 8 after 300 frames.
        Assert.Equal(8f, mimic.position.y, 1);
        Play.Run("frames 360");
        Assert.True(Hp < 100 || Mathf.Abs(mimic.position.x - 100f) > 2f); // it charges into Gale or leaps at her (random)
    }

    [Fact]
    public void LavaPuddleBurnsGaleWhoStepsIntoIt()
    {
        Play.Boot(true);
        Play.Run("console load p1_cave 0", "frames 120", "console gis put,gale,tmx(18/118)", "frames 40");
        Assert.True(Hp < 30);
    }

    [Fact]
    public void SnapTrapClampsOnGaleWhoWalksIntoIt()
    {
        Transform trap = Near(false, "p2_lab", "snap_trap", -3f);
        Play.Run("hold RightArrow", "frames 30", "hold", "frames 30");
        Assert.True(Hp < 100);
        // Clamping on her parents the trap to Gale's transform.
        Assert.Equal(PT2.gale_script.GetTransform(), trap.parent);
    }
}
