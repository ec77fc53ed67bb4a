/*
 * Exercises inventory, menus, HUDs, dialogue and village NPCs end to end. Each test boots the
 * game, feeds keys and console commands through Play.Run, and checks the save file, the shared PT2
 * objects, transforms or the log of printed UI text. Play.Printed(true) is called just before the
 * steps whose printed text is checked next. ItemCount reads one slot of the P12_ITEM_COUNTS array
 * from the save file.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ItemsMenuTests
{
    /// <summary>
    /// Slot 0 is the first inventory slot, which holds item 45 in the first test.
    /// </summary>
    static int ItemCount(int slot) { return PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P12_ITEM_COUNTS, true)[slot]; }

    [Fact]
    public void EquippedAppleIsEatenWithTheToolKeyAndLeavesTheInventory()
    {
        Play.Boot();
        Assert.Equal("added 1 Apple to inventory", Play.Run("console item 45"));
        Assert.Equal(45, PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P2_TOOLS_ITEMS, true)[0]);
        // The count is 3 rather than 1 because the boot inventory already holds apples in slot 0;
        // the pause-menu test finds Apple there without adding one.
        Assert.Equal(3, ItemCount(0));
        // the grid opens on the apple: the tool stick's up puts it on the wheel's top slot
        Play.Run("hold Return", "frames 1", "hold", "frames 30", "hold Keypad8", "frames 30", "hold", "frames 20", "hold Return", "frames 1", "hold", "frames 30");
        // This is still 0 after the grid step: putting the apple on the wheel does not equip it.
        // The next press and release of Keypad8 opens the wheel and picks it, giving 45.
        Assert.Equal(0, PT2.save_file.tool_hud_ID);
        Play.Run("hold Keypad8", "frames 30");
        Assert.Equal(2f, PT2.thing_wheel.transform.localScale.x);     // the wheel is open
        Play.Run("hold", "frames 20");
        Assert.Equal(45, PT2.save_file.tool_hud_ID);
        Play.Run("hold RightArrow", "frames 120", "hold", "frames 20");
        Assert.Equal(45, PT2.save_file.tool_hud_ID);                  // walking leaves the wheel shut
        Play.Printed(true);
        // Holding F for 90 frames eats the equipped apple, so the slot-0 count drops from 3 to 2.
        Play.Run("hold F", "frames 90", "hold", "frames 30");
        Assert.Contains("Time spent eating", Play.Printed());
        Assert.Equal(2, ItemCount(0));
        // After the removal the menu is opened so that its capacity text is printed again.
        Play.Run("console gis ITEM_remove,46,1", "hold Return", "frames 1", "hold", "frames 30");
        Assert.Contains("[text] CapacityText: Capacity: 2/24", Play.Printed());   // a whole stack taken frees its slot
    }

    [Fact]
    public void TouchingRaiPickupsAddsMoneyShownOnTheMoneyHud()
    {
        Play.Boot(p1: true);
        Play.Run("console load p1_village 0", "frames 120");
        Assert.Equal(0, PT2.save_file.GetInt(10));
        Play.Run("hold RightArrow", "frames 60", "hold", "frames 30");
        // Walking right for 60 frames collects pickups worth 1, 3 and 5, so the money int goes
        // from 0 to 9. The HUD pads that to three digits, 009.
        Assert.Equal(1 + 3 + 5, PT2.save_file.GetInt(10));
        Assert.Contains("[text] AmountDisplay: 009", Play.Printed());
    }

    [Fact]
    public void PauseMenuOpensTheGridAndDiscardsAnItemThroughItsSubCommands()
    {
        Play.Boot();
        Play.Printed(true);
        // One frame of Return followed by 30 idle frames opens the pause menu, which stops time by
        // setting timeScale to 0.
        Play.Run("hold Return", "frames 1", "hold", "frames 30");
        Assert.True(PT2.menu.is_active);
        Assert.True(PT2.game_paused);
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains("[text] Text: <b><size=13><#000000>Apple", Play.Printed());
        // D opens the highlighted item's sub-commands, and DownArrow moves the highlight onto
        // Discard, printed in cyan.
        Play.Run("hold D", "frames 1", "hold", "frames 30", "hold DownArrow", "frames 1", "hold", "frames 30");
        Assert.Contains("<#00ffff>Discard</color>", Play.Printed(true));
        // Confirming Discard takes item 45 out of slot 0 and lowers the capacity text to 2/24.
        Play.Run("hold D", "frames 1", "hold", "frames 30");
        Assert.Contains("[text] CapacityText: Capacity: 2/24", Play.Printed());
        Assert.NotEqual(45, PT2.save_file.FetchData(MenuLogic.MENU_TYPE.P2_TOOLS_ITEMS, true)[0]);
        Play.Run("hold RightArrow", "frames 30", "hold", "frames 30");     // a held arrow repeats
        Assert.Contains("[text] Text: <b><size=13><#000000>Ration", Play.Printed());
        // Return closes the menu again and restores timeScale to 1.
        Play.Run("hold Return", "frames 1", "hold", "frames 30");
        Assert.False(PT2.menu.is_active);
        Assert.False(PT2.game_paused);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void AttackAtTheSignShowsItsLineAndGisCutsceneShowsAnother()
    {
        Play.Boot();
        // 56 frames of walking bring Gale to the sign, and D (attack) there starts its dialogue.
        Play.Run("hold RightArrow", "frames 56", "hold", "frames 30");
        Play.Run("hold D", "frames 1", "hold", "frames 60");
        Assert.True(PT2.director.is_directing);
        Assert.Contains("[text] DialogueText: Welcome! Mind the pits.", Play.Printed(true));
        // A second D closes the line, so is_directing turns false.
        Play.Run("hold D", "frames 1", "hold", "frames 60");
        Assert.False(PT2.director.is_directing);
        // The gis command only queues the cutscene; is_directing is checked after 60 frames.
        Assert.Equal("Executed Gis Cmd successfully!", Play.Run("console gis cutscene,line$CUTSCENE_TEST"));
        Play.Run("frames 60");
        Assert.True(PT2.director.is_directing);
        Assert.Contains("[text] DialogueText: Hm? Did something just move?", Play.Printed());
    }

    [Fact]
    public void AmandasLineWalksHerToThePondWithTheCameraAndTurnsHerBack()
    {
        Transform gale = Play.Boot(p1: true).transform;
        // The put places Gale beside Amanda, and D there starts her line.
        Play.Run("console load p1_village 0", "frames 120", "console gis put,gale,tmx(36.6/118)", "frames 30", "hold D", "frames 1", "hold", "frames 120");
        Assert.Contains("[text] DialogueText: Come, I'll show you the pond!", Play.Printed());
        Transform amanda = PT2.director.name_transform_map["amanda"];
        Play.Run("hold D", "frames 1", "hold", "frames 100");
        Assert.Equal(33f, amanda.position.x);                               // SHORT_WALK walked her to the pond
        Assert.Equal(33f, PT2.camera_control._transform.position.x, 1);     // MOVE_CAMERA,npc= : the camera follows her
        Assert.True(amanda.localScale.x < 0f);
        Play.Run("frames 40");
        Assert.True(amanda.localScale.x > 0f);                              // FLIP_NPC turned her back to Gale
        Play.Run("frames 300", "hold D", "frames 1", "hold", "frames 200");
        Assert.Contains("[text] DialogueText: The fish jump just like that!", Play.Printed());
        Assert.Equal(36f, amanda.position.x);                               // the line went on past SHORT_WALK to her walk back
        Assert.False(PT2.director.is_directing);
        // Gale's x is taken after the cutscene ends, so the LeftArrow step proves that input moves
        // her again.
        float x = gale.position.x;
        Play.Run("hold LeftArrow", "frames 30", "hold");
        Assert.True(gale.position.x < x - 0.5f);                            // Gale has control back
    }

    [Fact]
    public void HudsShowHeartsItemMessagesAndMoney()
    {
        Play.Boot(p1: true);
        Play.Printed(true);
        // ITEM_add prints its "Received" message on the item HUD within 30 frames.
        Play.Run("console gis ITEM_add,45,1", "frames 30");
        Assert.Contains("[text] Text: Received Apple.", Play.Printed(true));
        // money_adjust adds 25 to the same save int that pickups raise, and the HUD shows it
        // padded as 025.
        Play.Run("console gis money_adjust,P1_RAI,25", "frames 60");
        Assert.Equal(25, PT2.save_file.GetInt(10));
        Assert.Contains("[text] AmountDisplay: 025", Play.Printed());
        // The green bar's x scale stands for remaining stamina. Sprinting (LeftShift with
        // RightArrow) for 60 frames must shrink it.
        Transform green = PT2.hud_stamina.GetComponentsInChildren<Transform>().First(t => t.name == "StaminaBarGreen");
        float full = green.localScale.x;
        Play.Run("hold LeftShift RightArrow", "frames 60");
        Assert.True(green.localScale.x < full, "stamina bar " + full + " -> " + green.localScale.x);
    }

    [Fact]
    public void GisChangesGalesHairPalette()
    {
        GameObject hero = Play.Boot();
        Assert.Equal("Executed Gis Cmd successfully!", Play.Run("console gis change_gale_palette,HAIR,1"));
        DPSpritePalette palette = hero.GetComponentInChildren<DPSpritePalette>();
        Assert.Equal(1, palette.paletteIndex);
        // HAIR,1 sets palette index 1 and turns both checked texture pixels black.
        Assert.Equal(Color.black, palette.palette.GetPixel(1, 1));
        Assert.Equal(Color.black, palette.palette.GetPixel(1, 2));
    }

    [Fact]
    public void VillageCrittersRoamWhileTheStandingNpcStays()
    {
        Play.Boot(p1: true);
        Play.Run("console load p1_village", "frames 120");
        // Index 0, Amanda, must not move. Indices 3 onward must move more than 1 in x. Leo, at 1,
        // is checked against his pacing, and Baine, at 2, only for his height.
        string[] names = { "amanda", "leo", "baine", "puki", "perro", "bird" };
        Vector3[] before = names.Select(n => PT2.director.name_transform_map[n].position).ToArray();
        Play.Run("frames 180");
        Vector3[] after = names.Select(n => PT2.director.name_transform_map[n].position).ToArray();
        Assert.Equal(before[0], after[0]);
        for (int i = 3; i < names.Length; i++) Assert.True(Mathf.Abs(after[i].x - before[i].x) > 1f, names[i] + " stayed at " + after[i]);
        // Every NPC stays between y 7 and 9, the ground band of this part of the village.
        for (int i = 0; i < names.Length; i++) Assert.InRange(after[i].y, 7f, 9f);
        Transform leo = PT2.director.name_transform_map["leo"];     // paces 2 either side of x=40, resting 4 s at each end
        // After 180 frames Leo is at x 42, the right end of his pacing. 190 frames later he is at
        // 38, the left end.
        Assert.InRange(after[1].x, 41.9f, 42.1f);
        Play.Run("frames 190");
        Assert.InRange(leo.position.x, 37.9f, 38.1f);
        Assert.True(leo.localScale.x < 0f);                         // turned back to the left
        Assert.Equal(before[0], PT2.director.name_transform_map["amanda"].position);

        // baine tosses food; picking it up runs the room's GIS pack 1: his "food stolen" line
        Play.Run("console gis send_message,baine,request_food", "frames 250");
        // Single requires that the toss spawned exactly one loot object. Gale is put 0.3 above it,
        // which picks it up.
        Vector3 food = PT2.item_gen.loot_prefab.GetSpawned().Single().transform.position;
        Play.Printed(true);
        Play.Run("console gis put,gale,vec3(" + food.x + "/" + (food.y + 0.3f) + "/0)", "frames 10");
        // Baine says one of three lines, so the pattern accepts any of them.
        Assert.Matches("He stole the food!|That greedy lizard ate it!|No, that was for you!", Play.Printed());
    }
}
