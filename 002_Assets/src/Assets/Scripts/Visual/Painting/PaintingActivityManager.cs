/*
 * At Start, loads four design textures from Resources and hands them, in the listed order, to the
 * painting behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class PaintingActivityManager : MonoBehaviour
{
    [SerializeField] private PaintingBehaviour paintingBehaviour;
    [SerializeField] private RectTransform designSelectionScrollContent;
    [SerializeField] private PaintingDesignSelection designSelectionPrefab;


    void Start()
    {
        // A texture missing from Resources loads as null and is passed on that way.
        Texture2D[] designTextures = new Texture2D[]{
            Resources.Load<Texture2D>("PaintingImages/canvas_img_none768x1024"),
            Resources.Load<Texture2D>("PaintingImages/canvas_img_boat768x1024"),
            Resources.Load<Texture2D>("PaintingImages/canvas_img_play768x1024"),
            Resources.Load<Texture2D>("PaintingImages/canvas_img_toys768x1024"),
        };
        paintingBehaviour.SetTextures(designTextures);
    }
}
