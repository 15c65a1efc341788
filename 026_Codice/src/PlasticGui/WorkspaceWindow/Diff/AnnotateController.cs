/*
 * Caches annotation lists per AnnotateSpec, loads them through the injected IAnnotateLoader and
 * reports each spec's state. A key mapped to null marks a load in progress (Loading), a key with a
 * list is Calculated, and a missing key is NotCalculated. Every dictionary access happens under
 * mLock. The load itself runs outside the lock, so status queries from other threads do not wait
 * for it.
 */
using System;
using System.Collections.Generic;
using System.IO;

using PlasticGui.Diff.Annotate;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public class AnnotateController<T>
    {
        public AnnotateStatus GetAnnotateStatus(AnnotateSpec annotateSpec)
        {
            lock (mLock)
            {
                if (mAnnotatedRevisions.ContainsKey(annotateSpec))
                    return mAnnotatedRevisions[annotateSpec] == null ?
                        AnnotateStatus.Loading : AnnotateStatus.Calculated;
            }
            return AnnotateStatus.NotCalculated;
        }

        public void TryRemoveCalculatedAnnotate(AnnotateSpec annotateSpec)
        {
            lock (mLock)
            {
                if (mAnnotatedRevisions.ContainsKey(annotateSpec))
                    mAnnotatedRevisions.Remove(annotateSpec);
            }
        }

        /// <summary>
        /// Returns null both while the spec is loading and when it is absent; GetAnnotateStatus
        /// tells these two cases apart.
        /// </summary>
        public List<T> GetAnnotations(AnnotateSpec spec)
        {
            lock (mLock)
            {
                if (mAnnotatedRevisions.ContainsKey(spec))
                    return mAnnotatedRevisions[spec];
            }
            return null;
        }

        public List<T> CalculateAnnotations(AnnotateSpec annotateId)
        {
            lock (mLock)
            {
                // Any earlier result is dropped here, and a second call for the same spec starts
                // its own load.
                mAnnotatedRevisions[annotateId] = null;
            }
            try
            {
                List<T> annotations = mLoader.LoadAnnotations(
                    annotateId.Mount, 
                    annotateId.RevInfo,
                    Path.GetExtension(annotateId.LocalPath), 
                    annotateId.LocalPath);
                lock (mLock)
                {
                    // If TryRemoveCalculatedAnnotate ran during the load, this adds the entry
                    // back.
                    mAnnotatedRevisions[annotateId] = annotations;
                }
                return annotations;
            }
            catch (Exception)
            {
                // Removes the marker so the spec reads NotCalculated again, then rethrows to the
                // caller.
                lock (mLock)
                {
                    if (mAnnotatedRevisions.ContainsKey(annotateId))
                        mAnnotatedRevisions.Remove(annotateId);
                }
                throw;
            }
        }

        public AnnotateController(IAnnotateLoader<T> annotateLoader)
        {
            mLoader = annotateLoader;
        }

        readonly IAnnotateLoader<T> mLoader;
        readonly object mLock = new object();
        readonly Dictionary<AnnotateSpec, List<T>> mAnnotatedRevisions =
            new Dictionary<AnnotateSpec, List<T>>();        
    }
}
