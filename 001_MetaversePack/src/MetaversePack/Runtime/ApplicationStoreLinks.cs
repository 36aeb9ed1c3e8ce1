/*
 * Holds one store link string per platform in a ScriptableObject asset: Android, Apple iOS, Apple
 * Mac, Meta and Pico, each set in the Inspector.
 */
using UnityEngine;

namespace MetaversePack.Runtime
{
    public class ApplicationStoreLinks : ScriptableObject
    {
        [Tooltip("Store Android")]
        public string playStore;
        [Tooltip("Store Apple iOS")]
        public string appStoreIos;
        [Tooltip("Store Apple Mac")]
        public string appStoreMac;
        [Tooltip("Store Meta Visori")]
        public string metaQuestStore;
        [Tooltip("Store Pico Visori")]
        public string picoStore;
    }
}
