using System.Management;

namespace AlmeVan.Data.Models
{
    /// <summary>
    /// Home 页数据模型
    /// </summary>
    class HomeTabModel
    {
        /// <summary>
        /// Empty constructor; the model holds no state.
        /// </summary>
        public HomeTabModel()
        {

        }
    }
}
