/*
 * Boots each hero with Play.Boot and checks which hero logic component it carries, the IS_PHO_2
 * flag, the HUD text printed at boot, and that the level loaded is the save file's
 * DEBUG_save_room.
 */
using UnityEngine;
using Xunit;

public class BootTests
{
    [Fact]
    public void P2BootsWithItsHudsInventoryAndSavedRoom()
    {
        GameObject hero = Play.Boot(p1: false);
        Assert.NotNull(hero.GetComponent<GaleLogic>());
        Assert.True(PT2.IS_PHO_2);
        Assert.NotNull(PT2.hud_battery);
        Assert.Equal(PT2.save_file.DEBUG_save_room, LevelBuildLogic.level_name);
        Assert.Contains("[text] CapacityText: Capacity:", Play.Printed());
        // Run returns this message for a frame count that is not a number.
        Assert.Equal("bad frame count x", Play.Run("frames x"));
    }

    [Fact]
    public void P1BootsWithFullHearts()
    {
        GameObject hero = Play.Boot(p1: true);
        Assert.NotNull(hero.GetComponent<GaleLogicOne>());
        Assert.False(PT2.IS_PHO_2);
        Assert.Contains("[text] HPDisplay: 30", Play.Printed());
        Assert.Equal(PT2.save_file.DEBUG_save_room, LevelBuildLogic.level_name);
    }
}
