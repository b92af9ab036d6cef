/*
 * Character is a pooled game object that holds animations keyed by state, a registry of action
 * series, the series now running and a list of tasks. construct pops a character from a static
 * recycle stack and resets it, or builds a new one, and destruct pushes it back. update_actions
 * advances the running series and then moves the character along its move direction, update_tasks
 * advances tasks, and update_animation picks the animation stored for the current animation state.
 * Action state and animation state are kept apart, so the animation shown need not match what the
 * character is doing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Nucleon
{
  public class Character : Tangible
  {
    /// <summary>
    /// Shared by action state and animation state; each state can have one animation in
    /// m_animations.
    /// </summary>
    public enum State
    {
      Idle,
      Running,
      Stunned,
      ConjuringApocalypse,
      Delaying,
      Ramming,
      Fading,
      Dying,
      /// <summary>
      /// Nothing is an alias with the same value as Idle, so a state set to Nothing compares equal
      /// to Idle.
      /// </summary>
      Nothing = Idle,
    };

    private const State BEGIN_STATE = State.Idle;
	  public bool isRamming;

    private float m_score_points;
    private Animation.Collection m_animations = new Animation.Collection();
    /// <summary>
    /// Registered series, addressed by index in execute_action; entries stay here after they are
    /// started.
    /// </summary>
    private OrderedList<Action.Series> m_actions = new OrderedList<Action.Series>();
    /// <summary>
    /// Series now running; update_actions advances each one and drops it once it reports it is
    /// done.
    /// </summary>
    private List<Action.Series> m_executing_actions = new OrderedList<Action.Series>();
    private List<Task.Info> m_tasks = new List<Task.Info>();

    public float ScoreWorth
    {
      get { return m_score_points; }
      set { m_score_points = value; }
    }
    /// <summary>
    /// Speed before m_base_speed_modifier is applied; reset_data_members puts it back to 160.
    /// </summary>
    public float BASE_SPEED = 160.0f;
    private float BASE_JUMP_HEIGHT = 150.0f;

    private string m_texture_name;

    /// <summary>
    /// What the character is doing; update_animation never reads it, only m_animation_state.
    /// </summary>
    private State m_action_state;
    /// <summary>
    /// Key into m_animations; update_animation shows the animation stored for this state.
    /// </summary>
    private State m_animation_state;

    private Vector3 m_move_direction = Vector3.Zero;
    /// <summary>
    /// Per-axis multiplier on BASE_SPEED, applied component by component in update_actions.
    /// </summary>
    public Vector3 m_base_speed_modifier = new Vector3(1.0f, 1.0f, 1.0f);

    public float apoc_charge;
    public float apoc_radius;
    public float apoc_fade_alpha = 1.0f;
    public float apoc_fade_rate = 1.0f;
	  public float ram_charge = 1.0f;

    private bool m_is_alive = true;

		//-----------------------------------------------------------
		// Global Stack of old characters to be recycled.
		//-----------------------------------------------------------
		private static Stack<Character> m_recycle_stack = new Stack<Character>();

		/// <summary>
		/// Drops every pooled character, so the next construct call builds a new object.
		/// </summary>
		public static void clear_recycle_stack()
		{
			m_recycle_stack.Clear();
		}

		//-----------------------------------------------------------
		// Constructors
		//-----------------------------------------------------------
		protected Character() { }

		protected Character(string texture_name)
			: this()
		{
			m_texture_name = texture_name;
		}

		protected Character(float speed)
			: this()
		{
			this.BASE_SPEED = speed;
		}

		//-----------------------------------------------------------
		// Object Recycling Methods 
		//-----------------------------------------------------------
		public static Character construct()
		{
			// A pooled object is reset before use so no state carries over from its earlier use;
			// if popping or resetting throws, the exception is swallowed and a new object is built
			// below.
			if (m_recycle_stack.Count > 0)
			{
				try
				{
					Character character = m_recycle_stack.Pop();
					character.reset_data_members();
					return character;
				}
				catch (Exception) { }
			}

			return new Character();
		}

		public static Character construct(string texture_name)
		{
			if (m_recycle_stack.Count > 0)
			{
				try
				{
					Character character = m_recycle_stack.Pop();
					character.reset_data_members();
					// The texture name is set after reset_data_members, which would otherwise
					// clear it.
					character.set_texture_name(texture_name);
					return character;
				}
				catch (Exception) { }
			}

			return new Character(texture_name);
		}

		public static Character construct(float speed)
		{
			if (m_recycle_stack.Count > 0)
			{
				try
				{
					Character character = m_recycle_stack.Pop();
					character.reset_data_members();
					// Set after the reset, which puts BASE_SPEED back to 160.
					character.BASE_SPEED = speed;
					return character;
				}
				catch (Exception) { }
			}

			return new Character(speed);
		}

		public virtual void destruct()
		{
			// Only pushes this object onto the pool; the caller must stop using it, since the next
			// construct call may hand it out again after resetting it.
			m_recycle_stack.Push(this);
		}

    //-----------------------------------------------------------
    // Other Methods 
    //-----------------------------------------------------------
    public override void reset_data_members()
    {
			isRamming = false;

      BASE_SPEED = 160.0f;
      BASE_JUMP_HEIGHT = 150.0f;
      // Fresh collections rather than Clear, so code still holding the old lists is not affected
      // by the reset.
      m_animations = new Animation.Collection();
      m_actions = new OrderedList<Action.Series>();
      m_executing_actions = new OrderedList<Action.Series>();
      m_tasks = new List<Task.Info>();
      m_score_points = 0;
      apoc_charge = 0;
      apoc_radius = 0;
      apoc_fade_alpha = 1.0f;
      apoc_fade_rate = 1.0f;
	    ram_charge = 1.0f;
      ScoreWorth = 0;
      m_texture_name = "";
      m_action_state = State.Idle;
      m_animation_state = State.Idle;
      m_move_direction = Vector3.Zero;
      m_base_speed_modifier = new Vector3(1.0f, 1.0f, 1.0f);
      m_is_alive = true;

      // The base reset runs last, after this class's own fields.
      base.reset_data_members();
    }

    public override void LoadContent(ContentManager content_manager)
    {
      // Loads the texture named by m_texture_name, so the name must be set before this call, then
      // starts in the Idle animation.
      base.LoadContent(content_manager, m_texture_name);
      set_animation_state(State.Idle);
    }

    //-----------------------------------------------------------
    // Action/Task Methods 
    //-----------------------------------------------------------
    public virtual void update_actions(GameTime game_time)
    {
      // When a series finishes it is removed and i steps back, so the next series, which slides
      // into slot i, is not skipped.
      for (int i = 0; i < m_executing_actions.Count; ++i)
      {
        Action.Series action = m_executing_actions[i];

        action.Update(game_time, this);

        if (action.is_done_executing())
        {
          i--;
          m_executing_actions.Remove(action);
        }
      }

      // Movement runs after the actions, so a direction an action sets this frame is used at once.
      // With BASE_SPEED 160, modifier (1, 1, 1) and a 0.016 second frame, move gets a per-axis
      // scale of 2.56 along m_move_direction.
      if (m_move_direction != Vector3.Zero)
        move(m_move_direction, BASE_SPEED * m_base_speed_modifier * (float)game_time.ElapsedGameTime.TotalSeconds);
    }

    public void update_tasks(GameTime game_time)
    {
      for (int i = 0; i < m_tasks.Count; ++i)
      {
        Task.Info task = m_tasks[i];

        task.Update(game_time, this);

        // Same remove-and-step-back pattern as update_actions.
        if (task.is_done_executing())
        {
          i--;
          m_tasks.Remove(task);
        }
      }
    }

    public override void update_animation(GameTime game_time)
    {
      // While running, facing snaps to one of eight directions taken from the move direction; a
      // zero move direction gives angle 0 and so faces Right.
      if (m_animation_state == State.Running)
      {
        set_face_direction(get_direction(m_move_direction.X, m_move_direction.Y));
      }

      Animation.Info new_animation = m_animations.get(m_animation_state);

      // set_animation is called only when the stored animation differs from the current one.
      if (new_animation != get_animation())
        set_animation(new_animation);

      // Calls the inherited Update directly rather than Tangible.update_animation, which does the
      // same.
      base.Update(game_time);
    }

    public void add_animation(State state, Animation.Info animation)
    {
      m_animations.set(state, animation);
    }

    /// <summary>
    /// Each add_action overload wraps its argument in a new one-item Action.Series and stores it in
    /// m_actions; its position there is the index execute_action takes.
    /// </summary>
    public void add_action(Action.Function action)
    {
      Action.Info action_info = new Action.Info(action);
      add_action(action_info);
    }

    public void add_action(Action.Info action)
    {
      Action.Series action_series = new Action.Series();
      action_series.add(action);
      add_action(action_series);
    }

    public void add_action(Action.Function action, float duration)
    {
      Action.Series action_series = new Action.Series();
      // The duration goes in as the fourth argument of Action.Info; the other two are fixed at 1.0
      // and 0.
      Action.Info action_info = new Action.Info(action, 1.0f, 0, duration);
      action_series.add(action_info);
      add_action(action_series);
    }

    public void add_action(Action.Series action)
    {
      m_actions.Add(action);
    }

    public void execute_action(int index, Action.CallState call_state)
    {
      // The stored series is executed and then copied; the copy is what update_actions advances,
      // while the stored series stays registered for later calls.
      m_actions[index].execute(this, call_state);
      m_executing_actions.Add(m_actions[index].copy());
    }

    public void execute_action(Action.Info action)
    {
      Action.Series action_series = new Action.Series();
      action_series.add(action);
      // Runs a one-off action without registering it in m_actions, always as a NEW call.
      action_series.execute(this, Action.CallState.NEW);
      m_executing_actions.Add(action_series.copy());
    }

    public void cancel_actions()
    {
      // The move direction is not touched, so update_actions keeps moving the character until it
      // is reset or changed.
      m_executing_actions.Clear();
      set_action_state(State.Idle);
      set_animation_state(State.Idle);
    }

    public void dies()
    {
      // Besides the flag, the damaging volume is cleared; revives only restores the flag.
      m_is_alive = false;
      clear_damaging_volume();
    }

    public void revives()
    {
      m_is_alive = true;
    }

    //-----------------------------------------------------------
    // Accessors 
    //-----------------------------------------------------------
    public bool is_alive()
    {
      return m_is_alive;
    }

    public int get_number_of_actions()
    {
      return m_actions.Count;
    }

    public void add_task(Task.Info task)
    {
      m_tasks.Add(task);
    }

    public void clear_tasks()
    {
      m_tasks.Clear();
    }

    public string get_texture_name()
    {
      return m_texture_name;
    }

    public void set_texture_name(string texture_name)
    {
      m_texture_name = texture_name;
    }

    public State get_action_state()
    {
      return m_action_state;
    }

    public void set_action_state(State state)
    {
      m_action_state = state;
    }

    public State get_animation_state()
    {
      return m_animation_state;
    }

    public void set_animation_state(State state)
    {
      m_animation_state = state;
    }

    public void reset_action_state()
    {
      m_action_state = State.Idle;
    }

    public void reset_animation_state()
    { 
      // A running character keeps its animation: the reset to Idle happens only when neither state
      // is Running.
      if (m_action_state != State.Running && m_animation_state != State.Running)
      {
        m_animation_state = State.Idle;
        reset_animation();
      }
    }

    public void reset_states()
    {
      // Action state is reset first, so the check in reset_animation_state then depends only on
      // whether the animation state is Running.
      reset_action_state();
      reset_animation_state();
    }

    public Vector3 get_move_direction()
    {
      return m_move_direction;
    }

    public float get_move_direction_x()
    {
      return m_move_direction.X;
    }

    public float get_move_direction_y()
    {
      return m_move_direction.Y;
    }

    public float get_move_direction_z()
    {
      return m_move_direction.Z;
    }

    public void reset_move_direction()
    {
      set_move_direction(0, 0, 0);
    }

    public void set_move_direction(float x, float y, float z)
    {
      m_move_direction.X = x;
      m_move_direction.Y = y;
      m_move_direction.Z = z;
    }

    public void set_move_direction(Vector3 direction)
    {
      m_move_direction = direction;
    }

    public void set_move_direction_x(float x)
    {
      m_move_direction.X = x;
    }

    public void set_move_direction_y(float y)
    {
      m_move_direction.Y = y;
    }

    public void set_move_direction_z(float z)
    {
      m_move_direction.Z = z;
    }

    public float get_jump_height()
    {
      return BASE_JUMP_HEIGHT;
    }
    
		public float get_speed()
    {
      return BASE_SPEED;
    }

    public Vector3 get_base_speed_modifier()
    {
      return m_base_speed_modifier;
    }

    public float get_base_speed_modifier_x()
    {
      return m_base_speed_modifier.X;
    }

    public float get_base_speed_modifier_y()
    {
      return m_base_speed_modifier.Y;
    }

    public float get_base_speed_modifier_z()
    {
      return m_base_speed_modifier.Z;
    }

    public void set_base_speed_modifier(float x, float y, float z)
    {
      m_base_speed_modifier.X = x;
      m_base_speed_modifier.Y = y;
      m_base_speed_modifier.Z = z;
    }

    public void set_base_speed_modifier(Vector3 base_speed_modifier)
    {
      m_base_speed_modifier = base_speed_modifier;
    }

    public void set_base_speed_modifier_x(float base_speed_modifier_x)
    {
      m_base_speed_modifier.X = base_speed_modifier_x;
    }

    public void set_base_speed_modifier_y(float base_speed_modifier_y)
    {
      m_base_speed_modifier.Y = base_speed_modifier_y;
    }

    public void set_base_speed_modifier_z(float base_speed_modifier_z)
    {
      m_base_speed_modifier.Z = base_speed_modifier_z;
    }

    public void set_speed(float speed)
    {
      BASE_SPEED = speed;
    }
  }
}
