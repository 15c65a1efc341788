/*
 * Applies a shelve's diffs to the workspace one mount at a time, all inside a single main
 * workspace transaction. Each diff or batch runs through ProtectedApplyDiff, so a failure is
 * logged and added to the returned error list while the rest carry on. Within a mount, plain adds
 * are buffered and flushed as one copy batch before every delete or move and again at the end.
 * Content changes are applied one at a time with overwrite, and changes that only touch filesystem
 * protection are gathered and applied last in a single batch.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.CheckIn;
using Codice.Client.BaseCommands.Merge;
using static Codice.Client.BaseCommands.Merge.ApplyMerge;
using Codice.Client.BaseCommands.Merge.ApplyMergeOperations;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using static Codice.CM.Common.Merge.ConflictPath;
using Codice.CM.WorkspaceServer;
using Codice.LogWrapper;

namespace Codice.Client.GameUI.Shelve {

  public static class ApplyPartialShelve {

    public static List<ErrorMessage> Apply(
        WorkspaceInfo wkInfo,
        List<ChangesByMount> changesByMount,
        UpdateProgress updateProgress,
        IWorkspaceTreeHandler wkTreeHandler,
        IOperationsHandler opsHandler) {
      List<ErrorMessage> errors = new List<ErrorMessage>();
      // The transaction is opened before the try, so the finally commits it even when a mount
      // throws part-way through.
      TransactionManager.Get().CreateMainWorkspaceTransaction(
          wkInfo, LockingOperationType.Merge);

      try {
        foreach (ChangesByMount mountChanges in changesByMount) {
          ApplyShelveByMount(
              wkInfo, mountChanges, errors, updateProgress, wkTreeHandler, opsHandler);
        }
        return errors;
      } finally {
        TransactionManager.Get().CommitMainWorkspaceTransaction(wkInfo);
      }
    }

    static void ApplyShelveByMount(
        WorkspaceInfo wkInfo,
        ChangesByMount mountChanges,
        List<ErrorMessage> errors,
        UpdateProgress updateProgress,
        IWorkspaceTreeHandler wkTreeHandler,
        IOperationsHandler opsHandler) {
      // Maps diff paths to workspace paths for the delete, move, xlink and protection appliers.
      var mergeResolver = BuildPathResolver(wkInfo, mountChanges.Mount, wkTreeHandler);
      var wkNodeFinder = MergePathResolverBuilder.BuildWorkspaceNodeFinder(
          wkInfo, mountChanges.Mount, wkTreeHandler);

      var applierPath = new OperationsApplierPath(wkInfo, mergeResolver);

      // Holds consecutive adds so they go through one ApplyCopied call instead of one call per
      // item.
      List<Difference> adds = new List<Difference>();
      List<Difference> fsProtectionChanges = new List<Difference>();
      foreach (Difference diff in mountChanges.Diffs) {
        switch (diff.Status) {
          case Difference.DiffNodeStatus.Added:
            // Xlink adds are not buffered and are created at once.
            if (diff is DiffXlinkChanged) {
              ProtectedApplyDiff(
                  mountChanges.Mount, diff, errors,
                  () => ShelveOperationsApplier.ApplyAddedXlink(
                      mountChanges.Mount, (DiffXlinkChanged)diff, applierPath, opsHandler));
              break;
            }

            adds.Add(diff);
            break;
          case Difference.DiffNodeStatus.Deleted:
            // Pending adds are flushed first so they keep their place in the sequence. For
            // example, [Add a, Add b, Delete c, Add d] becomes ApplyCopied([a, b]), Delete c, then
            // ApplyCopied([d]).
            FlushAdds(mountChanges.Mount, wkInfo, adds, errors,
                wkNodeFinder, updateProgress, opsHandler);
            ProtectedApplyDiff(
                mountChanges.Mount, diff, errors,
                () => ShelveOperationsApplier.ApplyDelete(
                    mountChanges.Mount, diff, applierPath));
            break;
          case Difference.DiffNodeStatus.Moved:
            FlushAdds(mountChanges.Mount, wkInfo, adds, errors,
                wkNodeFinder, updateProgress, opsHandler);
            ProtectedApplyDiff(
                mountChanges.Mount, diff, errors,
                () => ShelveOperationsApplier.ApplyMove(
                    mountChanges.Mount, (DiffMoved)diff, applierPath));
            break;
          case Difference.DiffNodeStatus.Changed:
            // Protection-only changes are held back until every other diff of this mount has been
            // applied.
            if (diff.OnlyChangedItemFsProtection) {
              fsProtectionChanges.Add(diff);
              break;
            }

            ProtectedApplyDiff(
                mountChanges.Mount, diff, errors,
                () => ShelveOperationsApplier.ApplyChange(
                    mountChanges.Mount, wkInfo, diff,
                    wkNodeFinder, updateProgress, opsHandler));
            break;
          default:
            // This exception is raised outside ProtectedApplyDiff, so it is not recorded in
            // errors. It leaves Apply, whose finally still commits the transaction.
            throw new Exception("Unexpected operation type");
        }
      }

      // Flushes the adds that trail the last delete or move.
      FlushAdds(mountChanges.Mount, wkInfo, adds, errors,
                wkNodeFinder, updateProgress, opsHandler);

      if (fsProtectionChanges.Count == 0)
        return;

      // Any failure of the whole batch is reported under the first change's path.
      ProtectedApplyDiff(
          mountChanges.Mount, fsProtectionChanges[0], errors,
          () => ShelveOperationsApplier.ApplyFsProtectionChange(
              fsProtectionChanges, applierPath, opsHandler));
    }

    static void FlushAdds(
        MountPointWithPath mount,
        WorkspaceInfo wkInfo,
        List<Difference> adds,
        List<ErrorMessage> errors,
        WorkspaceNodeFinder wkNodeFinder,
        UpdateProgress updateProgress,
        IOperationsHandler opsHandler) {
      if (adds.Count == 0)
        return;

      // A failure anywhere in the batch is reported once, under the path of the first add.
      ProtectedApplyDiff(
          mount, adds[0], errors,
          () => ShelveOperationsApplier.ApplyCopied(
              mount, wkInfo, adds, CopyOperationsApplier.MergeDownloadOptions.None,
              wkNodeFinder, updateProgress, opsHandler));
      // The buffer is cleared even after a failure, so failed adds are never retried by a later
      // flush.
      adds.Clear();
    }

    /// <summary>
    /// Catches any exception from applyDiff. It logs the message as a warning and the stack trace
    /// at debug level, then records the full repository path of the diff with the message.
    /// </summary>
    static void ProtectedApplyDiff(
        MountPointWithPath mount,
        Difference diff,
        List<ErrorMessage> errors,
        System.Action applyDiff) {
      try {
        applyDiff();
      } catch (Exception ex) {
        string cmPath = mount.GetFullCmPath(diff.Path);

        mLog.WarnFormat("Error applying diff '{0}': {1}",
            cmPath, ex.Message);
        mLog.DebugFormat("Stack trace:{0}{1}",
            Environment.NewLine, ex.StackTrace);

        errors.Add(new ErrorMessage(cmPath, ex.Message));
      }
    }

    static MergeMountedPathResolver BuildPathResolver(
        WorkspaceInfo wkInfo,
        MountPointWithPath mount,
        IWorkspaceTreeHandler wkTreeHandler) {
      WorkspaceNodeFinder wkNodeFinder =
          MergePathResolverBuilder.BuildWorkspaceNodeFinder(
              wkInfo, mount, wkTreeHandler);

      return new MergeMountedPathResolver(wkNodeFinder, mount);
    }

    static class ShelveOperationsApplier {
      internal static void ApplyDelete(
          MountPointWithPath mount,
          Difference deleted,
          OperationsApplierPath applierPath) {
        string diffWkPath = applierPath.GetDiffWkPath(deleted);

        // An unresolved path throws, and ProtectedApplyDiff turns that into an error entry.
        if (string.IsNullOrEmpty(diffWkPath))
          throw new Exception(
              BaseCommandsLocalization.GetString(
                  BaseCommandsLocalization.Name.DeleteCannotBeApplied, mount.GetFullCmPath(deleted.Path)));

        DeleteModifiers modifiers =
            DeleteModifiers.DeleteOnDisk |
            DeleteModifiers.CheckOutParent |
            DeleteModifiers.SkipCloakedCheck |
            DeleteModifiers.PreserveChanged;

        BaseCommandsImpl baseCommands = new BaseCommandsImpl();
        baseCommands.Delete(diffWkPath, modifiers);
      }

      internal static void ApplyMove(
          MountPointWithPath mount,
          DiffMoved moved,
          OperationsApplierPath applierPath) {
        string srcWkPath = applierPath.GetMoveSrcWkPath(moved);
        string dstWkPath = applierPath.GetMoveDstWkPath(moved);

        if (string.IsNullOrEmpty(srcWkPath) || string.IsNullOrEmpty(dstWkPath)) {
          throw new Exception(
              BaseCommandsLocalization.GetString(
                  BaseCommandsLocalization.Name.MoveCannotBeApplied, mount.GetFullCmPath(moved.SrcPath), mount.GetFullCmPath(moved.DstPath)));
        }

        // When source and destination resolve to the same workspace path there is nothing to move.
        if (srcWkPath == dstWkPath)
          return;

        MoveModifiers modifiers =
            MoveModifiers.Silent |
            MoveModifiers.MoveOnDisk |
            MoveModifiers.SkipCloakedCheck;

        BaseCommandsImpl baseCommands = new BaseCommandsImpl();
        baseCommands.Move(srcWkPath, dstWkPath, modifiers);
      }

      internal static void ApplyChange(
          MountPointWithPath mount,
          WorkspaceInfo wkInfo,
          Difference change,
          WorkspaceNodeFinder wkNodeFinder,
          UpdateProgress updateProgress,
          IOperationsHandler opsHandler) {
        // Reuses the copy path with a one-element list. It passes AllowOverwrite so the changed
        // content can replace the existing item, whereas added items are flushed with None.
        ApplyCopied(
            mount, wkInfo, new List<Difference> { change },
            CopyOperationsApplier.MergeDownloadOptions.AllowOverwrite,
            wkNodeFinder, updateProgress, opsHandler);
      }

      internal static void ApplyAddedXlink(
          MountPointWithPath mount,
          DiffXlinkChanged add,
          OperationsApplierPath applierPath,
          IOperationsHandler opsHandler) {
        string wkPath = applierPath.GetDiffWkPath(add);

        // The xlink is registered through the operations handler first. The directory is then
        // created on disk if needed, and its protection is set last.
        opsHandler.CreateXlink(
            wkPath,
            XlinkResolver.Get().ConvertXlinkToClientXlink(add.Xlink, mount.RepSpec),
            add.ItemFSProtection);

        if (!BaseServices.DirectoryExists(wkPath))
          BaseServices.CreateDirectory(wkPath);

        BaseServices.SetItemFSProtection(
            wkPath, true, add.ItemFSProtection, true);
      }

      internal static void ApplyCopied(
          MountPointWithPath mount,
          WorkspaceInfo wkInfo,
          List<Difference> copieds,
          CopyOperationsApplier.MergeDownloadOptions options,
          WorkspaceNodeFinder wkNodeFinder,
          UpdateProgress updateProgress,
          IOperationsHandler opsHandler) {
        DiffsToApplyAdapter dtoAdap = new DiffsToApplyAdapter(
            wkInfo, mount, wkNodeFinder, new PathInUseChecker());
        // Turns the diffs into the workspace tree nodes that the later download and update steps
        // work on.
        dtoAdap.Adapt(copieds, false);

        List<WorkspaceTreeNode> wkNodes = dtoAdap.WkNodes;
        MergeOperationsApplier.PromoteCopiedToShelveRevisions(wkNodes);

        MergeWorkspaceOperations mergeOps = new MergeWorkspaceOperations(opsHandler);
        ApplyMerge.Timers timers = new ApplyMerge.Timers();

        List<RevisionInfo> lockedDstRevInfos;
        // The steps run in order: download and lock the items, update the workspace with the
        // nodes, then check out the paths that were locked during the download.
        List<string> lockedDstWkPaths = CopyOperationsApplier.DownloadAndLockCopiedItems(
           wkInfo, mount.RepSpec, wkNodes, options, mergeOps,
           new ApplyCopiedNotifier(), timers, updateProgress, out lockedDstRevInfos);

        CopyOperationsApplier.UpdateWorkspace(wkInfo, wkNodes, mergeOps, timers);
        CopyOperationsApplier.CheckoutLocks(lockedDstWkPaths);
      }

      internal static void ApplyFsProtectionChange(
          List<Difference> changes,
          OperationsApplierPath applierPath,
          IOperationsHandler opsHandler) {
        // paths and fsProtections are parallel arrays indexed like changes. Each item's protection
        // is set on disk inside the loop. Afterwards all paths are checked out and their
        // protections recorded in the workspace, each in a single call.
        string[] paths = new string[changes.Count];
        int[] fsProtections = new int[changes.Count];
        for (int i = 0; i < changes.Count; i++) {
          Difference change = changes[i];
          paths[i] = applierPath.GetDiffWkPath(change);
          fsProtections[i] = change.ItemFSProtection;

          InternalProcessMerges.FSProtections.SetItemFsProtectionOnDisk(
              paths[i],
              change.ItemFSProtection,
              change.IsDirectory);
        }

        MergeWorkspaceOperations mergeOps = new MergeWorkspaceOperations(opsHandler);
        mergeOps.OpCheckout(paths, OpCheckoutOptions.None);
        mergeOps.OpSetItemFsProtection(paths, fsProtections);
      }

      /// <summary>
      /// Discards every merge notification, since this path has no output to report to.
      /// </summary>
      class ApplyCopiedNotifier : ApplyMerge.INotifyMessage {
        void ApplyMerge.INotifyMessage.NotifyMsg(string msg) { }
        void ApplyMerge.INotifyMessage.NotifyMerge(string msg, params object[] rawFields) { }
        void ApplyMerge.INotifyMessage.NotifyRawError(string msg, params object[] rawFields) { }
      }

      /// <summary>
      /// Reports no path as in use and returns an empty separator.
      /// </summary>
      class PathInUseChecker : ICheckPathInUse {
        bool ICheckPathInUse.IsPathInUse(string path) { return false; }
        string ICheckPathInUse.GetPathSeparator() { return string.Empty; }
      }
    }

    /// <summary>
    /// Used by ProtectedApplyDiff to log failed diffs.
    /// </summary>
    static readonly ILog mLog = LogManager.GetLogger("Merge");
  }
}
