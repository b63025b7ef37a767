/*
 * Groups up to one of each detected statement kind into a single set. The set counts as complete
 * once a balance sheet is present. Pages are listed, checked and scored from the statements that
 * are set, and Copy gives a new set pointing at the same statement objects.
 */
using System.Collections.Generic;
using System.Linq;

namespace QualeZo.FinancialStatements.Context.Detectors.Statements
{
    public class StatementSet
    {
        public Balance Balance { get; set; }
        public Equity Equity { get; set; }
        public CashFlow CashFlow { get; set; }
        public Income Income { get; set; }
        public ComprehensiveIncome ComprehensiveIncome { get; set; }

        /// <summary>
        /// Only the balance sheet is required; every other statement may be missing.
        /// </summary>
        public bool IsComplete => Balance != null;

        /// <summary>
        /// Uses each statement's first page only, in a fixed order, e.g. balance on 5 and income on
        /// 7 gives [5, 7].
        /// </summary>
        public int[] GetPages()
        {
            var pages = new List<int>();
            if (Balance != null)
                pages.Add(Balance.PageNumber);
            if (Equity != null)
                pages.Add(Equity.PageNumber);
            if (CashFlow != null)
                pages.Add(CashFlow.PageNumber);
            if (Income != null)
                pages.Add(Income.PageNumber);
            if (ComprehensiveIncome != null)
                pages.Add(ComprehensiveIncome.PageNumber);

            return pages.ToArray();
        }

        /// <summary>
        /// A missing statement compares as not equal, so it never matches; second pages are not
        /// checked.
        /// </summary>
        public bool PageInStatements(int page)
        {
            if (Balance?.PageNumber == page)
                return true;
            if (Equity?.PageNumber == page)
                return true;
            if (CashFlow?.PageNumber == page)
                return true;
            if (Income?.PageNumber == page)
                return true;
            if (ComprehensiveIncome?.PageNumber == page)
                return true;

            return false;
        }

        /// <summary>
        /// Counts present statements, from 0 to 5.
        /// </summary>
        public int GetScore()
        {
            int score = 0;
            if (Balance != null)
                score += 1;

            if (Equity != null)
                score += 1;

            if (CashFlow != null)
                score += 1;

            if (Income != null)
                score += 1;

            if (ComprehensiveIncome != null)
                score += 1;

            return score;
        }

        /// <summary>
        /// Shallow copy: both sets share the same statement objects, so changing a statement
        /// through one shows in the other.
        /// </summary>
        public StatementSet Copy()
        {
            return new StatementSet
            {
                Balance = Balance,
                Equity = Equity,
                CashFlow = CashFlow,
                Income = Income,
                ComprehensiveIncome = ComprehensiveIncome
            };
        }
    }
}
