/*
 * Spawns one avatar per viewer name from a random prefab at a random spawn point, skipping names
 * that already have one. SpawnAvatar takes explicit values, which match one entry of SaveGame's
 * parallel arrays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps one avatar per viewer, each made from a random avatar prefab at a random spawn point.
/// </summary>
public class ViewerAvatars : MonoBehaviour {
    public static ViewerAvatars Instance;

    public List<Vector3> spawnPoints = new List<Vector3>();
    public List<Avatar> activeViewerAvatars = new List<Avatar>();
    [SerializeField] private Avatar[] avatarPrefabs;

    void Awake() {
        Instance = this;
    }

    public void AddNewViewerAvatar(string userName) {
        if (activeViewerAvatars.Exists(a => a.userName == userName)) {
            return;
        }
        // With ints the upper bound is excluded, so each spawn point can be picked and the index
        // never runs past the list.
        var spawnPoint = spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Count)];
        SpawnAvatar(UnityEngine.Random.Range(0, avatarPrefabs.Length), spawnPoint, Quaternion.identity, userName, DateTime.Now);
    }

    public void SpawnAvatar(int avatarIndex, Vector3 position, Quaternion rotation, string userName, DateTime created) {
        var avatar = Instantiate(avatarPrefabs[avatarIndex], position, rotation);
        avatar.LoadFromSave(userName, created);
        // The prefab index is kept on the avatar; it is the same value SaveGame holds per viewer
        // in viewerAvatarIndex.
        avatar.avatarIndex = avatarIndex;
        activeViewerAvatars.Add(avatar);
    }
}
