/*
 * Finds tables from arrays of amount and string indexes and returns table lists keyed by an int.
 */
using QualeZo.Indexes;
using QualeZo.Models;
using System.Collections.Generic;

namespace QualeZo.TableDetection {
  public interface ITableDetectionService  {
    Dictionary<int, List<Table>> FindTables(IndexForPage<decimal>[] documentAmounts, IndexForPage<string>[] documentStrings);
  }
}
