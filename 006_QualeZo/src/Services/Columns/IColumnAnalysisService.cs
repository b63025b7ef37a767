/*
 * Declares column detection over per-page amount and string indexes, where each result column is a
 * list of AmountCell and FindColumnsInTable works from amounts only.
 */
using QualeZo.Indexes;
using QualeZo.Models;
using System.Collections.Generic;

namespace QualeZo.Services.Columns {
  public interface IColumnAnalysisService  {
    List<List<AmountCell>> FindColumns(IndexForPage<decimal> amountIndexByPage, IndexForPage<string> stringIndexByPage, List<int> tableIndices);
    List<List<AmountCell>> FindColumnsInTable(IndexForPage<decimal> amountIndexByPage, List<int> indices);
  }
}
