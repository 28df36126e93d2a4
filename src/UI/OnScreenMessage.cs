/*
 * Shows a text message that hides itself: DisplayMessage activates the object and records
 * Time.time, and Update deactivates it once more than five seconds have passed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuadMod.UI {
    public class OnScreenMessage : MonoBehaviour
    {
        private Text _messageLabel;
        private float _messageTimeout = 5.0f;
        private float _lastMessageTime;

        public void Init() {
            _messageLabel = transform.Find("MessageText").GetComponent<Text>();
            gameObject.SetActive(false);
        }

        public void DisplayMessage(string text) {
            gameObject.SetActive(true);
            _messageLabel.text = text;
            _lastMessageTime = Time.time;
        }

        void Update() {
            if(Time.time > _lastMessageTime + _messageTimeout) {
                gameObject.SetActive(false);
            }
        }
    }
}
