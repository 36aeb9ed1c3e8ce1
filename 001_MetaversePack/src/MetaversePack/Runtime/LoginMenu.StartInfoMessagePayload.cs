/*
 * Serializable shapes for the start-up message exchange: the reply that JsonUtility reads and the
 * request body carrying the app prefix and version.
 */
using System;

namespace MetaversePack.Runtime
{
    [Serializable]
    public class StartInfoMessagePayload
    {
        public string Code;
        public string Data;
    }

    [Serializable]
    public class StartInfoMessageSendPayload
    {
        public string prefix;
        public string version;
    }
}
