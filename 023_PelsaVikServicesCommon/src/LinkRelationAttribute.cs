/*
 * Lets a method carry a relation string, set at construction and stored in Relation.
 */
using System;

namespace PelsaVik.Services.Common
{
    [System.AttributeUsage(AttributeTargets.Method)]
    public class LinkRelationAttribute : Attribute
    {
        public string Relation { get; set; }
        public LinkRelationAttribute(string relation)
        {
            Relation = relation;
        }
    }
}
