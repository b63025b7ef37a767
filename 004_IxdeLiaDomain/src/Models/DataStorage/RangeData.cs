/*
 * Wraps a two-dimensional object array; the constructor keeps the caller's array.
 */
namespace IxdeLia.Domain.Models.DataStorage
{
    public class RangeData
    {
        public RangeData(object[,] data)
        {
            Data = data;
        }

        public object[,] Data { get; set; }
    }
}
