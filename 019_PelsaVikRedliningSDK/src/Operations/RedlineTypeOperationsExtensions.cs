/*
 * Gives blocking counterparts to the RedlineTypeOperations async methods by running each through
 * Synchronously.Invoke and returning its result.
 */
using PelsaVik.Redlining.Contracts.Resources;
using PelsaVik.Services.Common.ResourceObjects;
using System;

namespace PelsaVik.Redlining.SDK.Operations
{
    public static class RedlineTypeOperationsExtensions
    {
        public static CollectionResponseResource<RedlineTypeResource> GetAll(this RedlineTypeOperations operations)
        {
            return Synchronously.Invoke(operations.GetAllAsync);
        }

        public static RedlineTypeResource Get(this RedlineTypeOperations operations, Guid id)
        {
            return Synchronously.Invoke(() => operations.GetAsync(id));
        }

        public static RedlineTypeResource Create(this RedlineTypeOperations operations, ModifyRedlineTypeParameters createParams)
        {
            return Synchronously.Invoke(() => operations.CreateAsync(createParams));
        }

        public static RedlineTypeResource Update(this RedlineTypeOperations operations, RedlineTypeResource updateResource, ModifyRedlineTypeParameters updateParams)
        {
            // Keeps the async method's rules: a resource without an Update link throws
            // ArgumentException, and one whose link has a null HRef gives null.
            return Synchronously.Invoke(() => operations.UpdateAsync(updateResource, updateParams));
        }

        public static bool Delete(this RedlineTypeOperations operations, RedlineTypeResource resource)
        {
            // False can mean either a non-success response or a Delete link without an HRef, so
            // callers cannot tell those apart.
            return Synchronously.Invoke(() => operations.DeleteAsync(resource));
        }
    }
}
