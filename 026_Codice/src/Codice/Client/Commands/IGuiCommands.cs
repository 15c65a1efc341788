using System.Windows.Forms;

using Codice.CM.Common;

namespace Codice.Client.Commands
{
    /// <summary>
    /// Dialog-based commands for Windows Forms clients.
    /// </summary>
    public interface IGuiCommands
    {
        /// <summary>
        /// This function Shows the select workspace dialog with set of Radio Buttons:
        ///  -Use active workspace
        ///  -Use this workspace... (enabling the following combo box)
        ///  -Without working item
        ///  -Create new workspace
        /// and returns the selected WorkspaceInfo  in the dialog
        /// </summary>
        /// <remarks>
        /// This function Shows the select workspace dialog - Backward compatible mode.
        /// </remarks>
        /// <seealso cref="WorkspaceInfo" />
        /// <returns> The selected WorkspaceInfo </returns>
        WorkspaceInfo SelectWorkspace();

        /// <summary>
        /// This function opens the Create a new Work Space Dialog
        /// </summary>
        /// <param name="cmd">
        /// The IBaseCommands that give acces to the commands interface
        /// </param>
        /// <param name="workspaceName">
        ///     The default name of the Workspace                                                                     
        /// </param>
        /// <param name="workspacePath">
        /// The default Path of the Workspace                                            
        /// </param>
        /// <returns>
        /// The WorkspaceInfo created or null if the dialog was cancelled
        /// </returns>
        WorkspaceInfo CreateWorkspace(
            IBaseCommands cmd,
            string workspaceName,
            string workspacePath);

        /// <summary>
        /// This function tries to open the VS.NET project contained in the workspace
        /// found in wkinfo.
        /// </summary>
        /// <param name="wkinfo">
        /// A WorkspaceInfo object identifying the workspace.
        /// </param>
        string OpenVSProject(WorkspaceInfo wkinfo);

        /// <summary>
        /// Not supported currently                                  
        /// </summary>
        void InitWorkspaceServer(WorkspaceInfo info);

        /// <summary>
        /// Inits the client server connection. Only needed if you want
        /// to connect to the server without opening the client config
        /// dialog if the connection fails. Otherwise, just call the
        /// actual function you expected to call (i.e. PlasticGui.NewWorkspaceWindow(),
        /// PlasticGui.FindProgressWindow())
        /// </summary>
        /// <returns>If the client could connect to the server</returns>
        bool InitConnection();


        /// <summary>
        ///  Gets the associated default WorkspaceInfo object for the workspace from
        ///  which the application is running.
        ///  Initially, the GUI creates a default workspace for the application, and the GUI_DEFAULT_WORKSPACE
        ///  AppConfig enviromental variable holds the name of it. This way, we can skip the workspace
        /// selection and use directly the default one.
        /// </summary>
        /// <returns>
        /// The default WorkspaceInfo
        /// </returns>
        WorkspaceInfo GetDefaultWorkspace();

        /// <summary>
        ///  Checks if the client.conf configuration file exists and
        ///  is correct for connecting to the server.
        /// </summary>
        /// <returns>true if ok</returns>
        bool CheckClientConfiguration();

        /// <summary>
        ///  Shows the client.conf Plastic configuration dialog
        /// </summary>
        /// <returns>true if ok</returns>
        bool ShowPlasticPreferences();

        /// <summary>
        /// Tells whether stack traces are shown with errors.
        /// </summary>
        bool StackTraceEnabled();

        /// <summary>
        /// Returns the server set in the client configuration.
        /// </summary>
        string GetClientConfigServer();

        /// <summary>
        /// Sets whether files are written read-only.
        /// </summary>
        void SetFilesAsReadOnlyPreference(bool value);

        /// <summary>
        /// Reads the read-only files setting.
        /// </summary>
        bool GetFilesAsReadOnlyPreference();

        /// <summary>
        /// Sets how file diffs are launched by the GUI (biff.exe) attached
        /// or as a detached process  
        /// </summary>
        void SetDiffToolViewMode(DiffToolViewMode mode);

        /// <summary>
        ///  Opens the Checkin command GUI dialog.
        ///  If either paths or comments are null it asks the user, else it does
        ///  not giving the chance to change them.                                           
        ///  </summary>
        ///  <param name="paths">
        ///     The workspace paths containing the files do checkin                 
        ///  </param>
        ///  <param name="comments">
        ///     The default comments                                         
        ///   </param>
        ///   <param name="bForced">
        ///      Force checkin even if file is not changed                                           
        ///    </param>
        ///    <param name="exceptionDelegate">
        ///      The delegate GuiException to control the errors in the graphic interface                                          
        ///    </param>
        ///  <returns> An array of New Revisions </returns>
        ///  <seealso cref="RevisionInfo" />
        RevisionInfo[] Checkin(string[] paths, string comments, bool bForced, GuiExceptionDelegate exceptionDelegate);

        ///  <summary>
        ///  Opens the checkout command GUI dialog, if either paths or comments are null
        ///  it asks the user, else it does not giving the chance to change them.
        /// The user can select 3 options on the dialog
        /// 1.- Do not check out any file -> so the function returns null
        /// 2.- Check out same as executed at the time of the commit -> fills the path
        ///     array with the same items being the open of the command
        /// 3.- Opens a tree with the items that has to be committed in order to
        ///     be removed from the other checkouts-> had the opportunity to fill the Array
        ///     of Paths.                                                                .
        /// </summary>
        ///  <param name="paths">
        ///     The workspace paths containing the files do checkin           
        ///   </param>
        ///   <param name="comments">
        ///     The default comments                                         
        ///   </param>
        ///   <param name="exceptionDelegate">
        ///      The delegate GuiException to control the errors in the graphic interface                                          
        ///    </param>
        ///  <returns>
        ///   An array of Checked out file ResvisionInfo objects
        ///  </returns>
        ///  <seealso cref="RevisionInfo" />
        RevisionInfo[] Checkout(string[] paths, string comments,
            GuiExceptionDelegate exceptionDelegate);
        /// <summary>
        ///    Makes an UndoCheckout of the paths array
        /// </summary>
        /// <param name="paths">
        ///      The workspace paths containing the files to undo checkout
        /// </param>
        /// <param name="exceptionDelegate">
        ///      The delegate GuiException to control the errors in the graphic interface                                          
        ///    </param>
        /// <returns> The checked out RevisionInfo's </returns>
        /// <seealso cref="RevisionInfo" />
        RevisionInfo[] UnCheckout(string[] paths,
            GuiExceptionDelegate exceptionDelegate);

        /// <param name="paths">
        ///The local paths to add
        /// </param>
        /// <param name="exceptionDelegate">
        ///      The delegate GuiException to control the errors in the graphic interface                                          
        ///    </param>
        /// <returns> The new RevisionsInfos for the checkin </returns>
        /// <seealso cref="RevisionInfo" />
        RevisionInfo[] Add(string[] paths, string comments,
            GuiExceptionDelegate exceptionDelegate, bool bKeepCheckedOut);

        /// <param name="file">
        ///The workspace path of the file we want to see the history
        /// </param>
        /// <returns>
        ///   Returns the History Form for the file </returns>
        /// <seealso cref="Form" />
        Form GetHistoryForm(string file);

        /// <summary>
        /// Updates the given paths with the given flags, from the GUI.
        /// </summary>
        void Update(string[] paths, UpdateFlags flags);
    }
}
