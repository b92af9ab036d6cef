/*
 * Particle effects batch many particles into one drawable object. While an effect has not had its
 * first update_actions call, each further construct request of the same type is stored as an Info
 * on that effect and returns null, so callers get an object only for the first particle of a
 * batch. The first update_actions call closes the batch by removing the effect from the static
 * list of open effects. From then on the effect moves every batched particle each frame and draws
 * them before itself, and set_scale rescales them along with it.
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
  public class ParticleEffect : Character
  {
    public enum Type { INNER_RING, OUTER_RING };

    /// <summary>
    /// One batched particle with its own texture, position, direction, speed, color and scale,
    /// drawn by the effect that holds it.
    /// </summary>
    private class Info
    {
      private Texture2D m_texture;
      private Vector3 m_position;
      private Vector3 m_move_direction;
      private float m_speed;
      private Color m_color;
      private float m_scale;

      /// <summary>
      /// The direction is stored as given; only set_move_direction normalizes it.
      /// </summary>
      public Info(Texture2D texture, Vector3 position, Vector3 move_direction, float speed, Color color, float scale)
      {
        m_texture = texture;
        m_position = position;
        m_move_direction = move_direction;
        m_speed = speed;
        m_color = color;
        m_scale = scale;
      }

      public Texture2D get_texture()
      {
        return m_texture;
      }

      public Vector3 get_position()
      {
        return m_position;
      }

      public void move(Vector3 move_vector)
      {
        m_position += move_vector;
      }

      public Vector3 get_move_direction()
      {
        return m_move_direction;
      }

      public void set_move_direction(Vector3 move_direction)
      {
        move_direction = MathExt.get_normal(ref move_direction);
        m_move_direction = move_direction;
      }

      public float get_speed()
      {
        return m_speed;
      }

      public Color get_color()
      {
        return m_color;
      }

      public float get_scale()
      {
        return m_scale;
      }

      public void set_scale(float s)
      {
        m_scale = s;
      }
    }

		//-----------------------------------------------------------
		// Global Stack of old ParticleEffects to be recycled.
		//-----------------------------------------------------------
		private static Stack<ParticleEffect> m_recycle_stack = new Stack<ParticleEffect>();
    /// <summary>
    /// Effects that have not updated yet and so still accept batched particles; update_actions
    /// removes an effect on its first call and destruct empties the whole list.
    /// </summary>
    public static LinkedList<ParticleEffect> m_recently_created_particle_effect_types = new LinkedList<ParticleEffect>();

    private ParticleEffect.Type m_type;

    /// <summary>
    /// False until the first update_actions call; while false, construct adds same-type particles
    /// here and Draw skips them.
    /// </summary>
    private bool m_has_updated;
    private Stack<Info> m_shared_particle_effects = new Stack<Info>();

    protected ParticleEffect(ParticleEffect.Type type, Texture2D texture, float speed)
      : base(speed)
    {
      m_type = type;
      set_texture(texture);
			
			set_frame_dimensions((uint)texture.Width, (uint)texture.Height);
    }

		//-----------------------------------------------------------
		// Free resources.
		//-----------------------------------------------------------
		public static new void clear_recycle_stack()
		{
      m_recycle_stack.Clear();
		}

		//-----------------------------------------------------------
		// Object Recycling Methods 
		//-----------------------------------------------------------
		public static ParticleEffect construct(ParticleEffect.Type type, Texture2D texture, float speed, Color color, float scale, Vector3 position, Vector3 move_direction)
		{
      // The first open effect of the same type takes the particle, and construct returns null to
      // show no new object was made.
      foreach (ParticleEffect effect in m_recently_created_particle_effect_types)
      {
        if (effect != null && (type == effect.m_type) && !effect.m_has_updated)
        {
          effect.m_shared_particle_effects.Push(new Info(texture, position, move_direction, speed, color, scale));
          return null;
        }
      }

      ParticleEffect particle_effect = null;

			if (m_recycle_stack.Count > 0)
      {
				try
				{
          particle_effect = m_recycle_stack.Pop();
          particle_effect.reset_data_members();
          // Type, texture, frame size and speed are set after the reset, which would otherwise
          // overwrite them.
          particle_effect.m_type = type;
          particle_effect.set_texture(texture);
          particle_effect.set_frame_dimensions((uint)texture.Width, (uint)texture.Height);
          particle_effect.set_speed(speed);
          // A new or recycled effect opens a batch for its type until its first update.
          m_recently_created_particle_effect_types.AddLast(particle_effect);
          return particle_effect;
				}
        catch (Exception e) { Console.WriteLine(e.Message); }
      }

      particle_effect = new ParticleEffect(type, texture, speed);
      m_recently_created_particle_effect_types.AddLast(particle_effect);
      return particle_effect;
		}

		public override void destruct()
		{
      // Empties the list of open effects, so the next construct of any type starts a new effect.
      m_recently_created_particle_effect_types.Clear();
		}

    //-----------------------------------------------------------
    // Accessors 
    //-----------------------------------------------------------
    public override void reset_data_members()
        {
            m_has_updated = false;
            m_shared_particle_effects.Clear();

            base.reset_data_members();
        }

        public override void update_actions(GameTime game_time)
    {
      // The first update closes the batch, so later construct calls of this type start a new
      // effect.
      if (!m_has_updated)
      {
        m_has_updated = true;
        m_recently_created_particle_effect_types.Remove(this);
      }

      foreach (Info effect in m_shared_particle_effects)
      {
        // Each particle moves by direction × speed × modifier × elapsed seconds; direction (1, 0,
        // 0), speed 200, modifier (1, 1, 1) and 0.02 seconds move it 4 units in X.
        if (effect.get_move_direction() != Vector3.Zero)
          effect.move(effect.get_move_direction() * effect.get_speed() * m_base_speed_modifier * (float)game_time.ElapsedGameTime.TotalSeconds);
      }

      base.update_actions(game_time);
    }

		public override void Draw(Camera.Info camera, SpriteBatch sprite_batch, Vector2 position_offset, Vector2 scale)
		{
      if (m_has_updated)
      {
        Vector3 pivot_offset = get_pivot_offset();

        foreach (Info effect in m_shared_particle_effects)
        {
          // Particles are drawn relative to the effect's pivot offset.
          Vector3 position = effect.get_position() - pivot_offset;
          Color color = effect.get_color();
          // Each particle takes this effect's Transparency as alpha, and FromNonPremultiplied
          // scales the color channels by it.
          color.A = (byte)Transparency;
          color = Color.FromNonPremultiplied(color.R, color.G, color.B, color.A);
          Draw(camera, sprite_batch, effect.get_texture(), color, position, position_offset, scale, effect.get_scale());
        }
      }

      base.Draw(camera, sprite_batch, position_offset, scale);
		}

    public override void set_scale(float s)
    {
      // The ratio of new to old scale is applied to each particle, so going from 2 to 3 turns a
      // particle scale of 0.8 into 1.2 and keeps their relative sizes.
      float scale_change = s / get_scale();

      foreach (Info effect in m_shared_particle_effects)
      {
        effect.set_scale(scale_change * effect.get_scale());
      }

      base.set_scale(s);
    }
  }
}
