/*
 * xUnit tests that drive the giveaway wheel scene through a Farm harness. Each test opens a Farm
 * in a using block, feeds it scripted input with Type or ClickAt, and checks the returned text log
 * of sounds, texts and canvas changes. They also inspect the GiveawayWheel singleton and the Wheel
 * rigidbody. The cases cover a full spin naming a winner, slice sizes and join rules, and the
 * reset and torque controls.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class WheelTests {
    /// <summary>
    /// Expression-bodied, so GiveawayWheel.Instance is read again on every access instead of being
    /// cached.
    /// </summary>
    static GiveawayWheel Wheel => GiveawayWheel.Instance;

    [Fact]
    public void ASpinNamesTheContestantLastUnderTheArrow() {
        using var farm = new Farm();
        var wheel = Farm.Get<Rigidbody>("Wheel");
        farm.Type("hold Space", "wait 0.6", "release Space", "do Radio ToggleHipHurra");
        // A spin attempted before the player enters the wheel area must leave the wheel still.
        Assert.Equal(Vector3.zero, wheel.angularVelocity);
        var entered = farm.ClickAt(new Vector3(0, 0, 13.5f), 4.5f);
        Assert.Contains("Radio: sound hiphurrasang stops", entered);
        Assert.Contains("WheelArea: sound wheeltheme plays", entered);
        Assert.Contains("WheelCanvas: canvas shown", entered);
        var screen = farm.Type("do GiveawayWheel AddDemoContestants 5", "hold Space", "wait 1.5", "release Space", "wait 9");
        Assert.Equal(5, Regex.Matches(screen, "JoinSound: sound join plays").Count);
        Assert.Contains("WheelArea: sound wheeltheme stops", screen);
        // The name plate is rewritten as slices pass the arrow, so more than five texts for five
        // contestants shows it changed repeatedly during the spin.
        var plates = Regex.Matches(screen, "NamePlate: text \"(.*)\"").Select(m => m.Groups[1].Value).ToList();
        Assert.True(plates.Count > 5);
        // The winner must match the final plate text.
        Assert.Contains($"Winner: text \"{plates.Last()}\"", screen);
        Assert.Contains("Fanfare: sound fanfare plays", screen);
        Assert.Equal(Vector3.zero, wheel.angularVelocity);
        // A click after the spin hides the canvas and takes the player out of the wheel.
        Assert.Contains("WheelCanvas: canvas hidden", farm.Type("click"));
        Assert.False(PlayerController.Instance.inGiveawayWheel);
    }

    [Fact]
    public void SubscribersGetWiderSlicesAndEachNameJoinsOnceBeforeRelease() {
        using var farm = new Farm();
        farm.Type("do GiveawayWheel AddContestant alice false", "do GiveawayWheel AddContestant bob true",
            "do GiveawayWheel AddContestant carol false", "do GiveawayWheel AddContestant bob false");
        // 1 + 10 + 1 slices of 30 degrees: markers at 0, 30 and 330.
        var angles = Wheel.contestantsMarkers.Select(m => {
            var up = m.localRotation * Vector3.up;
            // Atan2 of the rotated up vector gives the angle about the x axis; adding 360 and
            // taking modulo maps it into 0 to 360, so -30 becomes 330.
            return (Mathf.Rad2Deg * System.MathF.Atan2(up.z, up.y) + 360) % 360;
        });
        Assert.Equal(new[] { 0f, 30f, 330f }, angles.Select(a => (float) System.Math.Round(a)));
        Assert.Equal(new[] { false, true, false }, Wheel.contestantsSubStatus);
        // Once the button is released, later joins are ignored.
        Wheel.isButtonReleased = true;
        farm.Type("do GiveawayWheel AddContestant dave false");
        Assert.Equal(new[] { "alice", "bob", "carol" }, Wheel.contestants);
    }

    [Fact]
    public void RClearsTheWheelAndTheButtonsSetTorqueAndSquareIt() {
        using var farm = new Farm();
        // Set directly so that Space spins without walking into the area.
        PlayerController.Instance.inGiveawayWheel = true;
        farm.Type("do GiveawayWheel AddDemoContestants 3", "hold Space", "wait 0.1", "release Space", "wait 0.5");
        Assert.NotEqual(Quaternion.identity, Engine.Find("Wheel").transform.localRotation);
        var cleared = farm.Type("press R");
        Assert.Contains("JoinLog: text \"\"", cleared);
        Assert.Contains("NamePlate: text \"\"", cleared);
        Assert.Contains("Winner: text \"\"", cleared);
        Assert.Empty(Wheel.contestants);
        // Pressing R destroys the marker container, and the next join recreates it.
        Assert.Null(Engine.Find("MarkerContainer(Clone)"));
        Assert.Equal(Vector3.zero, Farm.Get<Rigidbody>("Wheel").angularVelocity);
        farm.Type("do GiveawayWheel AddContestant erin false");
        Assert.NotNull(Engine.Find("MarkerContainer(Clone)"));
        Assert.Single(Wheel.contestantsMarkers);
        Assert.Contains("TorqueValue: text \"200\"", farm.Type("do GiveawayWheel SetTorque 200"));
        // ResetWheel must return the rotation to identity and stop the spin.
        farm.Type("do GiveawayWheel SpinWheel", "wait 0.2", "do GiveawayWheel ResetWheel");
        Assert.Equal(Quaternion.identity, Engine.Find("Wheel").transform.localRotation);
        Assert.Equal(Vector3.zero, Farm.Get<Rigidbody>("Wheel").angularVelocity);
    }
}
