/*
 * Inspector references used by UIParentalLock; button i answers digit i.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RENNOTIA
{    
    public class UIParentalLockComponent : MonoBehaviour
    {
        public Text TextQuestion = null;
        public Button ButtonBack = null;
        public Button[] ButtonNumbers = null;
    }
}
