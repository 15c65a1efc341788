/*
 * Routes every message, warning and question for the user through one IGuiMessage implementation
 * held in a static field. Initialize stores that implementation. Each static method passes its
 * arguments on unchanged and returns whatever the implementation answers. The field is the only
 * shared state, so Initialize has to run before any Show call, and a later Initialize replaces the
 * implementation for every caller.
 */
namespace Codice.Client.Common
{
    /// <summary>
    /// Shows messages and questions to the user through the IGuiMessage that the GUI registers
    /// with Initialize. The GUI plug-in implements IGuiMessage; this class only hands the calls on.
    /// </summary>
    public static class GuiMessage
    {
        /// <summary>
        /// The contract a GUI implements. Each static method below maps to one member with the same
        /// parameters, while ShowMessage has no static counterpart in this class.
        /// </summary>
        public interface IGuiMessage
        {
            void ShowMessage(string title, string message, GuiMessageType messageType);

            void ShowError(string message);
            void ShowError(string title, string message);

            void ShowWarning(string message);
            void ShowWarning(string title, string message);

            bool ShowQuestion(string title, string message, string positiveButtonText);

            GuiMessageResponseButton ShowQuestion(
                string title,
                string message,
                string positiveButtonText,
                string cancelButtonText,
                string negativeButtonText);

            /// <summary>
            /// Returns the button pressed and, through the out parameter, the state of the check
            /// box that checkBoxData describes.
            /// </summary>
            GuiMessageResponseButton ShowQuestionWithCheckBox(
                string title,
                string message,
                string positiveButtonText,
                string cancelButtonText,
                string negativeButtonText,
                MultiLinkLabelData checkBoxData,
                out bool bIsCheckBoxChecked);

            bool ShowYesNoQuestion(string title, string message);

            bool ShowYesNoMessage(string title, string message, GuiMessageType messageType);
        }

        /// <summary>
        /// Only two kinds exist, because errors have their own ShowError calls instead of a type
        /// value.
        /// </summary>
        public enum GuiMessageType
        {
            Informational,
            Warning
        }

        public enum GuiMessageResponseButton
        {
            Positive,
            Negative,
            Cancel
        }

        /// <summary>
        /// No lock guards the field, so set it before other threads start showing messages; passing
        /// null makes every later call fail.
        /// </summary>
        public static void Initialize(IGuiMessage guiMessage)
        {
            mGuiMessage = guiMessage;
        }

        public static void ShowError(string message)
        {
            // Throws NullReferenceException when Initialize has not run, as do all the forwarding
            // calls below.
            mGuiMessage.ShowError(message);
        }

        public static void ShowError(string title, string message)
        {
            mGuiMessage.ShowError(title, message);
        }

        public static void ShowWarning(string message)
        {
            mGuiMessage.ShowWarning(message);
        }

        public static void ShowWarning(string title, string message)
        {
            mGuiMessage.ShowWarning(title, message);
        }

        public static bool ShowQuestion(
            string title, string message, string positiveButtonText)
        {
            return mGuiMessage.ShowQuestion(title, message, positiveButtonText);
        }

        /// <summary>
        /// A null negativeButtonText shows no negative button; closing the dialog answers Cancel.
        /// </summary>
        public static GuiMessageResponseButton ShowQuestion(
            string title,
            string message,
            string positiveButtonText,
            string cancelButtonText,
            string negativeButtonText)
        {
            return mGuiMessage.ShowQuestion(
                title, message, positiveButtonText, cancelButtonText, negativeButtonText);
        }

        public static GuiMessageResponseButton ShowQuestionWithCheckBox(
            string title,
            string message,
            string positiveButtonText,
            string cancelButtonText,
            string negativeButtonText,
            MultiLinkLabelData checkBoxData,
            out bool bIsCheckBoxChecked)
        {
            // The out argument is passed straight through, so bIsCheckBoxChecked holds whatever
            // the implementation assigned to it.
            return mGuiMessage.ShowQuestionWithCheckBox(
                title, message, positiveButtonText, cancelButtonText, negativeButtonText,
                checkBoxData, out bIsCheckBoxChecked);
        }

        public static bool ShowYesNoQuestion(string title, string message)
        {
            return mGuiMessage.ShowYesNoQuestion(title, message);
        }

        /// <summary>
        /// Shows the message with the icon of messageType and answers whether the user said yes.
        /// </summary>
        public static bool ShowYesNoMessage(
            string title, string message, GuiMessageType messageType)
        {
            return mGuiMessage.ShowYesNoMessage(title, message, messageType);
        }

        /// <summary>
        /// Null until Initialize runs, and shared by every thread and caller.
        /// </summary>
        static IGuiMessage mGuiMessage;
    }
}
