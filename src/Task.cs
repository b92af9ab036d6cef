using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Nucleon 
{
	public static class Task
	{
		/// <summary>
		/// Each step returns the step to run next frame, so a task chains itself until it returns
		/// Complete.
		/// </summary>
		public delegate Function Function (Character character, float elapsed_time, Vector3 direction, Magnitude magnitude);

		/// <summary>
		/// Returns itself, so a finished task stays finished however often it is called again.
		/// </summary>
		public static Function Complete (Character character, float elapsed_time, Vector3 direction, Magnitude magnitude)
		{
			return Complete;
		}

		public static Function delay (Character character, float elapsed_time, Vector3 direction, Magnitude magnitude) 
		{
			// Magnitude is seconds left here; a value of zero or less on entry idles the character
			// in the first frame.
			magnitude.Value -= elapsed_time;

			if (magnitude.Value > 0)
				return delay;

			character.set_animation_state (Character.State.Idle);

			return Complete;
		}

		public static Function gradual_push_back (Character character, float elapsed_time, Vector3 direction, Magnitude magnitude)
		{
			// Pushes at 800 units per second; at 0.016 s a frame that is 12.8 units, and the last
			// frame moves only the remainder.
			float magnitude_to_apply = 800 * elapsed_time;

			if (magnitude.Value > magnitude_to_apply) {
				character.move (direction * magnitude_to_apply);
				magnitude.Value -= magnitude_to_apply;

				return gradual_push_back;
			}
			else if (magnitude.Value > 0)
				character.move (direction * magnitude.Value);

			return Complete;
		}

		public static Function stun_gradual_push_back (Character character, float elapsed_time, Vector3 direction, Magnitude magnitude)
		{
			// Stun is set again every frame, and the states are reset only once the push has run
			// out.
			character.set_action_state (Character.State.Stunned);

			float magnitude_to_apply = 800 * elapsed_time;

			if (magnitude.Value > magnitude_to_apply) {
				character.move (direction * magnitude_to_apply);
				magnitude.Value -= magnitude_to_apply;

				return stun_gradual_push_back;
			}
			else if (magnitude.Value > 0)
				character.move (direction * magnitude.Value);

			character.reset_states ();

			return Complete;
		}

		public static Function gradual_decelerate (Character character, float elapsed_time, Vector3 direction, Magnitude magnitude)
		{
			// Speed drops by about 1.06 per second, so from 1.0 it falls below 0.1 in roughly 0.85
			// s; shrinking then starts.
			if (character.get_base_speed_modifier_x () >= Map.PARTICLE_EFFECT_SPEED_MODIFIER_MINIMUM_THRESHOLD)
			{
				float new_speed_modifier = character.get_base_speed_modifier_x () - ((Map.PARTICLE_EFFECT_DECELERATION_RATIO * elapsed_time) / Map.PARTICLE_EFFECT_SLOW_DOWN_DURATION);
				character.set_base_speed_modifier (new_speed_modifier, new_speed_modifier, new_speed_modifier);
			}
			else if (character.get_scale () > 0)
				character.set_scale (Math.Max (0, character.get_scale () - 0.5f * elapsed_time));
			else
				return Complete;

			return gradual_decelerate;
		}

		// Holds information about a task, such as the task itself, how long the task should continue to take hold on a character, etc.
		// For the purposes of keeping everything together in one class, will also contain methods for executing the task that it contains
		public class Info
		{
			Task.Function m_task;
			/// <summary>
			/// Normalized when non-zero, so tasks scale it by magnitude alone.
			/// </summary>
			Vector3 m_direction = Vector3.Zero;	// Direction in which task should act on character, if any. Provided by task originator, not task itself.
			Duration m_duration = new Duration ();	// Entire duration of task, in seconds. Infinite when the task persists until it completes itself; a negative number means the time is used up.
			Magnitude m_magnitude = new Magnitude ();	// Magnitude of task. Meaning depends on task; may be time, distance, or some entirely custom measurement altogether.
			
			public Info (Task.Function task)
			{
				m_task = task;
				// Duration(true) is taken here as infinite, letting the task decide when it ends.
				m_duration = new Duration (true);
			}

			public Info (Task.Function task, float magnitude) : this (task)
			{
				m_magnitude.Value = magnitude;
			}

			public Info (Task.Function task, Vector3 direction, float magnitude): this (task, magnitude)
			{
				m_direction = direction;

				if (m_direction != Vector3.Zero)
					m_direction.Normalize ();
			}

			/// <summary>
			/// Finite duration; zero or negative never runs the task and goes straight to Complete.
			/// </summary>
			public Info (Task.Function task, Vector3 direction, float duration, float magnitude)
			{
				m_task = task;
				m_direction = direction;
				m_duration.Value = duration;
				m_magnitude.Value = magnitude;

				if (m_direction != Vector3.Zero)
					m_direction.Normalize ();
			}

			// The only issue with this method so far is that there may be a sudden spike in speed in instances in which the magnitude to apply is 
			// so as an infinite value. This is because there is assumed a speed of whatever the task dictates, followed by an absolute stop once it's time for 
			// the task to end. To resolve this issue, a deceleration task could be introduced which reduces the speed gradually over a duration.
			public void Update (GameTime game_time, Character character)
			{
				if (m_duration.is_infinite ())
					m_task = m_task (character, (float) game_time.ElapsedGameTime.TotalSeconds, m_direction, m_magnitude);
				else if (m_duration.Value > 0) 
				{
					m_duration.Value -= (float) game_time.ElapsedGameTime.TotalSeconds;

					// Last elapsed tick fell into a larger elapsed time; so only use a fragment of it
					if (m_duration.Value < 0.0f)
					{
						// Duration went negative, so adding it back gives only the part of the
						// tick that was left.
						float elapsed_time = (float) game_time.ElapsedGameTime.TotalSeconds + m_duration.Value;
						m_task = m_task (character, elapsed_time, m_direction, m_magnitude);
					} else
						m_task = m_task (character, (float) game_time.ElapsedGameTime.TotalSeconds, m_direction, m_magnitude);
				} else
					m_task = Task.Complete;
			}

			// Effectively an Info object is done if the task it contains is Complete
			public bool is_done_executing ()
			{
				return m_task == Complete;
			}
		}
	}
}
