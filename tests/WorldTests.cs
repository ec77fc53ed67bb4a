using UnityEngine;
using Xunit;

public class WorldTests
{
    [Fact]
    public void GisChainStopsAtAbortIf()
    {
        Play.Boot();
        Play.Run("console gis FILE_MARK_SI,110,true|ABORT_IF,SI_TRUE,110|FILE_MARK_SI,111,true");
        Assert.Equal("True", Play.Run("console ql SI_TRUE,110"));
        Assert.Equal("False", Play.Run("console ql SI_TRUE,111"));
    }

    [Fact]
    public void ObjectCodesClearButPersistentOnesStay()
    {
        Play.Boot();
        Play.Run("console gis FILE_MARK_OC,test_oc|FILE_MARK_POC,test_poc");
        Assert.Equal("True", Play.Run("console ql OC_PRESENT,test_oc&POC_PRESENT,test_poc"));
        Play.Run("console clear");
        Assert.Equal("True", Play.Run("console ql OC_ABSENT,test_oc&POC_PRESENT,test_poc"));
        Play.Run("console clear all");
        Assert.Equal("True", Play.Run("console ql POC_ABSENT,test_poc"));
    }

    [Fact]
    public void ConsoleAnswersHelpAndRejectsUnknownRooms()
    {
        Play.Boot();
        Assert.Contains("hit [switch ids", Play.Run("console help"));
        Assert.Contains("does not exist", Play.Run("console load no_such_room"));
        Assert.Equal("Set Gale Atk Spd: 1.15", Play.Run("console gale 10"));
    }

    [Fact]
    public void DelayedGisRunsOnlyAfterItsDelay()
    {
        Play.Boot();
        Play.Run("console gis DELAY,1|FILE_MARK_SI,112,true");
        Play.Run("frames 20");
        Assert.Equal("False", Play.Run("console ql SI_TRUE,112"));
        Play.Run("frames 60");
        Assert.Equal("True", Play.Run("console ql SI_TRUE,112"));
    }

    [Fact]
    public void ConsoleLoadOpensTheRoomAfterTheFade()
    {
        Play.Boot();
        Assert.Equal("Loading Room...", Play.Run("console load p2_lab"));
        Play.Run("frames 10");
        Assert.Equal("tutorial", LevelBuildLogic.level_name);
        Play.Run("frames 110");
        Assert.Equal("p2_lab", LevelBuildLogic.level_name);
    }
}
