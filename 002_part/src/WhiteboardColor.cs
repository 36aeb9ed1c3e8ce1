/*
 * Asset describing one brush colour, with a flag marking it as the board's default.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "WhiteboardColor", menuName = "ScriptableObjects/WhiteboardColor", order = 1)]
public class WhiteboardColor : ScriptableObject
{
    public Color brushColor;
    public bool defaultColor;
}
