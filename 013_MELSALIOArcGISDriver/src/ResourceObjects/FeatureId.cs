using System;
using System.Diagnostics;
using MELSALIO.ArcGIS.Driver.Converters;
using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    /// <summary>
    /// A generic wrapper for either an int or Guid object id
    /// </summary>
    [JsonConverter(typeof(FeatureIdConverter))]
    public abstract class FeatureId : IEquatable<FeatureId>
    {
        /// <summary>
        /// The ObjectId int value for this <see cref="FeatureId"/> or
        /// the GlobalId Guid value
        /// </summary>
        /// <param name="f">Operation if this is an object id</param>
        /// <param name="g">Operation if this is a global id</param>
        public abstract T Match<T>(Func<int, T> f, Func<Guid, T> g);
        
        /// <summary>
        /// The private constructor means only the nested ObjectId and GlobalId can derive from this
        /// class. Every Match call therefore runs exactly one of its two functions.
        /// </summary>
        private FeatureId() { }

        /// <summary>
        /// Use this <see cref="FeatureId"/> as a void type of Object id
        /// identifier or Global id identifier
        /// </summary>
        /// <param name="f">Execute with ObjectId int</param>
        /// <param name="g">Execute with GlobalId Guid</param>
        public void Match(Action<int> f, Action<Guid> g)
        {
            // Each action is wrapped as a Func that returns null so it can go through the generic
            // Match. A null action is skipped instead of throwing.
            Match(VoidFunc(f), VoidFunc(g));
        }

        /// <summary>
        /// Create a new <see cref="Func{T,TResult}"/> object that
        /// lifts out an <see cref="T"/> object type value. The
        /// value will be treated as a <see cref="Action{T}"/> and
        /// <see cref="o:TResult"/> will be an <see cref="Object"/>
        /// that is always <c>null</c>.
        /// </summary>
        /// <typeparam name="T">Input action</typeparam>
        private static Func<T,object> VoidFunc<T>(Action<T> action)
        {
            // Wrap up the match action as a Func
            // that returns null
            return t =>
            {
                // If the action  is not null, call it
                action?.Invoke(t);

                // Return null, no matter what
                return null;
            };
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:SE.ArcGIS.Driver.ResourceObjects.FeatureId" /> is equal to the current <see cref="T:System.Object" />.
        /// </summary>
        /// <param name="other">The <see cref="T:SE.ArcGIS.Driver.ResourceObjects.FeatureId" /> to compare with the current object.</param>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        public bool Equals(FeatureId other)
        {
            // This check must come before other.Match, which would throw on a null reference.
            if (other == null)
            {
                return false;
            }

            // Two ids are equal only when they are the same kind and hold the same value. An
            // ObjectId and a GlobalId are never equal.
            return Match(xo => other.Match(yo => xo == yo, yg => false), 
                xg => other.Match(yo => false, yg => xg == yg));
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object. </param>
        /// <returns>true if the specified object  is equal to the current object; otherwise, false.</returns>
        /// <filterpriority>2</filterpriority>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // A reference match returns true without running the Match lambdas.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An object that is not a FeatureId becomes null here and compares unequal.
            var other = obj as FeatureId;
            return other != null && Equals(other);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>A hash code for the current <see cref="T:System.Object"/>.</returns>
        /// <filterpriority>2</filterpriority>
        public override int GetHashCode()
        {
            // An ObjectId hashes to its own int, so 42 hashes to 42. A GlobalId uses the Guid
            // hash. The two kinds may share a hash code, but Equals still tells them apart.
            return Match(o => o, g => g.GetHashCode());
        }
        
        /// <summary>
        /// Create a new <see cref="FeatureId.ObjectId"/> value type object
        /// with the input ObjectId integer
        /// </summary>
        public static FeatureId Create(int objectId)
        {
            return new ObjectId(objectId);
        }

        /// <summary>
        /// Create a new <see cref="FeatureId.GlobalId"/> value type object
        /// with the input GlobalId Guid
        /// </summary>
        /// <remarks>This is not to be confused with a UUID-generated RFC-conformat unique
        /// string. Certain databases, such as File Geodatabase, do use this format,
        /// but this is a Guid object and will serialize to a GUID</remarks>
        public static FeatureId Create(Guid globalId)
        {
            return new GlobalId(globalId);
        }

        /// <summary>
        /// Create a copy or convert the input <see cref="FeatureId"/>
        /// to either an ObjectId or GlobalId value type object
        /// </summary>
        public static FeatureId Create(FeatureId featureId)
        {
            // The method group Create binds to Create(int) for an ObjectId and to Create(Guid) for
            // a GlobalId. The result is a new instance of the same kind and value. A null
            // featureId throws NullReferenceException.
            return featureId.Match(Create, Create);
        }

        /// <summary>
        /// A value type implementation of the <see cref="FeatureId"/> object.
        /// Wraps up an <see cref="Int32"/> that will be serialized as an ObjectId
        /// int value
        /// </summary>
        [DebuggerDisplay("ObjectId = {Value}")]
        public sealed class ObjectId : FeatureId
        {
            /// <summary>
            /// The value for this ObjectId
            /// </summary>
            public int Value { get; }

            /// <summary>
            ///  Create an ObjectId with this value
            /// </summary>
            public ObjectId(int value)
            {
                Value = value;
            }

            /// <summary>
            /// The ObjectId int value for this <see cref="FeatureId.ObjectId"/>
            /// </summary>
            /// <param name="f">Operation if this is an object id</param>
            /// <param name="g">Operation if this is a global id</param>
            public override T Match<T>(Func<int, T> f, Func<Guid, T> g)
            {
                // Only f is called here, so g is never invoked and may be null.
                return f(Value);
            }

            /// <summary>
            /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
            /// </summary>
            /// <returns>
            /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
            /// </returns>
            /// <filterpriority>2</filterpriority>
            public override string ToString()
            {
                return Value.ToString();
            }
        }

        /// <summary>
        /// A value type implementation of the <see cref="FeatureId"/> object.
        /// Wraps up a <see cref="Guid"/> that will be serialized as a GlobalId
        /// </summary>
        [DebuggerDisplay("GlobalId = {Value}")]
        public sealed class GlobalId : FeatureId
        {
            /// <summary>
            /// The value for this GlobalId
            /// </summary>
            public Guid Value { get; }

            /// <summary>
            ///  Create a GlobalId with this value
            /// </summary>
            public GlobalId(Guid value)
            {
                Value = value;
            }

            /// <summary>
            /// The GlobalId Guid value for this <see cref="FeatureId.GlobalId"/>
            /// </summary>
            /// <param name="f">Operation if this is an object id</param>
            /// <param name="g">Operation if this is a global id</param>
            public override T Match<T>(Func<int, T> f, Func<Guid, T> g)
            {
                // Only g is called here, so f is never invoked and may be null.
                return g(Value);
            }

            /// <summary>
            /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
            /// </summary>
            /// <returns>
            /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
            /// </returns>
            /// <filterpriority>2</filterpriority>
            public override string ToString()
            {
                // "D" gives 32 hex digits in hyphenated 8-4-4-4-12 groups with no braces.
                return Value.ToString("D");
            }
        }
    }
}
