/*
 * Describes a collision solid by radius, height and an origin held in the base class, with a copy
 * method and a type flag. It also draws pixel lines: draw_line plots the start pixel, then steps
 * one pixel at a time through get_next_line_position. Each step takes whichever of the horizontal,
 * vertical or diagonal neighbor lies closest to the end, and the end pixel is plotted last.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Nucleon
{
	public class ParallelCylinder : CollisionSolid
	{
		private float m_radius;
		private float m_height;


		public ParallelCylinder(float radius, float height, Vector3 origin)
		{
			this.m_radius = radius;
			this.m_height = height;
			this.m_origin = origin;
		}

		/// <summary>
		/// Builds a new solid from the same radius, height and origin.
		/// </summary>
		public override CollisionSolid copy()
		{
			return new ParallelCylinder(this.m_radius, this.m_height, this.m_origin);
		}

		public float get_radius()
		{
			return m_radius;
		}

		public float get_height()
		{
			return m_height;
		}

		public override bool is_parallel_cylinder()
		{
			return true;
		}

		public static void draw_line(Camera.Info camera, SpriteBatch sprite_batch, Color color, Vector2 start, Vector2 end)
		{
			// A 1×1 source rectangle makes each draw place a single pixel of Global.m_pixel.
			Rectangle point_source_rectangle = new Rectangle(0, 0, 1, 1);

			// Draw start pixel
			Camera.Draw(camera, sprite_batch, Global.m_pixel, start,
						point_source_rectangle, color, 0.0f, new Vector2(0.0f, 0.0f), 1.0f, SpriteEffects.None, 0.0f);

			// No end, or if start = end,
			//  ... then we are done
			if (start == end)
			{
				return;
			}

			Vector2 current_position = start;
			// Caps the steps at twice the rounded-up length; from (0,0) to (3,4) the length is 5,
			// so the cap is 10 and the pre-decrement allows at most 9 steps. Endpoints with
			// fractional coordinates may never be hit exactly.
			int loop_prevention = (int)Math.Ceiling((end - start).Length()) * 2;  // prevent infinity loop when the two points are further than 1 pixel apart
			while (current_position != end && (--loop_prevention > 0))
			{
				current_position = get_next_line_position(start, end, current_position);
				Camera.Draw(camera, sprite_batch, Global.m_pixel, current_position,
						point_source_rectangle, color, 0.0f, new Vector2(0.0f, 0.0f), 1.0f, SpriteEffects.None, 0.0f);

			}

			// The end pixel is drawn separately because the loop can stop on the cap without
			// reaching it.
			Camera.Draw(camera, sprite_batch, Global.m_pixel, end,
						point_source_rectangle, color, 0.0f, new Vector2(0.0f, 0.0f), 1.0f, SpriteEffects.None, 0.0f);
		}

		// returns the next point along the line between the 2 given points
		private static Vector2 get_next_line_position(Vector2 start, Vector2 end, Vector2 current_position)
		{
			// Only the sign of each component is used; a zero component leaves that axis step at
			// zero.
			Vector2 line_direction_vector = end - start;
			line_direction_vector.Normalize();

			Vector2 right_horizontal_unit_vector = new Vector2(1.0f, 0.0f);
			Vector2 left_horizontal_unit_vector = new Vector2(-1.0f, 0.0f);
			// Negative Y is "up", matching screen coordinates where Y grows downward.
			Vector2 up_vertical_unit_vector = new Vector2(0.0f, -1.0f);
			Vector2 down_vertical_unit_vector = new Vector2(0.0f, 1.0f);

			Vector2 horizontal_direction = Vector2.Zero;
			Vector2 vertical_direction = Vector2.Zero;

			if (line_direction_vector.X != 0)
			{
				if (line_direction_vector.X > 0.0f)
				{
					horizontal_direction = right_horizontal_unit_vector;
				}
				else
				{
					horizontal_direction = left_horizontal_unit_vector;
				}
			}

			if (line_direction_vector.Y != 0)
			{
				if (line_direction_vector.Y > 0.0f)
				{
					vertical_direction = down_vertical_unit_vector;
				}
				else
				{
					vertical_direction = up_vertical_unit_vector;
				}
			}

			// try along x axis, along y axis, then diagonally
			Vector2 best_candidate;

			float distance;

			// From (0,0) toward (3,1), the horizontal candidate is 2.24 away, the vertical 3 and
			// the diagonal 2, so the diagonal wins. On ties the earlier candidate is kept, because
			// the comparisons are strict.
			Vector2 test_point = current_position + horizontal_direction;
			Vector2 end_test_point_vector = end - test_point;
			distance = end_test_point_vector.Length();
			best_candidate = test_point;
			float shortest_distance = distance;

			test_point = current_position + vertical_direction;
			Vector2 end_current_point_vector = end - test_point;
			distance = end_current_point_vector.Length();
			if (distance < shortest_distance)
			{
				best_candidate = test_point;
				shortest_distance = distance;
			}

			test_point = current_position + horizontal_direction + vertical_direction;
			distance = (end - test_point).Length();
			if (distance < shortest_distance)
			{
				best_candidate = test_point;
				shortest_distance = distance;
			}

			return best_candidate;
		}
	}
}
