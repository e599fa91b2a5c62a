/*
 * Fetches the URL with WWW in a coroutine and decodes the bytes into a new texture. It then puts a
 * centred sprite of the whole texture on this object's Image.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace RENNOTIA
{
    /// <summary>
    /// Shows an image from the web in the Image beside it.
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class ImageDownloader : MonoBehaviour
    {
        public void Download(string url)
        {
            StartCoroutine(download(url));
        }

        IEnumerator download(string url)
        {
            WWW www = new WWW(url);
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                Texture2D texture = new Texture2D(2, 2);
                // If decoding fails, the Image keeps its old sprite and nothing is logged.
                if (texture.LoadImage(www.bytes))
                {
                    GetComponent<Image>().sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                }
            }
            else
            {
                Debug.LogFormat("ImageDownloader: {0} {1}", url, www.error);
            }

            www.Dispose();
        }
    }
}
