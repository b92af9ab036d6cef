/*
 * A circular collision solid with a radius and an inherited origin. It reports itself as a circle
 * so CollisionSolid's static tests can cast to it, and its boundary flag changes how overlap is
 * measured.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace Nucleon
{
    public class Circle : CollisionSolid
    {
        public Circle(float radius, Vector3 origin)
        {
            m_radius = radius;
            m_origin = origin;
        }
        public Circle(float radius, Vector3 origin, bool is_boundary) : this(radius, origin)
        {
            m_is_boundary = is_boundary;
        }

        public override CollisionSolid copy()
        {
            return new Circle(m_radius, m_origin, m_is_boundary);
        }
        public float get_radius()
        {
            return m_radius;
        }
        public bool is_boundary()
        {
            return m_is_boundary;
        }
        public override bool is_circle()
        {
            return true;
        }

        private float m_radius;
        /// <summary>
        /// Stays false when the two-argument constructor is used; copy carries it over.
        /// </summary>
        private bool m_is_boundary;
    }
}
