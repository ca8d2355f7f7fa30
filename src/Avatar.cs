/*
 * Drives a wandering viewer avatar. Each time a state ends, a random state other than the last is
 * chosen: idles hold for a fixed time, and walks send the nav agent to a random spawn point until
 * it arrives. The two flags pair up so that each state gets a start pass and an end pass. The name
 * label is added once at Start from the current userName.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

public class Avatar : MonoBehaviour {
    public enum AvatarState {
        Idle,
        Idle2,
        Walk,
        StateMAX,
    }

    /// <summary>
    /// Starts as Idle by default, so the first pick is Idle2 or Walk.
    /// </summary>
    private AvatarState activeState;
    [SerializeField] private NavMeshAgent agent;
    [SerializeField] private Animator animator;
    private bool readyToReceiveNewState = true;
    private bool completedActiveState = true;
    /// <summary>
    /// Starts at 0, so the first idle begins on its first frame. An idle ends only once the timer
    /// is at or below 0, so a later idle also begins at once.
    /// </summary>
    private float idleTimer;
    private float idleTimerReset = 3.337f;

    public string userName;
    public DateTime avatarCreated;
    /// <summary>
    /// Which of ViewerAvatars' prefabs this avatar was made from, so a save brings back the same kind.
    /// </summary>
    public int avatarIndex;
    public TextOverObject textOverObject;

    void Start() {
        textOverObject.AddText(GameController.Instance.viewerAvatarCanvasContainer, userName);
    }

    void Update() {
        if (readyToReceiveNewState) {
            activeState = GetNewState();
            readyToReceiveNewState = false;
        }

        // With no path left and none still being found, the first pass starts a walk and the next
        // one ends it.
        if (activeState == AvatarState.Walk && !agent.hasPath && !agent.pathPending) {
            if (completedActiveState) {
                completedActiveState = false;
                MoveSomewhereElse();
                animator.SetBool("walking", true);
            }
            else {
                completedActiveState = true;
                readyToReceiveNewState = true;
                animator.SetBool("walking", false);
            }
        }

        if (activeState == AvatarState.Idle || activeState == AvatarState.Idle2) {
            idleTimer -= Time.deltaTime;
            if (idleTimer <= 0) {
                if (completedActiveState) {
                    // The idle now lasts 3.337 seconds, until the timer runs out again, and that
                    // pass ends it.
                    idleTimer = idleTimerReset;
                    completedActiveState = false;
                    if (activeState == AvatarState.Idle2) {
                        animator.SetBool("idle2", true);
                    }
                }
                else {
                    animator.SetBool("idle2", false);
                    completedActiveState = true;
                    readyToReceiveNewState = true;
                }
            }
        }
    }
    
    
    

    public void SetName(string _userName) {
        userName = _userName;
    }

    public void LoadFromSave(string _userName, DateTime _avatarCreated) {
        SetName(_userName);
        avatarCreated = _avatarCreated;
    }

    public void DestroyAvatar() {
        Destroy(textOverObject.text.gameObject);
        Destroy(gameObject);
    }

    public Vector3 GetRandomTarget() {
        // Picks a spawn point uniformly, because the integer Random.Range excludes its upper
        // bound; this needs at least one spawn point.
        return ViewerAvatars.Instance.spawnPoints[UnityEngine.Random.Range(0, ViewerAvatars.Instance.spawnPoints.Count)];
    }

    public void MoveSomewhereElse() {
        agent.SetDestination(GetRandomTarget());
    }

    private AvatarState GetNewState() {
        // Random.Range never returns StateMAX. A draw equal to the active state is drawn again, so
        // with three states each draw has a one-in-three chance to retry.
        var r = (AvatarState) UnityEngine.Random.Range(0, (int) AvatarState.StateMAX);
        if (activeState == r) {
            r = GetNewState();
        }

        return r;
    }
}
