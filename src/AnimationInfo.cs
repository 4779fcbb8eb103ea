/*
 * Serializable record describing one sprite-sheet animation clip.
 */
using UnityEngine;

[System.Serializable]
public struct AnimationInfo {
    public Texture2D Sheet;
    public int Frames;
    public Vector2 Offset;
    public string Name;
}
