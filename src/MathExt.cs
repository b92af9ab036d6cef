/*
 * Small float helpers for vectors and angles, plus random angles drawn from Global.random.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Nucleon
{
  public static class MathExt
  {
    public static float round(float value)
    {
      // Halves round up: 2.5 gives 3 and -2.5 gives -2.
      return (float)Math.Floor(value + 0.5f);
    }

    public static float dot_product(Vector2 a, Vector2 b)
    {
      return a.X * b.X + a.Y * b.Y;
    }

    public static float dot_product(Vector3 a, Vector3 b)
    {
      return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
    }

    public static Vector2 get_normal(ref Vector2 vector)
    {
      // A zero vector is returned unchanged instead of being normalized by a zero length; the
      // argument itself is changed through ref.
      if (vector.X != 0 || vector.Y != 0)
        vector.Normalize();
      return vector;
    }

    public static Vector3 get_normal(ref Vector3 vector)
    {
      if (vector.X != 0 || vector.Y != 0 || vector.Z != 0)
        vector.Normalize();
      return vector;
    }

    public static float get_magnitude(float x, float y)
    {
      return (float)Math.Sqrt(x * x + y * y);
    }

    public static float get_angle(float x, float y)
    {
      return get_angle(x, y, get_magnitude(x, y));
    }

    public static float get_angle(float x, float y, float radius)
    {
      if (radius == 0)
        return 0;

      // Acos gives 0 to π and the sign of y picks the half, so (0, -1) gives -π/2 and (-1, 0)
      // gives π; a zero radius gives 0.
      float angle_from_cosine = (float)Math.Acos(x / radius);

      if (y < 0)
        return -angle_from_cosine;
      else
        return angle_from_cosine;
    }

    public static Vector2 get_vector(float radians)
    {
      return new Vector2((float)Math.Cos(radians), (float)Math.Sin(radians));
    }

    public static float get_random_angle()
    {
      // The integer is divided by 1000, so 3141 becomes 3.141 radians.
      return Global.random.Next(6281) / 1000.0f;
    }

    public static LinkedList<float> get_random_evenly_spaced_angles(int number_of_angles)
    {
      LinkedList<float> angles = new LinkedList<float>();

      int random_int = Global.random.Next(6280);
      float random_angle = random_int / 1000.0f;

      // Angles start at one random angle and are not wrapped, so they can pass 2π; 4 angles from
      // 1.0 are 1.0, 2.571, 4.142 and 5.712. A count of zero yields an empty list.
      float angle_separation = (float)Math.PI * 2 / number_of_angles;

      for (int i = 0; i < number_of_angles; ++i)
      {
        angles.AddLast(random_angle + angle_separation * i);
      }

      return angles;
    }
  }
}
