/*
 * Describes one selectable classroom scenario: a name, a preview sprite, a scene, and a flag that
 * hides it from the local list.
 */
using MetaversePack.Tools;
using UnityEngine;

    [CreateAssetMenu(fileName = "Metaclass Scenario Info", menuName = "ScriptableObjects/Metaclass Scenario", order = 6)]
    public class MetaclassScenarioInfo : ScriptableObject
    {
        public bool excludeFromList;
        public string scenarioName;
        public Sprite scenarioPreview;
        public SceneReference scenarioScene;
    }
