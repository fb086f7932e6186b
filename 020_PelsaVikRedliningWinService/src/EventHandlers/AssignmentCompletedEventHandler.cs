/*
 * Reacts to a completed assignment by fetching it and branching on its type. For a completed field
 * assignment, the associated redline is written to its feature service, and then a follow-up
 * enterprise assignment is created that points back to the field assignment as its parent. For a
 * completed enterprise assignment, the redline's features are deleted from the feature service,
 * and then the parent field assignment is closed. Assignments of any other type are ignored, and
 * one that cannot be found only produces a warning in the log.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.Logging;
using Nimbus.Handlers;
using MELSALIO.ArcGIS.Driver;
using MELSALIO.ArcGIS.Driver.FeatureService;
using PelsaVik.Redlining.Messages.Events;
using PelsaVik.Redlining.Contracts.Parameters;
using PelsaVik.Redlining.Contracts.Resources;
using PelsaVik.Redlining.SDK;
using PelsaVik.Redlining.WinService.Editing;
using PelsaVik.Redlining.WinService.Extensions;
using PelsaVik.Services.Common.SDK.Extensions;
using MELSALIO.Nimbus.Contrib.Extensions;

namespace PelsaVik.Redlining.WinService.EventHandlers
{
    public class AssignmentCompletedEventHandler : IHandleCompetingEvent<AssignmentCompletedEvent>, ILongRunningTask
    {
        private readonly ILog _log;
        private readonly RedliningServiceClient _rsc;
        private readonly ArcGisClient _arcgis;
       
        /// <summary>
        /// Always true; nothing in this class sets it otherwise.
        /// </summary>
        public bool IsAlive { get; } = true;

        public AssignmentCompletedEventHandler(ILog log, RedliningServiceClient rsc, ArcGisClient arcgis)
        {
            _log = log;
            _rsc = rsc;
            _arcgis = arcgis;
        }

        public async Task Handle(AssignmentCompletedEvent @event)
        {
            _log.Handling(@event);

            _log.Debug($"Get assignment {@event.AssignmentId}");
            // A null result means no such assignment; Handle then only logs a warning.
            var assignment = await _rsc.Assignments.GetAsync(@event.AssignmentId);

            if (assignment != null)
            {
                // Both steps are awaited in order, so if writing the redline throws, no follow-up
                // enterprise assignment is created.
                if (IsFieldAssignment(assignment))
                {
                    await WriteAssociatedRedlineToFeatureServiceAsync(assignment);

                    await CreateFollowupEnterpriseAssignmentAsync(assignment);
                }
                else if (IsEnterpriseAssignment(assignment))
                {
                    // The delete runs before the parent is closed, so a delete that throws leaves
                    // the parent field assignment open.
                    await DeleteAssociatedRedlineFromFeatureServiceAsync(assignment);
                    await CloseParentFieldAssignmentAsync(assignment);
                }
            }
            else
            {
                _log.Warn($"Assignment {@event.AssignmentId} not found");
            }
        }

        private async Task WriteAssociatedRedlineToFeatureServiceAsync(AssignmentResource fieldAssignment)
        {
            AssertIsFieldAssignment(fieldAssignment);

            var redlineId = fieldAssignment.AssociatedRedline;

            // If the assignment has an associated redline:
            // Write the associated redline to the feature service.
            if (redlineId != Guid.Empty)
            {
                // A new writer is built on every call from the handler's log and clients.
                var transactionWriter = new RedlineTransactionWriter(_log, _arcgis, _rsc);
                _log.Debug($"Write field assignment {fieldAssignment.Id} redline {redlineId} to feature service");
                await transactionWriter.ApplyEditsAsync(redlineId);
            }
            else
            {
                _log.Info("Assignment does not have an associated redline");
            }
        }

        private async Task CreateFollowupEnterpriseAssignmentAsync(AssignmentResource fieldAssignment)
        {
            AssertIsFieldAssignment(fieldAssignment);

            // The local time is used for the title only. When CompletedOn is null, the date part
            // is empty and the title ends in ": ".
            DateTime? localCompletedDate = fieldAssignment.CompletedOn?.LocalDateTime;

            // Create a new enterprise assignment that is associated with the completed field assignment as the parent.
            var createParams = new CreateAssignmentParameters
            {
                AssignmentType = "EnterpriseAssignment",
                Title = $"{fieldAssignment.CompletedBy}: {localCompletedDate}",
                DueOn = fieldAssignment.DueOn,
                Instructions = fieldAssignment.Instructions,
                AssociatedRedline = fieldAssignment.AssociatedRedline,
                Parent = new ParentAssignmentResource { HRef = fieldAssignment.HRef },
            };

            // The Parent link is the field assignment's HRef, which
            // CloseParentFieldAssignmentAsync later follows to find the parent and close it.
            var enterpriseAssignment = await _rsc.Assignments.CreateAsync(createParams);

            _log.DebugFormat($"Created follow-up EnterpriseAssignment {enterpriseAssignment.Id}");
        }

        private async Task DeleteAssociatedRedlineFromFeatureServiceAsync(AssignmentResource enterpriseAssignment)
        {
            AssertIsEnterpriseAssignment(enterpriseAssignment);

            var redlineId = enterpriseAssignment.AssociatedRedline;

            // If the assignment has an associated redline:
            // Delete the associated redline from the feature service. Log a warning if the feature service URI is not
            // configured.
            if (redlineId != Guid.Empty)
            {
                // A missing redline, or one without a FeatureServiceUri, is logged and the delete
                // is skipped, but Handle still goes on to close the parent.
                var uRedline = await _rsc.Redlines.GetAsync(redlineId);

                if (uRedline != null)
                {
                    if (uRedline.FeatureServiceUri != null)
                    {
                        var uFeatureService = uRedline.FeatureServiceUri;

                        // Builds, for example, RedlineId='{0F8FAD5B-D9CB-469F-A165-70867728950E}',
                        // which is the same braced upper-case form that LayerEditCollection writes
                        // for GUID fields.
                        var whereClause = $"RedlineId='{redlineId.ToString("B").ToUpperInvariant()}'";

                        var getServiceInfoResponse = await _arcgis.FeatureService.GetServiceInfoAsync(uFeatureService);

                        // The delete runs against every layer with a RedlineId field (the layers
                        // the redline's adds are tagged on), since the redline's features may be
                        // spread across several layers.
                        foreach (var layer in getServiceInfoResponse.Layers)
                        {
                            // The full definition of each layer is fetched to check for the field,
                            // which costs one extra request per layer.
                            if (!(await _arcgis.FeatureService.GetLayerAsync(uFeatureService, layer.Id)).ContainsField("RedlineId"))
                            {
                                continue;
                            }

                            _log.Debug($"Delete redline {redlineId} from layer {layer.Id}");
                            await _arcgis.FeatureService.DeleteFeaturesAsync(
                                uFeatureService,
                                layer.Id,
                                req => req.Where(whereClause));
                        }
                    }
                    else
                    {
                        _log.Warn($"Redline {redlineId} FeatureServiceUri is not specified");
                    }
                }
                else
                {
                    _log.Warn($"Redline {redlineId} not found");
                }
            }
            else
            {
                _log.Info("Assignment does not have an associated redline");
            }
        }

        private async Task CloseParentFieldAssignmentAsync(AssignmentResource enterpriseAssignment)
        {
            AssertIsEnterpriseAssignment(enterpriseAssignment);

            var parentAssignmentResource = enterpriseAssignment.Parent;
            if (parentAssignmentResource != null)
            {
                // The parent is read through its HRef rather than by id. It is closed only if it
                // is a field assignment; otherwise nothing happens and nothing is logged.
                var parentAssignment = await _rsc.Client.GetAsync(parentAssignmentResource.HRef)
                    .ReadContentAsync<AssignmentResource>();

                if (IsFieldAssignment(parentAssignment))
                {
                    await _rsc.Assignments.CloseAsync(parentAssignment);
                    _log.DebugFormat($"Closed the status of the parent FieldAssignment: {parentAssignment.Id}");
                }
            }
            else
            {
                // Logged but not thrown, so Handle completes normally.
                _log.ErrorFormat($"Enterprise Assignment {enterpriseAssignment.Id} does not have a parent assignment");
            }
        }

        /// <summary>
        /// The type name is matched case-insensitively. A null assignment or an empty type counts
        /// as neither kind, so it falls through both branches of Handle.
        /// </summary>
        private static bool IsFieldAssignment(AssignmentResource assignment)
        {
            return !string.IsNullOrEmpty(assignment?.AssignmentType) &&
                 assignment.AssignmentType.Equals("FieldAssignment", StringComparison.InvariantCultureIgnoreCase);
        }

        private static void AssertIsFieldAssignment(AssignmentResource assignment)
        {
        }

        private static bool IsEnterpriseAssignment(AssignmentResource assignment)
        {
            return !string.IsNullOrEmpty(assignment?.AssignmentType) && 
                   assignment.AssignmentType.Equals("EnterpriseAssignment", StringComparison.InvariantCultureIgnoreCase);
        }

        private static void AssertIsEnterpriseAssignment(AssignmentResource assignment)
        {
        }
    }
}
