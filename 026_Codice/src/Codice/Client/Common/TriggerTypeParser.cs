/*
 * Parses a trigger name made of two words joined by a hyphen, in either order, into a trigger type
 * and an event type. Security triggers are a special case and are accepted only as after triggers.
 * Parse tries the security form first and falls back to the generic form. Input that matches
 * neither raises TRIGGER_NOT_EXISTS.
 */
using System;
using Codice.CM.Common;

namespace Codice.Client.Common
{
  public static class TriggerTypeParser
  {
    public static bool Parse( string strtype, out EnumTriggerType type, out EnumTriggerEventType subtype )
    {
      if ( ParseSecurityTrigger( strtype, out type, out subtype ) )
        return true;

      return ParseTriggerType( strtype, out type, out subtype );
    }

    static bool ParseSecurityTrigger( string strtype, out EnumTriggerType type, out EnumTriggerEventType subtype )
    {
      // A bare "security", in any letter case, is expanded to "after-security" so that it parses
      // as an after security trigger.
      if ( strtype.ToLower().Equals( "security" ) )
        strtype = string.Format( "{0}-{1}", 
          "after", 
          "security" );

      ParseTriggerType( strtype, out type, out subtype );

      // Returning false lets Parse retry with the generic parser; a security trigger with any
      // other event throws instead.
      if ( type != EnumTriggerType.security )
        return false;

      if ( subtype != EnumTriggerEventType.after )
        throw new CmException( "TRIGGER_NOT_EXISTS" );

      return true;
    }

    static bool ParseTriggerType( string strtype, out EnumTriggerType type, out EnumTriggerEventType subtype )
    {
      if ( strtype.IndexOf ( "-" ) == -1 )
        throw new CmException( "TRIGGER_NOT_EXISTS" );

      string[] parts = strtype.Split( new char[]{'-' } );

      // Tries the second word as the type first, as in "after-security", then the reversed order;
      // only the first two hyphen-separated words are read.
      if ( ParseTrigger( parts[ 1 ], parts[ 0 ], 
        out type, out subtype ) )
      {
        return true;
      }

      if ( ParseTrigger( parts[ 0 ], parts[ 1 ],
        out type, out subtype ) )
      {
        return true;
      }

      throw new CmException( "TRIGGER_NOT_EXISTS" );
    }

    static bool ParseTrigger( string strtype, string strsubtype, out EnumTriggerType type, out EnumTriggerEventType subtype )
    {
      try
      {
        type = (EnumTriggerType)Enum.Parse( typeof( EnumTriggerType ),
          strtype, true );

        subtype = (EnumTriggerEventType)Enum.Parse( typeof( EnumTriggerEventType ),
          strsubtype, true );

        return true;
      }
      catch
      {
        // The out parameters must be assigned even on failure.
        AssignDefaultTrigger( out type, out subtype );

        return false;
      }
    }

    static void AssignDefaultTrigger(
      out EnumTriggerType type, out EnumTriggerEventType subtype )
    {
      type = EnumTriggerType.merge;
      subtype = EnumTriggerEventType.after;
    }
  }
}
