/*
 * Each test builds its own Farm and moves Bobby either by aiming the fly camera and clicking world
 * points on objects, or in third person with keys. It then checks where he ends up, how he is
 * posed, and the sound, particle and canvas lines the scene prints.
 */
using UnityEngine;
using Xunit;

public class BobbyTests {
    /// <summary>
    /// This is open ground, so clicking it sends Bobby away from whatever he is using.
    /// </summary>
    static readonly Vector3 Lawn = new Vector3(0, 0, 2);

    [Fact]
    public void AClickSendsBobbyWhereTheAimMarkerSits() {
        using var farm = new Farm();
        // Escape starts play; before that, mouse moves do not turn the fly camera that AimAt
        // relies on.
        farm.Type("press Escape");
        farm.AimAt(new Vector3(3, 0, 2));
        farm.Type("wait 0.1");
        // The marker sits 0.001 above the aimed ground point, and its forward points straight
        // down.
        Assert.Equal(new Vector3(3, 0.001f, 2), Farm.At("Aim"));
        Assert.Equal(Vector3.up, -Engine.Find("Aim").transform.forward);
        // The walk sound starts while he walks, and by 1.5 s he is within 0.01 of the point with
        // the sound stopped.
        var screen = farm.Type("click", "wait 0.5");
        Assert.Contains("WalkSound: sound steps plays", screen);
        Assert.Contains("WalkSound: sound steps stops", farm.Type("wait 1"));
        Assert.True(Vector3.Distance(new Vector3(3, 0, 2), Farm.At("Bobby")) < 0.01f);
    }

    [Fact]
    public void TheShowerPosesBobbyStartsTheWaterAndStopsTheSong() {
        using var farm = new Farm();
        // The song is started first so the shower can be seen to stop it.
        farm.Type("do Radio ToggleHipHurra");
        var screen = farm.ClickAt(new Vector3(-5, 1.5f, 5), 3);
        Assert.Contains("ShowerWater: particles plays", screen);
        Assert.Contains("RadioOn: shown", screen);
        Assert.Contains("Radio: sound hiphurrasang stops", screen);
        Assert.Equal(new Vector3(-5, 0, 6), Farm.At("Bobby"));
        screen = farm.ClickAt(Lawn, 0.1f);
        Assert.Contains("ShowerWater: particles stops", screen);
        Assert.Contains("RadioOn: hidden", screen);
        // Leaving the shower stops the water and gives him a new path to the lawn.
        Assert.True(Farm.Get<UnityEngine.AI.NavMeshAgent>("Bobby").hasPath);
    }

    [Fact]
    public void TheHammockLaysBobbyDownWithHisTailTurned() {
        using var farm = new Farm();
        var tail = Engine.Find("Tail").transform;
        farm.ClickAt(new Vector3(5, 1, 6), 3);
        // Lying down turns the tail to 270 degrees about z, checked to one decimal, and tips Bobby
        // so his up has no y part.
        Assert.Equal(270, tail.localRotation.eulerAngles.z, 1);
        Assert.Equal(5.3f, Farm.At("Bobby").x, 3);
        Assert.Equal(0, Engine.Find("Bobby").transform.up.y, 2);
        // Getting up is immediate: after 0.02 s the tail is back at 0 and he is within 0.2 of the
        // exit point.
        farm.ClickAt(Lawn, 0.02f);
        Assert.Equal(0, tail.localRotation.eulerAngles.z, 1);
        Assert.True(Vector3.Distance(Farm.At("HammockExit"), Farm.At("Bobby")) < 0.2f);
    }

