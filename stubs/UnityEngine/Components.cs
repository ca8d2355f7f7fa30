// Stand-in for the Unity engine (not Unity itself): cameras, lights, sound, particles, UI and
// animation, with no rendering. What a player would see or hear change prints one line.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Texture : Object { }

    public class Cubemap : Texture { }

    public class Light : Behaviour {
        public Color color = Color.white;
        public Texture cookie;

        internal override string Describe() => base.Describe() + " color " + color + " cookie " + cookie?.name;
    }

    public class Camera : Behaviour {
        /// <summary>
        /// Screen size is fixed at 1920 by 1080 in this stub, while Unity uses the actual screen or
        /// render target.
        /// </summary>
        const float width = 1920, height = 1080, aspect = width / height;
        public float fieldOfView = 60;

        /// <summary>The first enabled camera tagged MainCamera on an active object.</summary>
        public static Camera main => Engine.Components<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

        float TanHalfView => MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        public Ray ViewportPointToRay(Vector3 point) => new Ray(transform.position, transform.forward
            + transform.right * ((point.x * 2 - 1) * TanHalfView * aspect) + transform.up * ((point.y * 2 - 1) * TanHalfView));

        public Vector3 WorldToScreenPoint(Vector3 point) {
            var local = Quaternion.Inverse(transform.rotation) * (point - transform.position);
            return new Vector3((local.x / (local.z * TanHalfView * aspect) + 1) / 2 * width,
                (local.y / (local.z * TanHalfView) + 1) / 2 * height, local.z);
        }
    }

    public class AudioListener : Behaviour { }

    /// <summary>A blank placeholder clip: silence of a given length.</summary>
    public class AudioClip : Object {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float) lengthSamples / frequency };
    }

    /// <summary>Shared by sound and particles: plays for its length, or until stopped when looping.</summary>
    public abstract class Playback : Behaviour {
        public bool loop;
        float end;
        public bool isPlaying { get; private set; }
        internal abstract float Length { get; }
        internal abstract string What { get; }

        public void Play() {
            isPlaying = true;
            end = Time.time + Length;
            Engine.Print(this, What + " plays");
        }

        public void Stop() {
            if (!isPlaying) return;
            isPlaying = false;
            Engine.Print(this, What + " stops");
        }

        internal override void EngineUpdate() {
            if (isPlaying && !loop && Time.time >= end) {
                isPlaying = false;
                Engine.Print(this, What + " ends");
            }
        }

        internal override string Describe() => base.Describe() + (isPlaying ? " playing" : " not playing");
    }

    public class AudioSource : Playback {
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        internal override float Length => clip ? clip.length : 0;
        internal override string What => "sound " + clip?.name;
        internal override string Describe() => base.Describe() + $" volume {volume:F2} pitch {pitch:F2}";
    }

    public class ParticleSystem : Playback {
        public float duration = 5;
        internal override float Length => duration;
        internal override string What => "particles";
    }

    public class CanvasGroup : Component {
        float shownAlpha = 1;
        public bool interactable = true, blocksRaycasts = true;

        public float alpha {
            get => shownAlpha;
            set {
                if ((shownAlpha > 0) != (value > 0)) Engine.Print(this, value > 0 ? "canvas shown" : "canvas hidden");
                shownAlpha = value;
            }
        }

        internal override string Describe() => $"alpha {alpha} interactable {interactable}";
    }

    public class Animator : Behaviour {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        /// <summary>
        /// Any name is stored here, while Unity only sets parameters defined in the Animator
        /// controller and warns for others.
        /// </summary>
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out var value) && value;
        internal override string Describe() => base.Describe() + string.Concat(bools.Select(b => $" {b.Key}={b.Value}"));
    }

    public class LineRenderer : Component {
        Vector3[] positions = new Vector3[0];

        public int positionCount {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
        internal override string Describe() => string.Join(" ", positions);
    }
}

namespace TMPro {
    using UnityEngine;

    /// <summary>
    /// TMP_Text is concrete in this stub so that it can be added directly; in TextMeshPro it is
    /// abstract, and one adds TextMeshPro or TextMeshProUGUI.
    /// </summary>
    public class TMP_Text : Behaviour {
        string shownText = "";

        public string text {
            get => shownText;
            set {
                shownText = value;
                Engine.Print(this, $"text \"{value}\"");
            }
        }

        internal override string Describe() => $"\"{text}\" at {transform.position}";
    }
}
