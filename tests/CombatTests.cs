/*
 * Drives whole fights headless. Each test boots a hero with Play.Boot, then feeds script lines to
 * Play.Run: "console ..." runs a game console command, "hold" with key names holds those keys
 * while a bare "hold" holds none and so ends the press, and "frames n" advances n frames, 60 to
 * the second by the 48-frame note below. Results are read from the static PT2 state, from private
 * fields through reflection, and from text captured by Play.Printed, such as the "ipeas: A vs B"
 * line of each hit and the "[text] ..." HUD lines. Tools are chosen with Play.EquipTool and
 * checked through the save file's tool_hud_ID.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

public class CombatTests
{
    /// <summary>
    /// Reads the private int field hp by reflection on the runtime type. GetField with these flags
    /// does not see private fields declared in base classes, so hp must be declared on the
    /// component's own class; otherwise GetField returns null and GetValue throws a
    /// NullReferenceException.
    /// </summary>
    static int Hp(Component c) { return (int)c.GetType().GetField("hp", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c); }

    /// <summary>
    /// Loads p1_cave and waits 120 frames, then puts Gale dx units left of the bandit and 0.3 above
    /// her own height, taps RightArrow for 2 frames and lets 5 more pass. For example, a bandit at
    /// x 40 with dx 5 puts her at x 35.
    /// </summary>
    static Transform BanditAhead(GameObject hero, float dx)
    {
        Play.Run("console load p1_cave 0", "frames 120");
        Transform bandit = PT2.director.name_transform_map["bandit"];
        Play.Run("console gis put,gale,vec3(" + (bandit.position.x - dx) + "/" + (hero.transform.position.y + 0.3f) + "/0)");
        Play.Run("hold RightArrow", "frames 2", "hold", "frames 5");
        return bandit;
    }

    [Fact]
    public void GalesThreeHitComboLandsEachHitOnALabToadAgainstTheWall()
    {
        Play.Boot(p1: false);
        Play.Run("console load p2_lab 0", "frames 90", "console gis put,toad,vec3(157.4/8.2/0)", "console gis put,gale,vec3(156.4/8.4/0)");
        Component toad = PT2.director.name_transform_map["toad"].GetComponent<GreenToadLogic>();
        Play.Printed(true);
        int[] hp = new int[3];
        // Time.time is sampled before the loop, so the difference below spans exactly the three
        // swings.
        float t = Time.time;
        // Each swing holds D for 2 frames and waits 14 more, 16 frames in all, and records hp
        // after it. The expected 30, 20, 5 mean the second hit took 10 and the third 15.
        for (int i = 0; i < 3; i++) { Play.Run("hold D", "frames 2", "hold", "frames 14"); hp[i] = Hp(toad); }
        Assert.Equal(new[] { 30, 20, 5 }, hp);
        Assert.Contains("ipeas: GALE_METAL_WPN vs HIDE", Play.Printed());  // the toad's prefab material
        Assert.True(Time.time - t < 0.75f, "no hit-stop: " + (Time.time - t)); // 48 frames are 0.8 s, less each hit's pause
    }

    [Fact]
    public void P2GaleShrugsOffAFifthQuickHitButIsHurtAgainThreeSecondsLater()
    {
        Play.Boot(p1: false);
        string hit = "console gis HIT,name(gale),p2_toad_tongue_atk";  // 8 damage
        for (int i = 0; i < 5; i++) Play.Run(hit, "frames 15");
        Assert.Equal(68, PT2.gale_interacter.stats.hp);
        // After 180 frames, 3 s at 60 frames a second, the same hit lands again: 68 − 8 = 60.
        Play.Run("frames 180", hit, "frames 15");
        Assert.Equal(60, PT2.gale_interacter.stats.hp);
        // Each round is 181 + 10 + 15 = 206 frames, which is 137⅓ physics steps of 0.025 s (1.5
        // frames each), so each round starts a third of a step later than the one before. Six
        // landed hits give 60 − 6 × 8 = 12.
        for (int i = 0; i < 3; i++) Play.Run("frames 181", hit, "frames 10", hit, "frames 15");   // two hits 10 frames apart both land,
        Assert.Equal(12, PT2.gale_interacter.stats.hp);   // the pooled hitbox back at the same spot, at each phase of the 0.025 s physics step
    }

    [Fact]
    public void GalesHitReachesBaineWhoProtests()
    {
        Play.Boot(p1: true);
        Play.Run("console load p1_village 0", "frames 120", "console gis put,gale,name(baine)+vec3(-1/0/0)", "hold RightArrow", "frames 1", "hold", "frames 20");
        Play.Printed(true);
        Play.Run("hold D", "frames 2", "hold", "frames 40");
        // The pattern accepts any of three lines, so the test holds whichever one Baine says.
        Assert.Matches("DialogueText: (Ow! Watch it!|Hey, I'm on your side!|Ouch! Not me!)", Play.Printed());
    }

    [Fact]
    public void ABanditStrikesGaleAndTheHeartsHudCountsDown()
    {
        GameObject hero = Play.Boot(p1: true);
        Transform bandit = BanditAhead(hero, 5f);
        Play.Printed(true);
        Play.Run("frames 150");
        // P1 boots with 30 hearts (see BootTests), so any value under 30 shows a hit landed in the
        // 150 frames; the HUD line must show that same number.
        int hp = PT2.gale_interacter.stats.hp;
        Assert.True(hp < 30, "hp " + hp);
        Assert.Contains("[text] HPDisplay: " + hp, Play.Printed());
        // charging, it turns back when she gets behind it
        FieldInfo state = typeof(P1WarriorLogic).GetField("StateFn", BindingFlags.NonPublic | BindingFlags.Instance);
        // Steps one frame at a time, for at most 900 frames, until the bandit's private StateFn
        // delegate points to _STATE_BanditChargeAtk2. If the field is not an Action, as gives
        // null, ?. gives null, and the loop runs all 900 frames.
        for (int i = 0; i < 900 && (state.GetValue(bandit.GetComponent<P1WarriorLogic>()) as System.Action)?.Method.Name != "_STATE_BanditChargeAtk2"; i++) Play.Run("frames 1");
        // Gale is put 4 units on the side opposite the sign of the bandit's localScale.x. With the
        // bandit at x 50 and scale +1, she lands at x 46.
        Play.Run($"console gis put,gale,vec3({bandit.position.x - 4f * Mathf.Sign(bandit.localScale.x)}/{bandit.position.y}/0)", "frames 30");
        // Passes once the bandit's scale sign matches the side Gale is on. In that example she is
        // 4 to its left, so its scale must have turned negative. Mathf.Sign gives 1 for 0, so
        // equal x counts as the positive side.
        Assert.Equal(Mathf.Sign(hero.transform.position.x - bandit.position.x), Mathf.Sign(bandit.localScale.x));
    }

    [Fact]
    public void FallingIntoVillageWaterDrownsGaleBackToTheCheckpoint()
    {
        GameObject hero = Play.Boot(p1: true);
        Play.Run("console load p1_village 0", "frames 120", "console gis put,gale,vec3(15/8.3/0)");
        Play.Run("hold RightArrow", "frames 80", "hold", "frames 10");
        // Holding RightArrow for 80 frames from x 15 must carry Gale past x 21 and below y 6.
        Assert.True(hero.transform.position.y < 6f && hero.transform.position.x > 21f, "in the pit: " + hero.transform.position);
        Play.Run("frames 240");
        // The positions are compared as strings, which this Vector3 formats to one decimal, so the
        // check is against "(16.0, 8.2, 0.0)" and small float error in the respawn point still
        // passes.
        Assert.Equal(new Vector3(16f, 8.219f, 0f).ToString(), hero.transform.position.ToString());
        // 25 is 5 under the 30 hearts P1 boots with, and the HUD line must agree.
        Assert.Equal(25, PT2.gale_interacter.stats.hp);
        Assert.Contains("[text] HPDisplay: 25", Play.Printed());
    }

    [Fact]
    public void TheFlashlightTogglesAMineBlowsUpTheStunPistolJoltsAToadAndTheGrapplePullsGale()
    {
        GameObject hero = Play.Boot(p1: false);
        Vector3 start = hero.transform.position;    // the garden's bomb block comes back from the pool as the tutorial's floor
        Play.Run("console load p2_garden 0", "frames 90", "console load tutorial 2", "frames 90", $"console gis put,gale,vec3({start.x}/{start.y}/0)");
        // Items 31, 30 and 33 are given, yet the slots picked below show IDs 32, 31, 30 and 33, so
        // a slot's ID need not be one of the items given here.
        Play.Run("console item 31", "console item 30", "console item 33");
        Play.EquipTool(1);
        Assert.Equal(32, PT2.save_file.tool_hud_ID);
        // Each F tap, 3 frames held then 10 more, flips the flashlight's state, read from the
        // active= text of the show command.
        Assert.Contains("active=False", Play.Run("show GaleFlashlight"));
        Play.Run("hold F", "frames 3", "hold", "frames 10");
        Assert.Contains("active=True", Play.Run("show GaleFlashlight"));
        Play.Run("hold F", "frames 3", "hold", "frames 10");
        Assert.Contains("active=False", Play.Run("show GaleFlashlight"));
        Play.EquipTool(2);
        Assert.Equal(31, PT2.save_file.tool_hud_ID);
        Play.Run("hold F", "frames 2", "hold", "frames 200");
        // The first entry of item_gen.gale_mines is taken as the thrown mine; after 200 frames it
        // must be active and more than 5 units ahead of Gale.
        GameObject mine = PT2.item_gen.gale_mines[0].gameObject;
        Assert.True(mine.activeInHierarchy && mine.transform.position.x > hero.transform.position.x + 5f, "thrown: " + mine.transform.position);
        // The BOMB_BLAST, OC and ELECTRIC_JOLT checks further down all come after this single
        // Printed(true) call.
        Play.Printed(true);
        Play.Run("hold G", "frames 2", "hold", "frames 90");
        Assert.False(mine.activeInHierarchy);
        Assert.Contains("ipeas: BOMB_BLAST vs ", Play.Printed());
        Assert.DoesNotContain("Wrote OC: tutorial", Play.Printed());
        Assert.True(hero.transform.position.y > 3f);
        Play.Run("console load p2_lab 0", "frames 90", "console gis put,gale,vec3(110/8.4/0)", "hold RightArrow", "frames 2", "hold", "frames 5");
        Play.EquipTool(3);
        Assert.Equal(30, PT2.save_file.tool_hud_ID);
        Play.Run("hold F", "frames 20", "hold", "frames 20");
        // Holding F for 20 frames from x 110 must leave the lab toad at 33 hp, read through Hp.
        Assert.Equal(33, Hp(PT2.director.name_transform_map["toad"].GetComponent<GreenToadLogic>()));
        Assert.Contains("ipeas: ELECTRIC_JOLT vs ", Play.Printed());
        // With a second argument of 1, slot 3 gives ID 33 instead of the 30 it gave before.
        Play.EquipTool(3, 1);
        Assert.Equal(33, PT2.save_file.tool_hud_ID);
        Play.Run("console gis put,gale,vec3(154/8.4/0)", "hold RightArrow", "frames 2", "hold", "frames 20", "hold F", "frames 2", "hold", "frames 40");
        Assert.True(hero.transform.position.x > 157f, "pulled to the wall: " + hero.transform.position);
    }

    [Fact]
    public void ABombBlowsUpTheLampCranksBrighterAndTheKoboldGunShootsABandit()
    {
        GameObject hero = Play.Boot(p1: true);
        Play.Run("console item 49");
        Play.EquipTool(1);
        Assert.Equal(49, PT2.save_file.tool_hud_ID);
        Play.Run("hold F", "frames 2", "hold", "frames 20");
        GameObject bomb = Play.Find("BoxLogic(Clone)");
        // Play.Find looks the bomb up by name; 20 frames after F, it must sit more than 0.8 above
        // Gale.
        Assert.True(bomb.transform.position.y > hero.transform.position.y + 0.8f, "held over the head: " + bomb.transform.position);
        Play.Run("hold RightArrow D", "frames 2", "hold", "frames 40");
        Assert.True(bomb.transform.position.x > hero.transform.position.x + 5f, "thrown: " + bomb.transform.position);
        Play.Printed(true);
        Play.Run("frames 260");
        Assert.False(bomb.activeInHierarchy);
        Assert.Contains("ipeas: P1_BOMB vs ", Play.Printed());
        Play.Run("console item 50");
        Play.EquipTool(2);
        // Item 50 was given, but slot 2 shows 47; ID 50 appears only later, as slot 3 with a
        // second argument of 1.
        Assert.Equal(47, PT2.save_file.tool_hud_ID);
        Play.Run("hold F", "frames 2", "hold", "frames 10");
        Assert.Contains("active=True", Play.Run("show GaleLamp"));
        // The lamp's brightness is read as LampSprite's localScale.x, and a second F must leave it
        // larger.
        float lit = Play.Find("LampSprite").transform.localScale.x;
        Play.Run("hold F", "frames 2", "hold", "frames 10");
        Assert.True(Play.Find("LampSprite").transform.localScale.x > lit, "cranked brighter");
        // Two G presses, 40 frames apart, must end with the lamp inactive.
        Play.Run("hold G", "frames 2", "hold", "frames 40", "hold G", "frames 2", "hold", "frames 10");
        Assert.Contains("active=False", Play.Run("show GaleLamp"));
        Component bandit = BanditAhead(hero, 9f).GetComponent<P1WarriorLogic>();
        Play.EquipTool(3, 1);
        Assert.Equal(50, PT2.save_file.tool_hud_ID);
        float x = hero.transform.position.x;
        Play.Printed(true);
        // From 9 units away, G takes the bandit to 33 and F then takes it to 0. x is saved first,
        // so the kick-back of more than 2 units to the left is measured from where she fired.
        Play.Run("hold G", "frames 2", "hold", "frames 60");
        Assert.Equal(33, Hp(bandit));
        Play.Run("hold F", "frames 2", "hold", "frames 60");
        Assert.Equal(0, Hp(bandit));
        Assert.True(hero.transform.position.x < x - 2f, "kicked back: " + hero.transform.position);
        Assert.Contains("ipeas: P1_BOMB vs HIDE: target defeated", Play.Printed());
    }

    [Fact]
    public void ASlingshotRockFliesIntoABanditAndAGunnersLaserIntoGale()
    {
        GameObject hero = Play.Boot(p1: true);
        Play.Run("console item 46");
        Transform bandit = BanditAhead(hero, 5f);
        Play.EquipTool(3);
        Assert.Equal(46, PT2.save_file.tool_hud_ID);
        Play.Printed(true);
        // The first F is followed by 40 frames and the second by 10; the rock must leave the
        // bandit at 35 hp and still alive.
        Play.Run("hold F", "frames 2", "hold", "frames 40", "hold F", "frames 2", "hold", "frames 10");
        Assert.Equal(35, Hp(bandit.GetComponent<P1WarriorLogic>()));
        Assert.Contains("ipeas: P1_ROCK vs HIDE: target alive", Play.Printed());
        // The test boots again, as P2, partway through; the gunner check runs in a fresh p2_lab
        // load.
        Play.Boot(p1: false);
        Play.Run("console load p2_lab 0", "frames 90");
        // Gale is put 4 units left of the gunner at y 8.4 and left there for 240 frames, 4 s at 60
        // frames a second. Her hp must fall under 100.
        Play.Run("console gis put,gale,vec3(" + (PT2.director.name_transform_map["gunner"].position.x - 4f) + "/8.4/0)", "frames 240");
        Assert.True(PT2.gale_interacter.stats.hp < 100, "hp " + PT2.gale_interacter.stats.hp);
        Assert.Contains("ipeas: ELECTRIC_JOLT vs HIDE: target alive", Play.Printed());
    }
}
