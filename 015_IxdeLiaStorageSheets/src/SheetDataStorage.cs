/*
 * Keeps records of type T in a dictionary in memory and mirrors every change as an operation row
 * in a hidden worksheet, where each user owns a block of four columns. Row 1 of a block holds the
 * user's creation timestamp, id, name and revision, and the revision counts the operation rows
 * written below it from row 2. Create, Update and Delete first call TryActivate, then append rows
 * to the current user's block and apply them locally. A background loop started by TryActivate
 * polls the sheet and applies rows that other users added since their last seen revision. The
 * poll's processing and the writes both go through one taskQueue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxdeLia.Domain.Enums;
using IxdeLia.Domain.Models;
using IxdeLia.Domain.Models.DataStorage;
using IxdeLia.Serialization.Json;
using IxdeLia.Storage.Base;
using log4net;
using Newtonsoft.Json;

namespace IxdeLia.Storage.Sheets
{
    public class SheetDataStorage<T> : IDataStorage<T> where T : IDao
    {
        /// <summary>
        /// Delay between sheet polls in StartSynchronizationTimer; it defaults to 1000 ms.
        /// </summary>
        private readonly int timerRefreshPeriodMilliseconds;
        /// <summary>
        /// Current records by id. The same instance is given to operationsProcessor in the
        /// constructor, and Read and ReadAll answer from it.
        /// </summary>
        private readonly Dictionary<Guid, T> dataRecords = new Dictionary<Guid, T>();
        /// <summary>
        /// Failed operations handed back through ReQueueFailedProcessedOperation, at most one per
        /// record id. Each CheckWorksheetForChanges pass drains them and processes them again.
        /// </summary>
        private readonly Dictionary<Guid, ProcessedOperation<T>> failedProcessedOperations = new Dictionary<Guid, ProcessedOperation<T>>();

        /// <summary>
        /// Set in TryActivate and stays null until activation gets or creates the sheet.
        /// </summary>
        private IWorksheetWrapper worksheetWrapper;
        private readonly ICheckApplicationReady applicationReady;

        /// <summary>
        /// User blocks as of the last scan. CheckWorksheetForChanges compares a fresh scan against
        /// this list to find users whose revision grew.
        /// </summary>
        private List<User> allUsers;
        /// <summary>
        /// The block this instance writes to; its Revision gives the next free row.
        /// </summary>
        private User currentUser;

        /// <summary>
        /// One-time warning flags, so a corrupt sheet is reported once and not on every poll.
        /// gaveRowWarning is also passed by reference to the processor during activation.
        /// </summary>
        private bool gaveRowWarning;
        private bool gaveColumnWarning;
        private bool gaveUserWarning;

        private readonly ILog logger;
        private readonly TaskQueue taskQueue;
        private readonly string userName;
        private readonly string entityName;
        private readonly IWorkbookWrapper workbookWrapper;
        private readonly string currentUserId;
        private readonly CancellationToken cancellationToken;
        private readonly OperationsProcessor<T> operationsProcessor;

        public event EventHandler Activated;
        public event EventHandler<DataStorageChangedEventArgs<T>> DataStorageChanged;
        public bool Active { get; private set; }

        public SheetDataStorage(IWorkbookWrapper workbookWrapper, ILog logger, string entityName, string currentUserId, string currentUserName, CancellationToken cancellationToken, ICheckApplicationReady applicationReady, JsonConverter jsonConverter = null, int timerRefreshPeriodMilliseconds = 1000)
        {
            this.logger = logger;
            userName = currentUserName;
            this.entityName = entityName;
            this.applicationReady = applicationReady;
            this.workbookWrapper = workbookWrapper;
            this.currentUserId = currentUserId;
            this.cancellationToken = cancellationToken;
            taskQueue = new TaskQueue();
            operationsProcessor = new OperationsProcessor<T>(logger, jsonConverter, entityName, dataRecords);
            this.timerRefreshPeriodMilliseconds = timerRefreshPeriodMilliseconds;
        }

        /// <inheritdoc cref="IDataStorage.Create" />
        public async Task Create(T dataRecord)
        {
            // Rejected before anything is written, so a duplicate id leaves the sheet untouched.
            if (dataRecords.ContainsKey(dataRecord.Id)) throw new ArgumentException("dataRecord cannot be created because it already exists in the storage.");
            await SaveRecords(new[] { dataRecord }, OperationType.Create);
        }

        /// <inheritdoc cref="IDataStorage.BatchCreate" />
        public async Task BatchCreate(IEnumerable<T> dataRecordList)
        {
            // A single id that already exists rejects the whole batch before any row is written.
            if (dataRecordList.Any(dataRecord => dataRecords.ContainsKey(dataRecord.Id))) throw new ArgumentException("Some records in dataRecordList cannot be created because they already exist in the storage.");
            await SaveRecords(dataRecordList, OperationType.Create);
        }

        /// <inheritdoc cref="IDataStorage.Read" />
        public T Read(Guid id)
        {
            // A missing id gives default(T), which is null for reference types, rather than
            // throwing.
            return !dataRecords.TryGetValue(id, out T value) ? default(T) : value;
        }

        /// <inheritdoc cref="IDataStorage.ReadAll" />
        public IEnumerable<T> ReadAll()
        {
            // Returns the dictionary's live Values view, so later changes to dataRecords show
            // through it.
            return dataRecords.Values;
        }

        /// <inheritdoc cref="IDataStorage.Update" />
        public async Task Update(T dataRecord)
        {
            if (!dataRecords.ContainsKey(dataRecord.Id)) throw new ArgumentException("dataRecord cannot be updated because it does not exist in the storage.");
            await SaveRecords(new[] { dataRecord }, OperationType.Update);
        }

        /// <inheritdoc cref="IDataStorage.BatchUpdate" />
        public async Task BatchUpdate(IEnumerable<T> dataRecordList)
        {
            if (dataRecordList.Any(dataRecord => !dataRecords.ContainsKey(dataRecord.Id))) throw new ArgumentException("Some records in dataRecordList cannot be updated because they do not exist in the storage.");
            await SaveRecords(dataRecordList, OperationType.Update);
        }

        /// <inheritdoc cref="IDataStorage.Delete" />
        public async Task Delete(T dataRecord)
        {
            if (!dataRecords.ContainsKey(dataRecord.Id)) throw new ArgumentException("dataRecord cannot be deleted because it does not exist in the storage.");
            await SaveRecords(new[] { dataRecord }, OperationType.Delete);
        }

        /// <inheritdoc cref="IDataStorage.BatchDelete" />
        public async Task BatchDelete(IEnumerable<T> dataRecordList)
        {
            if (dataRecordList.Any(dataRecord => !dataRecords.ContainsKey(dataRecord.Id))) throw new ArgumentException("Some records in dataRecordList cannot be deleted because they do not exist in the storage.");
            await SaveRecords(dataRecordList, OperationType.Delete);
        }

        /// <summary>
        /// Creates the corresponding operation for each dataRecord in <paramref name="dataRecordList"/>, for the given <paramref name="operationType"/>, then saves the created operations.
        /// </summary>
        /// <param name="dataRecordList"></param>
        /// <param name="operationType"></param>
        private async Task SaveRecords(IEnumerable<T> dataRecordList, OperationType operationType)
        {
            // Activation is attempted on every write; once Active is true, TryActivate returns at
            // once.
            TryActivate();
            if (!Active)
            {
                // The write goes ahead anyway; failures inside SaveOperations are logged and
                // rethrown there.
                logger.Warn("TryActivate failed for " + entityName + ". Trying to save the records regardless.");
            }

            // ToList fixes the operations here, so each record keeps the timestamp taken now, and
            // the same list is both written and processed later.
            var operations = dataRecordList.Select(record => new Operation
            {
                TimeStamp = StorageSheetsHelper.GetTimeStamp(),
                Type = operationType,
                Id = record.Id,
                Data = JsonSerializerWrapper.SerializeObject(record),
            }).ToList();

            await SaveOperations(operations);
        }

        /// <summary>
        /// Starts the synchronization when the sheet activates and checks for changes in regular intervals.
        /// CheckWorksheetForChanges will be executed in a seperate thread to prevent the blocking of the main UI thread.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token</param>
        private void StartSynchronizationTimer(CancellationToken cancellationToken)
        {
            // The loop runs on a pool thread until the token is cancelled. Each pass waits, reads
            // a snapshot of the sheet and queues the processing of that snapshot.
            Task.Run(async () =>
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    object[,] worksheetData;
                    try
                    {
                        // Cancellation during this delay throws; the catch below logs it, and then
                        // the while condition ends the loop.
                        await Task.Delay(timerRefreshPeriodMilliseconds, cancellationToken);
                        // While the application is not ready, the pass is skipped and the next
                        // delay begins.
                        if (!applicationReady.IsApplicationReady())
                        {
                            continue;
                        }

                        // The sheet is read outside taskQueue; only the comparison against local
                        // state is queued.
                        worksheetData = await worksheetWrapper.GetDataForWorksheetAsync(cancellationToken);
                        var finalData = worksheetData;
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        await taskQueue.Enqueue(() =>
                        {
                            CheckWorksheetForChanges(finalData);
                            return Task.CompletedTask;
                        });
                    }
                    catch (Exception e)
                    {
                        // A failure in one pass is logged, and the loop goes on with the next
                        // pass.
                        logger.Error(e);
                    }
                }

            }, cancellationToken);
        }

        /// <summary>
        /// Tries to activate the hidden sheet.
        /// </summary>
        public void TryActivate()
        {
            if (Active) return;

            try
            {
                // Set before the work so that a reentrant call returns at once. The catch resets
                // it if any step throws.
                Active = true;

                // For example, entity "Task" gives the sheet name "DS_INTERNAL_Task_STORAGE".
                var sheetName = "DS_INTERNAL_" + entityName + "_STORAGE";
                worksheetWrapper = workbookWrapper.GetOrCreateWorksheet(sheetName, true);

                var worksheetData = worksheetWrapper.GetDataForWorksheet();
                allUsers = GetUsers(worksheetData);
                // currentUserId is matched against the user ids read from the sheet. With no
                // match, a new block is appended for this user.
                currentUser = allUsers.FirstOrDefault(u => u.Id == currentUserId);

                if (currentUser == null)
                {
                    AssignWorksheetColumnsForUserData(currentUserId);
                }

                // Loads every row into dataRecords, and the records it reports as errors are
                // passed on through DataStorageChanged.
                var errorRecords = operationsProcessor.SetDataRecordsFromWorksheetData(allUsers, worksheetData, ref gaveRowWarning);
                DataStorageChanged?.Invoke(this, new DataStorageChangedEventArgs<T>(errorRecords));

                // Started only after the initial load, so polling compares against allUsers as
                // read here.
                StartSynchronizationTimer(cancellationToken);

                Activated?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                // Lets the next write try activation again; the error is only logged, not
                // rethrown.
                Active = false;
                logger.Error(e);
            }
        }

        private List<User> GetUsers(object[,] worksheetData)
        {
            var users = new List<User>();
            // A null sheet read yields no users.
            if (worksheetData == null) return users;

            // Each user block is four columns wide. For example, 10 columns leaves 10 % 4 = 2
            // stray columns and logs one warning.
            if (worksheetData.GetLength(1) % 4 != 0 && !gaveColumnWarning)
            {
                logger.Warn($"{nameof(SheetDataStorage<T>)}[{entityName}]: Amount of Columns not aligned with expectations. Sheet could be corrupted.");
                gaveColumnWarning = true;
            }

            // invalidColumnsPerUser lists blocks that could not be read, and their contents are
            // ignored.
            users = StorageSheetUserHelper.GetUsersFromWorksheet(worksheetData, out var invalidColumnsPerUser);
            // gaveUserWarning is set after the first scan whether or not that scan found anything,
            // so only the first scan's malformed columns are logged.
            if (!gaveUserWarning)
            {
                foreach (var invalidColumns in invalidColumnsPerUser)
                {
                    logger.Warn($"{nameof(SheetDataStorage<T>)}[{entityName}]: User Data in Columns {invalidColumns} is malformed, ignoring contents of columns.");
                }

                gaveUserWarning = true;
            }

            return users;
        }

        /// <summary>
        /// Identify unprocessed operations to pass them on to be processed, and process them.
        /// </summary>
        /// <param name="worksheetData"></param>
        private void CheckWorksheetForChanges(object[,] worksheetData)
        {
            // Runs on taskQueue with a snapshot that the timer loop read.
            var newAllUsers = GetUsers(worksheetData);

            // If this user's block is gone from the sheet, it is written again and this pass ends
            // without reading other users. allUsers keeps its old value until the next pass.
            if (!newAllUsers.Exists(u => u.Id == currentUser.Id))
            {
                AssignWorksheetColumnsForUserData(currentUser.Id);
                return;
            }

            var users = new List<(User, User)>();
            foreach (var newUser in newAllUsers)
            {
                //ignore your own user
                if (newUser.Id == currentUser.Id)
                {
                    continue;
                }

                // A known user whose revision has not grown has no new rows. An unknown user is
                // kept with a null oldUser.
                if (allUsers.FirstOrDefault(u => u.Id == newUser.Id) is var oldUser && oldUser != null && newUser.Revision <= oldUser.Revision)
                {
                    continue;
                }

                users.Add((oldUser, newUser));
            }

            //Identify new unprocessed operations and and add them to a collection for later processing
            var unprocessedOperations = new List<Operation>();
            if (users.Any())
            {
                foreach ((var oldUser, var newUser) in users)
                {
                    // Mirrors the 2 + Revision row formula in SaveOperations. For example, a user
                    // last seen at revision 3 gives 5, the row after the three already read, and a
                    // new user gives 2.
                    var columnOffset = 2 + (oldUser?.Revision ?? 0);

                    var unprocessedOperationForUser = StorageSheetUserHelper.GetOperationsForUser(newUser, worksheetData, columnOffset, out var validRows);
                    unprocessedOperations.AddRange(unprocessedOperationForUser);

                    // Logged once per instance; gaveRowWarning is shared with the load during
                    // activation.
                    if (!validRows && !gaveRowWarning)
                    {
                        gaveRowWarning = true;
                        logger.Warn($"{nameof(SheetDataStorage<T>)}[{entityName}]: Revision column not aligned with number of rows in sheet. Sheet could be corrupted.");
                    }
                }
            }

            //Convert the failed Processed operations back to unprocessed operations and remove duplicate entries from failedProcessedOperations
            var unprocessedFailedOperations = new List<Operation>();
            // Iterates a copy of the keys because entries are removed inside the loop.
            foreach (var id in new List<Guid>(failedProcessedOperations.Keys))
            {
                var processedOperation = failedProcessedOperations[id];
                // Rebuilt with the original type and timestamp and freshly serialized data, so
                // failed operations go through the same processing as sheet rows, placed after
                // those rows.
                unprocessedFailedOperations.Add(new Operation
                {
                    Type = processedOperation.Type,
                    TimeStamp = processedOperation.TimeStamp,
                    Id = id,
                    Data = JsonSerializerWrapper.SerializeObject(processedOperation.DataRecord)
                });
                failedProcessedOperations.Remove(id);
            }
            unprocessedOperations.AddRange(unprocessedFailedOperations);

            // Updated before processing, so the next pass starts from the revisions seen now.
            allUsers = newAllUsers;

            // With nothing new, no DataStorageChanged event is raised.
            if (!unprocessedOperations.Any())
            {
                return;
            }

            // Process unprocessed operations
            var errorRecords = operationsProcessor.ProcessUnorderedOperations(unprocessedOperations);
            DataStorageChanged?.Invoke(this, new DataStorageChangedEventArgs<T>(errorRecords));
        }

        private void AssignWorksheetColumnsForUserData(string currentUserId)
        {
            // The new block starts four columns past the right-most existing one. Blocks at 0 and
            // 4 give 8, and with no users the block starts at 0.
            var firstColumn = allUsers.Any() ? allUsers.Max(u => u.FirstColumnIndex) + 4 : 0;
            var user = new User
            {
                Id = currentUserId,
                CreatedAtUnixTimeStamp = StorageSheetsHelper.GetTimeStamp(),
                Revision = 0,
                FirstColumnIndex = firstColumn,
                Columns = Enumerable.Range(0, 4).Select(i => StorageSheetsHelper.ColumnNumberToColumnName(firstColumn + i)).ToArray(),
                UserName = userName
            };
            allUsers.Add(user);
            currentUser = user;

            // The header range is row 1, from the block's first column name to its last.
            var userRange = $"{user.Columns.First()}{1}:{user.Columns.Last()}{1}";

            // One-based 1×4 array, filled in the header order: timestamp, id, name, revision.
            var dataArray = StorageSheetsHelper.OneBased2DArray(1, 4);
            dataArray[1, 1] = user.CreatedAtUnixTimeStamp;
            dataArray[1, 2] = user.Id;
            dataArray[1, 4] = user.Revision;
            dataArray[1, 3] = user.UserName;

            var rangeData = new RangeData(dataArray);
            worksheetWrapper.WriteToRange(userRange, rangeData);
        }

        private async Task IncrementRevision(int numChanges)
        {
            // Revision counts the rows this user has written, so adding numChanges moves the next
            // free row (2 + Revision) past them. Only the revision cell, the fourth column of row
            // 1, is rewritten.
            currentUser.Revision += numChanges;
            var targetRange = $"{currentUser.Columns[3]}{1}";
            var dataArray = StorageSheetsHelper.OneBased2DArray(1, 1);
            dataArray[1, 1] = currentUser.Revision;
            var rangeData = new RangeData(dataArray);
            await worksheetWrapper.WriteToRangeAsync(targetRange, rangeData);
        }

        /// <summary>
        /// Saves the given operations to the excel-sheet, and processes them locally.
        /// </summary>
        /// <param name="operations"></param>
        private async Task SaveOperations(List<Operation> operations)
        {
            try
            {
                await taskQueue.Enqueue(async () =>
                {
                    // For example, revision 5 with 3 operations writes rows 7 to 9 across the
                    // user's four columns.
                    var rowToInsert = 2 + currentUser.Revision;
                    var numOperations = operations.Count;
                    var targetRange = $"{currentUser.Columns[0]}{rowToInsert}:{currentUser.Columns[3]}{rowToInsert + numOperations - 1}";

                    var dataArray = StorageSheetsHelper.OneBased2DArray(numOperations, 4);
                    for (var i = 0; i < numOperations; i++)
                    {
                        dataArray[i + 1, 1] = operations[i].TimeStamp;
                        dataArray[i + 1, 2] = operations[i].Type.ToString();
                        dataArray[i + 1, 3] = operations[i].Id.ToString();
                        dataArray[i + 1, 4] = operations[i].Data;
                    }

                    var rangeData = new RangeData(dataArray);

                    // The rows are written before the revision is raised, so row 1 never counts
                    // rows that are not yet in the sheet.
                    await worksheetWrapper.WriteToRangeAsync(targetRange, rangeData);

                    await IncrementRevision(numOperations);

                    // Applied locally after the sheet write, because CheckWorksheetForChanges
                    // skips this user's own block and would never replay these rows.
                    foreach (var operation in operations)
                    {
                        operationsProcessor.ProcessOperation(operation);
                        // The operation's timestamp is stored in the processor as the record's
                        // last update time.
                        operationsProcessor.DataRecordsLastUpdated[operation.Id] = operation.TimeStamp;
                    }
                });
            }
            catch (Exception e)
            {
                // Logged with the entity name and rethrown to the caller of Create, Update or
                // Delete.
                logger.Error($"Failure happened in SaveOperations for hidden sheet {entityName}", e);
                throw;
            }
        }

        /// <summary>
        /// Allows the re-queuing of failed operations to the storage.
        /// </summary>
        /// <param name="failedProcessedOperation"></param>
        public void ReQueueFailedProcessedOperation(ProcessedOperation<T> failedProcessedOperation)
        {

            // && binds tighter than ||, so the failed operation is stored if none is held for the
            // id, or if the held one is not a Delete and is older. For example, a held Update at
            // 100 is replaced by one at 150 but not by one at 90, and a held Delete is never
            // replaced.
            if (!failedProcessedOperations.TryGetValue(failedProcessedOperation.Id, out var prevOperation) || prevOperation.Type != OperationType.Delete && failedProcessedOperation.TimeStamp > prevOperation.TimeStamp)
            {
                failedProcessedOperations[failedProcessedOperation.Id] = failedProcessedOperation;
            }

            // After a failed Create, the record is removed from dataRecords, so Read no longer
            // returns it.
            if (failedProcessedOperation.Type == OperationType.Create && dataRecords.ContainsKey((failedProcessedOperation.Id)))
            {
                dataRecords.Remove(failedProcessedOperation.Id);
            }
        }
    }
}
