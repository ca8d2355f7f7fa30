/*
 * Each test uses a fresh Farm and checks the lines it prints or the state it leaves. Together they
 * cover the menus, cursor and play state switched by Escape and GameController calls, and T
 * swapping the fly camera for the third-person rig. They also cover how the fly camera looks and
 * moves, the timed candle, light, balloon and fireworks effects, and AudioController's fade.
 */
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class MenuAndCameraTests {
    [Fact]
    public void EscapeAndTheMenuButtonsStartAndStopPlay() {
        using var farm = new Farm();
        Assert.Contains("MainMenu: canvas shown", farm.Screen);
        Assert.Contains("Cursor: free", farm.Screen);
        // The first Escape hides the menu, shows the HUD and locks the cursor; the second Escape
        // undoes all three and stops play.
        var started = farm.Type("press Escape");
        Assert.Contains("MainMenu: canvas hidden", started);
        Assert.Contains("TppHud: canvas shown", started);
        Assert.Contains("Cursor: locked", started);
        var stopped = farm.Type("press Escape");
        Assert.Contains("MainMenu: canvas shown", stopped);
        Assert.Contains("Cursor: free", stopped);
        Assert.False(GameController.Instance.isStarted);
        var twitchMenu = farm.Type("do GameController ShowTwitchConnectionMenu false");
        Assert.Contains("MainMenu: canvas hidden", twitchMenu);
        Assert.Contains("TwitchConnectMenu: canvas shown", twitchMenu);
        Assert.Contains("TwitchConnectMenu: canvas hidden", farm.Type("do GameController HideTwitchConnectionMenu"));
        Assert.Contains("Cursor: locked", farm.Type("do GameController StartGame"));
        Assert.True(GameController.Instance.isStarted);
        farm.Type("do GameController Quit");
        Assert.True(Engine.quitRequested);
    }

    [Fact]
    public void TSwitchesBetweenFlyCameraAndThirdPerson() {
        using var farm = new Farm();
        // T turns on the third-person camera, listener, HUD and Bobby's move-and-look, and turns
        // off the fly camera, click controller and agent; a second T reverses this.
        farm.Type("press T");
        Assert.True(Farm.Get<Camera>("TppCamera").enabled && Engine.Find("TppCameraRig").activeInHierarchy);
        Assert.True(Farm.Get<AudioListener>("TppCamera").enabled && Engine.Find("TppHud").activeSelf);
        Assert.True(Farm.Get<PlayerMoveAndLook>("Bobby").enabled);
        Assert.False(Engine.Find("FlyCam").activeSelf || Farm.Get<PlayerController>("Bobby").enabled || Farm.Get<NavMeshAgent>("Bobby").enabled);
        farm.Type("press T");
        Assert.True(Farm.Get<Camera>("FlyCam").enabled && Farm.Get<AudioListener>("FlyCam").enabled && Farm.Get<NavMeshAgent>("Bobby").enabled);
        Assert.False(Engine.Find("TppCameraRig").activeSelf || Farm.Get<PlayerMoveAndLook>("Bobby").enabled);
    }

    [Fact]
    public void FlyCameraLooksAndMovesOnlyWhilePlaying() {
        using var farm = new Farm();
        var camera = Engine.Find("FlyCam").transform;
        // The cross product of the camera's forward and the unit direction to Bobby is near zero
        // only when the two are parallel.
        bool LooksAtBobby() => Vector3.Cross(camera.forward, (Farm.At("Bobby") - camera.position).normalized).magnitude < 0.01f;
        Assert.True(LooksAtBobby());
        // Before play, W and mouse moves leave the camera at its start point.
        farm.Type("hold W", "wait 0.5", "release W", "mouse 50 0");
        Assert.Equal(new Vector3(0, 4, -8), camera.position);
        farm.Type("press Escape", "wait 0.1");
        Assert.True(LooksAtBobby());
        // Levels the view (it looks down 26.57 degrees at Bobby) and turns it to +X.
        farm.Type("mouse 50 14.758", "hold W", "wait 1", "release W");
        // At the 1.8 degrees per mouse unit that AimAt assumes, 50 units turn 90 degrees and
        // 14.758 units lift 26.56 degrees. W for 1 s then covers about 10.2 along x.
        Assert.Equal(10.2f, camera.position.x, 1);
        farm.Type("hold LeftShift", "hold W", "wait 1", "release W", "release LeftShift");
        // With LeftShift the second adds 30.6, three times the plain speed.
        Assert.Equal(40.8f, camera.position.x, 1);
        farm.Type("hold LeftControl", "hold W", "wait 1", "release W", "release LeftControl");
        // With LeftControl it adds only 2.55, a quarter of the plain speed.
        Assert.Equal(43.35f, camera.position.x, 1);
        farm.Type("hold Q", "wait 1", "release Q");
        // Q lifts the camera about 2 in 1 s, and E then lowers it about 1 in 0.5 s, both checked
        // to one decimal.
        Assert.Equal(6.04f, camera.position.y, 1);
        farm.Type("hold E", "wait 0.5", "release E");
        Assert.Equal(5, camera.position.y, 1);
    }

    [Fact]
    public void AmbienceFlickersCyclesFollowsTurnsAndBursts() {
        using var farm = new Farm();
        var candle = Farm.Get<Light>("Candle");
        var cookieLight = Farm.Get<Light>("CookieLight");
        var balloon = Farm.Get<LineRenderer>("Balloon");
        var firstColor = candle.color;
        var firstTop = balloon.GetPosition(1);
        Assert.Equal("Leaves", cookieLight.cookie.name);
        // By 2.1 s the candle colour has changed, the cookie has gone from Leaves to Clouds, the
        // balloon line ends at BalloonTop, and the fireworks have fired at time 1.00.
        var screen = farm.Type("wait 2.1");
        Assert.NotEqual(firstColor.g, candle.color.g);
        Assert.Equal("Clouds", cookieLight.cookie.name);
        Assert.Equal(Farm.At("BalloonTop"), balloon.GetPosition(1));
        Assert.NotEqual(firstTop, balloon.GetPosition(1));
        // Precision 0 compares whole degrees only.
        Assert.Equal(95.4f, Engine.Find("BalloonSway").transform.rotation.eulerAngles.y, 0);
        Assert.Contains("[  1.00] Fireworks: particles plays", screen);
        Assert.Contains("[  1.00] Fireworks: sound bang plays", screen);
        screen = farm.Type("wait 2");
        Assert.Equal("Stars", cookieLight.cookie.name);
        Assert.Contains("Fireworks: particles plays", screen);
        Assert.Contains("Fireworks: sound bang plays", screen);
    }

    [Fact]
    public void AudioControllerFadesASoundOutInTwoSeconds() {
        using var farm = new Farm();
        var theme = Farm.Get<AudioSource>("WheelArea");
        theme.Play();
        AudioController.Instance.FadeOut(theme);
        farm.Type("wait 1");
        // Halfway through the two-second fade the volume is 0.5; after it the sound stops and the
        // volume is set back to 1.
        Assert.Equal(0.5f, theme.volume, 1);
        Assert.Contains("WheelArea: sound wheeltheme stops", farm.Type("wait 1.1"));
        Assert.False(theme.isPlaying);
        Assert.Equal(1, theme.volume);
    }
}
