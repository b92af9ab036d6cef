namespace Nucleon
{
    /// <summary>
    /// A length of time in seconds. An infinite duration holds positive infinity, so it never runs
    /// out under Value &lt;= 0 checks or Value -= t, and stays infinite when its Value is copied. A
    /// negative finite Value means the time is used up.
    /// </summary>
    public class Duration
    {
        public float Value { get; set; }

        public Duration()
        {
        }

        public Duration(bool is_infinite)
        {
            if (is_infinite)
            {
                Value = float.PositiveInfinity;
            }
        }

        public bool is_infinite()
        {
            return float.IsPositiveInfinity(Value);
        }
    }
}
