/*
 * Build starts with Engine.Reset and then creates the scene in this order: ground, canvases, Bobby
 * with his physics, collars, cameras and scripts, the fly camera, the trigger boxes for shower,
 * radio, hammock, signs and pit, the giveaway wheel with its marker prefabs, the controllers, the
 * avatar prefabs, the Twitch objects and the ambience. Four helpers do the work. Child parents and
 * places an object, Box makes a sized and tagged collider, Sound gives an object an AudioSource
 * with a blank clip, and Add attaches a script and writes named fields by reflection. Each
 * reference passed to Add must be created earlier in Build, and each field name must match a field
 * declared on that script type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Builds the farm scene in code, as the scene file would hold it: every scripted object with its
/// fields set, plain boxes for the props, and the prefabs that the scripts instantiate.
/// </summary>
public static class FarmScene {
    /// <summary>
    /// The defaults point at the loopback ports on which TwitchServer.Main listens: 8437 for HTTP
    /// and 6667 for IRC. twitchUrl must not end in a slash, because paths such as "/redirect" are
    /// appended to it.
    /// </summary>
    public static void Build(string twitchUrl = "http://127.0.0.1:8437", string ircHost = "127.0.0.1", int ircPort = 6667) {
        Engine.Reset();
        // A box of height 1 centred at y -0.5 spans y -1 to 0, so its top face is the floor at y
        // 0.
        Box("Ground", new Vector3(0, 0, 0), new Vector3(100, 1, 100), false).center = new Vector3(0, -0.5f, 0);

        // Menus and HUD.
        var nameTags = new GameObject("NameTagCanvas").transform;
        // Local helper whose alpha sets how the canvas starts: 0 means hidden, and only the HUD
        // below gets 1.
        CanvasGroup Canvas(string name, float alpha) {
            var canvas = new GameObject(name, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            canvas.alpha = alpha;
            return canvas;
        }
        var tppHud = Canvas("TppHud", 0);
        // Unlike the other hidden canvases, the third-person HUD is also deactivated; it is handed
        // to both GameController and PlayMode.
        tppHud.gameObject.SetActive(false);
        var wheelCanvas = Canvas("WheelCanvas", 0);
        // Local helper that adds a TMP_Text on a new child at the parent's origin; callers move it
        // afterwards where needed, as with MarkerName.
        TMP_Text Text(string name, Transform parent) => Child(name, parent, Vector3.zero, typeof(TMP_Text)).GetComponent<TMP_Text>();

        // Bobby, with his sounds, collars, tail and third-person camera.
        var bobby = Box("Bobby", Vector3.zero, new Vector3(0.8f, 1, 1.2f), false);
        // Height 1 with centre 0.5 puts the collider's bottom at y 0, on the ground's top face.
        bobby.center = new Vector3(0, 0.5f, 0);
        var body = bobby.gameObject;
        body.tag = "Player";
        var rb = body.AddComponent<Rigidbody>();
        // Mass 100 with drag 2 makes the body lose speed once nothing pushes it.
        rb.mass = 100;
        rb.drag = 2;
        var agent = body.AddComponent<NavMeshAgent>();
        var collar = Child("Collars", body.transform, Vector3.zero, typeof(Collar)).GetComponent<Collar>();
        // Both collars start hidden and reach the Collar script in this order: medieval, then
        // spikey.
        collar.availableCollars = new[] { Child("MedievalCollar", collar.transform, Vector3.zero), Child("SpikeyCollar", collar.transform, Vector3.zero) };
        foreach (var c in collar.availableCollars) c.SetActive(false);
        // The rig sits 2 up and 4 behind Bobby in his local space and starts inactive; PlayMode
        // receives it as tppFollowCameraRig.
        var tppRig = Child("TppCameraRig", body.transform, new Vector3(0, 2, -4));
        tppRig.SetActive(false);
        var tppCamera = Child("TppCamera", tppRig.transform, Vector3.zero, typeof(Camera), typeof(AudioListener));
        // Both this camera and the fly camera are tagged MainCamera; while the rig is inactive,
        // only the fly camera is on an active object.
        tppCamera.tag = "MainCamera";
        var bobbyTag = Text("BobbyTag", nameTags);
        // The name tag is parented to NameTagCanvas rather than to Bobby, and the same
        // TextOverObject is passed on to BoyGoatBobby.
        var textOverBobby = Add<TextOverObject>(body, ("text", bobbyTag), ("canvasGroup", nameTags));
        Add<BoyGoatBobby>(body, ("sound", Sound(Child("Bleat", body.transform, Vector3.zero), "bah", 1)),
            ("hornSound", Sound(Child("Horn", body.transform, Vector3.zero), "horn", 2)),
            ("textContainer", nameTags), ("textOverObject", textOverBobby));
        // This is 5f and not 5 because FieldInfo.SetValue does not widen a boxed int to float, so
        // an int would throw; the same holds for every float passed to Add.
        var moveAndLook = Add<PlayerMoveAndLook>(body, ("rb", rb), ("jumpForce", 5f));
        Add<PlayerRespawn>(body, ("respawnSound", Sound(Child("RespawnSound", body.transform, Vector3.zero), "respawn", 1)));

        var flyCam = new GameObject("FlyCam", typeof(Camera), typeof(AudioListener));
        flyCam.tag = "MainCamera";
        flyCam.transform.position = new Vector3(0, 4, -8);
        // The fly camera gets Bobby's transform, not one of his scripts.
        Add<ExtendedFlycam>(flyCam, ("boyGoatBobby", body.transform));
        var aim = new GameObject("Aim");

        // Shower, radio, hammock, collar signs and the respawn pit.
        Box("Shower", new Vector3(-5, 0, 6), new Vector3(2, 3, 2), true, "StepIntoShower").center = new Vector3(0, 1.5f, 0);
        // Child with a null parent leaves the object at the root, so this local position is its
        // world position.
        var showerWater = Child("ShowerWater", null, new Vector3(-5, 3, 6), typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        showerWater.loop = true;
        var radioOn = Child("RadioOn", null, new Vector3(-4, 2, 7));
        // The radio's on-indicator starts hidden and is passed to PlayerController as radioOn.
        radioOn.SetActive(false);
        var radio = Box("Radio", new Vector3(-7, 0.5f, 4), new Vector3(0.6f, 0.6f, 0.6f), true).gameObject;
        // The song is a 30-second clip on the radio box's own AudioSource, which HipHurraSang
        // toggles.
        Add<HipHurraSang>(radio, ("songAudio", Sound(radio, "hiphurrasang", 30)));
        Box("Hammock", new Vector3(5, 0, 6), new Vector3(2, 1, 2), true, "UseHammock").center = new Vector3(0, 0.5f, 0);
        // Each tuple pairs a collar with an x position: medieval at x -2 and spikey at x 2, both
        // at z 10 and tagged CollarSign, and the SignTrigger carries the collar.
        foreach (var (sign, x) in new[] { (Collar.Collars.medieval, -2), (Collar.Collars.spikey, 2) }) {
            var signBox = Box(sign == Collar.Collars.medieval ? "MedievalSign" : "SpikeySign", new Vector3(x, 0, 10), new Vector3(1, 2, 0.4f), true, "CollarSign");
            signBox.center = new Vector3(0, 1, 0);
            Add<SignTrigger>(signBox.gameObject, ("activeItem", sign));
        }
        // The pit is a 2 by 1 by 2 trigger tagged Respawn, raised 0.5 so it stands on the floor.
        Box("RespawnPit", new Vector3(-8, 0, 0), new Vector3(2, 1, 2), true, "Respawn").center = new Vector3(0, 0.5f, 0);

        // The giveaway wheel: its area, the wheel turning about its X axis, the arrow and the marker prefabs.
        var wheelArea = Box("WheelArea", new Vector3(0, 0, 15), new Vector3(6, 4, 4), true, "UseWheelOfFortune");
        // A centre at y 2 makes the 4-high trigger span y 0 to 4.
        wheelArea.center = new Vector3(0, 2, 0);
        // The looping theme lives on the wheel area's AudioSource and is also handed to
        // GiveawayWheel as themeMusic.
        var theme = Sound(wheelArea.gameObject, "wheeltheme", 20);
        theme.loop = true;
        var wheelStand = new GameObject("GiveawayWheel");
        wheelStand.transform.position = new Vector3(0, 3, 20);
        // The wheel sits at the stand's origin, (0, 3, 20) in the world. With no gravity and
        // angular drag 1, it turns only under applied torque and then slows by itself.
        var wheel = Child("Wheel", wheelStand.transform, Vector3.zero, typeof(Rigidbody));
        var wheelRB = wheel.GetComponent<Rigidbody>();
        wheelRB.useGravity = false;
        wheelRB.mass = 1;
        wheelRB.angularDrag = 1;
        // The arrow sits 2 above the stand, at (0, 5, 20), as a small trigger for the marker pegs
        // to pass through.
        var arrow = Box("Arrow", wheelStand.transform.position + new Vector3(0, 2, 0), new Vector3(0.3f, 0.3f, 0.3f), true).gameObject;
        Add<GiveawayWheelArrow>(arrow, ("namePlateText", Text("NamePlate", wheelCanvas.transform)));
        var markerContainer = new GameObject("MarkerContainer") { isPrefab = true };
        var marker = new GameObject("Marker", typeof(ContestantMarker)) { isPrefab = true };
        // The peg collider is on the same object as ContestantMarker. When the peg enters the
        // arrow's trigger, GiveawayWheelArrow's GetComponent<ContestantMarker> on that collider
        // finds the marker and its index.
        var peg = marker.AddComponent<BoxCollider>();
        peg.center = new Vector3(0, 2, 0);
        peg.size = new Vector3(0.3f, 0.3f, 0.3f);
        // The marker's name label floats at 2.3, just above the peg at 2.
        Text("MarkerName", marker.transform).transform.localPosition = new Vector3(0, 2.3f, 0);
        // MarkersTop and Logo are children of the rotating wheel, so they turn with it, while the
        // winner, join log and torque texts sit on WheelCanvas.
        Add<GiveawayWheel>(wheelStand, ("wheelRB", wheelRB), ("contestantMarker", marker),
            ("contestantMarkersTop", Child("MarkersTop", wheel.transform, Vector3.zero).transform),
            ("contestantMarkersContainerPrefab", markerContainer.transform),
            ("logoTransform", Child("Logo", wheel.transform, Vector3.zero).transform),
            ("selectedWinner", Text("Winner", wheelCanvas.transform)), ("themeMusic", theme),
            ("winningFanfare", Sound(Child("Fanfare", wheelStand.transform, Vector3.zero), "fanfare", 3)),
            ("contestantJoinSound", Sound(Child("JoinSound", wheelStand.transform, Vector3.zero), "join", 1)),
            ("joinLog", Text("JoinLog", wheelCanvas.transform)), ("torqueValueText", Text("TorqueValue", wheelCanvas.transform)));

        // The controllers.
        var playerController = Add<PlayerController>(body, ("agent", agent), ("cam", flyCam.GetComponent<Camera>()),
            ("aimSprite", aim.transform), ("showerParticleSystem", showerWater),
            ("showerExit", new GameObject("ShowerExit") { transform = { position = new Vector3(-3, 0, 3) } }.transform),
            ("hammockExit", new GameObject("HammockExit") { transform = { position = new Vector3(3, 0, 3) } }.transform),
            ("radioOn", radioOn.transform), ("giveawayWheel", wheelArea.transform),
            ("goatTailJoint", Child("Tail", body.transform, new Vector3(0, 0.8f, -0.6f)).transform),
            ("giveawayWheelCanvas", wheelCanvas), ("CollarsObject", collar),
            ("walkSound", Sound(Child("WalkSound", body.transform, Vector3.zero), "steps", 1, true)));
        var gameController = new GameObject("GameController");
        // CameraCursorLock is added to this object while the argument list is evaluated, so before
        // GameController's fields are written. Every menu canvas starts at alpha 0, and only HUD
        // starts visible.
        Add<GameController>(gameController, ("viewerAvatarCanvasContainer", nameTags),
            ("mainMenuCanvas", Canvas("MainMenu", 0)), ("twitchConnectMenuCanvas", Canvas("TwitchConnectMenu", 0)),
            ("twitchConnectErrorMenuCanvas", Canvas("TwitchConnectErrorMenu", 0)),
            ("twitchAuthDisconnectMenuCanvas", Canvas("TwitchDisconnectMenu", 0)), ("HUDCanvas", Canvas("HUD", 1)),
            ("twitchConnectedCanvas", Canvas("TwitchConnected", 0)), ("tppHud", tppHud),
            ("cameraCursorLock", gameController.AddComponent<CameraCursorLock>()));
        // PlayMode receives the fly camera and the third-person camera, each with its own
        // AudioListener, plus the movement scripts of both modes; TppColliders is an empty object.
        Add<PlayMode>(new GameObject("PlayMode"), ("flyCam", flyCam.GetComponent<Camera>()), ("playerController", playerController),
            ("navMeshAgent", agent), ("aim", aim), ("flyCamAudioListener", flyCam.GetComponent<AudioListener>()),
            ("tppFollowCameraRig", tppRig), ("tppCamera", tppCamera.GetComponent<Camera>()),
            ("tppCamAudioListener", tppCamera.GetComponent<AudioListener>()), ("playerMoveAndLook", moveAndLook),
            ("tppHUD", tppHud.gameObject), ("tppColliders", new GameObject("TppColliders")));
        Add<AudioController>(new GameObject("AudioController"));

        // Viewer avatars, from two prefabs that share one name-tag prefab.
        var nameTag = new GameObject("NameTag", typeof(TMP_Text)) { isPrefab = true };
        // Collects the Avatar components rather than the GameObjects; their order, goat then
        // sheep, gives the avatar indexes 0 and 1.
        var avatars = new List<Avatar>();
        foreach (var kind in new[] { "GoatAvatar", "SheepAvatar" }) {
            var avatar = new GameObject(kind, typeof(Animator)) { isPrefab = true };
            var walker = avatar.AddComponent<NavMeshAgent>();
            walker.speed = 2;
            // TextOverObject is added first, inside the argument list, so Avatar's textOverObject
            // field points at it; both prefabs share the one NameTag text prefab.
            avatars.Add(Add<Avatar>(avatar, ("agent", walker), ("animator", avatar.GetComponent<Animator>()),
                ("textOverObject", Add<TextOverObject>(avatar, ("textPrefab", nameTag.GetComponent<TMP_Text>())))));
        }
        // The avatar prefabs go into ViewerAvatars' private serialized field, which Add can reach,
        // and new viewers appear at one of these three points.
        Add<ViewerAvatars>(new GameObject("ViewerAvatars"), ("avatarPrefabs", avatars.ToArray()),
            ("spawnPoints", new List<Vector3> { new Vector3(8, 0, 2), new Vector3(10, 0, 6), new Vector3(8, 0, 10) }));
        Add<SaveManager>(new GameObject("SaveManager"), ("player", playerController));

        // Twitch, pointed at the Twitch stand-in.
        var twitchChat = Add<TwitchChat>(new GameObject("TwitchChat"), ("boyGoatBobby", body.GetComponent<BoyGoatBobby>()),
            ("username", "bobbythegoat"), ("ircHost", ircHost), ("ircPort", ircPort));
        // ownAuthUrl ends in a slash, so a state appended to it gives /ownauth/STATE, which
        // TwitchServer answers with that state's token or "not yet". apiUrl and idUrl are both the
        // root, so /kraken/ and /oauth2/ requests reach the same server.
        Add<TwitchConnection>(new GameObject("TwitchConnection"), ("twitchChat", twitchChat), ("clientId", "farmclient"),
            ("redirectURI", twitchUrl + "/redirect"), ("scope", "channel_subscriptions+chat_login"),
            ("uniqueIdUrl", twitchUrl + "/uniqueid"), ("ownAuthUrl", twitchUrl + "/ownauth/"),
            ("apiUrl", twitchUrl), ("idUrl", twitchUrl));

        // Ambience.
        Add<CandleLight>(new GameObject("Candle", typeof(Light)) { transform = { position = new Vector3(-3, 1, 12) } });
        // The cookies are only named; they carry no image data.
        var cookies = new Cubemap[] { new Cubemap { name = "Leaves" }, new Cubemap { name = "Clouds" }, new Cubemap { name = "Stars" } };
        Add<CycleCookiesTimer>(new GameObject("CookieLight", typeof(Light)), ("cookies", cookies), ("interval", 2f));
        var sway = new GameObject("BalloonSway") { transform = { position = new Vector3(6, 0, 12) } };
        // Rotate turns the sway object. BalloonTop is its child, offset by (1, 3, 0), so the top
        // of the string moves with the rotation while the balloon's end stays put.
        Add<Rotate>(sway, ("speed", 45f));
        var balloon = Child("Balloon", null, new Vector3(6, 0, 12), typeof(LineRenderer));
        Add<DrawBalloonString>(balloon, ("lineRenderer", balloon.GetComponent<LineRenderer>()),
            ("points", new[] { balloon.transform, Child("BalloonTop", sway.transform, new Vector3(1, 3, 0)).transform }));
        var fireworks = Child("Fireworks", null, new Vector3(0, 8, 25), typeof(ParticleSystem));
        // Fireworks are a 1-second burst with a bang, triggered by TriggerParticlesTimer with
        // delay 1 and interval 3.
        fireworks.GetComponent<ParticleSystem>().duration = 1;
        Sound(fireworks, "bang", 1);
        Add<TriggerParticlesTimer>(fireworks, ("delay", 1f), ("interval", 3f));
        // Sparkles and Bell are 1-unit trigger boxes, and their touch scripts play the particles
        // or the sound on the same object.
        var sparkles = Box("Sparkles", new Vector3(4, 1, 2), Vector3.one, true).gameObject;
        sparkles.AddComponent<ParticleSystem>().duration = 1;
        Sound(sparkles, "twinkle", 1);
        sparkles.AddComponent<TriggerParticlesTouch>();
        var bell = Box("Bell", new Vector3(-4, 1, 2), Vector3.one, true).gameObject;
        Sound(bell, "ding", 1);
        bell.AddComponent<TriggerSoundTouch>();
    }

    /// <summary>
    /// SetParent with worldPositionStays false keeps local values, and then the local position is
    /// set; with a null parent the object stays at the root, where this position is also the world
    /// position.
    /// </summary>
    static GameObject Child(string name, Transform parent, Vector3 localPosition, params Type[] types) {
        var child = new GameObject(name, types);
        child.transform.SetParent(parent, false);
        child.transform.localPosition = localPosition;
        return child;
    }

    /// <summary>
    /// The tag is set in the object initializer straight after construction. The collider is
    /// returned so that callers can set its center.
    /// </summary>
    static BoxCollider Box(string name, Vector3 position, Vector3 size, bool trigger, string tag = "Untagged") {
        var box = new GameObject(name, typeof(BoxCollider)) { tag = tag }.GetComponent<BoxCollider>();
        box.transform.position = position;
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    /// <summary>A blank placeholder clip of the given length.</summary>
    static AudioSource Sound(GameObject on, string clip, float seconds, bool loop = false) {
        var source = on.AddComponent<AudioSource>();
        // seconds * 44100 samples of mono at 44100 Hz: 30 seconds gives 1,323,000 samples and a
        // clip length of 30.
        source.clip = AudioClip.Create(clip, (int) (seconds * 44100), 1, 44100, false);
        source.loop = loop;
        return source;
    }

    /// <summary>Adds a script and sets its serialized fields, as the scene file would.</summary>
    static T Add<T>(GameObject on, params (string field, object value)[] fields) where T : Component {
        var component = on.AddComponent<T>();
        foreach (var (field, value) in fields) {
            // GetField searches the public and non-public instance fields of T, so it reaches
            // [SerializeField] private fields such as ViewerAvatars.avatarPrefabs, but not private
            // fields declared on a base class. An unknown name makes GetField return null and this
            // line throw. A value whose type can't be assigned to the field, such as an int for a
            // float, makes SetValue throw ArgumentException.
            typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, value);
        }
        return component;
    }
}
