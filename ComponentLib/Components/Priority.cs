namespace ComponentLib.Components
{
    /// <summary>
    /// Priority levels of a message, from highest to lowest.
    /// </summary>
    public enum Priority : int
    {
        /// <summary>
        /// A lower number means a higher priority, running from Highest = 0 to Lowest = 5.
        /// </summary>
        Highest = 0,
        Higher = 1,
        High = 2,
        Low = 3,
        Lower = 4,
        Lowest = 5,
    }
}
