/*
 * Card in the scenario picker: Init fills in the preview and name from a scenario asset, and a
 * click switches the classroom to that scene.
 */
using MetaversePack.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MetaclassScenarioCard : MonoBehaviour
{
    [SerializeField] private MetaclassScenarioInfo scenarioInfo;
    [Header("Reference")]
    [SerializeField] private Image previewImage;
    [SerializeField] private TMP_Text scenarioNameText;

    public void Init(MetaclassScenarioInfo _scenarioInfo)
    {
        scenarioInfo = _scenarioInfo;
        previewImage.sprite = scenarioInfo.scenarioPreview;
        scenarioNameText.text = scenarioInfo.scenarioName;
    }

    public void SetThisScenario()
    {
        var path = scenarioInfo.scenarioScene.ScenePath.Split('/');
        // Takes the file name without its extension: "Assets/Scenes/Aula2.unity" gives "Aula2".
        var sceneName = path[path.Length - 1].Split('.')[0];

        // Choosing the scene already active does nothing.
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == sceneName) return;

        ConnectionStabilizer.activeSceneName = sceneName;
        MetaClassManager.SetMetaclassScenario(sceneName);
    }
}
