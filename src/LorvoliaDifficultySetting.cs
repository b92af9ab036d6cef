/*
 * Builds a map's enemy schedule as a chain of difficulty components, each obtained from
 * map.construct_and_add_difficulty_component with a float argument. Every field is written to the
 * component returned last, so settings made after a loop land on that loop's final component. Two
 * waves are scripted. Each opens with a component that sets the pause flag and increments the wave
 * number, then runs formations of Alphas, Betas and Gammas built from loops over spawn angles,
 * speeds and swarm values. In wave 3, each spawn rate zeroed on a 10.0 component is later followed
 * by settings that restore that type's speed, a -1 spawn angle and a non-zero rate.
 */
namespace Nucleon
{
    public class LorvoliaDifficultySetting
    {
        /// <summary>
        /// Argument for the component that opens each wave.
        /// </summary>
        private const float DEFAULT_WAVE_BUFFER = 2.0f;
        private const float PATTERNED_WAVE_BUFFER = 0.75f;

        public static void set_difficulty_setting(Map map)
        {
            // This first component gets argument 0 and no settings, and the variable is reassigned
            // at once.
            Map.DifficultyComponent difficulty = map.construct_and_add_difficulty_component(0.0f);

            // Scratch values reused by every formation. angle3 holds a wedge or radial angle or a
            // slicer step, angle2 the running slicer angle, and swarm_amount and swarm_speed the
            // slicer's size and speed.
            int swarm_amount = 0;
            float swarm_speed = 0.0f;
            float angle2 = 0.0f;
            float angle3 = 0.0f;

            // ---------- ---------- ---------- ---------- ----------
            // Wave 2 - Introduction.
            // ---------- ---------- ---------- ---------- ----------
            difficulty = map.construct_and_add_difficulty_component(DEFAULT_WAVE_BUFFER);
            difficulty.m_pause_timer_until_all_enemies_are_dead = true;
            difficulty.increment_wave_number();
            //
            // Fast wedge formation of Gammas.
            difficulty = map.construct_and_add_difficulty_component(1.0f);
            // These gamma settings are written onto the 1.0 component, before the loop starts
            // adding components.
            difficulty.m_gamma_speed = 300.0f;
            difficulty.gamma_randomness_const = 0.7f;
            difficulty.gamma_duration = 5;
            // Eight passes, each with five spawns that have gamma swarm value 1. A pass's first
            // spawn goes on the component already current: the 1.0 component on the first pass and
            // the trailing 0.4 component after that. Four 0.2 components then follow with
            // alternating angles, giving 40 spawns in all.
            for (int p = 0; p < 8; p++)
            {
                angle3 = MathExt.get_random_angle();
                difficulty.gamma_spawn_angle = angle3;
                difficulty.m_gamma_swarm = 1;
                for (int q = 0; q < 2; q++)
                {
                    difficulty = map.construct_and_add_difficulty_component(0.2f);
                    // With the random term at zero, the angles run base, base+π/32, base+2π,
                    // base+2π+π/32, base+4π. Each -= step removes its offset and adds a full turn
                    // of 2π, so every pass alternates between two directions π/32 apart.
                    angle3 += (MathExt.get_random_angle() / 32.0f) + (float)System.Math.PI / 32.0f;
                    difficulty.gamma_spawn_angle = angle3;
                    difficulty.m_gamma_swarm = 1;
                    difficulty = map.construct_and_add_difficulty_component(0.2f);
                    angle3 -= (MathExt.get_random_angle() / 32.0f) + (float)System.Math.PI / 32.0f - 2.0f * (float)System.Math.PI;
                    difficulty.gamma_spawn_angle = angle3;
                    difficulty.m_gamma_swarm = 1;
                }
                difficulty = map.construct_and_add_difficulty_component(0.4f);
            }
            // After the loop, difficulty is its last 0.4 component, so these reset values go onto
            // it. Adding a call between the loop and here would move them to another component.
            difficulty.m_gamma_speed = 140.0f;
            difficulty.gamma_randomness_const = 0.1f;
            difficulty.gamma_duration = 30;
            difficulty.gamma_spawn_angle = -1.0f;
            //
            // Spiral formation of Betas
            difficulty = map.construct_and_add_difficulty_component(1.0f);
            difficulty.m_beta_spawn_rate = 0.0f;
            // Four pairs: speeds 60, 90, 120 and 150 on 1.0 components and 210, 180, 150 and 120
            // on 0.5 components, each with beta swarm value 32.
            for (int p = 0; p < 4; p++)
            {
                difficulty = map.construct_and_add_difficulty_component(1.0f);
                difficulty.m_beta_speed = 60.0f + 30.0f * p;
                difficulty.m_beta_swarm = 32;
                difficulty = map.construct_and_add_difficulty_component(0.5f);
                difficulty.m_beta_speed = 210.0f - 30.0f * p;
                difficulty.m_beta_swarm = 32;
            }
            //
            // Fast wedge formation of Alphas.
            difficulty = map.construct_and_add_difficulty_component(1.0f);
            // Speed goes on the 1.0 component. The loop repeats the Gamma wedge shape, but
            // dividing the random term by 16 instead of 32 doubles the random part of each offset.
            difficulty.m_alpha_speed = 270.0f;
            for (int p = 0; p < 8; p++)
            {
                angle3 = MathExt.get_random_angle();
                difficulty.alpha_spawn_angle = angle3;
                difficulty.m_alpha_swarm = 1;
                for (int q = 0; q < 2; q++)
                {
                    difficulty = map.construct_and_add_difficulty_component(0.2f);
                    angle3 += (MathExt.get_random_angle() / 16.0f) + (float)System.Math.PI / 32.0f;
                    difficulty.alpha_spawn_angle = angle3;
                    difficulty.m_alpha_swarm = 1;
                    difficulty = map.construct_and_add_difficulty_component(0.2f);
                    angle3 -= (MathExt.get_random_angle() / 16.0f) + (float)System.Math.PI / 32.0f - 2.0f * (float)System.Math.PI;
                    difficulty.alpha_spawn_angle = angle3;
                    difficulty.m_alpha_swarm = 1;
                }
                difficulty = map.construct_and_add_difficulty_component(0.4f);
            }
            //
            // Fast slicer formation of Alphas.
            difficulty = map.construct_and_add_difficulty_component(1.0f);
            // Three passes with swarm_amount 6, 18 and 30 and speeds 240, 230 and 220. Each pass
            // makes four sweeps: swarm_amount 0.07 components stepping angle2 forward by angle3, a
            // 0.2 component, then as many steps back with a fresh angle3. That gives 8 x (6+18+30)
            // = 432 components with alpha swarm value 1.
            difficulty.m_alpha_speed = 240.0f;
            angle2 = MathExt.get_random_angle();
            swarm_amount = 6;
            swarm_speed = difficulty.m_alpha_speed;
            for (int p = 0; p < 3; p++)
            {
                // The pass speed goes onto whichever component is current at the start of the
                // pass. That is the 1.0 component before the loop, then the 1.0 component that
                // ends the previous pass.
                difficulty.m_alpha_speed = swarm_speed;
                for (int q = 0; q < 4; q++)
                {
                    // With the random term at zero the step is π/16, so six forward steps sweep
                    // 6π/16 = 3π/8.
                    angle3 = MathExt.get_random_angle() / 32.0f + (float)System.Math.PI / 16.0f;
                    for (int r = 0; r < swarm_amount; r++)
                    {
                        difficulty = map.construct_and_add_difficulty_component(0.07f);
                        angle2 += angle3;
                        difficulty.alpha_spawn_angle = angle2;
                        difficulty.m_alpha_swarm = 1;
                    }
                    difficulty = map.construct_and_add_difficulty_component(0.2f);
                    angle3 = MathExt.get_random_angle() / 32.0f + (float)System.Math.PI / 16.0f;
                    for (int r = 0; r < swarm_amount; r++)
                    {
                        difficulty = map.construct_and_add_difficulty_component(0.07f);
                        // Each back step subtracts angle3 and adds 2π, so the stored value grows
                        // by a whole turn while the direction moves back by angle3.
                        angle2 -= angle3 - 2.0f * (float)System.Math.PI;
                        difficulty.alpha_spawn_angle = angle2;
                        difficulty.m_alpha_swarm = 1;
                    }
                    difficulty = map.construct_and_add_difficulty_component(0.2f);
                }
                difficulty = map.construct_and_add_difficulty_component(1.0f);
                swarm_speed -= 10.0f;
                swarm_amount += 12;
            }
            //
            // Slow radial of Betas.
            difficulty = map.construct_and_add_difficulty_component(1.0f);
            difficulty.m_beta_spawn_rate = 0.0f;
            // Twenty passes. Each picks one random angle and makes seven bursts of three
            // components along it, at speeds 40, 110 and 180. Each burst's arguments add up to
            // 0.01 x 3 + 0.11 = 0.14, giving 20 x 7 x 3 = 420 components with beta swarm value 1.
            for (int p = 0; p < 20; p++)
            {
                angle3 = MathExt.get_random_angle();
                for (int q = 0; q < 7; q++)
                {
                    difficulty = map.construct_and_add_difficulty_component(0.01f);
                    difficulty.beta_spawn_angle = angle3;
                    difficulty.m_beta_speed = 40.0f;
                    difficulty.m_beta_swarm = 1;
                    difficulty = map.construct_and_add_difficulty_component(0.01f);
                    difficulty.beta_spawn_angle = angle3;
                    difficulty.m_beta_speed = 110.0f;
                    difficulty.m_beta_swarm = 1;
                    difficulty = map.construct_and_add_difficulty_component(0.01f);
                    difficulty.beta_spawn_angle = angle3;
                    difficulty.m_beta_speed = 180.0f;
                    difficulty.m_beta_swarm = 1;
                    difficulty = map.construct_and_add_difficulty_component(0.11f);
                }
                difficulty = map.construct_and_add_difficulty_component(0.5f);
            }
            //
            // Fast repeated radial of Betas.
            difficulty = map.construct_and_add_difficulty_component(1.0f);
            difficulty.m_beta_speed = 120.0f;
            // 141 components with argument 0.1, each with beta swarm value 1.
            for (int p = 0; p < 141; p++)
            {
                difficulty = map.construct_and_add_difficulty_component(0.1f);
                difficulty.beta_spawn_angle = (2.0f * (float)System.Math.PI) * p + p / 10.0f;
                // The angle is π + p/10, turning by 0.1 per component, so p 10 gives π + 1.
                difficulty.beta_spawn_angle = (float)System.Math.PI + p / 10.0f;
                difficulty.m_beta_swarm = 1;
            }
            //
            // Slow cross of Betas.
            difficulty = map.construct_and_add_difficulty_component(1.0f);
            difficulty.m_beta_speed = 40.0f;
            difficulty.beta_spawn_angle = 2.0f * (float)System.Math.PI;
            difficulty.beta_spawn_angle = 0.5f * (float)System.Math.PI;
            difficulty.beta_spawn_angle = (float)System.Math.PI;
            difficulty.beta_spawn_angle = 1.5f * (float)System.Math.PI;
            difficulty.m_beta_spawn_rate = 5.0f;
            //
            // Medium repeated radial of Betas.
            difficulty = map.construct_and_add_difficulty_component(10.0f);
            difficulty.m_beta_speed = 50.0f;
            difficulty.m_beta_spawn_rate = 0.0f;
            for (int p = 0; p < 20; p++)
            {
                difficulty = map.construct_and_add_difficulty_component(1.0f);
                difficulty.beta_spawn_angle = (2.0f * (float)System.Math.PI) * p - p;
                difficulty.beta_spawn_angle = (0.25f * (float)System.Math.PI) + (2.0f * (float)System.Math.PI) * p - p;
                difficulty.beta_spawn_angle = (0.5f * (float)System.Math.PI) + (2.0f * (float)System.Math.PI) * p - p;
                difficulty.beta_spawn_angle = (0.75f * (float)System.Math.PI) + (2.0f * (float)System.Math.PI) * p - p;
                difficulty.beta_spawn_angle = (1.0f * (float)System.Math.PI) + (2.0f * (float)System.Math.PI) * p - p;
                difficulty.beta_spawn_angle = (1.25f * (float)System.Math.PI) + (2.0f * (float)System.Math.PI) * p - p;
                difficulty.beta_spawn_angle = (1.5f * (float)System.Math.PI) + (2.0f * (float)System.Math.PI) * p - p;
                // With p 2 this is 1.75π + 4π - 2. The 2πp term adds whole turns, so the direction
                // is 1.75π - p, stepping back one radian per component.
                difficulty.beta_spawn_angle = (1.75f * (float)System.Math.PI) + (2.0f * (float)System.Math.PI) * p - p;
                difficulty.m_beta_swarm = 1;
            }
            //
            // End of wave.
            difficulty = map.construct_and_add_difficulty_component(1.0f);
            // Closes wave 2 by giving the alpha and beta spawn angles the same -1 value used after
            // fixed-angle formations and zeroing both spawn rates. No gamma field is set here.
            difficulty.alpha_spawn_angle = -1.0f;
            difficulty.m_alpha_spawn_rate = 0.0f;
            difficulty.beta_spawn_angle = -1.0f;
            difficulty.m_beta_spawn_rate = 0.0f;




            // ---------- ---------- ---------- ---------- ----------
            // Wave 3 - Challenge. One of each.
            // ---------- ---------- ---------- ---------- ----------
            difficulty = map.construct_and_add_difficulty_component(DEFAULT_WAVE_BUFFER);
            difficulty.m_pause_timer_until_all_enemies_are_dead = true;
            difficulty.increment_wave_number();
            // The wave 3 opening component also carries the baseline: spawn rates 1.3, 1.6 and
            // 1.1, speeds 90, 70 and 140, and score values for Alpha, Beta and Gamma.
            difficulty.gamma_randomness_const = 0.1f;
            difficulty.gamma_duration = 30;
            difficulty.m_alpha_spawn_rate = 1.3f;
            difficulty.m_beta_spawn_rate = 1.6f;
            difficulty.m_gamma_spawn_rate = 1.1f;
            difficulty.m_alpha_speed = 90.0f;
            difficulty.m_beta_speed = 70.0f;
            difficulty.m_gamma_speed = 140.0f;
            difficulty.m_alpha_score_worth = 7000.0f;
            difficulty.m_beta_score_worth = 3500.0f;
            difficulty.m_gamma_score_worth = 7000.0f;
            //
            // Spiral formation of Betas
            difficulty = map.construct_and_add_difficulty_component(10.0f);
            difficulty.m_beta_spawn_rate = 0.0f;
            difficulty = map.construct_and_add_difficulty_component(5.0f);
            // Speeds 60, 80, 100 and 120 on 1.5 components and 160, 140, 120 and 100 on 1.0
            // components, each with beta swarm value 32.
            for (int p = 0; p < 4; p++)
            {
                difficulty = map.construct_and_add_difficulty_component(1.5f);
                difficulty.m_beta_speed = 60.0f + 20.0f * p;
                difficulty.m_beta_swarm = 32;
                difficulty = map.construct_and_add_difficulty_component(1.0f);
                difficulty.m_beta_speed = 160.0f - 20.0f * p;
                difficulty.m_beta_swarm = 32;
            }
            //
            // Slow slicer of Betas.
            difficulty = map.construct_and_add_difficulty_component(5.0f);
            // Restores the baseline Beta speed of 70 and rate of 1.6 with angle -1.
            difficulty.m_beta_speed = 70.0f;
            difficulty.beta_spawn_angle = -1.0f;
            difficulty.m_beta_spawn_rate = 1.6f;
            //
            // Fast wedge formation of Alphas.
            difficulty = map.construct_and_add_difficulty_component(10.0f);
            difficulty.m_alpha_spawn_rate = 0.0f;
            difficulty = map.construct_and_add_difficulty_component(5.0f);
            difficulty.m_alpha_speed = 270.0f;
            // The same wedge as in wave 2, with five passes instead of eight. The first spawn of
            // the first pass goes on the 5.0 component.
            for (int p = 0; p < 5; p++)
            {
                angle3 = MathExt.get_random_angle();
                difficulty.alpha_spawn_angle = angle3;
                difficulty.m_alpha_swarm = 1;
                for (int q = 0; q < 2; q++)
                {
                    difficulty = map.construct_and_add_difficulty_component(0.2f);
                    angle3 += (MathExt.get_random_angle() / 16.0f) + (float)System.Math.PI / 32.0f;
                    difficulty.alpha_spawn_angle = angle3;
                    difficulty.m_alpha_swarm = 1;
                    difficulty = map.construct_and_add_difficulty_component(0.2f);
                    angle3 -= (MathExt.get_random_angle() / 16.0f) + (float)System.Math.PI / 32.0f - 2.0f * (float)System.Math.PI;
                    difficulty.alpha_spawn_angle = angle3;
                    difficulty.m_alpha_swarm = 1;
                }
                difficulty = map.construct_and_add_difficulty_component(0.4f);
            }
            // These land on the last 0.4 component of the loop.
            difficulty.m_alpha_speed = 90.0f;
            difficulty.alpha_spawn_angle = -1.0f;
            difficulty.m_alpha_spawn_rate = 1.3f;
            //
            // Slow radial of Betas.
            difficulty = map.construct_and_add_difficulty_component(10.0f);
            difficulty.m_beta_spawn_rate = 0.0f;
            difficulty = map.construct_and_add_difficulty_component(5.0f);
            // Five passes of the wave 2 radial bursts, giving 5 x 7 x 3 = 105 components with beta
            // swarm value 1.
            for (int p = 0; p < 5; p++)
            {
                angle3 = MathExt.get_random_angle();
                for (int q = 0; q < 7; q++)
                {
                    difficulty = map.construct_and_add_difficulty_component(0.01f);
                    difficulty.beta_spawn_angle = angle3;
                    difficulty.m_beta_speed = 40.0f;
                    difficulty.m_beta_swarm = 1;
                    difficulty = map.construct_and_add_difficulty_component(0.01f);
                    difficulty.beta_spawn_angle = angle3;
                    difficulty.m_beta_speed = 110.0f;
                    difficulty.m_beta_swarm = 1;
                    difficulty = map.construct_and_add_difficulty_component(0.01f);
                    difficulty.beta_spawn_angle = angle3;
                    difficulty.m_beta_speed = 180.0f;
                    difficulty.m_beta_swarm = 1;
                    difficulty = map.construct_and_add_difficulty_component(0.11f);
                }
                difficulty = map.construct_and_add_difficulty_component(0.5f);
            }
            // These land on the trailing 0.5 component of the loop's final pass.
            difficulty.m_beta_speed = 70.0f;
            difficulty.beta_spawn_angle = -1.0f;
            difficulty.m_beta_spawn_rate = 1.6f;
            //
            // Wedge of Gammas.
            difficulty = map.construct_and_add_difficulty_component(10.0f);
            difficulty.m_gamma_spawn_rate = 0.0f;
            difficulty = map.construct_and_add_difficulty_component(5.0f);
            // This Gamma wedge uses speed 280, randomness 0.6 and duration 5, and each pass ends
            // on a 0.6 component instead of 0.4.
            difficulty.m_gamma_speed = 280.0f;
            difficulty.gamma_randomness_const = 0.6f;
            difficulty.gamma_duration = 5;
            for (int p = 0; p < 8; p++)
            {
                angle3 = MathExt.get_random_angle();
                difficulty.gamma_spawn_angle = angle3;
                difficulty.m_gamma_swarm = 1;
                for (int q = 0; q < 2; q++)
                {
                    difficulty = map.construct_and_add_difficulty_component(0.2f);
                    angle3 += (MathExt.get_random_angle() / 32.0f) + (float)System.Math.PI / 32.0f;
                    difficulty.gamma_spawn_angle = angle3;
                    difficulty.m_gamma_swarm = 1;
                    difficulty = map.construct_and_add_difficulty_component(0.2f);
                    angle3 -= (MathExt.get_random_angle() / 32.0f) + (float)System.Math.PI / 32.0f - 2.0f * (float)System.Math.PI;
                    difficulty.gamma_spawn_angle = angle3;
                    difficulty.m_gamma_swarm = 1;
                }
                difficulty = map.construct_and_add_difficulty_component(0.6f);
            }
            // Set on the loop's last 0.6 component, together with a gamma spawn rate of 1.3.
            difficulty.m_gamma_speed = 140.0f;
            difficulty.gamma_randomness_const = 0.1f;
            difficulty.gamma_duration = 30;
            difficulty.gamma_spawn_angle = -1.0f;
            difficulty.m_gamma_spawn_rate = 1.3f;
            //
            // Fast repeated radial of Betas.
            difficulty = map.construct_and_add_difficulty_component(10.0f);
            difficulty.m_beta_spawn_rate = 0.0f;
            difficulty = map.construct_and_add_difficulty_component(5.0f);
            difficulty.m_beta_speed = 120.0f;
            // 69 components at π + p/10 with beta swarm value 1, following the same angle rule as
            // the 141-step run in wave 2.
            for (int p = 0; p < 69; p++)
            {
                difficulty = map.construct_and_add_difficulty_component(0.1f);
                difficulty.beta_spawn_angle = (2.0f * (float)System.Math.PI) * p + p / 10.0f;
                difficulty.beta_spawn_angle = (float)System.Math.PI + p / 10.0f;
                difficulty.m_beta_swarm = 1;
            }
            //
            // Jump back into medium speed repeated slicer of Betas.
            difficulty = map.construct_and_add_difficulty_component(0.01f);
            // Right after the radial, a 0.01 component brings Betas back to speed 70, angle -1 and
            // rate 1.6.
            difficulty.m_beta_speed = 70.0f;
            difficulty.beta_spawn_angle = -1.0f;
            difficulty.m_beta_spawn_rate = 1.6f;
            //
            // Slow slicer formation of Alphas.
            difficulty = map.construct_and_add_difficulty_component(10.0f);
            difficulty.m_alpha_spawn_rate = 0.0f;
            difficulty = map.construct_and_add_difficulty_component(5.0f);
            difficulty.m_alpha_speed = 90.0f;
            angle2 = MathExt.get_random_angle();
            // Four passes of 40 forward and 40 back steps with argument 0.1 each, at the speed of
            // 90 set above, giving 4 x 80 = 320 components. Unlike the wave 2 slicer, size and
            // speed stay the same between passes.
            swarm_amount = 40;
            for (int p = 0; p < 4; p++)
            {
                angle3 = MathExt.get_random_angle() / 32.0f + (float)System.Math.PI / 16.0f;
                for (int r = 0; r < swarm_amount; r++)
                {
                    difficulty = map.construct_and_add_difficulty_component(0.1f);
                    angle2 += angle3;
                    difficulty.alpha_spawn_angle = angle2;
                    difficulty.m_alpha_swarm = 1;
                }
                difficulty = map.construct_and_add_difficulty_component(0.2f);
                angle3 = MathExt.get_random_angle() / 32.0f + (float)System.Math.PI / 16.0f;
                for (int r = 0; r < swarm_amount; r++)
                {
                    difficulty = map.construct_and_add_difficulty_component(0.1f);
                    angle2 -= angle3 - 2.0f * (float)System.Math.PI;
                    difficulty.alpha_spawn_angle = angle2;
                    difficulty.m_alpha_swarm = 1;
                }
                difficulty = map.construct_and_add_difficulty_component(0.2f);
            }
            difficulty.m_alpha_speed = 90.0f;
            difficulty.alpha_spawn_angle = -1.0f;
            difficulty.m_alpha_spawn_rate = 1.3f;
            //
            // Slow radial formation of Betas.
            difficulty = map.construct_and_add_difficulty_component(10.0f);
            difficulty.m_beta_spawn_rate = 0.0f;
            difficulty = map.construct_and_add_difficulty_component(5.0f);
            difficulty.m_beta_speed = 50.0f;
            // Thirteen 1.0 components, each with beta swarm value 1, whose direction steps back
            // one radian per component as in the twenty-step wave 2 version.
            for (int p = 0; p < 13; p++)
            {
                difficulty = map.construct_and_add_difficulty_component(1.0f);
                difficulty.beta_spawn_angle = (2.0f * (float)System.Math.PI) * p - p;
                difficulty.beta_spawn_angle = (0.25f * (float)System.Math.PI) + (2.0f * (float)System.Math.PI) * p - p;
                difficulty.beta_spawn_angle = (0.5f * (float)System.Math.PI) + (2.0f * (float)System.Math.PI) * p - p;
                difficulty.beta_spawn_angle = (0.75f * (float)System.Math.PI) + (2.0f * (float)System.Math.PI) * p - p;
                difficulty.beta_spawn_angle = (1.0f * (float)System.Math.PI) + (2.0f * (float)System.Math.PI) * p - p;
                difficulty.beta_spawn_angle = (1.25f * (float)System.Math.PI) + (2.0f * (float)System.Math.PI) * p - p;
                difficulty.beta_spawn_angle = (1.5f * (float)System.Math.PI) + (2.0f * (float)System.Math.PI) * p - p;
                difficulty.beta_spawn_angle = (1.75f * (float)System.Math.PI) + (2.0f * (float)System.Math.PI) * p - p;
                difficulty.m_beta_swarm = 1;
            }
            //
            // Jump back into slicer of Betas.
            difficulty = map.construct_and_add_difficulty_component(0.01f);
            difficulty.m_beta_speed = 70.0f;
            difficulty.beta_spawn_angle = -1.0f;
            difficulty.m_beta_spawn_rate = 1.6f;




            // After the wave 3 formations, a 20.0 component raises the speeds to 95, 75 and 150.
            difficulty = map.construct_and_add_difficulty_component(20.0f);
            difficulty.m_alpha_speed = 95.0f;
            difficulty.m_beta_speed = 75.0f;
            difficulty.m_gamma_speed = 150.0f;

            // A 30.0 component then zeroes all three spawn rates, the last settings this method
            // makes.
            difficulty = map.construct_and_add_difficulty_component(30.0f);
            difficulty.m_alpha_spawn_rate = 0.0f;
            difficulty.m_beta_spawn_rate = 0.0f;
            difficulty.m_gamma_spawn_rate = 0.0f;
        }
    }
}
