/*
 * Turns raw gamepad, keyboard and mouse input into indexed calls on a character's actions. Update
 * polls the devices once, then tests each bound CombinationInputs against both the current and the
 * stored previous snapshots. The result is NEW on the first frame of a press, REPEAT while it is
 * held and RELEASE on the frame it lets go. Combination i drives the character's action i, so
 * combinations and actions must be added in matching order. The previous snapshots are written at
 * the end of every Update, and set_previous_state can seed them beforehand. Vector2Collection and
 * Vector3Collection are plain named lists with no added members.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Nucleon
{
    /// <summary>
    /// This is the class that the player user uses to control its character and other activities
    /// specified in Action Class.
    /// So what Control class does is keep track of the player's keyboard/mouse/gamepad input.
    /// </summary>
    public class Control
    {
        /// <summary>
        /// Insertion order is the binding: the combination at index i triggers the character's
        /// action at index i.
        /// </summary>
        OrderedList<CombinationInputs> m_input_combinations = new OrderedList<CombinationInputs>();

        /// <summary>
        /// Until set_previous_state or the first Update runs, these are default states with no key
        /// or mouse button pressed, so a control already held on the first Update reports NEW.
        /// </summary>
        KeyboardState m_previous_keyboard_state;
        MouseState m_previous_mouse_state;
        GamePadState m_previous_gamepad_state;
        
        // For the below Update function,
        // the gamepad, keyboard and mouse buttons are polled for the user input.
        // They are then checked against the bound input combinations.
        public void Update(Character character)
        {
            //gamepad stuff
            GamePadState gamepad_state;
            // When no pad is connected, an empty state is stored as the previous gamepad state, so
            // a pad combination held at disconnection gets one RELEASE and then stays silent.
            if (IsGamePadConnected())
            {
                // Global.Controller selects which pad index is read, both here and in
                // IsGamePadConnected.
                gamepad_state = GamePad.GetState(Global.Controller);
            }
            else
                gamepad_state = new GamePadState();

            KeyboardState ks = Keyboard.GetState();
            MouseState ms = Mouse.GetState();

            // Only the pairs both sides have are checked; with 5 combinations and 3 actions,
            // indices 0 to 2 are processed and the other 2 combinations are ignored.
            for (int i = 0, size = Math.Min(m_input_combinations.Count, character.get_number_of_actions());
                i < size; ++i)
            {
                //gamepad stuff
                if (IsGamePadConnected())
                {
                    // Down now and before gives REPEAT, down now only gives NEW, down before only
                    // gives RELEASE, and up in both frames gives no call.
                    if (m_input_combinations[i].is_activated(gamepad_state))
                    {
                        if (m_input_combinations[i].is_activated(m_previous_gamepad_state))
                        {

                            character.execute_action(i, Action.CallState.REPEAT);
                        }
                        else
                        {
                            character.execute_action(i, Action.CallState.NEW);
                        }
                    }
                    else if (m_input_combinations[i].is_activated(m_previous_gamepad_state))
                    {
                        character.execute_action(i, Action.CallState.RELEASE);
                    }
                }
                else if (m_input_combinations[i].is_activated(m_previous_gamepad_state))
                {
                    character.execute_action(i, Action.CallState.RELEASE);
                }

                // The keyboard/mouse test is separate from the pad test, so a combination holding
                // both pad buttons and keys can call execute_action twice for the same index in
                // one frame.
                if (m_input_combinations[i].is_activated(ks, ms))
                {
                    if (m_input_combinations[i].is_activated(
                        m_previous_keyboard_state, m_previous_mouse_state))
                    {
                        character.execute_action(i, Action.CallState.REPEAT);
                    }
                    else
                    {
                        character.execute_action(i, Action.CallState.NEW);
                    }
                }
                else if (m_input_combinations[i].is_activated(
                    m_previous_keyboard_state, m_previous_mouse_state))
                {
                    character.execute_action(i, Action.CallState.RELEASE);
                }
            }

            // Stored only after the loop, so every comparison above saw last frame's input; saving
            // earlier would make current and previous equal and suppress NEW and RELEASE.
            m_previous_gamepad_state = gamepad_state;
            m_previous_keyboard_state = ks;
            m_previous_mouse_state = ms;
        }

        /// <summary>
        /// The helpers below wrap a single input in a new combination and append it, taking the
        /// next action index.
        /// </summary>
        public void add_combination_keys(Keys key)
        {
            CombinationInputs ka = new CombinationInputs();
            ka.add(key);
            add_combination_inputs(ka);
        }

        public void add_combination_mousebuttons(CombinationInputs.MouseButtons mouse_button)
        {
            CombinationInputs mb = new CombinationInputs();
            mb.add(mouse_button);
            add_combination_inputs(mb);
        }

        public void add_combination_buttons(Buttons button)
        {
            CombinationInputs gpb = new CombinationInputs();
            gpb.add(button);
            add_combination_inputs(gpb);
        }

        /// <summary>
        /// Appending fixes this combination's action index at the current count.
        /// </summary>
        public void add_combination_inputs(CombinationInputs combination_inputs)
        {
        m_input_combinations.Add(combination_inputs);
        }

        public bool IsGamePadConnected()
        {
            return GamePad.GetState(Global.Controller).IsConnected;
        }

        // any Character (Player derived) classes the Global class holds dependes
        // on the previous status. Therefore, this method MUST BE CALLED BEFORE ANY action functions
        // are called.

        public void set_previous_state()
        {
            // Seeds the comparison with live input, so a control already held at this moment reads
            // as REPEAT rather than NEW on the next Update.
            m_previous_gamepad_state = GamePad.GetState(Global.Controller);
            m_previous_mouse_state = Mouse.GetState();
            m_previous_keyboard_state = Keyboard.GetState();
        }

        /// <summary>
        /// A chord of inputs: it counts as activated only when every listed input of the tested
        /// device group is down.
        /// </summary>
        public class CombinationInputs
        {
            /// <summary>
            /// The lists accept duplicates, and remove takes out only the first matching entry,
            /// doing nothing if none is present.
            /// </summary>
            List<Keys> keys = new List<Keys>();
            List<Buttons> buttons = new List<Buttons>();
            List<MouseButtons> mouse_buttons = new List<MouseButtons>();

            public enum MouseButtons
            {
                LEFT_BUTTON = 0,
                MIDDLE_BUTTON = 1,
                RIGHT_BUTTON = 2,
                XBUTTON1 = 3,
                XBUTTON2 = 4,
            }

            public void add(Keys key)
            {
                keys.Add(key);
            }

            public void add(MouseButtons button)
            {
                mouse_buttons.Add(button);
            }

            public void remove(Keys key)            
			{
				keys.Remove(key);
            }

            public void remove(MouseButtons button)
            { mouse_buttons.Remove(button); }

            /// <summary>
            /// Returns the live list, so changes by the caller alter this combination directly.
            /// </summary>
            public List<Keys> get_keys()
            {
                return keys;
            }

            public List<MouseButtons> get_mouse_buttons()
            {
                return mouse_buttons;
            }

            public List<Buttons> get_gamepad_buttons()
            {
                return buttons;
            }

            public void remove(Buttons button)
            { buttons.Remove(button); }

            public void add(Buttons button)
            {
                buttons.Add(button);
            }

            //gamepad
            public bool is_activated(GamePadState gamepad_state)
            {
                //if user doesn't include any index of the buttons of a game pad, return false
                if (buttons.Count == 0)
                {
                    // An empty button list never activates, so keyboard-only combinations stay
                    // silent on the pad path.
                    return false;
                }

                // All buttons must be held: bound to A and B with only A down, this returns false.
                foreach (Buttons b in buttons)
                {
                    if (gamepad_state.IsButtonUp(b))
                    {
                        return false;
                    }
                }
                //if the above code passes all buttons are down, return true
                return true;
            }


            /// <summary>
            /// Keys are tested first, then mouse buttons; the window check reads the live cursor
            /// through Global, not mouse_state, so it gives the same answer when stored previous
            /// states are tested.
            /// </summary>
            public bool is_activated(KeyboardState keyboard_state, MouseState mouse_state)
            {
                foreach (Keys k in keys)
                    if (keyboard_state.IsKeyUp(k))
                        return false;

                if (mouse_buttons.Count > 0 && !Global.mouse_is_within_window())
                    return false;

                foreach (MouseButtons b in mouse_buttons)
                {
                    switch (b)
                    {
                        case MouseButtons.LEFT_BUTTON:
                            if (mouse_state.LeftButton == ButtonState.Released)
                                return false;
                            break;
                        case MouseButtons.MIDDLE_BUTTON:
                            if (mouse_state.MiddleButton == ButtonState.Released)
                                return false;
                            break;
                        case MouseButtons.RIGHT_BUTTON:
                            if (mouse_state.RightButton == ButtonState.Released)
                                return false;
                            break;
                        case MouseButtons.XBUTTON1:
                            if (mouse_state.XButton1 == ButtonState.Released)
                                return false;
                            break;
                        case MouseButtons.XBUTTON2:
                            if (mouse_state.XButton2 == ButtonState.Released)
                                return false;
                            break;
                        // Values outside the five named members are ignored and do not block
                        // activation.
                        default:
                            break;
                    }
                }

                // Checked last because with both lists empty the loops above pass, and an empty
                // combination would otherwise report true.
                if (keys.Count == 0 && mouse_buttons.Count == 0)
                    return false;

                return true;
            }
        }
    }

    public class Vector2Collection : List<Vector2>
    {
    }

    public class Vector3Collection : List<Vector3>
    {
    }
}
