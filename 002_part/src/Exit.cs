using UnityEngine;

public class Exit : MonoBehaviour
{
    void Update()
    {
        if (Input.GetKey("escape"))
        {
            #if UNITY_EDITOR
            if(UnityEditor.EditorApplication.isPlaying == true)
                UnityEditor.EditorApplication.isPlaying=false;
            #endif

            Application.Quit();
        }
    }
}
