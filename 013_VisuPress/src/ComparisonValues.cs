namespace VisuPress
{
    /// <summary>
    /// The bounds a validated input must stay within (IConfigValidation).
    /// </summary>
    public class ComparisonValues
    {
        public double Minimum { get; set; }

        public double Maximum { get; set; }
    }
}
