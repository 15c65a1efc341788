/*
 * Holds the three targets a switch can be given: a positional object name, a label and a
 * changeset. The options are valid when at least one is set and label and changeset are not both
 * set. A null or empty string counts as unset.
 */
namespace Codice.Client.BaseCommands
{
    internal class SwitchOptions
    {
        internal string ObjectName;
        internal string Label;
        internal string Changeset;

        internal bool AreValidOptions()
        {
            // Example: Label "L" with Changeset "5" is rejected even if ObjectName is also set. A
            // name plus a label is accepted.
            if (IsLabelSpecified() && IsChangesetSpecified())
                return false;

            return (IsObjectSpecified() || IsLabelSpecified() || IsChangesetSpecified());
        }

        internal bool IsLabelSpecified()
        {
            return IsSpecified(Label);
        }

        internal bool IsChangesetSpecified()
        {
            return IsSpecified(Changeset);
        }

        internal bool IsObjectSpecified()
        {
            return IsSpecified(ObjectName);
        }

        bool IsSpecified(string name)
        {
            return !string.IsNullOrEmpty(name);
        }
    }
}
