/*
 * Collects which mounts have been confirmed and which after-checkin triggers failed, then folds
 * all trigger failures into one exception. The message has one "repSpec: message" line per failed
 * mount.
 */
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.CM.Common;

using System.Collections.Generic;
using System;

namespace Codice.Client.GameUI.Checkin
{
    public class ConfirmedMounts
    {
        public void Add(MountPointId mountId)
        {
            // The dictionary acts as a set. Adding the same mount id a second time throws, as does
            // recording two trigger errors for one mount.
            mMounts.Add(mountId, null);
        }

        public void AddAfterCheckinTriggerError(
            MountPoint mount, Exception ex)
        {
            mFailedTriggers.Add(mount, ex);
        }

        internal bool IsConfirmed(MountPointId mountId)
        {
            return mMounts.ContainsKey(mountId);
        }

        internal bool HasFailedAfterCheckinTriggers()
        {
            return mFailedTriggers.Count > 0;
        }

        internal CmAfterTriggerException GetAfterCheckinTriggerError()
        {
            String failedTriggers = string.Empty;

            foreach (KeyValuePair<MountPoint, Exception> failedTrigger in mFailedTriggers)
            {
                failedTriggers +=
                    string.Format(
                        "{0}: {1}{2}",
                        failedTrigger.Key.RepSpec,
                        failedTrigger.Value.Message,
                        Environment.NewLine);
            }

            // Removes the newline after the last entry so the message has no trailing line break.
            // For example, two failures become two lines joined by a single newline.
            failedTriggers =
                failedTriggers.Substring(
                    0,
                    failedTriggers.Length - Environment.NewLine.Length); 

            return new CmAfterTriggerException("TRIGGER_ERROR_MSG", failedTriggers);
        }

        Dictionary<MountPointId, object> mMounts =
            new Dictionary<MountPointId, object>();

        Dictionary<MountPoint, Exception> mFailedTriggers =
            new Dictionary<MountPoint, Exception>();
    }
}
