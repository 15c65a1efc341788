using System.Collections.Generic;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Finds, for each change an operation takes, the other pending changes it cannot go
    /// without, as the checker tells: a dependency that allows indirect dependencies brings its
    /// own dependencies too. Changes with no dependencies are left out of the result.
    /// </summary>
    public class ChangesDependenciesFinder<T>
    {
        public ChangesDependenciesFinder(
            IChangesDependenciesChecker checker, IChangeInfoConverter<T> converter)
        {
            mChecker = checker;
            mConverter = converter;
        }

        public List<ChangeDependencies<T>> GetDependencies(
            IList<T> changes, IList<T> dependenciesCandidates)
        {
            List<ChangeDependencies<T>> result = new List<ChangeDependencies<T>>();

            foreach (T change in changes)
            {
                if (!mChecker.AllowsDependencies(mConverter.Convert(change)))
                    continue;

                ChangeDependencies<T> dependencies = new ChangeDependencies<T>(change);
                AddDependencies(change, changes, dependenciesCandidates, dependencies.Dependencies);

                if (dependencies.Dependencies.Count > 0)
                    result.Add(dependencies);
            }

            return result;
        }

        void AddDependencies(
            T change, IList<T> changes, IList<T> candidates, List<T> result)
        {
            if (candidates == null)
                return;

            ChangeInfo changeInfo = mConverter.Convert(change);

            foreach (T candidate in candidates)
            {
                if (changes.Contains(candidate) || result.Contains(candidate))
                    continue;

                ChangeInfo candidateInfo = mConverter.Convert(candidate);

                if (!mChecker.IsDependency(changeInfo, candidateInfo))
                    continue;

                result.Add(candidate);

                if (mChecker.AllowsIndirectDependencies(candidateInfo))
                    AddDependencies(candidate, changes, candidates, result);
            }
        }

        readonly IChangesDependenciesChecker mChecker;
        readonly IChangeInfoConverter<T> mConverter;
    }
}
