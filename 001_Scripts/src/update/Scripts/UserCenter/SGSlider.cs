using UnityEngine;
using UnityEngine.UI;

namespace Common
{
    /// <summary>
    /// A slider that stops on points, with a time label under each point.
    /// </summary>
    public class SGSlider : MonoBehaviour
    {
        public Slider PointSlider;
        public Text[] TextTime;
    }
}