    [Fact]
    public void CollarSignsPutOnSwapAndTakeOffCollars() {
        using var farm = new Farm();
        var player = Farm.Get<PlayerController>("Bobby");
        // The medieval sign puts that collar on, and the spikey sign swaps it for the spikey one.
        // After stepping away, clicking the spikey sign while he wears it takes it off.
        Assert.Contains("MedievalCollar: shown", farm.ClickAt(new Vector3(-2, 1, 9.8f), 4));
        var screen = farm.ClickAt(new Vector3(2, 1, 9.8f), 2);
        Assert.Contains("MedievalCollar: hidden", screen);
        Assert.Contains("SpikeyCollar: shown", screen);
        farm.ClickAt(new Vector3(2, 0, 7), 1.5f);
        Assert.Contains("SpikeyCollar: hidden", farm.ClickAt(new Vector3(2, 1, 9.8f), 1.5f));
        Assert.Equal(Collar.Collars.none, player.activeCollar);
        // Setting none when none is already set still leaves both collars hidden.
        player.SetActiveCollar(Collar.Collars.none);
        Assert.False(Engine.Find("MedievalCollar").activeSelf || Engine.Find("SpikeyCollar").activeSelf);
    }

    [Fact]
    public void ClickingTheRadioTogglesTheSong() {
        using var farm = new Farm();
        var song = Farm.Get<HipHurraSang>("Radio").songAudio;
        Assert.Contains("Radio: sound hiphurrasang plays", farm.ClickAt(new Vector3(-7, 0.5f, 3.7f), 0.1f));
        Assert.True(song.isPlaying);
        // The camera is still aimed at the radio, so a bare click toggles it off.
        Assert.Contains("Radio: sound hiphurrasang stops", farm.Type("click"));
        Assert.False(song.isPlaying);
    }

    [Fact]
    public void ThirdPersonPushesTurnsAndJumpsOnceUntilLanded() {
        using var farm = new Farm();
        var bobby = Engine.Find("Bobby").transform;
        var body = Farm.Get<Rigidbody>("Bobby");
        // Bobby starts at the origin, so z past 2 after holding W for 1 s shows the push forward.
        farm.Type("press Escape", "press T", "hold W", "wait 1", "release W");
        Assert.True(bobby.position.z > 2);
        // A mouse move of 30 turns him 30 degrees about y, checked to one decimal.
        farm.Type("mouse 30 0");
        Assert.Equal(30, bobby.rotation.eulerAngles.y, 1);
        // A jump gives more than 4 upward. A second Space 0.2 s later, while he is still airborne,
        // adds nothing, so he has slowed below 3. After landing at y 0 he can jump again.
        farm.Type("wait 2", "press Space");
        Assert.True(body.velocity.y > 4);
        farm.Type("wait 0.2", "press Space");
        Assert.True(body.velocity.y < 3);
        farm.Type("wait 2");
        Assert.Equal(0, bobby.position.y, 3);
        farm.Type("press Space");
        Assert.True(body.velocity.y > 4);
        // S is released in the air, yet 0.1 s later he still moves backwards faster than 1.
        farm.Type("wait 2", "hold S", "wait 1", "press Space", "release S", "wait 0.1");
        Assert.True(body.velocity.z < -1);
    }

    [Fact]
    public void TheRespawnPitSendsBobbyBackWithASound() {
        using var farm = new Farm();
        // Turning -90 faces him to -x, where 2.5 s of walking reaches the pit; he comes back at x
        // above -6 with no rotation.
        var screen = farm.Type("press Escape", "press T", "mouse -90 0", "hold W", "wait 2.5", "release W");
        Assert.Contains("RespawnSound: sound respawn plays", screen);
        Assert.True(Farm.At("Bobby").x > -6);
        Assert.Equal(Quaternion.identity, Engine.Find("Bobby").transform.rotation);
    }

    [Fact]
    public void ClickingSparklesAndTheBellPlaysThem() {
        using var farm = new Farm();
        var screen = farm.ClickAt(new Vector3(4, 1, 1.5f), 0.1f);
        Assert.Contains("Sparkles: particles plays", screen);
        Assert.Contains("Sparkles: sound twinkle plays", screen);
        Assert.Contains("Bell: sound ding plays", farm.ClickAt(new Vector3(-4, 1, 1.5f), 0.1f));
    }
}
