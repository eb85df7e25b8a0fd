using System.IO;
using Xunit;

public class SmokeTests : GameTest
{
    [Fact]
    public void UseBesideTheKeyAutosavesTheKey()
    {
        NewGame();
        Scenes.WalkTo(Scenes.At.Key);
        Press("Use");
        Assert.Equal(1, ReadSave().player.keys);
        AssertNoErrors();
    }
}
