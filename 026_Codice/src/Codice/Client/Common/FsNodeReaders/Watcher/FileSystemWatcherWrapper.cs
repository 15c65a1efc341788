/*
 * Presents one watcher surface over either the .NET FileSystemWatcher or a MonoFileSystemWatcher,
 * chosen once in the constructor by whether the process runs under Mono. Only one of the two
 * fields is set. Every property, event accessor and Dispose forwards to the .NET watcher when it
 * exists and otherwise to the Mono one. Callers such as DotNetFsWatcher can therefore configure,
 * subscribe and dispose without knowing which watcher backs them.
 */
using System.IO;

using Codice.Utils;

namespace Codice.Client.Common.FsNodeReaders.Watcher
{
    internal class FileSystemWatcherWrapper
    {
        internal FileSystemWatcherWrapper(string rootPath)
        {
            // The choice is fixed for the lifetime of the wrapper; the other field stays null,
            // which the null checks below rely on.
            if (PlatformIdentifier.IsRunningUnderMono())
                mMonoFsWatcher = new MonoFileSystemWatcher(rootPath);
            else
                mDotNetNetWatcher = new FileSystemWatcher(rootPath);
        }

        internal bool EnableRaisingEvents
        {
            get
            {
                // A null .NET watcher means the Mono one was created, so the getter reads from
                // that instead.
                return mDotNetNetWatcher != null ?
                    mDotNetNetWatcher.EnableRaisingEvents :
                    mMonoFsWatcher.EnableRaisingEvents;
            }
            set
            {
                // Setting this starts or pauses delivery of notifications on the underlying
                // watcher.
                if (mDotNetNetWatcher != null)
                {
                    mDotNetNetWatcher.EnableRaisingEvents = value;
                    return;
                }

                mMonoFsWatcher.EnableRaisingEvents = value;    
            }
        }

        /// <summary>
        /// When true, the underlying watcher reports changes anywhere in the tree under the root,
        /// not just in its direct entries.
        /// </summary>
        internal bool IncludeSubdirectories
        {
            get
            {
                return mDotNetNetWatcher != null ?
                    mDotNetNetWatcher.IncludeSubdirectories :
                    mMonoFsWatcher.IncludeSubdirectories;
            }
            set
            {
                if (mDotNetNetWatcher != null)
                {
                    mDotNetNetWatcher.IncludeSubdirectories = value;
                    return;
                }

                mMonoFsWatcher.IncludeSubdirectories = value;    
            }
        }

        /// <summary>
        /// The value is passed straight through; which flags are honoured is up to the underlying
        /// watcher.
        /// </summary>
        internal NotifyFilters NotifyFilter
        {
            get
            {
                return mDotNetNetWatcher != null ?
                    mDotNetNetWatcher.NotifyFilter :
                    mMonoFsWatcher.NotifyFilter;
            }
            set
            {
                if (mDotNetNetWatcher != null)
                {
                    mDotNetNetWatcher.NotifyFilter = value;
                    return;
                }

                mMonoFsWatcher.NotifyFilter = value;
            }
        }

        internal event RenamedEventHandler Renamed
        {
            // Handlers are attached to the underlying watcher itself, so they run on whatever
            // thread it raises events on.
            add
            {
                if (mDotNetNetWatcher != null)
                {
                    mDotNetNetWatcher.Renamed += value;
                    return;
                }

                mMonoFsWatcher.Renamed += value;
            }

            // Removal forwards the same delegate, so the caller must pass the instance it added
            // for the detach to take effect.
            remove
            {
                if (mDotNetNetWatcher != null)
                {
                    mDotNetNetWatcher.Renamed -= value;
                    return;
                }

                mMonoFsWatcher.Renamed -= value;
            }
        }

        internal event FileSystemEventHandler Changed
        {
            add
            {
                if (mDotNetNetWatcher != null)
                {
                    mDotNetNetWatcher.Changed += value;
                    return;
                }

                mMonoFsWatcher.Changed += value;
            }

            remove
            {
                if (mDotNetNetWatcher != null)
                {
                    mDotNetNetWatcher.Changed -= value;
                    return;
                }

                mMonoFsWatcher.Changed -= value;
            }
        }

        internal event FileSystemEventHandler Deleted
        {
            add
            {
                if (mDotNetNetWatcher != null)
                {
                    mDotNetNetWatcher.Deleted += value;
                    return;
                }

                mMonoFsWatcher.Deleted += value;
            }

            remove
            {
                if (mDotNetNetWatcher != null)
                {
                    mDotNetNetWatcher.Deleted -= value;
                    return;
                }

                mMonoFsWatcher.Deleted -= value;
            }
        }

        internal event FileSystemEventHandler Created
        {
            add
            {
                if (mDotNetNetWatcher != null)
                {
                    mDotNetNetWatcher.Created += value;
                    return;
                }

                mMonoFsWatcher.Created += value;
            }

            remove
            {
                if (mDotNetNetWatcher != null)
                {
                    mDotNetNetWatcher.Created -= value;
                    return;
                }

                mMonoFsWatcher.Created -= value;
            }
        }

        /// <summary>
        /// Forwarded like the other events; DotNetFsWatcher subscribes to it to request a full
        /// clean when the watcher reports a failure.
        /// </summary>
        internal event ErrorEventHandler Error
        {
            add
            {
                if (mDotNetNetWatcher != null)
                {
                    mDotNetNetWatcher.Error += value;
                    return;
                }

                mMonoFsWatcher.Error += value;
            }

            remove
            {
                if (mDotNetNetWatcher != null)
                {
                    mDotNetNetWatcher.Error -= value;
                    return;
                }

                mMonoFsWatcher.Error -= value;
            }
        }

        /// <summary>
        /// The class does not implement IDisposable, so the owner calls this explicitly, as
        /// DotNetFsWatcher.Stop does before dropping its reference.
        /// </summary>
        internal void Dispose()
        {
            if (mDotNetNetWatcher != null)
            {
                mDotNetNetWatcher.Dispose();
                return;
            }

            mMonoFsWatcher.Dispose();
        }

        /// <summary>
        /// Set only when not running under Mono.
        /// </summary>
        FileSystemWatcher mDotNetNetWatcher;
        /// <summary>
        /// Set only when running under Mono.
        /// </summary>
        MonoFileSystemWatcher mMonoFsWatcher;
    }
}
