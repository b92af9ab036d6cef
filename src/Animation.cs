/*
 * Maps character states, optionally per facing direction, to animation records, each holding a
 * start frame, an end frame, a loop flag and a per-frame duration in seconds. Collection keeps
 * every record in one flat list that set grows on demand, and get reads a record back through the
 * same index formula that set used.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace Nucleon
{
    public static class Animation
    {
        /// <summary>
        /// Both overload pairs index one shared list. State alone uses index state, while state
        /// with direction uses state times NumberOfDirections() plus direction, so the two schemes
        /// reach overlapping slots.
        /// </summary>
        public class Collection
        {
            private List<Info> animations;
            public Collection()
            {
                animations = new List<Info>();
            }
            /// <summary>
            /// Reading a slot that set has not yet reached throws, because the List indexer checks
            /// its range.
            /// </summary>
            public Info get(Character.State state)
            {
                return animations[(int)state];
            }
            /// <summary>
            /// When the slot lies past the end, the list is padded with this same Info until it
            /// reaches the slot. From an empty list, setting state 2 fills slots 0, 1 and 2 with
            /// one shared record.
            /// </summary>
            public void set(Character.State state, Info animation)
            {
                if (animations.Count > (int)state)
                    animations[(int)state] = animation;
                else
                    while (animations.Count <= (int)state)
                        animations.Add(animation);
            }
            public Info get(Character.State state, Tangible.Direction direction)
            {
                return animations[(int)state * (int)Tangible.NumberOfDirections() + (int)direction];
            }
            public void set(Character.State state, Tangible.Direction direction, Info animation)
            {
                // If NumberOfDirections() returned 4, state 2 with direction 1 would give slot
                // 2*4+1 = 9.
                int index = (int)state * (int)Tangible.NumberOfDirections() + (int)direction;
                if (animations.Count > index)
                    animations[index] = animation;
                else
                    while (animations.Count <= index)
                        animations.Add(animation);
            }
        }

        public class Info
        {
            /// <summary>
            /// Seconds per frame, used until set_frame_duration changes it.
            /// </summary>
            private const float DEFAULT_FRAME_DURATION = 0.5f;

            private float m_frame_duration;
            private uint m_start_frame;
            private uint m_end_frame;
            private bool m_loop;

            public Info(uint start_frame, uint end_frame, bool loop)
            {
                m_frame_duration = DEFAULT_FRAME_DURATION;
                m_start_frame = start_frame;
                m_end_frame = end_frame;
                m_loop = loop;
            }
            /// <summary>
            /// Compares all four fields. Equals and GetHashCode keep the base reference behaviour,
            /// so two separate records with equal fields are == but not Equals.
            /// </summary>
            public static bool operator ==(Info x, Info y)
            {
                return x.m_frame_duration == y.m_frame_duration &&
                       x.m_start_frame == y.m_start_frame &&
                       x.m_end_frame == y.m_end_frame &&
                       x.m_loop == y.m_loop;
            }
            public static bool operator !=(Info x, Info y)
            {
                return !(x == y);
            }
            public override bool Equals(object obj)
            {
                return base.Equals(obj);
            }
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
            public void set_frame_duration(float seconds)
            {
                m_frame_duration = seconds;
            }
            public float get_frame_duration()
            {
                return m_frame_duration;
            }
            public uint get_start_frame()
            {
                return m_start_frame;
            }
            public uint get_end_frame()
            {
                return m_end_frame;
            }
            public bool loops()
            {
                return m_loop;
            }
        }
    }
}
