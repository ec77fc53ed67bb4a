/*
 * Checks through the console that gis sets a stored flag, that ql reads it back, alone or joined
 * with & to another condition, and that clearall erases it again.
 */
using UnityEngine;
using Xunit;

public class ConsoleTests
{
    [Fact]
    public void GisMarksABoolThatQlReadsAndClearAllErases()
    {
        Play.Boot();
        Assert.Equal("False", Play.Run("console ql SI_TRUE,MET_NPC_TEST"));
        Assert.Equal("Executed Gis Cmd successfully!", Play.Run("console gis FILE_MARK_SI,MET_NPC_TEST,true"));
        Assert.Equal("True", Play.Run("console ql SI_TRUE,MET_NPC_TEST&ALWAYS_TRUE"));
        Assert.Equal("False", Play.Run("console ql SI_TRUE,MET_NPC_TEST&ALWAYS_FALSE"));
        Play.Run("console clearall");
        Assert.Equal("False", Play.Run("console ql SI_TRUE,MET_NPC_TEST"));
    }
}
