namespace Nucleon
{
    /// <summary>
    /// The strength of an action or task. It is a class, so a task that lowers Value on its
    /// parameter keeps the change for the next frame.
    /// </summary>
    public class Magnitude
    {
        public float Value { get; set; }
    }
}
