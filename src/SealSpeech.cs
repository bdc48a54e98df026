/*
 * Shows a line of text above the seal for a set time. TryCreate builds a child object holding a
 * TextMeshPro label, and Show sets the message and its expiry. LateUpdate clears the text once
 * that time passes and otherwise turns the label toward the active camera.
 */
using TMPro;
using UnityEngine;

namespace EvilSealMF
{
    // Floating speech text shown above the seal.
    class SealSpeech : MonoBehaviour
    {
        private TextMeshPro text;
        private float hideAt;

        /// <summary>
        /// Any exception while building is logged as a warning and returns null, so callers must
        /// allow for having no speech component.
        /// </summary>
        internal static SealSpeech TryCreate(Transform seal)
        {
            try
            {
                GameObject holder = new GameObject("SealSpeech");
                holder.transform.SetParent(seal, false);
                holder.transform.localPosition = new Vector3(0f, 2.15f, 0.4f);
                SealSpeech speech = holder.AddComponent<SealSpeech>();
                speech.Build();
                return speech;
            }
            catch (System.Exception error)
            {
                Plugin.Logger.LogWarning("Speech text disabled: " + error.Message);
                return null;
            }
        }

        private void Build()
        {
            text = gameObject.AddComponent<TextMeshPro>();
            // Uses the HUD's control-tip font when the HUD and its tip lines exist; otherwise
            // TextMeshPro's default font is kept.
            if (HUDManager.Instance != null && HUDManager.Instance.controlTipLines != null
                && HUDManager.Instance.controlTipLines.Length > 0)
                text.font = HUDManager.Instance.controlTipLines[0].font;
            text.fontSize = 3.2f;
            text.alignment = TextAlignmentOptions.Center;
            text.enableWordWrapping = false;
            text.color = new Color(1f, 0.92f, 0.3f);
            text.text = "";
        }

        internal void Show(string message, float seconds)
        {
            text.text = message;
            hideAt = Time.time + seconds;
        }

        private void LateUpdate()
        {
            // A hideAt of 0 means no message is showing, so the label is neither cleared nor
            // rotated.
            if (hideAt <= 0f) return;
            if (Time.time >= hideAt)
            {
                text.text = "";
                hideAt = 0f;
                return;
            }
            Camera camera = StartOfRound.Instance != null ? StartOfRound.Instance.activeCamera : null;
            if (camera != null)
                transform.rotation = Quaternion.LookRotation(transform.position - camera.transform.position);
        }
    }
}
