/*
 * Builds the level's whole enemy schedule by calling map.construct_and_add_difficulty_component
 * once per step, in order, and then setting fields on the step each call returns. The one variable
 * d1 always holds the step added most recently, so a field set right after a loop lands on that
 * loop's last step, not on a new one. Most waves open with a step that sets
 * m_pause_timer_until_all_enemies_are_dead and calls increment_wave_number. From the first rampup
 * on, rampups that raise spawn rates and speeds mostly alternate with patterned waves that place
 * single enemies at computed angles on short steps. Each patterned wave ends by setting its angle
 * field back to -1, and several patterns take their angles from MathExt.get_random_angle.
 */
using System;
namespace Nucleon
{
    class TelvetroDifficultySetting
    {
        /// <summary>
        /// Neither buffer constant is read except PATTERNED_WAVE_BUFFER in the Star Wheel wave;
        /// the waves use literal times instead.
        /// </summary>
        const float DEFAULT_WAVE_BUFFER = 2.0f;
        const float PATTERNED_WAVE_BUFFER = 0.75f;

        /// <summary>
        /// Takes no input but map. Every value below is a literal, is worked out from loop
        /// counters, or comes from MathExt.get_random_angle. The steps are added strictly in the
        /// order of the calls, so moving a block moves it in the schedule.
        /// </summary>
        public static void set_difficulty_setting(Map map)
        {
            // Reassigned by every construct_and_add_difficulty_component call. Each assignment
            // after a call therefore goes to the newest step, and an earlier step can no longer be
            // reached through d1.
            Map.DifficultyComponent d1;

            // The first wave has no opener step and no increment_wave_number call. Its beta rate
            // of 1 goes to 4 on a step 7 later and to 0 on a step 3 after that. The gamma wave at
            // the next opener and the alpha wave after it repeat this 2 / 7 / 3 shape.
            d1 = map.construct_and_add_difficulty_component(1.0f);
            d1.m_beta_speed = 25;
            d1.m_beta_spawn_rate = 1;
            // Raised to 1000000 on the first rampup step further down, which is the only other
            // place the goal is set.
            d1.m_neutron_spawn_points_goal = 100000;

            d1 = map.construct_and_add_difficulty_component(7.0f);
            d1.m_beta_spawn_rate = 4;

            d1 = map.construct_and_add_difficulty_component(3);
            d1.m_beta_spawn_rate = 0;

            // The pause flag and the wave increment are set on the same step that starts the gamma
            // trickle. Each later wave opener follows this pattern.
            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();
            d1.m_gamma_speed = 60;
            d1.m_gamma_spawn_rate = 1;

            d1 = map.construct_and_add_difficulty_component(7.0f);
            d1.m_gamma_spawn_rate = 4;
            d1.gamma_randomness_const = 0.4f;

            d1 = map.construct_and_add_difficulty_component(3);
            d1.m_gamma_spawn_rate = 0;
            d1.gamma_randomness_const = 0.4f;

            // Opens the third starting wave, which moves alpha spawn rate and speed to the values
            // its later steps raise and clear.
            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_alpha_spawn_rate = 1;
            d1.m_alpha_speed = 40;
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();

            d1 = map.construct_and_add_difficulty_component(7.0f);
            d1.m_alpha_spawn_rate = 4;

            d1 = map.construct_and_add_difficulty_component(3);
            d1.m_alpha_spawn_rate = 0;

            // Special Beta Wave
            d1 = map.construct_and_add_difficulty_component(2);
            // Releases a swarm of 20 betas at speed 40. The next step, 2 later, opens a new wave
            // with no step in between.
            d1.m_beta_speed = 40;
            d1.m_beta_swarm = 20;
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();

            // This opener step also carries the first rampup's starting values, set on the same d1
            // below. The rampup therefore begins together with the wave instead of on a step of
            // its own.
            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();

            // Difficulty Rampup
            d1.m_neutron_spawn_points_goal = 1000000;
            d1.m_alpha_spawn_rate = 0.3f;
            d1.m_beta_spawn_rate = 0.5f;
            d1.m_gamma_spawn_rate = 0.4f;
            d1.m_alpha_speed = 50;
            d1.m_beta_speed = 30;
            d1.m_gamma_speed = 60;
            d1.gamma_randomness_const = 0.4f;

            d1 = map.construct_and_add_difficulty_component(13);
            d1.m_alpha_spawn_rate = 0.6f;
            d1.m_beta_spawn_rate = 1;
            d1.m_gamma_spawn_rate = 0.8f;

            d1 = map.construct_and_add_difficulty_component(13);
            d1.m_alpha_speed = 50;
            d1.m_beta_speed = 30;
            d1.m_gamma_speed = 60;

            d1 = map.construct_and_add_difficulty_component(13);
            d1.m_alpha_spawn_rate = 0.8f;
            d1.m_beta_spawn_rate = 1.2f;
            d1.m_gamma_spawn_rate = 1;

            d1 = map.construct_and_add_difficulty_component(13);
            d1.m_alpha_spawn_rate = 0;
            d1.m_beta_spawn_rate = 0;
            d1.m_gamma_spawn_rate = 0;

            // Alpha Wave
            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();
            d1.m_alpha_swarm = 20;
            d1.m_alpha_speed = 67;
            d1 = map.construct_and_add_difficulty_component(1.5f);
            d1.m_alpha_swarm = 10;
            d1 = map.construct_and_add_difficulty_component(1.5f);
            d1.m_alpha_swarm = 5;

            // Difficulty Rampup
            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();
            d1.m_alpha_spawn_rate = 0.6f;
            d1.m_beta_spawn_rate = 1;
            d1.m_gamma_spawn_rate = 0.8f;
            d1.m_alpha_speed = 50;
            d1.m_beta_speed = 30;
            d1.m_gamma_speed = 60;
            d1.gamma_randomness_const = 0.4f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 0.7f;
            d1.m_beta_spawn_rate = 1.05f;
            d1.m_gamma_spawn_rate = 0.82f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_speed = 52;
            d1.m_beta_speed = 32;
            d1.m_gamma_speed = 64;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 0.76f;
            d1.m_beta_spawn_rate = 1.1f;
            d1.m_gamma_spawn_rate = 0.85f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_speed = 56;
            d1.m_beta_speed = 36;
            d1.m_gamma_speed = 72;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 0;
            d1.m_beta_spawn_rate = 0;
            d1.m_gamma_spawn_rate = 0;

            // Rampup Wave
            d1 = map.construct_and_add_difficulty_component(0);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.m_display_trial_mode_screen = true;

            // Mixed Wave
            d1 = map.construct_and_add_difficulty_component(1);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();
            d1.m_beta_speed = 50;
            d1.m_beta_swarm = 16;

            d1 = map.construct_and_add_difficulty_component(1.5f);
            d1.gamma_randomness_const = 0.85f;
            d1.m_gamma_speed = 80;
            d1.m_gamma_swarm = 8;

            d1 = map.construct_and_add_difficulty_component(1.5f);
            d1.gamma_randomness_const = 0.6f;
            d1.m_alpha_speed = 65;
            d1.m_alpha_swarm = 4;

            // Difficulty Rampup
            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();
            d1.m_alpha_spawn_rate = 0.7f;
            d1.m_beta_spawn_rate = 1.05f;
            d1.m_gamma_spawn_rate = 0.82f;
            d1.m_alpha_speed = 52;
            d1.m_beta_speed = 32;
            d1.m_gamma_speed = 64;
            d1.gamma_randomness_const = 0.4f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 0.76f;
            d1.m_beta_spawn_rate = 1.11f;
            d1.m_gamma_spawn_rate = 0.85f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_speed = 56;
            d1.m_beta_speed = 36;
            d1.m_gamma_speed = 72;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 0.83f;
            d1.m_beta_spawn_rate = 1.15f;
            d1.m_gamma_spawn_rate = 0.87f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_speed = 60;
            d1.m_beta_speed = 40;
            d1.m_gamma_speed = 80;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 0;
            d1.m_beta_spawn_rate = 0;
            d1.m_gamma_spawn_rate = 0;

            // Beta Pinwheel
            d1 = map.construct_and_add_difficulty_component(2);
            // Setting m_beta_spawn_rate to 0 on the opener leaves only the five swarms below to
            // spawn betas in this wave.
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();
            d1.m_beta_spawn_rate = 0;
            // Adds five steps 1 apart, each with a swarm of 8 betas. The speed is 120 + 30·i: 120,
            // 150, 180, 210 and 240, so the wave sends 40 betas, each volley faster than the last.
            for (int i = 0; i < 5; i++)
            {
                d1 = map.construct_and_add_difficulty_component(1);
                d1.m_beta_speed = 120 + 30 * i;
                d1.m_beta_swarm = 8;
            }
            // d1 is still the fifth loop step here, the one at speed 240, so the -1 angle goes on
            // that step rather than on a new one.
            d1.beta_spawn_angle = -1;

            // Difficulty Rampup
            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();
            d1.m_alpha_spawn_rate = 0.76f;
            d1.m_beta_spawn_rate = 1.1f;
            d1.m_gamma_spawn_rate = 0.85f;
            d1.m_alpha_speed = 56;
            d1.m_beta_speed = 36;
            d1.m_gamma_speed = 72;
            d1.gamma_randomness_const = 0.4f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 0.83f;
            d1.m_beta_spawn_rate = 1.15f;
            d1.m_gamma_spawn_rate = 0.87f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_speed = 60;
            d1.m_beta_speed = 40;
            d1.m_gamma_speed = 80;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 0.9f;
            d1.m_beta_spawn_rate = 1.2f;
            d1.m_gamma_spawn_rate = 0.9f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_speed = 64;
            d1.m_beta_speed = 44;
            d1.m_gamma_speed = 88;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 0;
            d1.m_beta_spawn_rate = 0;
            d1.m_gamma_spawn_rate = 0;

            // Star Wheel
            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();
            // The opener is given the quarter-turn angles 0, π/2, π and 3π/2. The next step is
            // given the diagonals π/4, 3π/4, 5π/4 and 7π/4, and later steps keep alternating
            // between these two sets.
            d1.alpha_spawn_angle = 0;
            d1.alpha_spawn_angle = (float)Math.PI / 2.0f;
            d1.alpha_spawn_angle = (float)Math.PI;
            d1.alpha_spawn_angle = (float)Math.PI * 3.0f / 2.0f;

            d1 = map.construct_and_add_difficulty_component(PATTERNED_WAVE_BUFFER);
            d1.alpha_spawn_angle = (float)Math.PI / 4.0f;
            d1.alpha_spawn_angle = (float)Math.PI * 3.0f / 4.0f;
            d1.alpha_spawn_angle = (float)Math.PI * 5.0f / 4.0f;
            d1.alpha_spawn_angle = (float)Math.PI * 7.0f / 4.0f;
            d1.m_alpha_swarm = 1;

            // Together with the step above, this gives 10 alternating single-alpha steps, each
            // PATTERNED_WAVE_BUFFER (0.75) apart.
            for (int i = 0; i < 4; i++)
            {
                d1 = map.construct_and_add_difficulty_component(PATTERNED_WAVE_BUFFER);
                d1.alpha_spawn_angle = 0;
                d1.alpha_spawn_angle = (float)Math.PI / 2.0f;
                d1.alpha_spawn_angle = (float)Math.PI;
                d1.alpha_spawn_angle = (float)Math.PI * 3.0f / 2.0f;
                d1.m_alpha_swarm = 1;

                d1 = map.construct_and_add_difficulty_component(PATTERNED_WAVE_BUFFER);
                d1.alpha_spawn_angle = (float)Math.PI / 4.0f;
                d1.alpha_spawn_angle = (float)Math.PI * 3.0f / 4.0f;
                d1.alpha_spawn_angle = (float)Math.PI * 5.0f / 4.0f;
                d1.alpha_spawn_angle = (float)Math.PI * 7.0f / 4.0f;
                d1.m_alpha_swarm = 1;
            }

            // The closing step sets the alpha spawn rate to 0 and the angle to -1,
            // PATTERNED_WAVE_BUFFER after the last patterned step.
            d1 = map.construct_and_add_difficulty_component(PATTERNED_WAVE_BUFFER);
            d1.m_alpha_spawn_rate = 0;
            d1.alpha_spawn_angle = -1;

            // Difficulty Rampup
            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();
            d1.m_alpha_spawn_rate = 0.83f;
            d1.m_beta_spawn_rate = 1.15f;
            d1.m_gamma_spawn_rate = 0.87f;
            d1.m_alpha_speed = 60;
            d1.m_beta_speed = 40;
            d1.m_gamma_speed = 80;
            d1.gamma_randomness_const = 0.4f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 0.9f;
            d1.m_beta_spawn_rate = 1.2f;
            d1.m_gamma_spawn_rate = 0.9f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_speed = 64;
            d1.m_beta_speed = 44;
            d1.m_gamma_speed = 88;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 0.96f;
            d1.m_beta_spawn_rate = 1.26f;
            d1.m_gamma_spawn_rate = 0.93f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_speed = 68;
            d1.m_beta_speed = 48;
            d1.m_gamma_speed = 96;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 0;
            d1.m_beta_spawn_rate = 0;
            d1.m_gamma_spawn_rate = 0;

            // Decreaseing Star Wheel
            int num_cycles = 0;
            float speed_step = 0;
            float angle = 0;
            float angle_grade = 0;

            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();
            d1.m_alpha_speed = 240;

            // Drawn once for the whole wave. Each sweep then starts from wherever the previous
            // sweep left the angle.
            angle = MathExt.get_random_angle();

            num_cycles = 6;
            speed_step = d1.m_alpha_speed;

            // Runs three passes, each of four forward/backward sweep pairs. Pass 0 uses speed 240
            // with 6 steps per sweep, pass 1 uses 230 with 18, and pass 2 uses 220 with 30. That
            // gives 4·2·(6+18+30) = 432 single alphas.
            for (int i = 0; i < 3; i++)
            {
                // Sets the speed on whichever step d1 holds. On pass 0 that is the opener, already
                // at 240. On later passes it is the time-1 pause step added at the end of the
                // previous pass.
                d1.m_alpha_speed = speed_step;
                for (int j = 0; j < 4; j++)
                {
                    // A new step size is drawn for every sweep: get_random_angle()/32 plus
                    // 0.19634955, which is π/16. Each of the num_cycles forward steps is 0.07
                    // apart, so a 6-step sweep spans 0.42.
                    angle_grade = MathExt.get_random_angle() / 32.0f + 0.19634955f;
                    for (int k = 0; k < num_cycles; k++)
                    {
                        d1 = map.construct_and_add_difficulty_component(0.07f);
                        angle += angle_grade;
                        d1.alpha_spawn_angle = angle;
                        d1.m_alpha_swarm = 1;
                    }
                    d1 = map.construct_and_add_difficulty_component(0.2f);
                    angle_grade = MathExt.get_random_angle() / 32.0f + 0.19634955f;
                    for (int k = 0; k < num_cycles; k++)
                    {
                        d1 = map.construct_and_add_difficulty_component(0.07f);
                        // Subtracting (angle_grade − 2π) is the same as angle − angle_grade + 2π.
                        // This points the same way as stepping back by angle_grade, but the stored
                        // value grows by 2π − angle_grade instead of falling.
                        angle -= angle_grade - (3.1415927f * 2.0f);
                        d1.alpha_spawn_angle = angle;
                        d1.m_alpha_swarm = 1;
                    }
                    d1 = map.construct_and_add_difficulty_component(0.2f);
                }
                // A pause of 1 after each pass. Its speed is then set at the top of the next pass.
                d1 = map.construct_and_add_difficulty_component(1);
                speed_step = speed_step - 10;
                // Each pass adds 12 steps per sweep (6, then 18, then 30) while the speed drops by
                // 10, so later sweeps are longer and slower.
                num_cycles = num_cycles + 12;
            }

            // This lands on the final time-1 pause step from the loop.
            d1.alpha_spawn_angle = -1;

            // Difficulty Rampup
            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();
            d1.m_alpha_spawn_rate = 0.89f;
            d1.m_beta_spawn_rate = 1.2f;
            d1.m_gamma_spawn_rate = 0.91f;
            d1.m_alpha_speed = 64;
            d1.m_beta_speed = 44;
            d1.m_gamma_speed = 88;
            d1.gamma_randomness_const = 0.4f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 0.96f;
            d1.m_beta_spawn_rate = 1.26f;
            d1.m_gamma_spawn_rate = 0.93f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_speed = 68;
            d1.m_beta_speed = 48;
            d1.m_gamma_speed = 96;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 1.03f;
            d1.m_beta_spawn_rate = 1.33f;
            d1.m_gamma_spawn_rate = 0.96f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_speed = 72;
            d1.m_beta_speed = 52;
            d1.m_gamma_speed = 104;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 0;
            d1.m_beta_spawn_rate = 0;
            d1.m_gamma_spawn_rate = 0;

            // G Wheels
            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();
            // Gamma speed 300, randomness 0.7 and duration 5 stay in force through all eight
            // bursts, and are put back after the loop.
            d1.m_gamma_speed = 300;
            d1.gamma_randomness_const = 0.7f;
            d1.gamma_duration = 5;

            // Adds eight bursts of five gammas, 40 in total. The first gamma of a burst goes on
            // the current step: the opener for burst 0, or the previous burst's 0.4 gap step. The
            // other four follow 0.2 apart, alternately ahead and back by get_random_angle()/32
            // plus π/32 (0.09817477).
            for (int i = 0; i < 8; i++)
            {
                angle = MathExt.get_random_angle();
                d1.gamma_spawn_angle = angle;
                d1.m_gamma_swarm = 1;
                for (int j = 0; j < 2; j++)
                {
                    d1 = map.construct_and_add_difficulty_component(0.2f);
                    angle += MathExt.get_random_angle() / 32.0f + 0.09817477f;
                    d1.gamma_spawn_angle = angle;
                    d1.m_gamma_swarm = 1;
                    d1 = map.construct_and_add_difficulty_component(0.2f);
                    angle -= MathExt.get_random_angle() / 32.0f + 0.09817477f - (3.1415927f * 2.0f);
                    d1.gamma_spawn_angle = angle;
                    d1.m_gamma_swarm = 1;
                }
                d1 = map.construct_and_add_difficulty_component(0.4f);
            }

            // Set on the last 0.4 gap step. No rampup sets gamma_duration, so the value 30 stays
            // in force until the juggling waves change it.
            d1.m_gamma_speed = 140;
            d1.gamma_randomness_const = 0.1f;
            d1.gamma_duration = 30;
            d1.gamma_spawn_angle = -1;

            // Difficulty Rampup
            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();
            d1.m_alpha_spawn_rate = 0.96f;
            d1.m_beta_spawn_rate = 1.26f;
            d1.m_gamma_spawn_rate = 0.93f;
            d1.m_alpha_speed = 64;
            d1.m_beta_speed = 48;
            d1.m_gamma_speed = 96;
            d1.gamma_randomness_const = 0.4f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 1.03f;
            d1.m_beta_spawn_rate = 1.33f;
            d1.m_gamma_spawn_rate = 0.96f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_speed = 72;
            d1.m_beta_speed = 52;
            d1.m_gamma_speed = 104;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 1.1f;
            d1.m_beta_spawn_rate = 1.4f;
            d1.m_gamma_spawn_rate = 1;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_speed = 76;
            d1.m_beta_speed = 56;
            d1.m_gamma_speed = 112;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 0;
            d1.m_beta_spawn_rate = 0;
            d1.m_gamma_spawn_rate = 0;

            // Beta V
            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();
            d1.m_beta_speed = 70;

            // The three angles are π/2, 2.1π/1.8 (7π/6) and 3.3π/1.8 (11π/6), which are 90°, 210°
            // and 330°, each 120° apart. Beta spawns at rate 4 for 15, and then the rate is set to
            // 0.
            d1.beta_spawn_angle = (float)Math.PI / 2.0f;
            d1.beta_spawn_angle = 2.1f * (float)Math.PI / 1.8f;
            d1.beta_spawn_angle = 3.3f * (float)Math.PI / 1.8f;

            d1.m_beta_spawn_rate = 4;

            d1 = map.construct_and_add_difficulty_component(15);
            d1.m_beta_spawn_rate = 0;
            d1.beta_spawn_angle = -1;

            // Difficulty Rampup
            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();
            d1.m_alpha_spawn_rate = 1.03f;
            d1.m_beta_spawn_rate = 1.33f;
            d1.m_gamma_spawn_rate = 0.96f;
            d1.m_alpha_speed = 72;
            d1.m_beta_speed = 52;
            d1.m_gamma_speed = 104;
            d1.gamma_randomness_const = 0.4f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 1.1f;
            d1.m_beta_spawn_rate = 1.4f;
            d1.m_gamma_spawn_rate = 1;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_speed = 76;
            d1.m_beta_speed = 56;
            d1.m_gamma_speed = 112;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 1.16f;
            d1.m_beta_spawn_rate = 1.46f;
            d1.m_gamma_spawn_rate = 1.03f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_speed = 80;
            d1.m_beta_speed = 60;
            d1.m_gamma_speed = 120;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 0;
            d1.m_beta_spawn_rate = 0;
            d1.m_gamma_spawn_rate = 0;

            // Alpha Tornado
            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();
            // Follows the same burst shape as the gamma wheel wave, with alphas at speed 270. The
            // random part of each turn is divided by 16 instead of 32, so it is twice as large.
            d1.m_alpha_speed = 270;

            for (int i = 0; i < 8; i++)
            {
                angle = MathExt.get_random_angle();
                d1.alpha_spawn_angle = angle;
                d1.m_alpha_swarm = 1;

                for (int j = 0; j < 2; j++)
                {
                    d1 = map.construct_and_add_difficulty_component(0.2f);
                    angle += MathExt.get_random_angle() / 16.0f + 0.09817477f;
                    d1.alpha_spawn_angle = angle;
                    d1.m_alpha_swarm = 1;
                    d1 = map.construct_and_add_difficulty_component(0.2f);
                    angle -= MathExt.get_random_angle() / 16.0f + 0.09817477f - (3.1415927f * 2.0f);
                    d1.alpha_spawn_angle = angle;
                    d1.m_alpha_swarm = 1;
                }
                d1 = map.construct_and_add_difficulty_component(0.4f);
            }

            d1.alpha_spawn_angle = -1;

            // Difficulty Rampup
            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();
            d1.m_alpha_spawn_rate = 1.1f;
            d1.m_beta_spawn_rate = 1.4f;
            d1.m_gamma_spawn_rate = 1f;
            d1.m_alpha_speed = 76;
            d1.m_beta_speed = 56;
            d1.m_gamma_speed = 112;
            d1.gamma_randomness_const = 0.4f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 1.16f;
            d1.m_beta_spawn_rate = 1.46f;
            d1.m_gamma_spawn_rate = 1.03f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_speed = 80;
            d1.m_beta_speed = 60;
            d1.m_gamma_speed = 120;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 1.23f;
            d1.m_beta_spawn_rate = 1.53f;
            d1.m_gamma_spawn_rate = 1.06f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_speed = 84;
            d1.m_beta_speed = 64;
            d1.m_gamma_speed = 128;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 0;
            d1.m_beta_spawn_rate = 0;
            d1.m_gamma_spawn_rate = 0;

            // gamma wheels
            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();
            d1.m_beta_speed = 120;

            for (int i = 0; i < 50; i++)
            {
                d1 = map.construct_and_add_difficulty_component(0.1f);
                // For i = 3 the two values are 6π + 0.3 and π + 0.3. The first points the same way
                // as 0.3, so the pair is half a turn apart, and both rotate by 0.1 rad on each
                // step.
                d1.beta_spawn_angle = (float)Math.PI * 2 * i + (i / 10.0f);
                d1.beta_spawn_angle = (float)Math.PI + (i / 10.0f);
                d1.m_beta_swarm = 1;
            }

            // An extra 0.1 step carries the -1 angle, so the last loop step keeps its angle.
            d1 = map.construct_and_add_difficulty_component(0.1f);
            d1.beta_spawn_angle = -1;

            // Difficulty Rampup
            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();
            d1.m_alpha_spawn_rate = 1.16f;
            d1.m_beta_spawn_rate = 1.46f;
            d1.m_gamma_spawn_rate = 1.03f;
            d1.m_alpha_speed = 80;
            d1.m_beta_speed = 60;
            d1.m_gamma_speed = 120;
            d1.gamma_randomness_const = 0.4f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 1.23f;
            d1.m_beta_spawn_rate = 1.53f;
            d1.m_gamma_spawn_rate = 1.06f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_speed = 84;
            d1.m_beta_speed = 64;
            d1.m_gamma_speed = 128;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 1.3f;
            d1.m_beta_spawn_rate = 1.6f;
            d1.m_gamma_spawn_rate = 1.1f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_speed = 88;
            d1.m_beta_speed = 68;
            d1.m_gamma_speed = 136;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 0;
            d1.m_beta_spawn_rate = 0;
            d1.m_gamma_spawn_rate = 0;

            // Mini Rings
            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();
            d1.m_beta_spawn_rate = 0;

            for (int i = 0; i < 20; i++)
            {
                angle = MathExt.get_random_angle();
                for (int j = 0; j < 7; j++)
                {
                    d1 = map.construct_and_add_difficulty_component(0.01f);
                    d1.beta_spawn_angle = angle;
                    d1.m_beta_speed = 40;
                    d1.m_beta_swarm = 1;
                    d1 = map.construct_and_add_difficulty_component(0.01f);
                    d1.beta_spawn_angle = angle;
                    d1.m_beta_speed = 110;
                    d1.m_beta_swarm = 1;
                    d1 = map.construct_and_add_difficulty_component(0.01f);
                    d1.beta_spawn_angle = angle;
                    d1.m_beta_speed = 180;
                    d1.m_beta_swarm = 1;
                    d1 = map.construct_and_add_difficulty_component(0.11f);
                }
                d1 = map.construct_and_add_difficulty_component(0.5f);
            }

            // Set on the last 0.5 gap step. Beta speed is still 180 here, and the next rampup
            // opener resets it to 64.
            d1.beta_spawn_angle = -1;

            // Difficulty Rampup
            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();
            d1.m_alpha_spawn_rate = 1.23f;
            d1.m_beta_spawn_rate = 1.53f;
            d1.m_gamma_spawn_rate = 1.06f;
            d1.m_alpha_speed = 84;
            d1.m_beta_speed = 64;
            d1.m_gamma_speed = 128;
            d1.gamma_randomness_const = 0.4f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 1.3f;
            d1.m_beta_spawn_rate = 1.6f;
            d1.m_gamma_spawn_rate = 1.1f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_speed = 88;
            d1.m_beta_speed = 68;
            d1.m_gamma_speed = 136;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 1.36f;
            d1.m_beta_spawn_rate = 1.66f;
            d1.m_gamma_spawn_rate = 1.13f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_speed = 92;
            d1.m_beta_speed = 72;
            d1.m_gamma_speed = 144;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 0;
            d1.m_beta_spawn_rate = 0;
            d1.m_gamma_spawn_rate = 0;

            // Sparse Alpha + Neutron Pairs
            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();
            // Alpha spawns at rate 3 and speed 150 while the angle moves a quarter turn every 2:
            // π, 3π/2, 2π (the same direction as 0), then π/2. Each of these four steps also sends
            // 6 betas at speed 25, 24 in all.
            d1.m_alpha_speed = 150;
            d1.m_alpha_spawn_rate = 3;
            d1.alpha_spawn_angle = (float)Math.PI;
            d1.m_beta_swarm = 6;
            d1.m_beta_speed = 25;

            d1 = map.construct_and_add_difficulty_component(2);
            d1.alpha_spawn_angle = (float)Math.PI * 3 / 2.0f;
            d1.m_beta_swarm = 6;

            d1 = map.construct_and_add_difficulty_component(2);
            d1.alpha_spawn_angle = (float)Math.PI * 2;
            d1.m_beta_swarm = 6;

            d1 = map.construct_and_add_difficulty_component(2);
            d1.alpha_spawn_angle = (float)Math.PI / 2.0f;
            d1.m_beta_swarm = 6;

            // The closing step sets the alpha rate to 0 and the angle to -1. The beta swarms need
            // no reset because each is set per step.
            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_alpha_spawn_rate = 0;
            d1.alpha_spawn_angle = -1;

            // Difficulty Rampup
            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();
            d1.m_alpha_spawn_rate = 1.3f;
            d1.m_beta_spawn_rate = 1.6f;
            d1.m_gamma_spawn_rate = 1.1f;
            d1.m_alpha_speed = 88;
            d1.m_beta_speed = 68;
            d1.m_gamma_speed = 136;
            d1.gamma_randomness_const = 0.4f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 1.36f;
            d1.m_beta_spawn_rate = 1.66f;
            d1.m_gamma_spawn_rate = 1.13f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_speed = 92;
            d1.m_beta_speed = 72;
            d1.m_gamma_speed = 144;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 1.43f;
            d1.m_beta_spawn_rate = 1.73f;
            d1.m_gamma_spawn_rate = 1.16f;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_speed = 96;
            d1.m_beta_speed = 76;
            d1.m_gamma_speed = 152;

            d1 = map.construct_and_add_difficulty_component(10);
            d1.m_alpha_spawn_rate = 0;
            d1.m_beta_spawn_rate = 0;
            d1.m_gamma_spawn_rate = 0;

            // Dense Neutron Wheels
            d1 = map.construct_and_add_difficulty_component(2);
            d1.m_pause_timer_until_all_enemies_are_dead = true;
            d1.increment_wave_number();
            // Adds 20 steps 1 apart, each given eight angles 45° apart. The base 2π·i − i points
            // the same way as −i rad, so the ring turns back 1 rad per step. For i = 2 the base is
            // 4π − 2, the same direction as −2. No rampup follows, and the juggling waves start
            // straight after the 0.1 reset step.
            d1.m_beta_speed = 50;
            d1.m_beta_spawn_rate = 0;
            for (int i = 0; i < 20; i++)
            {
                d1 = map.construct_and_add_difficulty_component(1);
                d1.beta_spawn_angle = (float)Math.PI * 2 * i - i;
                d1.beta_spawn_angle = ((float)Math.PI / 4) + (float)Math.PI * 2 * i - i;
                d1.beta_spawn_angle = ((float)Math.PI / 2) + (float)Math.PI * 2 * i - i;
                d1.beta_spawn_angle = ((float)Math.PI * 3 / 4) + (float)Math.PI * 2 * i - i;
                d1.beta_spawn_angle = (float)Math.PI + (float)Math.PI * 2 * i - i;
                d1.beta_spawn_angle = ((float)Math.PI * 5 / 4) + (float)Math.PI * 2 * i - i;
                d1.beta_spawn_angle = ((float)Math.PI * 6 / 4) + (float)Math.PI * 2 * i - i;
                d1.beta_spawn_angle = ((float)Math.PI * 7 / 4) + (float)Math.PI * 2 * i - i;
                d1.m_beta_swarm = 1;
            }
            d1 = map.construct_and_add_difficulty_component(0.1f);
            d1.beta_spawn_angle = -1;

            // Juggling Wave
            float alpha_speed = 90;
            float beta_speed = 70;
            float gamma_speed = 140;

            // Adds five waves. Base speeds are 90 + 5w for alpha, 70 + 5w for beta and 140 + 10w
            // for gamma, so w = 4 gives 110, 90 and 180. Each opener sets the rates to 1.3, 1.6
            // and 1.1.
            for (int wave = 0; wave < 5; wave++)
            {
                d1 = map.construct_and_add_difficulty_component(2);
                d1.m_pause_timer_until_all_enemies_are_dead = true;
                d1.increment_wave_number();
                d1.gamma_randomness_const = 0.1f;
                d1.gamma_duration = 30;
                d1.m_alpha_spawn_rate = 1.3f;
                d1.m_beta_spawn_rate = 1.6f;
                d1.m_gamma_spawn_rate = 1.1f;
                alpha_speed = 90 + (5 * wave);
                beta_speed = 70 + (5 * wave);
                gamma_speed = 140 + (10 * wave);
                d1.m_alpha_speed = alpha_speed;
                d1.m_beta_speed = beta_speed;
                d1.m_gamma_speed = gamma_speed;

                // Every pattern below has the same frame. A step 10 later sets one kind's spawn
                // rate to 0, and a step 5 after that starts the pattern. The pattern's last step
                // then restores that kind's speed, clears its angle to -1 and sets its rate again.
                // The order is alpha tornado, beta rings, gamma wheels, beta wheel, alpha star
                // wheel and dense beta wheels.
                d1 = map.construct_and_add_difficulty_component(10);
                d1.m_alpha_spawn_rate = 0;

                d1 = map.construct_and_add_difficulty_component(5);
                d1.m_alpha_speed = 270;

                // Adds ten alpha bursts of five, 50 alphas per juggling wave, using the same shape
                // as the Alpha Tornado wave.
                for (int i = 0; i < 10; i++)
                {
                    angle = MathExt.get_random_angle();
                    d1.alpha_spawn_angle = angle;
                    d1.m_alpha_swarm = 1;

                    for (int j = 0; j < 2; j++)
                    {
                        d1 = map.construct_and_add_difficulty_component(0.2f);
                        angle += MathExt.get_random_angle() / 16.0f + 0.09817477f;
                        d1.alpha_spawn_angle = angle;
                        d1.m_alpha_swarm = 1;
                        d1 = map.construct_and_add_difficulty_component(0.2f);
                        angle -= MathExt.get_random_angle() / 16.0f + 0.09817477f - (3.1415927f * 2.0f);
                        d1.alpha_spawn_angle = angle;
                        d1.m_alpha_swarm = 1;
                    }
                    d1 = map.construct_and_add_difficulty_component(0.4f);
                }

                // Restored on the last 0.4 gap step, with the alpha rate back to the opener's 1.3.
                d1.m_alpha_speed = alpha_speed;
                d1.alpha_spawn_angle = -1;
                d1.m_alpha_spawn_rate = 1.3f;
                d1 = map.construct_and_add_difficulty_component(10);

                d1.m_beta_spawn_rate = 0;

                d1 = map.construct_and_add_difficulty_component(5);
                // Adds ten bursts using the same volley shape as the Mini Rings wave, giving 210
                // betas.
                for (int i = 0; i < 10; i++)
                {
                    angle = MathExt.get_random_angle();
                    for (int j = 0; j < 7; j++)
                    {
                        d1 = map.construct_and_add_difficulty_component(0.01f);
                        d1.beta_spawn_angle = angle;
                        d1.m_beta_speed = 40;
                        d1.m_beta_swarm = 1;
                        d1 = map.construct_and_add_difficulty_component(0.01f);
                        d1.beta_spawn_angle = angle;
                        d1.m_beta_speed = 110;
                        d1.m_beta_swarm = 1;
                        d1 = map.construct_and_add_difficulty_component(0.01f);
                        d1.beta_spawn_angle = angle;
                        d1.m_beta_speed = 180;
                        d1.m_beta_swarm = 1;
                        d1 = map.construct_and_add_difficulty_component(0.11f);
                    }
                    d1 = map.construct_and_add_difficulty_component(0.5f);
                }

                d1.m_beta_speed = beta_speed;
                d1.beta_spawn_angle = -1;
                d1.m_beta_spawn_rate = 1.6f;
                d1 = map.construct_and_add_difficulty_component(10);

                d1.m_gamma_spawn_rate = 0;

                d1 = map.construct_and_add_difficulty_component(5);

                // Uses gamma speed 280, randomness 0.6 and duration 5 for ten bursts, with 0.6
                // gaps between bursts instead of the 0.4 used in the G Wheels wave.
                d1.m_gamma_speed = 280;
                d1.gamma_randomness_const = 0.6f;
                d1.gamma_duration = 5;

                for (int i = 0; i < 10; i++)
                {
                    angle = MathExt.get_random_angle();
                    d1.gamma_spawn_angle = angle;
                    d1.m_gamma_swarm = 1;
                    for (int j = 0; j < 2; j++)
                    {
                        d1 = map.construct_and_add_difficulty_component(0.2f);
                        angle += MathExt.get_random_angle() / 32.0f + 0.09817477f;
                        d1.gamma_spawn_angle = angle;
                        d1.m_gamma_swarm = 1;
                        d1 = map.construct_and_add_difficulty_component(0.2f);
                        angle -= MathExt.get_random_angle() / 32.0f + 0.09817477f - (3.1415927f * 2.0f);
                        d1.gamma_spawn_angle = angle;
                        d1.m_gamma_swarm = 1;
                    }
                    d1 = map.construct_and_add_difficulty_component(0.6f);
                }

                d1.m_gamma_speed = gamma_speed;
                d1.gamma_randomness_const = 0.1f;
                d1.gamma_duration = 30;
                d1.gamma_spawn_angle = -1;
                // Sets gamma spawn rate to 1.3 here, above the opener's 1.1, for the rest of this
                // juggling wave.
                d1.m_gamma_spawn_rate = 1.3f;

                d1 = map.construct_and_add_difficulty_component(10);

                d1.m_beta_spawn_rate = 0;

                d1 = map.construct_and_add_difficulty_component(5);

                d1.m_beta_speed = 120;

                // The same 50-step beta wheel as the earlier wave, with a 0.01 step afterwards
                // that carries the restore.
                for (int i = 0; i < 50; i++)
                {
                    d1 = map.construct_and_add_difficulty_component(0.1f);
                    d1.beta_spawn_angle = (float)Math.PI * 2 * i + (i / 10.0f);
                    d1.beta_spawn_angle = (float)Math.PI + (i / 10.0f);
                    d1.m_beta_swarm = 1;
                }

                d1 = map.construct_and_add_difficulty_component(0.01f);
                d1.m_beta_speed = beta_speed;
                d1.beta_spawn_angle = -1;
                d1.m_beta_spawn_rate = 1.6f;

                d1 = map.construct_and_add_difficulty_component(10);

                d1.m_alpha_spawn_rate = 0;

                d1 = map.construct_and_add_difficulty_component(5);

                // Fixed speed 220 with 40 steps per sweep and four sweep pairs, giving 320 alphas.
                // Each sweep spans 40·0.07 = 2.8. There is no slowing between passes as in the
                // Decreasing Star Wheel.
                d1.m_alpha_speed = 220;
                angle = MathExt.get_random_angle();
                num_cycles = 40;

                for (int i = 0; i < 4; i++)
                {
                    angle_grade = MathExt.get_random_angle() / 32.0f + 0.19634955f;
                    for (int k = 0; k < num_cycles; k++)
                    {
                        d1 = map.construct_and_add_difficulty_component(0.07f);
                        angle += angle_grade;
                        d1.alpha_spawn_angle = angle;
                        d1.m_alpha_swarm = 1;
                    }
                    d1 = map.construct_and_add_difficulty_component(0.2f);
                    angle_grade = MathExt.get_random_angle() / 32.0f + 0.19634955f;
                    for (int k = 0; k < num_cycles; k++)
                    {
                        d1 = map.construct_and_add_difficulty_component(0.07f);
                        angle -= angle_grade - (3.1415927f * 2.0f);
                        d1.alpha_spawn_angle = angle;
                        d1.m_alpha_swarm = 1;
                    }
                    d1 = map.construct_and_add_difficulty_component(0.2f);
                }

                d1.m_alpha_speed = alpha_speed;
                d1.alpha_spawn_angle = -1;
                d1.m_alpha_spawn_rate = 1.3f;

                d1 = map.construct_and_add_difficulty_component(10);

                d1.m_beta_spawn_rate = 0;

                d1 = map.construct_and_add_difficulty_component(5);

                // The same 20-step rotating eight-way beta ring as the Dense Neutron Wheels wave.
                d1.m_beta_speed = 50;
                for (int i = 0; i < 20; i++)
                {
                    d1 = map.construct_and_add_difficulty_component(1);
                    d1.beta_spawn_angle = (float)Math.PI * 2 * i - i;
                    d1.beta_spawn_angle = ((float)Math.PI / 4) + (float)Math.PI * 2 * i - i;
                    d1.beta_spawn_angle = ((float)Math.PI / 2) + (float)Math.PI * 2 * i - i;
                    d1.beta_spawn_angle = ((float)Math.PI * 3 / 4) + (float)Math.PI * 2 * i - i;
                    d1.beta_spawn_angle = (float)Math.PI + (float)Math.PI * 2 * i - i;
                    d1.beta_spawn_angle = ((float)Math.PI * 5 / 4) + (float)Math.PI * 2 * i - i;
                    d1.beta_spawn_angle = ((float)Math.PI * 6 / 4) + (float)Math.PI * 2 * i - i;
                    d1.beta_spawn_angle = ((float)Math.PI * 7 / 4) + (float)Math.PI * 2 * i - i;
                    d1.m_beta_swarm = 1;
                }
                // This closing step ends with all three spawn rates at 0. The next juggling wave's
                // opener sets them again, and after the fifth wave the schedule ends here.
                d1 = map.construct_and_add_difficulty_component(0.01f);
                d1.m_beta_speed = beta_speed;
                d1.beta_spawn_angle = -1;
                d1.m_beta_spawn_rate = 1.6f;
                d1.m_alpha_spawn_rate = 0;
                d1.m_beta_spawn_rate = 0;
                d1.m_gamma_spawn_rate = 0;
            }
        }
    }
}
