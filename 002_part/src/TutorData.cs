/*
 * Asset holding a coach's name and email.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TutorData", menuName = "ScriptableObjects/TutorData", order = 3)]
public class TutorData : ScriptableObject
{
    public string tutorName, tutorEmail;
}
