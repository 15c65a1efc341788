/*
 * Defines byte-sized codes for the result status of tube messages and for the tube message types.
 */
namespace PlasticPipe.Tube
{
    public enum TubeResultStatus : byte
    {
        /// <summary>
        /// No values are given, so OK is 0 and ERROR is 1.
        /// </summary>
        OK,
        ERROR,
    }

    public enum TubeMessagesTypes : byte
    {
        CREATE_CONTROL_CONN = 1,
        /// <summary>
        /// This is 2, and each later member adds one, so inserting or reordering members shifts
        /// every later value.
        /// </summary>
        CREATE_CONTROL_CONN_RESP,
        CREATE_DATA_CONN,
        CLIENT_CREATE_DATA_CONN,
        CREATE_DATA_CONN_ACK,
        CREATE_DATA_CONN_RESP,
        OPEN_TUBE_SESSION,
        OPEN_TUBE_SESSION_RESP,
        CREATE_TUBE,
        CREATE_TUBE_RESP,
        DELETE_TUBE,
        DELETE_TUBE_RESP,
        USER_TUBES,
        USER_TUBES_RESPONSE,
        SHARED_WITH_USER_TUBES,
        SHARED_WITH_USER_TUBES_RESPONSE,
        KEEP_ALIVE_CONTROL_CONN,
    }
}
