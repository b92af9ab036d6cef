/*
 * Gives a sprite four collision volumes (physics, damagable, boundary-collidable and damaging) and
 * static routines that resolve overlaps between pairs of collidables. Physics collisions push both
 * objects apart by half the overlap each, along the line between their centers. Boundary
 * collisions move only the second object, by the full overlap, and may then call a
 * CollisionHandler such as move_toward_center or reverse_move_direction. Damaging collisions test
 * one character's damaging volume against another's damagable volume and kill the non-player
 * parties.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Nucleon
{
	public class Collidable : Sprite
	{
		private float m_damage = 0.0f;

		private Vector3 m_previous_position = Vector3.Zero;
		private CollisionVolume m_physics_volume = new CollisionVolume();
		private CollisionVolume m_damagable_volume = new CollisionVolume();
		private CollisionVolume m_boundary_collidable_volume = new CollisionVolume();
		private CollisionVolume m_damaging_volume = new CollisionVolume();


		public Collidable()
		{

		}

		/// <summary>
		/// Replaces each volume with a new CollisionVolume instead of clearing it, then resets the
		/// base sprite last.
		/// </summary>
		public override void reset_data_members()
		{
			m_previous_position = Vector3.Zero;

			m_physics_volume = new CollisionVolume();
			m_damagable_volume = new CollisionVolume();
			m_boundary_collidable_volume = new CollisionVolume();
			m_damaging_volume = new CollisionVolume();

			m_damage = 0.0f;

			base.reset_data_members();
		}

		/// <summary>
		/// handle_boundary_collision passes the moved collidable as source, the fixed one as
		/// target, and the full overlap.
		/// </summary>
		public delegate void CollisionHandler(Collidable source, Collidable target, float overlap_extent);


		// adds a physics CollisionSolid
		public void add_physics_solid(CollisionSolid solid)
		{
			m_physics_volume.add(solid);
		}

		// adds a CollisionSolid that can collide with boundary collidables
		public void add_boundary_collidable_solid(CollisionSolid solid)
		{
			m_boundary_collidable_volume.add(solid);
		}

		public void set_previous_position(Vector3 position)
		{
			m_previous_position = position;
		}

		public CollisionVolume get_physics_volume()
		{
			return m_physics_volume;
		}

		public void clear_physics_volume()
		{
			m_physics_volume.clear();
		}



		public void add_damagable_solid(CollisionSolid solid)
		{
			m_damagable_volume.add(solid);
		}
		
		public CollisionVolume get_damagable_volume()
		{
			return m_damagable_volume;
		}

		public void clear_damagable_volume()
		{
			m_damagable_volume.clear();
		}



		public void add_damaging_solid(CollisionSolid solid)
		{
			m_damaging_volume.add(solid);
		}

		public void set_damaging_volume(CollisionVolume damaging_volume)
		{
			m_damaging_volume = damaging_volume;
		}
		
		public CollisionVolume get_damaging_volume()
		{
			return m_damaging_volume;
		}

		public void clear_damaging_volume()
		{
			m_damaging_volume.clear();
		}

		public void set_damage(float damage)
		{
			m_damage = damage;
		}

		// changes the positions of both collidables such that there is no overlap between the collidables
		public static void handle_physics_collision(Collidable a_collidable, Collidable b_collidable)
		{
			Vector2 direction_vector = b_collidable.get_planar_position() - a_collidable.get_planar_position();
			// Coincident centers give a zero direction, which cannot be normalized; the nudge
			// leaves them 0.2 apart on X, so b minus a becomes (-0.2, 0).
			if (direction_vector == Vector2.Zero)
			{
				a_collidable.move(new Vector2(0.1f, 0.0f));
				b_collidable.move(new Vector2(-0.1f, 0.0f));
				direction_vector = b_collidable.get_planar_position() - a_collidable.get_planar_position();
			}

			Vector3 solid_movement_direction = new Vector3(direction_vector.X, direction_vector.Y, 0.0f);
			
			// Halved so each collidable takes half the correction; an overlap of 6 moves a back 3
			// and b forward 3 along the a-to-b line, with Z kept at zero.
			float overlap_extent = CollisionVolume.get_overlap_extent(solid_movement_direction, a_collidable,
				a_collidable.m_physics_volume, b_collidable, b_collidable.m_physics_volume) / 2.0f;

			if (overlap_extent > 0.0f)
			{
				solid_movement_direction.Normalize();
				Vector3 movement_vector = solid_movement_direction * overlap_extent;
				a_collidable.move(-movement_vector);
				b_collidable.move(movement_vector);
			}
		}

		// changes the position of this collidable such that there is no overlap between this collidable's volume and the parameter volume
		public virtual void handle_physics_collision(Vector3 position_offset, float scale, CollisionVolume physics_volume)
		{
			// Uses the full 3D difference, Z included, unlike the planar direction in the static
			// overload.
			Vector3 direction_vector = position_offset - get_position();

			if (direction_vector == Vector3.Zero)
			{
				move(new Vector3(0.1f, 0.0f, 0.0f));
				direction_vector = position_offset - get_position();
			}
			
			float overlap_extent = CollisionVolume.get_overlap_extent(direction_vector, get_position(), get_scale(), m_physics_volume, position_offset, scale, physics_volume);
			
			if (overlap_extent > 0.0f)
			{
				direction_vector.Normalize();
				// Moves by the whole overlap, since only this collidable moves and the given
				// volume stays where it is.
				move(-direction_vector, new Vector3(overlap_extent, overlap_extent, overlap_extent));
			}
		}


		// changes the position of b_collidable such that its physics_volume doesn't overlap a_collidable's physics_volume
		public static void handle_boundary_collision(Collidable a_collidable, Collidable b_collidable)
		{
			// A null handler means no callback after the push.
			handle_boundary_collision(a_collidable, b_collidable, null);
		}

		// changes the position of b_collidable such that its physics_volume doesn't overlap a_collidable's physics_volume
		public static void handle_boundary_collision(Collidable a_collidable, Collidable b_collidable, CollisionHandler collision_handler)
		{
			Vector3 direction_vector = b_collidable.get_position() - a_collidable.get_position();
			// Z is zeroed so the correction is purely planar even when the two heights differ.
			direction_vector.Z = 0.0f;

			float overlap_extent = CollisionVolume.get_overlap_extent(direction_vector, a_collidable,
				a_collidable.m_physics_volume, b_collidable, b_collidable.m_physics_volume);
			
			if (overlap_extent > 0.0f)
			{
				direction_vector.Normalize();
				// Negating the a-to-b direction moves b toward a's position; with a at the origin,
				// b at (10, 0) and an overlap of 2, b ends at (8, 0).
				Vector3 movement_vector = -direction_vector * overlap_extent;
				b_collidable.move(movement_vector);

				if (collision_handler != null)
				{
					// Runs only when a correction was made, with b as source and a as target.
					collision_handler(b_collidable, a_collidable, overlap_extent);
				}
			}
		}

		// changes the position of the main character such that its boundary_collidable_volume doesn't touch the collidable's physics_volume
		public static void handle_main_character_boundary_collision(Collidable a_collidable, Character main_character)
		{
			Vector3 direction_vector = main_character.get_position() - a_collidable.get_position();
			direction_vector.Z = 0.0f;

			// The character is tested with its boundary-collidable volume, not its physics volume.
			float overlap_extent = CollisionVolume.get_overlap_extent(direction_vector, a_collidable,
				a_collidable.m_physics_volume, main_character, main_character.m_boundary_collidable_volume);
			
			if (overlap_extent > 0.0f)
			{
				direction_vector.Normalize();
				Vector3 movement_vector = -direction_vector * overlap_extent;
				main_character.move(movement_vector);

				// Actions and tasks are cleared before the push-back task is added, so that task
				// is the only one queued. The flag is cleared so this branch runs once per ram.
				if (main_character.isRamming)
				{
					main_character.cancel_actions();
					main_character.set_action_state(Character.State.Stunned);
					main_character.clear_tasks();

					main_character.add_task(new Task.Info(Task.stun_gradual_push_back, -direction_vector, Map.CHAIN_LIGHTNING_TO_RING_KNOCK_BACK_DISTANCE));
					main_character.set_move_direction(Vector3.Zero);

					Action.draw_lightning_tail_and_ball(main_character);
					main_character.isRamming = false;

					Global.reset_score_multiplier();
				}
			}
		}

		// if the attacker is damagingly intersecting with the target, the non-player characters involved die
		public static void handle_damaging_collision(Character attacker, Character target)
		{
			// check for valid parameters
			if (attacker == null || target == null)
			{
				return;
			}

			// check that both characters are alive
			if (!attacker.is_alive() || !target.is_alive())
			{
				return;
			}

			// Only the attacker's damaging volume against the target's damagable volume is tested;
			// to check the reverse, call again with the roles swapped.
			if (CollisionVolume.intersects(attacker, attacker.get_damaging_volume(), target, target.get_damagable_volume()))
			{
				// The player's character never dies here. As attacker it scores the target's
				// ScoreWorth and resets the multiplier without display.
				if (attacker != Global.player_1.get_character())
				{
					attacker.dies();
				}
				else
				{
					Global.score(target.ScoreWorth);
					Global.reset_score_multiplier_without_display();
				}

				if (target != Global.player_1.get_character())
				{
					target.dies();
				}
			}
		}

		/// <summary>
		/// Matches CollisionHandler and ignores target and overlap. The new direction runs from the
		/// source to the map center, so its length equals that distance; non-Character sources are
		/// left unchanged.
		/// </summary>
		public static void move_toward_center(Collidable source, Collidable target, float overlap_extent)
		{
			if (source is Character)
			{
				((Character)source).set_move_direction(new Vector3((Global.get_map().get_center() - source.get_planar_position()), 0.0f));
			}
		}

		/// <summary>
		/// Matches CollisionHandler; a Character source turns back along its current path, and
		/// other sources are ignored.
		/// </summary>
		public static void reverse_move_direction(Collidable source, Collidable target, float overlap_extent)
		{
			if (source is Character)
			{
				((Character)source).set_move_direction(-((Character)source).get_move_direction());
			}
		}
	}
}
