/*
 * Reads the seal's act, its start time, duration, variant, madness and stage, then poses named
 * bones each LateUpdate after the AI has updated. Init must run first: it records the owner, the
 * model's own rotation and each bone's rest transform. Every frame then restores that rest pose
 * and applies offsets for the current act, so no motion accumulates between frames. Stage 4 swaps
 * the eye material for a yellow copy, made once and switched only when the stage crosses that
 * line.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvilSealMF
{
    // Poses the model's bones every frame from what the seal is doing, and turns its eyes yellow at stage 4.
    class SealVisual : MonoBehaviour
    {
        /// <summary>
        /// Only transforms with exactly these names are posed. A bone missing from the model is
        /// skipped by Turn, Move and Stretch.
        /// </summary>
        private static readonly string[] BoneNames =
            { "Body", "Head", "FlipperL", "FlipperR", "TailFlippers", "EyeL", "EyeR", "Mouth", "Tongue" };

        private EvilSealAI seal;
        private readonly Dictionary<string, Transform> bones = new Dictionary<string, Transform>();
        /// <summary>
        /// The local position, rotation and scale of each bone at Init. Every pose is applied
        /// relative to these values, never to the previous frame's pose.
        /// </summary>
        private readonly Dictionary<string, (Vector3 position, Quaternion rotation, Vector3 scale)> rest =
            new Dictionary<string, (Vector3, Quaternion, Vector3)>();
        /// <summary>
        /// The whole model's own rotation. Spin and Dead turn the model itself, so it is restored
        /// every frame before the act is applied.
        /// </summary>
        private Quaternion modelRotation;
        private Material yellowEyes;
        /// <summary>
        /// Tracks which eye material is applied, so renderers are touched only when the stage
        /// crosses 4.
        /// </summary>
        private bool eyesYellow;

        internal void Init(EvilSealAI owner)
        {
            seal = owner;
            modelRotation = transform.localRotation;
            // Inactive children are included so that hidden bones are still captured. If several
            // share a name, the first one found wins.
            foreach (Transform bone in GetComponentsInChildren<Transform>(includeInactive: true))
            {
                if (System.Array.IndexOf(BoneNames, bone.name) >= 0 && !bones.ContainsKey(bone.name))
                {
                    bones[bone.name] = bone;
                    rest[bone.name] = (bone.localPosition, bone.localRotation, bone.localScale);
                }
            }
        }

        private void LateUpdate()
        {
            // Without Init, seal stays null and the model stays in whatever pose it has.
            if (seal == null) return;
            foreach (KeyValuePair<string, Transform> bone in bones)
            {
                bone.Value.localPosition = rest[bone.Key].position;
                bone.Value.localRotation = rest[bone.Key].rotation;
                bone.Value.localScale = rest[bone.Key].scale;
            }
            // Bones and rotation are reset to rest first, so an act that ended last frame leaves
            // no trace.
            transform.localRotation = modelRotation;

            SealAct act = seal.Act;
            float time = Time.time - seal.ActStart;
            // Progress through the act runs from 0 to 1: one second into a two-second act gives
            // 0.5. An act with no duration stays at 0.
            float progress = seal.ActDuration > 0f ? Mathf.Clamp01(time / seal.ActDuration) : 0f;
            // Even variants turn one way (+1) and odd variants the other (-1).
            int side = seal.ActVariant % 2 == 0 ? 1 : -1;
            switch (act)
            {
                case SealAct.Roam:
                case SealAct.Follow:
                case SealAct.FakeCharge:
                case SealAct.PrankChase:
                case SealAct.Chase:
                case SealAct.GoToCorpse:
                    // Chase, PrankChase and FakeCharge waddle at 18 rad/s, twice the 9 rad/s of
                    // the calmer walks. The body rolls up to 6 degrees and the flippers swing 25
                    // degrees in opposite directions.
                    float waddle = Mathf.Sin(time * (act == SealAct.Chase || act == SealAct.PrankChase || act == SealAct.FakeCharge ? 18f : 9f));
                    Turn("Body", 0f, 0f, waddle * 6f);
                    Turn("FlipperL", 0f, 0f, waddle * 25f);
                    Turn("FlipperR", 0f, 0f, -waddle * 25f);
                    break;
                case SealAct.HeadTilt:
                    // The tilt grows with the integer variant / 2. Variant 3 gives side -1 and 15
                    // + 10 = 25 degrees, so the head tilts -25 degrees.
                    Turn("Head", 0f, 0f, side * (15f + 10f * (seal.ActVariant / 2)));
                    break;
                case SealAct.Sniff:
                    Turn("Head", 20f + 8f * Mathf.Sin(time * 14f), 0f, 0f);
                    break;
                case SealAct.Taste:
                    Move("Tongue", new Vector3(0f, 0f, 0.08f));
                    break;
                case SealAct.Twitch:
                case SealAct.Meltdown:
                case SealAct.Breakdown:
                case SealAct.Transform:
                    // The shake is drawn afresh each frame and grows with madness: 0.02 m at
                    // Madness01 0, 0.08 m at 1, and the head jitter goes from 5 to 25 degrees.
                    float shake = 0.02f + 0.06f * seal.Madness01;
                    Move("Body", new Vector3(Random.Range(-shake, shake), Random.Range(-shake, shake), Random.Range(-shake, shake)));
                    Turn("Head", 0f, 0f, Random.Range(-1f, 1f) * (5f + 20f * seal.Madness01));
                    break;
                case SealAct.Spin:
                    // Makes exactly one full turn over the act's duration, its direction set by
                    // the variant.
                    transform.localRotation = modelRotation * Quaternion.Euler(0f, side * 360f * progress, 0f);
                    break;
                case SealAct.Pancake:
                    // The squash follows half a sine wave. Halfway through, the body is 1.6 wide
                    // and deep and 0.4 tall, then it returns to 1 at the end.
                    float squash = 0.6f * Mathf.Sin(progress * Mathf.PI);
                    Stretch("Body", new Vector3(1f + squash, 1f - squash, 1f + squash));
                    break;
                case SealAct.Dead:
                    // Lies the model on its side, 90 degrees about z, for as long as the act is
                    // Dead.
                    transform.localRotation = modelRotation * Quaternion.Euler(0f, 0f, 90f);
                    break;
            }

            // A scream opens the mouth fully (y scale 3). Talking other than the silent variant,
            // and the other listed acts, open it half (y scale 2).
            float mouth = act == SealAct.Scream ? 1f
                : (act == SealAct.Talk && seal.ActVariant != EvilSealAI.TalkSilence) || act == SealAct.FakeSqueak
                  || act == SealAct.PetExcited || act == SealAct.Celebrate ? 0.5f : 0f;
            if (mouth > 0f) Stretch("Mouth", new Vector3(1f, 1f + 2f * mouth, 1f));
            // The absolute sine keeps the hop above rest: up to 0.15 m, about three times a
            // second.
            if (act == SealAct.Celebrate || act == SealAct.PetHappy || act == SealAct.PetExcited)
                Move("Body", new Vector3(0f, Mathf.Abs(Mathf.Sin(time * 10f)) * 0.15f, 0f));

            SetEyes(seal.Stage >= 4);
        }

        private void Turn(string bone, float x, float y, float z)
        {
            if (bones.TryGetValue(bone, out Transform t)) t.localRotation = rest[bone].rotation * Quaternion.Euler(x, y, z);
        }

        private void Move(string bone, Vector3 offset)
        {
            if (bones.TryGetValue(bone, out Transform t)) t.localPosition = rest[bone].position + offset;
        }

        private void Stretch(string bone, Vector3 factor)
        {
            if (bones.TryGetValue(bone, out Transform t)) t.localScale = Vector3.Scale(rest[bone].scale, factor);
        }

        private void SetEyes(bool yellow)
        {
            if (yellow == eyesYellow) return;
            Material shared = SealAssets.GetMaterial(SealAssets.MatEye);
            // If the eye material cannot be found, nothing changes and eyesYellow keeps its old
            // value, so the swap is tried again next frame.
            if (shared == null) return;
            if (yellowEyes == null)
            {
                // A copy of the shared material, so the yellow never touches the shared asset or
                // the eyes of seals below stage 4.
                yellowEyes = new Material(shared) { name = "EvilSealMatEyeYellow" };
                yellowEyes.SetColor("_BaseColor", new Color(1f, 0.85f, 0.05f));
                yellowEyes.SetColor("_EmissiveColor", new Color(1f, 0.8f, 0f));
            }
            foreach (string eye in new[] { "EyeL", "EyeR" })
            {
                MeshRenderer renderer = bones.TryGetValue(eye, out Transform t) ? t.GetComponent<MeshRenderer>() : null;
                // Going back below stage 4 puts the shared material back on the eyes rather than
                // restoring colours on the copy.
                if (renderer != null) renderer.sharedMaterial = yellow ? yellowEyes : shared;
            }
            eyesYellow = yellow;
        }
    }
}
