using UnityEngine.Analytics;

namespace Galranix
{
    /// <summary>
    /// Отправляет события игры в Unity Analytics
    /// </summary>
    public class AnalyticsController : SingltonManager<AnalyticsController>
    {
        public override void Init()
        {
        }

        public void SendCustomEvent(AnalyticsCustomEvent customEvent)
        {
            Analytics.CustomEvent(customEvent.ToString());
        }
    }
}
