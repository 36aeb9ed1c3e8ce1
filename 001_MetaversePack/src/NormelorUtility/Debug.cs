namespace NormelorUtility
{
    /// <summary>
    /// Logging with a level, forwarded to Unity's console.
    /// </summary>
    public static class Debug
    {
        /// <summary>
        /// Level of a message.
        /// </summary>
        public enum LogType
        {
            Verbose,
            Warning,
            Error
        }

        /// <summary>
        /// Writes the message to Unity's log at its level.
        /// </summary>
        public static void LogMessage(string message, LogType type)
        {
            switch (type)
            {
                case LogType.Error:
                    UnityEngine.Debug.LogError(message);
                    break;
                case LogType.Warning:
                    UnityEngine.Debug.LogWarning(message);
                    break;
                default:
                    UnityEngine.Debug.Log(message);
                    break;
            }
        }
    }
}
