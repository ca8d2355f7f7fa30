using UnityEngine;

/// <summary>
/// A collar sign: touching it hands its collar to PlayerController.SetActiveCollar.
/// </summary>
public class SignTrigger : MonoBehaviour {
    public Collar.Collars activeItem;
}
