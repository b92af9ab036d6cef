/*
 * Rasterises circles into whole-pixel positions and draws each one through the camera as a 1x1
 * copy of the global pixel texture. The walk runs from the rightmost point to the point radius
 * below in y, and that arc is mirrored across the vertical line through the origin. The resulting
 * half is then mirrored across the origin's row, giving either the outline or, when the columns
 * between are filled in, the disc. Radii are rounded to whole pixels before the walk.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Nucleon
{
    public static class Geometry2D
    {
        public static void draw_circle_boundary(Camera.Info camera, SpriteBatch sprite_batch, Color color, Vector2 origin, float radius, Vector2 scale)
        {
            Vector2Collection positions = get_circle_boundary_positions(origin, (int)Math.Round(radius));
            draw_positions(camera, sprite_batch, positions, color, scale);
        }

        public static void draw_filled_circle(Camera.Info camera, SpriteBatch sprite_batch, Color color, Vector2 origin, float radius, Vector2 scale)
        {
            Vector2Collection positions = get_filled_circle_positions(origin, (int)Math.Round(radius));
            draw_positions(camera, sprite_batch, positions, color, scale);
        }

        /// <summary>
        /// Each position becomes one Camera.Draw call with a 1x1 source rectangle, no rotation and
        /// a scale of 1.
        /// </summary>
        public static void draw_positions(Camera.Info camera, SpriteBatch sprite_batch, Vector2Collection positions, Color color, Vector2 scale)
        {
            Rectangle rectangle = new Rectangle(0, 0, 1, 1);
            var enumerator = positions.GetEnumerator();
            while (enumerator.MoveNext())
            {
                Vector2 position = enumerator.Current;
                Camera.Draw(camera, sprite_batch, Global.m_pixel, position, rectangle, color, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
            }
        }

        public static Vector2Collection get_circle_boundary_positions(Vector2 origin, int radius)
        {
            // Only the first size entries are mirrored, so the lower points added here are never
            // mirrored again. Points on the origin's row are their own mirror and are kept once.
            Vector2Collection positions = get_upper_half_circle_boundary_positions(origin, radius);
            int size = positions.Count;
            for (int i = 0; i < size; i++)
            {
                Vector2 position = positions[i];
                float y_mirrored_position = origin.Y - position.Y;
                if (y_mirrored_position != 0.0f)
                {
                    // y_mirrored_position + origin.Y equals 2*origin.Y - position.Y, so with an
                    // origin y of 10, a point at y 9 maps to y 11.
                    Vector2 mirrored_position = new Vector2(position.X, y_mirrored_position + origin.Y);
                    positions.Add(mirrored_position);
                }
            }
            return positions;
        }

        public static Vector2Collection get_filled_circle_positions(Vector2 origin, int radius)
        {
            // Positions can repeat here. With radius 2 at origin (0,0), the column under (2,-1)
            // adds (2,0), which the half already holds, so that pixel is drawn twice.
            Vector2Collection positions = get_upper_half_circle_boundary_positions(origin, radius);
            int size = positions.Count;
            for (int i = 0; i < size; i++)
            {
                Vector2 position = positions[i];
                float y_mirrored_position = origin.Y - position.Y;
                if (y_mirrored_position != 0.0f)
                {
                    Vector2 mirrored_position = new Vector2(position.X, y_mirrored_position + origin.Y);
                    // Fills the column between an upper boundary point and its lower mirror, one
                    // pixel per step, stopping short of the mirror, which is added once after.
                    // An upper point at y 7 with its mirror at y 13 gives y 8 to 12, then 13.
                    while (position.Y + 1.0f < mirrored_position.Y)
                    {
                        position.Y += 1.0f;
                        positions.Add(position);
                    }
                    positions.Add(mirrored_position);
                }
            }
            return positions;
        }

        /// <summary>
        /// Walks one pixel at a time from (origin.X+r, origin.Y) to (origin.X, origin.Y-r), then
        /// adds the x mirror of each point that is not on the origin's column. Radius 0 starts at
        /// the destination and yields only the origin. Radius 2 at (0,0) visits (2,0), (2,-1),
        /// (1,-2) and (0,-2), then adds (-2,0), (-2,-1) and (-1,-2).
        /// </summary>
        private static Vector2Collection get_upper_half_circle_boundary_positions(Vector2 origin, int radius)
        {
            Vector2Collection positions = new Vector2Collection();
            Vector2 position = new Vector2(origin.X + radius, origin.Y);
            Vector2 destination = new Vector2(origin.X, origin.Y - radius);
            positions.Add(position);
            while (position != destination)
            {
                position = get_next_circle_position(position, origin, radius);
                // A step that passes the destination to its left or above it ends the walk without
                // adding that point, so the loop stops even when the destination is never hit
                // exactly.
                if (position.X < destination.X || position.Y < destination.Y)
                {
                    break;
                }
                positions.Add(position);
            }
            int size = positions.Count;
            for (int i = 0; i < size; i++)
            {
                Vector2 p = positions[i];
                float x_mirrored = origin.X - p.X;
                if (x_mirrored != 0.0f)
                {
                    Vector2 mirrored_position = new Vector2(x_mirrored + origin.X, p.Y);
                    positions.Add(mirrored_position);
                }
            }
            return positions;
        }

        /// <summary>
        /// The candidates are the left, up and up-left neighbours. The one whose distance from the
        /// origin is closest to the radius wins, and the strict &lt; keeps the earlier candidate on
        /// ties. From (2,0) with radius 2 the differences are 1, about 0.24 and about 0.59, so
        /// (2,-1) is chosen.
        /// </summary>
        private static Vector2 get_next_circle_position(Vector2 start_position, Vector2 origin, float radius)
        {
            Vector2 best_position = start_position + new Vector2(-1.0f, 0.0f);
            float min_radius_diff = Math.Abs(radius - (origin - best_position).Length());

            set_nearest_circle_position(ref origin, ref radius, start_position + new Vector2(0.0f, -1.0f), ref best_position, ref min_radius_diff);
            set_nearest_circle_position(ref origin, ref radius, start_position + new Vector2(-1.0f, -1.0f), ref best_position, ref min_radius_diff);

            return best_position;
        }

        private static void set_nearest_circle_position(ref Vector2 origin, ref float radius, Vector2 test_position, ref Vector2 nearest_position, ref float min_radius_diff)
        {
            float radius_diff = Math.Abs(radius - (origin - test_position).Length());
            if (radius_diff < min_radius_diff)
            {
                nearest_position = test_position;
                min_radius_diff = radius_diff;
            }
        }
    }
}
