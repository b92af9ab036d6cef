/*
 * Couples one Character with one Control so that input bindings and actions stay aligned. Each
 * bind_control_action overload appends one input combination to the control and one action to the
 * character together. This keeps combination i and action i paired as Control.Update expects.
 * update_controls forwards the current character to the control each frame, and set_previous_state
 * seeds the control's snapshots beforehand.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Input;

namespace Nucleon
{
    public class Player
    {
        /// <summary>
        /// The default character, replaced through set_character.
        /// </summary>
        private Character m_character = Character.construct();
        private Control   m_control = new Control();

		/// <summary>
		/// Public positions that this class neither reads nor writes.
		/// </summary>
		public Vector2 PositionMinus1 = new Vector2();
        public Vector2 PositionMinus2 = new Vector2();

        public Player()
        {
        }

        public void LoadContent(ContentManager content_manager)
        {
			
        }

        public Character get_character()
        {
            return m_character;
        }

        public void set_character(Character character)
        {
            // Existing bindings remain in the control and index into the new character's actions,
            // whose order must match them.
            m_character = character;
        }

        public void update_controls()
        {
            // Meant to run once per frame, so NEW, REPEAT and RELEASE are judged between
            // consecutive calls.
            m_control.Update(m_character);
        }

        public void bind_control_action(Keys key, Action.Function action)
        {
            // Both counts grow by one here, so the new key maps to the new action; Control only
            // dispatches up to the smaller of the two counts.
            m_control.add_combination_keys(key);
            m_character.add_action(action);
        }

        public void bind_control_action(Keys key, Action.Info action)
        {
            m_control.add_combination_keys(key);
            m_character.add_action(action);
        }

        public void bind_control_action(Keys key, Action.Series action)
        {
            m_control.add_combination_keys(key);
            m_character.add_action(action);
        }

        //mouse
        public void bind_control_action(Control.CombinationInputs.MouseButtons button, Action.Function action)
        {
            // for the control
            m_control.add_combination_mousebuttons(button);

            // for the players action (go with the control)
            m_character.add_action(action);
        }

        public void bind_control_action(Control.CombinationInputs.MouseButtons button, Action.Info action)
        {
            // Same pairing as the key overloads, with a single mouse button as the combination.
            m_control.add_combination_mousebuttons(button);
            m_character.add_action(action);
        }

        public void bind_control_action(Control.CombinationInputs.MouseButtons button, Action.Series action)
        {
            m_control.add_combination_mousebuttons(button);
            m_character.add_action(action);
        }

        public void bind_control_action(Control.CombinationInputs ck, Action.Function action)
        {
            // A caller-built combination allows chords, such as several keys that must all be held
            // to trigger this action.
            m_control.add_combination_inputs(ck);
            m_character.add_action(action);
        }

        public void bind_control_action(Control.CombinationInputs ck, Action.Info action)
        {
            m_control.add_combination_inputs(ck);
            m_character.add_action(action);
        }

        public void bind_control_action(Control.CombinationInputs ck, Action.Series action)
        {
            m_control.add_combination_inputs(ck);
            m_character.add_action(action);
        }

        //GamePad Button
        public void bind_control_action(Buttons button, Action.Function action)
        {
            // for the control
            m_control.add_combination_buttons(button);

            // for the players action (go with the control)
            m_character.add_action(action);
        }

        public void bind_control_action(Buttons button, Action.Info action)
        {
            // Same pairing, with a single gamepad button, which is only checked while a pad is
            // connected.
            m_control.add_combination_buttons(button);
            m_character.add_action(action);
        }

        public void bind_control_action(Buttons button, Action.Series action)
        {
            m_control.add_combination_buttons(button);
            m_character.add_action(action);
        }

        public void set_previous_state()
        {
            // Call before the first update_controls so the first comparison uses real input rather
            // than empty defaults.
            m_control.set_previous_state();
        }
    }
}
