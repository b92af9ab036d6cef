/*
 * Runs character behaviours and timed visual effects as chains of delegates, where each handler
 * returns the handler to call on the next frame. An Info wraps one Function handler with a
 * duration, a magnitude and the states it applies, and Info.Update calls the current handler each
 * frame until it returns Action.Complete or the duration runs out. Series queues Info objects,
 * wraps them in delay entries and passes leftover frame time from one entry to the next. Cause
 * objects drive Event handlers from the shared static causes list, which Action.Update advances
 * once per frame and Action.Draw renders; finished causes go back to a static recycle stack. Most
 * handlers only start when the character's action state is Nothing or Running, so a running action
 * that has marked itself successful blocks others until the character's states are reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace Nucleon
{
    public static class Action
    {
        // A Function that always completes (a convenience).
        public static Function Complete(Character character, CallState call_state, float elapsed_time, Info action) { return Complete; }

        /// <summary>
        /// Pending causes shared by Update, Draw, add_cause and clear_causes. setup_apocalypse also
        /// empties it, which drops every in-flight fade or projectile without recycling it.
        /// </summary>
        private static List<Cause> causes = new List<Cause>();

        /// <summary>
        /// Input phase an Info was executed with. Info.execute stores it and every later handler
        /// call receives that same stored value, so a handler started as NEW still sees NEW on
        /// every following frame.
        /// </summary>
        public enum CallState
        {
            NEW,
            REPEAT,
            RELEASE
        };

        /// <summary>
        /// Values written into the character's move axes. Up and left share -1 and down and right
        /// share 1, so a RELEASE test on one axis can tell whether that axis still holds this
        /// handler's direction.
        /// </summary>
        private const float MOVE_UP = -1.0f;
        private const float MOVE_DOWN = 1.0f;
        private const float MOVE_LEFT = -1.0f;
        private const float MOVE_RIGHT = 1.0f;
        private const float MOVE_OUT = 1.0f;
        private const float MOVE_IN = -1.0f;
        private const float STOP = 0.0f;

        /// <summary>
        /// Distance between the logged lightning start and the current position below which no tail
        /// segments are drawn; the ball is still drawn.
        /// </summary>
        private const uint LIGHTNING_TAIL_LENGTH_DRAWING_THRESHOLD = 50;

        private static ContentManager m_content_manager;

        /// <summary>
        /// Only stores the manager; nothing else in this class reads it.
        /// </summary>
        public static void initialize(ContentManager content_manager) { m_content_manager = content_manager; }
        
        // Draws causes that have drawing routines
        public static void Draw(Camera.Info camera, SpriteBatch sprite_batch, Vector2 position_offset, Vector2 scale)
        {
            // Only causes built with a Tangible are drawn. Fade causes built from a Sprite leave
            // tangible null and are skipped.
            foreach (Cause cause in causes)
                if (cause.tangible != null)
                    cause.tangible.Draw(camera, sprite_batch, position_offset, scale);
        }

        // Updates causes
        public static void Update(GameTime game_time)
        {
            // Count is read again on each pass, so a cause appended while the loop runs is
            // processed in the same frame.
            for (int i = 0; i < causes.Count; ++i)
            {
                Cause cause = causes[i];

                try
                {
                    // The returned Event becomes the cause's handler for the next frame, so a
                    // handler moves to a new phase by returning a different method.
                    cause.e = cause.process(game_time);

                    if (cause.e == Cause.Complete)
                    {
                        // Remove followed by destruct pushes the cause onto the recycle stack, and
                        // the decrement keeps the next cause from being skipped after the list
                        // shifts.
                        causes.Remove(cause);
                        cause.destruct();
                        --i;
                    }
                }
                catch (Exception)
                {
                    // A cause that throws is dropped at its index without destruct, so it does not
                    // return to the recycle pool; the loop carries on with the next cause.
                    causes.RemoveAt(i--);
                }
            }   
        }

        /// <summary>
        /// Advances a projectile's tangible each frame and finishes the first time the tangible
        /// reports it is no longer visible.
        /// </summary>
        public static Event process_projectile(GameTime game_time, Cause cause)
        {
            cause.tangible.Update(game_time);

            if (!cause.tangible.is_visible()) { return Cause.Complete; }

            return process_projectile;
        }

        /// <summary>
        /// Returns itself on every call, so an Info whose handler reaches this point never finishes
        /// on its own and only ends when its duration runs out.
        /// </summary>
        private static Function Incomplete(Character character, CallState call_state, float elapsed_time, Action.Info action) { return Incomplete; }

        /// <summary>
        /// Cancels the character's actions first so that the given action starts from a cleared
        /// queue, then leaves the calling Info stuck on Incomplete.
        /// </summary>
        private static Function cancel_and_execute(Character character, Info action)
        {
            character.cancel_actions();
            character.execute_action(action);

            return Incomplete;
        }

        /// <summary>
        /// Counts m_action_delay down by each frame's time. With a delay of 0.5 and frames of 0.2,
        /// 0.3 and then 0.1 remain, and on the third call it clears the damaging volume, sets Idle
        /// animation and completes.
        /// </summary>
        private static Function delay_action_completion(Character character, CallState call_state, float elapsed_time, Info action)
        {
            float delay = action.get_action_delay();

            if (delay > elapsed_time)
            {
                action.set_action_delay(delay - elapsed_time);
                return delay_action_completion;
            }

            character.clear_damaging_volume();
            character.set_animation_state(Character.State.Idle);

            return Complete;
        }

        /// <summary>
        /// Starts a timed pause only for a NEW call state. Any other state completes at once
        /// without marking success, and a Series treats that as failure and drops its queue.
        /// </summary>
        public static Function delay(Character character, CallState call_state, float elapsed_time, Info action)
        {
            switch (call_state)
            {
                case CallState.NEW:
                    return setup_delay(character, call_state, elapsed_time, action);
                default:
                    return Complete;
            }
        }

        public static Function setup_delay(Character character, CallState call_state, float elapsed_time, Info action)
        {
            // Same start gate as the movement and attack handlers: the character must be idle or
            // running, unless this entry follows another in a running series.
            if (character.get_action_state() == Character.State.Nothing ||
                character.get_action_state() == Character.State.Running ||
                action.is_continuing_action_series())
            {
                character.reset_move_direction();
                action.set_successfully_executed(character);
                character.set_animation_state(action.get_character_animation_change_state());

                // Run the steady phase on the same frame so that the first frame's time also
                // counts toward the pause.
                return process_delay(character, call_state, elapsed_time, action);
            }

            return Complete;
        }

        /// <summary>
        /// Returns itself and does nothing. The pause ends only when Info.Update runs the duration
        /// down, and that method then clears the damaging volume and sets Idle animation because
        /// the handler is process_delay.
        /// </summary>
        public static Function process_delay(Character character, CallState call_state, float elapsed_time, Info action)
        {
            return process_delay;
        }

        /// <summary>
        /// NEW starts moving up; REPEAT sets up again only if the y axis is stopped (for example
        /// after the opposite key was released); RELEASE stops y only if it still holds MOVE_UP. It
        /// always returns Complete, so each key event is a one-call Info.
        /// </summary>
        public static Function move_up(Character character, CallState call_state, float elapsed_time, Info action)
        {
            switch (call_state)
            {
                case CallState.NEW:
                    if (character.get_action_state() == Character.State.Nothing ||
                    character.get_action_state() == Character.State.Running ||
                    action.is_continuing_action_series()) { move_up(character, action); }
                    break;
                case CallState.REPEAT:
                    if (character.get_action_state() == Character.State.Nothing ||
                    character.get_action_state() == Character.State.Running ||
                    action.is_continuing_action_series())
                        if (character.get_move_direction_y() == STOP) { move_up(character, action); }
                    break;
                case CallState.RELEASE:
                    if (character.get_action_state() == Character.State.Nothing ||
                    character.get_action_state() == Character.State.Running ||
                    action.is_continuing_action_series())
                    {
                        // Holding down and then releasing up leaves y at MOVE_DOWN, so the other
                        // key keeps working.
                        if (character.get_move_direction_y() == MOVE_UP)
                            character.set_move_direction_y(STOP);
                        // The animation returns to Idle only when all three move components are
                        // zero, so releasing up while still moving sideways keeps Running.
                        if (character.get_move_direction().Equals(Vector3.Zero)) 
                            character.set_animation_state(Character.State.Idle); 
                    }
                    break;
            }

            return Complete;
        }

        /// <summary>
        /// Shared start step for the up key: marks success, which also pushes the Info's action
        /// state to the character, then sets the y direction and Running animation.
        /// </summary>
        private static void move_up(Character character, Info action)
        {
            action.set_successfully_executed(character);
            character.set_move_direction_y(MOVE_UP);
            character.set_animation_state(Character.State.Running);
        }

        /// <summary>
        /// Same three-phase pattern as move_up on the y axis, using MOVE_DOWN.
        /// </summary>
        public static Function move_down(Character character, CallState call_state, float elapsed_time, Info action)
        {
            switch (call_state)
            {
                case CallState.NEW:
                    if (character.get_action_state() == Character.State.Nothing ||
                    character.get_action_state() == Character.State.Running ||
                    action.is_continuing_action_series()) { move_down(character, action); }
                    break;
                case CallState.REPEAT:
                    if (character.get_action_state() == Character.State.Nothing ||
                    character.get_action_state() == Character.State.Running ||
                    action.is_continuing_action_series())
                        if (character.get_move_direction_y() == STOP) { move_down(character, action); }
                    break;
                case CallState.RELEASE:
                    if (character.get_action_state() == Character.State.Nothing ||
                    character.get_action_state() == Character.State.Running ||
                    action.is_continuing_action_series())
                    {
                        if (character.get_move_direction_y() == MOVE_DOWN)
                            character.set_move_direction_y(STOP);
                        if (character.get_move_direction().Equals(Vector3.Zero)) 
                            character.set_animation_state(Character.State.Idle); 
                    }
                    break;
            }

            return Complete;
        }

        private static void move_down(Character character, Info action)
        {
            action.set_successfully_executed(character);
            character.set_move_direction_y(MOVE_DOWN);
            character.set_animation_state(Character.State.Running);
        }

        /// <summary>
        /// Same three-phase pattern as move_up on the x axis, using MOVE_LEFT.
        /// </summary>
        public static Function move_left(Character character, CallState call_state, float elapsed_time, Info action)
        {
            switch (call_state)
            {
                case CallState.NEW:
                    if (character.get_action_state() == Character.State.Nothing ||
                    character.get_action_state() == Character.State.Running ||
                    action.is_continuing_action_series()) { move_left(character, action); }
                    break;
                case CallState.REPEAT:
                    if (character.get_action_state() == Character.State.Nothing ||
                    character.get_action_state() == Character.State.Running ||
                    action.is_continuing_action_series())
                        if (character.get_move_direction_x() == STOP) { move_left(character, action); }
                    break;
                case CallState.RELEASE:
                    if (character.get_action_state() == Character.State.Nothing ||
                    character.get_action_state() == Character.State.Running ||
                    action.is_continuing_action_series())
                    {
                        if (character.get_move_direction_x() == MOVE_LEFT)
                            character.set_move_direction_x(STOP);
                        if (character.get_move_direction().Equals(Vector3.Zero)) 
                            character.set_animation_state(Character.State.Idle); 
                    }
                    break;
            }

            return Complete;
        }

        private static void move_left(Character character, Info action)
        {
            action.set_successfully_executed(character);
            character.set_move_direction_x(MOVE_LEFT);
            character.set_animation_state(Character.State.Running);
        }

        /// <summary>
        /// Same three-phase pattern as move_up on the x axis, using MOVE_RIGHT.
        /// </summary>
        public static Function move_right(Character character, CallState call_state, float elapsed_time, Info action)
        {
            switch (call_state)
            {
                case CallState.NEW:
                    if (character.get_action_state() == Character.State.Nothing ||
                    character.get_action_state() == Character.State.Running ||
                    action.is_continuing_action_series()) { move_right(character, action); }
                    break;
                case CallState.REPEAT:
                    if (character.get_action_state() == Character.State.Nothing ||
                    character.get_action_state() == Character.State.Running ||
                    action.is_continuing_action_series())
                        if (character.get_move_direction_x() == STOP) { move_right(character, action); }
                    break;
                case CallState.RELEASE:
                    if (character.get_action_state() == Character.State.Nothing ||
                    character.get_action_state() == Character.State.Running ||
                    action.is_continuing_action_series())
                    {
                        if (character.get_move_direction_x() == MOVE_RIGHT)
                            character.set_move_direction_x(STOP);
                        if (character.get_move_direction().Equals(Vector3.Zero)) 
                            character.set_animation_state(Character.State.Idle);
                    }
                    break;
            }

            return Complete;
        }

        private static void move_right(Character character, Info action)
        {
            action.set_successfully_executed(character);
            character.set_move_direction_x(MOVE_RIGHT);
            character.set_animation_state(Character.State.Running);
        }

        /// <summary>
        /// Marks success on every call because process_alpha_movement hands control back here, so
        /// the character's action state is re-applied each frame.
        /// </summary>
        public static Function alpha_movement(Character character, CallState call_state, float elapsed_time, Info action)
        {
            action.set_successfully_executed(character);
            return process_alpha_movement(character, call_state, elapsed_time, action);
        }

        private static Function process_alpha_movement(Character character, CallState call_state, float elapsed_time, Info action)
        {
            // Unit vector from the character toward the map center. The move is this direction
            // times speed times frame time, so it heads straight inward at constant speed.
            Vector2 planar_position = Global.get_map().get_center() - character.get_planar_position();
            planar_position.Normalize();

            float radians = MathExt.get_angle(planar_position.X, planar_position.Y);

            // Turns the character to the heading angle less 1.5 pi, to match the sprite's facing.
            character.Rotation = radians - (MathHelper.Pi + MathHelper.PiOver2);
            character.move(planar_position * character.get_speed() * elapsed_time);

            return alpha_movement;
        }

        /// <summary>
        /// Entry for the spiral movement; like alpha_movement, it is returned by the process step,
        /// so success is re-marked each frame.
        /// </summary>
        public static Function beta_movement(Character character, CallState call_state, float elapsed_time, Info action)
        {
            action.set_successfully_executed(character);
            return process_beta_movement(character, call_state, elapsed_time, action);
        }

        /*
         *  
         *      x_prime = x*cos(a) - y*sin(a)       [ cos(a)  -sin(a) ]
         *      y_prime = x*sin(a) + y*cos(a)   =   [ sin(a)   cos(a)  ]
         *                                                  (Rotation Matrix in the Z axis)
         */
        private static Function process_beta_movement(Character character, CallState call_state, float elapsed_time, Info action)
        {
            // Offset of the character from the map center. This offset is what the rotation matrix
            // turns.
            Vector2 planar_position = character.get_planar_position() - Global.get_map().get_center();
            // Rotation for this frame in radians. With the default rotation speed of 0.2 and a
            // frame of 1 second, an offset of (100, 0) turns to about (98.0, 19.9).
            float radians = action.get_rotation_speed() * elapsed_time;

            float x_prime = planar_position.X * (float)Math.Cos(radians) - planar_position.Y * (float)Math.Sin(radians);
            float y_prime = planar_position.X * (float)Math.Sin(radians) + planar_position.Y * (float)Math.Cos(radians);

            Vector2 spiral_pos = new Vector2(x_prime, y_prime);
            // Moving by the difference between the rotated and original offsets carries the
            // character along the circle around the center; in the example above that is about
            // (-2.0, 19.9).
            character.move(spiral_pos - planar_position);

            float direction = MathExt.get_angle(x_prime, y_prime);
            // Faces along the new offset's angle less pi.
            character.Rotation = direction - (MathHelper.Pi);

            Vector2 center_pos = Global.get_map().get_center() - character.get_planar_position();
            center_pos.Normalize();

            // After the orbit step, pulls the character inward by speed times frame time, so orbit
            // and pull together give an inward spiral.
            character.move(center_pos * character.get_speed() * elapsed_time);

            return beta_movement;
        }

        /// <summary>
        /// Entry for the wandering movement; it re-marks success each frame because the process
        /// step returns here.
        /// </summary>
        public static Function gamma_movement(Character character, CallState call_state, float elapsed_time, Info action)
        {
            action.set_successfully_executed(character);
            return process_gamma_movement(character, call_state, elapsed_time, action);
        }

        /// <summary>
        /// Keeps one heading for a fixed number of calls, then picks a new one: a random direction
        /// or a line toward the center. Gamma_Dir starts at zero, so the character stands still
        /// until the first pick.
        /// </summary>
        private static Function process_gamma_movement(Character character, CallState call_state, float elapsed_time, Info action)
        {
            Vector2 normal;

            // Gamma_Time grows by 1 per call, not by seconds. With a gamma duration of 30, calls
            // with timer values 0 to 30 (31 calls) reuse the heading and the next call picks
            // again.
            if (action.Gamma_Time <= action.get_gamma_duration())
            {
                action.Gamma_Time += 1;
                character.move(action.Gamma_Dir * character.get_speed() * elapsed_time);
            }
            else
            {
                action.Gamma_Time = 0;
                Random rand = Global.random;

                // NextDouble lies in [0, 1). With a randomness constant of 0.7, about 30% of picks
                // take a random direction and the rest aim at the center.
                double choice = rand.NextDouble();

                if (choice > action.get_gamma_randomness_const())
                {
                    // Integer coordinates in [-100, 99] on each axis are normalized into a
                    // heading, so only the ratio of the two numbers matters.
                    float x_coord = rand.Next(-100,100);
                    float y_coord = rand.Next(-100,100);

                    normal = new Vector2(x_coord, y_coord);
                    normal.Normalize();
                }
                else
                {
                    normal = Global.get_map().get_center() - character.get_planar_position();
                    normal.Normalize();
                }

                // The new heading is stored on the Info, so the following calls keep moving along
                // it until the timer runs out again.
                action.Gamma_Dir = normal;
                character.move(normal * character.get_speed() * elapsed_time);
            }

            // Rotation follows the stored heading even on frames where the heading is unchanged.
            float direction = MathExt.get_angle(action.Gamma_Dir.X, action.Gamma_Dir.Y);
            character.Rotation = direction - (MathHelper.Pi + MathHelper.PiOver2);

            return gamma_movement;
        }

        /// <summary>
        /// Starts a ram only for a NEW call state; repeat and release presses complete at once
        /// without effect.
        /// </summary>
        public static Function ram(Character character, CallState call_state, float elapsed_time, Info action)
        {
            switch (call_state)
            {
                case CallState.NEW:
                    return setup_ram(character, call_state, elapsed_time, action);
                default:
                    return Complete;
            }
            
        }

        private static Function setup_ram(Character character, CallState call_state, float elapsed_time, Info action)
        {
            // The ram needs a full charge of 1.0, and starting one spends all of it.
            if (character.ram_charge >= 1.0f)
            {
                if (character.get_action_state() == Character.State.Nothing ||
                    character.get_action_state() == Character.State.Running ||
                    action.is_continuing_action_series())
                {
                    action.set_successfully_executed(character);
                    character.reset_move_direction();
                    character.isRamming = true;
                    character.ram_charge = 0.0f;
                    // Logs the start position so that the first kill draws lightning from here to
                    // the victim.
                    Global.get_map().set_prev_logged_chain_lightning_position(character.get_planar_position());

                    // Runs the first chase step on the same frame that the ram starts.
                    return process_ram(character, call_state, elapsed_time, action);
                }
            }
            
            return Complete;
        }
        
        /// <summary>
        /// Each frame steers toward the nearest radiation, or toward the nearest map edge if that
        /// is closer, and snaps onto the target once this frame's step would reach it. It keeps
        /// returning itself, so the ram ends only when the Info's duration runs out.
        /// </summary>
        private static Function process_ram(Character character, CallState call_state, float elapsed_time, Info action)
        {
            CharacterCollection radiations = Global.get_map().get_radiations();
            float nearest_distance = float.PositiveInfinity;

            // Player 1's offset to the center. Distances here are measured from player 1's
            // character, while the snap distance below uses the character passed in.
            Vector2 player_to_center = Global.get_map().get_center() - Global.player_1.get_character().get_planar_position();

            Vector2 displacement_prime = new Vector2();
            // Starts at infinite length, so with no other radiation the edge test below always
            // wins.
            Vector2 displacement = new Vector2(nearest_distance, nearest_distance);
            Vector2 radiation_position = new Vector2();
            Character victim = null;

            foreach (Character radiation in radiations)
            {
                if (!radiation.Equals(Global.player_1.get_character()))
                {
                    displacement_prime = radiation.get_planar_position() - Global.player_1.get_character().get_planar_position();
                    // Keeps the running minimum; when this radiation's length equals it, this
                    // radiation becomes the target. Of several at exactly equal distance, the
                    // later one in the collection wins.
                    nearest_distance = Math.Min(nearest_distance, displacement_prime.Length());


                    if (nearest_distance == displacement_prime.Length())
                    {
                        displacement = displacement_prime;
                        radiation_position = radiation.get_planar_position();
                        victim = radiation;
                    }
                }
                
            }

            // Compares the distance left to the map edge with the distance to the nearest
            // radiation. With MAP_RADIUS 500, the player 450 from the center and the nearest
            // radiation 80 away, 50 < 80, so the ram heads for the edge.
            if (Global.get_map().MAP_RADIUS - player_to_center.Length() < displacement.Length())
            {
                // A zero offset gets a tiny sideways nudge so that the normalize below has a
                // direction.
                if (player_to_center == Vector2.Zero) { player_to_center = new Vector2(-0.00001f, 0.0f); }
                displacement = -player_to_center;
                // Center minus MAP_RADIUS times the unit vector toward the center is the edge
                // point straight out past the player.
                radiation_position = Global.get_map().get_center() - Global.get_map().MAP_RADIUS * Vector2.Normalize(player_to_center);
                victim = null;

                // Heading for the edge ends the kill chain, so the combo multiplier falls back to
                // 1.
                Map.apoc_combo_multiplier = 1.0f;
            }

            displacement = MathExt.get_normal(ref displacement);
            // Magnitude acts as ram speed: the step length is Magnitude times frame time along the
            // unit displacement.
            Vector2 movement = displacement * elapsed_time * action.Magnitude;
            float distance = (radiation_position - character.get_planar_position()).Length();

            // If this frame's step reaches the target, the character lands exactly on it.
            // Otherwise player 1's character moves one full step and the chase goes on next frame.
            if (movement.Length() >= distance)
            {
                character.move(distance * displacement);

                if (victim != null)
                {
                    // Scores, kills and plays the hit sound before drawing lightning from the
                    // logged position to the landing spot.
                    Global.score(victim.ScoreWorth);
                    
                    victim.dies();

                    action.play_sound();

                    draw_lightning_tail_and_ball(character);

                    // Plays the ready cue only when this kill takes the charge past a whole
                    // multiple of the per-attack cost. For example, with a cost of 0.5, a charge
                    // of 0.4 and a rate of 0.2 at a multiplier of 1: floor(0.8) is 0 and floor(1.2)
                    // is 1, so the cue plays.
                    if (Math.Floor(character.apoc_charge / Map.apoc_energy_used_per_attack) < Math.Floor((character.apoc_charge + Global.get_map().apoc_charge_rate * Map.apoc_combo_multiplier) / Map.apoc_energy_used_per_attack))
                    {
                        Global.soundBank.PlayCue("SfxSpecialReady");
                    }
                    // Adds charge scaled by the combo multiplier and clamps at 1; for example, 0.9
                    // plus 0.2 stores 1.0.
                    character.apoc_charge = Math.Min(character.apoc_charge + Global.get_map().apoc_charge_rate * Map.apoc_combo_multiplier, 1);
                    // Each kill in an unbroken chain raises the multiplier, so later kills in the
                    // chain charge faster.
                    Map.apoc_combo_multiplier += Map.apoc_combo_multiplier_rate;
                }
            }
            else { Global.player_1.get_character().move(displacement * elapsed_time * action.Magnitude); }

            return process_ram;
        }

        /// <summary>
        /// Lays tail segments along the line from the last logged position to the character, each
        /// one starting where the previous one ended less a tenth of its width. It then logs the
        /// new position and places a ball at the end. With a 250-long line and width 100, segments
        /// start at 0, 90 and 180, and the last one is drawn at 0.7 of its width.
        /// </summary>
        public static void draw_lightning_tail_and_ball(Character character)
        {
            Vector2 prev_logged_chain_lightning_position = Global.get_map().get_prev_logged_chain_lightning_position();
            Vector2 evaluated_chain_lightning_position = character.get_planar_position();

            Vector2 lightning_length = evaluated_chain_lightning_position - prev_logged_chain_lightning_position;
            float width = 0.0f;
            
            do
            {
                // The threshold is checked on the length left from the previous pass, so a
                // leftover shorter than 50 at the end of a long line still gets a segment; only a
                // whole line under 50 draws none.
                if (lightning_length.Length() < LIGHTNING_TAIL_LENGTH_DRAWING_THRESHOLD) { break; }

                Character lightning_tail = Character.construct("LightningTail");
                lightning_tail.set_scale(Map.LIGHTNING_TAIL_SCALE);
                lightning_tail.set_frame_dimensions(480, 170);
                Global.LoadContent(lightning_tail);
                // An offset of half the height anchors the segment on its centerline, so rotating
                // it about that point lays it along the line.
                lightning_tail.set_position_offset(0, lightning_tail.get_height() / 2);
                lightning_tail.set_planar_position(prev_logged_chain_lightning_position);
                
                Animation.Info lightning_animation = new Animation.Info(0, 2, true);
                lightning_animation.set_frame_duration(0.1f);
                lightning_tail.add_animation(Character.State.Idle, lightning_animation);

                // Remaining vector from the advanced start to the end; it sets the segment's angle
                // and the loop test.
                lightning_length = evaluated_chain_lightning_position - prev_logged_chain_lightning_position;
                lightning_tail.Rotation = MathExt.get_angle(lightning_length.X, lightning_length.Y);

                width = lightning_tail.get_width();

                lightning_tail.set_position_z(1);

                Global.get_map().add_lightning(lightning_tail);

                // A remaining length shorter than one segment draws only that fraction of its
                // width, so the tail ends at the target.
                if (lightning_length.Length() < width) { lightning_tail.m_width_proportion = lightning_length.Length() / width; }

                Vector2 direction = lightning_length;
                direction.Normalize();
                // Advances by a full width; when more line remains, the next statement backs off a
                // tenth of a width so that neighbouring segments overlap.
                prev_logged_chain_lightning_position = prev_logged_chain_lightning_position + lightning_tail.get_width() * direction;

                if (lightning_length.Length() > width) { prev_logged_chain_lightning_position = prev_logged_chain_lightning_position - lightning_tail.get_width() / 10 * direction; }

                // Each segment removes itself after LIGHTNING_TAIL_DURATION seconds by using
                // Magnitude as its countdown. This Info has no duration, so it runs until the
                // character dies.
                Info die_after_duration = new Info(die_after_magnitude_seconds, 0.0f, Character.State.Idle, Character.State.Idle);
                die_after_duration.Magnitude = Map.LIGHTNING_TAIL_DURATION;
                lightning_tail.execute_action(die_after_duration);
            } while (lightning_length.Length() > width);

            // The current position becomes the start point for the next kill's lightning.
            Global.get_map().set_prev_logged_chain_lightning_position(evaluated_chain_lightning_position);
            // The ball is turned by the last remaining vector, or by the full line when no segment
            // was drawn.
            draw_lightning_ball(lightning_length, evaluated_chain_lightning_position);
        }

        // Draws the electricity ball at the end of the lightning tail
        private static void draw_lightning_ball(Vector2 direction, Vector2 position)
        {
            Character lightning_ball = Character.construct();
            lightning_ball.set_texture_name("electricity sprite sheet");
            lightning_ball.set_scale(Map.LIGHTNING_BALL_SCALE);
            lightning_ball.set_frame_dimensions(480, 270); //480x270
            Global.load(lightning_ball);
            // Offsets of half the width and half the height center the ball on the landing point.
            lightning_ball.set_position_offset(lightning_ball.get_width() / 2, lightning_ball.get_height() / 2);
            lightning_ball.set_planar_position(position);
            // The ball's z of 2 is above the tail segments' z of 1.
            lightning_ball.set_position_z(2);
            lightning_ball.Rotation = MathExt.get_angle(direction.X, direction.Y) + MathHelper.PiOver2;

            // The ball carries a damaging circle, so it can hurt other units for as long as it
            // lives.
            CollisionSolid radius = new Circle(Map.LIGHTNING_BALL_COLLISION_RADIUS, Vector3.Zero, false);
            lightning_ball.add_damaging_solid(radius);

            Animation.Info animation = new Animation.Info(0, 2, true);
            animation.set_frame_duration(0.1f);
            lightning_ball.add_animation(Character.State.Idle, animation);

            Global.get_map().add_lightning(lightning_ball);

            // The ball removes itself after LIGHTNING_BALL_DURATION seconds, in the same way as
            // the tail segments.
            Info die_after_duration = new Info(die_after_magnitude_seconds, 0.0f, Character.State.Idle, Character.State.Idle);
            die_after_duration.Magnitude = Map.LIGHTNING_BALL_DURATION;
            lightning_ball.execute_action(die_after_duration);
        }

        /// <summary>
        /// Starts the apocalypse only for a NEW call state; other states complete at once.
        /// </summary>
        public static Function apocalypse(Character character, CallState call_state, float elapsed_time, Info action)
        {
            switch (call_state)
            {
                case CallState.NEW:
                    return setup_apocalypse(character, call_state, elapsed_time, action);
                default:
                    return Complete;
            }

        }

        private static Function setup_apocalypse(Character character, CallState call_state, float elapsed_time, Info action)
        {
            // Needs at least one attack's worth of apocalypse charge; starting one subtracts
            // exactly that cost, so a charge of 1.0 with a cost of 0.5 allows two attacks.
            if (character.apoc_charge >= Map.apoc_energy_used_per_attack)
            {
                if (character.get_action_state() == Character.State.Nothing ||
                    character.get_action_state() == Character.State.Running ||
                    action.is_continuing_action_series())
                {
                    character.apoc_charge -= Map.apoc_energy_used_per_attack;

                    action.set_successfully_executed(character);
                    character.reset_move_direction();
                    // Pending causes are dropped without recycling, and the map stops updating
                    // until the blast ends.
                    causes.Clear();
                    Global.get_map().freeze_update();

                    return process_apocalypse(character, call_state, elapsed_time, action);
                }
            }
            return Complete;
        }

        private static Function process_apocalypse(Character character, CallState call_state, float elapsed_time, Info action)
        {
            // The radius grows on every call, in both the expanding and the fading phase.
            character.apoc_radius += action.apoc_growth_rate * elapsed_time;
            
            // While the radius is under MAP_RADIUS and the growth rate is positive, it rebuilds
            // the damaging circle each frame. The radius is divided by the character's scale
            // because the solid is in the character's local units.
            if (character.apoc_radius < Global.get_map().MAP_RADIUS && action.apoc_growth_rate > 0)
            {
                Circle damage_circle = new Circle(character.apoc_radius / character.get_scale(), Vector3.Zero);

                character.clear_damaging_volume();
                character.add_damaging_solid(damage_circle);

                return process_apocalypse;
            }
            else if (character.apoc_radius > 0 && character.apoc_fade_alpha > 0 || character.apoc_radius < 2 * Global.get_map().MAP_RADIUS)
            {
                // Reached when (the radius is positive and alpha is above zero) or the radius is
                // under twice MAP_RADIUS. The circle keeps growing and damaging while alpha fades
                // and is clamped at 0, so the blast ends only after the radius passes 2 times
                // MAP_RADIUS and alpha has reached 0.
                character.apoc_fade_alpha -= character.apoc_fade_rate * elapsed_time;

                Circle damage_circle = new Circle(character.apoc_radius / character.get_scale(), Vector3.Zero);

                character.clear_damaging_volume();
                character.add_damaging_solid(damage_circle);

                if (character.apoc_fade_alpha < 0)
                    character.apoc_fade_alpha = 0;

                return process_apocalypse;
            }
            else
            {
                // Resets the blast values for the next use, lets the map update again and clears
                // the score and combo multipliers before completing.
                character.apoc_fade_alpha = 1.0f;
                character.apoc_radius = 0.0f;

                character.clear_damaging_volume();
                Global.get_map().unfreeze_update();
                Global.reset_score_multiplier();
                Map.apoc_combo_multiplier = 1f;
                Global.num_units = 0;
                
                return Complete;
            }
        }

        /// <summary>
        /// Holds until the action's cause is gone or its white_duration is exactly 0, which
        /// process_die_after_idle_and_fade_out sets when the idle hold ends.
        /// </summary>
        private static Function process_until_fade_in(Character character, CallState call_state, float elapsed_time, Info action)
        {
            if (action.get_cause() == null || action.get_cause().white_duration == 0) { return Complete; }
            return process_until_fade_in;
        }

        /// <summary>
        /// Steps transparency_tracker down from its start value to 0, then holds for white_duration
        /// with current_fade_rate at 0, then restores the rate and completes. With a tracker of 10,
        /// a rate of 50 and a frame of 0.5, it subtracts 25, overshoots to -15 and adds 15 back so
        /// that both end at 0.
        /// </summary>
        public static Event process_fade_out(GameTime game_time, Cause cause)
        {
            // A fade that still has transparency left but no rate gets a default of 50 per second,
            // so it cannot stall.
            if (cause.transparency_tracker > 0 && cause.current_fade_rate <= 0) { cause.current_fade_rate = 50; }

            float elapsed_time = (float)game_time.ElapsedGameTime.TotalSeconds;

            // Rounding up makes every frame with a positive rate and positive time move by at
            // least 1.
            int transparency_decrement = (int)Math.Ceiling(cause.current_fade_rate * elapsed_time);

            if (cause.sprite != null)
                cause.sprite.Transparency -= transparency_decrement;

            // The tracker moves even without a sprite, so a sprite-less cause still times its
            // fade.
            cause.transparency_tracker -= transparency_decrement;

            if (cause.transparency_tracker <= 0 && cause.current_fade_rate != 0)
            {
                // The excess is zero or negative, so subtracting it adds the overshoot back and
                // leaves both the sprite and the tracker at exactly 0.
                int excess_transparency_amount = cause.transparency_tracker;

                if (cause.sprite != null)
                    cause.sprite.Transparency -= excess_transparency_amount;

                cause.transparency_tracker -= excess_transparency_amount;

                if (cause.current_fade_rate != 0) { cause.current_fade_rate = 0; }
            }
            else if (cause.transparency_tracker <= 0 && cause.current_fade_rate == 0)
            {
                // Rate 0 with the tracker at 0 marks the hold phase; it counts white_duration down
                // before finishing.
                if (cause.white_duration > 0) { cause.white_duration -= elapsed_time; }
                else
                {
                    // Restores a rate of at least 1 so that a following fade-in on the same cause
                    // has a speed.
                    cause.current_fade_rate = (int)Math.Max(cause.fade_rate, 1);
                    return Cause.Complete;
                }
            }

            return process_fade_out;
        }

        /// <summary>
        /// Steps the sprite's transparency and the tracker up by the rate times frame time, rounded
        /// up, and completes at 255. With a tracker of 240, a rate of 50 and a frame of 0.5, it
        /// adds 25 and takes off the 10 of overshoot.
        /// </summary>
        public static Event process_fade_in(GameTime game_time, Cause cause)
        {
            // A fade-in below 255 with no rate gets the same default of 50 per second as fade-out.
            if (cause.transparency_tracker < 255 && cause.current_fade_rate <= 0) { cause.current_fade_rate = 50; }

            // Unlike fade-out, a fade-in with no sprite finishes at once.
            if (cause.sprite == null) { return Cause.Complete; }

            float elapsed_time = (float)game_time.ElapsedGameTime.TotalSeconds;

            int transparency_increment = (int)Math.Ceiling(cause.current_fade_rate * elapsed_time);

            cause.sprite.Transparency += transparency_increment;

            cause.transparency_tracker += transparency_increment;

            if (cause.transparency_tracker >= 255)
            {
                int excess_transparency_amount = cause.transparency_tracker - 255;

                cause.sprite.Transparency -= excess_transparency_amount;

                cause.transparency_tracker -= excess_transparency_amount;

                return Cause.Complete;
            }

            return process_fade_in;
        }

        /// <summary>
        /// Fades out and holds, then on the following frames runs process_fade_in on the same
        /// cause, starting from the tracker at 0 and the restored rate.
        /// </summary>
        public static Event process_fade_out_and_in(GameTime game_time, Cause cause)
        {
            // The fade-out result is only compared; on completion the next handler is fade-in,
            // which starts on the following frame.
            if (process_fade_out(game_time, cause) == Cause.Complete) { return process_fade_in; }

            return process_fade_out_and_in;
            
        }

        /// <summary>
        /// Runs the fade-out timing while keeping the sprite fully opaque each frame. When the
        /// timing ends, it lets the map update, kills and scores every radiation other than the
        /// cause's sprite, and hands over to fade-in.
        /// </summary>
        private static Event process_apocalypse(GameTime game_time, Cause cause)
        {
            if (process_fade_out(game_time, cause) == Cause.Complete)
            {
                Global.get_map().unfreeze_update();

                // Damaging volumes are cleared before each death so that the dying units do not
                // hit anything else.
                foreach (Character radiation in Global.get_map().get_radiations())
                {
                    if (radiation != cause.sprite)
                    {
                        radiation.clear_damaging_volume();
                        radiation.dies();
                        Global.score(radiation.ScoreWorth);
                    }
                }

                Global.reset_score_multiplier();
                
                // The tracker is set to 255, so the fade-in completes on its first frame after
                // clamping the overshoot.
                cause.sprite.Transparency = 255;
                cause.transparency_tracker = 255;

                return process_fade_in;
            }
            else
            {
                // Only the tracker counts down during the fade; the sprite's transparency is put
                // back to 255 after each step.
                cause.sprite.Transparency = 255;
                return process_apocalypse;
            }
        }
        
        /// <summary>
        /// Starts a countdown only for a NEW call state; other states complete at once.
        /// </summary>
        public static Function die_after_magnitude_seconds(Character character, CallState call_state, float elapsed_time, Info action)
        {
            switch (call_state)
            {
                case CallState.NEW:
                    return setup_die_after_magnitude_seconds(character, call_state, elapsed_time, action);
                default:
                    return Complete;
            }
        }

        private static Function setup_die_after_magnitude_seconds(Character character, CallState call_state, float elapsed_time, Info action) 
        {
            action.set_successfully_executed(character);

            return process_die_after_magnitude_seconds(character, call_state, elapsed_time, action);
        }

        /// <summary>
        /// Uses Magnitude as seconds left and subtracts frame time each call. It never returns
        /// Complete itself, so once Magnitude reaches 0 it calls dies on this and every later call.
        /// </summary>
        private static Function process_die_after_magnitude_seconds(Character character, CallState call_state, float elapsed_time, Info action)
        {
            action.Magnitude -= elapsed_time;
            if (action.Magnitude <= 0) { character.dies(); }

            return process_die_after_magnitude_seconds;
        }

        /// <summary>
        /// Entry for a countdown that fades the character out before it dies; only a NEW call state
        /// starts it.
        /// </summary>
        public static Function fade_and_die_after_magnitude_seconds(Character character, CallState call_state, float elapsed_time, Info action)
        {
            switch (call_state)
            {
                case CallState.NEW:
                    return setup_fade_and_die_after_magnitude_seconds(character, call_state, elapsed_time, action);
                default:
                    return Complete;
            }
        }

        private static Function setup_fade_and_die_after_magnitude_seconds(Character character, CallState call_state, float elapsed_time, Info action)
        {
            action.set_successfully_executed(character);

            return process_fade_and_die_after_magnitude_seconds(character, call_state, elapsed_time, action);
        }

        private static Function process_fade_and_die_after_magnitude_seconds(Character character, CallState call_state, float elapsed_time, Info action)
        {
            // Counts Magnitude down until only the fade time is left, then starts a fade-out cause
            // that kills the character when the fade ends.
            if (action.Magnitude <= action.m_particle_fade_duration)
            {
                // The reciprocal is rounded before it is multiplied by 255, so the rate is a whole
                // multiple of 255 per second. A fade duration of 0.5 gives round(2.0) times 255,
                // or 510.
                int fade_rate = (int)MathExt.round(1.0f / action.m_particle_fade_duration) * 255;

                // The character itself is passed as the sprite to fade, and it is also stored as
                // cause.character because process_die_after_fade_out kills through that field.
                Cause cause = Cause.construct(character, process_die_after_fade_out, fade_rate, 0.0f);
                cause.character = character;
                Action.add_cause(cause);

                // On the next call the Info re-enters die_after_magnitude_seconds. With a NEW call
                // state that goes back through setup and counts the remaining Magnitude down to a
                // timed death alongside the fade.
                return die_after_magnitude_seconds;
            }
            else
            {
                action.Magnitude -= elapsed_time;

                return process_fade_and_die_after_magnitude_seconds;
            }
        }

        /// <summary>
        /// Fades out, holds, then kills cause.character and completes; cause.character must have
        /// been set by the caller.
        /// </summary>
        public static Event process_die_after_fade_out_duration(GameTime game_time, Cause cause)
        {
            if (process_fade_out(game_time, cause) == Cause.Complete) { cause.character.dies(); return Cause.Complete; }

            return process_die_after_fade_out_duration;
        }

        /// <summary>
        /// Three phases: fade in to 255, idle while white_duration runs down, then fade out and
        /// kill.
        /// </summary>
        public static Event process_die_after_fade_in_and_out(GameTime game_time, Cause cause)
        {
            if (process_fade_in(game_time, cause) == Cause.Complete) { return process_die_after_idle_and_fade_out; }

            return process_die_after_fade_in_and_out;
        }

        public static Event process_die_after_idle_and_fade_out(GameTime game_time, Cause cause)
        {
            float elapsed_time = (float)game_time.ElapsedGameTime.TotalSeconds;
            cause.white_duration -= elapsed_time;

            // white_duration is set to exactly 0 so that process_fade_out's own hold ends on the
            // first frame after the tracker reaches 0, and so that process_until_fade_in sees the
            // value it waits for.
            if (cause.white_duration <= 0) { cause.white_duration = 0; return process_die_after_fade_out; }

            return process_die_after_idle_and_fade_out;
        }

        /// <summary>
        /// Fades out with its hold, then kills cause.character and completes.
        /// </summary>
        public static Event process_die_after_fade_out(GameTime game_time, Cause cause)
        {
            if (process_fade_out(game_time, cause) == Cause.Complete) { cause.character.dies(); return Cause.Complete; }

            return process_die_after_fade_out;
        }

        /// <summary>
        /// Fades in to full opacity, then kills cause.character and completes.
        /// </summary>
        public static Event process_die_after_fade_in(GameTime game_time, Cause cause)
        {
            if (process_fade_in(game_time, cause) == Cause.Complete) { cause.character.dies(); return Cause.Complete; }

            return process_die_after_fade_in;
        }

        /// <summary>
        /// Appends to the shared list, so the cause starts running on the next Update pass, or
        /// later in the current pass if Update is running.
        /// </summary>
        public static void add_cause(Cause cause) { causes.Add(cause); }

        /// <summary>
        /// Drops every pending cause without recycling it.
        /// </summary>
        public static void clear_causes() { causes.Clear(); }

        /// <summary>
        /// Holds an ordered list of actions and a working queue built from it. Update runs only the
        /// head of the queue and moves on when the head is done.
        /// </summary>
        public class Series
        {
            /// <summary>
            /// Configured actions in order. execute reads them to rebuild the queue, and the queue
            /// holds the same Info objects, not copies.
            /// </summary>
            private List<Info> m_actions;
            private List<Info> m_current_actions;
            /// <summary>
            /// Call state from the last execute, passed to every queued entry as it starts.
            /// </summary>
            private CallState m_call_state;

            public Series()
            {
                m_actions = new List<Info>();
                m_current_actions = new List<Info>();
                m_call_state = CallState.NEW;
            }

            /// <summary>
            /// Runs the head entry for this frame. If the head has not marked success by the end of
            /// its update, the whole queue is dropped. Finished entries are popped one by one, and
            /// the next entry starts with the leftover time of the one before it.
            /// </summary>
            public void Update(GameTime game_time, Character character)
            {
                if (m_current_actions.Count > 0)
                {
                    Info current_action = m_current_actions[0];

                    // Captured before the update, so the sound plays only on the frame the entry
                    // first succeeds.
                    bool hasnt_successfully_executed = !current_action.has_successfully_executed();

                    current_action.Update((float)game_time.ElapsedGameTime.TotalSeconds, character);

                    bool has_successfully_executed = current_action.has_successfully_executed();

                    // An entry whose start gate rejected it leaves success false, and the rest of
                    // the series is abandoned with it.
                    if (!has_successfully_executed) { m_current_actions.Clear(); return; }

                    if (!(current_action.get_sound_name().Equals("")) && hasnt_successfully_executed)
                        current_action.play_sound();


                    // The loop keeps going while each newly started entry finishes inside the
                    // leftover time. When the queue empties after success, the character's states
                    // are reset and the series ends.
                    while (current_action.is_done_executing())
                    {
                        m_current_actions.Remove(current_action);

                        if (m_current_actions.Count > 0)
                        {
                            // Read before switching entries. This value is non-zero only when the
                            // finished entry ran out its duration with time to spare.
                            float remaining_time = current_action.get_remaining_elapsed_time();

                            current_action = m_current_actions[0];
                            current_action.execute(character, m_call_state);
                            // Marking the entry as continuing lets the handler's start gate accept
                            // it even though the previous entry left the character in a non-idle
                            // action state.
                            current_action.set_as_continuing_action_series();

                            if (remaining_time >= 0.0f) { current_action.Update(remaining_time, character); }
                        }
                        else if (has_successfully_executed) { character.reset_states(); return; }
                    }
                }

            }

            /// <summary>
            /// Adds to the configured list only; the queue picks it up on the next execute.
            /// </summary>
            public void add(Info action) { m_actions.Add(action); }

            /// <summary>
            /// Deep copies both lists, so the copied queue holds its own Info copies rather than
            /// the objects in the copied configured list.
            /// </summary>
            public Series copy()
            {
                Series result = new Series();
                result.m_call_state = m_call_state;
                foreach (Info action in m_actions) { result.m_actions.Add(action.copy()); }
                foreach (Info action in m_current_actions) { result.m_current_actions.Add(action.copy()); }

                return result;
            }

            /// <summary>
            /// Rebuilds the queue from the configured actions, wrapping each in optional delay
            /// entries, and starts only the first entry. Actions A (beginning 0.2) and B (ending
            /// 0.1) give the queue delay 0.2, A, B, delay 0.1.
            /// </summary>
            public void execute(Character character, CallState call_state)
            {
                m_call_state = call_state;
                // Any queued entries left from an earlier run are discarded.
                m_current_actions.Clear();

                for (int i = 0; i < m_actions.Count; i++)
                {
                    Info action = m_actions[i];

                    float beginning_delay = action.get_beginning_delay();
                    if (beginning_delay > 0)
                    {
                        // The leading delay runs with the wrapped action's action state and
                        // Delaying animation, and its duration equals the beginning delay.
                        m_current_actions.Add(new Info(delay, 0, 0, beginning_delay, action.get_character_action_change_state(), Character.State.Delaying));
                    }

                    m_current_actions.Add(action);

                    float ending_delay = action.get_ending_delay();
                    if (ending_delay > 0)
                    {
                        // The trailing delay uses the wrapped action's action state for both its
                        // action and its animation state.
                        m_current_actions.Add(new Info(delay, 0, 0, ending_delay, action.get_character_action_change_state(), action.get_character_action_change_state()));
                    }
                }

                // Later entries are executed only when Update reaches them, so their call state
                // and duration reset at that point.
                if (m_current_actions.Count > 0) { m_current_actions[0].execute(character, call_state); }
            }

            public bool is_done_executing() { return m_current_actions.Count == 0; }
        }
        
        // Classes
        public class Info
        {
            /// <summary>
            /// Count of process_gamma_movement calls since the last heading pick; it goes up by 1
            /// per call, not by seconds.
            /// </summary>
            public float Gamma_Time
            {
                get { return gamma_timer; }
                set { gamma_timer = value; }
            }

            /// <summary>
            /// Current wander heading, a unit vector after the first pick and zero before it.
            /// </summary>
            public Vector2 Gamma_Dir
            {
                get { return gamma_dir; }
                set { gamma_dir = value; }
            }

            /// <summary>
            /// Shared number read differently by handlers: ram speed in process_ram and seconds
            /// left in the die countdowns.
            /// </summary>
            public float Magnitude
            {
                get { return m_magnitude.Value; }
                set { m_magnitude.Value = value; }
            }

            /// <summary>
            /// Configured length of one run. m_current_duration is the countdown that execute
            /// resets to it and Update runs down.
            /// </summary>
            private Duration m_duration = new Duration();
            private Duration m_current_duration = new Duration();
            private Magnitude m_magnitude = new Magnitude();
            private float m_speed_ratio_modifier = 1.0f;
            private CollisionVolume m_collision_volume = new CollisionVolume();

            private float m_beginning_delay = 0.0f;
            private float m_ending_delay = 0.0f;
            /// <summary>
            /// Countdown used by delay_action_completion.
            /// </summary>
            private float m_action_delay = 0.0f;

            /// <summary>
            /// Handler that execute restarts from; m_current_action is the one Update calls,
            /// replaced each frame by the handler's return value.
            /// </summary>
            private Function m_action;
            private Function m_current_action;

            /// <summary>
            /// Frame time left over when a finite duration ends partway through a frame. Series
            /// passes it to the next entry.
            /// </summary>
            private float m_remaining_elapsed_time = 0.0f;
            private CallState m_call_state = CallState.NEW;

            private string sound_name = "";

            private Character.State m_action_state = Character.State.Nothing;
            private Character.State m_animation_state = Character.State.Nothing;

            private float m_collision_planar_distance_offset = 0;
            private float m_collision_height_offset = 0;

            /// <summary>
            /// Set by the handler when its start gate passes; Series reads it after each update to
            /// decide whether to keep the queue.
            /// </summary>
            private bool m_has_successfully_executed = false;
            private bool m_is_continuing_action_series = false;

            /// <summary>
            /// Link to a Cause, read by process_until_fade_in.
            /// </summary>
            private Cause m_cause_tracker = null;

            /// <summary>
            /// Rotation speed in radians per second for the spiral movement; it is read by both
            /// get_spiral_rotation and get_rotation_speed.
            /// </summary>
            private float spiral_rotation = 0.2f;

            private float gamma_timer = 0.0f;
            /// <summary>
            /// Read from the map when each Info is constructed, so an Info can only be built once a
            /// map exists.
            /// </summary>
            private float gamma_randomness_const = Global.get_map().gamma_randomness_const;
            private int gamma_duration = Global.get_map().gamma_duration;
            private Vector2 gamma_dir = new Vector2(0, 0);

            /// <summary>
            /// Seconds of fade before death in the fade-and-die countdown.
            /// </summary>
            public float m_particle_fade_duration = 0.0f;

            /// <summary>
            /// Per-second growth of the apocalypse radius. It is not carried over by copy, so
            /// copies start from the map constant.
            /// </summary>
            public float apoc_growth_rate = Map.APOCALYPSE_GROWTH_RATE;

            /// <summary>
            /// The constructors that chain from this one have an infinite duration; those taking a
            /// duration argument instead have a finite one.
            /// </summary>
            public Info(Function action)
            {
                m_action = action;
                m_current_action = action;
                m_duration = new Duration(true);
                m_current_duration = new Duration(true);
            }

            /// <summary>
            /// A negative speed ratio is stored as its absolute value, and a negative magnitude is
            /// treated the same way in the constructors that take one.
            /// </summary>
            public Info(Function action, float speed_ratio_modifier) : this(action)
            {
                m_speed_ratio_modifier = Math.Abs(speed_ratio_modifier);
            }

            public Info(Function action, float speed_ratio_modifier, Character.State action_state) : this(action, speed_ratio_modifier)
            {
                m_action_state = action_state;
                m_animation_state = action_state;
            }

            public Info(Function action, float speed_ratio_modifier, Character.State action_state, Character.State animation_state) : this(action, speed_ratio_modifier)
            {
                m_action_state = action_state;
                m_animation_state = animation_state;
            }

            public Info(Function action, float speed_ratio_modifier, float magnitude, Character.State action_state) : this(action, speed_ratio_modifier, action_state)
            {
                m_magnitude.Value = Math.Abs(magnitude);
            }

            public Info(Function action, float speed_ratio_modifier, float magnitude, Character.State action_state, CollisionVolume collision_volume) : this(action, speed_ratio_modifier, magnitude, action_state)
            {
                m_collision_volume = collision_volume;
            }

            /// <summary>
            /// Infinite-duration form that also sets the delays and collision offsets; copy uses it
            /// for Infos without a finite duration.
            /// </summary>
            public Info(float beginning_delay, float ending_delay, float action_delay, Function action, float speed_ratio_modifier, float magnitude,
                Character.State action_state, CollisionVolume collision_volume, float collision_planar_distance_offset, float collision_height_offset)
                : this(action, speed_ratio_modifier, magnitude, action_state, collision_volume)
            {
                m_beginning_delay = beginning_delay;
                m_ending_delay = ending_delay;
                m_action_delay = action_delay;
                m_collision_planar_distance_offset = collision_planar_distance_offset;
                m_collision_height_offset = collision_height_offset;
            }

            /// <summary>
            /// Finite-duration form; it does not chain to Info(Function), so the duration countdown
            /// starts at the given value.
            /// </summary>
            public Info(Function action, float speed_ratio_modifier, float magnitude, float duration)
            {
                m_action = action;
                m_current_action = action;
                m_speed_ratio_modifier = Math.Abs(speed_ratio_modifier);
                m_magnitude.Value = Math.Abs(magnitude);
                m_duration.Value = duration;
                m_current_duration.Value = duration;
            }

            public Info(Function action, float speed_ratio_modifier, float magnitude, float duration, Character.State action_state) : this(action, speed_ratio_modifier, magnitude, duration)
            {
                m_action_state = action_state;
                m_animation_state = action_state;
            }

            public Info(Function action, float speed_ratio_modifier, float magnitude, float duration, Character.State action_state, Character.State animation_state) : this(action, speed_ratio_modifier, magnitude, duration)
            {
                m_action_state = action_state;
                m_animation_state = animation_state;
            }

            public Info(Function action, float speed_ratio_modifier, float magnitude, float duration, Character.State action_state, CollisionVolume collision_volume) : this(action, speed_ratio_modifier, magnitude, duration, action_state)
            {
                m_collision_volume = collision_volume;
            }

            public Info(float beginning_delay, float ending_delay, float action_delay, Function action, float speed_ratio_modifier, float magnitude, float duration,
                Character.State action_state, CollisionVolume collision_volume, float collision_planar_distance_offset, float collision_height_offset)
                : this(action, speed_ratio_modifier, magnitude, duration, action_state, collision_volume)
            {
                m_action = action;
                m_current_action = action;
                m_beginning_delay = beginning_delay;
                m_ending_delay = ending_delay;
                m_action_delay = action_delay;
                m_collision_planar_distance_offset = collision_planar_distance_offset;
                m_collision_height_offset = collision_height_offset;
            }

            /// <summary>
            /// Calls the current handler once and stores the handler it returns. A finite duration
            /// is clipped to this frame, and any surplus time is kept for Series. With 0.3 seconds
            /// left and a frame of 0.5, the handler gets 0.3, 0.2 is kept and the Info completes.
            /// </summary>
            public void Update(float elapsed_time, Character character)
            {
                // An infinite duration never runs down, so only the handler returning Complete
                // ends it.
                if (m_current_duration.is_infinite())
                {
                    m_current_action = m_current_action(character, m_call_state, elapsed_time, this);
                }
                else if (m_current_duration.Value > elapsed_time)
                {
                    // A duration longer than the frame uses the whole frame and carries on.
                    m_current_action = m_current_action(character, m_call_state, elapsed_time, this);
                    m_current_duration.Value -= elapsed_time;
                }
                else if (m_current_duration.Value <= 0.0f) { m_remaining_elapsed_time = elapsed_time; }
                else
                {
                    m_remaining_elapsed_time = elapsed_time - m_current_duration.Value;
                    elapsed_time = m_current_duration.Value;
                    m_current_action = m_current_action(character, m_call_state, elapsed_time, this);
                    m_current_duration.Value = 0.0f;
                }

                // Once a finite duration is used up, the Info completes whatever the handler
                // returned. A pause that ends this way returns to Idle animation with no damaging
                // volume.
                if (m_current_duration.Value <= 0.0f)
                {
                    if (m_current_action == process_delay)
                    {
                        character.clear_damaging_volume();
                        character.set_animation_state(Character.State.Idle);
                    }
                    m_current_action = Action.Complete;
                }
            }

            /// <summary>
            /// Rebuilds the Info through the constructor that matches its duration type and then
            /// carries over the running handler, the call state and the movement state. The
            /// duration countdown restarts at full, the success and continuing flags are false, the
            /// cause link is null, and the gamma and apocalypse settings are read fresh.
            /// </summary>
            public Info copy()
            {
                Info result = null;
                if (m_duration.is_infinite()) { result = new Info(m_beginning_delay, m_ending_delay, m_action_delay, m_action, m_speed_ratio_modifier, m_magnitude.Value, m_action_state, m_collision_volume.copy(), m_collision_planar_distance_offset, m_collision_height_offset); }
                else { result = new Info(m_beginning_delay, m_ending_delay, m_action_delay, m_action, m_speed_ratio_modifier, m_magnitude.Value, m_duration.Value, m_action_state, m_collision_volume.copy(), m_collision_planar_distance_offset, m_collision_height_offset); }

                result.m_animation_state = m_animation_state;

                result.m_current_action = m_current_action;
                result.m_call_state = m_call_state;
                result.m_remaining_elapsed_time = m_remaining_elapsed_time;

                result.gamma_timer = gamma_timer;
                result.gamma_dir = gamma_dir;

                result.spiral_rotation = spiral_rotation;

                result.m_particle_fade_duration = m_particle_fade_duration;
                result.sound_name = sound_name;

                return result;
            }

            /// <summary>
            /// Starts a fresh run from the configured handler and duration, with the success and
            /// continuing flags cleared.
            /// </summary>
            public void execute(Character character, CallState call_state)
            {
                m_has_successfully_executed = false;
                m_is_continuing_action_series = false;
                m_current_action = m_action;
                m_call_state = call_state;
                m_current_duration.Value = m_duration.Value;
            }

            /// <summary>
            /// Besides the flag, it pushes this Info's action state onto the character. Other
            /// handlers check that state in their start gates.
            /// </summary>
            public void set_successfully_executed(Character character)
            {
                m_has_successfully_executed = true;
                character.set_action_state(m_action_state);
            }

            public bool has_successfully_executed() { return m_has_successfully_executed; }

            public bool is_continuing_action_series() { return m_is_continuing_action_series; }

            public void set_as_continuing_action_series() { m_is_continuing_action_series = true; }

            public float get_beginning_delay() { return m_beginning_delay; }

            public void set_beginning_delay(float seconds) { m_beginning_delay = seconds; }

            public float get_ending_delay() { return m_ending_delay; }

            public void set_ending_delay(float seconds) { m_ending_delay = seconds; }

            public float get_action_delay() { return m_action_delay; }

            public void set_action_delay(float seconds) { m_action_delay = seconds; }

            public float get_collision_planar_distance_offset() { return m_collision_planar_distance_offset; }

            public void set_collision_planar_distance_offset(float distance) { m_collision_planar_distance_offset = distance; }

            public float get_collision_height_offset() { return m_collision_height_offset; }

            public void set_collision_height_offset(float height) { m_collision_height_offset = height; }

            public Character.State get_character_action_change_state() { return m_action_state; }

            public Character.State get_character_animation_change_state() { return m_animation_state; }

            public float get_speed_ratio_modifier() { return m_speed_ratio_modifier; }

            public CollisionVolume get_collision_volume() { return m_collision_volume; }

            public void add_collision_solid(CollisionSolid solid) { m_collision_volume.add(solid); }

            public float get_spiral_rotation() { return spiral_rotation; }

            public float get_gamma_duration() { return gamma_duration; }

            public float get_gamma_randomness_const() { return gamma_randomness_const; }

            /// <summary>
            /// Same value as get_spiral_rotation; set_rotation_speed changes both.
            /// </summary>
            public float get_rotation_speed() { return spiral_rotation; }

            public void set_rotation_speed(float radians) { spiral_rotation = radians; }

            public string get_sound_name() { return sound_name; }

            public void set_sound_name(string new_name) { sound_name = new_name; }

            public void play_sound() { Global.soundBank.PlayCue(sound_name); }

            /// <summary>
            /// Leftover time is reported only once the entry has completed; while it is still
            /// running, this returns 0.
            /// </summary>
            public float get_remaining_elapsed_time()
            {
                if (is_done_executing()) { return m_remaining_elapsed_time; }
                else { return 0f; }
            }

            /// <summary>
            /// Done means the current handler is Action.Complete, whether the handler returned it
            /// or the duration ran out.
            /// </summary>
            public bool is_done_executing() { return m_current_action == Action.Complete; }

            public Cause get_cause() { return m_cause_tracker; }

            public void set_cause(Cause cause) { m_cause_tracker = cause; }
        }

        /// <summary>
        /// A Cause pairs one Event handler with either a Tangible to update and draw or a Sprite to
        /// fade. Instances are pooled: construct reuses from the recycle stack and destruct pushes
        /// back.
        /// </summary>
        public class Cause
        {
            /// <summary>
            /// Pool shared by every Cause. Action.Update calls destruct when a cause completes, and
            /// clear_recycle_stack empties the pool.
            /// </summary>
            private static Stack<Cause> m_recycle_stack = new Stack<Cause>();

            public Tangible tangible;
            public Event e;

            public Sprite sprite;
            public int transparency_tracker;
            public int fade_rate;
            /// <summary>
            /// Rate in use for the current phase in transparency units per second. Zero marks the
            /// hold after a fade-out, and fade_rate keeps the value to restore.
            /// </summary>
            public int current_fade_rate;
            /// <summary>
            /// Seconds to hold after a fade-out, or to idle between fade-in and fade-out.
            /// </summary>
            public float white_duration;

            public Character character;

            /// <summary>
            /// Returns itself; Update compares each cause's handler with this method to know when
            /// to finish it.
            /// </summary>
            public static Event Complete(GameTime game_time, Cause cause) { return Complete; }

            protected Cause(Tangible tangible, Event e) { this.tangible = tangible; this.e = e; }

            protected Cause(Sprite sprite, Event e, int fade_rate, float white_duration)
            {
                this.sprite = sprite;
                this.e = e;
                this.fade_rate = fade_rate;
                current_fade_rate = fade_rate;
                this.white_duration = white_duration;

                // With no sprite the tracker starts at 255, so a fade-out still has a full range
                // to count through.
                if (sprite == null) { transparency_tracker = 255; }
                else { transparency_tracker = sprite.Transparency; }
            }

            public static void clear_recycle_stack() { m_recycle_stack.Clear(); }

            /// <summary>
            /// Clears every field so that a recycled cause carries nothing over from its last use.
            /// </summary>
            public void reset_data_members()
            {
                tangible = null;
                e = null;

                sprite = null;
                transparency_tracker = 0;
                fade_rate = 0;
                current_fade_rate = 0;
                white_duration = 0;

                character = null;
            }

            /// <summary>
            /// Pops a pooled cause when one exists and fills it in, or builds a new one if the pool
            /// is empty or popping throws.
            /// </summary>
            public static Cause construct(Tangible tangible, Event e)
            {
                if (m_recycle_stack.Count > 0)
                {
                    try
                    {
                        Cause recyclable_cause = m_recycle_stack.Pop();
                        recyclable_cause.reset_data_members();
                        recyclable_cause.tangible = tangible;
                        recyclable_cause.e = e;

                        return recyclable_cause;
                    }
                    catch (Exception) { }
                }

                return new Cause(tangible, e);
            }

            /// <summary>
            /// Same pooling as the Tangible form. The tracker starts from the sprite's current
            /// transparency, so a fade begins where the sprite is now.
            /// </summary>
            public static Cause construct(Sprite sprite, Event e, int fade_rate, float white_duration = 0)
            {
                if (m_recycle_stack.Count > 0)
                {
                    try
                    {
                        Cause recyclable_cause = m_recycle_stack.Pop();
                        recyclable_cause.reset_data_members();
                        recyclable_cause.sprite = sprite;
                        recyclable_cause.e = e;
                        recyclable_cause.fade_rate = fade_rate;
                        recyclable_cause.current_fade_rate = fade_rate;
                        recyclable_cause.white_duration = white_duration;

                        if (recyclable_cause.sprite == null) { recyclable_cause.transparency_tracker = 255; }
                        else { recyclable_cause.transparency_tracker = recyclable_cause.sprite.Transparency; }

                        return recyclable_cause;
                    }
                    catch (Exception) { }
                }

                return new Cause(sprite, e, fade_rate, white_duration);
            }

            /// <summary>
            /// Only pushes onto the pool; the fields are cleared when the cause is reused, not
            /// here.
            /// </summary>
            public virtual void destruct() { m_recycle_stack.Push(this); }

            /// <summary>
            /// Calls the stored handler and returns the next handler without storing it;
            /// Action.Update writes the result back into e.
            /// </summary>
            public Event process(GameTime game_time) { return e(game_time, this); }
        }

        /*  
            EVENT:
                An Event Function alerts the causes engine that something has transpired, 
                and the appropriate tangible object should be updated XOR a special function should be executed.
        */
        public delegate Event Event(GameTime game_time, Cause cause);

        /*  
            FUNCTION:
                Function takes a reference to a game_character, what state the action manager is in (the CallState),
                the elapsed_time since the last update (Game Loop), the elapsed_time so far using this action (in the action),
                and the state of action handling (in the action).
                It updates the game_character and, if it is the appropriate call state, modifies the Function's action.
        */
        public delegate Function Function(Character character, CallState call_state, float elapsed_time, Info action);
    }
}
