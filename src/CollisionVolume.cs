/*
 * A collision volume is a list of solids that is tested against another volume pair by pair. Every
 * solid of one volume is checked against every solid of the other, with each side's position and
 * scale passed through to CollisionSolid.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Nucleon
{
  public class CollisionVolume
  {

    public List<CollisionSolid> m_solids = new List<CollisionSolid>();

    public void add(CollisionSolid solid)
    {
      m_solids.Add(solid);
    }

    public void clear()
    {
      m_solids.Clear();
    }

    /// <summary>
    /// Each solid is copied through its own copy() rather than shared, so the new volume holds its
    /// own list.
    /// </summary>
    public CollisionVolume copy()
    {
      CollisionVolume copy = new CollisionVolume();

      foreach (CollisionSolid solid in m_solids)
      {
        copy.add(solid.copy());
      }

      return copy;
    }

    public void move(Vector3 offset)
    {
      foreach (CollisionSolid solid in m_solids)
      {
        solid.move_origin(offset);
      }
    }

    public static bool intersects(Sprite a_sprite, CollisionVolume a_volume, Sprite b_sprite, CollisionVolume b_volume)
    {
      return CollisionVolume.intersects(a_sprite.get_position(), a_sprite.get_scale(), a_volume,
             b_sprite.get_position(), b_sprite.get_scale(), b_volume);
    }

    public static bool intersects(Vector3 a_position_offset, float a_scale, CollisionVolume a_volume, Vector3 b_position_offset, float b_scale, CollisionVolume b_volume)
    {
      // Returns true on the first intersecting pair; if either volume has no solids, the loops
      // never run and the result is false.
      foreach (CollisionSolid a_solid in a_volume.m_solids)
      {
        foreach (CollisionSolid b_solid in b_volume.m_solids)
        {
          if (CollisionSolid.intersects(a_position_offset, a_scale, a_solid, b_position_offset, b_scale, b_solid))
            return true;
        }
      }

      return false;
    }

    public static float get_overlap_extent(Vector3 direction, Collidable a_collidable, CollisionVolume a_volume, Collidable b_collidable, CollisionVolume b_volume)
    {
      return CollisionVolume.get_overlap_extent(direction, a_collidable.get_position(), a_collidable.get_scale(), a_volume,
                                         b_collidable.get_position(), b_collidable.get_scale(), b_volume);
    }

    public static float get_overlap_extent(Vector3 direction, Vector3 a_position_offset, float a_scale, CollisionVolume a_volume, Vector3 b_position_offset, float b_scale, CollisionVolume b_volume)
    {
      // Largest extent over all pairs, starting from -1; with extents 2 and 5 the result is 5, and
      // with an empty volume it stays -1.
      float result = -1;

      foreach (CollisionSolid a_solid in a_volume.m_solids)
      {
        foreach (CollisionSolid b_solid in b_volume.m_solids)
        {
          float extent = CollisionSolid.get_overlap_extent(direction, a_position_offset, a_scale, a_solid, b_position_offset, b_scale, b_solid);

          if (extent > result)
            result = extent;
        }
      }

      return result;
    }
  }
}
