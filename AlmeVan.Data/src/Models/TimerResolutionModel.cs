/*
 * One process row of the timer-resolution window: its process ID and name.
 */
namespace AlmeVan.Data.Models
{
    public class TimerResolutionModel
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
    }
}
