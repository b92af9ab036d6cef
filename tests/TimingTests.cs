/*
 * Drives a fresh character, action series or push-back task with fixed-length frames and checks
 * how long each runs. Handlers keep being called while they return themselves, timed actions stop
 * once their time is used and pass the frame's leftover on, a delay holds back a copied series,
 * and a push-back either reaches its full size or stops when its time runs out.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;

namespace Nucleon.Tests
{
    /// <summary>
    /// How long actions and tasks run, through a character as the game drives them.
    /// </summary>
    public class TimingTests
    {
        /// <summary>
        /// Only the elapsed span carries the frame length; total game time stays at zero.
        /// </summary>
        private static GameTime frame(float seconds)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));
        }

        [Fact]
        public void An_action_without_a_duration_runs_frame_after_frame_until_its_handler_completes()
        {
            Character character = Character.construct();
            int calls = 0;
            Action.Function handler = null;
            handler = (c, call_state, elapsed_time, info) =>
            {
                // Running, as the move handlers leave it: a character with no texture keeps its frame.
                info.set_successfully_executed(c);
                c.set_animation_state(Character.State.Running);
                // Returning the same handler keeps the action alive; the fifth call returns
                // Action.Complete, so the remaining frames add no calls and the count stays at 5.
                return ++calls < 5 ? handler : Action.Complete;
            };
            character.execute_action(new Action.Info(handler));
            for (int i = 0; i < 10; i++)
            {
                character.update_actions(frame(1f / 60));
            }
            Assert.Equal(5, calls);
        }

        [Fact]
        public void A_timed_action_stops_when_its_time_is_used_and_hands_the_rest_of_the_frame_on()
        {
            Character character = Character.construct();
            List<float> timed_frames = new List<float>(), next_frames = new List<float>();
            Action.Function timed = null, next = null;
            timed = (c, call_state, elapsed_time, info) => { info.set_successfully_executed(c); timed_frames.Add(elapsed_time); return timed; };
            next = (c, call_state, elapsed_time, info) => { info.set_successfully_executed(c); next_frames.Add(elapsed_time); return next; };
            Action.Series series = new Action.Series();
            // The assertions treat 0.25 as this action's time: at 0.1 per frame it gets 0.1, 0.1,
            // then only the remaining 0.05, and the other 0.05 of that third frame goes to the
            // next action.
            series.add(new Action.Info(timed, 1f, 0f, 0.25f));
            series.add(new Action.Info(next));
            series.execute(character, Action.CallState.NEW);
            for (int i = 0; i < 3; i++)
            {
                series.Update(frame(0.1f), character);
            }
            Assert.Equal(3, timed_frames.Count);
            Assert.Equal(0.05f, timed_frames[2], 4);
            Assert.Equal(0.05f, Assert.Single(next_frames), 4);
        }

        [Fact]
        public void A_copied_series_waits_out_the_delay_before_its_timed_action()
        {
            Character character = Character.construct();
            List<float> timed_frames = new List<float>();
            Action.Function timed = null;
            timed = (c, call_state, elapsed_time, info) => { info.set_successfully_executed(c); timed_frames.Add(elapsed_time); return timed; };
            Action.Series series = new Action.Series();
            // The test expects the leading 0.2 to delay the first call: the 0.1 frame makes no
            // call, and after the 0.15 frame the total of 0.25 is 0.05 past the delay, which is
            // the elapsed time the handler gets.
            series.add(new Action.Info(0.2f, 0f, 0f, timed, 1f, 0f, 0.25f, Character.State.Nothing, new CollisionVolume(), 0f, 0f));
            // The copy is what runs, so the delay must survive copying.
            Action.Series copy = series.copy();
            copy.execute(character, Action.CallState.NEW);
            copy.Update(frame(0.1f), character);
            Assert.Empty(timed_frames);
            copy.Update(frame(0.15f), character);
            Assert.Equal(0.05f, Assert.Single(timed_frames), 4);
        }

        [Fact]
        public void A_series_run_again_checks_its_start_rules_afresh()
        {
            Character character = Character.construct();
            bool allowed = true;
            int next_calls = 0;
            // The head completes at once either way; only whether it marks itself executed decides
            // if the series goes on to the next action.
            Action.Function head = (c, call_state, elapsed_time, info) => { if (allowed) info.set_successfully_executed(c); return Action.Complete; };
            Action.Function next = (c, call_state, elapsed_time, info) => { info.set_successfully_executed(c); c.set_animation_state(Character.State.Running); next_calls++; return Action.Complete; };
            Action.Series series = new Action.Series();
            series.add(new Action.Info(head));
            series.add(new Action.Info(next));
            series.execute(character, Action.CallState.NEW);
            series.Update(frame(1f / 60), character);
            Assert.Equal(1, next_calls);

            // The head's start rules now fail, so the rest of the series is cancelled.
            allowed = false;
            // Executing the same series object again must check the head anew rather than reuse
            // its earlier success.
            series.execute(character, Action.CallState.NEW);
            series.Update(frame(1f / 60), character);
            Assert.Equal(1, next_calls);
            Assert.True(series.is_done_executing());
        }

        [Fact]
        public void A_push_back_moves_the_character_by_its_whole_magnitude_over_several_frames()
        {
            Character character = Character.construct();
            Task.Info push = new Task.Info(Task.gradual_push_back, Vector3.UnitX, 100f);
            character.add_task(push);
            // Seven frames of 1/60 are not enough to finish the push but ten are, and by then all
            // 100 units along X are applied.
            for (int i = 0; i < 7; i++)
            {
                character.update_tasks(frame(1f / 60));
            }
            Assert.False(push.is_done_executing());
            for (int i = 0; i < 3; i++)
            {
                character.update_tasks(frame(1f / 60));
            }
            Assert.True(push.is_done_executing());
            Assert.Equal(100f, character.get_position_x(), 3);
        }

        [Fact]
        public void A_timed_task_stops_when_its_time_is_used()
        {
            Character character = Character.construct();
            // Here 0.05 is the push's time; at 0.02 per frame it runs out in the third frame,
            // after 0.02, 0.02 and 0.01.
            Task.Info push = new Task.Info(Task.gradual_push_back, Vector3.UnitX, 0.05f, 1000f);
            character.add_task(push);
            for (int i = 0; i < 10; i++)
            {
                character.update_tasks(frame(0.02f));
            }
            Assert.True(push.is_done_executing());
            // The expected position is 800 times the 0.05 seconds used, 40 units, not the full
            // 1000.
            Assert.Equal(800f * 0.05f, character.get_position_x(), 3);
        }
    }
}
