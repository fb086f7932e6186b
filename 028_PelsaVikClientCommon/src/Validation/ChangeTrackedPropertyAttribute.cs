using System;

namespace PelsaVik.Client.Common.Validation
{
    /// <summary>
    /// Marks a property whose value counts for <see cref="ValidationWithChangeTracking{T}.HasChanges"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ChangeTrackedPropertyAttribute : Attribute
    {
    }
}
