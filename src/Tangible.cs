/*
 * Tangible adds visibility and a facing direction to a collidable object, with conversions between
 * eight compass directions and vectors. Axes are screen-style: Up is negative Y and Down is
 * positive Y. get_direction sorts an (x, y) vector into one of the eight directions, and
 * get_vector turns a direction back into a unit vector for set_face_direction.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Nucleon
{
  public class Tangible : Collidable
  {
    public enum Direction { Left, Right, Up, Down, Up_Left, Up_Right, Down_Left, Down_Right };

    private const UInt32 NUMBER_OF_DIRECTIONS = 8;

    private bool m_is_visible = true;
    /// <summary>
    /// Starts facing Up, (0, -1, 0), and reset_data_members restores it.
    /// </summary>
    private Vector3 m_face_direction = new Vector3(0, -1, 0);

    public override void reset_data_members()
    {
      m_is_visible = true;
      m_face_direction = new Vector3(0, -1, 0);

      base.reset_data_members();
    }

    public virtual void update_animation(GameTime game_time)
    {
      // Only the inherited Update; Character replaces this with animation selection.
      base.Update(game_time);
    }

    public static Direction get_direction(float x, float y)
    {
      // The angle lies between -π and π with positive y meaning Down, and each half is split into
      // sectors by fixed bounds. For (1, 1) the angle is about 0.785, which falls between 0.3927
      // and 1.178 and gives Down_Right; (0, 0) gives angle 0 and so Right.
      float angle = MathExt.get_angle(x, y);

      if (angle >= 0)
      {
        if (angle < +0.39269906616210937f) return Direction.Right;
        if (angle < +1.1780972480773926f) return Direction.Down_Right;
        if (angle < +1.9634954929351807f) return Direction.Down;
        if (angle < +2.7488934993743896f) return Direction.Down_Left;
        // Angles near ±π on either side give Left.
        return Direction.Left;
      }
      else
      {
        if (angle >= -0.39269906616210937f) return Direction.Right;
        if (angle >= -1.1780972480773926f) return Direction.Up_Right;
        if (angle >= -1.9634954929351807f) return Direction.Up;
        if (angle >= -2.7488934993743896f) return Direction.Up_Left;
        return Direction.Left;
      }
    }

    public static UInt32 NumberOfDirections()
    {
      return NUMBER_OF_DIRECTIONS;
    }

    public virtual bool is_visible()
    {
      return m_is_visible;
    }

    public void set_visibility(bool is_visible)
    {
      m_is_visible = is_visible;
    }

    public Vector3 get_face_direction()
    {
      return m_face_direction;
    }

    public Vector2 get_planar_face_direction()
    {
      // Drops Z and renormalizes the XY part, which is shorter than 1 when the facing has a Z
      // component.
      Vector2 planar_direction = new Vector2(m_face_direction.X, m_face_direction.Y);
      planar_direction.Normalize();
      return planar_direction;
    }

    public void set_face_direction(Direction direction)
    {
      // Goes through the Vector3 overload, so facing becomes the direction's unit vector with a Z
      // of 0.
      set_face_direction(get_vector(direction));
    }

    public void set_face_direction(Vector2 direction)
    {
      // Only X and Y are kept and normalized; Z is forced to 0.
      direction.Normalize();

      m_face_direction.X = direction.X;
      m_face_direction.Y = direction.Y;
      m_face_direction.Z = 0;
    }

    public void set_face_direction(Vector3 direction)
    {
      // Unlike the Vector2 overload, Z is kept and normalized together with X and Y.
      m_face_direction = direction;
      m_face_direction.Normalize();
    }

    public void set_face_direction_to_mouse_pointer()
    {
      Vector3 mouse_position = new Vector3(Global.get_mouse_x(), Global.get_mouse_y(), get_position_z());
      Vector3 direction = mouse_position - get_position();

      // With the pointer on the object itself there is no direction, so the facing stays.
      if (direction != Vector3.Zero)
        set_face_direction(direction);
    }

    public Vector2 get_planar_vector(Direction direction)
    {
      switch (direction)
      {
        case Direction.Left: return new Vector2(-1, 0);
        case Direction.Right: return new Vector2(+1, 0);
        case Direction.Up: return new Vector2(0, -1);
        case Direction.Down: return new Vector2(0, +1);
        
        // Diagonal components of 0.7071068 give a length of about 1, matching the axis vectors.
        case Direction.Up_Left: return new Vector2(-0.7071068f, -0.7071068f);
        case Direction.Up_Right: return new Vector2(+0.7071068f, -0.7071068f);
        case Direction.Down_Left: return new Vector2(-0.7071068f, +0.7071068f);
        case Direction.Down_Right: return new Vector2(+0.7071068f, +0.7071068f);
        
        // Any value outside the enum gives a zero vector.
        default: return Vector2.Zero;
      }
    }

    public Vector3 get_vector(Direction direction)
    {
      switch (direction)
      {
        case Direction.Left: return new Vector3(-1, 0, 0);
        case Direction.Right: return new Vector3(+1, 0, 0);
        case Direction.Up: return new Vector3(0, -1, 0);
        case Direction.Down: return new Vector3(0, +1, 0);
        
        case Direction.Up_Left: return new Vector3(-0.7071068f, -0.7071068f, 0);
        case Direction.Up_Right: return new Vector3(+0.7071068f, -0.7071068f, 0);
        case Direction.Down_Left: return new Vector3(-0.7071068f, +0.7071068f, 0);
        case Direction.Down_Right: return new Vector3(+0.7071068f, +0.7071068f, 0);
        
        default: return Vector3.Zero;
      }
    }
  }
}
