/*
 * Has only an empty constructor and holds no state.
 */
using LibreHardwareMonitor.Hardware;

namespace AlmeVan.Data.Models
{
    /// <summary>
    /// Monitoring 页数据模型
    /// </summary>
    class MonitoringTabModel
    {
        public MonitoringTabModel()
        {

        }
    }
}
