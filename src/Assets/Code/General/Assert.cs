/*
 * Sends debug messages to LoggingManager's console log and daily file.
 */
namespace Assets.Code.General
{
    public static class Assert
    {
        public static void Debug(string message)
        {
            LoggingManager.Instance.debugLog(message);
        }
    }
}
