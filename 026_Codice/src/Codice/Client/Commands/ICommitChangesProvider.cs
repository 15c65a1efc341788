/*
 * Builds the list of changes to commit from status and moved-matching options, and supplies fixed
 * options, captions and default check values.
 */
using System.Collections;

namespace Codice.Client.Commands
{
    public interface ICommitChangesProvider
    {
        IList BuildChanges(
            WorkspaceStatusOptions options,
            MovedMatchingOptions matchingOptions);

        WorkspaceStatusOptions GetFixedOptions();

        IViewCaptionProvider GetCaptionProvider();

        IChangeTypeCheckValueProvider GetChangeTypeCheckValueProvider();
    }
}
