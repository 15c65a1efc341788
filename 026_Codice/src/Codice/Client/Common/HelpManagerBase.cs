/*
 * Opens a help page in the browser for a tag. The tag is looked up in the clientcommon.helpURLS
 * resources of the executing assembly, and the value found is appended to GetBaseURL, which
 * subclasses can override.
 */
using System;
using System.Reflection;
using Codice.CM.Common;
using Codice.Utils;

namespace Codice.Client.Common
{
  public class HelpManagerBase
  {
    public virtual void ShowHelp(string tag)
    {
      if (tag == null)
        return;

      string tagHref = Localization.GetStringFromResxFile(
                         tag, HELP_RESX_BASE_FILE,
                         Assembly.GetExecutingAssembly());

      string finalUri = string.Empty;

      try
      {
        // A tag with no resource entry falls back to unknown.html, which is not joined to the base
        // URL.
        if (tagHref == null)
          finalUri = "unknown.html";
        else
          finalUri = GetBaseURL() + tagHref;

        OpenBrowser.OpenThrowOnError(finalUri);
      }
      catch (Exception)
      {
        // Any failure inside the try is replaced by a plain Exception whose message is the
        // localized UnableToOpen text followed by the URI that was tried; the original exception
        // is dropped.
        string message = string.Format("{0}{1}",
                                       ClientCommonLocalization.GetString(
                                       ClientCommonLocalization.Name.UnableToOpen),
                                       finalUri);
        throw new Exception(message);
      }
    }

    protected virtual string GetBaseURL()
    {
      return BASE_URL;
    }
    
    const string HELP_RESX_BASE_FILE = "clientcommon.helpURLS";
    protected const string BASE_URL = "http://docs.example/releases/3.0.1/manuals-html/";
  }
}
