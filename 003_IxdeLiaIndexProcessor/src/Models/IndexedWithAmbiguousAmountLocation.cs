/*
 * Subclasses of IndexedLocation that tag an amount's location by number format: European, American
 * or ambiguous, where the ambiguous kind carries both readings as AmountValue objects. Every
 * constructor copies the given location through the base copy constructor, so Angle and all other
 * fields carry over.
 */
namespace IxdeLia.Index.Processor.Models
{
    public class IndexedAmountLocation : IndexedLocation
    {
        public IndexedAmountLocation(IndexedLocation loc) : base(loc) { }
    }

    public class IndexedEuropeanAmountLocation : IndexedAmountLocation
    {
        public IndexedEuropeanAmountLocation(IndexedLocation loc) : base(loc) { }
    }

    public class IndexedAmericanAmountLocation : IndexedAmountLocation 
    {
        public IndexedAmericanAmountLocation(IndexedLocation loc) : base(loc) { }
    }

    public class IndexedAmbiguousAmountLocation : IndexedAmountLocation 
    {
        public AmountValue AmericanDecimal { get; set; }
        public AmountValue EuropeanDecimal { get; set; }

        public IndexedAmbiguousAmountLocation(IndexedLocation loc, AmountValue american, AmountValue european) : base(loc)
        {
            AmericanDecimal = american;
            EuropeanDecimal = european;
        }
    }
}
