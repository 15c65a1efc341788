/*
 * Checks that TrySplitChange turns a moved-and-changed change into two: the original keeps only
 * Moved, and the new change gets Changed and CheckedOut. It needs no server.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Xunit;

public class SearchChangesTests
{
    [Fact]
    public void MovedAndChangedChangeIsSplitIntoItsTwoHalves()
    {
        ChangeInfo change = new ChangeInfo();
        change.ChangeTypes = ChangeTypes.Moved | ChangeTypes.Changed | ChangeTypes.CheckedOut;

        ChangeInfo modified;
        Assert.True(SearchChanges.SplitModifiedMovedChanges.TrySplitChange(change, out modified));

        Assert.Equal(ChangeTypes.Moved, change.ChangeTypes);
        Assert.Equal(ChangeTypes.Changed | ChangeTypes.CheckedOut, modified.ChangeTypes);
    }
}
