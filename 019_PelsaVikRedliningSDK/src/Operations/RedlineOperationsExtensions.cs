/*
 * Gives blocking counterparts to the async RedlineOperations calls, so callers without async code
 * can list, fetch, create and delete redlines and read or add their transactions. Each method
 * hands a task-producing delegate to Synchronously.Invoke and returns its result unchanged, so
 * results and parameter rules match the async method it wraps.
 */
using System;
using PelsaVik.Redlining.Contracts.Parameters;
using PelsaVik.Redlining.Contracts.Resources;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Redlining.SDK.Operations
{
    public static class RedlineOperationsExtensions
    {
        public static CollectionResponseResource<RedlineResource> GetAll(this RedlineOperations operations)
        {
            // GetAllAsync takes no arguments, so the method group itself serves as the delegate,
            // with no lambda needed.
            return Synchronously.Invoke(operations.GetAllAsync);
        }

        public static RedlineResource Get(this RedlineOperations operations,
                                               Guid redlineId)
        {
            // The lambda captures redlineId and starts GetAsync only when Synchronously.Invoke
            // calls it.
            return Synchronously.Invoke(() => operations.GetAsync(redlineId));
        }

        public static RedlineResource Create(this RedlineOperations operations, CreateRedlineParameters parameters)
        {
            return Synchronously.Invoke(() => operations.CreateAsync(parameters));
        }

        public static bool Delete(this RedlineOperations operations, RedlineResource resource)
        {
            // The bool comes unchanged from DeleteAsync.
            return Synchronously.Invoke(() => operations.DeleteAsync(resource));
        }

        public static CollectionResponseResource<RedlineTransactionResource> GetTransactions(
            this RedlineOperations operations,
            Guid redlineId)
        {
            return Synchronously.Invoke(() => operations.GetTransactionsAsync(redlineId));
        }
        
        /// <summary>
        /// This overload takes a loaded redline resource instead of its id and forwards it to the
        /// matching GetTransactionsAsync overload.
        /// </summary>
        public static CollectionResponseResource<RedlineTransactionResource> GetTransactions(
            this RedlineOperations operations,
            RedlineResource resource)
        {
            return Synchronously.Invoke(() => operations.GetTransactionsAsync(resource));
        }

        public static RedlineTransactionResource GetTransaction(this RedlineOperations operations, Guid redlineId, Guid transactionId)
        {
            // Both ids are needed: transactionId picks a transaction inside the redline given by
            // redlineId.
            return Synchronously.Invoke(() => operations.GetTransactionAsync(redlineId, transactionId));
        }

        public static RedlineTransactionResource CreateTransaction(this RedlineOperations operations,
                                                                        Guid redlineId,
                                                                        CreateRedlineTransactionParameters parameters)
        {
            return Synchronously.Invoke(() => operations.CreateTransactionAsync(redlineId, parameters));
        }
    }
}
