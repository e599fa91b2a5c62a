/*
 * If a preview image file exists in persistent storage, it is loaded into a new texture and set as
 * the main texture of the mesh's material.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class CanvasPreviewController : MonoBehaviour
{
    [SerializeField]
    private MeshRenderer mesh;

    public static string PreviewImageFileName => Application.persistentDataPath + "/CanvasPreviewImage.jpg";
	
    void Start()
    {
        if (File.Exists(PreviewImageFileName))
        {
            // The 2x2 size is only a starting size; LoadImage resizes the texture to match the
            // image.
            Texture2D previewImage = new Texture2D(2,2, TextureFormat.RGB24, false);
            previewImage.LoadImage(File.ReadAllBytes(PreviewImageFileName));
            mesh.material.mainTexture = previewImage;
        }
    }
}
