// Stand-in for the host: the game's InputBankTest, a body's inputs: move and aim, and the buttons the host presses (the game can't be had here).
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    // The buttons take their new state first in each fixed step, before the states read them.
    [DefaultExecutionOrder(-100)]
    public partial class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
            public bool wasDown;

            public bool justPressed => down && !wasDown;

            public void PushState(bool newState)
            {
                wasDown = down;
                down = newState;
            }
        }

        public ButtonState skill1, skill2, skill3, skill4, jump, sprint;

        public Vector3 moveVector;

        private Vector3 _aimDirection = Vector3.forward;
        public Vector3 aimDirection
        {
            get => _aimDirection;
            set => _aimDirection = value.sqrMagnitude > 0f ? value.normalized : Vector3.forward;
        }

        public Vector3 aimOrigin
        {
            get
            {
                CharacterBody body = GetComponent<CharacterBody>();
                return body ? body.aimOrigin : transform.position;
            }
        }

        // ---- host API: buttons by name (primary/skill1, secondary/skill2, utility/skill3, special/skill4, jump, sprint) ----

        private HashSet<string> held;
        private HashSet<string> pressed;

        // Holds the button down (or lets it go) from the next fixed step on.
        internal void HostHold(string button, bool down)
        {
            string key = Canonical(button);
            held ??= new HashSet<string>();
            if (down) held.Add(key); else held.Remove(key);
        }

        // The button is down for exactly one fixed step.
        internal void HostPress(string button) => (pressed ??= new HashSet<string>()).Add(Canonical(button));

        private static string Canonical(string button)
        {
            switch ((button ?? "").ToLowerInvariant())
            {
                case "primary": case "skill1": return "skill1";
                case "secondary": case "skill2": return "skill2";
                case "utility": case "skill3": return "skill3";
                case "special": case "skill4": return "skill4";
                case "jump": return "jump";
                case "sprint": return "sprint";
                default: return null;
            }
        }

        private void Awake()
        {
            held = null;
            pressed = null;
        }

        private void FixedUpdate()
        {
            skill1.PushState(Down("skill1"));
            skill2.PushState(Down("skill2"));
            skill3.PushState(Down("skill3"));
            skill4.PushState(Down("skill4"));
            jump.PushState(Down("jump"));
            sprint.PushState(Down("sprint"));
            pressed?.Clear();
        }

        private bool Down(string key) => (held != null && held.Contains(key)) || (pressed != null && pressed.Contains(key));
    }
}
