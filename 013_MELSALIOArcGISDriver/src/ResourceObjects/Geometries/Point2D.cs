/*
 * Immutable 2D point read from JSON through its constructor, since X and Y have no setters. Equals
 * compares coordinates exactly, while CompareTo orders points by distance from the origin, so
 * (3,4) and (4,3) compare as 0 yet are not equal.
 */
using System;
using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Geometries
{
    public struct Point2D : IEquatable<Point2D>, IComparable<Point2D>
    {
        [JsonConstructor]
        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        [JsonProperty("x")]
        public double X { get; }

        [JsonProperty("y")]
        public double Y { get; }

        // ReSharper disable once MemberCanBePrivate.Global
        public bool Equals(Point2D other) => X == other.X && Y == other.Y;

        /// <summary>
        /// Compares squared distances from the origin: (3,4) against (1,0) compares 25 with 1.
        /// </summary>
        public int CompareTo(Point2D other) => (X * X + Y * Y).CompareTo(other.X * other.X + other.Y * other.Y);

        public override string ToString() => $"({X},{Y})";
    }
}
