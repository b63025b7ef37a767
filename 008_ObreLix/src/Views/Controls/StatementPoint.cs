namespace ObreLix.Views.Controls
{
    /// <summary>
    /// A position (and optional size) on a page of a statement, in document coordinates.
    /// </summary>
    public struct StatementPoint
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public int Page { get; set; }
    }
}
