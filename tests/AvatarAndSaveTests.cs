/*
 * These tests drive the farm scene through typed commands. One checks that a single viewer avatar
 * wanders under its name tag. Another quits, restarts on the same data path and expects the collar
 * and each avatar back exactly. A third finds a save holding a type that is not the game's, and
 * expects it to be refused and left unwritten.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class AvatarAndSaveTests {
    /// <summary>
    /// Reads the avatars of whichever scene is running, so it is only valid while a Farm is alive,
    /// and ToArray takes a snapshot.
    /// </summary>
    static Avatar[] Avatars => ViewerAvatars.Instance.activeViewerAvatars.ToArray();

    [Fact]
    public void AViewerAvatarWandersWithItsNameTagOverIt() {
        using var farm = new Farm();
        // A frame must pass before the tag's text is printed; the tag shows the name capitalised
        // while userName stays lowercase.
        Assert.Contains("AvatarNameTag - Alice: text \"Alice\"", farm.Type("do ViewerAvatars AddNewViewerAvatar alice", "wait 0.1"));
        var alice = Avatars.Single();
        var start = alice.transform.position;
        Assert.Contains(start, ViewerAvatars.Instance.spawnPoints);
        var animator = alice.GetComponent<Animator>();
        bool idle2 = false, walked = false;
        // 120 waits of 0.1 s give about 12 s of play. Within that time the avatar must at some
        // point use its second idle and walk along a path, and in every frame its tag sits exactly
        // at its screen point.
        for (int i = 0; i < 120; i++) {
            farm.Type("wait 0.1");
            idle2 |= animator.GetBool("idle2");
            walked |= animator.GetBool("walking") && alice.GetComponent<NavMeshAgent>().hasPath;
            Assert.Equal(Camera.main.WorldToScreenPoint(alice.transform.position), alice.textOverObject.text.transform.position);
        }
        Assert.True(idle2 && walked);
        // Asking for alice again adds no second avatar, so the list stays at two, in the order
        // they were added.
        farm.Type("do ViewerAvatars AddNewViewerAvatar bob", "do ViewerAvatars AddNewViewerAvatar alice");
        Assert.Equal(new[] { "alice", "bob" }, Avatars.Select(a => a.userName));
    }

    [Fact]
    public void QuittingSavesTheCollarAndAvatarsForTheNextStart() {
        string dataPath;
        (string, string, System.DateTime, Vector3, Quaternion)[] saved;
        using (var farm = new Farm()) {
            dataPath = farm.DataPath;
            farm.Type("do ViewerAvatars AddNewViewerAvatar alice", "do ViewerAvatars AddNewViewerAvatar bob",
                "do ViewerAvatars AddNewViewerAvatar carol", "wait 2");
            Farm.Get<PlayerController>("Bobby").SetActiveCollar(Collar.Collars.spikey);
            // Name, user, creation time, position and rotation must all come back identical after
            // the restart.
            saved = Avatars.Select(a => (a.name, a.userName, a.avatarCreated, a.transform.position, a.transform.rotation)).ToArray();
        }
        // At least one avatar is a clone of the sheep prefab, so the restored names must include
        // that kind too.
        Assert.Contains(saved, a => a.Item1 == "SheepAvatar(Clone)");
        Assert.True(File.Exists(Path.Combine(dataPath, "gamesave.save")));
        // A new Farm on the same data path loads the save made when the first one was disposed.
        using var next = new Farm(dataPath);
        Assert.Contains("SpikeyCollar: shown", next.Screen);
        Assert.Equal(saved, Avatars.Select(a => (a.name, a.userName, a.avatarCreated, a.transform.position, a.transform.rotation)));
        next.Type("wait 0.1");
        Assert.Contains("AvatarNameTag - Bob: text \"Bob\"", next.Screen);
    }

    [Fact]
    public void ASaveNamingAForeignTypeIsRefusedAndKept() {
        var dataPath = Directory.CreateTempSubdirectory("farm").FullName;
        var file = Path.Combine(dataPath, "gamesave.save");
        using (var stream = File.Create(file)) {
            new BinaryFormatter().Serialize(stream, new System.Version(1, 2));
        }
        // This time is kept to prove that quitting leaves the refused file untouched.
        var written = File.GetLastWriteTimeUtc(file);
        // There is no using here because the screen is read after Dispose has quit the engine.
        var farm = new Farm(dataPath);
        Assert.Contains("SaveManager: exception SerializationException: Unexpected type in savegame: System.Version", farm.Screen);
        farm.Type("do ViewerAvatars AddNewViewerAvatar alice");
        // Quitting is when the game tries to save, and it must report that the save was not
        // allowed.
        farm.Dispose();
        Assert.Contains("save wasn't allowed", farm.Screen);
        Assert.Equal(written, File.GetLastWriteTimeUtc(file));
    }
}
