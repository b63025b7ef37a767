/*
 * Rebuilds a dictionary of typed records by replaying create, update and delete rows read from a
 * worksheet. SetDataRecordsFromWorksheetData gathers each user's rows through
 * StorageSheetUserHelper. ProcessUnorderedOperations collapses them to at most one operation per
 * id and orders them by timestamp. ProcessOperation then applies each one to the dictionary,
 * deserializing the JSON payloads. The dictionary is passed in by the caller and changed in place,
 * so the caller sees every applied change. DataRecordsLastUpdated keeps the newest accepted
 * timestamp per id across calls, so a later batch cannot roll a record back with older creates or
 * updates.
 */
using IxdeLia.Domain.Enums;
using IxdeLia.Domain.Models.DataStorage;
using IxdeLia.Serialization.Json;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxdeLia.Storage.Sheets
{
    public class OperationsProcessor<T>
    {
        private readonly ILog logger;
        private readonly JsonConverter jsonConverter;
        private readonly string entityName;
        /// <summary>
        /// Shared with the caller: Create adds, Update replaces and Delete removes entries here
        /// directly.
        /// </summary>
        private readonly Dictionary<Guid, T> dataRecords;

        /// <summary>
        /// Newest accepted timestamp per record id, read and written only through
        /// OperationIsValid's check, so direct ProcessOperation calls bypass it; entries persist
        /// between calls and are never removed, not even on delete.
        /// </summary>
        public readonly Dictionary<Guid, long> DataRecordsLastUpdated = new Dictionary<Guid, long>();

        public OperationsProcessor(
            ILog logger,
            JsonConverter jsonConverter,
            string entityName,
            Dictionary<Guid, T> dataRecords)
        {
            this.logger = logger;
            this.jsonConverter = jsonConverter;
            this.entityName = entityName;
            this.dataRecords = dataRecords;
        }

        public List<ProcessedOperation<T>> SetDataRecordsFromWorksheetData(
            List<User> allUsers,
            object[,] worksheetData,
            ref bool gaveRowWarning)
        {
            var processedOperations = new List<ProcessedOperation<T>>();
            // A null sheet yields an empty list and leaves dataRecords untouched.
            if (worksheetData == null)
            {
                return processedOperations;
            }

            var unOrderedOperations = new List<Operation>();

            foreach (var user in allUsers)
            {
                // Row 1 holds the user headers, so operation rows are read from row 2;
                // lastRowWithinBounds turns false when the user's revision count points past the
                // sheet's last row.
                var userOperations = StorageSheetUserHelper.GetOperationsForUser(user, worksheetData, 2, out var lastRowWithinBounds);
                unOrderedOperations.AddRange(userOperations);

                // gaveRowWarning is passed by ref so the caller can keep it across calls and log
                // the misalignment warning once in total, not once per user or per load.
                if (!lastRowWithinBounds && !gaveRowWarning)
                {
                    gaveRowWarning = true;
                    logger?.Warn($"OperationsProcessor[{ entityName }]: Revision column not aligned with number of rows in sheet. Sheet could be corrupted.");
                }
            }

            processedOperations = ProcessUnorderedOperations(unOrderedOperations);

            return processedOperations;
        }

        public List<ProcessedOperation<T>> ProcessUnorderedOperations(IEnumerable<Operation> operations)
        {
            // The input is materialized once so the create query and the update/delete query
            // enumerate the same list, whatever order it came in.
            var sheetOperations = operations.ToList();
            var createOperations = sheetOperations
                .Where(x => x.Type == OperationType.Create);
            // Updates and deletes are reduced to one per id: the one whose Type sorts highest in
            // the enum's numeric order, with ties broken by the latest TimeStamp. Example: an
            // Update at 5 and an Update at 9 for the same id keep only the Update at 9.
            var sheetOperationsDedup = sheetOperations
                .Where(x => x.Type == OperationType.Update || x.Type == OperationType.Delete)
                .GroupBy(op => op.Id)
                .Select(group => group.OrderByDescending(op => op.Type).ThenByDescending(op => op.TimeStamp).First())
            .ToList();

            var sheetOperationIds = new HashSet<Guid>(sheetOperationsDedup
                .Select(operation => operation.Id));
            // Each create is merged into the reduced set. If its id has an update, that update
            // object itself is turned into the create, carrying the latest data. If it has a
            // delete, both vanish and the record is never created. Example: Create at 1, Update at
            // 5 and Update at 9 become one Create at 9 with the data written at 9.
            foreach (var createOperation in createOperations)
            {
                if (sheetOperationIds.Contains(createOperation.Id))
                {
                    var correspondingOperation = sheetOperationsDedup.FirstOrDefault(operation => operation.Id == createOperation.Id);
                    if (correspondingOperation != null)
                    {
                        if (correspondingOperation.Type == OperationType.Update)
                        {
                            correspondingOperation.Type = OperationType.Create;
                        }
                        else if (correspondingOperation.Type == OperationType.Delete)
                        {
                            sheetOperationsDedup.Remove(correspondingOperation);
                            sheetOperationIds.Remove(correspondingOperation.Id);
                        }
                    }
                }
                else
                {
                    // A create with no matching update or delete is kept as is; a second create
                    // for the same id then finds this one, matches neither branch and is dropped,
                    // so the first create in input order wins.
                    sheetOperationIds.Add(createOperation.Id);
                    sheetOperationsDedup.Add(createOperation);
                }
            }

            // Each id now appears once, so OperationIsValid can only reject an operation against a
            // timestamp stored by an earlier call.
            var sortedSheetOperations = sheetOperationsDedup.OrderBy(x => x.TimeStamp).ToList();

            var parsedOperations = new List<ProcessedOperation<T>>();
            foreach (var operation in sortedSheetOperations)
            {
                // Rejected operations, and those ProcessOperation refuses, are left out of the
                // result; a refused operation that passed the check has still had its timestamp
                // recorded.
                if (OperationIsValid(operation))
                {
                    var parsedOperation = ProcessOperation(operation);
                    if (parsedOperation != null)
                    {
                        parsedOperations.Add(parsedOperation);
                    }
                }
            }

            return parsedOperations;
        }

        /// <summary>
        /// Applies one operation to dataRecords without any timestamp check and returns what
        /// changed, or returns null after logging a warning when the operation does not fit the
        /// current state or has an unknown type.
        /// </summary>
        public ProcessedOperation<T> ProcessOperation(Operation operation)
        {
            ProcessedOperation<T> processedOperation = null;
            switch (operation.Type)
            {
                case OperationType.Create:
                    // A create for an id already present is rejected rather than overwriting the
                    // existing record.
                    if (dataRecords.ContainsKey(operation.Id))
                    {
                        logger?.Warn($"Invalid Create Operation at timestamp '{operation.TimeStamp}' with id: {operation.Id} and data : {operation.Data}");
                    }
                    else
                    {
                        // Data is deserialized as JSON with the injected converter before the
                        // record is stored.
                        var record = JsonSerializerWrapper.DeserializeObject<T>(operation.Data, jsonConverter);
                        dataRecords.Add(operation.Id, record);

                        processedOperation = new ProcessedOperation<T>
                        {
                            Type = OperationType.Create,
                            Id = operation.Id,
                            DataRecord = record,
                            TimeStamp = operation.TimeStamp
                        };
                    }
                    break;
                case OperationType.Update:
                    if (!dataRecords.ContainsKey(operation.Id))
                    {
                        logger?.Warn($"Invalid Update Operation at timestamp '{operation.TimeStamp}' with id: {operation.Id} and data : {operation.Data}");
                    }
                    else
                    {
                        // An update replaces the whole record with the deserialized payload;
                        // nothing is merged field by field.
                        var record = JsonSerializerWrapper.DeserializeObject<T>(operation.Data, jsonConverter);
                        dataRecords[operation.Id] = record;
                        processedOperation = new ProcessedOperation<T>
                        {
                            Type = OperationType.Update,
                            Id = operation.Id,
                            DataRecord = record,
                            TimeStamp = operation.TimeStamp
                        };
                    }
                    break;
                case OperationType.Delete:
                    if (!dataRecords.ContainsKey(operation.Id))
                    {
                        logger?.Warn($"Invalid Delete Operation at timestamp '{operation.TimeStamp}' with id: {operation.Id} and data : {operation.Data}");
                    }
                    else
                    {
                        // The removed record is returned in the result so consumers still get the
                        // deleted value; the delete row's Data is not read.
                        var record = dataRecords[operation.Id];
                        dataRecords.Remove(operation.Id);

                        processedOperation = new ProcessedOperation<T>
                        {
                            Type = OperationType.Delete,
                            Id = operation.Id,
                            DataRecord = record,
                            TimeStamp = operation.TimeStamp
                        };
                    }
                    break;
                // Any other type is logged and yields null, so it is dropped from
                // ProcessUnorderedOperations' result.
                default:
                    logger?.Warn($"Unknown Operation at timestamp '{operation.TimeStamp}' with data : {operation.Data}");
                    break;
            }

            return processedOperation;
        }

        private bool OperationIsValid(Operation operation)
        {
            // OperationAfterLastTimeStamp runs first for every operation, deletes included.
            // Deletes are accepted even when older than the stored time, while older creates and
            // updates are rejected. Example: with 100 stored, an Update at 90 is refused, while a
            // Delete at 90 goes through and the stored value stays 100.
            if (!OperationAfterLastTimeStamp(operation) && operation.Type != OperationType.Delete)
            {
                logger?.Warn($"OperationsProcessor [{entityName}]: Operation received out of order; not processing Operation: {operation.Data}");
                return false;
            }
            return true;
        }

        private bool OperationAfterLastTimeStamp(Operation operation)
        {
            // An unseen id, or a timestamp equal to or newer than the stored one, is accepted and
            // becomes the new stored value.
            if (!DataRecordsLastUpdated.TryGetValue(operation.Id, out var recordLastUpdate) ||
                operation.TimeStamp >= recordLastUpdate)
            {
                DataRecordsLastUpdated[operation.Id] = operation.TimeStamp;
                return true;
            }
            return false;
        }
    }
}
