/*
 * Stores a list of integer points and converts it to and from text, writing each point as "X,Y"
 * and joining points with '@'. For example, points (1,2) and (3,4) serialize to "1,2@3,4", and
 * passing that string to the string constructor rebuilds the same two points.
 */
using System.Collections.Generic;
using System.Text;
using Briteza.DataStructures;
using SQLite.Net;

namespace Snap.Core.EntityModel
{
    public class VertexSet : ISerializable<string>
    {
        private readonly List<BritezaPoint> _verticies = new List<BritezaPoint>();

        public VertexSet()
        {
        }

        public VertexSet(List<BritezaPoint> verticies)
        {
            // The caller's list becomes the backing store itself, so later changes made through
            // either reference show in both.
            _verticies = verticies;
        }

        /// <summary>
        /// Creates a new instance of this class using serialized data
        /// </summary>
        public VertexSet(string data)
        {
            // An empty string gives an empty set, which is also what Serialize writes when there
            // are no points.
            if (data.Length == 0)
                return;

            string[] points = data.Split('@');
            foreach (var point in points)
            {
                var vert = point.Split(',');
                int x = System.Convert.ToInt32(vert[0]);
                int y = System.Convert.ToInt32(vert[1]);
                _verticies.Add(new BritezaPoint(x, y));
            }
        }

        public string Serialize()
        {
            StringBuilder data = new StringBuilder();

            for (int x = 0; x < _verticies.Count; x++)
            {
                var current = _verticies[x];
                data.Append($"{current.X},{current.Y}");
                // The separator goes only between points, so there is never a trailing '@'.
                if (x < (_verticies.Count - 1))
                {
                    data.Append("@");
                }
            }

            return data.ToString();
        }
    }
}
