using IxdeLia.Domain.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxdeLia.Storage.Base
{
    /// <summary>
    /// A store of records shared by the users of one workbook, keyed by record id.
    /// </summary>
    public interface IDataStorage<T> where T : IDao
    {
        event EventHandler Activated;
        event EventHandler<DataStorageChangedEventArgs<T>> DataStorageChanged;

        bool Active { get; }

        void TryActivate();

        Task Create(T dataRecord);

        Task BatchCreate(IEnumerable<T> dataRecordList);

        T Read(Guid id);

        IEnumerable<T> ReadAll();

        Task Update(T dataRecord);

        Task BatchUpdate(IEnumerable<T> dataRecordList);

        Task Delete(T dataRecord);

        Task BatchDelete(IEnumerable<T> dataRecordList);
    }
}
