/*
 * Message type bytes this client writes to the server.
 */
namespace FalloutClient
{
    enum DataTypeSend
    {
        Mouse,
        LMouseDown,
        LMouseUp,
        RMouseDown,
        RMouseUp,
        TakeChar,
        ReleaseChar,
    }
}
