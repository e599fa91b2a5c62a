using UnityEngine;

// Required on every Environment ([RequireComponent]); nothing calls into it.
public class AudioAssetPlayer : MonoBehaviour
{
}
