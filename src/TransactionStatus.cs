/*
 * Enumerations for transaction status and display mode; SCREEN_MODE values start at one.
 */
namespace CPHWindowsRC
{
    public enum STATUS
    {
        PENDING,
        COMPLETED,
        DISCONNECTED,
        FAILED
    }

    public enum SCREEN_MODE
    {
          WINDOW = 1
        , FULL_SCREEN
    }
}
