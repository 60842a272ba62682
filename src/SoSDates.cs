namespace DecoderFeliCa
{
    /// <summary>
    /// Contains the start date, the end date and the number of patterns of a frame's start of sequence (its preamble).
    /// </summary>
    public class SoSDates
    {
        /// <summary>
        /// nbPatternsD counts the gaps between patterns, one less than the patterns found.
        /// </summary>
        public SoSDates(double startDate, double endDate, int nbPatternsD)
        {
            this.StartDate = startDate;
            this.EndDate = endDate;
            NbPatternsD = nbPatternsD;
        }
        public double StartDate { get; set; }
        public double EndDate { get; set; }
        public int NbPatternsD { get; set; }
    }
}
