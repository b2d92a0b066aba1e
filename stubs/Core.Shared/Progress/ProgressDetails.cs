// Stand-in for the maker's shared library: a progress report.
namespace Core.Shared.Interfaces.Progress
{
    public sealed class ProgressDetails
    {
        /// <summary>
        /// From 0 to 100.
        /// </summary>
        public double Percentage { get; set; }
    }
}
