/*
 * Holds per-floor flags for building and visibility, plus a hook that takes an entering character.
 */
using UnityEngine;

public class BaseFloor : MonoBehaviour
{
    [SerializeField] public bool CanBuildOn = false;
    [SerializeField] public bool IsVisible = true;

    public void OnFloorEnter(GameObject character)
    {

    }
}
