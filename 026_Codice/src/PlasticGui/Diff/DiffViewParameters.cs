/*
 * Input bundle for opening a diff view: content and comparison settings for both sides, metadata
 * of the reviewed object, executors for diff, external diff and review actions, content and diff
 * annotate loaders, and the selected entry.
 */
using PlasticGui.Diff.Annotate;
using Codice.Client.Commands;
using Codice.CM.Client.Gui;

namespace PlasticGui.Diff
{
    public class DiffViewParameters
    {
        public string LeftContent;
        public string RightContent;
        public string ComparisonMethod;
        public string TextEncoding;
        public DiffViewObjectMetadata ReviewedObjectMetadata;
        public IDiffActionsExecutor DiffActionsExecutor;
        public IExternalDiffExecutor ExternalDiffExecutor;
        public IDiffReviewActionsExecutor DiffReviewActionsExecutor;
        public IAnnotateLoader<AnnotatedLine> ContentAnnotateLoader;
        public IDiffAnnotateLoader<DiffAnnotation> DiffAnnotateLoader;
        public DiffViewEntryDescriptor SelectedItem;
    }
}
