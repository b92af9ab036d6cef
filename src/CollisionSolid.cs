/*
 * Base for collision shapes that keep a local origin and answer pairwise queries through static
 * methods. Each generic query checks the type flags of both solids, casts them to the matching
 * concrete type and calls the shape-specific overload. A pair of different kinds gets false from
 * intersects and -1 from get_overlap_extent. Every overload first places each solid in world space
 * by scaling its radius and origin by its scale, then adding its position offset. Overlap extents
 * are penetration depths, with -1 meaning no overlap.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace Nucleon
{
    public abstract class CollisionSolid
    {
        // ------------- ABSTRACT FUNCTIONS -------------
        public abstract CollisionSolid copy();

        // ------------- MEMBER MANIPULATION -------------
        public void move_origin(Vector3 offset)
        {
            // The offset is in the same unscaled local units as m_origin, because the static
            // queries apply the scale to m_origin afterwards.
            this.m_origin += offset;
        }
        public void set_origin(Vector3 origin)
        {
            m_origin = origin;
        }
        public Vector3 get_origin()
        {
            return m_origin;
        }

        // ------------- STATIC METHODS -------------
        public static bool intersects(Vector3 a_position_offset, CollisionSolid a_solid,
            Vector3 b_position_offset, CollisionSolid b_solid)
        {
            // A scale of 1 on both sides keeps positions and radii as stored.
            return intersects(a_position_offset, 1, a_solid, b_position_offset, 1, b_solid);
        }
        public static bool intersects(Vector3 a_position_offset, float a_scale, CollisionSolid a_solid,
            Vector3 b_position_offset, float b_scale, CollisionSolid b_solid)
        {
            // Dispatch relies on the overridden type flags, so a subclass that overrides neither
            // of these two never reaches a concrete overload.
            if (a_solid.is_parallel_cylinder() && b_solid.is_parallel_cylinder())
            {
                return intersects(a_position_offset, a_scale, (ParallelCylinder)a_solid,
                    b_position_offset, b_scale, (ParallelCylinder)b_solid);
            }
            else if (a_solid.is_circle() && b_solid.is_circle())
            {
                return intersects(a_position_offset, a_scale, (Circle)a_solid,
                    b_position_offset, b_scale, (Circle)b_solid);
            }
            // Mixed pairs, and kinds with no overload here, count as not intersecting.
            return false;
        }
        public static bool intersects(Vector3 a_position_offset, float a_scale, ParallelCylinder a_solid,
            Vector3 b_position_offset, float b_scale, ParallelCylinder b_solid)
        {
            float a_radius = a_scale * a_solid.get_radius();
            // World origin is scale times local origin plus offset: scale 2, local (1,0,0) and
            // offset (5,0,0) give (7,0,0).
            Vector3 a_origin = a_scale * a_solid.get_origin() + a_position_offset;
            float b_radius = b_scale * b_solid.get_radius();
            Vector3 b_origin = b_scale * b_solid.get_origin() + b_position_offset;
            // Only X and Y enter the radial test, so the cylinders are treated as upright along Z.
            Vector2 to_pt = new Vector2(a_origin.X - b_origin.X, a_origin.Y - b_origin.Y);
            // Touching solids, whose distance equals the radius sum, still count as intersecting.
            if (to_pt.Length() > a_radius + b_radius)
            {
                return false;
            }
            float a_height = a_scale * a_solid.get_height();
            float b_height = b_scale * b_solid.get_height();
            // The lower cylinder must reach the upper one's origin. With a at Z 0 and height 3 and
            // b at Z 2, height_diff is 2 and 3 >= 2 gives true. Equal Z values fall through to
            // true.
            float height_diff = b_origin.Z - a_origin.Z;
            if (height_diff > 0)  // a's origin is below b's origin, so a is below b
            {
                return a_height >= height_diff;
            }
            else if (height_diff < 0)  // b's origin is below a's origin, so b is below a
            {
                return b_height >= -height_diff;
            }
            return true;
        }
        public static bool intersects(Vector3 a_position_offset, float a_scale, Circle a_solid,
            Vector3 b_position_offset, float b_scale, Circle b_solid)
        {
            float a_radius = a_scale * a_solid.get_radius();
            Vector3 a_origin = a_scale * a_solid.get_origin() + a_position_offset;
            float b_radius = b_scale * b_solid.get_radius();
            Vector3 b_origin = b_scale * b_solid.get_origin() + b_position_offset;
            Vector2 to_pt = new Vector2(a_origin.X - b_origin.X, a_origin.Y - b_origin.Y);
            // Z and the boundary flag play no part here, so this is a plain disk test in the XY
            // plane.
            if (to_pt.Length() > a_radius + b_radius)
            {
                return false;
            }
            return true;
        }

        public static float get_overlap_extent(Vector3 direction,
            Vector3 a_position_offset, float a_scale, CollisionSolid a_solid,
            Vector3 b_position_offset, float b_scale, CollisionSolid b_solid)
        {
            if (a_solid.is_parallel_cylinder() && b_solid.is_parallel_cylinder())
            {
                return get_overlap_extent(direction,
                    a_position_offset, a_scale, (ParallelCylinder)a_solid,
                    b_position_offset, b_scale, (ParallelCylinder) b_solid);
            }
            else if (a_solid.is_circle() && b_solid.is_circle())
            {
                return get_overlap_extent(direction,
                    a_position_offset, a_scale, (Circle)a_solid,
                    b_position_offset, b_scale, (Circle)b_solid);
            }
            // Same sentinel the concrete overloads use for no overlap.
            return -1;
        }
        public static float get_overlap_extent(Vector3 direction,
            Vector3 a_position_offset, float a_scale, ParallelCylinder a_solid,
            Vector3 b_position_offset, float b_scale, ParallelCylinder b_solid)
        {
            // Vector3 is a value type, so normalizing changes only this local copy; afterwards
            // direction.Z is the direction's share along the vertical axis.
            direction.Normalize();

            float a_radius = a_scale * a_solid.get_radius();
            Vector3 a_origin = a_scale * a_solid.get_origin() + a_position_offset;
            float b_radius = b_scale * b_solid.get_radius();
            Vector3 b_origin = b_scale * b_solid.get_origin() + b_position_offset;
            Vector2 to_pt = new Vector2(b_origin.X - a_origin.X, b_origin.Y - a_origin.Y);
            if (to_pt.Length() > a_radius + b_radius)
            {
                return -1;
            } 

            // Horizontal penetration depth: radii 3 and 2 with centers 4 apart give 1.
            float overlap_extent = a_radius + b_radius - to_pt.Length();

            float a_height = a_scale * a_solid.get_height();
            float b_height = b_scale * b_solid.get_height();
            float height_diff = b_origin.Z - a_origin.Z;
            // When a sits below b and reaches it, the vertical depth along direction competes with
            // the horizontal one and the smaller wins. A height 3, height_diff 2 and direction.Z 1
            // give 1, which is returned if the horizontal depth is greater.
            if (height_diff > 0 && a_height >= height_diff)
            {
                if (direction.Z > 0)
                {
                    float overlap_height = (a_height - height_diff) * direction.Z;
                    if (overlap_height < overlap_extent)
                    {
                        return overlap_height;
                    }
                }
                else if (direction.Z < 0)
                {
                    // For a downward direction the depth is b's height plus the gap, multiplied by
                    // the negated Z so it stays positive.
                    float overlap_height = (b_height + height_diff) * -direction.Z;
                    if (overlap_height < overlap_extent)
                    {
                        return overlap_height;
                    }
                }
            }
            // The case with b below a applies the same two formulas; a direction with zero Z skips
            // both blocks.
            if (height_diff < 0 && b_height >= -height_diff)
            {
                if (direction.Z > 0)
                {
                    float overlap_height = (a_height - height_diff) * direction.Z;
                    if (overlap_height < overlap_extent)
                    {
                        return overlap_height;
                    }
                }
                else if (direction.Z < 0)
                {
                    float overlap_height = (b_height + height_diff) * -direction.Z;
                    if (overlap_height < overlap_extent)
                    {
                        return overlap_height;
                    }
                }
            }

            // Reached when no vertical depth is smaller or the heights do not overlap, so the
            // horizontal depth is returned whatever the vertical positions are.
            return overlap_extent;
        }
        public static float get_overlap_extent(Vector3 direction,
            Vector3 a_position_offset, float a_scale, Circle a_solid,
            Vector3 b_position_offset, float b_scale, Circle b_solid)
        {
            // Two boundaries never report an overlap.
            if (a_solid.is_boundary() && b_solid.is_boundary())
            {
                return -1;
            }
            float a_radius = a_scale * a_solid.get_radius();
            Vector3 a_origin = a_scale * a_solid.get_origin() + a_position_offset;
            float b_radius = b_scale * b_solid.get_radius();
            Vector3 b_origin = b_scale * b_solid.get_origin() + b_position_offset;
            Vector2 to_pt = new Vector2(b_origin.X - a_origin.X, b_origin.Y - a_origin.Y);
            // Coincident centers are nudged to a unit X offset, so the distances below are
            // computed as if the centers were 1 apart.
            if (to_pt == Vector2.Zero)
            {
                to_pt.X = 1;
            }
            // A boundary a acts as a container that b should stay inside, and the result is how
            // far b pokes past a's edge. With a radius 10 and b radius 2, a distance of 9 exceeds
            // 8 and returns 1, while a distance of 5 returns -1.
            if (a_solid.is_boundary() && !b_solid.is_boundary())
            {
                if (to_pt.Length() > a_radius - b_radius)
                {
                    return to_pt.Length() - a_radius + b_radius;
                }
                else
                {
                    return -1;
                }
            }
            // A boundary b paired with a non-boundary a is not special-cased and takes this
            // ordinary outside-overlap test.
            if (to_pt.Length() > a_radius + b_radius)
            {
                return -1;
            }
            float overlap_extent = a_radius + b_radius - to_pt.Length();
            return overlap_extent;
        }
        /// <summary>
        /// Subclasses override these flags to report their kind, and the static dispatchers read
        /// them before casting.
        /// </summary>
        public virtual bool is_parallel_cylinder()
        {
            return false;
        }
        public virtual bool is_circle()
        {
            return false;
        }
        public virtual bool is_OBB()
        {
            return false;
        }

        // ------------- MEMBERS -------------
        protected Vector3 m_origin;
    }
}
